// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), WPF parts: the new-assay
// dialog, the composite editor with its grid, the common-control contract of the assay watcher and its help map.
// WPF does not run on Mono; these are never shown, only compiled against.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.GridControls;
using Unity;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class NewAssayWindow : Window
    {
        public NewAssayWindow(IUnityContainer container)
        {
        }

        public NewAssayWindowViewModel ViewModel { get; set; }
    }

    public class VALVARIASimpleCompositeEditorControl : UserControl
    {
        public VALVARIASimpleCompositeEditorControl()
        {
            MainGrid = new GridControl();
            Content = MainGrid;
        }

        public GridControl MainGrid { get; private set; }
    }

    public interface IAfamCommonControl
    {
        bool IsTabItemSelected(string tag);
        void SetKeyboardFocus();
        void AddTabItem(TabItem item);
    }

    public static class AFAMPlotHelpIdMap
    {
        public static readonly Dictionary<string, string> PlotNameAndHelpIdMapDic = new Dictionary<string, string>();
    }

    public static class AFAMHelpProvider
    {
        public static readonly DependencyProperty HelpIdProperty = DependencyProperty.RegisterAttached("HelpId", typeof(string), typeof(AFAMHelpProvider));
    }
}

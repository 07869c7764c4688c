/*
 * Modal warning window that, when the shared container has been set, takes the shell's active
 * window as its owner and closes with a true dialog result when its button is clicked.
 */
using System.Windows;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// Interaction logic for FccReadyWarn.xaml
    /// </summary>
    public partial class FccReadyWarn : Window
    {
        public FccReadyWarn()
        {
            InitializeComponent();
            // Without a container the window still opens, just with no owner, so it can be created
            // before HysysHostCommands has filled the statics.
            if (HysysGlobalHelper.UnityContainer is null)
                return;

            var shell = HysysGlobalHelper.UnityContainer.Resolve<BelneLia.Visualisation.CommonShell.IShellApplication>();
            Owner = shell.ActiveWindow as Window;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

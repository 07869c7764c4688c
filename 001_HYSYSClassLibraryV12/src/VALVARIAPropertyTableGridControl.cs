/*
 * Grid editor whose main grid shows the view model's table, with record filtering turned off and a
 * context menu from a shared builder.
 */
using System.Windows;
using System.Windows.Data;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class VALVARIAPropertyTableGridControl : VALVARIASimpleCompositeEditorControl
    {
        public VALVARIAPropertyTableGridControl()
        {
            // Bound relative to this control, so the grid follows ViewModel.Table as change
            // notifications arrive.
            MainGrid.SetBinding(GridControl.DataSourceProperty, new Binding {Source = this, Path = new PropertyPath("ViewModel.Table")});
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.DefaultContextMenuOpening += new System.EventHandler<DefaultContextMenuEventArgs>(MainGrid_DefaultContextMenuOpening);
        }

        void MainGrid_DefaultContextMenuOpening(object sender, DefaultContextMenuEventArgs e)
        {
            // Creates a new builder each time the menu opens.
            new GenericContextMenuBuilder().BuildMainGridDefaultContextMenu(sender, e);
        }
    }
}

// Stand-in for the grid library (BelneLia.TorroRex.GridControls): the grid control with its data source,
// record filtering switch and default context-menu event. WPF; never shown on Mono.
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls
{
    public class GridControl : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(GridControl));

        public bool AllowRecordFiltering { get; set; }

        public event EventHandler<EventArgs.DefaultContextMenuEventArgs> DefaultContextMenuOpening;
    }
}

namespace BelneLia.TorroRex.GridControls.EventArgs
{
    public class DefaultContextMenuEventArgs : System.EventArgs
    {
    }
}

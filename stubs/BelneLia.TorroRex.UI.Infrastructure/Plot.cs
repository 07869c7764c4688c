// Stand-in for the plot control library (BelneLia.Visualisation.Controls.Plot): the plot control that the assay
// watcher puts in its plot tab. WPF; never shown on Mono.
using System.Windows.Controls;

namespace BelneLia.Visualisation.Controls.Plot
{
    public class PlotCtrl : UserControl
    {
    }
}

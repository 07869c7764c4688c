/*
 * A tab item that builds its plot graph once, on the first render-size change after both
 * PlotViewModel and AssayWatcherVM are set.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.Controls.Plot;
using Unity;
using Unity.Resolution;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.HysysHostWrapper
{
	public class PlotTabItem : TabItem
	{
		public IAfamViewModel PlotViewModel
		{
			get;
			set;
		}

		public AFAMAssayWatcherViewModel AssayWatcherVM
		{
			get;
			set;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			if (this.AssayWatcherVM != null && this.PlotViewModel != null)
			{
				IAfamPlotGenerator iAfamPlotGenerator = this.AssayWatcherVM.UnityContainer.Resolve<IAfamPlotGenerator>("AfamPlotGenerator", new ResolverOverride[0]);
				iAfamPlotGenerator.InitPlotGraph(this.PlotViewModel);
				// Both properties are cleared, so later resizes do nothing; setting them again
				// allows one more build.
				this.PlotViewModel = null;
				this.AssayWatcherVM = null;
			}
		}
	}
}

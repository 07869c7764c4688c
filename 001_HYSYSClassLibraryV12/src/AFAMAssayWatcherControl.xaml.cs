/*
 * Hosts an assay-watcher view: a navigation tree (tv_AssayMenu) and a result panel
 * (dp_resultPanel) that shows one content control at a time. Setting ViewModel also sets
 * DataContext. Picking a tree node asks the view model for that node's control, puts it in the
 * panel, publishes a ribbon-refresh event and a plot-gallery event, then sets keyboard focus
 * later. SetupPlotTabItem adds a plot tab to the view model's plot host control and selects the
 * matching tree node. It attaches the plot and builds its graph later, at Loaded dispatcher
 * priority. SetupInitialControlContent and SetupPlotTabItem return early when ViewModel is not an
 * AFAMAssayWatcherViewModel.
 */
using BelneLia.TorroRex.HysysHostWrapper.Properties;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.Controls.Plot;
using Unity;
using Unity.Resolution;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelneLia.TorroRex.HysysHostWrapper
{
	public partial class AFAMAssayWatcherControl : UserControl
	{
		/// <summary>
		/// New plot tabs get this value as their Tag, and the selection handler passes it to
		/// IsTabItemSelected, so both sides use the same marker.
		/// </summary>
		public static string PlotItemTag = "Plot";

		private UserControl _contentcontrol;

		/// <summary>
		/// Default is null; the change callback copies each new value into DataContext so that XAML
		/// bindings follow the view model.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IAfamViewModel), typeof(AFAMAssayWatcherControl), new UIPropertyMetadata(null, AFAMAssayWatcherControl.OnViewModelPropertyChanged));

		public IAfamViewModel ViewModel
		{
			get
			{
				return (IAfamViewModel)base.GetValue(AFAMAssayWatcherControl.ViewModelProperty);
			}
			set
			{
				base.SetValue(AFAMAssayWatcherControl.ViewModelProperty, value);
			}
		}

		public UserControl ContentControl
		{
			get
			{
				return this._contentcontrol;
			}
			set
			{
				// Null and the current instance are ignored, so the panel is rebuilt only on a
				// real change; use ClearFieldPanel to empty it.
				if (value != null && this._contentcontrol != value)
				{
					this._contentcontrol = value;
					this.dp_resultPanel.Children.Clear();
					this.dp_resultPanel.Children.Add(this._contentcontrol);
				}
			}
		}

		public AFAMAssayWatcherControl()
		{
			this.InitializeComponent();
			this.tv_AssayMenu.Focus();
		}

		private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			((d as AFAMAssayWatcherControl).DataContext) = args.NewValue;
			(d as AFAMAssayWatcherControl).OnViewModelChanged(args.OldValue as AFAMAssayWatcherViewModel, args.NewValue as AFAMAssayWatcherViewModel);
		}

		private void OnViewModelChanged(AFAMAssayWatcherViewModel oldValue, AFAMAssayWatcherViewModel newValue)
		{
			if (newValue == null)
			{
				return;
			}
		}

		public void ClearFieldPanel()
		{
			this.dp_resultPanel.Children.Clear();
			// Resetting the field matters, because otherwise setting the same control again would
			// be skipped by the equality check in ContentControl.
			this._contentcontrol = null;
		}

		public void SetupInitialControlContent()
		{
			// The panel is cleared first, so it stays empty when the view model has no default
			// node or host control.
			this.ClearFieldPanel();
			AFAMAssayWatcherViewModel aFAMAssayWatcherViewModel = this.ViewModel as AFAMAssayWatcherViewModel;
			if (aFAMAssayWatcherViewModel == null || aFAMAssayWatcherViewModel.DefaultSltedNavTreeNode == null || aFAMAssayWatcherViewModel.DefaultSltedNavTreeNodeHostControl == null)
			{
				return;
			}
			// If the host control is not a UserControl, the cast yields null and the setter
			// ignores it, so the panel stays empty, yet navigation to the default node still runs.
			this.ContentControl = (aFAMAssayWatcherViewModel.DefaultSltedNavTreeNodeHostControl as UserControl);
			aFAMAssayWatcherViewModel.NavigateToNavTreeNode(aFAMAssayWatcherViewModel.DefaultSltedNavTreeNode);
		}

		private void tv_AssayMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TreeNavigatorViewModel treeNavigatorViewModel = e.NewValue as TreeNavigatorViewModel;
			if (treeNavigatorViewModel == null)
			{
				return;
			}
			AFAMAssayWatcherViewModel aFAMAssayWatcherViewModel = this.ViewModel as AFAMAssayWatcherViewModel;
			UserControl userControl = aFAMAssayWatcherViewModel.GetContextControlByNavTreeNode(treeNavigatorViewModel) as UserControl;
			if (userControl != null)
			{
				this.ContentControl = userControl;
				AFAMRefreshAssayWatcherRibbonEventArgs aFAMRefreshAssayWatcherRibbonEventArgs = new AFAMRefreshAssayWatcherRibbonEventArgs();
				aFAMRefreshAssayWatcherRibbonEventArgs.AssayId = aFAMAssayWatcherViewModel.Assay.uuid;
				// The tag is "Plot" when the new control's tab marked with PlotItemTag is
				// selected, and "Other" in any other case.
				aFAMRefreshAssayWatcherRibbonEventArgs.Tag = (((userControl as IAfamCommonControl).IsTabItemSelected(AFAMAssayWatcherControl.PlotItemTag)) ? "Plot" : "Other");
				aFAMAssayWatcherViewModel.EventAggregator.GetEvent<AFAMRefreshAssayWatcherRibbonEvents>().Publish(aFAMRefreshAssayWatcherRibbonEventArgs);
				aFAMAssayWatcherViewModel.EventAggregator.GetEvent<AFAMUpdatePlotGalleryEvent>().Publish(new AFAMUpdatePlotGalleryEventArgs());
				// Focus is queued at Loaded priority so that it runs after the newly added control
				// has gone through layout.
				base.Dispatcher.BeginInvoke(new Action(() => (userControl as IAfamCommonControl).SetKeyboardFocus()), DispatcherPriority.Loaded, new object[0]);
			}
		}

		internal void SetupPlotTabItem(PlotCtrl paramPlotControl, IAfamViewModel plotviewmodel)
		{
			AFAMAssayWatcherViewModel aFAMAssayWatcherViewModel = this.ViewModel as AFAMAssayWatcherViewModel;
			if (aFAMAssayWatcherViewModel == null)
			{
				return;
			}
			if (aFAMAssayWatcherViewModel.TreeNavigators == null)
			{
				return;
			}
			TabItem tabItem = new TabItem();
			tabItem.Header = AFAMHysysHostWrapperResource.AssayWatcherPlotHeader;
			tabItem.Name = "tiPlottedResults";
			tabItem.Tag = AFAMAssayWatcherControl.PlotItemTag;
			TabItem plotResultTabItem = tabItem;
			// A help id is attached only when the plot type has an entry in the map; other plot
			// tabs get none.
			if (AFAMPlotHelpIdMap.PlotNameAndHelpIdMapDic.ContainsKey(plotviewmodel.Type))
			{
				string value = AFAMPlotHelpIdMap.PlotNameAndHelpIdMapDic[plotviewmodel.Type];
				plotResultTabItem.SetValue(AFAMHelpProvider.HelpIdProperty, value);
			}
			IAfamCommonControl plotTabItemHostControl = aFAMAssayWatcherViewModel.PlotTabItemHostControl;
			if (plotTabItemHostControl != null)
			{
				int num = 0;
				// The tree index comes from the node that owns the host control. IndexOf returns
				// -1 when the node is not in TreeNavigators, and then no tree item is selected
				// below.
				if (plotTabItemHostControl == aFAMAssayWatcherViewModel.ForMolecularMethodHostControl)
				{
					num = aFAMAssayWatcherViewModel.TreeNavigators.IndexOf(aFAMAssayWatcherViewModel.ForMolecularMethodNavTreeNode);
				}
				else
				{
					num = aFAMAssayWatcherViewModel.TreeNavigators.IndexOf(aFAMAssayWatcherViewModel.PlotTabitemDockableNavTreeNode);
				}
				plotTabItemHostControl.AddTabItem(plotResultTabItem);
				IAfamPlotGenerator plotGenerator = aFAMAssayWatcherViewModel.UnityContainer.Resolve<IAfamPlotGenerator>("AfamPlotGenerator", new ResolverOverride[0]);
				plotResultTabItem.IsSelected = true;
				if (num >= 0)
				{
					// ContainerFromIndex returns null when the item's container has not been
					// generated yet, so selection is skipped in that case.
					TreeViewItem treeViewItem = this.tv_AssayMenu.ItemContainerGenerator.ContainerFromIndex(num) as TreeViewItem;
					if (treeViewItem != null)
					{
						treeViewItem.Focusable = true;
						treeViewItem.IsSelected = true;
					}
				}
				// The tab's content and the graph setup wait until Loaded priority, after the tab
				// was added and selected above. Selection and focus are applied again then, in
				// case the tree selection changed them in between.
				base.Dispatcher.BeginInvoke(new Action(() =>
				{
					plotResultTabItem.IsSelected = true;
					Keyboard.Focus(plotResultTabItem);
					plotResultTabItem.Content = paramPlotControl;
					plotGenerator.InitPlotGraph(plotviewmodel);
				}), DispatcherPriority.Loaded, new object[0]);
			}
		}
	}
}

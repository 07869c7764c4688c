/*
 * Opens an assay-watcher screen for an assay by publishing a ShowScreenEvent. The Guid overload
 * looks up the assay's view model through a document resolved from the container and passes it to
 * the object overload. That overload resolves a named watcher view model and gives it the assay
 * view model. It wraps this with the stream name in a screen subject and asks for a document-area
 * tab. The pane name is built from the assay view model's type and the assay uuid, so the same
 * assay always maps to the same pane name.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Unity;
using Unity.Resolution;
using System;
using System.Runtime.CompilerServices;

namespace BelneLia.TorroRex.HysysHostWrapper
{
	public class AFAMAssayWatcherManager : IAfamAssayWatcher
	{
		private IUnityContainer _container;

		private IEventAggregator _eventAggregator;

		public AFAMAssayWatcherManager(IUnityContainer container, IEventAggregator eventAggregator)
		{
			this._container = container;
			this._eventAggregator = eventAggregator;
		}

		public void GenerateAssayWatcherData(Guid assayid, string streamname)
		{
			IAfamDocument iAfamDocument = this._container.Resolve<IAfamDocument>(new ResolverOverride[0]);
			IAfamViewModel assayViewModelByUUID = iAfamDocument.GetAssayViewModelByUUID(assayid);
			// An unknown uuid publishes nothing.
			if (assayViewModelByUUID != null)
			{
				this.GenerateAssayWatcherData(assayViewModelByUUID, streamname);
			}
		}

		public void GenerateAssayWatcherData(object assayvmobj, string streamname)
		{
			if (assayvmobj == null)
			{
				return;
			}
			IAfamViewModel iAfamViewModel = assayvmobj as IAfamViewModel;
			IAfamAssay iAfamAssay = iAfamViewModel.GetDataObject() as IAfamAssay;
			// The watcher view model is resolved by the name "AFAMAssayWatcherViewModel"; the cast
			// below expects that registration to yield an AFAMAssayWatcherViewModel.
			IAfamViewModel iAfamViewModel2 = this._container.Resolve<IAfamViewModel>("AFAMAssayWatcherViewModel", new ResolverOverride[0]);
			(iAfamViewModel2 as AFAMAssayWatcherViewModel).AssayViewModel = iAfamViewModel;
			AFAMAssayWatcherScreenSubject subject = new AFAMAssayWatcherScreenSubject
			{
				ViewModel = iAfamViewModel2,
				StreamName = streamname
			};
			// The pane name is Type followed by the uuid's string form, passed through
			// MakeLegalPaneName; it is paired with ReuseExisting in the options.
			ShowScreenEventArgs value = new ShowScreenEventArgs
			{
				PaneName = AFAMBasicViewModel.MakeLegalPaneName(iAfamViewModel.Type + iAfamAssay.uuid.ToString()),
				ScreenFactoryKey = "AFAMAssayWatcherScreenFactory",
				ScreenSubject = subject
			};
			ShowScreenOptions options = new ShowScreenOptions
			{
				CreateNewTab = new bool?(true),
				ReuseExisting = new ShowScreenReuseOptions?(ShowScreenReuseOptions.ReuseExisting),
				InitialLocation = new ScreenLocation?(ScreenLocation.Document)
			};
			// Options are copied onto the event arguments before publishing, as Publish receives
			// only the arguments.
			value.ApplyShowScreenOptions(options);
			this._eventAggregator.GetEvent<ShowScreenEvent>().Publish(value);
		}
	}
}

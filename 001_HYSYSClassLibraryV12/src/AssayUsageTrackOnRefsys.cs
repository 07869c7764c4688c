/*
 * Looks up an assay by id in the document resolved from the Unity container and maps its
 * description's source reference to a download source. A missing document, current case, view
 * model, assay or description yields NotDownload, as does a reference matching no case.
 */
using System;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using UIIF = BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class AssayUsageTrackOnRefsys : IAssayUsageTrackForRefsys
    {
        public IEventAggregator _eventAggregator;
        public IUnityContainer _unityContainer;

        public AssayUsageTrackOnRefsys(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this._unityContainer = container;
            this._eventAggregator = eventAggregator;
        }


        public DownloadAssaySourceEnum GetAssayReferenceSource(Guid assayId)
        {
            // The document is resolved on every call rather than cached, so the one current at
            // call time is used.
            UIIF.IValvariaDocument doc = _unityContainer.Resolve<UIIF.IValvariaDocument>();
            if (doc == null)
                return DownloadAssaySourceEnum.NotDownload;

            // Without an open case, no assay lookup is attempted.
            if (doc.GetCurrentCase() == null)
                return DownloadAssaySourceEnum.NotDownload;

            UIIF.IValvariaViewModel vm = doc.GetAssayViewModelByUUID(assayId);
            if (vm == null)
                return DownloadAssaySourceEnum.NotDownload;

            // A data object that does not implement IValvariaAssay is treated like a missing
            // assay.
            IValvariaAssay assay = vm.GetDataObject() as IValvariaAssay;
            if (assay == null || assay.Description == null)
                return DownloadAssaySourceEnum.NotDownload;

            DownloadAssaySourceEnum result = DownloadAssaySourceEnum.NotDownload;
            // Matching is exact and case-sensitive, so a different spelling, surrounding spaces or
            // a null reference matches nothing and leaves NotDownload.
            switch (assay.Description.SourceReference)
            {
                case "Statoil":
                    result = DownloadAssaySourceEnum.Statoil;
                    break;
                case "BP":
                    result = DownloadAssaySourceEnum.BP;
                    break;
                case "Chevron":
                    result = DownloadAssaySourceEnum.Chevron;
                    break;
                case "ExxonMobil":
                    result = DownloadAssaySourceEnum.ExxonMobil;
                    break;
                case "Total":
                    result = DownloadAssaySourceEnum.Total;
                    break;
                case "USDOE":
                    result = DownloadAssaySourceEnum.USDOE;
                    break;
                case "Equinor":
                    result = DownloadAssaySourceEnum.Equinor;
                    break;
            }
            return result;
        }
    }
}

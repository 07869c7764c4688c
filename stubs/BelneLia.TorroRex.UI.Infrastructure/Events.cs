// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), events: the UI events the
// parts publish (focus a tab, add tree nodes, close the assay watcher, refresh its ribbon and plot gallery).
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class VALVARIAFocusTabEventArgs : EventArgs
    {
        public List<Guid> AllAssayNameList { get; set; }
        public string TabName { get; set; }
        public IValvariaViewModel ViewModel { get; set; }
    }

    public class VALVARIAFocusTabEvent : CompositePresentationEvent<VALVARIAFocusTabEventArgs>
    {
    }

    public class VALVARIAAddNodeEventArgs : EventArgs
    {
        public IValvariaViewModel Updatenode { get; set; }
        public List<IValvariaViewModel> SubModels { get; set; }
    }

    public class VALVARIAAddNodeEvent : CompositePresentationEvent<VALVARIAAddNodeEventArgs>
    {
    }

    public class VALVARIAAssayWatcherScreenCloseEventArgs : EventArgs
    {
        public Guid AssayID { get; set; }
    }

    public class VALVARIAAssayWatcherScreenCloseEvent : CompositePresentationEvent<VALVARIAAssayWatcherScreenCloseEventArgs>
    {
    }

    public class AFAMRefreshAssayWatcherRibbonEventArgs : EventArgs
    {
        public Guid AssayId { get; set; }
        public string Tag { get; set; }
    }

    public class AFAMRefreshAssayWatcherRibbonEvents : CompositePresentationEvent<AFAMRefreshAssayWatcherRibbonEventArgs>
    {
    }

    public class AFAMUpdatePlotGalleryEventArgs : EventArgs
    {
    }

    public class AFAMUpdatePlotGalleryEvent : CompositePresentationEvent<AFAMUpdatePlotGalleryEventArgs>
    {
    }
}

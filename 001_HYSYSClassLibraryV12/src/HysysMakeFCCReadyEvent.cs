/*
 * Event and payload asking subscribers to make the carried assay FCC ready, published after a
 * failed readiness check.
 */
using BelneLia.Visualisation.CommonShell;
using System;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysMakeFCCReadyEvent : RoutedCompositePresentationEvent<HysysMakeFCCReadyEventArgs>
    {
    }

    public class HysysMakeFCCReadyEventArgs : EventArgs
    {
        public IValvariaAssay TargetAssay { get; set; }
    }
}

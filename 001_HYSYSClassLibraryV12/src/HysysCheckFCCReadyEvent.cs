/*
 * Event and payload for asking subscribers whether a fluid package is ready; a handler answers by
 * setting IsReady on the same object.
 */
using BelneLia.Visualisation.CommonShell;
using System;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysCheckFCCReadyEvent : RoutedCompositePresentationEvent<HysysCheckFCCReadyEventArgs>
    {
    }

    public class HysysCheckFCCReadyEventArgs : EventArgs
    {
        public IValvariaAssayRefsys RefsysFluidPkg { get; set; }

        public bool IsReady { get; set; }
    }
}

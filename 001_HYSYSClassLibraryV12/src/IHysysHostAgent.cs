/*
 * Declares a plug-in contract, extending IValvariaPlugIn, that builds back-blending assay view
 * models, resets every property table and customizes new view models by assay id.
 */
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IHysysHostAgent : IValvariaPlugIn
    {
        IValvariaViewModel CreateBackBlendingAssayViewModel(IValvariaAssay assay);
        void ResetAllPropertyTable();
        void CustomizeHysysDataForNewAddViewModel(List<Guid> assayid);
    }
}

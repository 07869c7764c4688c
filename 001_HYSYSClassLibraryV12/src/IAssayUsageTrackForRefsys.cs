using System;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IAssayUsageTrackForRefsys
    {
        /// <summary>
        /// Get the source where the assay is downloaded from
        /// </summary>
        /// <returns>source name</returns>
        DownloadAssaySourceEnum GetAssayReferenceSource(Guid assayId);
    }
}

/*
 * Lists the sources an assay can be downloaded from, with zero meaning not downloaded.
 */
namespace BelneLia.TorroRex.HysysHostWrapper
{
    public enum DownloadAssaySourceEnum
    {
        NotDownload = 0,
        ExxonMobil = 1,
        Total = 2,
        USDOE = 3,
        Statoil = 4,
        BP = 5,
        Chevron = 6,
        Equinor = 7
    }
}

/*
 * Named choices for a mass or volume basis, a distillation method, and yield points running from
 * IBP through fixed percentages to FBP.
 */
namespace SCDVisualization
{
    public enum Basis
    {
        Mass,
        Volume
    };
    public enum DistType
    {
        TBP,
        ASTM_D86,
        ASTM_D2887
    }
    public enum Yields
    {
        IBP,
        FivePC,
        TenPC,
        ThirtyPC,
        FiftyPC,
        SeventyPC,
        NintyPC,
        NintyFivePC,
        FBP
    }
}

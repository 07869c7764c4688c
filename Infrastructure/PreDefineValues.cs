// The holders of predefined values sit in BelneLia.TorroRex: callers in BelneLia.TorroRex.* use them without a using
// (files that name every Infrastructure type as Infrastructure.X still write AFAMPreDefineValue bare).
namespace BelneLia.TorroRex
{
    /// <summary>
    /// Predefined values of the assay model. Temperatures are in C (the model's SI temperature).
    /// </summary>
    public static class AFAMPreDefineValue
    {
        /// <summary>Marker temperature of a cut bound at the initial boiling point.</summary>
        public const double IBP = -12345.0;
        /// <summary>Marker temperature of a cut bound at the final boiling point.</summary>
        public const double FBP = 12345.0;
        /// <summary>Tolerance when comparing values.</summary>
        public const double Tol = 1.0e-6;
        /// <summary>Tolerance when comparing temperatures.</summary>
        public const double TempTol = 0.01;
    }

    /// <summary>
    /// Predefined values as the VALVARIA files name them.
    /// </summary>
    public static class VALVARIAPreDefineValue
    {
        public const double IBP = AFAMPreDefineValue.IBP;
        public const double FBP = AFAMPreDefineValue.FBP;
        /// <summary>Cut point "C5": normal boiling point of n-pentane.</summary>
        public const double C5 = 36.07;
        /// <summary>Marker of a missing number.</summary>
        public const double FEMPTY = -32767.0;
        public const double TOL = AFAMPreDefineValue.Tol;
    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// Names of assay properties used as keys.
    /// </summary>
    public static class AfamAssayProps
    {
        public const string CutYield = "CutYield";
        public const string CutYieldByVol = "CutYieldByVol";
        public const string CutYieldByWt = "CutYieldByWt";
        public const string MassFlow = "MassFlow";
    }
}

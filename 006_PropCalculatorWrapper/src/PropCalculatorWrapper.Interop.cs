/*
 * Declares this partial calculator class's per-instance state and its native entry points in
 * AFAMPropCalculator.dll and hyspropc.dll. Nothing here runs on its own; other members call these
 * declarations. Array data crosses the boundary in one of two ways: as blittable double[] that the
 * marshaler pins for the call, or as raw pointers that the caller must pin with fixed or
 * stackalloc. The many iKey-first imports read and write component properties and viscosity curves
 * inside a native object named by an int key. The imports from AFAMPropCalculator.dll use the
 * platform default calling convention. Those from hyspropc.dll declare Cdecl explicitly.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Public const, so its value is compiled into every assembly that reads it. Changing it
        /// has no effect on those assemblies until they are rebuilt.
        /// </summary>
        public const double NBS_RO60 = 998.9993;
        /// <summary>
        /// Serves as the default for the IBP and FBP arguments of Blend_TBP below. A call that
        /// omits either of them passes -32767 to the native routine.
        /// </summary>
        public const double FEMPTY = -32767;
        #region Private fields

        /// <summary>
        /// This and the other reference-typed fields below start as null. Reading a member through
        /// one before it is assigned throws NullReferenceException.
        /// </summary>
        private AfamBlendMixingRules myAbmr;

        /// <summary>
        /// Held per instance, so each calculator instance works against its own wrapper object.
        /// </summary>
        private ABMLWrapper myABML;
        /// <summary>
        /// Typed as an interface, so any implementation of IAfamPropertyList can be supplied.
        /// </summary>
        private IAfamPropertyList _propTable;
        private IAfamUnitTable _unitTable;
        private IAfamComponentList _compTable;

        /// <summary>
        /// Starts at -1, which lies outside every zero-based index range, so it cannot be mistaken
        /// for a real position.
        /// </summary>
        private int _pureIndex = -1;
        /// <summary>
        /// A List&lt;string&gt; keeps insertion order and allows duplicates. Membership tests on it
        /// are linear scans.
        /// </summary>
        private List<string> petroleumComps;
        /// <summary>
        /// A jagged array: each row is a separate double[] and can have its own length. A row may
        /// also be null even when the outer array exists.
        /// </summary>
        private double[][] CutDistillationCurves;
        /// <summary>
        /// Inside the Blend_TBP and Blend_CBP declarations, parameters named IBP shadow this
        /// constant. The Blend_TBP default there is FEMPTY, not this value.
        /// </summary>
        private const double IBP = -12345.0;
        /// <summary>
        /// Mirrors IBP with the opposite sign (+12345 against -12345). It is shadowed in the same
        /// way by the FBP parameters of Blend_TBP and Blend_CBP.
        /// </summary>
        private const double FBP = 12345.0;
        /// <summary>
        /// A two-level lookup: an outer string key selects an inner dictionary of named double
        /// values. Both levels throw KeyNotFoundException on a missing key when read with the
        /// indexer.
        /// </summary>
        private Dictionary<string, Dictionary<string, double>> estimatedLightEnds;
        /// <summary>
        /// Typed as IList&lt;int&gt;, so the object behind it may be read-only, in which case
        /// writes throw NotSupportedException.
        /// </summary>
        private IList<int> _heavyToLightStreamMap;
        /// <summary>
        /// A compile-time constant of 0.00001, suited to comparing doubles within a band rather
        /// than for exact equality.
        /// </summary>
        private const double COMPTOL = 1e-05;
        /// <summary>
        /// A list of flags read by position, so it only stays meaningful while its order matches
        /// the sequence it describes.
        /// </summary>
        private List<bool> IsHeavyCutsByVol;
        private IList<string> _validLightStreams;
        /// <summary>
        /// Has the same int type as the first argument of the handle-keyed property imports below.
        /// It can therefore be passed to them directly.
        /// </summary>
        private int iKey;
        /// <summary>
        /// This and the next two dictionaries are keyed by string. Add throws on a duplicate key,
        /// while indexer assignment silently replaces the existing value.
        /// </summary>
        private Dictionary<string, double> _molFraction;
        private Dictionary<string, double> _wtFraction;
        private Dictionary<string, double> _boilingPoint;
        /// <summary>
        /// Each value is an immutable Tuple. Changing either part of an entry means storing a new
        /// tuple under the key.
        /// </summary>
        private Dictionary<string, Tuple<int, string>> _refsysMap;
        #endregion

/************************************************** PropCalculatorWrapper Interop *****************************************/

        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", SetLastError = true)]
        private static extern bool SetDllDirectory(String lpPathName);
        
        /// <summary>
        /// P/Invoke resolves each import the first time it is called. SetDllDirectory above
        /// therefore has to run before the first call into AFAMPropCalculator.dll for its directory
        /// to be searched. Because SetLastError is set, Marshal.GetLastWin32Error gives the reason
        /// when it returns false. This import itself takes and returns one double by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double AnilinePointIndex1(
            double AnilinePoint);	//--double

        /// <summary>
        /// Takes one mixed index value and returns a double. No handle is passed, so the result
        /// depends only on the argument and on native state.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double AnilinePointFromIndex1Mix(
            double AnilinePointIdx1Mix);	//--double

        /// <summary>
        /// The first of two cloud-point index forms. The suffix 1 or 2 selects which native routine
        /// runs, and both have identical managed signatures.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double CloudPointIndex1(
            double CloudPointIndex);	//--double

        /// <summary>
        /// Returns a double from a mixed index of the first form. The compiler cannot tell it apart
        /// from the second-form twin if the names are swapped.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double CloudPointFromIndex1Mix(
            double CloudPointIdx1Mix);	//--double

        /// <summary>
        /// Same shape as CloudPointIndex1, but a different export, resolved by the method name
        /// since no EntryPoint is given.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double CloudPointIndex2(
            double CloudPointIndex);	//--double

        /// <summary>
        /// The second-form counterpart of CloudPointFromIndex1Mix.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double CloudPointFromIndex2Mix(
            double CloudPointIdx2Mix);	//--double

        /// <summary>
        /// Passes two double[] with no length. Blittable arrays are pinned and passed as pointers,
        /// so the native side's writes into D86_6 appear in the caller's array. Both arrays must be
        /// at least as long as the native routine reads and writes.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API6_TBPtoD86(
             double[] TBP_66,
             double[] D86_6
            );	//--bool

        /// <summary>
        /// The four input arrays marshal as pinned pointers, and nVolumeFraction is the count the
        /// native side reads from each. BlendedRON and BlendedMON are raw pointers to single
        /// doubles, so callers pass the addresses of locals, which need no pinning.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Healy_RONMON(
              double[] VolumeFraction,
             int nVolumeFraction,
              double[] RON,
              double[] MON,
              double[] Olefins,
              double[] Aromatics,
             double* BlendedRON,
             double* BlendedMON
            );	//-- bool

        /// <summary>
        /// A scalar correlation: two doubles in, one double out, with no buffers involved.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_CetaneIndexD976(
              double api,
              double d86t50
        );	//--double

        /// <summary>
        /// Takes four scalars by value. Argument order matters, because all four are double and a
        /// swap would compile unnoticed.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_CetaneIndexD4737(
              double sg,
              double d86t10,
              double d86t50,
              double d86T90
        );	//--double

        /// <summary>
        /// Same signature as API6_TBPtoD86 but a different export. Choosing between the two is only
        /// by method name.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A11_TBPtoD86(
              double[] TBP_66,
              double[] D86_6
            );	//--bool

        /// <summary>
        /// The Option variant of the import above. Its arrays follow the same no-length rule.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A11_TBPtoD86Option(
              double[] TBP_66,
              double[] D86_6
            );	//--bool

        /// <summary>
        /// VolFrac and FreezePoint are raw pointers, so callers pin arrays with fixed. nComp is the
        /// element count the native side reads from both arrays.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double Blend_FreezePoint(
              double* VolFrac,
              double* FreezePoint,
              int nComp
            );	//--double

        /// <summary>
        /// Takes one freeze point by value and returns a double.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double FreezePointIndex1(
              double FreezePoint);	//--double

        /// <summary>
        /// Returns a double from one mixed index value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double FreezePointFromIndex1Mix(
              double FreezePointIdx1Mix);	//--double

        /// <summary>
        /// Both arrays go without a length. The caller's arrays must cover every element the native
        /// side touches.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A31_TBPtoD2887(
            double[] TBP_8,
            double[] D2887
            );	//--bool

        /// <summary>
        /// The first of two viscosity index forms, scalar in and out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_ViscosityIndex1(
            double Visc);	//--double

        /// <summary>
        /// Inverse-direction twin of Blend_ViscosityIndex1 by name. The signatures alone cannot
        /// enforce that pairing.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_ViscosityFromIndex1Mix(
            double ViscMix);	//--double

        /// <summary>
        /// Second viscosity index form, with a signature identical to the first.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_ViscosityIndex2(
            double Visc);	//--double

        /// <summary>
        /// Counterpart of Blend_ViscosityIndex2.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_ViscosityFromIndex2Mix(
            double ViscMix);	//--double

        /// <summary>
        /// ndata is the number of x and y points read. npnts is the number of xval entries read and
        /// yval entries written, so yval must hold at least npnts doubles.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_spline(
         int ndata,
         double* x,
         double* y,
         int npnts,
         double* xval,
         double* yval
        );	//--bool

        /// <summary>
        /// No count is passed for x or y, so the number of entries read is fixed by the native
        /// routine. yval points to the caller's storage for the result.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_lstsqr(
           double* x,
           double* y,
           double xval,
           double* yval
        );	//--bool

        /// <summary>
        /// nYPoint sizes the tbp and Yield inputs. nCPoint sizes nbp and the Comp output.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_GetCompFromTBP(
           double* tbp,
           double* Yield,
         int nYPoint,
           double* nbp,
         double* Comp,
         int nCPoint
        );	//--bool

        /// <summary>
        /// nCuts sizes tbp and VolCuts, and nComps sizes nbp and VolComp. The isBPendPt default of
        /// true is compiled into each call that omits it, and a bool parameter marshals as a 4-byte
        /// BOOL by default.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_GetTBPCutsFromNBP(
           double* tbp,
           double* VolCuts,
             int nCuts,
           double* nbp,

           double* VolComp,
         int nComps,
            bool isBPendPt = true
            );	// --bool

        /// <summary>
        /// Idx is an int pointer, so it must be pinned from an int[], not a double[]. nComps sizes
        /// both arrays.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_SortNBP(
           double* sNBP,
           int* Idx,
         int nComps
            );	//--bool

        /// <summary>
        /// TUpper and TLower go by value. NBP, moleFrac and NewMoleFrac are sized by nComps.
        /// molarRatio's element count is not fixed by this signature.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_NBPTempBound(
           double TUpper,
           double TLower,
           double* NBP,
         double* moleFrac,
           int nComps,
           double* NewMoleFrac,
           double* molarRatio
        );	//--bool

        /// <summary>
        /// The TBP array comes first, as in the TBP-to-D86 imports. Because both parameters are
        /// double[], passing them in the wrong order would compile.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A11_D86toTBP(
              double[] TBP_6,
              double[] D86_6
            );	//--bool

        /// <summary>
        /// The Option variant of API3A11_D86toTBP, with the same argument order.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A11_D86toTBPOption(
              double[] TBP_6,
              double[] D86_6
            );	//--bool

        /// <summary>
        /// nRefPoint sizes the two reference arrays. nPoint sizes outTBP and outYield.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_GetTBPFromYield(
             double* refTBP,
             double* refYield,
             int nRefPoint,
             double* outTBP,
             double* outYield,
             int nPoint
            );	//--bool

        /// <summary>
        /// Lowercase parameter names aside, this has the same two-array shape and no-length rule as
        /// the other curve conversions.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool API3A31_D2887toTBP(
              double[] tbp,
              double[] d2887
            );	//--bool

        /// <summary>
        /// The first pour-point mixing form. nComp sizes both pointer arguments.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double PourPointMix1(
             double* VolFrac,
             double* PourPoints,
             int nComp
            );	//--double

        /// <summary>
        /// Same shape as PourPointMix1 but a different native routine.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double PourPointMix2(
              double* VolFrac,
              double* PourPoints,
              int nComp
            );	//--double

        /// <summary>
        /// Pinned VolFrac and FlashPoints arrays of nComp entries each, with one double returned.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double FlashPointMix1(
              double* VolFrac,
              double* FlashPoints,
              int nComp
            );	//--double

        /// <summary>
        /// First cloud-point mixing form, sized by nComp.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double CloudPointMix1(
              double* VolFrac,
              double* CloudPoints,
              int nComp
            );	//--double

        /// <summary>
        /// Second cloud-point mixing form, with an identical shape.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double CloudPointMix2(
              double* VolFrac,
              double* CloudPoints,
              int nComp
            );	//--double

        /// <summary>
        /// Mixes nComp RVP values weighted by the matching VolFrac entries, both read through
        /// pinned pointers.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double RVPMix1(
             double* VolFrac,
             double* RVPs,
             int nComp
            );	//--double

        /// <summary>
        /// Single value in and out. The same parameter name is reused by its inverse below.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double RVPIndex1(
              double rvp
            );	//--double

        /// <summary>
        /// The parameter is named rvp, but by the method name it takes a mixed index value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double RVPFromIndex1Mix(
              double rvp
            );	//--double

        /// <summary>
        /// Scalar pour-point index conversion.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double PourPointIndex1(
              double pp
            );	//--double

        /// <summary>
        /// Returns a double for one mixed pour-point index value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double PourPointFromIndex1Mix(
              double pp
            );	//--double

        /// <summary>
        /// Scalar flash-point index conversion.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double FlashPointIndex1(
              double fp
            );	//--double

        /// <summary>
        /// Returns a double for one mixed flash-point index value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double FlashPointFromIndex1Mix(
              double fp
            );	//--double

        /// <summary>
        /// TBP_4 comes first here, as it does in Blend_TBPtoD1160 below. The export name alone sets
        /// the direction of conversion.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_D1160toTBP(
             double[] TBP_4,
             double[] d1160
            );	//--bool

        /// <summary>
        /// Identical parameter list to Blend_D1160toTBP, so only the method name distinguishes the
        /// two.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_TBPtoD1160(
             double[] TBP_4,
             double[] d1160
            );	//--bool

        /// <summary>
        /// Three defaults are applied at each call site: isBPendPt true, and IBP and FBP equal to
        /// FEMPTY. The IBP and FBP parameters shadow the class constants of the same names, so
        /// those constants are not what gets passed. compCount sizes refVol and refNBP, and
        /// NumCutPoints sizes outTBP and Cuts.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_TBP(
            double* refVol,
            double* refNBP,
         int compCount,
            double* outTBP,
            double* Cuts,
         int NumCutPoints,
            bool isBPendPt = true,
            double IBP = FEMPTY,
            double FBP = FEMPTY
        );	//--bool

        /// <summary>
        /// compCount sizes the two reference arrays, and NumCutPoints sizes outD2887 and Cuts.
        /// isBPendPt defaults to true.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_D2887(
           double* refdVol,
           double* refNBP,
         int compCount,
           double* outD2887,
           double* Cuts,
         int NumCutPoints,
            bool isBPendPt = true
        );	//--bool

        /// <summary>
        /// Same layout as Blend_D2887, writing NumCutPoints values into outD86.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_D86(
             double* refVol,
             double* refNBP,
           int compCount,
           double* outD86,
            double* Cuts,
            int NumCutPoints,
            bool isBPendPt = true
        );	//--bool

        /// <summary>
        /// The Option variant of Blend_D86, with an identical parameter list.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_D86Option(
             double* refVol,
             double* refNBP,
            int compCount,
             double* outD86,
            double* Cuts,
            int NumCutPoints,
            bool isBPendPt = true
        );	//--bool

        /// <summary>
        /// Same layout again, with outD1160 as the NumCutPoints-long output.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_D1160(
           double* refVol,
           double* refNBP,
         int compCount,
           double* outD1160,
          double* Cuts,
         int NumCutPoints,
            bool isBPendPt = true
        );	//--bool

        /// <summary>
        /// IBP and FBP have no defaults here, so every call must pass both. outCBP's length is not
        /// given by any count parameter.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_CBP(
              double* refVol,
              double* refNBP,
            int compCount,
              double* outCBP,
              double IBP,
              double FBP
            );	//--bool

        /// <summary>
        /// Returns int rather than BOOL, so a nonzero result is not interpreted as success by the
        /// marshaler. refD86Size is the count read from refD86Yield and refD86.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int BlendD86toTBP(
              int refD86Size,
              double* refD86Yield,
              double* refD86,
              double* outTBP,
              double* outYield
            );	//--int

        /// <summary>
        /// The Option variant of BlendD86toTBP, with the same int result.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int BlendD86toTBPOption(
              int refD86Size,
              double* refD86Yield,
              double* refD86,
              double* outTBP,
              double* outYield
            );	//--int

        /// <summary>
        /// refD2887Size sizes both reference arrays. The output arrays have no count argument.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int BlendD2887toTBP(
              int refD2887Size,
              double* refD2887Yield,
              double* refD2887,
              double* outTBP,
              double* outYield
            );	//--int

        /// <summary>
        /// Adds per-component myCompMolWt and myCompDensity arrays plus inBasis and outBasis
        /// integers to the Blend_D2887 layout. The basis codes are plain ints whose accepted values
        /// are set natively.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_ModifiedD2887(
            double* refVol,
            double* refNBP,
         int compCount,
            double* outD2887,
            double* Cuts,
         int NumCutPoints,
            double* myCompMolWt,
            double* myCompDensity,
            int inBasis,
            int outBasis,
            bool isBPendPt = true
        );	//--bool

        /// <summary>
        /// refD1160Size sizes both reference inputs. The int result is passed through unchanged.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int BlendD1160toTBP(
              int refD1160Size,
              double* refD1160Yield,
              double* refD1160,
              double* outTBP,
              double* outYield
            );	//--int

        /// <summary>
        /// Takes no arguments and returns an int by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int D86BaseSize();	//--int

        /// <summary>
        /// The Option variant of D86BaseSize.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int D86BaseSizeOption();	//--int

        /// <summary>
        /// Argument-free int query, like the D86 versions.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int D2887BaseSize();	//--int

        /// <summary>
        /// Unlike the other size queries, it receives a reference yield array and its count
        /// refD1160size.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int D1160BaseSize(
              int refD1160size,
              double* refD1160Yield
            );	//--int

        /// <summary>
        /// Writes into outYields with no length argument. The caller's buffer must be at least as
        /// long as the native side writes.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void D86ValidYields(
              double* outYields
            );	//--void

        /// <summary>
        /// Option variant, with the same unbounded-buffer rule.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void D86ValidYieldsOption(
            double* outYields
            );	//--void

        /// <summary>
        /// The same buffer rule holds for the D2887 yields.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void D2887ValidYields(
              double* outYields
            );	//--void

        /// <summary>
        /// The same buffer rule holds for the D1160 yields.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void D1160ValidYields(
              double* outYields
            );	//--void

        /// <summary>
        /// The same buffer rule holds for the TBP yields.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void TBPValidYields(
              double* outYields
            );	//--void

        /// <summary>
        /// refD86Size sizes refD86Yield and refD86. CompSize sizes nbp and the retComp output. The
        /// void return means no success flag comes back.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_GetD86Comp(
              int refD86Size,
              double* refD86Yield,
              double* refD86,
              double* nbp,
              double* retComp,
              int CompSize
            );	//--void

        /// <summary>
        /// Option variant of Blend_GetD86Comp, with identical sizing.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_GetD86CompOption(
              int refD86Size,
              double* refD86Yield,
              double* refD86,
              double* nbp,
              double* retComp,
              int CompSize
            );	//--void

        /// <summary>
        /// Same sizing pattern, applied to D2887 reference data.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_GetD2887Comp(
              int refD2887Size,
              double* refD2887Yield,
              double* refD2887,
              double* nbp,
              double* retComp,
              int CompSize
            );	//--void

        /// <summary>
        /// Same sizing pattern, applied to D1160 reference data.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_GetD1160Comp(
              int refD1160Size,
              double* refD1160Yield,
              double* refD1160,
              double* nbp,
              double* retComp,
              int CompSize
            );	//--void

        /// <summary>
        /// Pinned VolFrac and SmokePoints arrays of nComp entries each.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double Blend_SmokePointMix1(
              double* VolFrac,
              double* SmokePoints,
              int nComp
            );	//--double

        /// <summary>
        /// Takes Den where Blend_CetaneIndexD976 takes api. Both are double, so the compiler cannot
        /// catch a mix-up.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_CetaneIndexD976_2(
              double Den,
              double d86t50
            );	//--double

        /// <summary>
        /// Same parameter list as Blend_CetaneIndexD976 under a different export name.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_CetaneIndexD976_3(
              double api,
              double d86t50
            );	//--double

        /// <summary>
        /// Parameter list identical to Blend_ModifiedD2887, so either can be called with the same
        /// buffers.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_D2887fromTBP(
              double* refVol,
               double* refNBP,
            int compCount,
               double* outD2887,
               double* Cuts,
            int NumCutPoints,
            double* myCompMolWt,
            double*  myCompDensity,
            int inBasis,
            int outBasis,
            bool isBPendPt = true
            );	//--bool

        /// <summary>
        /// Same signature and sizing as Blend_spline. yval must hold npnts values.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Simple_spline(
            int ndata,
            double* x,
            double*  y,
            int npnts,
            double* xval,
            double* yval
            );	//--bool

        /// <summary>
        /// Modifies yTemp in place. totalNum is its length, inpLower and inpUpper are index bounds
        /// within it, and min and max are bounds on values.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_CorrectUserCurveOverExtrapolation(
              double* yTemp,
              int inpLower,
              int inpUpper,
              int totalNum,
              double min,
              double max
            );	//--void

        /// <summary>
        /// Same argument layout as the spline imports. npnts values are written to yval.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_Linear(
              int ndata,
              double* x,
              double* y,
              int npnts,
              double* xval,
              double* yval
            );	//--bool

        /// <summary>
        /// Both viscosities come back through ref, which passes the address of the caller's
        /// variable, so the native side writes them in place. The BOOL result is marshaled as 4
        /// bytes.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_TwuVisc(
              double spgr,
              double centroidTemp,
              ref double kinVisc100F,
              ref double kinVisc210F
            );	//--bool

        /// <summary>
        /// Same output arrangement as Blend_TwuVisc, taking Kw and APIgr by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_APIVisc(
              double Kw,
              double APIgr,
              ref double kinVisc100F,
              ref double kinVisc210F
            );	//--bool

        /// <summary>
        /// The ratio is written through ref into the caller's variable.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_estimateCtoHRatio(
              double Tb,
              double spGr,
              ref double CtoHratio
            );	//--bool

        /// <summary>
        /// Scalar function of one double.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_gammln(
              double xx
            );	//--double

        /// <summary>
        /// Scalar function of x with two parameters, alpha and beta.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_gammafun(
              double x,
              double alpha,
              double beta
            );	//--double

        /// <summary>
        /// x, xl, xu, x2 and y2 point to single doubles that the native side may update in place
        /// between iterations. y, yspec and deltx go by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void Blend_whitson_convg(
             double* x,
             double y,
             double yspec,
             double* xl,
             double* xu,
             double* x2,
             double* y2,
             double deltx
            );	//--void

        /// <summary>
        /// Two scalars in, one out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_uopk(
              double mw,
              double sg
            );	//--double

        /// <summary>
        /// Takes bulksg and uopk and returns a double.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_mw(
              double bulksg,
              double uopk
            );	//--double

        /// <summary>
        /// Scalar in, scalar out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double ndtr(
              double x
            );	//--double

        /// <summary>
        /// Scalar in, scalar out, named as the counterpart of ndtr.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double ndtri(
              double y
            );	//--double

        /// <summary>
        /// Five inputs by value. cN and cA are both written through ref.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_EstimateNaphthenicByNDM(
              double dRI,
              double dMW,
              double dDen,
              double mySulfurSpec,
              double dBP,
              ref double cN,
              ref double cA
        );	//--bool

        /// <summary>
        /// One viscosity value in, one double out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_EstimateSofteningPoint(
              double viscCP
        );	//--double

        /// <summary>
        /// Takes one ratio and returns one estimate.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_EstimateCCR(
              double CtoHratio
        );	//--double

        /// <summary>
        /// Takes one ccr value and returns one estimate.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_EstimateC5asphaltenes(
              double ccr
        );	//--double

        /// <summary>
        /// Same two-argument shape as Blend_mw.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double Blend_sg(
              double mw,
              double uopk
        );	//--double

    /// <summary>
    /// nHypo sizes molfr, dMW, dDens and dBP. bulkMW, bulkSG and uopk come back through ref, while
    /// lightetstMW goes by value. A signature may mix raw pointers and ref like this.
    /// </summary>
    [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool Blend_Whitson(
          int nHypo,
          double* molfr,
          double* dMW,
          double* dDens,
          double* dBP,
          ref double bulkMW,
          ref double bulkSG,
          ref double uopk,
          double lightetstMW
        );	//--bool

        /// <summary>
        /// The cloud point is written through ref and a BOOL is returned.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_EstimateCloudPt(
              double dBP,
              double dSG,
              ref double dCloudPt
        );	//--bool

        /// <summary>
        /// Three inputs by value, with the pour point written through ref.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_estimatePourPointRiazi(
              double dVisc38,
              double dDens,
              double dMolWt,
              ref double dPourPt
        );	//--bool

        /// <summary>
        /// Writes three fractions, xP, xN and xA, through ref.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_EstimatePNAbyRiaziRoomi(
              double dRI,
              double dSG,
              ref double xP,
              ref double xN,
              ref double xA
        );	//--bool

        /// <summary>
        /// The sulphur estimate xS is written through ref.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool Blend_EstatimateBulkSulphurByRiazi(
              double dRI,
              double dMW,
              double dDen,
              ref double xS
        );	//--bool

        /// <summary>
        /// N is the number of X and Y points read. The fitted slope, intercept and correlation
        /// coefficient are written through ref.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void LineFit1(
              int N,
              double* X,
              double* Y,
              ref double slope,
              ref double intercept,
              ref double corcoeff
        );	//--void

        /// <summary>
        /// Identical signature to LineFit1, bound to a different export.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void pc_LineFit1(
              int N,
              double* X,
              double* Y,
              ref double slope,
              ref double intercept,
              ref double corcoeff
        );	//--void

        /// <summary>
        /// numCmp sizes all five pointer arrays, which must be pinned for the call. temp and pres
        /// go by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double xden2(
              int numCmp,
              double temp,
              double pres,
              double* frac,
              double* tc,
              double* pc,
              double* vchar,
              double* wsrk
        );	//--double

        /// <summary>
        /// vrzero and vrsig point to single outputs, so callers can pass the addresses of locals.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void costald(
              double tr,
              double* vrzero,
              double* vrsig
            );	//--void

        /// <summary>
        /// Two scalars in, one out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double ppress(
              double tr,
              double omega
        );	//--double

        /// <summary>
        /// Takes one scalar argument, tr.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double c1den(
              double tr
        );	//--double

        /// <summary>
        /// Three scalars in, one out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double satden(
              double tr,
              double vchar,
              double omega
        );	//--double

        /// <summary>
        /// np sizes temp and visc. theta_a and theta_b are float pointers, so their buffers must be
        /// float[] rather than double[]. The int result is passed back unchanged.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe int pc_fitvisc(
              int visctyp,
              int newcal,
              double press,
              double mw,
              double tc,
              double pc,
              double vc,
              int np,
              double* temp,
              double* visc,
              double vchar,
              double omegasrk,
              float* theta_a,
              float* theta_b,
              double w
            );	//--int

        /// <summary>
        /// Seven scalars by value, with one double returned.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double xden(
              double temp,
              double press,
              double tc,
              double pc,
              double vchar,
              double omega,
              double w
        );	//--double

        /// <summary>
        /// Takes no iKey, so callers cannot direct it at one property handle. The IBP and FBP
        /// parameter names shadow the class constants.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetOptions(
              double IBP,
              double FBP,
              int DistOp,
              int CurFit
        );	//--void

        /// <summary>
        /// SetOptions plus a fifth D86Option integer.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetOptionsNew(
              double IBP,
              double FBP,
              int DistOp,
              int CurFit,
              int D86Option
        );	//--void

        /// <summary>
        /// On 32-bit Windows, the suffix of a stdcall-decorated export name is the byte count of
        /// its arguments: 8+4+8+8+4+4 = 36 for three doubles and three 32-bit pointers. The name is
        /// fixed, so a 64-bit build of the library would need a different EntryPoint.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "_pc_Calc_API_5B1_1@36")] 
        private static extern unsafe void _pc_Calc_API_5B1_1
            (double m_TVPinPsia,
            double* RVP,
            double SqrtS,
            double RefTempInR,
            char* szMsg,
            char* szPhaseName
        );

        /// <summary>
        /// The byte count checks the same way: three doubles and three 32-bit pointers give
        /// 8+8+8+4+4+4 = 36. CalcTV, m_bf_df_Error and m_df are raw pointers to single values
        /// written by the native side.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "_pc_Calc_API_5B1_1TVP@36")]
        private static extern unsafe void _pc_Calc_API_5B1_1TVP
        (
        double RefTempInR,
            double RVP,
            double SqrtS,
            double* CalcTV,
            bool* m_bf_df_Error,
            double* m_df
        );

/********************************** Properties wrapper *********************************************/

            [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern long CreateViscHandler();

        /// <summary>
        /// The first of the iKey-first imports. Each identifies a native object by the int key, so
        /// the key must match the one the object was set up under.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetNumbComp(
            int iKey, 
            int tot);

        /// <summary>
        /// Reads back the count stored for iKey.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetNumbComp(int iKey);

        /// <summary>
        /// Stores a second count per key, separate from SetNumbComp.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetNumbHypoComp(
            int iKey, 
            int tot);

        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetNumbHypoComp(int iKey);

        /// <summary>
        /// A per-index setter taking a double. The index range it accepts is not fixed by this
        /// signature.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetDCompBPs(
            int iKey,
            int index,
            double val);

        /// <summary>
        /// Takes a double val even though it writes to a map position.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetImap(
            int iKey,
            int index,
            double val);

        /// <summary>
        /// val marshals as a 4-byte BOOL by default.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetTypeHc(
            int iKey,
            int index,
            bool val);

        /// <summary>
        /// The float parameter holds about 7 significant digits, so a double passed here is rounded
        /// on conversion. The same holds for every float setter below.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetMw(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetLiqDen(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetBoil(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetTc(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetPc(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetVc(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetOmega(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetVchar(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetWsrk(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Stored as float here. GetThetaA below returns a double, so a read-back has float
        /// precision.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetThetaA(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Float counterpart of GetThetaB.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetThetaB(
            int iKey, 
            int index, 
            float val);
        /// <summary>
        /// Per-index float setter, keyed by iKey and index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetVsdata(
            int iKey, 
            int index,
            float val);

        /// <summary>
        /// Returns a raw pointer into native memory. The marshaler neither copies nor frees it, and
        /// its length is not part of the signature.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetCpvVisc38(
             int iKey);
        /// <summary>
        /// Raw-pointer return, under the same rules as GetCpvVisc38.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetCpvVisc50(
             int iKey);
        /// <summary>
        /// Raw-pointer return, under the same rules as GetCpvVisc38.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetCpvVisc60(
             int iKey);
        /// <summary>
        /// Raw-pointer return, under the same rules as GetCpvVisc38.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetCpvVisc100(
             int iKey);

        /// <summary>
        /// This overload has no EntryPoint, so it binds to the same export name as the
        /// pointer-returning GetCpvVisc38 above. C# selects between the two by argument count
        /// alone.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetCpvVisc38(
             int iKey,
             int index);
        /// <summary>
        /// Binds to the same export name as the one-argument GetCpvVisc50.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetCpvVisc50(
             int iKey,
             int index);
        /// <summary>
        /// Binds to the same export name as the one-argument GetCpvVisc60.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetCpvVisc60(
             int iKey,
             int index);
        /// <summary>
        /// Binds to the same export name as the one-argument GetCpvVisc100.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetCpvVisc100(
             int iKey,
             int index);
        /// <summary>
        /// Per-index getter returning a double.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetThetaA(
             int iKey,
             int index);
        /// <summary>
        /// Per-index getter returning a double.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double GetThetaB(
            int iKey,
            int index);
        /// <summary>
        /// Returns an int rather than a bool, so the caller decides how to interpret its values.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int IsHypo(
            int iKey, 
            int index);
        /// <summary>
        /// Takes an int value, matching IsHypo's int result.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetIsHypo(
            int iKey, 
            int index, 
            int value);
        /// <summary>
        /// flag marshals as a 4-byte BOOL. Only iKey is given, so it applies per key, not per
        /// index.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetIsAspenProp(
            int iKey, 
            bool flag);
        /// <summary>
        /// Returns a count for iKey.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetNHypoCurves(
            int iKey);
        
        /// <summary>
        /// The return marshals as a 4-byte BOOL.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool IsKinVisc(
            int iKey);
        /// <summary>
        /// hypoViscCurve is a double**, an array of row pointers, and hypBP is a flat double
        /// buffer. Their sizes are not passed.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void GetHypoViscCrvsAndBP(int iKey, double** hypoViscCurve, double* hypBP);
        /// <summary>
        /// Returns a raw pointer into native memory, with its length not stated here.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetHypoTempCrvs(
            int iKey);
        
        /// <summary>
        /// Returns a point count for iKey.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetNumbBulkPts(
            int iKey);

        /// <summary>
        /// Returns a raw pointer whose readable length is not carried by this signature.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetBulkTemp(
            int iKey);
        /// <summary>
        /// Same raw-pointer return rule as GetBulkTemp.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetBulkValues(
            int iKey);
        /// <summary>
        /// Same raw-pointer return rule as GetBulkTemp.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double* GetCalcBulkValues(
            int iKey);
        
        /// <summary>
        /// molFrac carries no length, so the native side decides how many fractions it reads for
        /// this iKey. myT and myP go by value.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double LiquidMolarDensity(
            int iKey, 
            double myT, 
            double myP,
            double* molFrac);
        /// <summary>
        /// Same argument pattern as LiquidMolarDensity.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double LiquidViscosity(
            int iKey, 
            double myT, 
            double myP,
            double* molFrac);
        /// <summary>
        /// Same argument pattern as LiquidMolarDensity.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double LiquidMassDensity(
            int iKey, 
            double myT, 
            double myP,
            double* molFrac);
        /// <summary>
        /// Takes only the key and the mole fractions.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double MolecularWeight(
            int iKey,
            double* molFrac);
        /// <summary>
        /// Same argument pattern as LiquidMolarDensity.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double LiquidKinematicViscosity(
            int iKey, 
            double myT, 
            double myP,
            double* molFrac);
        
        /// <summary>
        /// Stores nCurves for iKey, with no result.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void SetNcurves(int iKey, int nCurves);
        /// <summary>
        /// Also takes nCurves and returns a 4-byte BOOL.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool InitializeMyCurves(int iKey, int nCurves);
        /// <summary>
        /// nPts sizes myCrvTemp and myBulkValues, which must be pinned for the call.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool SetMyBulkValues(
            int iKey,
            int nPts,
            double* myCrvTemp,
            double* myBulkValues);
        /// <summary>
        /// iCrv selects the curve and npts sizes myVcrv and myTcrv. myTemp is a single double, not
        /// an array.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe bool SetOneCurve(
            int iKey, 
            int iCrv, 
            int npts, 
            double myTemp, 
            double* myVcrv, 
            double* myTcrv);
        
        /// <summary>
        /// Takes only iKey and returns a 4-byte BOOL.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool CharacterizeViscosity(int iKey);
        
        /// <summary>
        /// Three scalars in, one double out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double EstimateRefractIdx(double rBoilTempVal, double rLiqDenVal, double rMolWeightVal); 
        
        /// <summary>
        /// Four raw pointers with no counts, so each buffer must be as long as the native routine
        /// reads.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe double estimate_octane(
            double* d86crv, 
            double* parafin, 
            double* napthene, 
            double* aromatic);
        
        /// <summary>
        /// Same parameter list as Blend_CorrectUserCurveOverExtrapolation, modifying yTemp in
        /// place.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern unsafe void CorrectExtrapolation(
            double* yTemp, 
            int inpLower, 
            int inpUpper, 
            int totalNum, 
            double min, 
            double max);
        /// <summary>
        /// Two scalars in, one double out.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern double MonClear(
            double RONClear, 
            double StdLiqDensitySI);

        /// <summary>
        /// An explicit EntryPoint means the C# method name can change without breaking the binding.
        /// For imports without one, the method name is the export name, and renaming it breaks
        /// resolution at first call.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_InitializeNRsolver@@YAXHHPEAN0@Z")]
        private static extern unsafe void Afam_InitializeNRsolver64(
             int numVars,
             int nIndepVars,
             double* xIndepVars,
             double* objfun
            );	//--void

        /// <summary>
        /// The 32-bit twin of the solver initializer. A process loads one build of the library, so
        /// only the variant whose decorated name exists there resolves. Calling the other throws
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_InitializeNRsolver@@YGXHHPAN0@Z")]
        private static extern unsafe void Afam_InitializeNRsolver32(
             int numVars,
             int nIndepVars,
             double* xIndepVars,
             double* objfun
            );	//--void

        /// <summary>
        /// FJac is a double**, a set of row pointers that must stay pinned while the native side
        /// writes through them.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeJacobian@@YAXPEANPEAPEAN@Z")]
        private static extern unsafe void ComputeJacobian64(
             double* X,
             double** FJac
        );	//--void

        /// <summary>
        /// 32-bit counterpart of ComputeJacobian64.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeJacobian@@YGXPANPAPAN@Z")]
        private static extern unsafe void ComputeJacobian32(
             double* X,
             double** FJac
        );	//--void

        /// <summary>
        /// X is read and Fvec is written. Their lengths are not part of the signature.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeRHS@@YAXPEAN0@Z")]
        private static extern unsafe void ComputeRHS64(
             double* X,
             double* Fvec
        );	//--void

        /// <summary>
        /// 32-bit counterpart of ComputeRHS64.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeRHS@@YGXPAN0@Z")]
        private static extern unsafe void ComputeRHS32(
             double* X,
             double* Fvec
        );	//--void

        /// <summary>
        /// Takes the Jacobian rows and the right-hand side, and writes the step into dx.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeNewDelta@@YAXPEAPEANPEAN1@Z")]
        private static extern unsafe void ComputeNewDelta64(
             double** FJac,
             double* Fvec,
             double* dx
            );	//--void

        /// <summary>
        /// 32-bit counterpart of ComputeNewDelta64.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_ComputeNewDelta@@YGXPAPANPAN1@Z")]
        private static extern unsafe void ComputeNewDelta32(
             double** FJac,
             double* Fvec,
             double* dx
            );	//--void

        /// <summary>
        /// The delegates marshal as function pointers, and the runtime does not keep them alive
        /// once this call returns. The caller must hold references for as long as the native side
        /// may invoke them.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_SetCallbacks@@YAXPEAX0@Z")]
        private static extern void SetCallbacks64(
            [MarshalAs(UnmanagedType.FunctionPtr)] NewIndepVars cbni,
            [MarshalAs(UnmanagedType.FunctionPtr)] ObjectiveFunction  cbof 
            );	//--void

        /// <summary>
        /// 32-bit counterpart, with the same delegate-lifetime rule.
        /// </summary>
        [DllImport("AFAMPropCalculator.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "?Afam_SetCallbacks@@YGXPAX0@Z")]
        private static extern void SetCallbacks32(
            [MarshalAs(UnmanagedType.FunctionPtr)] NewIndepVars cbni,
            [MarshalAs(UnmanagedType.FunctionPtr)] ObjectiveFunction  cbof 
            );	//--void

        /// <summary>
        /// Imports from hyspropc.dll state Cdecl explicitly. Moving a declaration between the two
        /// libraries means carrying its CallingConvention setting along with it.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_api(double boil, double liqden);

        /// <summary>
        /// Takes only a boiling value and returns a double.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_aspen_least_squares(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_aspen(double boil, double liqden); 

        /// <summary>
        /// Single-argument molecular weight routine, taking a boiling value.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_bergman(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_hariu_sage(double boil, double liqden);

        /// <summary>
        /// Single-argument form, taking only boil.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_katz_firoozabadi(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_katz_nokay(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_lee_kesler(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_pennstate(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_riazi_daubert(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_robinson_peng(double boil, double liqden);  

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_twu(double boil, double liqden);
  
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double mw_whitson(double boil, double liqden);

        /// <summary>
        /// Reverses the direction of the mw routines: takes molw and liqden and returns a double.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double nbp_hysim_default(double molw, double liqden);
    
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_aspen(double boil, double liqden);

        /// <summary>
        /// This routine and the other three-argument pc routines also take molw, so a molecular
        /// weight must be known first.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_bergman(double boil, double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_cavett(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_edmister(double boil, double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_lee_kesler(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_lydersen(double boil, double liqden, double molw);

        /// <summary>
        /// Takes molw alone.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_mathur(double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_pennstate(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_riazi_daubert(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_rowe(double boil, double liqden, double molw);

        /// <summary>
        /// Takes liqden and molw, with no boiling value.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_standing(double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double pc_twu(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_aspen(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_bergman(double boil, double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_cavett(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_chen_hu(double boil, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_eaton_porter(double boil, double liqden);

        /// <summary>
        /// Also needs pc, so a critical pressure must be computed before this is called.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_edmister(double boil, double liqden, double molw, double pc);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_lee_kesler(double boil, double liqden);

        /// <summary>
        /// Takes molw alone.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_mathur(double molw);

        /// <summary>
        /// Takes a boiling value only.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_meissner_redding(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_nokay(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_penn_state(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_riazi(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_roess(double boil, double liqden);

        /// <summary>
        /// Takes molw alone.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_rowe(double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_spencer_daubert(double boil, double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_standing(double liqden, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double tc_twu(double boil, double liqden);

        /// <summary>
        /// Takes pc, tc and w, so those three must be computed before the critical volume.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double vc_pitzer(double pc, double tc, double w);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double vc_twu(double boil, double liqden);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_bergman_pna(double boil, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_bergman(double boil);

        /// <summary>
        /// Needs t, tc, w, vc and molw, so critical properties must be available first.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_chueh_prausnitz(double t, double tc, double w, double vc, double molw);

        /// <summary>
        /// Needs t, tc, pc, w and molw.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_gunn_yamada(double t, double tc, double pc, double w, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_hariu_sage(double boil, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_katz_firoozabadi(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_lee_kesler(double boil);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_whitson(double boil, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_yarbourough(double molw);

        /// <summary>
        /// Needs t, tc, pc, vc and molw.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double sg_yen_woods(double t, double tc, double pc, double vc, double molw);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_bergman(double boil, double liqden, double molw);

        /// <summary>
        /// Needs pc and tc in addition to boil, liqden and molw.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_edmister(double boil, double liqden, double molw, double pc, double tc);

        /// <summary>
        /// Same inputs as w_edmister.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_lee_kesler(double boil, double liqden, double molw, double pc, double tc);

        /// <summary>
        /// Takes tc, pc and vc only.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_pitzer_curl(double tc, double pc, double vc);

        /// <summary>
        /// Takes tc and pc plus six more scalars a to f, all by value.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_definition(double tc, double pc, double a, double b, double c, double d, double e, double f);

        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_robinson_peng(double boil, double liqden, double molw);

        /// <summary>
        /// Argument order is boil, pc, tc, liqden. This differs from w_edmister's order, and all
        /// are double, so a misordering compiles.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double w_twu(double boil, double pc, double tc, double liqden);

        /// <summary>
        /// Seven scalars by value, with one double returned.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double fitvchar(double liqden, double omega, double mw, double tc, double pc, double tboil, double w);

        /// <summary>
        /// np sizes the yvis and tin buffers, which must be pinned. The remaining arguments are
        /// scalars, and the int result is passed back as is.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int comvis(int inv, 
            double px, 
            int cmpt, 
            double bpn, 
            double density, 
            double wn, 
            double mwn, 
            double tcn, 
            double pcn, 
            double vcn, 
            int np, 
            double* yvis, 
            double* tin , 
            int calvis, 
            double charv, 
            double wsrk);

        /// <summary>
        /// Seven scalars by value, with one double returned.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double nbsvisc(
            double tx, 
            double wn, 
            double mwn, 
            double tcn, 
            double pcn, 
            double vcn, 
            double dx);

        /// <summary>
        /// aterm and bterm are pointers through which the native side can write. apin and bpn go by
        /// value.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int twuvis(
            double* aterm, 
            double* bterm, 
            double apin, 
            double bpn);

        /// <summary>
        /// Five scalars by value, with one double returned.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern double chemvis(
            double tin, 
            double wn, 
            double mwn, 
            double tcn, 
            double pcn);

        /// <summary>
        /// z and b are raw pointers with no counts, so their lengths are fixed by the native
        /// routine.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int cubeq(double* z, double* b);

        /// <summary>
        /// Ncomp sizes the eleven per-component double arrays, the int HYSYSID array and the X
        /// fractions. PhaseId and PropId select what is computed, and prop receives the output.
        /// </summary>
        [DllImport("hyspropc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int CalculatePropFromAFAM(int Ncomp,
               double* tc, double* pc, double* vc, double* w, double* molw, double* boil, double* liqden, double* wsrk, double* vchar, 
               double* theta_A, double* theta_B, int* HYSYSID, int PhaseId, int PropId, 
               double Temp, double Pres, double* X, double* prop);
    }
}

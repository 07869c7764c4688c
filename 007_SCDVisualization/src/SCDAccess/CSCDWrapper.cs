/*
 * Exposes a native crude model library and a simulation host library to managed code through
 * P/Invoke. It keeps one native model handle, scdCtrlPtr, that each model-library wrapper passes
 * as its first argument, so XSCDcreate must run before any other model call and XSCDdestroy ends
 * the session. Most query wrappers follow the same steps: get a count from a count or info call,
 * allocate a zero-filled byte buffer of count × (MaxConfigStrLength + 1) bytes, let the native
 * call write zero-terminated names into it, and unpack it with convert2StringArrays only when the
 * call returns 0. Most wrappers start from status 1 and return it when no native call was made.
 * The host-library calls take an integer simulation number or a simulation name instead of the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Belnelia.SupplyChain.PIMS.ManagedXLP;

/// <summary>
/// Wrapper for the Crude Oil Crackdown Assay Model Solution Code (SCD)
/// </summary>
/// 
namespace SCDVisualization.SCDAccess
{
    /// <summary>
    /// Each public wrapper has the same name as a private extern and differs only by the leading
    /// IntPtr handle parameter. A call such as AddCrudeDefinition(scdCtrlPtr, crudeName,
    /// microCutSlateID) inside a wrapper therefore binds to the extern through overload resolution.
    /// If the handle argument were dropped, the call would bind back to the wrapper itself and
    /// recurse.
    /// </summary>
    public class CSCDWrapper
    {
        //******************************************************************************************
        //---------------NON-Model DLL calls-------------------
        [DllImport("oomfhost.dll",EntryPoint = "API_CanCreateSimServer",CallingConvention = CallingConvention.Cdecl)]
        private static extern bool API_CanCreateSimServer();

        /// <summary>
        /// No CharSet is given, so String arguments use the platform's default ANSI marshalling and
        /// reach the native side as zero-terminated 8-bit strings. The same holds for every string
        /// parameter below that has no explicit MarshalAs.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_CreateNewSimulation", CallingConvention = CallingConvention.Cdecl)]
        private static extern int API_CreateNewSimulation(String caseName, IntPtr IOOMFModelLoader);

        /// <summary>
        /// The bool return has no MarshalAs, like the other host-library bool returns. It is
        /// therefore read as a 4-byte Win32 BOOL, where any nonzero value becomes true.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_CloseOneSimulation", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool API_CloseOneSimulation(int whichone);

        /// <summary>
        /// bCmd goes across as a single ANSI string. The managed side adds no length or encoding
        /// handling, so characters outside the ANSI code page do not survive the call.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_ScriptExecute", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool API_ScriptExecute(int whichSim, String bCmd);

        /// <summary>
        /// value is passed as a pointer to a managed double that the native function fills. The
        /// bool return is the only signal of whether a value was found.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_GetVariableValueByName", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool API_GetVariableValueByName(int whichone, String varName, out double value);

        /// <summary>
        /// The return is a raw native pointer, not a marshalled string, and CharSet.Ansi affects
        /// only string parameters, of which this call has none. Any reading of the returned memory
        /// is left to the caller of SolveMethod, and iStatus is written through its pointer
        /// separately.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_Solve", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr API_Solve(int whichSim, out int iStatus);

        /// <summary>
        /// Unlike the other host calls, which take an integer simulation number, this one names the
        /// simulation by string.
        /// </summary>
        [DllImport("oomfhost.dll", EntryPoint = "API_ResetHisRptFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool API_ResetHisRptFile(string simName); 

        //---------------SCD Model DLL calls-------------------
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "XSCDcreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 XSCDcreate(out IntPtr scdCtrlPtr, Int32 traceLev, string SystemDir, string WorkDir, string OOMFDir);

        /// <summary>
        /// The handle is passed by value, so the native side cannot change the managed scdCtrlPtr
        /// field through this call.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "XSCDdestroy", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 XSCDdestroy(IntPtr scdCtrlPtr);

        /// <summary>
        /// Like every model-library entry point here, this returns an Int32 status. The wrappers in
        /// this class treat 0 as success and skip their result unpacking on any other value.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "EvaluateClosedFormModel", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 EvaluateClosedFormModel(IntPtr scdCtrlPtr);



        //Property Type Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddPropertyTypeDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddPropertyTypeDefinition(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, [MarshalAs(UnmanagedType.I1)] bool canBeNeg);

        /// <summary>
        /// Variant of AddPropertyTypeDefinition that takes numeric minVal/maxVal bounds in place of
        /// the canBeNeg flag.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddPropertyTypeDefinition2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddPropertyTypeDefinition2(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, double minVal, double maxVal);

        /// <summary>
        /// canBeNeg is marshalled as a one-byte value (UnmanagedType.I1). Without the attribute a
        /// bool parameter is sent as a 4-byte BOOL, which would change the stack layout the native
        /// side expects.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddPropertyTypeDefinition3", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddPropertyTypeDefinition3(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, Int32 blendRuleIndex,
            [MarshalAs(UnmanagedType.I1)] bool canBeNeg);

        /// <summary>
        /// This variant names the property that the blend rule refers to by string, where
        /// AddPropertyTypeDefinition3 passes an integer blendRuleIndex instead.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddPropertyTypeDefinition4", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddPropertyTypeDefinition4(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, string blndRuleProp,
            [MarshalAs(UnmanagedType.I1)] bool canBeNeg);

        /// <summary>
        /// Takes the same (propName, minVal, maxVal) shape as OverridePropertyTypeBounds. The two
        /// are distinct entry points, so swapping them changes which native routine runs.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetPropertyTypeBounds", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetPropertyTypeBounds(IntPtr scdCtrlPtr, string propName, double minVal, double maxVal);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "OverridePropertyTypeBounds", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 OverridePropertyTypeBounds(IntPtr scdCtrlPtr, string propName, double minVal, double maxVal);

        /// <summary>
        /// Analysis types are defined separately from property types, but GetPropertyTypeInfo
        /// queries both by name and reports which kind a name is through its isAnalysisType flag.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddAnalysisTypeDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddAnalysisTypeDefinition(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, [MarshalAs(UnmanagedType.I1)] bool canBeNeg);

        /// <summary>
        /// Bounded variant of AddAnalysisTypeDefinition, matching AddPropertyTypeDefinition2.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddAnalysisTypeDefinition2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddAnalysisTypeDefinition2(IntPtr scdCtrlPtr, string propName,
            Int32 blendRule, double minVal, double maxVal);

        //Micro Cut Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddMicroCutSlateDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddMicroCutSlateDefinition(IntPtr scdCtrlPtr,
            string mcSlateName, Int32 mcSlateID);

        /// <summary>
        /// Addresses the slate by the name given to AddMicroCutSlateDefinition. The pure flag is
        /// one byte (I1).
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddMicroCutDefToSlate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddMicroCutDefToSlate(IntPtr scdCtrlPtr,
            string mcSlateName, string mcName,
            double mcBP, double mcFVT, [MarshalAs(UnmanagedType.I1)] bool pure);

        /// <summary>
        /// Addresses the slate by the numeric ID given to AddMicroCutSlateDefinition rather than by
        /// name, and takes no mcFVT value.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddMicroCutDefToSlate2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddMicroCutDefToSlate2(IntPtr scdCtrlPtr,
            Int32 mcSlateID, string mcName,
            double mcBP, [MarshalAs(UnmanagedType.I1)] bool pure);

        //Crude Assay Definition and Feed Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeDefinition(IntPtr scdCtrlPtr,
            string crudeName, Int32 microCutSlateID);

        /// <summary>
        /// Adds the I1 flag bOpenProperties to the AddCrudeDefinition call. The slate ID ties the
        /// crude to a slate, and GetCrudeTypeInfo later reports that slate ID.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeDefinition2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeDefinition2(IntPtr scdCtrlPtr, string crudeName,
            [MarshalAs(UnmanagedType.I1)] bool bOpenProperties, Int32 microCutSlateID);

        /// <summary>
        /// valueArray is passed as a pointer to its first element with no length argument. The
        /// reading counterpart, GetCrudeTypePropertyArray, sizes its array from
        /// GetMicroCutSlateSize of the crude's slate.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeAssayProperty", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeAssayProperty(IntPtr scdCtrlPtr, string crudeName,
            string propName, double[] valueArray);

        /// <summary>
        /// Identifies the property by numeric ID instead of by name. IDs are what
        /// GetPropertyTypeInfo and GetCrudeTypePropertySet report.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeAssayProperty2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeAssayProperty2(IntPtr scdCtrlPtr, string crudeName,
            Int32 propID, double[] valueArray);

        //Crude Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeFeedDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeFeedDefinition(IntPtr scdCtrlPtr, string crudeFeedName,
            string crudeTypeName);

        /// <summary>
        /// The estimate comes with lower and upper flow bounds. GetCrudeFeedInfo reads all three
        /// back.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeFeedRateEstimate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeFeedRateEstimate(IntPtr scdCtrlPtr, string crudeFeedName,
            double estFlowRate, double loFlowBnd, double upFlowBnd);

        /// <summary>
        /// Estimate-only variant with no flow bounds.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeFeedRateEstimate2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeFeedRateEstimate2(IntPtr scdCtrlPtr, string crudeFeedName,
            double estFlowRate);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeMixDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeMixDefinition(IntPtr scdCtrlPtr, string crudeMixName);

        /// <summary>
        /// mixSourceType is an integer code passed through unchanged. GetCrudeMixerFeedSourceInfo
        /// returns the stored codes in crMixFeedSrcTypes.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddCrudeMixSource", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddCrudeMixSource(IntPtr scdCtrlPtr, string crudeMixName,
            string mixSourceName, Int32 mixSourceType);

        //Crude Column Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnDefinition(IntPtr scdCtrlPtr,
            string colName, string colTag, Int32 physTowerID);

        /// <summary>
        /// feedSourceType is the same kind of integer code used for mixer and splitter sources.
        /// GetCrudeColFeedSrcInfo returns it as feedSrcType.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnBottomFeedSource", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnBottomFeedSource(IntPtr scdCtrlPtr, string colName,
            string feedSourceName, Int32 feedSourceType);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnBottomFeedBounds", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnBottomFeedBounds(IntPtr scdCtrlPtr, string colName,
            double loFlowBnd, double upFlowBnd);

        /// <summary>
        /// ecpTagName is the tag string for the cut. AddColumnProductCut2 adds the default, offset
        /// and two separation values in the same call.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnProductCut", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnProductCut(IntPtr scdCtrlPtr, string colName,
            string prodName, string ecpTagName);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnProductCut2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnProductCut2(IntPtr scdCtrlPtr, string colName,
            string prodName, string ecpTagName, double ecpDefault,
            double ecpOffset, double siTop, double siBot);

        /// <summary>
        /// Keys the product by prodName alone, with no column name. ecpStepBnd is a third bound,
        /// alongside the lower and upper ones.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetPropertyCutECPBounds", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetPropertyCutECPBounds(IntPtr scdCtrlPtr, string prodName,
            double ecpLowerBnd, double ecpUpperBnd, double ecpStepBnd);

        /// <summary>
        /// Sets the same four values that AddColumnProductCut2 takes at creation.
        /// GetCrudeColProductCutParameters reads them back with their bounds.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetPropertyCutSeparationFactors", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetPropertyCutSeparationFactors(IntPtr scdCtrlPtr, string prodName,
            double ecpDefault, double ecpOffset, double siTop, double siBot);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnTopProductCut", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnTopProductCut(IntPtr scdCtrlPtr, string colName,
            string prodName);

        /// <summary>
        /// pureCompTAG is stored with the cut. GetCrudeColPureCompNames later returns stream names
        /// and component names as two parallel lists.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddColumnPureCompCut", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddColumnPureCompCut(IntPtr scdCtrlPtr, string colName,
            string pureCompName, string pureCompTAG);

        /// <summary>
        /// loBnd/upBnd are reported back as propLoBnds/propUpBnds by
        /// GetCrudeColProductCutPropertyNames.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddProductCutProperty", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddProductCutProperty(IntPtr scdCtrlPtr, string prodName,
            string propName, string cutPropTAG,
            double loBnd, double upBnd);

        //Crude Splitter Definition
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddStreamSplit", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddStreamSplit(IntPtr scdCtrlPtr, string spltName, Int32 nSpltProd,
            string feedSourceName, Int32 feedSourceType);

        /// <summary>
        /// Sets one fraction with bounds for the whole splitter. SetStreamSplitFractionEstimates2
        /// sets one per product number and adds a one-byte vary flag.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetStreamSplitFractionEstimates", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetStreamSplitFractionEstimates(IntPtr scdCtrlPtr, string spltName,
            double spltFrac, double lobnd, double upbnd);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetStreamSplitFractionEstimates2", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetStreamSplitFractionEstimates2(IntPtr scdCtrlPtr, string spltName,
            Int32 prodNumber, double spltFrac,
            double lobnd, double upbnd, [MarshalAs(UnmanagedType.I1)] bool vary);

        /// <summary>
        /// Each product of a splitter is identified by prodNumber. This call attaches a prodName
        /// and a publicName to it, and GetCrudeSplitterProdStreamInfo reports the number back.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetStreamSplitProdName", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetStreamSplitProdName(IntPtr scdCtrlPtr, string spltName,
            Int32 prodNumber, string prodName, string publicName);

        //Misc
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetPureComponent", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetPureComponent(IntPtr scdCtrlPtr, string cutName,
            [MarshalAs(UnmanagedType.I1)] bool isPureComponent);

        /// <summary>
        /// isRelative and biasIndep are both one-byte (I1) flags. termWt is passed through as a
        /// plain double.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetFixModelDataValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetFixModelDataValue(IntPtr scdCtrlPtr, string vname, double fixval, 
            double termWt, [MarshalAs(UnmanagedType.I1)] bool isRelative, [MarshalAs(UnmanagedType.I1)] bool biasIndep);

        /// <summary>
        /// Input-value counterpart of SetFixModelDataValue, without the biasIndep flag.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetFixModelInputDataValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetFixModelInputDataValue(IntPtr scdCtrlPtr, string vname, 
            double fixval, double termWt, [MarshalAs(UnmanagedType.I1)] bool isRelative);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "MakeAddReconObjVar", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MakeAddReconObjVar(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "ProcessFullCollection", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 ProcessFullCollection(IntPtr scdCtrlPtr);

        //Query
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "PropertyTypeCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PropertyTypeCount(IntPtr scdCtrlPtr);

        /// <summary>
        /// No buffer length crosses the boundary. The native side writes into whatever array the
        /// caller allocated, which is why GetPropertyTypeNames sizes the buffer from
        /// PropertyTypeCount first.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetPropertyTypeNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetPropertyTypeNames(IntPtr scdCtrlPtr, byte[] propNames);

        /// <summary>
        /// All six results come back through pointers. The two bools are one byte each (I1), so the
        /// managed locals must be bool, not int.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetPropertyTypeInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetPropertyTypeInfo(IntPtr scdCtrlPtr, string propName,
            ref Int32 propID, ref Int32 blendRule, ref double minVal, ref double maxVal,
            [MarshalAs(UnmanagedType.I1)] ref bool canBeNeg, [MarshalAs(UnmanagedType.I1)] ref bool isAnalysisType);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "MicroCutSlateCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MicroCutSlateCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutSlateNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetMicroCutSlateNames(IntPtr scdCtrlPtr, byte[] mcSlateNames);

        /// <summary>
        /// Both counts come back through ref pointers. mcCount is the number that
        /// GetMicroCutNamesInSlate and GetMicroCutInfoInSlate use to size their buffers.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutSlateInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetMicroCutSlateInfo(IntPtr scdCtrlPtr, string mcSlateName,
            ref Int32 mcSlateID, ref Int32 mcCount);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutNamesInSlate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetMicroCutNamesInSlate(IntPtr scdCtrlPtr, string mcSlateName, byte[] mcNames);

        /// <summary>
        /// bool[] is not blittable, so the [Out] attribute is what copies the native results back
        /// into the managed array after the call. Each element is one byte (I1). The double arrays
        /// are blittable and are written in place.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutInfoInSlate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetMicroCutInfoInSlate(IntPtr scdCtrlPtr, string mcSlateName,
            byte[] mcNames, double[] mcMidBP, double[] mcFVT, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] bool[] pureComp);

        /// <summary>
        /// Looks a slate up by ID, not by name. GetCrudeTypePropertyArray feeds it the slate ID
        /// that GetCrudeTypeInfo reports for a crude.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutSlateSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetMicroCutSlateSize(IntPtr scdCtrlPtr, Int32 mcSlateID);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CrudeTypeCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CrudeTypeCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeTypeNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeTypeNames(IntPtr scdCtrlPtr, byte[] crudeTypeNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeTypeInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeTypeInfo(IntPtr scdCtrlPtr, string crudeTypeName,
            ref Int32 mcSlateID, ref Int32 assayPropCount);

        /// <summary>
        /// propNames is a packed byte buffer and propIDs a parallel Int32 array. Both are sized by
        /// the caller from assayPropCount of GetCrudeTypeInfo.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeTypePropertySet", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeTypePropertySet(IntPtr scdCtrlPtr, string crudeTypeName,
            byte[] propNames, Int32[] propIDs);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeTypePropertyArray", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeTypePropertyArray(IntPtr scdCtrlPtr, string crudeTypeName,
            string propName, double[] propValArray);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CrudeFeedCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CrudeFeedCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeFeedNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeFeedNames(IntPtr scdCtrlPtr, byte[] crudeFeedNames);

        /// <summary>
        /// crudeTypeName is a caller buffer of one name slot, MaxConfigStrLength + 1 bytes. The
        /// three flow values come back by pointer.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeFeedInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeFeedInfo(IntPtr scdCtrlPtr, string crudeFeedName, byte[] crudeTypeName,
            ref double estFlow, ref double flowLoBnd, ref double flowUpBnd);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CrudeColumnCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CrudeColumnCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnNames(IntPtr scdCtrlPtr, byte[] crudeColNames,
            byte[] crudeColDesc);

        /// <summary>
        /// hasTopProductStream is a ref bool without MarshalAs, so it crosses as a 4-byte BOOL. The
        /// other bool results in this file are declared as one-byte I1.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnInfo(IntPtr scdCtrlPtr, string crudeColName, byte[] columnTag,
            byte[] crudeColDesc, ref Int32 physTowerID, ref Int32 prodDrawCount,
            ref Int32 pureCompCount, ref bool hasTopProductStream);

        /// <summary>
        /// feedSrcName fills a one-slot buffer. The type and the three flow values come back
        /// through pointers.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColFeedSrcInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColFeedSrcInfo(IntPtr scdCtrlPtr, string crudeColName,
            byte[] feedSrcName, ref Int32 feedSrcType, ref double estFeedFlow, ref double feedLoBound,
            ref double feedUpBound);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetAllColProductCutCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetAllColProductCutCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProductNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProductNames(IntPtr scdCtrlPtr, string crudeColName,
            byte[] prodCutNames);

        /// <summary>
        /// isTopProduct is a ref bool without MarshalAs and so crosses as a 4-byte BOOL.
        /// prodQualityCount is the count that GetCrudeColProductCutPropertyNames uses to size its
        /// arrays.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProductCutInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProductCutInfo(IntPtr scdCtrlPtr, string crudeColName, 
            string prodCutName, byte[] prodCutTagName,
            ref bool isTopProduct, ref Int32 prodQualityCount);

        /// <summary>
        /// Twelve values come back by pointer: a value, a lower and an upper bound for each of the
        /// ECP, the ECP offset, siTop and siBot.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProductCutParameters", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProductCutParameters(IntPtr scdCtrlPtr, string crudeColName, 
            string prodCutName,
            ref double ecpVal, ref double ecpLo, ref double ecpUp,
            ref double ecpOffset, ref double ecpOffsetLo, ref double ecpOffsetUp,
            ref double siTop, ref double siTopLo, ref double siTopUp,
            ref double siBot, ref double siBotLo, ref double siBotUp);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetAllColPureCompCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetAllColPureCompCount(IntPtr scdCtrlPtr);

        /// <summary>
        /// Two packed buffers are filled in parallel: stream names and the pure component names.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColPureCompNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColPureCompNames(IntPtr scdCtrlPtr, string crudeColName,
            byte[] pureCompStrmNames, byte[] pureCompNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnPureCompInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnPureCompInfo(IntPtr scdCtrlPtr, string crudeColName,
            string pureCompStrmName, byte[] pureCompName);

        /// <summary>
        /// Five parallel outputs, all sized by the caller to the same property count. Names and
        /// tags are packed byte buffers; IDs and bounds are plain arrays written in place.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProductCutPropertyNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProductCutPropertyNames(IntPtr scdCtrlPtr, string crudeColName,
            string prodCutName, byte[] propNames, Int32[] propIDs, byte[] cutPropTags,
            double[] propLoBnds, double[] propUpBnds);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CrudeMixerCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CrudeMixerCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerNames(IntPtr scdCtrlPtr, byte[] crudeMixerNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerInfo(IntPtr scdCtrlPtr, string crudeMixerName,
            byte[] prodTagName, ref Int32 crudeMixerFeedSrcCount, ref Int32 prodStrmEvalPropCnt);

        /// <summary>
        /// Names go into a packed buffer and the source type codes into a parallel Int32 array.
        /// Both are sized by the caller from crudeMixerFeedSrcCount.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerFeedSourceInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerFeedSourceInfo(IntPtr scdCtrlPtr, string crudeMixerName,
            byte[] crMixFeedSrcNames, Int32[] crMixFeedSrcTypes);

        /// <summary>
        /// Same five parallel outputs as GetCrudeColProductCutPropertyNames, but keyed by mixer
        /// name and sized from prodStrmEvalPropCnt.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerPropertyNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerPropertyNames(IntPtr scdCtrlPtr, string crudeMixerName,
            byte[] propNames, Int32[] propIDs, byte[] cutPropTags, double[] propLoBnds, double[] propUpBnds);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CrudeSplitterCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CrudeSplitterCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterNames(IntPtr scdCtrlPtr, byte[] crudeSplitterNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterInfo(IntPtr scdCtrlPtr, string crudeSplitterName,
            ref Int32 crudeSplitterProdStreamCount);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterFeedSourceInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterFeedSourceInfo(IntPtr scdCtrlPtr, string crudeSplitterName,
            byte[] crSpltFeedSrcName, ref Int32 crSpltFeedSrcType);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterProdStreamNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterProdStreamNames(IntPtr scdCtrlPtr, string crudeSplitterName,
            byte[] crSplitProdNames);

        /// <summary>
        /// Fills one name slot plus eight numeric results through pointers. varyInProblem is a
        /// one-byte bool (I1).
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterProdStreamInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterProdStreamInfo(IntPtr scdCtrlPtr, string crudeSplitterName,
            string crSplitProdName, byte[] spltProdInternalName,
            ref Int32 spltProdNumber, ref double spltFrac, ref double spltFracLoBnd,
            ref double spltFracUpBnd, ref double flowVal, ref double flowLoBnd,
            ref double flowUpBnd, [MarshalAs(UnmanagedType.I1)] ref bool varyInProblem);

        //Configuration
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeDefinitionConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeDefinitionConfig(IntPtr scdCtrlPtr, string crudeName, Int32 configState);

        /// <summary>
        /// Every configuration pair below follows this shape: the Set call passes an Int32
        /// configState, and the Get call returns it through a pointer. Values are passed through
        /// without interpretation on the managed side.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeDefinitionConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeDefinitionConfig(IntPtr scdCtrlPtr, string crudeName, ref Int32 configState);

        /// <summary>
        /// The assay property config is keyed by crude name and property name together.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeAssayPropertyConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeAssayPropertyConfig(IntPtr scdCtrlPtr, string crudeName, string propName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeAssayPropertyConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeAssayPropertyConfig(IntPtr scdCtrlPtr, string crudeName, string propName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeFeedDefinitionConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeFeedDefinitionConfig(IntPtr scdCtrlPtr, string crudeFeedName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeFeedDefinitionConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeFeedDefinitionConfig(IntPtr scdCtrlPtr, string crudeFeedName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeMixerConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeMixerConfig(IntPtr scdCtrlPtr, string crudeMixName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerConfig(IntPtr scdCtrlPtr, string crudeMixName, ref Int32 configState);

        /// <summary>
        /// The mixer feed config is keyed by mixer name and feed name together.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeMixerFeedConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeMixerFeedConfig(IntPtr scdCtrlPtr, string crudeMixName, string crudeMixFeedName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerFeedConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerFeedConfig(IntPtr scdCtrlPtr, string crudeMixName, string crudeMixFeedName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeMixerProdPropConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeMixerProdPropConfig(IntPtr scdCtrlPtr, string crudeMixName, string propName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeMixerProdPropConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeMixerProdPropConfig(IntPtr scdCtrlPtr, string crudeMixName, string propName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeColumnConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeColumnConfig(IntPtr scdCtrlPtr, string crudeColumnName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnConfig(IntPtr scdCtrlPtr, string crudeColumnName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeColumnProdCutConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeColumnProdCutConfig(IntPtr scdCtrlPtr, string crudeColumnName, string colProdCutName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnProdCutConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnProdCutConfig(IntPtr scdCtrlPtr, string crudeColumnName, string colProdCutName, ref Int32 configState);

        /// <summary>
        /// The product-cut property config needs three keys: column, product cut and property name.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeColumnProdCutPropConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeColumnProdCutPropConfig(IntPtr scdCtrlPtr, string crudeColumnName, string colProdCutName, string propName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnProdCutPropConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnProdCutPropConfig(IntPtr scdCtrlPtr, string crudeColumnName, string colProdCutName, string propName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeColumnPureCompConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeColumnPureCompConfig(IntPtr scdCtrlPtr, string crudeColumnName, string pureCompStrmName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColumnPureCompConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColumnPureCompConfig(IntPtr scdCtrlPtr, string crudeColumnName, string pureCompStrmName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeSplitterConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeSplitterConfig(IntPtr scdCtrlPtr, string crudeSplitName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterConfig(IntPtr scdCtrlPtr, string crudeSplitName, ref Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeSplitterProdConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeSplitterProdConfig(IntPtr scdCtrlPtr, string crudeSplitName, string crudeSplitProdName, Int32 configState);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeSplitterProdConfig", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeSplitterProdConfig(IntPtr scdCtrlPtr, string crudeSplitName, string crudeSplitProdName, ref Int32 configState);



        /// <summary>
        /// Takes no arguments besides the handle and returns only a status.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "ProcessConfiguration", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 ProcessConfiguration(IntPtr scdCtrlPtr);

        /// <summary>
        /// Full and active persistence both write to the file path given. RestoreConfiguration
        /// takes the same kind of path to read back.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "PersistFullConfiguration", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PersistFullConfiguration(IntPtr scdCtrlPtr, string scdBinaryFileSpec);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "PersistActiveConfiguration", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PersistActiveConfiguration(IntPtr scdCtrlPtr, string scdBinaryFileSpec);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "RestoreConfiguration", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 RestoreConfiguration(IntPtr scdCtrlPtr, string scdBinaryFileSpec);

        /// <summary>
        /// Acts on the whole model through the handle alone.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "XUpdateConfigInitialData", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 XUpdateConfigInitialData(IntPtr scdCtrlPtr);

        //Recipe and Results manipulation
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "AddVarNameToSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AddVarNameToSet(IntPtr scdCtrlPtr, Int32 pVarSetID, [MarshalAs(UnmanagedType.LPStr)] string varNameAdd);

        /// <summary>
        /// Takes only the handle and returns a status.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SynchronizeVariableSets", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SynchronizeVariableSets(IntPtr scdCtrlPtr);

        /// <summary>
        /// inputVals goes across as a pointer with no length. The array must hold as many values as
        /// the set identified by setHandle.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "PushVariableSetValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PushVariableSetValues(IntPtr scdCtrlPtr, Int32 setHandle, double[] inputVals);

        /// <summary>
        /// Shared by RetrieveOutputVariableSetValues and RetrieveInputVariableSetValues. Each
        /// passes a handle looked up by set name together with an array of that set's size.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "RetrieveVariableSetValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 RetrieveVariableSetValues(IntPtr scdCtrlPtr, Int32 setHandle, double[] outputVals);

        //Direct (Closed Form Solution Method)
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormDimensions", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormDimensions(IntPtr scdCtrlPtr, ref Int32 nIndVar,
            ref Int32 nDepVar, ref Int32 nEqn, ref Int32 nNZ);

        /// <summary>
        /// The buffer must hold nIndVar name slots. That count comes from GetClosedFormDimensions,
        /// which the caller has to run first.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormInputVarNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormInputVarNames(IntPtr scdCtrlPtr, byte[] inputNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormInputVarMinValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormInputVarMinValues(IntPtr scdCtrlPtr, double[] inputMinValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormInputVarMaxValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormInputVarMaxValues(IntPtr scdCtrlPtr, double[] inputMaxValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormInputVarValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormInputVarValues(IntPtr scdCtrlPtr, double[] inputValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormOutputVarNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormOutputVarNames(IntPtr scdCtrlPtr, byte[] outputNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormOutputVarMinValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormOutputVarMinValues(IntPtr scdCtrlPtr, double[] outputMinValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormOutputVarMaxValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormOutputVarMaxValues(IntPtr scdCtrlPtr, double[] outputMaxValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetClosedFormOutputVarValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetClosedFormOutputVarValues(IntPtr scdCtrlPtr, double[] outputValues);

        /// <summary>
        /// The model is solved in place through the handle. Results are read afterwards with the
        /// closed-form value getters or the variable-set retrieval calls.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SolveModelDirect", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SolveModelDirect(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "ReInitializeModelVariables", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 ReInitializeModelVariables(IntPtr scdCtrlPtr);

        //Open Equation Solution Method
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SolveModelOpenEquation", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SolveModelOpenEquation(IntPtr scdCtrlPtr);

        //Preferences
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "SetCrudeMdlPreference", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetCrudeMdlPreference(IntPtr scdCtrlPtr, string prefID, string prefVal);

        //XLP Interface call
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GenerateXLPMatrix", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GenerateXLPMatrix(IntPtr scdCtrlPtr, IntPtr workingXLP);

        /// <summary>
        /// Writes to the given file name instead of filling the XLP object held in workingXLP, as
        /// GenerateXLPMatrix does.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GeneratePersistAsXLPFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GeneratePersistAsXLPFile(IntPtr scdCtrlPtr, string filename);

        //---------------SCD OUT-OF-SCOPE Model DLL calls-------------------
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetColumnProductDistCurve", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetColumnProductDistCurve(IntPtr scdCtrlPtr, string ProdName, Int32 CurveType,
            double[] outCurve, double[] outTemp, Int32 np);

        /// <summary>
        /// ProdComp and Flow are caller arrays passed as pointers. NumComp is the only size
        /// information the native side receives.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProdCutComp", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProdCutComp(IntPtr scdCtrlPtr, string ProdName, double[] ProdComp,
            double[] Flow, Int32 NumComp);

        /// <summary>
        /// Count used by GetNamedInputSetNames to size its name buffer.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedInputSetCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedInputSetCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedOutputSetCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedOutputSetCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedInputSetNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedInputSetNames(IntPtr scdCtrlPtr, byte[] setNames);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedOutputSetNames", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedOutputSetNames(IntPtr scdCtrlPtr, byte[] setNames);

        /// <summary>
        /// setHandle and setCount come back by pointer. The handle is what
        /// RetrieveVariableSetValues takes, and the count sizes its array.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedInputSetInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedInputSetInfo(IntPtr scdCtrlPtr, string inputSetName,
            ref Int32 setHandle, ref Int32 setCount);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedOutputSetInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedOutputSetInfo(IntPtr scdCtrlPtr, string outputSetName,
            ref Int32 setHandle, ref Int32 setCount);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedInputSetVars", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedInputSetVars(IntPtr scdCtrlPtr, string inputSetName,
            byte[] setVarNames, double[] varValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetNamedOutputSetVars", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetNamedOutputSetVars(IntPtr scdCtrlPtr, string outputSetName,
            byte[] setVarNames, double[] varValues);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetOptionTableCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetOptionTableCount(IntPtr scdCtrlPtr);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetOptionTableEntries", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetOptionTableEntries(IntPtr scdCtrlPtr, byte[] optNames, byte[] optValues);

        /// <summary>
        /// setHandle and nSetSize are declared out here but ref in the column set calls below. Both
        /// forms pass a pointer to an Int32, so they behave the same at the native boundary.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateProdCutBulkOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateProdCutBulkOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string prodCutName, out Int32 setHandle, out Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateProdCutStreamOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateProdCutStreamOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string prodCutName, out Int32 setHandle, out Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateMixerFeedInputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateMixerFeedInputVarSet(IntPtr scdCtrlPtr, string setTag,
            string crmixername, out Int32 setHandle, out Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateMixerProdOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateMixerProdOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string crmixername, out Int32 setHandle, out Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateMixerProdStreamOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateMixerProdStreamOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string crmixername, out Int32 setHandle, out Int32 nSetSize);

        /// <summary>
        /// ref Int32 pointers. The public wrapper takes out parameters and zeroes them so they can
        /// be passed by ref.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateColumnFlowsOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateColumnFlowsOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string columnName, ref Int32 setHandle, ref Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateColumnChargeStreamOutputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateColumnChargeStreamOutputVarSet(IntPtr scdCtrlPtr, string setTag,
            string columnName, ref Int32 setHandle, ref Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateColumnECPInputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateColumnECPInputVarSet(IntPtr scdCtrlPtr, string setTag,
            string columnName, ref Int32 setHandle, ref Int32 nSetSize);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColFeedVarName", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColFeedVarName(IntPtr scdCtrlPtr, string crudeColName, byte[] feedVarName);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetCrudeColProdCutPropVarName", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GetCrudeColProdCutPropVarName(IntPtr scdCtrlPtr, string crudeColName, 
            string prodCutName, string propName, byte[] propVarName);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateColumnSIFactorInputVarSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateColumnSIFactorInputVarSet(IntPtr scdCtrlPtr, string setTag,
            string columnName, ref Int32 setHandle, ref Int32 nSetSize);

        /// <summary>
        /// factArr is a pointer with nSetSize as its declared length. The two must agree, since no
        /// other length crosses.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "UpdateColumnSIFactorsSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 UpdateColumnSIFactorsSet(IntPtr scdCtrlPtr, string columnName,
            Int32 nSetSize, double[] factArr);

        /// <summary>
        /// string[] is marshalled as an array of pointers to ANSI strings, one per name.
        /// CreateOutputVariableSet instead sends a single packed byte buffer.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateInputVariableSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateInputVariableSet(IntPtr scdCtrlPtr, string setTag,
            Int32 nSetSize, string[] inputNames, ref Int32 setHandle);

        /// <summary>
        /// outputNames is one packed byte buffer of zero-terminated names, built by
        /// convert2ByteArrays in the public wrapper.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "CreateOutputVariableSet", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 CreateOutputVariableSet(IntPtr scdCtrlPtr, string setTag,
            Int32 nSetSize, byte[] outputNames, ref Int32 setHandle);

        /// <summary>
        /// fractionArray and tempArray are pointers sized by the caller. arraySize is the only
        /// length the native side receives.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetTempCurveByCutName", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 GetTempCurveByCutName(IntPtr scdCtrlPtr, string cutName, Int32 arraySize,
            double[] fractionArray, double[] tempArray);

        /// <summary>
        /// Four counts come back by pointer. The wrappers below size their buffers and arrays from
        /// nStrmData and nTableRows.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutAssaySolutionInfo", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 GetMicroCutAssaySolutionInfo(IntPtr scdCtrlPtr, string colName,
            ref Int32 nStrmData, ref Int32 nMicrocuts, ref Int32 nQualities, ref Int32 nTableRows);

        /// <summary>
        /// nStrmData is both input and output (ref). The wrapper zeroes it before the call and uses
        /// the returned value as the number of tags to unpack.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutAssayStrmTags", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 GetMicroCutAssayStrmTags(IntPtr scdCtrlPtr, string colName,
            ref Int32 nStrmData, byte[] strmTags);

        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutAssayRowNameTags", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 GetMicroCutAssayRowNameTags(IntPtr scdCtrlPtr, string colName,
            ref Int32 nTableRows, byte[] rowNameTags);

        /// <summary>
        /// nTableRows is passed by ref. assayValues must already hold as many rows as
        /// GetMicroCutAssaySolutionInfo reported.
        /// </summary>
        [DllImport("XNLPCrudeMdl.dll", EntryPoint = "GetMicroCutAssayStreamValues", CallingConvention = CallingConvention.Cdecl)]
        extern private static Int32 GetMicroCutAssayStreamValues(IntPtr scdCtrlPtr, string colName,
            string strmTag, ref Int32 nTableRows, double[] assayValues);
        //****************************************************************************************
        //---------------------INSTANCE VARIABLES----------------------------
        protected IntPtr scdCtrlPtr = new IntPtr();
        /// <summary>
        /// Longest name the packed buffers allow for. Each name slot is MaxConfigStrLength + 1 = 62
        /// bytes to leave room for the terminating zero byte; for example, 3 names get a 186-byte
        /// buffer.
        /// </summary>
        private const int MaxConfigStrLength = 61;
        /// <summary>
        /// Native pointer taken from scdXLPManager once in the constructor. GenerateXLPMatrix hands
        /// it to the native library together with scdCtrlPtr.
        /// </summary>
        protected IntPtr workingXLP; 
        /// <summary>
        /// Created in the constructor with the name "SCDModel". XSCDdestroy calls its DestroyXLP
        /// before destroying the model handle.
        /// </summary>
        protected XLPManager scdXLPManager;
        /// <summary>
        /// Set to SystemDir by the public XSCDcreate. The class itself does not read it.
        /// </summary>
        protected string scdDirectory;

        //---------------------INSTANCE PROPERTY-----------------------------
        public IntPtr ScdCtrlPtr
        {
            get { return scdCtrlPtr; }
            // Replacing the handle redirects every later model wrapper call to another native
            // instance. XSCDdestroy releases whatever value is stored here when it runs.
            set { scdCtrlPtr = value; }
        }

        public XLPManager ScdXlpManager
        {
            // Read-only, because workingXLP was copied from this manager in the constructor.
            // Replacing the manager would leave the two out of step.
            get { return scdXLPManager; }
        }

        public string ScdDirectory
        {
            get { return scdDirectory; }
            // Only recorded by this class. XSCDcreate overwrites it with SystemDir each time it
            // runs.
            set { scdDirectory = value; }
        }
        //---------------------INSTANCE FUNCTIONS----------------------------
        public CSCDWrapper()
        {
            // Each wrapper instance owns its own XLP object, created here before any native model
            // exists.
            scdXLPManager = new XLPManager("SCDModel");
            // Caches the pointer so GenerateXLPMatrix can pass it without going through the
            // manager again.
            this.workingXLP = scdXLPManager.Ptr;
        }

        public bool CanCreateSimServer()
        {
            // Passes the host library's answer through unchanged. No model handle is involved.
            return API_CanCreateSimServer();
        }

        public int CreateNewSimulation(String caseName)
        {
            // new IntPtr() is IntPtr.Zero, so the simulation is always created with a null
            // model-loader pointer.
            IntPtr ioomfModelLoader = new IntPtr();

            return API_CreateNewSimulation(caseName, ioomfModelLoader);
        }

        public bool CloseSimulation(int whichone)
        {
            // whichone is passed through unchanged. The wrapper keeps no record of which
            // simulations are open.
            return API_CloseOneSimulation(whichone);
        }

        public bool ScriptExecute(int whichSim, String bCmd)
        {
            // Runs one command string against the simulation numbered whichSim and returns the
            // host's bool result.
            return API_ScriptExecute(whichSim, bCmd);
        }

        public bool GetVariableValueByName(int whichone, String varName, out double value)
        {
            // Passes the out value straight through, so value holds whatever the native call
            // wrote, together with its bool result.
            return API_GetVariableValueByName(whichone, varName, out value);
        }

        public IntPtr SolveMethod(int whichSim, out int iStatus)
        {
            IntPtr returnString;

            // iStatus is filled by the native call. The returned pointer is handed back unread.
            returnString = API_Solve(whichSim, out iStatus);
            return returnString;
        }

        public bool ResetHisRptFile(string simName)
        {
            bool returnBool;

            // Looks the simulation up by name rather than by number.
            returnBool = API_ResetHisRptFile(simName);
            return returnBool;
        }

        public Int32 XSCDcreate(Int32 trace, string SystemDir, string WorkDir, string OOMFDir)
        {
            // A container object for the SCD call to reference (set as class property)
            this.ScdDirectory = SystemDir;

            // The out argument writes the new native handle straight into the scdCtrlPtr field, so
            // every later model wrapper uses it. ScdDirectory is set first, so it is recorded even
            // when creation returns a nonzero status.
            return XSCDcreate(out scdCtrlPtr, trace, SystemDir, WorkDir, OOMFDir);
        }

        public Int32 XSCDdestroy()
        {
            // The XLP object is destroyed before the native model handle.
            scdXLPManager.DestroyXLP();
            // Returns the native status. scdCtrlPtr still holds the passed value after this call.
            return XSCDdestroy(this.scdCtrlPtr);
        }

        public Int32 EvaluateClosedFormModel()
        {
            // Takes no inputs besides the handle; the result is only the status.
            return EvaluateClosedFormModel(scdCtrlPtr);

        }

        //Property Type Definition
        public Int32 AddPropertyTypeDefinition(string propName, Int32 blendRule, bool canBeNeg)
        {
            // Like the other one-line wrappers below, this forwards its arguments after prepending
            // scdCtrlPtr and returns the native status unchanged.
            return AddPropertyTypeDefinition(scdCtrlPtr, propName, blendRule, canBeNeg);
        }

        public Int32 AddPropertyTypeDefinition2(string propName, Int32 blendRule,
            double minVal, double maxVal)
        {
            return AddPropertyTypeDefinition2(scdCtrlPtr, propName, blendRule, minVal, maxVal);
        }

        public Int32 AddPropertyTypeDefinition3(string propName, Int32 blendRule, Int32 blendRuleIndex,
            bool canBeNeg)
        {
            return AddPropertyTypeDefinition3(scdCtrlPtr, propName, blendRule, blendRuleIndex, canBeNeg);
        }

        public Int32 AddPropertyTypeDefinition4(string propName, Int32 blendRule, string blndRuleProp,
            bool canBeNeg)
        {
            return AddPropertyTypeDefinition4(scdCtrlPtr, propName, blendRule, blndRuleProp, canBeNeg);
        }

        public Int32 SetPropertyTypeBounds(string propName, double minVal, double maxVal)
        {
            return SetPropertyTypeBounds(scdCtrlPtr, propName, minVal, maxVal);
        }

        public Int32 OverridePropertyTypeBounds(string propName, double minVal, double maxVal)
        {
            return OverridePropertyTypeBounds(scdCtrlPtr, propName, minVal, maxVal);
        }

        public Int32 AddAnalysisTypeDefinition(string propName, Int32 blendRule, bool canBeNeg)
        {
            return AddAnalysisTypeDefinition(scdCtrlPtr, propName, blendRule, canBeNeg);
        }

        public Int32 AddAnalysisTypeDefinition2(string propName, Int32 blendRule,
            double minVal, double maxVal)
        {
            return AddAnalysisTypeDefinition2(scdCtrlPtr, propName, blendRule, minVal, maxVal);
        }

        //Micro Cut Definition
        public Int32 AddMicroCutSlateDefinition(string mcSlateName, Int32 mcSlateID)
        {
            // mcSlateID is the number later used by AddMicroCutDefToSlate2, AddCrudeDefinition and
            // GetMicroCutSlateSize to refer to this slate.
            return AddMicroCutSlateDefinition(scdCtrlPtr, mcSlateName, mcSlateID);
        }

        public Int32 AddMicroCutDefToSlate(string mcSlateName, string mcName,
            double mcBP, double mcFVT, bool pure)
        {
            return AddMicroCutDefToSlate(scdCtrlPtr, mcSlateName, mcName, mcBP, mcFVT, pure);
        }

        public Int32 AddMicroCutDefToSlate2(Int32 mcSlateID, string mcName,
            double mcBP, bool pure)
        {
            return AddMicroCutDefToSlate2(scdCtrlPtr, mcSlateID, mcName, mcBP, pure);
        }

        //Crude Assay Definition and Feed Definition
        public Int32 AddCrudeDefinition(string crudeName, Int32 microCutSlateID)
        {
            // The slate ID must already exist for the crude to be tied to it. GetCrudeTypeInfo
            // returns it later as mcSlateID.
            return AddCrudeDefinition(scdCtrlPtr, crudeName, microCutSlateID);
        }

        public Int32 AddCrudeDefinition2(string crudeName, bool bOpenProperties, Int32 microCutSlateID)
        {
            return AddCrudeDefinition2(scdCtrlPtr, crudeName, bOpenProperties, microCutSlateID);
        }

        public Int32 AddCrudeAssayProperty(string crudeName, string propName, double[] valueArray)
        {
            // No length is passed with valueArray. The native side receives only the pointer.
            return AddCrudeAssayProperty(scdCtrlPtr, crudeName, propName, valueArray);
        }

        public Int32 AddCrudeAssayProperty2(string crudeName, Int32 propID, double[] valueArray)
        {
            return AddCrudeAssayProperty2(scdCtrlPtr, crudeName, propID, valueArray);
        }

        //Crude Definition
        public Int32 AddCrudeFeedDefinition(string crudeFeedName, string crudeTypeName)
        {
            return AddCrudeFeedDefinition(scdCtrlPtr, crudeFeedName, crudeTypeName);
        }

        public Int32 SetCrudeFeedRateEstimate(string crudeFeedName,
            double estFlowRate, double loFlowBnd, double upFlowBnd)
        {
            // The three doubles are forwarded in order: estimate, lower bound, upper bound.
            return SetCrudeFeedRateEstimate(scdCtrlPtr, crudeFeedName, estFlowRate,
                loFlowBnd, upFlowBnd);
        }

        public Int32 SetCrudeFeedRateEstimate2(string crudeFeedName, double estFlowRate)
        {
            return SetCrudeFeedRateEstimate2(scdCtrlPtr, crudeFeedName, estFlowRate);
        }

        public Int32 AddCrudeMixDefinition(string crudeMixName)
        {
            return AddCrudeMixDefinition(scdCtrlPtr, crudeMixName);
        }

        public Int32 AddCrudeMixSource(string crudeMixName, string mixSourceName, Int32 mixSourceType)
        {
            return AddCrudeMixSource(scdCtrlPtr, crudeMixName, mixSourceName, mixSourceType);
        }

        //Crude Column Definition
        public Int32 AddColumnDefinition(string colName, string colTag, Int32 physTowerID)
        {
            // physTowerID is passed through unchanged. GetCrudeColumnInfo reports it back.
            return AddColumnDefinition(scdCtrlPtr, colName, colTag, physTowerID);
        }

        public Int32 AddColumnBottomFeedSource(string colName, string feedSourceName,
            Int32 feedSourceType)
        {
            return AddColumnBottomFeedSource(scdCtrlPtr, colName, feedSourceName, feedSourceType);
        }

        public Int32 AddColumnBottomFeedBounds(string colName, double loFlowBnd, double upFlowBnd)
        {
            return AddColumnBottomFeedBounds(scdCtrlPtr, colName, loFlowBnd, upFlowBnd);
        }

        public Int32 AddColumnProductCut(string colName, string prodName,
            string ecpTagName)
        {
            return AddColumnProductCut(scdCtrlPtr, colName, prodName, ecpTagName);
        }

        public Int32 AddColumnProductCut2(string colName, string prodName,
            string ecpTagName, double ecpDefault,
            double ecpOffset, double siTop, double siBot)
        {
            // Forwards the tag and all four numeric settings in one call, in the same order as the
            // extern.
            return AddColumnProductCut2(scdCtrlPtr, colName, prodName, ecpTagName,
                ecpDefault, ecpOffset, siTop, siBot);
        }

        public Int32 SetPropertyCutECPBounds(string prodName, double ecpLowerBnd,
            double ecpUpperBnd, double ecpStepBnd)
        {
            return SetPropertyCutECPBounds(scdCtrlPtr, prodName, ecpLowerBnd,
                ecpUpperBnd, ecpStepBnd);
        }

        public Int32 SetPropertyCutSeparationFactors(string prodName, double ecpDefault,
            double ecpOffset, double siTop, double siBot)
        {
            return SetPropertyCutSeparationFactors(scdCtrlPtr, prodName, ecpDefault,
                ecpOffset, siTop, siBot);
        }

        public Int32 AddColumnTopProductCut(string colName, string prodName)
        {
            return AddColumnTopProductCut(scdCtrlPtr, colName, prodName);
        }

        public Int32 AddColumnPureCompCut(string colName, string pureCompName,
            string pureCompTAG)
        {
            return AddColumnPureCompCut(scdCtrlPtr, colName, pureCompName, pureCompTAG);
        }

        public Int32 AddProductCutProperty(string prodName, string propName, string cutPropTAG,
            double loBnd, double upBnd)
        {
            return AddProductCutProperty(scdCtrlPtr, prodName, propName, cutPropTAG,
                loBnd, upBnd);
        }

        //Crude Splitter Definition
        public Int32 AddStreamSplit(string spltName, Int32 nSpltProd,
            string feedSourceName, Int32 feedSourceType)
        {
            // nSpltProd gives the number of products; the splitter's products are then addressed
            // by prodNumber in later calls.
            return AddStreamSplit(scdCtrlPtr, spltName, nSpltProd, feedSourceName,
                feedSourceType);
        }

        public Int32 SetStreamSplitFractionEstimates(string spltName,
            double spltFrac, double lobnd, double upbnd)
        {
            return SetStreamSplitFractionEstimates(scdCtrlPtr, spltName, spltFrac,
                lobnd, upbnd);
        }

        public Int32 SetStreamSplitFractionEstimates2(string spltName, Int32 prodNumber,
            double spltFrac, double lobnd, double upbnd, bool vary)
        {
            // vary is the one-byte flag reported back as varyInProblem by
            // GetCrudeSplitterProdStreamInfo.
            return SetStreamSplitFractionEstimates2(scdCtrlPtr, spltName, prodNumber, spltFrac,
                lobnd, upbnd, vary);
        }

        public Int32 SetStreamSplitProdName(string spltName, Int32 prodNumber,
            string prodName, string publicName)
        {
            return SetStreamSplitProdName(scdCtrlPtr, spltName, prodNumber, prodName, publicName);
        }

        //Misc
        public Int32 SetPureComponent(string cutName, bool isPureComponent)
        {
            return SetPureComponent(scdCtrlPtr, cutName, isPureComponent);
        }

        public Int32 SetFixModelDataValue(string vname, double fixval,
            double termWt, bool isRelative, bool biasIndep)
        {
            // Forwards all five arguments unchanged.
            return SetFixModelDataValue(scdCtrlPtr, vname, fixval, termWt, isRelative, biasIndep);
        }

        public Int32 SetFixModelInputDataValue(string vname,
            double fixval, double termWt, bool isRelative)
        {
            return SetFixModelInputDataValue(scdCtrlPtr, vname, fixval, termWt, isRelative);
        }

        // Adds the reconciliation objective variable that the fixed model data values are weighed into
        public Int32 MakeAddReconObjVar()
        {
            return MakeAddReconObjVar(scdCtrlPtr);
        }

        // Processes the configuration together with the collected fixed model data values
        public Int32 ProcessFullCollection()
        {
            return ProcessFullCollection(scdCtrlPtr);
        }

        //Query
        public Int32 PropertyTypeCount()
        {
            // Used by GetPropertyTypeNames to size its buffer. A value of 0 or less means no names
            // are fetched.
            return PropertyTypeCount(scdCtrlPtr);
        }

        public Int32 GetPropertyTypeNames(out string[] propNames)
        {
            // Stays 1 when there are no property types, so a zero count returns 1 with propNames
            // null.
            Int32 retVal = 1;
            propNames = null;
            Int32 propCnt = PropertyTypeCount();

            if (propCnt > 0)
            {
                // Example: 3 property types give 3 × 62 = 186 bytes. The array starts zero-filled,
                // so slots the native side leaves unwritten unpack as empty strings.
                byte[] tempBuf = new byte[propCnt * (MaxConfigStrLength + 1)];
                retVal = GetPropertyTypeNames(scdCtrlPtr, tempBuf);
                // Names are unpacked only on status 0. On any other status propNames stays null
                // and the status is returned.
                if (retVal == 0)
                {
                    propNames = new string[propCnt];
                    convert2StringArrays(propCnt, tempBuf, propNames);
                }
            }
            return retVal;
        }

        public Int32 GetPropertyTypeInfo(string propName, out Int32 propID,
            out Int32 blendRule, out double minVal, out double maxVal,
            out bool canBeNeg, out bool isAnalysisType)
        {
            // An out parameter must be assigned before it can be passed by ref, so each result is
            // pre-set. A field the native call does not write stays at 0, 0.0 or false.
            propID = 0;
            blendRule = 0;
            minVal = 0.0;
            maxVal = 0.0;
            canBeNeg = false;
            isAnalysisType = false;

            return GetPropertyTypeInfo(scdCtrlPtr, propName, ref propID,
                ref blendRule, ref minVal, ref maxVal, ref canBeNeg, ref isAnalysisType);
        }

        public Int32 MicroCutSlateCount()
        {
            return MicroCutSlateCount(scdCtrlPtr);
        }

        public Int32 GetMicroCutSlateNames(out string[] mcSlateNames)
        {
            Int32 retVal = 1;
            mcSlateNames = null;
            // Slate names follow the same count, buffer and unpack steps as property names.
            Int32 slateCnt = MicroCutSlateCount();

            if (slateCnt > 0)
            {
                byte[] tempBuf = new byte[slateCnt * (MaxConfigStrLength + 1)];
                retVal = GetMicroCutSlateNames(scdCtrlPtr, tempBuf);

                if (retVal == 0)
                {
                    mcSlateNames = new string[slateCnt];
                    convert2StringArrays(slateCnt, tempBuf, mcSlateNames);
                }
            }
            return retVal;
        }

        public Int32 GetMicroCutSlateInfo(string mcSlateName, out Int32 mcSlateID,
            out Int32 mcCount)
        {
            mcSlateID = 0;
            mcCount = 0;
            // Both outputs are zeroed first so they can be passed by ref to the native query.
            return GetMicroCutSlateInfo(scdCtrlPtr, mcSlateName, ref mcSlateID, ref mcCount);
        }

        public Int32 GetMicroCutNamesInSlate(string mcSlateName, out string[] mcNames)
        {
            Int32 retVal = 1;
            Int32 slateID = 0;
            Int32 slateCnt = 0;

            mcNames = null;
            // Calls the extern directly with the local refs. mcCount, held here as slateCnt, gives
            // the number of micro cuts in the named slate and sizes the name buffer.
            retVal = GetMicroCutSlateInfo(scdCtrlPtr, mcSlateName, ref slateID, ref slateCnt);

            // A failed lookup or an empty slate returns the lookup status with mcNames null. No
            // second native call is made.
            if ((retVal == 0) && (slateCnt > 0))
            {
                byte[] tempBuf = new byte[slateCnt * (MaxConfigStrLength + 1)];
                retVal = GetMicroCutNamesInSlate(scdCtrlPtr, mcSlateName, tempBuf);

                if (retVal == 0)
                {
                    mcNames = new string[slateCnt];
                    convert2StringArrays(slateCnt, tempBuf, mcNames);
                }
            }

            return retVal;
        }

        public Int32 GetMicroCutInfoInSlate(string mcSlateName, out string[] mcNames,
            out double[] mcMidBP, out double[] mcFVT, out bool[] pureComp)
        {
            Int32 retVal = 1;
            Int32 slateID = 0;
            Int32 slateCnt = 0;

            mcNames = null;
            mcFVT = null;
            mcMidBP = null;
            pureComp = null;

            // Goes through the public wrapper this time, which zero-fills slateID and slateCnt
            // before the native lookup.
            retVal = this.GetMicroCutSlateInfo(mcSlateName, out slateID, out slateCnt);

            if ((retVal == 0) && (slateCnt > 0))
            {
                byte[] tempBuf = new byte[slateCnt * (MaxConfigStrLength + 1)];
                // The numeric arrays are allocated before the call so the native side can write
                // into them. If the info call then fails, these three arrays are still returned
                // while mcNames stays null.
                mcFVT = new double[slateCnt];
                mcMidBP = new double[slateCnt];
                pureComp = new bool[slateCnt];

                // One call fills four parallel outputs. Entry i of mcMidBP, mcFVT and pureComp
                // belongs to the i-th name in tempBuf.
                retVal = GetMicroCutInfoInSlate(scdCtrlPtr, mcSlateName, tempBuf, mcMidBP, mcFVT, pureComp);

                if (retVal == 0)
                {
                    mcNames = new string[slateCnt];
                    convert2StringArrays(slateCnt, tempBuf, mcNames);
                }
            }

            return retVal;
        }

        public Int32 GetMicroCutSlateSize(Int32 mcSlateID)
        {
            // Returns the size itself, not a status. GetCrudeTypePropertyArray treats 0 or less as
            // nothing to fetch.
            return GetMicroCutSlateSize(scdCtrlPtr, mcSlateID);
        }

        public Int32 CrudeTypeCount()
        {
            Int32 retVal = CrudeTypeCount(scdCtrlPtr);
            return retVal;
        }

        public Int32 GetCrudeTypeNames(out string[] crudeTypeNames)
        {
            Int32 retVal = 1;
            Int32 typeCnt = 0;
            crudeTypeNames = null;

            // A count of 0 or less leaves retVal at 1 and crudeTypeNames null.
            typeCnt = this.CrudeTypeCount();

            if (typeCnt > 0)
            {
                byte[] tempBuf = new byte[typeCnt * (MaxConfigStrLength + 1)];
                retVal = GetCrudeTypeNames(scdCtrlPtr, tempBuf);
                if (retVal == 0)
                {
                    crudeTypeNames = new string[typeCnt];
                    convert2StringArrays(typeCnt, tempBuf, crudeTypeNames);
                }
            }
            return retVal;
        }

        public Int32 GetCrudeTypeInfo(string crudeTypeName, out Int32 mcSlateID,
            out Int32 assayPropCount)
        {
            mcSlateID = 0;
            assayPropCount = 0;
            // Zeroed first so the outputs can be passed by ref. mcSlateID and assayPropCount are
            // what GetCrudeTypePropertySet and GetCrudeTypePropertyArray size their arrays from.
            return GetCrudeTypeInfo(scdCtrlPtr, crudeTypeName, ref mcSlateID, ref assayPropCount);
        }

        public Int32 GetCrudeTypePropertySet(string crudeTypeName, out string[] propNames,
            out Int32[] propIDs)
        {
            Int32 retVal = 1;
            Int32 slateID = 0;
            Int32 propCount = 0;

            propNames = null;
            propIDs = null;

            // The info call's status is not kept. A failed lookup or a crude with no assay
            // properties returns 1 with both outputs null.
            if ((this.GetCrudeTypeInfo(crudeTypeName, out slateID, out propCount) == 0) && (propCount > 0))
            {
                byte[] tempBuf = new byte[propCount * (MaxConfigStrLength + 1)];
                // propIDs is allocated before the call, so on a native failure it is returned
                // filled as far as the native side got, while propNames stays null.
                propIDs = new Int32[propCount];
                retVal = GetCrudeTypePropertySet(scdCtrlPtr, crudeTypeName, tempBuf, propIDs);

                if (retVal == 0)
                {
                    propNames = new string[propCount];
                    convert2StringArrays(propCount, tempBuf, propNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeTypePropertyArray(string crudeTypeName, string propName,
            out double[] propValArray)
        {
            Int32 retVal = 1;
            Int32 slateID = 0;
            Int32 propCount = 0;

            propValArray = null;

            // The crude's slate ID decides the array length, so the returned values line up one to
            // one with the slate's entries.
            if (this.GetCrudeTypeInfo(crudeTypeName, out slateID, out propCount) == 0)
            {
                // Example: a crude tied to slate 2 whose size is 40 gets a 40-element array. A
                // size of 0 or less returns 1 with propValArray null and no native read.
                Int32 slateSize = this.GetMicroCutSlateSize(slateID);
                if (slateSize > 0)
                {
                    propValArray = new double[slateSize];

                    // The status is returned as is. On failure propValArray is still the allocated
                    // array.
                    retVal = GetCrudeTypePropertyArray(scdCtrlPtr, crudeTypeName, propName, propValArray);
                }
            }

            return retVal;
        }

        public Int32 CrudeFeedCount()
        {
            return CrudeFeedCount(scdCtrlPtr);
        }

        public Int32 GetCrudeFeedNames(out string[] crudeFeedNames)
        {
            Int32 retVal = 1;
            crudeFeedNames = null;

            // Feed names use the same count, buffer and unpack pattern as the other name lists.
            Int32 fdCnt = this.CrudeFeedCount();

            if (fdCnt > 0)
            {
                byte[] tempBuf = new byte[fdCnt * (MaxConfigStrLength + 1)];
                retVal = GetCrudeFeedNames(scdCtrlPtr, tempBuf);

                if (retVal == 0)
                {
                    crudeFeedNames = new string[fdCnt];
                    convert2StringArrays(fdCnt, tempBuf, crudeFeedNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeFeedInfo(string crudeFeedName, out string crudeTypeName,
            out double estFlow, out double flowLoBnd, out double flowUpBnd)
        {
            Int32 retVal = 1;
            crudeTypeName = null;
            estFlow = 0.0;
            flowLoBnd = 0.0;
            flowUpBnd = 0.0;

            // One name slot of MaxConfigStrLength + 1 bytes holds the single crude type name.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            retVal = GetCrudeFeedInfo(scdCtrlPtr, crudeFeedName, tempBuf, ref estFlow,
                ref flowLoBnd, ref flowUpBnd);

            if (retVal == 0)
            {
                // convert2StringArrays works on arrays, so a one-element array carries the single
                // name out. The same pattern is used wherever one name is returned.
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                crudeTypeName = tempString[0];
            }

            return retVal;
        }

        public Int32 CrudeColumnCount()
        {
            return CrudeColumnCount(scdCtrlPtr);
        }

        public Int32 GetCrudeColumnNames(out string[] crudeColNames, out string[] crudeColDesc)
        {
            Int32 retVal = 1;
            crudeColNames = null;
            crudeColDesc = null;
            // The same column count sizes two parallel buffers, one for names and one for
            // descriptions.
            Int32 colCnt = this.CrudeColumnCount();

            if (colCnt > 0)
            {
                byte[] tempBuf = new byte[colCnt * (MaxConfigStrLength + 1)];
                byte[] tempBuf2 = new byte[colCnt * (MaxConfigStrLength + 1)];
                // Both buffers are filled by one call. Entry i of crudeColDesc describes the
                // column named in entry i of crudeColNames.
                retVal = GetCrudeColumnNames(scdCtrlPtr, tempBuf, tempBuf2);

                if (retVal == 0)
                {
                    crudeColNames = new string[colCnt];
                    crudeColDesc = new string[colCnt];
                    convert2StringArrays(colCnt, tempBuf, crudeColNames);
                    convert2StringArrays(colCnt, tempBuf2, crudeColDesc);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeColumnInfo(string crudeColName, out string columnTag,
            out string crudeColDesc, out Int32 physTowerID, out Int32 prodDrawCount,
            out Int32 pureCompCount, out bool hasTopProductStream)
        {
            Int32 retVal = 1;
            columnTag = null;
            crudeColDesc = null;
            physTowerID = 0;
            prodDrawCount = 0;
            pureCompCount = 0;
            hasTopProductStream = false;

            // The tag and the description each get one name slot.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            byte[] tempBuf2 = new byte[MaxConfigStrLength + 1];

            // The bool and three counts come back through ref. The tag and description are
            // unpacked only on status 0; otherwise they stay null.
            retVal = GetCrudeColumnInfo(scdCtrlPtr, crudeColName, tempBuf, tempBuf2,
                ref physTowerID, ref prodDrawCount, ref pureCompCount,
                ref hasTopProductStream);

            if (retVal == 0)
            {
                string[] tempString1 = new string[1];
                string[] tempString2 = new string[1];
                convert2StringArrays(1, tempBuf, tempString1);
                convert2StringArrays(1, tempBuf2, tempString2);
                columnTag = tempString1[0];
                crudeColDesc = tempString2[0];
            }

            return retVal;
        }

        public Int32 GetCrudeColFeedSrcInfo(string crudeColName, out string feedSrcName,
            out Int32 feedSrcType, out double estFeedFlow,
            out double feedLoBound, out double feedUpBound)
        {
            Int32 retVal = 1;
            feedSrcName = null;
            feedSrcType = 0;
            estFeedFlow = 0.0;
            feedLoBound = 0.0;
            feedUpBound = 0.0;

            // One name slot for the feed source name. The type and flows come back by ref even
            // when the status is nonzero.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            retVal = GetCrudeColFeedSrcInfo(scdCtrlPtr, crudeColName, tempBuf, ref feedSrcType,
                ref estFeedFlow, ref feedLoBound, ref feedUpBound);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                feedSrcName = tempString[0];
            }

            return retVal;
        }

        public Int32 GetAllColProductCutCount()
        {
            return GetAllColProductCutCount(scdCtrlPtr);
        }

        public Int32 GetCrudeColProductNames(string crudeColName, out string[] prodCutNames)
        {
            Int32 retVal = 1;
            prodCutNames = null;
            // The count comes from a call that takes no column argument, so the buffer and result
            // array are sized by that count and not by this column's own cut count.
            int cutCount = this.GetAllColProductCutCount();

            if (cutCount > 0)
            {
                byte[] tempBuf = new byte[cutCount * (MaxConfigStrLength + 1)];
                retVal = GetCrudeColProductNames(scdCtrlPtr, crudeColName, tempBuf);

                if (retVal == 0)
                {
                    prodCutNames = new string[cutCount];
                    // Unwritten slots are zero bytes and become empty strings. Example: a count of
                    // 7 with 3 names written gives entries 0–2 filled and entries 3–6 as "".
                    convert2StringArrays(cutCount, tempBuf, prodCutNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeColProductCutInfo(string crudeColName, string prodCutName,
            out string prodCutTagName, out bool isTopProduct, out Int32 prodQualityCount)
        {
            Int32 retVal = 1;
            prodCutTagName = null;
            isTopProduct = false;
            prodQualityCount = 0;

            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            // isTopProduct and prodQualityCount come back by ref; only the tag depends on status
            // 0.
            retVal = GetCrudeColProductCutInfo(scdCtrlPtr, crudeColName, prodCutName, tempBuf,
                ref isTopProduct, ref prodQualityCount);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                prodCutTagName = tempString[0];
            }
            return retVal;
        }

        public Int32 GetCrudeColProductCutParameters(string crudeColName, string prodCutName,
            out double ecpVal, out double ecpLo, out double ecpUp,
            out double ecpOffset, out double ecpOffsetLo, out double ecpOffsetUp,
            out double siTop, out double siTopLo, out double siTopUp,
            out double siBot, out double siBotLo, out double siBotUp)
        {
            // All twelve outputs are pre-set to 0.0 so they can be passed by ref.
            ecpVal = 0.0;
            ecpLo = 0.0;
            ecpUp = 0.0;
            ecpOffset = 0.0;
            ecpOffsetLo = 0.0;
            ecpOffsetUp = 0.0;
            siTop = 0.0;
            siTopLo = 0.0;
            siTopUp = 0.0;
            siBot = 0.0;
            siBotLo = 0.0;
            siBotUp = 0.0;

            return GetCrudeColProductCutParameters(scdCtrlPtr, crudeColName, 
                prodCutName,
                ref ecpVal, ref ecpLo, ref ecpUp,
                ref ecpOffset, ref ecpOffsetLo, ref ecpOffsetUp,
                ref siTop, ref siTopLo, ref siTopUp,
                ref siBot, ref siBotLo, ref siBotUp);
        }

        public Int32 GetAllColPureCompCount()
        {
            return GetAllColPureCompCount(scdCtrlPtr);
        }

        public Int32 GetCrudeColPureCompNames(string crudeColName, out string[] pureCompStrmNames,
            out string[] pureCompNames)
        {
            Int32 retVal = 1;
            pureCompStrmNames = null;
            pureCompNames = null;
            // Sized like GetCrudeColProductNames, from a count with no column argument. Any extra
            // entries come back as empty strings in both arrays.
            int compCnt = this.GetAllColPureCompCount();

            if (compCnt > 0)
            {
                byte[] tempBuf = new byte[compCnt * (MaxConfigStrLength + 1)];
                byte[] tempBuf2 = new byte[compCnt * (MaxConfigStrLength + 1)];
                // Stream names and component names are filled in parallel, one pair per index.
                retVal = GetCrudeColPureCompNames(scdCtrlPtr, crudeColName, tempBuf, tempBuf2);

                if (retVal == 0)
                {
                    pureCompStrmNames = new string[compCnt];
                    pureCompNames = new string[compCnt];
                    convert2StringArrays(compCnt, tempBuf, pureCompStrmNames);
                    convert2StringArrays(compCnt, tempBuf2, pureCompNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeColumnPureCompInfo(string crudeColName, string pureCompStrmName,
            out string pureCompName)
        {
            Int32 retVal = 1;
            pureCompName = null;

            // One name slot for the component name belonging to the given stream.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            retVal = GetCrudeColumnPureCompInfo(scdCtrlPtr, crudeColName,
                pureCompStrmName, tempBuf);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                pureCompName = tempString[0];
            }

            return retVal;
        }

        public Int32 GetCrudeColProductCutPropertyNames(string crudeColName, string prodCutName,
            out string[] propNames, out Int32[] propIDs, out string[] cutPropTags,
            out double[] propLoBnds, out double[] propUpBnds)
        {
            Int32 retVal = 1;
            propNames = null;
            cutPropTags = null;
            propIDs = null;
            propLoBnds = null;
            propUpBnds = null;

            string prodcutTag = null;
            bool isTopProduct = false;
            Int32 propCount = 0;

            // The cut's prodQualityCount, read back as propCount, sizes all five outputs. The tag
            // and top-product flag are fetched but not used.
            retVal = this.GetCrudeColProductCutInfo(crudeColName, prodCutName,
                out prodcutTag, out isTopProduct, out propCount);

            // A failed info call or a count of 0 returns that status with every output null.
            if ((retVal == 0) && (propCount > 0))
            {
                byte[] tempBuf = new byte[propCount * (MaxConfigStrLength + 1)];
                byte[] tempBuf2 = new byte[propCount * (MaxConfigStrLength + 1)];
                // The three numeric arrays are allocated before the native call. On failure they
                // are returned while propNames and cutPropTags stay null.
                propIDs = new Int32[propCount];
                propLoBnds = new double[propCount];
                propUpBnds = new double[propCount];

                retVal = GetCrudeColProductCutPropertyNames(scdCtrlPtr, crudeColName, prodCutName,
                    tempBuf, propIDs, tempBuf2, propLoBnds, propUpBnds);

                if (retVal == 0)
                {
                    propNames = new string[propCount];
                    convert2StringArrays(propCount, tempBuf, propNames);
                    cutPropTags = new string[propCount];
                    convert2StringArrays(propCount, tempBuf2, cutPropTags);
                }
            }

            return retVal;
        }

        public Int32 CrudeMixerCount()
        {
            return CrudeMixerCount(scdCtrlPtr);
        }

        public Int32 GetCrudeMixerNames(out string[] crudeMixerNames)
        {
            Int32 retVal = 1;
            crudeMixerNames = null;

            // Mixer names use the shared count, buffer and unpack steps.
            Int32 mixerCnt = this.CrudeMixerCount();

            if (mixerCnt > 0)
            {
                byte[] tempBuf = new byte[mixerCnt * (MaxConfigStrLength + 1)];
                retVal = GetCrudeMixerNames(scdCtrlPtr, tempBuf);

                if (retVal == 0)
                {
                    crudeMixerNames = new string[mixerCnt];
                    convert2StringArrays(mixerCnt, tempBuf, crudeMixerNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeMixerInfo(string crudeMixerName, out string prodTagName,
            out Int32 crudeMixerFeedSrcCount, out Int32 prodStrmEvalPropCnt)
        {
            Int32 retVal = 1;
            crudeMixerFeedSrcCount = 0;
            prodStrmEvalPropCnt = 0;
            prodTagName = null;

            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            // The two counts come back by ref. prodTagName is set only on status 0.
            retVal = GetCrudeMixerInfo(scdCtrlPtr, crudeMixerName, tempBuf,
                ref crudeMixerFeedSrcCount, ref prodStrmEvalPropCnt);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                prodTagName = tempString[0];
            }

            return retVal;
        }

        public Int32 GetCrudeMixerFeedSourceInfo(string crudeMixerName, out string[] crMixFeedSrcNames,
            out Int32[] crMixFeedSrcTypes)
        {
            Int32 retVal = 1;
            crMixFeedSrcNames = null;
            crMixFeedSrcTypes = null;

            Int32 numSrc = 0;
            Int32 numEvals = 0;
            string tag;

            // Only numSrc is used here; it sizes the name buffer and the type array.
            retVal = this.GetCrudeMixerInfo(crudeMixerName, out tag, out numSrc, out numEvals);

            // A failed info call or a mixer with no sources returns that status with both outputs
            // null.
            if ((retVal == 0) && (numSrc > 0))
            {
                byte[] tempBuf = new byte[numSrc * (MaxConfigStrLength + 1)];
                // Allocated before the call, so on failure the type array is returned while
                // crMixFeedSrcNames stays null.
                crMixFeedSrcTypes = new Int32[numSrc];
                retVal = GetCrudeMixerFeedSourceInfo(scdCtrlPtr, crudeMixerName,
                    tempBuf, crMixFeedSrcTypes);

                if (retVal == 0)
                {
                    crMixFeedSrcNames = new string[numSrc];
                    convert2StringArrays(numSrc, tempBuf, crMixFeedSrcNames);
                }
            }

            return retVal;
        }

        //getCrudeMixerPropertyNames
        public Int32 GetCrudeMixerPropertyNames(string crudeMixerName, 
            out string[] propNames, out Int32[] propIDs, out string[] cutPropTags,
            out double[] propLoBnds, out double[] propUpBnds)
        {
            // Shares its steps with GetCrudeColProductCutPropertyNames, but takes its count from
            // prodStrmEvalPropCnt of GetCrudeMixerInfo.
            Int32 retVal = 1;
            propNames = null;
            cutPropTags = null;
            propIDs = null;
            propLoBnds = null;
            propUpBnds = null;

            string prodcutTag = null;
            Int32 numSrc = 0;
            Int32 numEvals = 0;

            retVal = this.GetCrudeMixerInfo(crudeMixerName, out prodcutTag, out numSrc,
                out numEvals);

            if ((retVal == 0) && (numEvals > 0))
            {
                byte[] tempBuf = new byte[numEvals * (MaxConfigStrLength + 1)];
                byte[] tempBuf2 = new byte[numEvals * (MaxConfigStrLength + 1)];
                propIDs = new Int32[numEvals];
                propLoBnds = new double[numEvals];
                propUpBnds = new double[numEvals];

                // One call fills the five parallel outputs. Names and tags are unpacked only on
                // status 0.
                retVal = GetCrudeMixerPropertyNames(scdCtrlPtr, crudeMixerName,
                    tempBuf, propIDs, tempBuf2, propLoBnds, propUpBnds);

                if (retVal == 0)
                {
                    propNames = new string[numEvals];
                    convert2StringArrays(numEvals, tempBuf, propNames);
                    cutPropTags = new string[numEvals];
                    convert2StringArrays(numEvals, tempBuf2, cutPropTags);
                }
            }

            return retVal;
        }

        public Int32 CrudeSplitterCount()
        {
            return CrudeSplitterCount(scdCtrlPtr);
        }

        public Int32 GetCrudeSplitterNames(out string[] crudeSplitterNames)
        {
            Int32 retVal = 1;
            crudeSplitterNames = null;

            // Splitter names use the shared count, buffer and unpack steps.
            Int32 splitCnt = this.CrudeSplitterCount();

            if (splitCnt > 0)
            {
                byte[] tempBuf = new byte[splitCnt * (MaxConfigStrLength + 1)];
                retVal = GetCrudeSplitterNames(scdCtrlPtr, tempBuf);

                if (retVal == 0)
                {
                    crudeSplitterNames = new string[splitCnt];
                    convert2StringArrays(splitCnt, tempBuf, crudeSplitterNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeSplitterInfo(string crudeSplitterName, out Int32 crudeSplitterProdStreamCount)
        {
            crudeSplitterProdStreamCount = 0;
            // Zeroed first so it can be passed by ref. The count sizes
            // GetCrudeSplitterProdStreamNames.
            return GetCrudeSplitterInfo(scdCtrlPtr, crudeSplitterName, ref crudeSplitterProdStreamCount);
        }

        public Int32 GetCrudeSplitterFeedSourceInfo(string crudeSplitterName, out string crSpltFeedSrcName,
            out Int32 crSpltFeedSrcType)
        {
            Int32 retVal = 1;
            crSpltFeedSrcName = null;
            crSpltFeedSrcType = 0;

            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            // One name slot for the feed source. The type comes back by ref.
            retVal = GetCrudeSplitterFeedSourceInfo(scdCtrlPtr, crudeSplitterName,
               tempBuf, ref crSpltFeedSrcType);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                crSpltFeedSrcName = tempString[0];
            }

            return retVal;
        }

        public Int32 GetCrudeSplitterProdStreamNames(string crudeSplitterName,
            out string[] crSplitProdNames)
        {
            Int32 retVal = 1;
            Int32 prodCnt = 0;
            crSplitProdNames = null;

            // GetCrudeSplitterInfo pre-sets prodCnt to 0. A lookup that leaves it there skips the
            // names call and returns the lookup's status.
            retVal = this.GetCrudeSplitterInfo(crudeSplitterName, out prodCnt);

            // The decision rests on prodCnt alone. When it is positive, the names call runs and
            // its status replaces the lookup's.
            if (prodCnt > 0)
            {
                byte[] tempBuf = new byte[prodCnt * (MaxConfigStrLength + 1)];
                retVal = GetCrudeSplitterProdStreamNames(scdCtrlPtr, crudeSplitterName, tempBuf);
                if (retVal == 0)
                {
                    crSplitProdNames = new string[prodCnt];
                    convert2StringArrays(prodCnt, tempBuf, crSplitProdNames);
                }
            }

            return retVal;
        }

        public Int32 GetCrudeSplitterProdStreamInfo(string crudeSplitterName,
            string crSplitProdName, out string spltProdInternalName, out Int32 spltProdNumber,
            out double spltFrac, out double spltFracLoBnd, 
            out double spltFracUpBnd, out double flowVal, out double flowLoBnd, 
            out double flowUpBnd, out bool varyInProblem)
        {
            Int32 retVal = 1;
            spltProdInternalName = null;
            spltFrac = 0.0;
            spltProdNumber = 0;
            spltFracLoBnd = 0.0;
            spltFracUpBnd = 0.0;
            flowVal = 0.0;
            flowLoBnd = 0.0;
            flowUpBnd = 0.0;
            varyInProblem = false;

            // One name slot for the internal product name. The number, fractions, flows and flag
            // all come back by ref.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            retVal = GetCrudeSplitterProdStreamInfo(scdCtrlPtr, crudeSplitterName, crSplitProdName,
                tempBuf, ref spltProdNumber, ref spltFrac, ref spltFracLoBnd,
                ref spltFracUpBnd, ref flowVal, ref flowLoBnd,
                ref flowUpBnd, ref varyInProblem);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                spltProdInternalName = tempString[0];
            }

            return retVal;
        }

        //Configuration
        public Int32 SetCrudeDefinitionConfig(string crudeName, Int32 configState)
        {
            // Like every configuration setter below, this forwards configState unchanged and
            // returns the native status.
            return SetCrudeDefinitionConfig(scdCtrlPtr, crudeName, configState);
        }

        public Int32 GetCrudeDefinitionConfig(string crudeName, out Int32 configState)
        {
            // configState is pre-set to 0 so it can be passed by ref. It stays 0 after a call that
            // does not write it.
            configState = 0;
            return GetCrudeDefinitionConfig(scdCtrlPtr, crudeName, ref configState);
        }

        public Int32 SetCrudeAssayPropertyConfig(string crudeName, string propName, Int32 configState)
        {
            return SetCrudeAssayPropertyConfig(scdCtrlPtr, crudeName, propName, configState);
        }

        public Int32 GetCrudeAssayPropertyConfig(string crudeName, string propName, out Int32 configState)
        {
            configState = 0;
            // Keyed by crude name and property name together, matching
            // SetCrudeAssayPropertyConfig.
            return GetCrudeAssayPropertyConfig(scdCtrlPtr, crudeName, propName, ref configState);
        }

        public Int32 SetCrudeFeedDefinitionConfig(string crudeFeedName, Int32 configState)
        {
            return SetCrudeFeedDefinitionConfig(scdCtrlPtr, crudeFeedName, configState);
        }

        public Int32 GetCrudeFeedDefinitionConfig(string crudeFeedName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeFeedDefinitionConfig(scdCtrlPtr, crudeFeedName, ref configState);
        }

        public Int32 SetCrudeMixerConfig(string crudeMixName, Int32 configState)
        {
            return SetCrudeMixerConfig(scdCtrlPtr, crudeMixName, configState);
        }

        public Int32 GetCrudeMixerConfig(string crudeMixName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeMixerConfig(scdCtrlPtr, crudeMixName, ref configState);
        }

        public Int32 SetCrudeMixerFeedConfig(string crudeMixName, 
            string crudeMixFeedName, Int32 configState)
        {
            return SetCrudeMixerFeedConfig(scdCtrlPtr, crudeMixName, crudeMixFeedName, configState);
        }

        public Int32 GetCrudeMixerFeedConfig(string crudeMixName, 
            string crudeMixFeedName, out Int32 configState)
        {
            configState = 0;
            // Keyed by mixer name and feed name together.
            return GetCrudeMixerFeedConfig(scdCtrlPtr, crudeMixName, crudeMixFeedName, ref configState);
        }

        public Int32 SetCrudeMixerProdPropConfig(string crudeMixName, string propName, Int32 configState)
        {
            return SetCrudeMixerProdPropConfig(scdCtrlPtr, crudeMixName, propName, configState);
        }

        public Int32 GetCrudeMixerProdPropConfig(string crudeMixName, string propName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeMixerProdPropConfig(scdCtrlPtr, crudeMixName, propName, ref configState);
        }

        public Int32 SetCrudeColumnConfig(string crudeColumnName, Int32 configState)
        {
            return SetCrudeColumnConfig(scdCtrlPtr, crudeColumnName, configState);
        }

        public Int32 GetCrudeColumnConfig(string crudeColumnName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeColumnConfig(scdCtrlPtr, crudeColumnName, ref configState);
        }

        public Int32 SetCrudeColumnProdCutConfig(string crudeColumnName,
            string colProdCutName, Int32 configState)
        {
            // Keyed by column and product cut name.
            return SetCrudeColumnProdCutConfig(scdCtrlPtr, crudeColumnName, 
                colProdCutName, configState);
        }

        public Int32 GetCrudeColumnProdCutConfig(string crudeColumnName,
            string colProdCutName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeColumnProdCutConfig(scdCtrlPtr, crudeColumnName, 
                colProdCutName, ref configState);
        }

        public Int32 SetCrudeColumnProdCutPropConfig(string crudeColumnName,
            string colProdCutName, string propName, Int32 configState)
        {
            return SetCrudeColumnProdCutPropConfig(scdCtrlPtr, crudeColumnName, 
                colProdCutName, propName, configState);
        }

        public Int32 GetCrudeColumnProdCutPropConfig(string crudeColumnName, 
            string colProdCutName, string propName, out Int32 configState)
        {
            configState = 0;
            // Three keys: column, product cut and property name.
            return GetCrudeColumnProdCutPropConfig(scdCtrlPtr, crudeColumnName,
                colProdCutName, propName, ref configState);
        }

        public Int32 SetCrudeColumnPureCompConfig(string crudeColumnName,
            string pureCompStrmName, Int32 configState)
        {
            return SetCrudeColumnPureCompConfig(scdCtrlPtr, crudeColumnName, 
                pureCompStrmName, configState);
        }

        public Int32 GetCrudeColumnPureCompConfig(string crudeColumnName,
            string pureCompStrmName, out Int32 configState)
        {
            configState = 0;
            // Keyed by column and pure component stream name.
            return GetCrudeColumnPureCompConfig(scdCtrlPtr, crudeColumnName,
                pureCompStrmName, ref configState);
        }

        public Int32 SetCrudeSplitterConfig(string crudeSplitName, Int32 configState)
        {
            return SetCrudeSplitterConfig(scdCtrlPtr, crudeSplitName, configState);
        }

        public Int32 GetCrudeSplitterConfig(string crudeSplitName, out Int32 configState)
        {
            configState = 0;
            return GetCrudeSplitterConfig(scdCtrlPtr, crudeSplitName, ref configState);
        }

        public Int32 SetCrudeSplitterProdConfig(string crudeSplitName, 
            string crudeSplitProdName, Int32 configState)
        {
            return SetCrudeSplitterProdConfig(scdCtrlPtr, crudeSplitName, 
                crudeSplitProdName, configState);
        }

        public Int32 GetCrudeSplitterProdConfig(string crudeSplitName,
            string crudeSplitProdName, out Int32 configState)
        {
            configState = 0;
            // Keyed by splitter name and splitter product name.
            return GetCrudeSplitterProdConfig(scdCtrlPtr, crudeSplitName, 
                crudeSplitProdName, ref configState);
        }



        public Int32 ProcessConfiguration()
        {
            // Acts on the whole model through the handle and returns only the status.
            return ProcessConfiguration(scdCtrlPtr);
        }

        public Int32 PersistFullConfiguration(string scdBinaryFileSpec)
        {
            // Writes to the path given. RestoreConfiguration reads from a path of the same kind.
            return PersistFullConfiguration(scdCtrlPtr, scdBinaryFileSpec);
        }

        public Int32 PersistActiveConfiguration(string scdBinaryFileSpec)
        {
            return PersistActiveConfiguration(scdCtrlPtr, scdBinaryFileSpec);
        }

        public Int32 RestoreConfiguration(string scdBinaryFileSpec)
        {
            // Returns the native status. The wrapper keeps no record of which file was restored.
            return RestoreConfiguration(scdCtrlPtr, scdBinaryFileSpec);
        }

        public Int32 XUpdateConfigInitialData()
        {
            // Forwards the handle only.
            return XUpdateConfigInitialData(scdCtrlPtr);
        }

        //Recipe and Results manipulation
        public Int32 AddVarNameToSet(Int32 pVarSetID, [MarshalAs(UnmanagedType.LPStr)]string varNameAdd)
        {
            // The MarshalAs attribute on this managed parameter has no effect on an ordinary
            // managed call. The LPStr marshalling comes from the extern declaration it forwards
            // to.
            return AddVarNameToSet(scdCtrlPtr, pVarSetID, varNameAdd);
        }

        public Int32 SynchronizeVariableSets()
        {
            // Takes only the handle; the set handles from the create calls are not passed here.
            return SynchronizeVariableSets(scdCtrlPtr);
        }


        public Int32 PushVariableSetValues(Int32 setHandle, double[] inputVals)
        {
            // inputVals is forwarded as is. Its length must match the set behind setHandle, since
            // no count crosses.
            return PushVariableSetValues(scdCtrlPtr, setHandle, inputVals);
        }

        public Int32 RetrieveOutputVariableSetValues(string setName, out double[] outputVals)
        {
            Int32 retVal = 1;
            Int32 setHandle = 0;
            Int32 setCount = 0;

            outputVals = null;

            // The set is found by name through GetNamedOutputSetInfo. An unknown name returns 1
            // with outputVals null and no native read.
            if (GetNamedOutputSetInfo(setName, out setHandle, out setCount) == 0)
            {
                outputVals = new double[setCount];

                // Every slot starts as NaN, so any entry the native side does not write reads as
                // NaN rather than 0. Example: a set of 4 gives {NaN, NaN, NaN, NaN} before the
                // call.
                for (int ii = 0; ii < setCount; ii++)
                {
                    outputVals[ii] = double.NaN;
                }

                // Reads the values through the handle looked up by name, so a caller needs no
                // handle of its own.
                retVal = RetrieveVariableSetValues(scdCtrlPtr, setHandle, outputVals);
            }

            return retVal;
        }

        public Int32 RetrieveInputVariableSetValues(string setName, out double[] outputVals)
        {
            Int32 retVal = 1;
            Int32 setHandle = 0;
            Int32 setCount = 0;

            outputVals = null;

            // Looks the name up among input sets rather than output sets; the rest mirrors
            // RetrieveOutputVariableSetValues.
            if (GetNamedInputSetInfo(setName, out setHandle, out setCount) == 0)
            {
                outputVals = new double[setCount];

                for (int ii = 0; ii < setCount; ii++)
                {
                    outputVals[ii] = double.NaN;
                }

                // The native status is returned from inside the branch. A failed lookup falls
                // through and returns 1.
                return RetrieveVariableSetValues(scdCtrlPtr, setHandle, outputVals);
            }

            return retVal;
        }

        //Direct (Closed Form Solution Method)
        public Int32 GetClosedFormDimensions(out Int32 nIndVar,
            out Int32 nDepVar, out Int32 nEqn, out Int32 nNZ)
        {
            nIndVar = 0;
            nDepVar = 0;
            nEqn = 0;
            nNZ = 0;
            // The four counts come back by ref. nIndVar and nDepVar size the arrays of the
            // closed-form getters below, so this must run first.
            return GetClosedFormDimensions(scdCtrlPtr, ref nIndVar, ref nDepVar, ref nEqn, ref nNZ);
        }

        public Int32 GetClosedFormInputVarNames(Int32 nIndVar, out string[] inputNames)
        {
            Int32 retVal = 1;
            inputNames = null;

            // A negative nIndVar throws OverflowException here, before any native call.
            byte[] tempBuf = new byte[nIndVar * (MaxConfigStrLength + 1)];
            retVal = GetClosedFormInputVarNames(scdCtrlPtr, tempBuf);

            if (retVal == 0)
            {
                inputNames = new string[nIndVar];

                for (int ii = 0; ii < nIndVar; ii++)
                {
                    // Entries start as "" and are then overwritten by convert2StringArrays, which
                    // assigns every index up to nIndVar.
                    inputNames[ii] = "";
                }

                convert2StringArrays(nIndVar, tempBuf, inputNames);
            }

            return retVal;
        }

        public Int32 GetClosedFormInputVarMinValues(Int32 nIndVar, out double[] inputMinValues)
        {
            Int32 retVal = 1;
            inputMinValues = null;
            // The array exists even if the native call fails, so callers must check the returned
            // status rather than null.
            inputMinValues = new double[nIndVar];

            for (int ii = 0; ii < nIndVar; ii++)
            {
                // NaN pre-fill marks any entry the native call leaves unwritten.
                inputMinValues[ii] = double.NaN;
            }

            retVal = GetClosedFormInputVarMinValues(scdCtrlPtr, inputMinValues);
            return retVal;
        }

        public Int32 GetClosedFormInputVarMaxValues(Int32 nIndVar, out double[] inputMaxValues)
        {
            Int32 retVal = 1;
            inputMaxValues = null;
            // Sized and NaN-filled like the minimum values, with one slot per input variable.
            inputMaxValues = new double[nIndVar];

            for (int ii = 0; ii < nIndVar; ii++)
            {
                inputMaxValues[ii] = double.NaN;
            }

            retVal = GetClosedFormInputVarMaxValues(scdCtrlPtr, inputMaxValues);
            return retVal;
        }

        public Int32 GetClosedFormInputVarValues(Int32 nIndVar, out double[] inputValues)
        {
            Int32 retVal = 1;
            inputValues = null;
            // Current input values use the same NaN pre-fill and are sized by the caller's count.
            inputValues = new double[nIndVar];

            for (int ii = 0; ii < nIndVar; ii++)
            {
                inputValues[ii] = double.NaN;
            }

            retVal = GetClosedFormInputVarValues(scdCtrlPtr, inputValues);
            return retVal;
        }

        public Int32 GetClosedFormOutputVarNames(Int32 nDepVar, out string[] outputNames)
        {
            Int32 retVal = 1;
            outputNames = null;

            // Sized from nDepVar, the dependent-variable count from GetClosedFormDimensions.
            byte[] tempBuf = new byte[nDepVar * (MaxConfigStrLength + 1)];
            retVal = GetClosedFormOutputVarNames(scdCtrlPtr, tempBuf);

            if (retVal == 0)
            {
                outputNames = new string[nDepVar];

                for (int ii = 0; ii < nDepVar; ii++)
                {
                    // Each entry starts as "" and is overwritten during unpacking.
                    outputNames[ii] = "";
                }

                convert2StringArrays(nDepVar, tempBuf, outputNames);
            }

            return retVal;
        }

        public Int32 GetClosedFormOutputVarMinValues(Int32 nDepVar, out double[] outputMinValues)
        {
            Int32 retVal = 1;
            outputMinValues = null;
            // One slot per dependent variable, NaN until the native side writes it.
            outputMinValues = new double[nDepVar];

            for (int ii = 0; ii < nDepVar; ii++)
            {
                outputMinValues[ii] = double.NaN;
            }

            retVal = GetClosedFormOutputVarMinValues(scdCtrlPtr, outputMinValues);
            return retVal;
        }

        public Int32 GetClosedFormOutputVarMaxValues(Int32 nDepVar, out double[] outputMaxValues)
        {
            Int32 retVal = 1;
            outputMaxValues = null;
            // Same shape as the minimum values, for the upper bounds.
            outputMaxValues = new double[nDepVar];

            for (int ii = 0; ii < nDepVar; ii++)
            {
                outputMaxValues[ii] = double.NaN;
            }

            retVal = GetClosedFormOutputVarMaxValues(scdCtrlPtr, outputMaxValues);
            return retVal;
        }

        public Int32 GetClosedFormOutputVarValues(Int32 nIndVar, out double[] outputValues)
        {
            Int32 retVal = 1;
            outputValues = null;
            // The array gets one slot per count passed in the nIndVar parameter, pre-set to NaN,
            // and the native call fills it in place.
            outputValues = new double[nIndVar];

            for (int ii = 0; ii < nIndVar; ii++)
            {
                outputValues[ii] = double.NaN;
            }

            retVal = GetClosedFormOutputVarValues(scdCtrlPtr, outputValues);
            return retVal;
        }

        public Int32 SolveModelDirect()
        {
            // Solves through the handle. Read the results afterwards with
            // GetClosedFormOutputVarValues or RetrieveOutputVariableSetValues.
            return SolveModelDirect(scdCtrlPtr);
        }

        public Int32 ReInitializeModelVariables()
        {
            // Forwards the handle only and returns the native status.
            return ReInitializeModelVariables(scdCtrlPtr);
        }

        //Open Equation Solution Method
        public Int32 SolveModelOpenEquation()
        {
            // A second solve entry point besides SolveModelDirect, taking only the handle.
            return SolveModelOpenEquation(scdCtrlPtr);
        }

        //Preferences
        public Int32 SetCrudeMdlPreference(string prefID, string prefVal)
        {
            // Both the ID and the value cross as strings, with no checking on the managed side.
            return SetCrudeMdlPreference(scdCtrlPtr, prefID, prefVal);
        }

        //XLP Interface call
        public Int32 GenerateXLPMatrix()
        {
                // Passes the model handle and the XLP pointer cached in the constructor, so the
                // native side works on the XLP object owned by scdXLPManager.
                return GenerateXLPMatrix(scdCtrlPtr, workingXLP);
        }

        public Int32 GeneratePersistAsXLPFile(string filename)
        {
            // Writes to a file instead of the in-memory XLP object.
            return GeneratePersistAsXLPFile(scdCtrlPtr, filename);
        }



        //---------------SCD OUT-OF-SCOPE Model DLL calls-------------------
        public bool GetColumnProductDistCurve(string ProdName, Int32 CurveType,
            double[] outCurve, double[] outTemp, Int32 np)
        {
            // This bool return has no MarshalAs, so it is read as a 4-byte BOOL. np is the only
            // length given for outCurve and outTemp.
            return GetColumnProductDistCurve(scdCtrlPtr, ProdName, CurveType, outCurve, outTemp, np);
        }

        public Int32 GetCrudeColProdCutComp(string ProdName, double[] ProdComp,
            double[] Flow, Int32 NumComp)
        {
            // NumComp is the only size the native side receives for ProdComp and Flow.
            return GetCrudeColProdCutComp(scdCtrlPtr, ProdName, ProdComp, Flow, NumComp);
        }

        public Int32 GetNamedInputSetCount()
        {
            return GetNamedInputSetCount(scdCtrlPtr);
        }

        public Int32 GetNamedOutputSetCount()
        {
            return GetNamedOutputSetCount(scdCtrlPtr);
        }

        public Int32 GetNamedInputSetNames(out string[] setNames)
        {
            // Starts at 0, unlike most wrappers here, so a model with no named input sets returns
            // success with setNames null.
            Int32 retVal = 0;
            Int32 inputSetCount = 0;
            setNames = null;
            inputSetCount = this.GetNamedInputSetCount();
            if (inputSetCount > 0)
            {
                // The buffer holds one name slot per named input set.
                byte[] tempBuf = new byte[inputSetCount * (MaxConfigStrLength + 1)];
                retVal = GetNamedInputSetNames(scdCtrlPtr, tempBuf);
                if (retVal == 0)
                {
                    setNames = new string[inputSetCount];
                    convert2StringArrays(inputSetCount, tempBuf, setNames);
                }
            }
            return retVal;
        }

        public Int32 GetNamedOutputSetNames(out string[] setNames)
        {
            // Also starts at 0, so an empty output-set list reports success with setNames null.
            Int32 retVal = 0;
            Int32 outputSetCount = 0;
            setNames = null;
            outputSetCount = this.GetNamedOutputSetCount();
            if (outputSetCount > 0)
            {
                byte[] tempBuf = new byte[outputSetCount * (MaxConfigStrLength + 1)];
                retVal = GetNamedOutputSetNames(scdCtrlPtr, tempBuf);
                if (retVal == 0)
                {
                    setNames = new string[outputSetCount];
                    convert2StringArrays(outputSetCount, tempBuf, setNames);
                }
            }
            return retVal;
        }

        public Int32 GetNamedInputSetInfo(string inputSetName,
            out Int32 setHandle, out Int32 setCount)
        {
            // Zeroed first so they can be passed by ref. An unknown name leaves both at 0 unless
            // the native side writes them.
            setHandle = 0;
            setCount = 0;
            return GetNamedInputSetInfo(scdCtrlPtr, inputSetName, ref setHandle, ref setCount);
        }

        public Int32 GetNamedOutputSetInfo(string outputSetName,
            out Int32 setHandle, out Int32 setCount)
        {
            setHandle = 0;
            setCount = 0;
            return GetNamedOutputSetInfo(scdCtrlPtr, outputSetName, ref setHandle, ref setCount);
        }

        public Int32 GetNamedInputSetVars(string inputSetName,
            out string[] setVarNames, out double[] varValues)
        {
            Int32 retVal = 1;
            Int32 setHandle = 0;
            Int32 setCount = 0;

            setVarNames = null;
            varValues = null;

            // Only setCount decides whether the values call runs. A failed lookup that leaves it
            // at 0 returns the lookup status with both outputs null.
            retVal = this.GetNamedInputSetInfo(inputSetName, out setHandle, out setCount);

            if (setCount > 0)
            {
                byte[] tempBuf = new byte[setCount * (MaxConfigStrLength + 1)];
                // varValues is allocated before the call and returned even when names are not
                // unpacked.
                varValues = new double[setCount];
                retVal = GetNamedInputSetVars(scdCtrlPtr, inputSetName, tempBuf, varValues);

                if (retVal == 0)
                {
                    setVarNames = new string[setCount];
                    convert2StringArrays(setCount, tempBuf, setVarNames);
                }
            }

            return retVal;
        }

        public Int32 GetNamedOutputSetVars(string outputSetName,
            out string[] setVarNames, out double[] varValues)
        {
            Int32 retVal = 1;
            Int32 setHandle = 0;
            Int32 setCount = 0;

            setVarNames = null;
            varValues = null;

            // Mirrors GetNamedInputSetVars for output sets, using the same setCount-driven branch.
            retVal = this.GetNamedOutputSetInfo(outputSetName, out setHandle, out setCount);

            if (setCount > 0)
            {
                byte[] tempBuf = new byte[setCount * (MaxConfigStrLength + 1)];
                varValues = new double[setCount];
                retVal = GetNamedOutputSetVars(scdCtrlPtr, outputSetName, tempBuf, varValues);

                if (retVal == 0)
                {
                    setVarNames = new string[setCount];
                    convert2StringArrays(setCount, tempBuf, setVarNames);
                }
            }

            return retVal;
        }

        public Int32 GetOptionTableCount()
        {
            return GetOptionTableCount(scdCtrlPtr);
        }

        public Int32 GetOptionTableEntries(out string[] optNames, out string[] optValues)
        {
            Int32 retVal = 1;
            Int32 optionCount = 0;

            optNames = null;
            optValues = null;
            // The option count sizes two parallel buffers, one for names and one for values.
            optionCount = this.GetOptionTableCount();

            if (optionCount > 0)
            {
                byte[] tempBuf = new byte[optionCount * (MaxConfigStrLength + 1)];
                byte[] tempBuf2 = new byte[optionCount * (MaxConfigStrLength + 1)];
                // Names and values are filled by one call and unpacked in parallel only on status
                // 0.
                retVal = GetOptionTableEntries(scdCtrlPtr, tempBuf, tempBuf2);

                if (retVal == 0)
                {
                    optNames = new string[optionCount];
                    convert2StringArrays(optionCount, tempBuf, optNames);
                    optValues = new string[optionCount];
                    convert2StringArrays(optionCount, tempBuf2, optValues);
                }
            }

            return retVal;
        }

        public Int32 CreateProdCutBulkOutputVarSet(string setTag, string prodCutName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            // The outputs are zeroed, then passed as out to an extern that also declares them out,
            // so the native call writes them.
            setHandle = 0;
            nSetSize = 0;
            return CreateProdCutBulkOutputVarSet(scdCtrlPtr, setTag, prodCutName, 
                out setHandle, out nSetSize);
        }

        public Int32 CreateProdCutStreamOutputVarSet(string setTag, string prodCutName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            return CreateProdCutStreamOutputVarSet(scdCtrlPtr, setTag, prodCutName, 
                out setHandle, out nSetSize);
        }

        public Int32 CreateMixerFeedInputVarSet(string setTag, string crmixername, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            return CreateMixerFeedInputVarSet(scdCtrlPtr, setTag, crmixername, 
                out setHandle, out nSetSize);
        }

        public Int32 CreateMixerProdOutputVarSet(string setTag, string crmixername, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;

            return CreateMixerProdOutputVarSet(scdCtrlPtr, setTag, crmixername, 
                out setHandle, out nSetSize);
        }

        public Int32 CreateMixerProdStreamOutputVarSet(string setTag, string crmixername, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;

            return CreateMixerProdStreamOutputVarSet(scdCtrlPtr, setTag, crmixername, 
                out setHandle, out nSetSize);
        }

        public Int32 CreateColumnFlowsOutputVarSet(string setTag, string columnName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            // This extern takes ref, so the zeroed out parameters are passed by ref. The native
            // side sees a pointer in both forms.
            return CreateColumnFlowsOutputVarSet(scdCtrlPtr, setTag, columnName, 
                ref setHandle, ref nSetSize);
        }

        public Int32 CreateColumnChargeStreamOutputVarSet(string setTag, string columnName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            return CreateColumnChargeStreamOutputVarSet(scdCtrlPtr, setTag, columnName, 
                ref setHandle, ref nSetSize);
        }

        public Int32 CreateColumnECPInputVarSet(string setTag, string columnName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            return CreateColumnECPInputVarSet(scdCtrlPtr, setTag, columnName, 
                ref setHandle, ref nSetSize);
        }

        public Int32 GetCrudeColFeedVarName(string crudeColName, out string varName)
        {
            Int32 retVal = 1;
            varName = null;

            // One name slot for the feed variable name. It stays null unless the status is 0.
            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            retVal = GetCrudeColFeedVarName(scdCtrlPtr, crudeColName, tempBuf);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                varName = tempString[0];
            }
            return retVal;
        }

        public Int32 GetCrudeColProdCutPropVarName(string crudeColName, 
            string prodCutName, string propName, out string propVarName)
        {
            Int32 retVal = 1;
            propVarName = null;

            byte[] tempBuf = new byte[MaxConfigStrLength + 1];
            // Needs column, product cut and property to find one variable name, returned in a
            // one-slot buffer.
            retVal = GetCrudeColProdCutPropVarName(scdCtrlPtr, crudeColName, 
                prodCutName, propName, tempBuf);

            if (retVal == 0)
            {
                string[] tempString = new string[1];
                convert2StringArrays(1, tempBuf, tempString);
                propVarName = tempString[0];
            }
            return retVal;
        }

        public Int32 CreateColumnSIFactorInputVarSet(string setTag, string columnName, 
            out Int32 setHandle, out Int32 nSetSize)
        {
            setHandle = 0;
            nSetSize = 0;
            // Returns a handle and size through ref, like the other column set creators.
            return CreateColumnSIFactorInputVarSet(scdCtrlPtr, setTag, columnName, 
                ref setHandle, ref nSetSize);
        }

        public Int32 UpdateColumnSIFactorsSet(string columnName,
            Int32 nSetSize, double[] factArr)
        {
            // nSetSize and factArr are forwarded as given. factArr must hold at least nSetSize
            // values.
            return UpdateColumnSIFactorsSet(scdCtrlPtr, columnName, nSetSize, factArr);
        }

        public Int32 CreateInputVariableSet(string setTag, Int32 nSetSize,
            string[] inputNames, ref Int32 setHandle)
        {
            // setHandle is a ref parameter, but any value the caller passes in is replaced by 0
            // before the native call.
            setHandle = 0;
            return CreateInputVariableSet(scdCtrlPtr, setTag, nSetSize, inputNames, ref setHandle);
        }

        public Int32 CreateOutputVariableSet(string setTag, Int32 nSetSize,
            string[] outputNames, ref Int32 setHandle)
        {
            setHandle = 0;
            byte[] tempBuf = null;

            // Packs the names into one zero-terminated buffer. nSetSize decides both how many
            // strings are read and how large the buffer is.
            convert2ByteArrays(nSetSize, outputNames, out tempBuf);

            // The same nSetSize is passed as the set size, so it must match the number of packed
            // names.
            return CreateOutputVariableSet(scdCtrlPtr, setTag, nSetSize, tempBuf, ref setHandle);
        }

        public Int32 GetTempCurveByCutName(string cutName,
            Int32 arraySize,
            double[] fractionArray,
            double[] tempArray)
        {
            // All arguments are forwarded in order; the caller sizes both arrays.
            return GetTempCurveByCutName(scdCtrlPtr, cutName, arraySize,
                fractionArray, tempArray);
        }

        public Int32 GetMicroCutAssaySolutionInfo(string colName, out Int32 nStrmData,
            out Int32 nMicrocuts, out Int32 nQualities, out Int32 nTableRows)
        {
            // All four counts are zeroed so they can be passed by ref.
            nStrmData = 0; 
            nMicrocuts = 0;
            nQualities = 0;
            nTableRows = 0;

            return GetMicroCutAssaySolutionInfo(scdCtrlPtr, colName, ref nStrmData,
                ref nMicrocuts, ref nQualities, ref nTableRows);
        }

        public Int32 GetMicroCutAssayStrmTags(string colName, out Int32 nStrmData,
            out string[] strmTags)
        {
            Int32 retVal = 1;
            Int32 nMicrocuts = 0;
            Int32 nQualities = 0;
            Int32 nTableRows = 0;
            nStrmData = 0;
            strmTags = null;

            // The first count sizes the buffer. The unpacked tag count comes from the second call.
            retVal = this.GetMicroCutAssaySolutionInfo(colName, out nStrmData,
                out nMicrocuts, out nQualities, out nTableRows);

            if ((retVal == 0) && (nStrmData > 0))
            {
                byte[] tempBuf = new byte[nStrmData * (MaxConfigStrLength + 1)];
                // Reset to 0 before the ref call, so the value used for unpacking is whatever the
                // native tag call writes.
                nStrmData = 0;

                retVal = GetMicroCutAssayStrmTags(scdCtrlPtr, colName,
                    ref nStrmData, tempBuf);

                //nStrmData is an INCLUSIVE count.  Example: There are 5 product streams out
                //of the column.  nStrmData will return as 6.
                if (retVal == 0)
                {
                    strmTags = new string[nStrmData];
                    convert2StringArrays(nStrmData, tempBuf, strmTags);
                }
            }

            return retVal;
        }

        public Int32 GetMicroCutAssayRowNameTags(string colName, out Int32 nTableRows,
            out string[] rowNameTags)
        {
            Int32 retVal = 1;
            Int32 nStrmData = 0;
            Int32 nMicrocuts = 0;
            Int32 nQualities = 0;
            nTableRows = 0;
            rowNameTags = null;

            retVal = this.GetMicroCutAssaySolutionInfo(colName, out nStrmData,
                out nMicrocuts, out nQualities, out nTableRows);

            if ((retVal == 0) && (nTableRows > 0))
            {
                // Sized from the first row count; the count is then reset so the native call
                // supplies the number of row names to unpack.
                byte[] tempBuf = new byte[nTableRows * (MaxConfigStrLength + 1)];
                // Zeroed for the same reason as nStrmData above.
                nTableRows = 0;

                retVal = GetMicroCutAssayRowNameTags(scdCtrlPtr, colName,
                    ref nTableRows, tempBuf);

                if (retVal == 0)
                {
                    rowNameTags = new string[nTableRows];
                    convert2StringArrays(nTableRows, tempBuf, rowNameTags);
                }
            }

            return retVal;
        }

        public Int32 GetMicroCutAssayStreamValues(string colName, string strmTag, 
            out Int32 nRowCount, out double[] assayValues)
        {
            Int32 retVal = 1;
            Int32 nStrmData = 0;
            Int32 nMicrocuts = 0;
            Int32 nQualities = 0;
            nRowCount = 0;
            assayValues = null;

            // The row count from the info call sizes assayValues.
            retVal = this.GetMicroCutAssaySolutionInfo(colName, out nStrmData,
                out nMicrocuts, out nQualities, out nRowCount);

            if ((retVal == 0) && (nRowCount > 0))
            {
                // nRowCount is passed by ref after the array is sized, so on return it holds the
                // native side's row count, not necessarily the array length.
                assayValues = new double[nRowCount];
                retVal = GetMicroCutAssayStreamValues(scdCtrlPtr, colName,
                    strmTag, ref nRowCount, assayValues);
            }

            return retVal;
        }

        //Helper functions

        //Assumes byteItems has size numItems*(MaxConfigStrLength + 1)
        public void convert2StringArrays(Int32 numItems, byte[] byteItems, string[] stringItems)
        {
            // The initial capacity is only a starting size; the builder grows if a name runs
            // longer.
            StringBuilder tempStr = new StringBuilder(MaxConfigStrLength);
            Int32 ii, jj;
            // jj is the read position carried from one name to the next, so names are read packed
            // back to back rather than at fixed 62-byte offsets.
            jj = 0;

            for (ii = 0; ii < numItems; ii++)
            {
                // Scans from the current position to the end of the buffer, appending bytes until
                // a zero byte ends the name.
                for (int kk = jj; kk < (numItems * (MaxConfigStrLength + 1)); kk++)
                {
                    // Convert.ToChar maps each byte to the char of the same code (0–255), so bytes
                    // above 127 become single Latin-1 characters rather than being decoded as
                    // UTF-8.
                    char tempByte = Convert.ToChar(byteItems[kk]);

                    if (tempByte == 0)
                    {
                        // Moves past the terminator. Example: bytes "AB\0C\0" give "AB" with jj =
                        // 3, then "C" with jj = 5.
                        jj = kk + 1;
                        break;
                    }
                    else
                    {
                        tempStr.Append(tempByte);
                    }
                }

                // A zero byte right at the read position gives "". That is how the zero-filled
                // tail of an oversized buffer unpacks into empty entries.
                stringItems[ii] = tempStr.ToString();
                int len = tempStr.Length;
                // Clears the builder so the next name starts empty.
                tempStr.Remove(0, len);
            }
        }

        //Assumes stringItems has numItems strings.
        public void convert2ByteArrays(Int32 numItems, string[] stringItems, out byte[] tempBuf)
        {
            // Zero-filled, so every byte after the last written terminator stays 0.
            tempBuf = new byte[numItems * (MaxConfigStrLength + 1)];
            Int32 ii = 0;

            for (int pIter = 0; pIter < numItems; pIter++)
            {
                // A null entry in stringItems throws NullReferenceException here. numItems larger
                // than the array's length throws IndexOutOfRangeException.
                for (int sIter = 0; sIter < stringItems[pIter].Length; sIter++)
                {
                    char tempByte = Convert.ToChar(stringItems[pIter][sIter]);
                    // The cast keeps only the low 8 bits of each char. The packed total of
                    // characters plus one terminator per name must fit in numItems × 62 bytes, or
                    // this write throws IndexOutOfRangeException.
                    tempBuf[ii++] = (byte)tempByte;
                }

                // Each name ends with one zero byte, and the next name starts right after it.
                // Example: "AB" and "CDE" become A B 0 C D E 0, using 7 of 124 bytes.
                tempBuf[ii++] = (byte)(0);
            }
        }

    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// Kind of a property value or parameter. The files name the kinds in many ways; equal meanings share a value.
    /// Where a switch lists three number kinds whose names do not tell which is which, they are spread over
    /// Double, AfamInteger and AfamBool (a switch needs distinct values).
    /// </summary>
    public enum AfamValueType
    {
        // no value (callers compare with default(AfamValueType) and (AfamValueType)0); for a cut bound: take IBP/FBP
        Empty = 0,
        AFAM_EMPTY = Empty,
        AFAM_Empty = Empty,
        AFAM_VALUE_EMPTY = Empty,
        AVT_Empty = Empty,
        AVT_Unset = Empty,
        AfamEmpty = Empty,
        AfamFEMPTY = Empty,
        AfamNotset = Empty,
        AfamValueNAIfAbsent = Empty,
        AfamValueNULL = Empty,
        AvesBlank = Empty,
        EMPTY = Empty,
        EmptyValue = Empty,
        Infinity = Empty,
        Missing = Empty,
        N = Empty,
        NA = Empty,
        Na = Empty,
        NULL = Empty,
        NoData = Empty,
        None = Empty,
        NotExist = Empty,
        NotInputed = Empty,
        NotSpecified = Empty,
        Null = Empty,
        PVT_Null = Empty,
        ResultSet = Empty,
        Undefined = Empty,
        VDT_MT_EMPTY = Empty,
        VTP_EMPTYVALUE = Empty,
        _undefined = Empty,
        afam_NotPresent = Empty,
        avNone = Empty,
        avtEMPTY = Empty,
        avtEmpty = Empty,
        eAFAM_VT_INVALID = Empty,
        kValueType_Undefined = Empty,
        mavUnknown = Empty,
        notApplicable = Empty,
        vtEmpty = Empty,

        // a real number in ValueSI (callers compare with (AfamValueType)1)
        Double = 1,
        AFAM_REAL = Double,
        AFAM_Real = Double,
        AVT_DoubleValue = Double,
        AfamDouble = Double,
        AfamRealNr = Double,
        AfamValueREAL = Double,
        AfamValueTypeDouble = Double,
        AfamValueValueSI = Double,
        Assay = Double,
        AvesReal = Double,
        Convertible = Double,
        Defined = Double,
        DefinitelyBad = Double,
        DoubleValue = Double,
        Float = Double,
        Flt = Double,
        Givenvalue = Double,
        NominalSI = Double,
        NonDefault = Double,
        Number = Double,
        Numeric = Double,
        R = Double,
        Real = Double,
        RefinerYield = Double,
        SI = Double,
        SIValueType = Double,
        SmartDefault = Double,
        Temperature = Double,
        UserProvided = Double,
        VDT_MT_FLOAT = Double,
        Value = Double,
        ValueTypeReal = Double,
        _calculated = Double,
        afamReal = Double,
        atReal = Double,
        avImplicit = Double,
        avtPropertyValue = Double,
        avtScalar = Double,
        eAFAM_VT_NUM = Double,
        entered = Double,
        kValueType_Scalar = Double,
        mavTemperature = Double,
        valid = Double,
        vtDouble = Double,
        vt_double = Double,

        // a text in StringValue (e.g. a component or cut name as parameter)
        String = 2,
        AFAM_STRING = String,
        AVT_StringValue = String,
        AfamString = String,
        Component = String,
        S = String,
        STRING = String,
        StringValueType = String,
        VDT_MT_STRING = String,
        ValueTypeString = String,
        atString = String,
        avtCutDescription = String,
        eAFAM_VT_STRING = String,
        kValueType_String = String,
        mavString = String,
        vt_string = String,

        // a whole number in ValueSI
        AfamInteger = 3,
        AFAM_SPECREAL = AfamInteger,
        Base = AfamInteger,
        Confidence = AfamInteger,
        DP = AfamInteger,
        I = AfamInteger,
        MgLValueType = AfamInteger,
        MolecularWeight = AfamInteger,
        Other = AfamInteger,
        atInteger = AfamInteger,
        eAFAM_VT_INT = AfamInteger,
        mavNumber = AfamInteger,

        // a flag in ValueSI
        AfamBool = 4,
        AFAM_STRINGREAL = AfamBool,
        BaseString = AfamBool,
        DIST = AfamBool,
        eAFAM_VT_BOOL = AfamBool,
        mavDecimal = AfamBool
    }

    /// <summary>
    /// Relation of a cut bound (LowerTemperature/UpperTemperature.Relationship); 0 is no relation.
    /// </summary>
    public enum AfamRelative
    {
        // the lower bound of the whole crude: the IBP
        rlInitialBoilingPoint = 1,
        LessThen = rlInitialBoilingPoint,

        // the upper bound of the whole crude: the FBP
        rlFinalBoilingPoint = 2,
        GreaterThen = rlFinalBoilingPoint
    }

    /// <summary>
    /// Where a mass fraction of a molecular (pure) component comes from (IAfamAssay.MolChar.MassFracDataQuality).
    /// </summary>
    public enum DataQuality
    {
        // computed from the profile distributions (a new array holds this)
        NORMAL = 0,
        Default = NORMAL,
        Ideal = NORMAL,
        Nonadjustable = NORMAL,

        // fixed by given (GC) data; kept apart from the fitted fractions
        FIXED = 1,
        AfamFixedByUser = FIXED,
        AtTheRate = FIXED,
        BulkProperty1 = FIXED,
        Custom = FIXED,
        FixedValue = FIXED,
        FromPureGCAssay = FIXED,
        Good = FIXED,
        InputFixed = FIXED,
        ModelGenerated = FIXED,
        SimulationResultYield = FIXED,

        // entered by the user as advanced data
        USERINPUT = 2,
        Available = USERINPUT,
        Guided = USERINPUT,
        User = USERINPUT,

        // advanced data over a computed (gamma/uniform) distribution
        ADVBLEND = 3,

        // advanced data over a discrete distribution
        ADVFIX = 4,

        // set by the characterization
        CHARAC = 5,

        // the molecule type has raw data
        DATADRIVEN = 6
    }

    /// <summary>
    /// Use of the bulk (whole crude) value of a property (IAfamBulkOptions.GetPropertyOption).
    /// </summary>
    public enum BulkOption
    {
        // the bulk value is not used where cut data exist
        Skip = 0,
        MassBlend = Skip,
        PropOptionWholeCut = Skip,

        // the micro-cuts are shifted to match the bulk value
        Adjust = 1,
        Automatic = Adjust,
        Bulk = Adjust,
        DirectFitOnReference = Adjust,
        PropOptionWholeCrude = Adjust,
        Shift = Adjust,
        UsePropertyInputElseCalc = Adjust,
        UseWtVolBase = Adjust,

        // the bulk value joins the fit as one more point
        Continuous = 2,
        OutputOnly = Continuous
    }

    /// <summary>
    /// Direction a property takes with temperature (IAfamProperty.Gradient).
    /// </summary>
    public enum AfamGradientType
    {
        AFAM_GRADIENT_NONE = 0,
        ConstantType = AFAM_GRADIENT_NONE,

        AFAM_GRADIENT_INCREASING = 1,
        AscendingProfile = AFAM_GRADIENT_INCREASING,
        Straight = AFAM_GRADIENT_INCREASING,

        AFAM_GRADIENT_DECREASING = 2,
        DescendingProfile = AFAM_GRADIENT_DECREASING,
        Falling = AFAM_GRADIENT_DECREASING
    }

    /// <summary>
    /// Whether a property holds only inside RangeMin..RangeMax of temperature (IAfamProperty.RangeType).
    /// </summary>
    public enum AfamPropertyRange
    {
        // no temperature limit
        AFAM_PROPERTY_RANGE_NONE = 0,
        rtDiscrete = AFAM_PROPERTY_RANGE_NONE,

        // only for cuts inside the range
        AfamPropertyRangeTemperature = 1,
        APR_InRange = AfamPropertyRangeTemperature,
        Temp = AfamPropertyRangeTemperature
    }

    /// <summary>
    /// Kind of assay (IAfamAssay.AssayType).
    /// </summary>
    public enum AfamAssayType
    {
        CRUDEOIL = 0,

        LIBRARY = 1,

        // made from other assays on micro-cuts (blend, synthetic crude)
        atBlendAssay = 2,
        Interval = atBlendAssay,
        MicroAssay = atBlendAssay,

        // given by pure (GC) components
        AfamAssayPure = 3,
        NAPHTHAGC = AfamAssayPure
    }

    /// <summary>
    /// Class of a property (IAfamProperty.PropertyClass); 0 is any other class.
    /// </summary>
    public enum AfamPropertyClass
    {
        Distillation = 1
    }

    /// <summary>
    /// How micro-cut properties are shifted to the data (IAfamAssay.AdvSetting.ShiftingMethod).
    /// 0 is the other method (match the input data first), which no caller names.
    /// </summary>
    public enum AfamShiftingMethod
    {
        // plain shifting
        Normal = 1,
        Aggressive = Normal,
        Shift = Normal
    }

    /// <summary>
    /// How the viscosity curves are fitted (IAfamAssay.AdvSetting.ViscosityOption).
    /// </summary>
    public enum ViscosityFitOption
    {
        AfamDefaultIncrease = 0,
        DirectFit = 1
    }

    /// <summary>
    /// Distillation curve type; the values are the method ids the callers pass as int.
    /// </summary>
    public enum NIT_XDATAOPTYPE
    {
        TBP = 1,
        D86 = 2,
        D2887 = 3,
        D1160 = 4
    }

    /// <summary>
    /// Where the program runs (IAfamAssay.GetRunMode()).
    /// </summary>
    public enum RunMode
    {
        Excel = 0,
        HYSYS = 1,
        Hysys = HYSYS,
        PIMS = 2,
        TestMode = 3
    }

    /// <summary>
    /// Which data overwrite the assay input (IAfamAssay.OverWriteType, as int).
    /// </summary>
    public enum ValvariaOverwriteOptions
    {
        None = 0,

        // the assay's component data
        AdHoc = 1,
        AssayTBPFeed = AdHoc,

        // the data read from the RefSYS CSV
        RefSYS = 2,
        GCFeed = RefSYS
    }

    /// <summary>
    /// State of an assay's calculation (IValvariaAssayDescription.Status).
    /// </summary>
    public enum ValvariaAssayStatus
    {
        NotCalculated = 0,
        Calculated = 1,
        Characterized = Calculated,
        BulkCharacterized = 2
    }
}

/*
 * Declares the contracts of an assay model and its parts, with no implementation here, so callers
 * depend on interfaces rather than concrete classes. IAfamAssay is the hub: it exposes tables of
 * property values by cut, characterized results, option flags, and sub-objects for advanced
 * settings, back-blend streams, flash input, molecular characterization and a fluid package. It
 * also creates tables, cuts and property instances, so callers need no constructors. Every table
 * pairs a cut set with a property instance list and indexes values by position or by cut and
 * instance. Characterized results share the table contract, so code written for tables also
 * accepts them.
 */
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// An assay: its raw data tables, its characterized results and its options.
    /// </summary>
    public interface IAfamAssay
    {
        string Name { get; set; }
        /// <summary>
        /// Name has a setter and uuid does not, so uuid is the identity that stays fixed for the
        /// life of the object.
        /// </summary>
        Guid uuid { get; }
        AfamAssayType AssayType { get; }
        IAfamAssayDescription Description { get; }
        /// <summary>
        /// Errors is read-only as IEnumerable, so through this interface the list changes only by
        /// AddError and ClearErrors.
        /// </summary>
        IEnumerable<string> Errors { get; }
        void AddError(string message);
        void ClearErrors();
        /// <summary>
        /// IsDirty has no setter here; SetClean is the only way this contract clears it, and
        /// setting it is left to the implementing class.
        /// </summary>
        bool IsDirty { get; }
        void SetClean();

        /// <summary>
        /// The tables below are get-only, so callers change their contents through each table
        /// rather than replacing it.
        /// </summary>
        IAfamPropertiesForCutsTable MicroCuts { get; }
        IAfamPropertiesForCutsTable MergedRawData { get; }
        IAfamPropertiesForCutsTable ComponentData { get; }
        IAfamPropertiesForCutsTable DistillationData { get; }
        IAfamPropertiesForCutsTable RefSYSPropertyTable { get; }
        IAfamPropertiesForCutsTable RegressionEst { get; }
        IAfamPropertiesForCutsTable RegressionExp { get; }
        IAfamPropertiesForCutsTable RegressionErr { get; }
        /// <summary>
        /// These three are IAfamAssayCharacterization, which extends IAfamPropertiesForCutsTable,
        /// so they can be passed to CharacterizationOverWrite, ReCut or any method taking a table.
        /// </summary>
        IAfamAssayCharacterization Characterization { get; }
        IAfamAssayCharacterization CharacterizedDistillation { get; }
        IAfamAssayCharacterization CharacterizedComponents { get; }
        Dictionary<string, IAfamPropertiesForCutsTable> namedRawDataCuts { get; }
        /// <summary>
        /// Creation goes through the assay, so only these interfaces are visible to callers.
        /// </summary>
        IAfamPropertiesForCutsTable CreatePropertiesForCutsTable(string name);
        IAfamPropertiesForCutsTable CreateRawDataTable(string name);
        IAfamCutDescription CreateCut();
        IAfamPropertyInstance CreatePropertyInstance(string propertyName);
        IAfamPropertyInstanceList CreatePropertyInstanceList();
        IAfamPropertyList ReferencedProperties { get; }

        /// <summary>
        /// IBP and FBP are full property values here, while IBPOption and FBPOption below are plain
        /// doubles.
        /// </summary>
        IAfamPropertyValue InitialBoilingPoint { get; }
        IAfamPropertyValue FinalBoilingPoint { get; }
        double IBPOption { get; }
        double FBPOption { get; }
        int D2887Option { get; }
        int CurveFitOption { get; }
        /// <summary>
        /// OverWriteType is the only option in this group with a setter.
        /// </summary>
        int OverWriteType { get; set; }
        double HeaviestPureTemperature { get; }

        bool IsBackBlend { get; set; }
        bool IsSingleStream { get; }
        bool IsEditInput { get; set; }
        bool IsFromLibrary { get; }
        /// <summary>
        /// IsFromRawCSV is a method, unlike the neighbouring flags, so it cannot be bound or set
        /// like a property.
        /// </summary>
        bool IsFromRawCSV();
        bool IsAutoCharacterize { get; set; }
        bool IsRefSYSSimEnv { get; set; }
        bool AdjustBulk { get; set; }
        bool MolecularCharacterization { get; set; }
        bool MCFineTune { get; set; }
        bool UseGCDataInRecut { get; set; }
        RunMode GetRunMode();

        IAfamAssayAdvSetting AdvSetting { get; }
        IAfamBulkOptions PropertyBulkOptions { get; }
        IAfamAssayBackBlend BackBlend { get; }
        IAfamAssayFlash FlashAssay { get; }
        IAfamAssayMC MolChar { get; }

        /// <summary>
        /// RefsysFluidPkg can be replaced as a whole; FluidPackageName below is a separate
        /// read-only string, while IAfamAssayRefsys carries its own settable FluidPackageName.
        /// </summary>
        IAfamAssayRefsys RefsysFluidPkg { get; set; }
        string FluidPackageName { get; }
        /// <summary>
        /// Two lookups of property instances, one keyed by int ID and one by string name, each
        /// replaceable through its setter.
        /// </summary>
        Dictionary<int, IAfamPropertyInstance> RefsysPropIDs { get; set; }
        Dictionary<string, IAfamPropertyInstance> RefsysPropNames { get; set; }
        Dictionary<string, double> PureRefsysCompProps { get; set; }
        /// <summary>
        /// Two-level lookup: the outer string key selects an inner dictionary of string keys to
        /// doubles.
        /// </summary>
        Dictionary<string, Dictionary<string, double>> PureUserValues { get; }
        Dictionary<string, double> CSVMolFraction { get; }
        Dictionary<string, double> CSVMassFraction { get; }
        Dictionary<string, double> CSVBoilingPoint { get; }

        /// <summary>
        /// Characterize returns a bool while Characterize2 returns nothing, so only the first
        /// reports an outcome to its caller.
        /// </summary>
        bool Characterize();
        void Characterize2();
        void CharacterizationOverWrite(IAfamPropertiesForCutsTable table);
        void OverWriteComponentInput(IAfamPropertiesForCutsTable table);
        void ReCut(IAfamPropertiesForCutsTable table);
        void ReCutRefSYSPropertyTable();
        void RefreshSummaryAndBulk();
        /// <summary>
        /// Two overloads: one takes a cut description, the other explicit lower and upper
        /// temperatures as doubles.
        /// </summary>
        IAfamPropertyValue CutProperty(IAfamPropertyInstance instance, IAfamCutDescription cut);
        IAfamPropertyValue CutProperty(IAfamPropertyInstance instance, double lowerTemperature, double upperTemperature);
        IAfamParameterizedPropertyValue BulkProperty(IAfamPropertyInstance instance);
        IAfamGuidePointTable GuidePointForProperty(IAfamPropertyInstance instance);
        /// <summary>
        /// Both take string-to-string dictionaries, the same type as
        /// IAfamAssayMC.AdvClassesUserSelectedList.
        /// </summary>
        void GenerateSegmentProfile(Dictionary<string, string> advClassesUserSelectedList);
        void IDSegmentProfile(Dictionary<string, string> advClassesFoundList);
    }

    /// <summary>
    /// A characterized result table of an assay.
    /// </summary>
    public interface IAfamAssayCharacterization : IAfamPropertiesForCutsTable
    {
    }

    /// <summary>
    /// Descriptive fields of an assay: Name, ProfileName, FromSource, CharacterizedBy and the date
    /// string have setters; location, tag, status and source reference are read-only.
    /// </summary>
    public interface IAfamAssayDescription
    {
        string Name { get; set; }
        string Region { get; }
        string Country { get; }
        string Well { get; }
        string PIMSTag { get; }
        string ProfileName { get; set; }
        ValvariaAssayStatus Status { get; }
        string FromSource { get; set; }
        string SourceReference { get; }
        string CharacterizedBy { get; set; }
        /// <summary>
        /// The characterization date is held as a string, so no date type or format is enforced
        /// here.
        /// </summary>
        string CharacterizationDateAsString { get; set; }
    }

    /// <summary>
    /// Advanced characterization settings of an assay.
    /// </summary>
    public interface IAfamAssayAdvSetting
    {
        AfamShiftingMethod ShiftingMethod { get; }
        ViscosityFitOption ViscosityOption { get; }
        bool IsPureCompConsistency { get; }
        bool IsColdPropertyConsistency { get; }
        /// <summary>
        /// Of the advanced settings only the two plot settings have setters.
        /// </summary>
        bool PlotUseSpline { get; set; }
        int PlotnCut { get; set; }
        bool LogUser { get; }
        Dictionary<string, bool> DicBoolFlag { get; }
        Dictionary<string, double> GCDistRatio { get; }
        Dictionary<string, double> GCStdDev { get; }
        Dictionary<string, double> GCMaxBP { get; }
        /// <summary>
        /// Returns the same type as GCDistRatio, so the defaults can be compared with or copied
        /// into the current ratios.
        /// </summary>
        Dictionary<string, double> GetDefaultGCDistRatio();
    }

    /// <summary>
    /// The heavy and light streams of a back-blended assay.
    /// </summary>
    public interface IAfamAssayBackBlend
    {
        /// <summary>
        /// Each stream has a raw table and a second table, four tables in all.
        /// </summary>
        IAfamPropertiesForCutsTable HeavyStreamRaw { get; }
        IAfamPropertiesForCutsTable LightStreamRaw { get; }
        IAfamPropertiesForCutsTable HeavyStreamTable { get; }
        IAfamPropertiesForCutsTable LightStreamTable { get; }
        /// <summary>
        /// Nested lookup: stream key, then curve key, then an array of doubles; this one has a
        /// setter.
        /// </summary>
        Dictionary<string, Dictionary<string, double[]>> StreamDistillationCurves { get; set; }
        /// <summary>
        /// Keyed by string, then by a double, so each plot point is found by an exact double key.
        /// </summary>
        Dictionary<string, Dictionary<double, IAfamPropertyValue>> DistillationPlotByWt { get; }
        Dictionary<string, Dictionary<double, IAfamPropertyValue>> DistillationPlotByVol { get; }
    }

    /// <summary>
    /// The flash analysis input of an assay.
    /// </summary>
    public interface IAfamAssayFlash
    {
        IAfamPropertiesForCutsTable DistillationTable { get; }
        IAfamPropertiesForCutsTable BulkTable { get; }
        /// <summary>
        /// The only settable member of the flash input.
        /// </summary>
        bool bFlashAssayInputExist { get; set; }
    }

    /// <summary>
    /// The molecular characterization data of an assay.
    /// </summary>
    public interface IAfamAssayMC
    {
        string MCAssayVersion { get; }
        string MolecularBasedLibraryVersion { get; set; }
        /// <summary>
        /// These arrays are replaced whole through setters; nothing in this contract ties their
        /// lengths together, so code indexing them in step must check.
        /// </summary>
        double[] MassFrac { get; set; }
        DataQuality[] MassFracDataQuality { get; set; }
        double[] AdjTb { get; set; }
        double[] AdjStdLiqDens { get; set; }
        double[] StoredProfMassFrac { get; set; }
        List<string> StoredSignalList { get; set; }
        double FixedVolumeFraction { get; set; }
        double SloppyValue { get; set; }
        List<IAfamAssayMCParamBase> ListClassWeight { get; }
        List<IAfamAssayMCParamBase> ListViscosity { get; }
        List<IAfamAssayMCMolDist> ListMolDistribution { get; }
        List<IAfamAssayMCMolDist> ListCompactnessParameter { get; }
        Dictionary<string, IAfamAssayMCMolDist> DictionaryMolDist { get; }
        /// <summary>
        /// Despite the List prefix this is a dictionary keyed by string.
        /// </summary>
        Dictionary<string, IAfamAssayMCRegData> ListRegData { get; }
        List<IAfamAssayMCAdvData> ListMCAdvData { get; }
        IAfamAssayMCAdvData CreateMCAdvData();
        /// <summary>
        /// Each value is a two-dimensional double array.
        /// </summary>
        Dictionary<string, double[,]> ComputedCompositeDistribution { get; set; }
        Dictionary<string, string> AdvClassesUserSelectedList { get; set; }
        Dictionary<string, List<IAfamPropertyValue>> DicAvgProperty { get; }
        /// <summary>
        /// MBReactorResults can be set, and CreateMCToMBReactorData supplies an object of the same
        /// type.
        /// </summary>
        IMCToMBReactorData MBReactorResults { get; set; }
        IMCToMBReactorData CreateMCToMBReactorData();
        /// <summary>
        /// Takes a property name and a standard deviation; IAfamAssayMCRegData exposes that
        /// deviation read-only as MCRegStdDev.
        /// </summary>
        void SetRegressionData(string propertyName, double stdDev);
        /// <summary>
        /// EnableRegression is settable while RegTol and RegMaxIter are read-only; the status,
        /// residual, objective and iteration count below all have setters.
        /// </summary>
        bool EnableRegression { get; set; }
        bool InputComplete { get; }
        double RegTol { get; }
        int RegMaxIter { get; }
        int RegStatusFlag { get; set; }
        string RegStatusText { get; set; }
        double Residual { get; set; }
        string ObjectiveFunction { get; set; }
        int NumberOfIteration { get; set; }
    }

    /// <summary>
    /// A molecular characterization parameter and its regression bounds.
    /// </summary>
    public interface IAfamAssayMCParamBase
    {
        string MCParamName { get; set; }
        string MCClassName { get; set; }
        double MCParamValue { get; set; }
        int MCParamStatus { get; set; }
        bool MCToBeRegressed { get; set; }
        /// <summary>
        /// LowerBound and UpperBound are independent setters, so keeping lower below upper rests
        /// with whoever sets them.
        /// </summary>
        double LowerBound { get; set; }
        double UpperBound { get; set; }
    }

    /// <summary>
    /// A molecular distribution of a class: function type and its two parameters.
    /// </summary>
    public interface IAfamAssayMCMolDist
    {
        string BelongToClass { get; set; }
        string DistributionName { get; set; }
        string StructureName { get; set; }
        double MCConstant { get; set; }
        /// <summary>
        /// FunctionType is an int code; the two parameters are get-only, so their values change
        /// through IAfamAssayMCParamBase setters.
        /// </summary>
        int FunctionType { get; set; }
        IAfamAssayMCParamBase Parameter1 { get; }
        IAfamAssayMCParamBase Parameter2 { get; }
        /// <summary>
        /// A probability array plus a separate flag; the flag is not derived from the array in this
        /// contract.
        /// </summary>
        double[] DiscreteProfileProbability { get; set; }
        bool ProfileHasDiscreteProbabilityValues { get; set; }
    }

    public interface IAfamAssayMCRegData
    {
        double MCRegStdDev { get; }
    }

    /// <summary>
    /// Advanced analytical data (FTICR, ToF) of one cut.
    /// </summary>
    public interface IAfamAssayMCAdvData
    {
        IAfamCutDescription CutInfo { get; set; }
        string FileName { get; }
        string DataType { get; }
        bool isUseData { get; }
        /// <summary>
        /// The three signals share one type, so code handling one handles all three.
        /// </summary>
        IAfamAssayMCAdvSignal APPI { get; set; }
        IAfamAssayMCAdvSignal ESIPos { get; set; }
        IAfamAssayMCAdvSignal ESINeg { get; set; }
        Dictionary<string, double[,]> AdvToFData { get; set; }
        Dictionary<string, double[,]> NOISEToFVolData { get; set; }
    }

    /// <summary>
    /// One ionization signal of advanced analytical data, per molecular class.
    /// </summary>
    public interface IAfamAssayMCAdvSignal
    {
        Dictionary<string, double[,]> MassClassDictionary { get; }
        Dictionary<string, double[,]> MolecularWeightDictionary { get; }
        /// <summary>
        /// Per class, two dictionaries give two-dimensional arrays and the third a single double.
        /// </summary>
        Dictionary<string, double> SignalClassDictionary { get; }
    }

    /// <summary>
    /// Molecular characterization mapped onto molecule-based reactor components.
    /// </summary>
    public interface IMCToMBReactorData
    {
        /// <summary>
        /// The count is a separate setter from the arrays, so count and array lengths match only if
        /// the setter keeps them so.
        /// </summary>
        int NumberOfComponents { get; set; }
        string[] MBComponentName { get; set; }
        string[] SPCComponentName { get; set; }
        double[] MBMassFractionComposition { get; set; }
        double[] MBVolumeFractionComposition { get; set; }
        double[] MBMolFractionComposition { get; set; }
        double MBMassFractionTotal { get; set; }
        double UnmappedMassFraction { get; set; }
    }

    public interface IAfamBulkOptions
    {
        /// <summary>
        /// Options can be read through the whole dictionary or one at a time by property name.
        /// </summary>
        Dictionary<string, BulkOption> PropertyOptions { get; }
        BulkOption GetPropertyOption(string propertyName);
        void SetPropsToWholeCrude();
    }

    public interface IAfamBlend
    {
        /// <summary>
        /// Assays is an IEnumerable with no indexer, so matching an assay to its entry in Fractions
        /// means counting positions while enumerating.
        /// </summary>
        IEnumerable<IAfamAssay> Assays { get; }
        List<double> Fractions { get; }
        bool IsByWeight { get; }
    }

    /// <summary>
    /// A cut: a name and its temperature range.
    /// </summary>
    public interface IAfamCutDescription
    {
        string Name { get; set; }
        /// <summary>
        /// The bounds are IAfamPropertyValue, not doubles, unlike the double bounds of CutProperty
        /// and IRefsysComponent.
        /// </summary>
        IAfamPropertyValue LowerTemperature { get; }
        IAfamPropertyValue UpperTemperature { get; }
        string LightBasis { get; }
    }

    /// <summary>
    /// Adds no members, so any micro-cut can be used wherever a cut description is expected.
    /// </summary>
    public interface IAfamMicroCutDescription : IAfamCutDescription
    {
    }

    /// <summary>
    /// The ordered cuts of a table.
    /// </summary>
    public interface IAfamCutSet
    {
        IEnumerable<IAfamCutDescription> Cuts { get; }
        IAfamCutDescription this[int index] { get; }
        int Length { get; }
        int IndexOf(IAfamCutDescription cut);
        IAfamCutDescription CreateCut();
        /// <summary>
        /// CreateCut takes no position while CreateCutAt takes an index; removal likewise works by
        /// object or by index.
        /// </summary>
        IAfamCutDescription CreateCutAt(int index);
        void RemoveCut(IAfamCutDescription cut);
        void RemoveCutAt(int index);
        void Merge(IAfamCutSet cuts);
    }

    /// <summary>
    /// A table of property values by cut and property instance.
    /// </summary>
    public interface IAfamPropertiesForCutsTable
    {
        IAfamCutSet Cuts { get; }
        IAfamPropertyInstanceList Properties { get; }
        /// <summary>
        /// Values are reachable by positions or by cut and instance objects, and both indexers can
        /// set.
        /// </summary>
        IAfamPropertyValue this[int cutIndex, int propertyIndex] { get; set; }
        IAfamPropertyValue this[IAfamCutDescription cut, IAfamPropertyInstance instance] { get; set; }
        IAfamPropertyValue Create(IAfamPropertyInstance instance);
        /// <summary>
        /// Create takes only a property instance; the CreateAt overloads name a cut as well, by
        /// index or by object.
        /// </summary>
        IAfamPropertyValue CreateAt(int cutIndex, int propertyIndex);
        IAfamPropertyValue CreateAt(IAfamCutDescription cut, IAfamPropertyInstance instance);
        /// <summary>
        /// ValuesForCut walks one row as instance-value pairs; ValuesForProperty walks one column
        /// as cut-value pairs.
        /// </summary>
        IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> ValuesForCut(IAfamCutDescription cut);
        IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> ValuesForProperty(IAfamPropertyInstance instance);
        /// <summary>
        /// Merge and MergeAndOverwrite share a signature; only the name says that the second
        /// replaces existing values.
        /// </summary>
        void Merge(IAfamPropertiesForCutsTable table);
        void MergeAndOverwrite(IAfamPropertiesForCutsTable table);
        IAfamPropertiesForCutsTable CopyTable();
        /// <summary>
        /// Unlike Merge, this also takes an assay, so the implementation can draw on assay data.
        /// </summary>
        void InitializeOther(IAfamPropertiesForCutsTable table, IAfamAssay assay);
        void Reset();
    }

    /// <summary>
    /// How one PIMS property of a cut is adjusted.
    /// </summary>
    public interface IAfamPropertyCutTableInfo
    {
        bool IsChecked { get; }
        string AdjustmentFormula { get; }
        /// <summary>
        /// The adjustment value is nullable, so code must handle null before using it as a number.
        /// </summary>
        double? AdjustmentValue { get; }
        Dictionary<string, string> IndependentPropertyInstanceDic { get; }
    }

    /// <summary>
    /// A member-less marker type.
    /// </summary>
    public interface IAfamGuidePoint
    {
    }

    /// <summary>
    /// Guide points of a property: specified, estimated and calculated values by cut.
    /// </summary>
    public interface IAfamGuidePointTable
    {
        /// <summary>
        /// Specified, estimated and calculated values are three separate enumerations keyed by cut,
        /// not one table.
        /// </summary>
        IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> Specifications { get; }
        IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> EstimatedValues { get; }
        IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> CalculatedValues { get; }
    }

    /// <summary>
    /// A fluid package: the components of a RefSYS assay.
    /// </summary>
    public interface IAfamAssayRefsys
    {
        Guid uuid { get; }
        string FluidPackageName { get; set; }
        bool IsValid { get; set; }
        List<IRefsysComponent> Complist { get; set; }
        /// <summary>
        /// AddComponent takes no position while AddComponentAt inserts at an index; both return the
        /// component.
        /// </summary>
        IRefsysComponent AddComponent(string name, double ibp, double fbp, string refsysName, bool isHypo);
        IRefsysComponent AddComponentAt(int index, string name, double ibp, double fbp, string refsysName, bool isHypo);
    }

    public interface IRefsysComponent
    {
        string AfamName { get; set; }
        string RefsysName { get; set; }
        bool IsHypo { get; set; }
        /// <summary>
        /// IBP and FBP here are plain doubles, unlike the property values on IAfamAssay.
        /// </summary>
        double IBP { get; set; }
        double FBP { get; set; }
    }
}

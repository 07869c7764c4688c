/*
 * Holds the option and data objects an assay carries: its description, advanced characterization
 * settings, bulk-property options, back-blend and flash tables, and its molecular characterization
 * data. Most of them are property bags, and their constructors create empty dictionaries and lists
 * so callers can fill them without null checks. The back-blend and flash objects get their tables
 * from the owning assay's CreatePropertiesForCutsTable, each under its own name. AfamAssayMC fills
 * its class-weight, viscosity and distribution lists to fixed counts and sets regression defaults,
 * and InputComplete reads those class weights. Replacing the back-blend curves empties the
 * distillation plots kept beside them.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    public class AfamAssayDescription : IAfamAssayDescription
    {
        public string Name { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string Well { get; set; }
        public string PIMSTag { get; set; }
        public string ProfileName { get; set; }
        public ValvariaAssayStatus Status { get; set; }
        public string FromSource { get; set; }
        public string SourceReference { get; set; }
        public string CharacterizedBy { get; set; }
        /// <summary>
        /// The characterization date is kept as text; nothing in this class parses or checks it.
        /// </summary>
        public string CharacterizationDateAsString { get; set; }
    }

    /// <summary>
    /// Advanced characterization settings; flags by name in DicBoolFlag, GC light-end settings by component name.
    /// </summary>
    public class AfamAssayAdvSetting : IAfamAssayAdvSetting
    {
        /// <summary>
        /// All four dictionaries start empty, and their setters are private, so callers add entries
        /// to these instances rather than replacing them; GCDistRatio is not filled from
        /// GetDefaultGCDistRatio here.
        /// </summary>
        public AfamAssayAdvSetting()
        {
            DicBoolFlag = new Dictionary<string, bool>();
            GCDistRatio = new Dictionary<string, double>();
            GCStdDev = new Dictionary<string, double>();
            GCMaxBP = new Dictionary<string, double>();
        }

        public AfamShiftingMethod ShiftingMethod { get; set; }
        public ViscosityFitOption ViscosityOption { get; set; }
        public bool IsPureCompConsistency { get; set; }
        public bool IsColdPropertyConsistency { get; set; }
        public bool PlotUseSpline { get; set; }
        public int PlotnCut { get; set; }
        public bool LogUser { get; set; }
        /// <summary>
        /// A flag name that was never added has no entry, so reading it with the indexer throws
        /// KeyNotFoundException rather than giving false.
        /// </summary>
        public Dictionary<string, bool> DicBoolFlag { get; private set; }
        public Dictionary<string, double> GCDistRatio { get; private set; }
        public Dictionary<string, double> GCStdDev { get; private set; }
        public Dictionary<string, double> GCMaxBP { get; private set; }

        /// <summary>
        /// The default split of each naphtha carbon-number lump between its GC components, by the component the ratio
        /// goes to, in the order the engine's light-end calculation reads them (its 26 feed ratios). The 11th and 12th
        /// ratios belong to the two branched C7 paraffin lumps, which the engine sets to zero.
        /// </summary>
        public Dictionary<string, double> GetDefaultGCDistRatio()
        {
            // Each call builds a new dictionary, so a caller can change the result without
            // changing later defaults. Keys use the default case-sensitive comparer, so lookups
            // must use these exact upper-case names. The first two values, 0.2 and 0.8, add to 1.
            return new Dictionary<string, double>
            {
                { "ISOPENTANE", 0.2 }, { "N-PENTANE", 0.8 }, { "2,2-DIMETHYL-BUTANE", 0.2 }, { "2,3-DIMETHYL-BUTANE", 0.026 },
                { "2-METHYL-PENTANE", 0.183 }, { "3-METHYL-PENTANE", 0.168 }, { "METHYLCYCLOPENTANE", 0.508 },
                { "2,2-DIMETHYLPENTANE", 0.01 }, { "2,3-DIMETHYLPENTANE", 0.058 }, { "2,4-DIMETHYLPENTANE", 0.026 },
                { "MULTI-BRANCH-7-CARBON-PARAFFINS", 0.008 }, { "SINGLE-BRANCH-7-CARBON-PARAFFINS", 0.004 },
                { "2-METHYLHEXANE", 0.232 }, { "3-METHYLHEXANE", 0.203 }, { "3-ETHYLPENTANE", 0.013 },
                { "1,1-DIMETHYLCYCLOPENTANE", 0.26 }, { "ETHYLCYCLOPENTANE", 0.055 }, { "N-OCTANE", 0.423 },
                { "MULTI-BRANCH-8-CARBON-PARAFFINS", 0.164 }, { "BRANCHED-8-CARBON-CYCLOPENTANES", 0.455 },
                { "9-CARBON-ISOPARAFFINS", 0.637 }, { "9-CARBON-CYCLOPENTANES", 0.103 }, { "10-CARBON-ISOPARAFFINS", 0.869 },
                { "10-CARBON-CYCLOPENTANES", 0.5 }, { "11-CARBON-ISOPARAFFINS", 0.9 }, { "11-CARBON-CYCLOPENTANES", 0.5 }
            };
        }
    }

    /// <summary>
    /// How the bulk value of each property is used; a property not listed is adjusted to its bulk value.
    /// </summary>
    public class AfamBulkOptions : IAfamBulkOptions
    {
        public AfamBulkOptions()
        {
            // The dictionary starts empty, so every property reads as BulkOption.Adjust until an
            // entry is added.
            PropertyOptions = new Dictionary<string, BulkOption>();
        }

        public Dictionary<string, BulkOption> PropertyOptions { get; private set; }

        /// <summary>
        /// Falls back to Adjust when the name has no entry: with an empty PropertyOptions, any name
        /// gives Adjust. A null name throws ArgumentNullException from TryGetValue.
        /// </summary>
        public BulkOption GetPropertyOption(string propertyName)
        {
            BulkOption option;
            return PropertyOptions.TryGetValue(propertyName, out option) ? option : BulkOption.Adjust;
        }

        public void SetPropsToWholeCrude()
        {
            // The keys are copied to a list first, because setting values through the indexer
            // while enumerating the live key collection can throw InvalidOperationException. Only
            // properties already listed change; a property with no entry still reads as Adjust
            // afterwards.
            foreach (string propertyName in PropertyOptions.Keys.ToList())
            {
                PropertyOptions[propertyName] = BulkOption.PropOptionWholeCrude;
            }
        }
    }

    public class AfamAssayBackBlend : IAfamAssayBackBlend
    {
        /// <summary>
        /// Backing field for StreamDistillationCurves, written only through its setter so the plots
        /// are emptied on every assignment.
        /// </summary>
        private Dictionary<string, Dictionary<string, double[]>> _streamDistillationCurves;

        /// <summary>
        /// The plot dictionaries must exist before StreamDistillationCurves is assigned, because
        /// its setter calls Clear on them; putting the curves assignment first would throw
        /// NullReferenceException.
        /// </summary>
        public AfamAssayBackBlend(AfamAssay assay)
        {
            HeavyStreamRaw = assay.CreatePropertiesForCutsTable("HeavyStreamRaw");
            LightStreamRaw = assay.CreatePropertiesForCutsTable("LightStreamRaw");
            HeavyStreamTable = assay.CreatePropertiesForCutsTable("HeavyStreamTable");
            LightStreamTable = assay.CreatePropertiesForCutsTable("LightStreamTable");
            DistillationPlotByWt = new Dictionary<string, Dictionary<double, IAfamPropertyValue>>();
            DistillationPlotByVol = new Dictionary<string, Dictionary<double, IAfamPropertyValue>>();
            StreamDistillationCurves = new Dictionary<string, Dictionary<string, double[]>>();
        }

        public IAfamPropertiesForCutsTable HeavyStreamRaw { get; private set; }
        public IAfamPropertiesForCutsTable LightStreamRaw { get; private set; }
        public IAfamPropertiesForCutsTable HeavyStreamTable { get; private set; }
        public IAfamPropertiesForCutsTable LightStreamTable { get; private set; }

        /// <summary>
        /// The streams' curves over the micro-cuts. The engine gives new ones at each back-blend: the distillation
        /// plots drawn from the former ones go with them.
        /// </summary>
        public Dictionary<string, Dictionary<string, double[]>> StreamDistillationCurves
        {
            get { return _streamDistillationCurves; }
            set
            {
                // The plots are emptied even when the same instance or null is assigned. They are
                // cleared in place, not replaced, so any reference held elsewhere sees them empty
                // too.
                _streamDistillationCurves = value;
                DistillationPlotByWt.Clear();
                DistillationPlotByVol.Clear();
            }
        }

        /// <summary>
        /// Nothing in this class adds entries to the two plot dictionaries; only the curves' setter
        /// empties them.
        /// </summary>
        public Dictionary<string, Dictionary<double, IAfamPropertyValue>> DistillationPlotByWt { get; private set; }
        public Dictionary<string, Dictionary<double, IAfamPropertyValue>> DistillationPlotByVol { get; private set; }
    }

    public class AfamAssayFlash : IAfamAssayFlash
    {
        /// <summary>
        /// Both tables come from the owning assay's factory under their own names.
        /// bFlashAssayInputExist is not set here, so it starts false.
        /// </summary>
        public AfamAssayFlash(AfamAssay assay)
        {
            DistillationTable = assay.CreatePropertiesForCutsTable("FlashDistillation");
            BulkTable = assay.CreatePropertiesForCutsTable("FlashBulk");
        }

        public IAfamPropertiesForCutsTable DistillationTable { get; private set; }
        public IAfamPropertiesForCutsTable BulkTable { get; private set; }
        public bool bFlashAssayInputExist { get; set; }
    }

    /// <summary>
    /// Molecular characterization data of an assay.
    /// </summary>
    public class AfamAssayMC : IAfamAssayMC
    {
        /// <summary>
        /// The loops size the lists from the constants below: 22 class weights, each with a
        /// DicAvgProperty entry, 4 viscosity parameters and 76 distributions.
        /// ListCompactnessParameter, DictionaryMolDist, ListRegData and the dictionaries stay
        /// empty, and the arrays such as MassFrac stay null until set. MCAssayVersion starts as an
        /// empty string while MolecularBasedLibraryVersion stays null.
        /// </summary>
        public AfamAssayMC()
        {
            MCAssayVersion = "";
            StoredSignalList = new List<string>();
            ListClassWeight = new List<IAfamAssayMCParamBase>();
            ListViscosity = new List<IAfamAssayMCParamBase>();
            ListMolDistribution = new List<IAfamAssayMCMolDist>();
            ListCompactnessParameter = new List<IAfamAssayMCMolDist>();
            DictionaryMolDist = new Dictionary<string, IAfamAssayMCMolDist>();
            ListRegData = new Dictionary<string, IAfamAssayMCRegData>();
            ListMCAdvData = new List<IAfamAssayMCAdvData>();
            ComputedCompositeDistribution = new Dictionary<string, double[,]>();
            AdvClassesUserSelectedList = new Dictionary<string, string>();
            DicAvgProperty = new Dictionary<string, List<IAfamPropertyValue>>();
            for (int i = 0; i < ClassCount; i++)
            {
                ListClassWeight.Add(new AfamAssayMCParam());
                // Keys run from "Class0" to "Class21" because i starts at 0. Each list holds three
                // values, built with "MassDensity", "Temperature" and "Dimensionless" in that
                // order.
                DicAvgProperty.Add("Class" + i, new List<IAfamPropertyValue>
                {
                    new AfamPropertyValue(null, "MassDensity", null), new AfamPropertyValue(null, "Temperature", null), new AfamPropertyValue(null, "Dimensionless", null)
                });
            }
            for (int i = 0; i < ViscosityParamCount; i++)
            {
                ListViscosity.Add(new AfamAssayMCParam());
            }
            for (int i = 0; i < DistributionCount; i++)
            {
                ListMolDistribution.Add(new AfamAssayMCMolDist());
            }
            // Only the tolerance and iteration limit get defaults; EnableRegression starts false,
            // and the status, residual and iteration count keep 0 or null until a regression sets
            // them.
            RegTol = 1.0e-6;
            RegMaxIter = 100;
        }

        /// <summary>
        /// Sizes of the lists as the engine reads them: its molecular classes (ClassWeightParamName, with the class
        /// averages of density, boiling point and critical point in DicAvgProperty), its viscosity parameters and the
        /// distributions of MolModelGen.csv, in their order. DictionaryMolDist is filled by name by the assay's form.
        /// </summary>
        public const int ClassCount = 22, ViscosityParamCount = 4, DistributionCount = 76;

        public string MCAssayVersion { get; set; }
        public string MolecularBasedLibraryVersion { get; set; }
        public double[] MassFrac { get; set; }
        public DataQuality[] MassFracDataQuality { get; set; }
        public double[] AdjTb { get; set; }
        public double[] AdjStdLiqDens { get; set; }
        public double[] StoredProfMassFrac { get; set; }
        public List<string> StoredSignalList { get; set; }
        public double FixedVolumeFraction { get; set; }
        public double SloppyValue { get; set; }
        public List<IAfamAssayMCParamBase> ListClassWeight { get; private set; }
        public List<IAfamAssayMCParamBase> ListViscosity { get; private set; }
        public List<IAfamAssayMCMolDist> ListMolDistribution { get; private set; }
        public List<IAfamAssayMCMolDist> ListCompactnessParameter { get; private set; }
        public Dictionary<string, IAfamAssayMCMolDist> DictionaryMolDist { get; private set; }
        public Dictionary<string, IAfamAssayMCRegData> ListRegData { get; private set; }
        public List<IAfamAssayMCAdvData> ListMCAdvData { get; private set; }

        /// <summary>
        /// The new object is added to ListMCAdvData before it is returned, so the caller's later
        /// changes show in the list. Each call adds another entry; nothing checks for duplicates.
        /// </summary>
        public IAfamAssayMCAdvData CreateMCAdvData()
        {
            IAfamAssayMCAdvData data = new AfamAssayMCAdvData();
            ListMCAdvData.Add(data);
            return data;
        }

        public Dictionary<string, double[,]> ComputedCompositeDistribution { get; set; }
        public Dictionary<string, string> AdvClassesUserSelectedList { get; set; }
        public Dictionary<string, List<IAfamPropertyValue>> DicAvgProperty { get; private set; }
        public IMCToMBReactorData MBReactorResults { get; set; }

        /// <summary>
        /// Unlike CreateMCAdvData, the new object is not stored: MBReactorResults stays as it is
        /// until the caller assigns it.
        /// </summary>
        public IMCToMBReactorData CreateMCToMBReactorData()
        {
            return new AfamMCToMBReactorData();
        }

        /// <summary>
        /// Marks a property for the regression with its standard deviation.
        /// </summary>
        public void SetRegressionData(string propertyName, double stdDev)
        {
            // Assigning through the indexer replaces any earlier entry, so calling twice for one
            // property keeps only the last standard deviation.
            ListRegData[propertyName] = new AfamAssayMCRegData(stdDev);
        }

        public bool EnableRegression { get; set; }

        /// <summary>
        /// The molecular input is complete once a profile has given the assay its class weights.
        /// </summary>
        public bool InputComplete
        {
            // Sums all class weights. A new object has 22 weights of 0, a sum of 0, so it reads
            // false; one weight of 0.3 makes it true.
            get { return ListClassWeight.Sum(w => w.MCParamValue) > 0; }
        }

        public double RegTol { get; set; }
        public int RegMaxIter { get; set; }
        public int RegStatusFlag { get; set; }
        public string RegStatusText { get; set; }
        public double Residual { get; set; }
        public string ObjectiveFunction { get; set; }
        public int NumberOfIteration { get; set; }
    }

    /// <summary>
    /// A parameter of the molecular characterization (a class weight, a viscosity parameter, a distribution parameter).
    /// </summary>
    public class AfamAssayMCParam : IAfamAssayMCParamBase
    {
        public string MCParamName { get; set; }
        public string MCClassName { get; set; }
        public double MCParamValue { get; set; }
        public int MCParamStatus { get; set; }
        public bool MCToBeRegressed { get; set; }
        /// <summary>
        /// The bounds default to 0, and nothing in this class checks MCParamValue against them.
        /// </summary>
        public double LowerBound { get; set; }
        public double UpperBound { get; set; }
    }

    public class AfamAssayMCMolDist : IAfamAssayMCMolDist
    {
        public AfamAssayMCMolDist()
        {
            // Both parameters exist from construction and their setters are private, so they are
            // never null and always the same instances.
            Parameter1 = new AfamAssayMCParam();
            Parameter2 = new AfamAssayMCParam();
        }

        public string BelongToClass { get; set; }
        public string DistributionName { get; set; }
        public string StructureName { get; set; }
        public double MCConstant { get; set; }
        public int FunctionType { get; set; }
        public IAfamAssayMCParamBase Parameter1 { get; private set; }
        public IAfamAssayMCParamBase Parameter2 { get; private set; }
        /// <summary>
        /// The array is null until set, and ProfileHasDiscreteProbabilityValues is a separate flag,
        /// not derived from it.
        /// </summary>
        public double[] DiscreteProfileProbability { get; set; }
        public bool ProfileHasDiscreteProbabilityValues { get; set; }
    }

    public class AfamAssayMCRegData : IAfamAssayMCRegData
    {
        /// <summary>
        /// The value is stored as given; no check on sign or zero is made here.
        /// </summary>
        public AfamAssayMCRegData(double stdDev)
        {
            MCRegStdDev = stdDev;
        }

        public double MCRegStdDev { get; private set; }
    }

    public class AfamAssayMCAdvData : IAfamAssayMCAdvData
    {
        public AfamAssayMCAdvData()
        {
            // Both dictionaries start empty, but their setters are public, so callers can replace
            // them, null included. The three signals stay null until set.
            AdvToFData = new Dictionary<string, double[,]>();
            NOISEToFVolData = new Dictionary<string, double[,]>();
        }

        public IAfamCutDescription CutInfo { get; set; }
        public string FileName { get; set; }
        public string DataType { get; set; }
        public bool isUseData { get; set; }
        public IAfamAssayMCAdvSignal APPI { get; set; }
        public IAfamAssayMCAdvSignal ESIPos { get; set; }
        public IAfamAssayMCAdvSignal ESINeg { get; set; }
        public Dictionary<string, double[,]> AdvToFData { get; set; }
        public Dictionary<string, double[,]> NOISEToFVolData { get; set; }
    }

    public class AfamMCToMBReactorData : IMCToMBReactorData
    {
        /// <summary>
        /// NumberOfComponents is set on its own; nothing here keeps it equal to the lengths of the
        /// name and fraction arrays.
        /// </summary>
        public int NumberOfComponents { get; set; }
        public string[] MBComponentName { get; set; }
        public string[] SPCComponentName { get; set; }
        public double[] MBMassFractionComposition { get; set; }
        public double[] MBVolumeFractionComposition { get; set; }
        public double[] MBMolFractionComposition { get; set; }
        public double MBMassFractionTotal { get; set; }
        public double UnmappedMassFraction { get; set; }
    }
}

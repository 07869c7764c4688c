using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// An assay of a case: its raw data tables (merged into MergedRawData when it is characterized), its micro-cuts and
    /// characterized tables, and its options. Characterize, ReCut and their siblings hand the assay to the engine
    /// (the IAfamCalculateAssay in the case manager's container).
    /// </summary>
    public class AfamAssay : IAfamAssay
    {
        /// <summary>
        /// Upper temperatures (C) of the micro-cut slate: the first micro-cut holds the light ends (pure components) up to
        /// n-pentane, then micro-cuts of 10, 20, 25 and 50 C (the recommended slate of the engine's light-end calculation).
        /// </summary>
        private static readonly double[] MicroCutSlate =
        {
            36.0, 40.0, 50.0, 60.0, 70.0, 80.0, 90.0, 100.0, 110.0, 120.0, 130.0, 140.0, 150.0, 160.0, 170.0, 180.0, 190.0,
            200.0, 210.0, 220.0, 230.0, 240.0, 250.0, 260.0, 270.0, 280.0, 290.0, 300.0, 310.0, 320.0, 330.0, 340.0, 350.0,
            360.0, 370.0, 380.0, 390.0, 400.0, 410.0, 420.0, 430.0, 440.0, 450.0, 460.0, 480.0, 500.0, 520.0, 540.0, 560.0,
            580.0, 600.0, 625.0, 650.0, 675.0, 700.0, 725.0, 750.0, 775.0, 800.0, 825.0, 850.0, 875.0, 900.0, 925.0, 950.0,
            975.0, 1000.0, 1050.0, 1100.0, 1150.0, 1350.0
        };

        /// <summary>Lower temperature (C) of the first micro-cut: absolute zero.</summary>
        private const double MicroCutStart = -273.15;

        private readonly AfamCase _case;
        private readonly List<string> _errors = new List<string>();
        private readonly Dictionary<IAfamPropertyInstance, IAfamGuidePointTable> _guidePoints = new Dictionary<IAfamPropertyInstance, IAfamGuidePointTable>();
        /// <summary>The values of MergedRawData as the last merge gave them.</summary>
        private readonly Dictionary<IAfamPropertyValue, string> _merged = new Dictionary<IAfamPropertyValue, string>();

        public AfamAssay(AfamCase afamCase, string name)
        {
            _case = afamCase;
            Name = name;
            uuid = Guid.NewGuid();
            IsDirty = true;
            Description = new AfamAssayDescription();
            MicroCuts = new AfamPropertiesForCutsTable(this, "MicroCuts");
            MergedRawData = new AfamPropertiesForCutsTable(this, "MergedRawData");
            ComponentData = new AfamPropertiesForCutsTable(this, "ComponentData");
            DistillationData = new AfamPropertiesForCutsTable(this, "DistillationData");
            RefSYSPropertyTable = new AfamPropertiesForCutsTable(this, "RefSYSPropertyTable");
            RegressionEst = new AfamPropertiesForCutsTable(this, "RegressionEst");
            RegressionExp = new AfamPropertiesForCutsTable(this, "RegressionExp");
            RegressionErr = new AfamPropertiesForCutsTable(this, "RegressionErr");
            Characterization = new AfamPropertiesForCutsTable(this, "Characterization");
            CharacterizedDistillation = new AfamPropertiesForCutsTable(this, "CharacterizedDistillation");
            CharacterizedComponents = new AfamPropertiesForCutsTable(this, "CharacterizedComponents");
            namedRawDataCuts = new Dictionary<string, IAfamPropertiesForCutsTable>();
            InitialBoilingPoint = new AfamPropertyValue(afamCase, "Temperature", null);
            FinalBoilingPoint = new AfamPropertyValue(afamCase, "Temperature", null);
            IBPOption = 0.5;
            FBPOption = 99.5;
            AdjustBulk = true;
            UseGCDataInRecut = true;
            AdvSetting = new AfamAssayAdvSetting();
            PropertyBulkOptions = new AfamBulkOptions();
            BackBlend = new AfamAssayBackBlend(this);
            FlashAssay = new AfamAssayFlash(this);
            MolChar = new AfamAssayMC();
            PureUserValues = new Dictionary<string, Dictionary<string, double>>();
            CSVMolFraction = new Dictionary<string, double>();
            CSVMassFraction = new Dictionary<string, double>();
            CSVBoilingPoint = new Dictionary<string, double>();
            CreateMicroCutSlate();
        }

        public string Name { get; set; }
        public Guid uuid { get; private set; }
        public AfamAssayType AssayType { get; set; }
        public IAfamAssayDescription Description { get; private set; }

        public IEnumerable<string> Errors
        {
            get { return _errors; }
        }

        public void AddError(string message)
        {
            _errors.Add(message);
            IsDirty = true;
        }

        public void ClearErrors()
        {
            _errors.Clear();
            IsDirty = true;
        }

        public bool IsDirty { get; private set; }

        public void SetClean()
        {
            IsDirty = false;
        }

        public IAfamPropertiesForCutsTable MicroCuts { get; private set; }
        public IAfamPropertiesForCutsTable MergedRawData { get; private set; }
        public IAfamPropertiesForCutsTable ComponentData { get; private set; }
        public IAfamPropertiesForCutsTable DistillationData { get; private set; }
        public IAfamPropertiesForCutsTable RefSYSPropertyTable { get; private set; }
        public IAfamPropertiesForCutsTable RegressionEst { get; private set; }
        public IAfamPropertiesForCutsTable RegressionExp { get; private set; }
        public IAfamPropertiesForCutsTable RegressionErr { get; private set; }
        public IAfamAssayCharacterization Characterization { get; private set; }
        public IAfamAssayCharacterization CharacterizedDistillation { get; private set; }
        public IAfamAssayCharacterization CharacterizedComponents { get; private set; }

        /// <summary>The raw data tables by name (CreateRawDataTable); merged into MergedRawData.</summary>
        public Dictionary<string, IAfamPropertiesForCutsTable> namedRawDataCuts { get; private set; }

        /// <summary>
        /// A working table of the assay, not part of its data.
        /// </summary>
        public IAfamPropertiesForCutsTable CreatePropertiesForCutsTable(string name)
        {
            return new AfamPropertiesForCutsTable(this, name);
        }

        public IAfamPropertiesForCutsTable CreateRawDataTable(string name)
        {
            IAfamPropertiesForCutsTable table = CreatePropertiesForCutsTable(name);
            namedRawDataCuts[name] = table;
            IsDirty = true;
            return table;
        }

        /// <summary>
        /// A cut of this assay, in no table yet.
        /// </summary>
        public IAfamCutDescription CreateCut()
        {
            return new AfamCutDescription(_case);
        }

        /// <summary>
        /// A column for the named property, in no table yet; null when the catalogue has no such property.
        /// </summary>
        public IAfamPropertyInstance CreatePropertyInstance(string propertyName)
        {
            IAfamProperty property = ReferencedProperties.Find(propertyName);
            return property == null ? null : new AfamPropertyInstance(_case, _case.Manager.UnitTable(true), property);
        }

        public IAfamPropertyInstanceList CreatePropertyInstanceList()
        {
            return new AfamPropertyInstanceList(this);
        }

        public IAfamPropertyList ReferencedProperties
        {
            get { return _case.Manager.PropertyTable(true); }
        }

        public IAfamPropertyValue InitialBoilingPoint { get; private set; }
        public IAfamPropertyValue FinalBoilingPoint { get; private set; }

        /// <summary>Yield (percent) at which the IBP is read from the curve.</summary>
        public double IBPOption { get; set; }

        /// <summary>Yield (percent) at which the FBP is read from the curve.</summary>
        public double FBPOption { get; set; }

        public int D2887Option { get; set; }
        public int CurveFitOption { get; set; }
        public int OverWriteType { get; set; }

        /// <summary>
        /// Pure components boil below this temperature (C): the upper temperature of the light-end micro-cut.
        /// </summary>
        public double HeaviestPureTemperature
        {
            get { return MicroCuts.Cuts.Length > 0 ? MicroCuts.Cuts[0].UpperTemperature.ValueSI : MicroCutSlate[0]; }
        }

        public bool IsBackBlend { get; set; }
        public bool IsSingleStream { get; set; }
        public bool IsEditInput { get; set; }

        public bool IsFromLibrary
        {
            get { return AssayType == AfamAssayType.LIBRARY; }
        }

        public bool IsFromRawCSV()
        {
            return namedRawDataCuts.ContainsKey("InputByCSV");
        }

        public bool IsAutoCharacterize { get; set; }
        public bool IsRefSYSSimEnv { get; set; }
        public bool AdjustBulk { get; set; }
        public bool MolecularCharacterization { get; set; }
        public bool MCFineTune { get; set; }
        public bool UseGCDataInRecut { get; set; }

        public RunMode GetRunMode()
        {
            return _case.Manager.RunMode;
        }

        public IAfamAssayAdvSetting AdvSetting { get; private set; }
        public IAfamBulkOptions PropertyBulkOptions { get; private set; }
        public IAfamAssayBackBlend BackBlend { get; private set; }
        public IAfamAssayFlash FlashAssay { get; private set; }
        public IAfamAssayMC MolChar { get; private set; }

        public IAfamAssayRefsys RefsysFluidPkg { get; set; }

        public string FluidPackageName
        {
            get { return RefsysFluidPkg == null ? null : RefsysFluidPkg.FluidPackageName; }
        }

        public Dictionary<int, IAfamPropertyInstance> RefsysPropIDs { get; set; }
        public Dictionary<string, IAfamPropertyInstance> RefsysPropNames { get; set; }
        public Dictionary<string, double> PureRefsysCompProps { get; set; }
        public Dictionary<string, Dictionary<string, double>> PureUserValues { get; private set; }
        public Dictionary<string, double> CSVMolFraction { get; private set; }
        public Dictionary<string, double> CSVMassFraction { get; private set; }
        public Dictionary<string, double> CSVBoilingPoint { get; private set; }

        /// <summary>
        /// Merges the raw data and has the engine characterize the assay: a back-blend assay is solved as a blend,
        /// an assay with an overwrite option takes its data as given (its micro-cuts are the cuts of those data),
        /// any other is characterized into the micro-cut slate.
        /// </summary>
        public bool Characterize()
        {
            RefreshSummaryAndBulk();
            if (OverWriteType != 0)
            {
                IAfamPropertiesForCutsTable data = OverWriteType == 2 && namedRawDataCuts.ContainsKey("InputByCSV") ? namedRawDataCuts["InputByCSV"] : MergedRawData;
                ((AfamPropertiesForCutsTable)MicroCuts).InitializeShape(data);
                if (!MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol").Any())
                {
                    // the engine works the molar yields out from the others into the cells it finds
                    IAfamPropertyInstance instance = MicroCuts.Properties.CreatePropertyInstance("CutYieldByMol");
                    foreach (IAfamCutDescription cut in MicroCuts.Cuts.Cuts)
                    {
                        MicroCuts.CreateAt(cut, instance);
                    }
                }
            }
            else
            {
                CreateMicroCutSlate();
            }
            if (OverWriteType == 1)
            {
                // the engine adds estimated columns to the merged data and copies them column by column
                ((AfamPropertiesForCutsTable)Characterization).ShareShape(MergedRawData);
            }
            else
            {
                ((AfamPropertiesForCutsTable)Characterization).InitializeShape(MergedRawData);
            }
            ((AfamPropertiesForCutsTable)CharacterizedDistillation).InitializeShape(DistillationData);
            ((AfamPropertiesForCutsTable)CharacterizedComponents).InitializeShape(ComponentData);

            bool characterized;
            if (IsBackBlend)
            {
                ((AfamPropertiesForCutsTable)BackBlend.HeavyStreamTable).InitializeShape(BackBlend.HeavyStreamRaw);
                ((AfamPropertiesForCutsTable)BackBlend.LightStreamTable).InitializeShape(BackBlend.LightStreamRaw);
                characterized = Engine.SolveBlend(this);
            }
            else if (OverWriteType != 0)
            {
                characterized = Engine.CharacterizeAssayOverWrite(this);
            }
            else
            {
                characterized = Engine.CharacterizeAssay(this);
            }
            if (characterized)
            {
                ((AfamAssayDescription)Description).Status = ValvariaAssayStatus.Characterized;
            }
            return characterized;
        }

        /// <summary>
        /// Characterizes as Characterize does, for callers inside the engine that do not look at the result.
        /// </summary>
        public void Characterize2()
        {
            Characterize();
        }

        /// <summary>
        /// The characterized table becomes the given table (data taken as characterized, e.g. from a RefSYS CSV).
        /// </summary>
        public void CharacterizationOverWrite(IAfamPropertiesForCutsTable table)
        {
            Characterization.InitializeOther(table, this);
        }

        /// <summary>
        /// The component data become the given table; the characterized components take its cuts and columns.
        /// </summary>
        public void OverWriteComponentInput(IAfamPropertiesForCutsTable table)
        {
            ComponentData.InitializeOther(table, this);
            ((AfamPropertiesForCutsTable)CharacterizedComponents).InitializeShape(ComponentData);
        }

        public void ReCut(IAfamPropertiesForCutsTable table)
        {
            Engine.ReCut(this, table);
        }

        /// <summary>
        /// The RefSYS property table gets a cut for each hypothetical component of the fluid package (its boiling range,
        /// named as in the simulator), into which the engine recuts the micro-cuts.
        /// </summary>
        public void ReCutRefSYSPropertyTable()
        {
            RefSYSPropertyTable.Reset();
            if (RefsysFluidPkg != null)
            {
                foreach (IRefsysComponent component in RefsysFluidPkg.Complist.Where(c => c.IsHypo))
                {
                    IAfamCutDescription cut = RefSYSPropertyTable.Cuts.CreateCut();
                    cut.Name = component.RefsysName;
                    cut.LowerTemperature.ValueSI = component.IBP;
                    cut.UpperTemperature.ValueSI = component.FBP;
                }
            }
            Engine.ReCutRefSYSTable(this);
        }

        /// <summary>
        /// Merges the input again: the raw data tables (a back-blend assay: its heavy stream) into MergedRawData,
        /// whose whole-crude cut holds the bulk values. What the engine wrote into the merged data since the last merge
        /// (a value it changed or added, e.g. the bulk values of a flash analysis) stays over the input.
        /// </summary>
        public void RefreshSummaryAndBulk()
        {
            List<Tuple<IAfamCutDescription, IAfamPropertyInstance, IAfamPropertyValue>> written = new List<Tuple<IAfamCutDescription, IAfamPropertyInstance, IAfamPropertyValue>>();
            foreach (IAfamCutDescription cut in MergedRawData.Cuts.Cuts)
            {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> value in ((AfamPropertiesForCutsTable)MergedRawData).AllValuesForCut(cut))
                {
                    string merged;
                    if (!_merged.TryGetValue(value.Value, out merged) || merged != value.Value.ValueStringSI)
                    {
                        written.Add(Tuple.Create(cut, value.Key, value.Value));
                    }
                }
            }
            MergedRawData.Reset();
            if (IsBackBlend)
            {
                MergedRawData.MergeAndOverwrite(BackBlend.HeavyStreamRaw);
            }
            else
            {
                foreach (IAfamPropertiesForCutsTable table in namedRawDataCuts.Values)
                {
                    MergedRawData.Merge(table);
                }
            }
            _merged.Clear();
            foreach (IAfamCutDescription cut in MergedRawData.Cuts.Cuts)
            {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> value in MergedRawData.ValuesForCut(cut))
                {
                    _merged[value.Value] = value.Value.ValueStringSI;
                }
            }
            foreach (Tuple<IAfamCutDescription, IAfamPropertyInstance, IAfamPropertyValue> value in written)
            {
                // a value written through a column of another table goes into the merged column of its property
                IAfamPropertyInstance instance = FindInstance(MergedRawData, value.Item2) ?? value.Item2;
                ((AfamCutSet)MergedRawData.Cuts).Merge(value.Item1);
                ((AfamPropertyInstanceList)MergedRawData.Properties).Merge(instance);
                AfamPropertyValue afamValue = value.Item3 as AfamPropertyValue;
                MergedRawData[value.Item1, instance] = afamValue == null ? value.Item3 : afamValue.CopyFor(instance);
            }
            _guidePoints.Clear();
        }

        /// <summary>
        /// The property of a cut, recut by the engine from the micro-cuts; an empty value when it gives none.
        /// </summary>
        public IAfamPropertyValue CutProperty(IAfamPropertyInstance instance, IAfamCutDescription cut)
        {
            IAfamPropertyValue value = instance.CreatePropertyValue();
            Engine.CalculateProperty(this, cut, instance, value);
            return value;
        }

        public IAfamPropertyValue CutProperty(IAfamPropertyInstance instance, double lowerTemperature, double upperTemperature)
        {
            IAfamCutDescription cut = CreateCut();
            cut.LowerTemperature.ValueSI = lowerTemperature;
            cut.UpperTemperature.ValueSI = upperTemperature;
            return CutProperty(instance, cut);
        }

        /// <summary>
        /// The bulk (whole crude, IBP to FBP) value of the property in the merged input; when none is given, that of the
        /// characterized assay (recut from its micro-cuts), else an empty value.
        /// </summary>
        public IAfamParameterizedPropertyValue BulkProperty(IAfamPropertyInstance instance)
        {
            IAfamPropertyInstance data = FindInstance(MergedRawData, instance);
            IAfamCutDescription wholeCrude = MergedRawData.Cuts.Cuts.FirstOrDefault(c =>
                c.LowerTemperature.Relationship == AfamRelative.rlInitialBoilingPoint && c.UpperTemperature.Relationship == AfamRelative.rlFinalBoilingPoint);
            IAfamPropertyValue value = data == null || wholeCrude == null ? null : MergedRawData[wholeCrude, data];
            if (value == null && ((AfamAssayDescription)Description).Status == ValvariaAssayStatus.Characterized)
            {
                // not in the input: the characterized whole crude, recut from the micro-cuts
                value = CutProperty(instance, AFAMPreDefineValue.IBP, AFAMPreDefineValue.FBP);
            }
            return (IAfamParameterizedPropertyValue)(value ?? instance.CreatePropertyValue());
        }

        /// <summary>
        /// The guide points of a property: its input values by cut, and estimated and calculated values for those cuts
        /// (filled by the engine); null when the input has no such property.
        /// </summary>
        public IAfamGuidePointTable GuidePointForProperty(IAfamPropertyInstance instance)
        {
            IAfamPropertyInstance data = FindInstance(MergedRawData, instance);
            if (data == null)
            {
                return null;
            }
            IAfamGuidePointTable table;
            if (!_guidePoints.TryGetValue(data, out table))
            {
                List<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> specifications = MergedRawData.ValuesForProperty(data).ToList();
                table = new AfamGuidePointTable(specifications,
                    specifications.Select(s => new KeyValuePair<IAfamCutDescription, IAfamPropertyValue>(s.Key, data.CreatePropertyValue())).ToList(),
                    specifications.Select(s => new KeyValuePair<IAfamCutDescription, IAfamPropertyValue>(s.Key, data.CreatePropertyValue())).ToList());
                _guidePoints.Add(data, table);
            }
            return table;
        }

        public void GenerateSegmentProfile(Dictionary<string, string> advClassesUserSelectedList)
        {
            Engine.RefreshMCSegmentProfile(this, advClassesUserSelectedList);
        }

        public void IDSegmentProfile(Dictionary<string, string> advClassesFoundList)
        {
            Engine.IDMCSegmentProfile(this, advClassesFoundList);
        }

        private IAfamCalculateAssay Engine
        {
            get { return _case.Manager.Container.Resolve<IAfamCalculateAssay>(); }
        }

        /// <summary>
        /// The column of the table for the same property and parameter as the instance.
        /// </summary>
        private static IAfamPropertyInstance FindInstance(IAfamPropertiesForCutsTable table, IAfamPropertyInstance instance)
        {
            foreach (IAfamPropertyInstance candidate in table.Properties.PropertyInstancesForProperty(instance.Property.Name))
            {
                IAfamPropertyValue p1 = candidate.Parameter;
                IAfamPropertyValue p2 = instance.Parameter;
                if (candidate == instance || p1 == null || p2 == null || p1.VType == p2.VType && (p1.VType == AfamValueType.Empty
                    || p1.VType == AfamValueType.String && p1.StringValue == p2.StringValue
                    || p1.VType != AfamValueType.String && Math.Abs(p1.ValueSI - p2.ValueSI) < AFAMPreDefineValue.Tol))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// The micro-cuts the engine fills: the slate of cuts, and a column for each property of the catalogue that
        /// generates micro-cuts and takes no parameter (the engine adds parameterized and composition columns itself),
        /// with an empty value in each cell (the engine writes the yields into the cells it finds).
        /// </summary>
        private void CreateMicroCutSlate()
        {
            MicroCuts.Reset();
            double lower = MicroCutStart;
            foreach (double upper in MicroCutSlate)
            {
                IAfamCutDescription cut = MicroCuts.Cuts.CreateCut();
                cut.Name = "NBP-" + (int)upper;
                cut.LowerTemperature.ValueSI = lower;
                cut.UpperTemperature.ValueSI = upper;
                lower = upper;
            }
            foreach (IAfamProperty property in ((AfamPropertyList)ReferencedProperties).Properties.Where(p => p.GenerateMicrocut && p.ParameterName == null))
            {
                IAfamPropertyInstance instance = MicroCuts.Properties.CreatePropertyInstance(property.Name);
                foreach (IAfamCutDescription cut in MicroCuts.Cuts.Cuts)
                {
                    MicroCuts.CreateAt(cut, instance);
                }
            }
        }
    }
}

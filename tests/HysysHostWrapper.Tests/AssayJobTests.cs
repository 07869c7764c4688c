using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure.DataType;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Unity;
using Xunit;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The assay jobs as the HYSYS adaptor calls them, in the host (the plug-in's module loaded and started, the in-memory model
    /// with the engine, the shell's document and view models).
    /// </summary>
    public class AssayJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host, case and
        /// container.
        /// </summary>
        private readonly HysysHost _host = new HysysHost();
        private readonly AfamCase _case;
        private readonly EventAggregator _eventAggregator;
        private readonly IUnityContainer _container;

        public AssayJobTests()
        {
            _case = _host.Case;
            _eventAggregator = _host.EventAggregator;
            _container = _host.Container;
            // The agent is initialized before any job runs.
            _container.Resolve<IHysysHostAgent>().Initialize(null);
        }

        private static string ReadData(string name)
        {
            return HysysHost.ReadData(name);
        }

        private HysysPropertyTableHelper Helper()
        {
            return _host.Helper();
        }

        // An assay from a CSV file holds its cuts, their values and its TBP curve, has the fluid package and is in the tree.
        [Fact]
        public void AssayFromCsvHoldsItsCutsAndValues()
        {
            IAfamAssayRefsys fp = _case.CreateFluidPackage("FP1");

            // The returned id is the new assay's uuid.
            Guid id = Helper().CreateAssayFromCSVFile("FP1", ReadData("Assay.csv"));

            IAfamAssay assay = Assert.Single(_case.Assays);
            Assert.Equal(assay.uuid, id);
            Assert.Equal("Sample1", assay.Name);
            // The assay is linked to the fluid package by the name "FP1".
            Assert.Same(fp, assay.RefsysFluidPkg);
            IAfamPropertiesForCutsTable input = assay.namedRawDataCuts["Input"];
            Assert.Equal(new[] { "Naphtha", "Kerosene", "Diesel", "Residue" }, input.Cuts.Cuts.Select(c => c.Name));
            IAfamPropertyInstance density = Assert.Single(input.Properties.PropertyInstancesForProperty("StdLiquidDensity"));
            Assert.Equal(850, input[input.Cuts[2], density].ValueSI, 6);
            // The first cut's lower bound holds the IBP marker value.
            Assert.Equal(VALVARIAPreDefineValue.IBP, input.Cuts[0].LowerTemperature.ValueSI);
            Assert.Equal(7, assay.DistillationData.Properties.Length);
            Assert.Same(assay, _host.Document.GetAssayViewModelByUUID(id).GetDataObject());
        }

        // An assay from CSV, characterized by the engine on its input cuts, gives HYSYS a row for each hypo component
        // of the fluid package: a component within one cut has that cut's density, one across two cuts lies between.
        [Fact]
        public void CharacterizedAssayFromCsvGivesHysysThePropertyTable()
        {
            // The rows returned below follow this package's hypo components, so the package is
            // loaded from XML rather than created empty.
            Helper().CreateFluidPackage("FP1", ReadData("FluidPackage.xml"));
            Guid id = Helper().CreateAssayFromCSVFile("FP1", ReadData("Assay.csv"));
            // Auto-characterization is switched on before the data is asked for.
            Helper().SetAutocharacterizationForAssays(new List<Guid> { id }, true);

            string data = Helper().GetCharacterizeData(id);

            IAfamAssay assay = Assert.Single(_case.Assays);
            Assert.Equal(ValvariaAssayStatus.Characterized, assay.Description.Status);
            Assert.Equal(new[] { "Naphtha", "Kerosene", "Diesel", "Residue" }, assay.Characterization.Cuts.Cuts.Select(c => c.Name));
            // The output is "Name:", then "Property Table,", then a header line, then one row per
            // component. Trim drops any '\r'.
            string[] lines = data.Trim().Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "Name: Sample1", "Property Table," }, lines.Take(2));
            // The density column is found by its header text, not by position.
            int density = Array.IndexOf(lines[2].Split(','), "StdLiquidDensity (kg/m3)");
            // ToDictionary throws on a repeated first column, so duplicate rows fail the test.
            Dictionary<string, string[]> rows = lines.Skip(3).Select(l => l.Split(',')).ToDictionary(r => r[0]);
            Assert.Equal(new[] { "NBP[0]150*", "NBP[0]180*", "NBP[0]450*" }, rows.Keys);
            // Columns 1 and 2 are the component's bounds, in C.
            Assert.Equal(new[] { "140", "160" }, rows["NBP[0]150*"].Skip(1).Take(2));
            Assert.Equal(745, double.Parse(rows["NBP[0]150*"][density]), 6);
            // This value lies strictly between the cut densities, not equal to either of them.
            Assert.InRange(double.Parse(rows["NBP[0]180*"][density]), 745.1, 799.9);
            // The last row's upper bound is written as "FBP", not as a number.
            Assert.Equal("FBP", rows["NBP[0]450*"][2]);
            Assert.Equal(960, double.Parse(rows["NBP[0]450*"][density]), 6);
        }

        // An assay from HYSYS's assay XML holds its cuts and values.
        [Fact]
        public void AssayFromXmlHoldsItsCutsAndValues()
        {
            Guid id = Helper().CreateAssayFromXml("FP1", ReadData("Assay.xml"));

            IAfamAssay assay = Assert.Single(_case.Assays);
            Assert.Equal(assay.uuid, id);
            Assert.Equal("Sample2", assay.Name);
            IAfamPropertiesForCutsTable input = assay.namedRawDataCuts["Input"];
            Assert.Equal(new[] { "Naphtha", "Residue" }, input.Cuts.Cuts.Select(c => c.Name));
            IAfamPropertyInstance sulfur = Assert.Single(input.Properties.PropertyInstancesForProperty("SulfurByWt"));
            Assert.Equal(2.9, input[input.Cuts[1], sulfur].ValueSI, 6);
            Assert.Equal(VALVARIAPreDefineValue.FBP, input.Cuts[1].UpperTemperature.ValueSI);
        }

        // Assay XML that cannot be read gives an empty id and no assay; a missing assay has no characterized data.
        [Fact]
        public void InvalidAssayXmlGivesEmptyId()
        {
            // Both unclosed XML and an assay element with no content give Guid.Empty.
            Assert.Equal(Guid.Empty, Helper().CreateAssayFromXml("FP1", "<Assay Name=\"X\">"));
            Assert.Equal(Guid.Empty, Helper().CreateAssayFromXml("FP1", "<Assay />"));
            Assert.Empty(_case.Assays);
            // An unknown id gives null, not an exception.
            Assert.Null(Helper().GetCharacterizeData(Guid.NewGuid()));
        }

        // From AfamHost's start: an assay file that gives no assay is reported and the run ends with exit code 1.
        [Fact]
        public void AfamHostReportsAnAssayFileThatGivesNoAssay()
        {
            string assayFile = Path.GetTempFileName();
            File.WriteAllText(assayFile, "nonsense");
            // Console.Out is captured here and restored in finally, so later tests write to the
            // real console even if Main throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(1, AfamHost.Program.Main(new[] { HysysHost.DataFile("FluidPackage.xml"), assayFile }));
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(assayFile);
            }
            Assert.Contains("No assay was created from " + assayFile, output.ToString());
        }

        // HYSYS display units that no unit set holds make a new unit set, which the case then uses.
        [Fact]
        public void DisplayUnitSetIsCreatedWhenNoneMatches()
        {
            var changes = new List<VALVARIAGlobalUnitSetChangedEventArgs>();
            _eventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Subscribe(e => changes.Add(e));
            var hysysUnits = new Dictionary<string, string> { { "Temperature", "F" }, { "Pressure", "kPa" } };

            // The second call with the same units must find the set made by the first, so only one
            // set and one change event result.
            Helper().SetDisplayUnits("SI", hysysUnits);
            Helper().SetDisplayUnits("SI", hysysUnits);

            Assert.Equal("CustomerUS0", _case.CurrentUnits.Name);
            Assert.Equal("F", _case.CurrentUnits.GetUnitValueForDimension("Temperature").Name);
            Assert.Equal("kPa", _case.CurrentUnits.GetUnitValueForDimension("Pressure").Name);
            Assert.Single(changes);
        }

        // A cell of the distillation table is read back in HYSYS units (C), whatever unit the data came in;
        // results are only given for a calculated assay.
        [Fact]
        public void DistillationCellIsReadInHysysUnits()
        {
            // Data given in F: 122 F is 50 C and 212 F is 100 C.
            Guid id = Helper().CreateAssayFromCSVFile("FP1", "Name: Hot\nTBP,\n%Vol,Temperature (F)\n10,122\n50,212\n");
            var link = _host.ObjectLink();

            Assert.Equal(100, link.GetAssayDistillationCutPropertyValue(id, true, VALVARIAPreDefineValue.IBP, VALVARIAPreDefineValue.FBP, 50, 0, 1), 6);
            Assert.Equal(50, link.GetAssayDistillationCutPropertyValue(id, true, VALVARIAPreDefineValue.IBP, VALVARIAPreDefineValue.FBP, 10, 0, 1), 6);
            // Changing the flag or the next-to-last argument gives NaN rather than an exception.
            Assert.True(double.IsNaN(link.GetAssayDistillationCutPropertyValue(id, true, VALVARIAPreDefineValue.IBP, VALVARIAPreDefineValue.FBP, 50, 1, 1)));
            Assert.True(double.IsNaN(link.GetAssayDistillationCutPropertyValue(id, false, VALVARIAPreDefineValue.IBP, VALVARIAPreDefineValue.FBP, 50, 0, 1)));
            // Instance names carry a trailing space.
            Assert.Equal(new[] { "10% ", "50% " }, link.GetAssayDistillationTablePropertyInstances(id, true));
        }

        // An assay restored from HYSYS keeps the property table HYSYS had as the data to characterize over, its pure
        // components' compositions as the component data beside it, characterizes on them and sends the table back;
        // The object link finds a component by the name HYSYS gives it.
        [Fact]
        public void RestoredAssayKeepsTheHysysPropertyTable()
        {
            Helper().CreateFluidPackage("FP1", ReadData("FluidPackage.xml"));
            IAfamAssayRefsys fp = Assert.Single(_case.FluidPackages);
            // MassComposition[ISOBUTANE] has a value only in the first row; the other rows leave
            // it empty.
            string table = "Name: Sample2\nProperty Table,\nCut,IBP (C),FBP (C),CutYieldByVol (%),CutYieldByWt (%),CutYieldByMol (%),CentroidBoilTemp (C)," +
                "MolecularWeight,StdLiquidDensity (kg/m3),SulfurByWt (%),MassComposition[ISOBUTANE] (%)\nNBP[0]150*,140,160,30,27,45,150,120,745.5,0.1,2\n" +
                "NBP[0]180*,170,190,30,29,33,180,150,800,0.2,\nNBP[0]450*,400,FBP,40,44,22,550,500,930,2.5,\n";

            Guid id = Helper().RestoreHYSYSAssay("FP1", ReadData("Assay.xml"), table);

            IAfamAssay assay = Assert.Single(_case.Assays);
            Assert.Equal(assay.uuid, id);
            Assert.Same(fp, assay.RefsysFluidPkg);
            // A restored assay takes the RefSYS overwrite type.
            Assert.Equal((int)ValvariaOverwriteOptions.RefSYS, assay.OverWriteType);
            IAfamPropertiesForCutsTable csv = assay.namedRawDataCuts["InputByCSV"];
            Assert.Equal(new[] { "NBP[0]150*", "NBP[0]180*", "NBP[0]450*" }, csv.Cuts.Cuts.Select(c => c.Name));
            IAfamPropertyInstance density = Assert.Single(csv.Properties.PropertyInstancesForProperty("StdLiquidDensity"));
            Assert.Equal(930, csv[csv.Cuts[2], density].ValueSI, 6);
            // Composition columns do not stay in "InputByCSV"; they are moved to "InputGCByCSV"
            // below.
            Assert.Empty(csv.Properties.PropertyInstancesForProperty("MassComposition"));
            IAfamPropertiesForCutsTable components = assay.namedRawDataCuts["InputGCByCSV"];
            IAfamPropertyInstance isobutane = Assert.Single(components.Properties.PropertyInstancesForProperty("MassComposition"));
            Assert.Equal("ISOBUTANE", isobutane.Parameter.StringValue);
            // The component table is indexed with a cut from the CSV table.
            Assert.Equal(2, components[csv.Cuts[0], isobutane].ValueSI, 6);
            // "Input" holds Assay.xml's two cuts.
            Assert.Equal(2, assay.namedRawDataCuts["Input"].Cuts.Length);
            Assert.Equal(ValvariaAssayStatus.Characterized, assay.Description.Status);

            Helper().SetAutocharacterizationForAssays(new List<Guid> { id }, true);
            string data = Helper().GetCharacterizeData(id);

            // The row sent back carries the restored values: bounds 400 and FBP, molecular weight
            // 500, density 930.
            Assert.Contains("NBP[0]450*,400,FBP,500,930,", data);
            var link = _host.ObjectLink();
            // "ISOBUTANE" from the table is given under the HYSYS name "i-Butane".
            Assert.Equal(new[] { "i-Butane" }, link.GetAssayPureComponentTablePropertyInstances(id, true));
            // The component cell is found by the cut's bounds, 140 to 160 C.
            Assert.Equal(2, link.GetAssayPureComponentCutPropertyValue(id, true, 140, 160, "i-Butane", 0), 6);
        }

        // An assay without a fluid package gives no characterized data; HYSYS is told why.
        [Fact]
        public void AssayWithoutFluidPackageGivesNoCharacterizedData()
        {
            var messages = new List<VALVARIAPublishMessageToHYSYSEventArgs>();
            _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Subscribe(e => messages.Add(e));
            Guid id = Helper().CreateAssayFromXml("FP1", ReadData("Assay.xml"));

            Assert.Null(Helper().GetCharacterizeData(id));
            // Exactly one message goes to HYSYS, and it names the assay.
            Assert.Contains("Sample2", Assert.Single(messages).Message);
        }

        // Renaming a fluid package renames the case's default one too, and HYSYS hears old and new name.
        [Fact]
        public void FluidPackageRenameFollowsTheDefault()
        {
            IAfamAssayRefsys fp = _case.CreateFluidPackage("FP1");
            _case.DefaultRefsysFP = "FP1";
            var changes = new List<AFAMHYSYSFluidPackageEventArgs>();
            _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Subscribe(e => changes.Add(e));

            Helper().UpdateFluidPackageName(fp.uuid, "FP2");
            // An unknown uuid changes nothing and raises no event.
            Helper().UpdateFluidPackageName(Guid.NewGuid(), "FP3");

            Assert.Equal("FP2", fp.FluidPackageName);
            Assert.Equal("FP2", _case.DefaultRefsysFP);
            var change = Assert.Single(changes);
            Assert.Equal(HYSYSFluidPackageChangeType.UpdateName, change.ChangeType);
            Assert.Equal("FP1", change.OldName);
            Assert.Equal("FP2", change.NewName);
        }

        // Characterizing by cut properties runs the assay node's command: an assay taking its input as given gets its
        // input cuts as micro-cuts.
        [Fact]
        public void CharacterizeByCutPropertiesCharacterizesTheAssay()
        {
            Guid id = Helper().CreateAssayFromXml("FP1", ReadData("Assay.xml"));
            IAfamAssay assay = Assert.Single(_case.Assays);
            // AdHoc makes the assay take its input as given.
            assay.OverWriteType = (int)ValvariaOverwriteOptions.AdHoc;

            Helper().CharacterizeAssay(id, "matchcut");

            Assert.Equal(new[] { "Naphtha", "Residue" }, assay.MicroCuts.Cuts.Cuts.Select(c => c.Name));
        }

        // An assay from the file the user picks in the simulation environment (the shell's import dialog asks for its path)
        // comes back by id, holds the file's cuts, has the stream's fluid package and is in the tree; the assay library is
        // the maker's and gives none here.
        [Fact]
        public void AssayFromFileInSimulationComesBackById()
        {
            IAfamAssayRefsys fp = _case.CreateFluidPackage("FP1");
            TextReader standardInput = Console.In;
            // The import dialog reads the file path from standard input here; Console.In is
            // restored in finally.
            Console.SetIn(new StringReader(HysysHost.DataFile("Assay.csv")));
            Guid id;
            try
            {
                id = Helper().CreateAssayFromFileInSimEnv(new VALVARIANewAssaysOptions { AssociatedFluidPackageName = "FP1" });
            }
            finally
            {
                Console.SetIn(standardInput);
            }

            IAfamAssay assay = Assert.Single(_case.Assays);
            Assert.Equal(assay.uuid, id);
            Assert.Equal("Sample1", assay.Name);
            Assert.Same(fp, assay.RefsysFluidPkg);
            Assert.Equal(4, assay.namedRawDataCuts["Input"].Cuts.Length);
            Assert.Same(assay, _host.Document.GetAssayViewModelByUUID(id).GetDataObject());
            // The library gives Guid.Empty and adds no assay.
            Assert.Equal(Guid.Empty, Helper().CreateAssayFromLibraryInSimEnv());
            Assert.Single(_case.Assays);
        }

        // A clone gets a free name and its node in the case tree with the property-table tab; characterized, its
        // property table goes to HYSYS. The assay is switched to another fluid package, then removed.
        [Fact]
        public void SimulationAssaysAreClonedSwitchedAndRemoved()
        {
            Helper().CreateFluidPackage("FP1", ReadData("FluidPackage.xml"));
            IAfamAssayRefsys fp2 = _case.CreateFluidPackage("FP2");
            Guid id = Helper().CreateAssayFromCSVFile("FP1", ReadData("Assay.csv"));
            var deleted = new List<Guid>();
            _eventAggregator.GetEvent<VALVARIAAssayDeletedEvent>().Subscribe(e => deleted.AddRange(e.AssaysID));

            // "Sample1" is taken, so the clone is named "Sample1 - 1".
            Guid clone = Helper().CloneAssayInSimEnv(id, "Sample1");
            Helper().CharacterizeAssay(clone, "matchcut");
            Helper().SetAutocharacterizationForAssays(new List<Guid> { clone }, true);
            string data = Helper().GetCharacterizeData(clone);
            Helper().SwitchAssayFluidPackageInSimEnv(clone, fp2.uuid);
            // Only the original is removed; the deletion event carries only its id.
            bool removed = Helper().RemoveAssayInSimEnv(id);

            IAfamAssay copy = Assert.Single(_case.Assays);
            Assert.Equal(clone, copy.uuid);
            Assert.Equal("Sample1 - 1", copy.Name);
            // The child view model is looked up by its type name as a string.
            var characterization = (ValvariaCharacterizationViewModel)_host.Document.GetAssayViewModelByUUID(clone).GetChildByType("ValvariaCharacterizationViewModel");
            Assert.Same(copy, ((IValvariaViewModel)Assert.Single(characterization.AdditionalContents)).GetDataObject());
            Assert.StartsWith("Name: Sample1 - 1", data);
            Assert.Contains("NBP[0]450*,400,FBP,", data);
            Assert.Same(fp2, copy.RefsysFluidPkg);
            Assert.True(removed);
            Assert.Equal(new[] { id }, deleted);
            Assert.Equal(4, copy.namedRawDataCuts["Input"].Cuts.Length);
        }

        // Auto-characterization is switched for the assays that differ, and only those are announced.
        [Fact]
        public void AutocharacterizationIsSwitchedForAssaysThatDiffer()
        {
            Guid first = Helper().CreateAssayFromXml("FP1", ReadData("Assay.xml"));
            Guid second = Helper().CreateAssayFromCSVFile("FP1", ReadData("Assay.csv"));
            // The first assay is already on, so only the second is switched and announced.
            _case.Assays.First(a => a.uuid == first).IsAutoCharacterize = true;
            var announced = new List<Guid>();
            _eventAggregator.GetEvent<VALVARIASetAssayAutoCharacterizeFlagEvent>().Subscribe(e => announced.AddRange(e.AssaysID));

            Helper().SetAutocharacterizationForAllAssays(true);

            Assert.All(_case.Assays, a => Assert.True(a.IsAutoCharacterize));
            Assert.Equal(new[] { second }, announced);
        }

        // Editing an assay in the simulation environment opens its assay watcher for the stream.
        [Fact]
        public void EditInSimulationOpensTheAssayWatcher()
        {
            Guid id = Helper().CreateAssayFromXml("FP1", ReadData("Assay.xml"));
            var shown = new List<ShowScreenEventArgs>();
            _eventAggregator.GetEvent<ShowScreenEvent>().Subscribe(e => shown.Add(e));

            Helper().EditSelectedAssayInSimEnv(id, "Feed1");

            ShowScreenEventArgs screen = Assert.Single(shown);
            Assert.Equal(VALVARIAAssayWatcherScreen.FactoryKey, screen.ScreenFactoryKey);
            var subject = Assert.IsType<AFAMAssayWatcherScreenSubject>(screen.ScreenSubject);
            Assert.Equal("Feed1", subject.StreamName);
            Assert.Equal(id, (((AFAMAssayWatcherViewModel)subject.ViewModel).Assay).uuid);
        }

        // A user property is edited in the shell's property manager, which opens its screen on it; adding and removing
        // one is announced.
        [Fact]
        public void UserPropertiesGoToThePropertyManagerAndAreAnnounced()
        {
            var customizations = new List<VALVARIAPropertyCustomizationEventArgs>();
            _eventAggregator.GetEvent<VALVARIAPropertyCustomizationEvent>().Subscribe(e => customizations.Add(e));
            IAfamProperty sulfur = _container.Resolve<IAfamPropertyList>().Find("SulfurByWt");
            // Random ids: the add and remove events pass the id through without looking it up.
            Guid added = Guid.NewGuid();
            Guid removed = Guid.NewGuid();

            Helper().EditUserProperty(sulfur);
            Helper().PublishEventForAddingProperty(added);
            Helper().PublishEventForRemovingProperty(removed);

            // The active screen's subject is the property object itself.
            Assert.Same(sulfur, _host.Shell.ActiveWindow.ActiveScreen.ScreenSubject);
            Assert.Equal(new[] { added, removed }, customizations.Select(c => c.PropertyId));
            Assert.Equal(VALVARIAPropertyCustomerizationType.CustomerAddingProperty, customizations[0].CustomizationType);
            Assert.Equal(VALVARIAPropertyCustomerizationType.CustomerRemovingProperty, customizations[1].CustomizationType);
        }
    }
}

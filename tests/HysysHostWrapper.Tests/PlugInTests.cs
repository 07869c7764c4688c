using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Xunit;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The plug-in as the shell starts it: the module manager loads the module into the shell's container.
    /// The document, options and case manager the shell would register are test doubles here.
    /// </summary>
    public class PlugInTests
    {
        private readonly UnityContainer _container = new UnityContainer();
        private readonly List<string> _documentCommands = new List<string>();
        private readonly Dictionary<string, ICommand> _documentResets = new Dictionary<string, ICommand>();
        private readonly Dictionary<string, object> _options = new Dictionary<string, object>();
        private readonly List<IAfamAssay> _assays = new List<IAfamAssay>();
        private readonly Dictionary<Guid, IValvariaViewModel> _assayViewModels = new Dictionary<Guid, IValvariaViewModel>();

        public PlugInTests()
        {
            _container.RegisterInstance<IEventAggregator>(new EventAggregator());
            _container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            _container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            var catalog = new ModuleCatalog().AddModule(typeof(Module));
            var manager = new ModuleManager(_container, catalog);
            _container.RegisterInstance<IModuleCatalog>(catalog);
            _container.RegisterInstance<IModuleManager>(manager);
            manager.Run();

            IAfamCase curcase = Fake<IAfamCase>.With(new Dictionary<string, object>
            {
                { "uuid", Guid.NewGuid() },
                { "Assays", _assays }
            });
            _container.RegisterInstance<IValvariaDocument>(Fake<IValvariaDocument>.With(new Dictionary<string, object>
            {
                { "GetCurrentCase", curcase },
                { "GetAssayViewModelByUUID", new Func<object[], object>(a => _assayViewModels.TryGetValue((Guid)a[0], out var vm) ? vm : null) },
                { "RunCommand", new Func<object[], object>(a => { _documentCommands.Add(a[0] + "=" + a[1]); return null; }) },
                { "ResetCommand", new Func<object[], object>(a => { _documentResets[(string)a[0]] = (ICommand)a[1]; return null; }) }
            }));
            _container.RegisterInstance<IValvariaOptions>(Fake<IValvariaOptions>.With(_options));
            _container.RegisterInstance<IAfamCaseManager>(Fake<IAfamCaseManager>.With(new Dictionary<string, object>
            {
                { "CheckSpiralLink", true }
            }));
            _container.RegisterInstance<IValvariaNavigatorTreeNode>(Fake<IValvariaNavigatorTreeNode>.With(new Dictionary<string, object>()));
        }

        private IAfamAssay AddAssay(string sourceReference)
        {
            IAfamAssay assay = Fake<IAfamAssay>.With(new Dictionary<string, object>
            {
                { "uuid", Guid.NewGuid() },
                { "Name", "Sample1" },
                { "Description", Fake<IAfamAssayDescription>.With(new Dictionary<string, object> { { "SourceReference", sourceReference } }) }
            });
            _assays.Add(assay);
            var vm = new AFAMBasicViewModel { Name = assay.Name };
            vm.SetDataObject(assay);
            _assayViewModels[assay.uuid] = vm;
            return assay;
        }

        // H1: Module.Initialize registers the plug-in's types in the shell's container.
        [Fact]
        public void ModuleRegistersThePlugInTypes()
        {
            Assert.IsType<HysysHostAgent>(_container.Resolve<IHysysHostAgent>());
            Assert.Same(_container.Resolve<IHysysHostAgent>(), _container.Resolve<IHysysHostAgent>());
            Assert.IsType<HysysHostCommands>(_container.Resolve<IHysysHostCommand>());
            Assert.IsType<AFAMAssayWatcherManager>(_container.Resolve<IAfamAssayWatcher>());
            Assert.IsType<AFAMAssayWatcherViewModel>(_container.Resolve<IValvariaViewModel>("AFAMAssayWatcherViewModel"));
            Assert.IsType<VALVARIAPropertyTableViewModel>(_container.Resolve<IValvariaViewModel>("VALVARIAPropertyTableViewModel"));
        }

        // H2: the plug-in manager starts the agent: HYSYS run mode, the host's commands in the document.
        [Fact]
        public void InitializeSetsHysysRunModeAndTheHostCommands()
        {
            var agent = _container.Resolve<IHysysHostAgent>();

            Assert.True(agent.Initialize(null));

            Assert.Equal(VALVARIARunMode.HYSYS, _options["RunMode"]);
            Assert.Equal(true, _options["IsShowDialogOnTaskBar"]);
            Assert.Equal(new[] { "InitializeLibraryMigration=", "InitializeValvariaIntegrator=", "SetImportCrudeSuiteVisible=True" }, _documentCommands);
            Assert.NotNull(_documentResets["NewAssay"]);
        }

        // H2: a new assay's characterization view gets one property-table tab, however often it is customized.
        [Fact]
        public void NewAssayGetsOnePropertyTableTab()
        {
            IAfamAssay assay = AddAssay(string.Empty);
            var characterization = new ValvariaCharacterizationViewModel();
            _assayViewModels[assay.uuid].Children.Add(characterization);
            var agent = _container.Resolve<IHysysHostAgent>();

            agent.CustomizeHysysDataForNewAddViewModel(new List<Guid> { assay.uuid });
            agent.CustomizeHysysDataForNewAddViewModel(new List<Guid> { assay.uuid });

            var tab = Assert.IsType<VALVARIAPropertyTableViewModel>(Assert.Single(characterization.AdditionalContents));
            Assert.Same(assay, tab.GetDataObject());
        }

        // H9: the node context menu gets the Make-FCC-Ready entry; commands are found by name.
        [Fact]
        public void NodeContextMenuGetsMakeFCCReady()
        {
            var commands = _container.Resolve<IHysysHostCommand>();
            var menu = new ObservableCollection<KeyValuePair<string, ICommand>>();

            commands.GetCommand("GenerateNodeContextCommand").Execute(menu);

            Assert.Equal(VALVARIABasicScreensResource.MenuItem_MakeFCCReady, Assert.Single(menu).Key);
            Assert.Same(commands.ManuallyEnterCommand, commands.GetCommand("NewAssay"));
            Assert.Null(commands.GetCommand("NoSuchCommand"));
        }

        // H9: a navigator node opens its screen in the current tab, or in a new tab named after the node.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NavigatorNodeOpensItsScreen(bool newTab)
        {
            var commands = (HysysHostCommands)_container.Resolve<IHysysHostCommand>();
            var shown = new List<ShowScreenEventArgs>();
            _container.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Subscribe(e => shown.Add(e));
            var node = new SimpleNavigatorTreeNode { Key = "Assay 1", ScreenFactoryKey = "AssayScreen", ScreenSubject = "subject" };

            (newTab ? commands.OpenInNewTabCommand : commands.OpenCommand).Execute(node);

            ShowScreenEventArgs screen = Assert.Single(shown);
            Assert.Equal("AssayScreen", screen.ScreenFactoryKey);
            Assert.Equal("subject", screen.ScreenSubject);
            Assert.Equal(newTab, screen.CreateNewTab);
            Assert.Equal(newTab ? "Assay_1" : null, screen.PaneName);
        }

        // H9: before a screen pops up, the active screen is closed unless a screen already shows that view model.
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void BeforePopupClosesTheActiveScreenUnlessTheViewModelIsShown(bool shown, int closed)
        {
            Guid viewModelId = Guid.NewGuid();
            var screens = new List<IScreen>
            {
                Fake<IScreen>.With(new Dictionary<string, object> { { "ScreenSubject", new VALVARIAScreenSubject { ViewModelId = shown ? viewModelId : Guid.NewGuid() } } })
            };
            var closedScreens = new List<object>();
            IShellWindow window = Fake<IShellWindow>.With(new Dictionary<string, object>
            {
                { "ActiveScreen", screens[0] },
                { "FindScreen", new Func<object[], object>(a => screens.FirstOrDefault((Func<IScreen, bool>)a[0])) },
                { "CloseScreen", new Func<object[], object>(a => { closedScreens.Add(a[0]); return null; }) }
            });
            _container.RegisterInstance<IShellApplication>(Fake<IShellApplication>.With(new Dictionary<string, object> { { "ActiveWindow", window } }));

            _container.Resolve<IHysysHostCommand>().GetCommand("BeforePopupScreenCommand").Execute(viewModelId);

            Assert.Equal(closed, closedScreens.Count);
        }

        // H11: the assay source reference tells which library an assay was downloaded from.
        [Theory]
        [InlineData("Equinor", DownloadAssaySourceEnum.Equinor)]
        [InlineData("BP", DownloadAssaySourceEnum.BP)]
        [InlineData("Lab", DownloadAssaySourceEnum.NotDownload)]
        public void AssayUsageTrackGivesTheDownloadSource(string sourceReference, DownloadAssaySourceEnum expected)
        {
            IAfamAssay assay = AddAssay(sourceReference);

            var track = new AssayUsageTrackOnRefsys(_container, _container.Resolve<IEventAggregator>());

            Assert.Equal(expected, track.GetAssayReferenceSource(assay.uuid));
            Assert.Equal(DownloadAssaySourceEnum.NotDownload, track.GetAssayReferenceSource(Guid.NewGuid()));
        }

        // H11: HYSYS filters formula properties out of the property lists.
        [Fact]
        public void PropertyFilterFiltersFormulaPropertiesOut()
        {
            var filter = new HysysPropertyFilterService();

            Assert.True(filter.IsFilterOut(Fake<IAfamProperty>.With(new Dictionary<string, object> { { "IsFormula", true } })));
            Assert.False(filter.IsFilterOut(Fake<IAfamProperty>.With(new Dictionary<string, object> { { "IsFormula", false } })));
        }

        // H3: fluid package XML that cannot be read gives an empty id and no fluid package.
        [Theory]
        [InlineData("<HYSYSRequest><FluidTransfer Name=\"FP1\">")]
        [InlineData("<Other />")]
        public void InvalidFluidPackageXmlGivesEmptyId(string xml)
        {
            var helper = new HysysPropertyTableHelper(_container, _container.Resolve<IEventAggregator>());

            Assert.Equal(Guid.Empty, helper.CreateFluidPackage("FP1", xml));
        }

        // H8: a cell of an assay the case does not hold reads NaN and cannot be written.
        [Fact]
        public void ObjectLinkOnMissingAssayGivesNaN()
        {
            var link = new HysysObjectLinkSupport(_container, _container.Resolve<IEventAggregator>());
            Guid missing = Guid.NewGuid();

            Assert.True(double.IsNaN(link.GetAssayInputOrResultCutPropertyValue(missing, true, 100, 200, "SulfurByWt", double.NaN, string.Empty)));
            Assert.True(double.IsNaN(link.GetAssayDistillationCutPropertyValue(missing, true, 100, 200, 50, 0, 1)));
            Assert.Empty(link.GetAssayInputOrResultTableCuts(missing, true));
        }

        // Boiling points from HYSYS: numbers, or the IBP, C5 and FBP markers.
        [Theory]
        [InlineData("IBP", true, VALVARIAPreDefineValue.IBP)]
        [InlineData(" fbp ", true, VALVARIAPreDefineValue.FBP)]
        [InlineData("C5", true, VALVARIAPreDefineValue.C5)]
        [InlineData("150.5", true, 150.5)]
        [InlineData("hot", false, -99999)]
        [InlineData("", false, -99999)]
        public void BoilingPointTextIsReadAsNumberOrMarker(string text, bool ok, double expected)
        {
            double value;

            Assert.Equal(ok, HysysPropertyTableHelper.getPropertyValueFromsValue(text, out value));
            Assert.Equal(expected, value);
        }
    }

    /// <summary>The characterization view of an assay, holding the extra tabs a host adds.</summary>
    public class ValvariaCharacterizationViewModel : AFAMBasicViewModel, IValvariaContentManager
    {
        private readonly List<IValvariaUIContent> _contents = new List<IValvariaUIContent>();

        public IEnumerable<IValvariaUIContent> AdditionalContents
        {
            get { return _contents; }
        }

        public void InsertUIItem(IValvariaUIContent item)
        {
            _contents.Add(item);
        }
    }
}

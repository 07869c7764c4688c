using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;
using Xunit;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The plug-in as the shell starts it (the module manager loads the module, the plug-in manager starts the agent)
    /// and its commands and small services, in the host.
    /// </summary>
    public class PlugInTests
    {
        private readonly HysysHost _host = new HysysHost();

        // Module.Initialize registers the plug-in's types in the shell's container.
        [Fact]
        public void ModuleRegistersThePlugInTypes()
        {
            Assert.IsType<HysysHostAgent>(_host.Container.Resolve<IHysysHostAgent>());
            // The same instance twice: the agent is held once per container.
            Assert.Same(_host.Container.Resolve<IHysysHostAgent>(), _host.Container.Resolve<IHysysHostAgent>());
            Assert.IsType<HysysHostCommands>(_host.Container.Resolve<IHysysHostCommand>());
            Assert.IsType<AFAMAssayWatcherManager>(_host.Container.Resolve<IAfamAssayWatcher>());
            Assert.IsType<AFAMAssayWatcherViewModel>(_host.Container.Resolve<IValvariaViewModel>("AFAMAssayWatcherViewModel"));
            Assert.IsType<VALVARIAPropertyTableViewModel>(_host.Container.Resolve<IValvariaViewModel>("VALVARIAPropertyTableViewModel"));
        }

        // The plug-in manager starts the agent: HYSYS run mode, the host's new-assay command in the document.
        [Fact]
        public void InitializeSetsHysysRunModeAndTheHostCommands()
        {
            var agent = _host.Container.Resolve<IHysysHostAgent>();
            // The command is absent before Initialize, so the later check proves that Initialize
            // added it.
            Assert.Null(_host.Document.GetCommand("NewAssay"));

            // Initialize accepts a null argument.
            Assert.True(agent.Initialize(null));

            Assert.Equal(VALVARIARunMode.HYSYS, _host.Options.RunMode);
            Assert.True(_host.Options.IsShowDialogOnTaskBar);
            Assert.True(_host.Document.DisplayContextRibbon);
            Assert.True(_host.Document.GetCommand("NewAssay").CanExecute(null));
        }

        // An assay's characterization view gets one property-table tab, however often the tabs are made.
        [Fact]
        public void AssayGetsOnePropertyTableTab()
        {
            Guid id = _host.Helper().CreateAssayFromXml("FP1", HysysHost.ReadData("Assay.xml"));
            var agent = _host.Container.Resolve<IHysysHostAgent>();

            agent.CustomizeHysysDataForNewAddViewModel(new List<Guid> { id });
            // Resetting after customizing would add a second tab if tabs were not kept to one per
            // assay; Assert.Single below checks that.
            agent.ResetAllPropertyTable();

            var characterization = (ValvariaCharacterizationViewModel)_host.Document.GetAssayViewModelByUUID(id).GetChildByType("ValvariaCharacterizationViewModel");
            var tab = Assert.IsType<VALVARIAPropertyTableViewModel>(Assert.Single(characterization.AdditionalContents));
            // The tab is bound to this assay, not just to any assay.
            Assert.Equal(id, ((IAfamAssay)tab.GetDataObject()).uuid);
        }

        // A back-blending assay gets the shell's back-blending node, named after the assay and holding it.
        [Fact]
        public void BackBlendingAssayGetsItsNode()
        {
            IAfamAssay assay = _host.Case.CreateAssay("Blend1");

            IValvariaViewModel node = _host.Container.Resolve<IHysysHostAgent>().CreateBackBlendingAssayViewModel(assay);

            Assert.IsType<HysysBackBlendingAssayViewModel>(node);
            Assert.Equal("Blend1", node.Name);
            Assert.Same(assay, node.GetDataObject());
        }

        // The node context menu gets the Make-FCC-Ready entry; commands are found by name.
        [Fact]
        public void NodeContextMenuGetsMakeFCCReady()
        {
            var commands = _host.Container.Resolve<IHysysHostCommand>();
            var menu = new ObservableCollection<KeyValuePair<string, ICommand>>();

            // The command takes the menu collection as its parameter and adds its entries to it.
            commands.GetCommand("GenerateNodeContextCommand").Execute(menu);

            Assert.Equal(VALVARIABasicScreensResource.MenuItem_MakeFCCReady, Assert.Single(menu).Key);
            // "NewAssay" resolves to the manual-entry command.
            Assert.Same(commands.ManuallyEnterCommand, commands.GetCommand("NewAssay"));
            // An unknown name gives null rather than throwing.
            Assert.Null(commands.GetCommand("NoSuchCommand"));
        }

        // A navigator node opens its screen in the current tab, or in a new tab named after the node.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NavigatorNodeOpensItsScreen(bool newTab)
        {
            var commands = (HysysHostCommands)_host.Container.Resolve<IHysysHostCommand>();
            var shown = new List<ShowScreenEventArgs>();
            _host.EventAggregator.GetEvent<ShowScreenEvent>().Subscribe(e => shown.Add(e));
            var node = new SimpleNavigatorTreeNode { Key = "Assay 1", ScreenFactoryKey = "AssayScreen", ScreenSubject = "subject" };

            (newTab ? commands.OpenInNewTabCommand : commands.OpenCommand).Execute(node);

            ShowScreenEventArgs screen = Assert.Single(shown);
            Assert.Equal("AssayScreen", screen.ScreenFactoryKey);
            Assert.Equal(newTab, screen.CreateNewTab);
            // The space in the node key becomes an underscore in the pane name ("Assay 1" gives
            // "Assay_1"); the current tab gets no pane name.
            Assert.Equal(newTab ? "Assay_1" : null, screen.PaneName);
            // The subject reaches the active screen in both cases.
            Assert.Equal("subject", _host.Shell.ActiveWindow.ActiveScreen.ScreenSubject);
        }

        // Before a screen pops up, the active screen is closed unless a screen already shows that view model.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BeforePopupClosesTheActiveScreenUnlessTheViewModelIsShown(bool shown)
        {
            Guid viewModelId = Guid.NewGuid();
            var commands = (HysysHostCommands)_host.Container.Resolve<IHysysHostCommand>();
            // When shown is false, the subject carries another id, so no screen shows viewModelId.
            var subject = new VALVARIAScreenSubject { ViewModelId = shown ? viewModelId : Guid.NewGuid() };
            commands.OpenCommand.Execute(new SimpleNavigatorTreeNode { Key = "Assay", ScreenFactoryKey = "AssayScreen", ScreenSubject = subject });

            commands.GetCommand("BeforePopupScreenCommand").Execute(viewModelId);

            // The active screen survives only when it already shows the view model.
            Assert.Equal(shown, _host.Shell.ActiveWindow.ActiveScreen != null);
        }

        // The assay source reference tells which library an assay was downloaded from.
        [Theory]
        [InlineData("Equinor", DownloadAssaySourceEnum.Equinor)]
        [InlineData("BP", DownloadAssaySourceEnum.BP)]
        [InlineData("Lab", DownloadAssaySourceEnum.NotDownload)]
        public void AssayUsageTrackGivesTheDownloadSource(string sourceReference, DownloadAssaySourceEnum expected)
        {
            Guid id = _host.Helper().CreateAssayFromXml("FP1", HysysHost.ReadData("Assay.xml"));
            ((AfamAssayDescription)_host.Case.Assays.Single().Description).SourceReference = sourceReference;

            var track = new AssayUsageTrackOnRefsys(_host.Container, _host.EventAggregator);

            // A reference that names no known library gives NotDownload.
            Assert.Equal(expected, track.GetAssayReferenceSource(id));
            // An unknown assay id gives NotDownload rather than throwing.
            Assert.Equal(DownloadAssaySourceEnum.NotDownload, track.GetAssayReferenceSource(Guid.NewGuid()));
        }

        // HYSYS filters formula properties out of the property lists.
        [Fact]
        public void PropertyFilterFiltersFormulaPropertiesOut()
        {
            var properties = _host.Container.Resolve<IAfamPropertyList>();
            // The formula property is built from SulfurByWt; the filter drops the formula but
            // keeps the plain property it depends on.
            IAfamProperty formula = properties.CreateFormulaProperty("SulfurIndex", "User", "2*SulfurByWt", "2*SulfurByWt", new List<string> { "SulfurByWt" });
            var filter = new HysysPropertyFilterService();

            Assert.True(filter.IsFilterOut(formula));
            Assert.False(filter.IsFilterOut(properties.Find("SulfurByWt")));
        }

        // HYSYS's message service shows the message under the product's name.
        [Fact]
        public void MessageServiceShowsTheMessageUnderTheProductName()
        {
            var error = new StringWriter();
            TextWriter standardError = Console.Error;
            // The message goes to standard error in this host. The finally restores the real
            // writer, so a failure here does not leave later output going into the StringWriter.
            Console.SetError(error);
            try
            {
                new HysysMessageSerivce().HandleMessage("Licence expires soon");
            }
            finally
            {
                Console.SetError(standardError);
            }

            Assert.Contains(VALVARIAShellResource.Shell_ProductName, error.ToString());
            Assert.Contains("Licence expires soon", error.ToString());
        }

        // Fluid package XML that cannot be read gives an empty id and no fluid package.
        [Theory]
        [InlineData("<HYSYSRequest><FluidTransfer Name=\"FP1\">")]
        [InlineData("<Other />")]
        public void InvalidFluidPackageXmlGivesEmptyId(string xml)
        {
            // Both truncated XML and a wrong root give Guid.Empty without throwing.
            Assert.Equal(Guid.Empty, _host.Helper().CreateFluidPackage("FP1", xml));
            // Nothing is added to the case from XML that failed to read.
            Assert.Empty(_host.Case.FluidPackages);
        }

        // A cell of an assay the case does not hold reads NaN.
        [Fact]
        public void ObjectLinkOnMissingAssayGivesNaN()
        {
            var link = _host.ObjectLink();
            Guid missing = Guid.NewGuid();

            Assert.True(double.IsNaN(link.GetAssayInputOrResultCutPropertyValue(missing, true, 100, 200, "SulfurByWt", double.NaN, string.Empty)));
            Assert.True(double.IsNaN(link.GetAssayDistillationCutPropertyValue(missing, true, 100, 200, 50, 0, 1)));
            // A missing assay gives an empty cut list, not null.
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

            // Markers are matched after trimming and regardless of case (" fbp " reads as FBP). On
            // failure the out value is -99999.
            Assert.Equal(ok, HysysPropertyTableHelper.getPropertyValueFromsValue(text, out value));
            Assert.Equal(expected, value);
        }
    }
}

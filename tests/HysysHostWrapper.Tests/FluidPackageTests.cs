using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using Xunit;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// A fluid package from HYSYS, its components matched to the case manager's component list, in the host.
    /// </summary>
    public class FluidPackageTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts from its own host and a
        /// case with no fluid packages.
        /// </summary>
        private readonly HysysHost _host = new HysysHost();

        // Pure components are found by CAS number or by name; hypo components keep their boiling range. HYSYS can
        // use the package, which becomes the case's default and is announced.
        [Fact]
        public void FluidPackageComponentsAreMatchedByCasNumberOrName()
        {
            var added = new List<AFAMHYSYSFluidPackageEventArgs>();
            // Subscribe before creating the package; the AddPackage announcement is raised during
            // CreateFluidPackage and would otherwise be missed.
            _host.EventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Subscribe(e => added.Add(e));

            Guid id = _host.Helper().CreateFluidPackage("FP1", HysysHost.ReadData("FluidPackage.xml"));

            IAfamAssayRefsys fp = Assert.Single(_host.Case.FluidPackages);
            Assert.Equal(fp.uuid, id);
            Assert.True(fp.IsValid);
            Assert.Equal("FP1", _host.Case.DefaultRefsysFP);
            Assert.Equal(HYSYSFluidPackageChangeType.AddPackage, Assert.Single(added).ChangeType);
            // Hypo components have no match in the case manager's list, so their AfamName stays
            // empty.
            Assert.Equal(new[] { "METHANE", "ETHANE", "N-BUTANE", "WATER", "", "", "" }, fp.Complist.Select(c => c.AfamName));
            Assert.Equal(new[] { "Methane", "Ethane", "n-Butane", "H2O", "NBP[0]150*", "NBP[0]180*", "NBP[0]450*" }, fp.Complist.Select(c => c.RefsysName));
            // A hypo's IBP and FBP come from its Start and End (as in the XML of the next test:
            // Start 140, End 160); a pure component has the same value for both.
            Assert.Equal(new[] { -161.49, -88.6, -0.49, 100, 140, 170, 400 }, fp.Complist.Select(c => c.IBP));
            // The last hypo's end is held as the FBP marker, not as a number.
            Assert.Equal(new[] { -161.49, -88.6, -0.49, 100, 160, 190, VALVARIAPreDefineValue.FBP }, fp.Complist.Select(c => c.FBP));
        }

        // A package HYSYS cannot use (too few hypo components) is kept invalid; an assay on it gives HYSYS no
        // characterized data but a message why.
        [Fact]
        public void FluidPackageHysysCannotUseIsInvalid()
        {
            var messages = new List<VALVARIAPublishMessageToHYSYSEventArgs>();
            _host.EventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Subscribe(e => messages.Add(e));
            // Two components, one of them hypo: short of the three hypo components the host's
            // validity check requires.
            string xml = "<HYSYSRequest><FluidTransfer Name=\"FP2\"><Component Label=\"Methane\" CASN=\"74-82-8\" Hypo=\"N\" />" +
                "<Component Label=\"NBP[0]150*\" Hypo=\"Y\" Start=\"140\" End=\"160\" /></FluidTransfer></HYSYSRequest>";

            Guid id = _host.Helper().CreateFluidPackage("FP2", xml);
            Guid assayId = _host.Helper().CreateAssayFromCSVFile("FP2", HysysHost.ReadData("Assay.csv"));

            Assert.False(_host.Case.FindFluidPackage(id).IsValid);
            // The invalid package yields null characterized data, not an exception.
            Assert.Null(_host.Helper().GetCharacterizeData(assayId));
            Assert.Contains("FP2", Assert.Single(messages).Message);
        }
    }
}

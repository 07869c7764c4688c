using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using Xunit;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// H3: a fluid package from HYSYS, its components matched to the component list. The case, fluid package and
    /// component list are test doubles recording what the plug-in does with them.
    /// </summary>
    public class FluidPackageTests
    {
        private readonly UnityContainer _container = new UnityContainer();
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly List<IAfamAssayRefsys> _fluidPackages = new List<IAfamAssayRefsys>();
        private readonly List<object[]> _added = new List<object[]>();
        private readonly Dictionary<string, object> _ethane;

        public FluidPackageTests()
        {
            _container.RegisterInstance<IEventAggregator>(_eventAggregator);
            _container.RegisterInstance<IValvariaOptions>(Fake<IValvariaOptions>.With(new Dictionary<string, object>()));
            _ethane = new Dictionary<string, object> { { "Name", "ETHANE" }, { "CASNumber", "74-84-0" }, { "BoilingPoint", BoilingPoint(-88.6) } };
            var components = new List<IAfamComponent>
            {
                Fake<IAfamComponent>.With(new Dictionary<string, object> { { "Name", "METHANE" }, { "HysysDisplayName", "Methane" }, { "CASNumber", "74-82-8" }, { "BoilingPoint", BoilingPoint(-161.5) } }),
                Fake<IAfamComponent>.With(_ethane),
                Fake<IAfamComponent>.With(new Dictionary<string, object> { { "Name", "NBUTANE" }, { "DisplayName", "n-Butane" }, { "Aliases", new[] { "nC4" } }, { "BoilingPoint", BoilingPoint(-0.5) } }),
                Fake<IAfamComponent>.With(new Dictionary<string, object> { { "Name", "H2O" }, { "BoilingPoint", BoilingPoint(100) } })
            };
            _container.RegisterInstance<IAfamComponentList>(Fake<IAfamComponentList>.With(new Dictionary<string, object> { { "Components", components } }));
            IValvariaUnitDimension temperature = Fake<IValvariaUnitDimension>.With(new Dictionary<string, object>
            {
                { "FindValue", Fake<IAfamUnitValue>.With(new Dictionary<string, object> { { "Name", "C" } }) }
            });
            _container.RegisterInstance<IAfamUnitTable>(Fake<IAfamUnitTable>.With(new Dictionary<string, object> { { "FindDimension", temperature } }));
            var caseValues = new Dictionary<string, object>
            {
                { "uuid", Guid.NewGuid() },
                { "FluidPackages", _fluidPackages },
                { "CreateFluidPackage", new Func<object[], object>(a => CreateFluidPackage((string)a[0])) },
                { "FindFluidPackage", new Func<object[], object>(a => _fluidPackages.FirstOrDefault(f => Equals(f.FluidPackageName, a[0]) || Equals(f.uuid, a[0]))) }
            };
            IAfamCase curcase = Fake<IAfamCase>.With(caseValues);
            _container.RegisterInstance<IValvariaDocument>(Fake<IValvariaDocument>.With(new Dictionary<string, object> { { "GetCurrentCase", curcase } }));
        }

        private static IAfamPropertyValue BoilingPoint(double celsius)
        {
            return Fake<IAfamPropertyValue>.With(new Dictionary<string, object> { { "GetValueInUnits", celsius }, { "ValueSI", celsius } });
        }

        private IAfamAssayRefsys CreateFluidPackage(string name)
        {
            IAfamAssayRefsys fp = Fake<IAfamAssayRefsys>.With(new Dictionary<string, object>
            {
                { "uuid", Guid.NewGuid() },
                { "FluidPackageName", name },
                { "AddComponent", new Func<object[], object>(a => { _added.Add(a); return null; }) }
            });
            _fluidPackages.Add(fp);
            return fp;
        }

        private static string ReadData(string name)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(FluidPackageTests).Assembly.CodeBase).LocalPath), "data", name));
        }

        // H3: every HYSYS component is found in the component list by HYSYS name, CAS number, name or alias;
        // hypo components keep their boiling range.
        [Fact]
        public void FluidPackageComponentsAreMatchedByNameCasNumberOrAlias()
        {
            var helper = new HysysPropertyTableHelper(_container, _eventAggregator);
            var messages = new List<VALVARIAPublishMessageToHYSYSEventArgs>();
            _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Subscribe(e => messages.Add(e));
            _eventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Subscribe(e => e.IsValid = true);

            Guid id = helper.CreateFluidPackage("FP1", ReadData("FluidPackage.xml"));

            IAfamAssayRefsys fp = Assert.Single(_fluidPackages);
            Assert.Equal(fp.uuid, id);
            Assert.True(fp.IsValid);
            Assert.Empty(messages);
            Assert.Equal(new object[] { "METHANE", "ETHANE", "NBUTANE", "H2O", string.Empty, string.Empty }, _added.Select(a => a[0]));
            Assert.Equal(new object[] { "Methane", "Ethane", "nC4", "H2O", "NBP[0]150*", "NBP[0]450*" }, _added.Select(a => a[3]));
            Assert.Equal(new object[] { -161.5, -88.6, -0.5, 100.0, 140.0, 400.0 }, _added.Select(a => a[1]));
            Assert.Equal(new object[] { -161.5, -88.6, -0.5, 100.0, 160.0, VALVARIAPreDefineValue.FBP }, _added.Select(a => a[2]));
            Assert.Equal(new object[] { false, false, false, false, true, true }, _added.Select(a => a[4]));
            Assert.Equal("Ethane", _ethane["HysysDisplayName"]);
        }

        // H3: a component neither HYSYS nor the list knows makes the fluid package invalid, and HYSYS is told.
        [Fact]
        public void UnknownComponentMakesTheFluidPackageInvalid()
        {
            var helper = new HysysPropertyTableHelper(_container, _eventAggregator);
            var messages = new List<VALVARIAPublishMessageToHYSYSEventArgs>();
            _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Subscribe(e => messages.Add(e));
            string xml = "<HYSYSRequest><FluidTransfer Name=\"FP2\"><Component Label=\"Methane\" /><Component Label=\"Unobtainium\" Hypo=\"N\" /></FluidTransfer></HYSYSRequest>";

            Guid id = helper.CreateFluidPackage("FP2", xml);

            IAfamAssayRefsys fp = Assert.Single(_fluidPackages);
            Assert.Equal(fp.uuid, id);
            Assert.False(fp.IsValid);
            Assert.Contains("Unobtainium", Assert.Single(messages).Message);
        }
    }
}

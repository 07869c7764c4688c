/*
 * Checks the order that AFAMTestSorter gives to properties and property instances, using Fake
 * proxies in place of real contract objects. The helpers build each fake from a name-to-value
 * dictionary: a property with only a Name, and a parameter value typed by VType, where Double
 * carries ValueSI, String carries StringValue and Null carries nothing. Instance pairs a named
 * property with such a parameter, or with a null parameter. Each test either sorts a list with
 * CompareInstance or compares two fakes. It then checks the order, the sign of the result, or an
 * exact result.
 */
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.DataTest;
using BelneLia.TorroRex.Infrastructure;
using Xunit;

namespace DataTest.Tests
{
    public class AFAMTestSorterTests
    {
        private static IAfamProperty Property(string name)
        {
            return Fake<IAfamProperty>.With(new Dictionary<string, object> { { "Name", name } });
        }

        private static IAfamPropertyValue Number(double valueSI)
        {
            // Only VType and ValueSI are set. The numeric orderings expected below therefore rest
            // on the SI value alone.
            return Fake<IAfamPropertyValue>.With(new Dictionary<string, object> { { "VType", AfamValueType.Double }, { "ValueSI", valueSI } });
        }

        private static IAfamPropertyValue Text(string value)
        {
            return Fake<IAfamPropertyValue>.With(new Dictionary<string, object> { { "VType", AfamValueType.String }, { "StringValue", value } });
        }

        private static IAfamPropertyValue Empty()
        {
            // VType Null stands for an empty parameter. This is not the same as passing a null
            // parameter to Instance; MissingParameterComparesEqual shows the two are expected to
            // behave differently.
            return Fake<IAfamPropertyValue>.With(new Dictionary<string, object> { { "VType", AfamValueType.Null } });
        }

        private static IAfamPropertyInstance Instance(string name, IAfamPropertyValue parameter)
        {
            return Fake<IAfamPropertyInstance>.With(new Dictionary<string, object> { { "Property", Property(name) }, { "Parameter", parameter } });
        }

        // Property instances sort by property name, then by parameter value.
        [Fact]
        public void SortsInstancesByNameThenByParameter()
        {
            var ri70 = Instance("RefractIdx", Number(70.0));
            var ri20 = Instance("RefractIdx", Number(20.0));
            var ri55 = Instance("RefractIdx", Number(55.0));
            var vis40 = Instance("Kinematic Viscosity", Number(40.0));
            // The list starts out of order. "Kinematic Viscosity" sorts before "RefractIdx" by
            // name, so vis40 comes first even though 40 is greater than 20. The three RefractIdx
            // instances then order by parameter: 20, 55, 70.
            var list = new List<IAfamPropertyInstance> { ri70, vis40, ri20, ri55 };

            // The CompareInstance method group becomes the Comparison delegate for List.Sort. No
            // two instances here compare equal, so the unstable sort still gives a single expected
            // order.
            list.Sort(new AFAMTestSorter().CompareInstance);

            Assert.Equal(new[] { vis40, ri20, ri55, ri70 }, list.ToArray());
        }

        [Fact]
        public void ComparesPropertiesByName()
        {
            var sorter = new AFAMTestSorter();

            Assert.True(sorter.Compare(Property("RVP"), Property("Sulfur")) < 0);
            Assert.True(sorter.Compare(Property("Sulfur"), Property("RVP")) > 0);
            Assert.Equal(0, sorter.Compare(Property("RVP"), Property("RVP")));
        }

        [Fact]
        public void EmptyParameterSortsBeforeAValueAndEqualsAnotherEmpty()
        {
            var sorter = new AFAMTestSorter();

            // The exact values -1, 1 and 0 are asserted, not just their signs. An empty parameter
            // sorts ahead of any value, and two empty parameters tie.
            Assert.Equal(-1, sorter.CompareInstance(Instance("Watson K", Empty()), Instance("Watson K", Number(15.0))));
            Assert.Equal(1, sorter.CompareInstance(Instance("Watson K", Number(15.0)), Instance("Watson K", Empty())));
            Assert.Equal(0, sorter.CompareInstance(Instance("Watson K", Empty()), Instance("Watson K", Empty())));
        }

        [Fact]
        public void StringParametersCompareAsText()
        {
            var sorter = new AFAMTestSorter();

            // Text parameters order as strings: "ASTM D86" comes before "TBP" because 'A' comes
            // before 'T'.
            Assert.True(sorter.CompareInstance(Instance("Method", Text("ASTM D86")), Instance("Method", Text("TBP"))) < 0);
            Assert.True(sorter.CompareInstance(Instance("Method", Text("TBP")), Instance("Method", Text("ASTM D86"))) > 0);
        }

        [Fact]
        public void ParametersCloserThanAThousandthCompareEqual()
        {
            var sorter = new AFAMTestSorter();

            // A gap of 0.0004 is under one thousandth, so the result is expected to be 0.
            Assert.Equal(0, sorter.CompareInstance(Instance("RefractIdx", Number(20.0)), Instance("RefractIdx", Number(20.0004))));
            // The expected -5 equals (20.0 − 20.005) × 1000. The result is therefore the gap in
            // thousandths, not just its sign.
            Assert.Equal(-5, sorter.CompareInstance(Instance("RefractIdx", Number(20.0)), Instance("RefractIdx", Number(20.005))));
        }

        [Fact]
        public void MissingParameterComparesEqual()
        {
            var sorter = new AFAMTestSorter();

            // A null parameter ties with a real value of 15. By contrast, an Empty parameter is
            // expected to sort before a value.
            Assert.Equal(0, sorter.CompareInstance(Instance("Sulfur", null), Instance("Sulfur", Number(15.0))));
        }
    }
}

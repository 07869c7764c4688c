/*
 * Sums a property over every component in a named group. An instance parameter such as
 * "8-carbon-olefins" is mapped to a group name, the wrapper's component list supplies the member
 * names, and each member is recut through the wrapper and added to the total. IsComponentGroup
 * recognises exactly the six keys that GetGroupName maps, so the two switches must be kept in
 * step.
 */
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    class GroupComponentCalculator
    {
        public static double GetComponentComposition(
            IAfamAssay assay,
            IAfamPropertyInstance inst,
            IAfamCutDescription cut,
            PropCalculatorWrapper wrapper)
        {
            string groupName = GetGroupName(inst.Parameter.StringValue);
            double yield = 0.0;

            string[] tempComponents = wrapper.ComponentList.ComponentNamesByGroup(groupName);
            string propertyName = inst.Property.Name;
            foreach (string comp in tempComponents)
            {
                // Each component gets a new instance with the same property name, and its
                // parameter is replaced by the component name.
                IAfamPropertyInstance inst2 = assay.CreatePropertyInstance(propertyName);
                inst2.Parameter.StringValue = comp;

                double tempYield =
                    wrapper.ReCutProperty(assay, inst2, cut);

                // Results equal to -32767.0 are left out of the sum, so a group with no usable
                // members yields 0.0.
                if (tempYield != -32767.0)
                    yield += tempYield;
            }

            return yield;
        }

        static string GetGroupName(string instName)
        {        // should return group name based on inst name
            // Matching ignores case, so "10-carbon-olefins" becomes "C10-Olefin"; any other text
            // yields an empty string.
            switch (instName.ToUpper())
            {
                case "6-CARBON-OLEFINS":
                    return "C6-Olefin";
                case "7-CARBON-OLEFINS":
                    return "C7-Olefin";
                case "8-CARBON-OLEFINS":
                    return "C8-Olefin";
                case "9-CARBON-OLEFINS":
                    return "C9-Olefin";
                case "10-CARBON-OLEFINS":
                    return "C10-Olefin";
                case "11-CARBON-OLEFINS":
                    return "C11-Olefin";
                default:
                    return "";
            }
        }

        public static bool IsComponentGroup(string componentName)
        {
            switch (componentName.ToUpper())
            {
                case "6-CARBON-OLEFINS":
                case "7-CARBON-OLEFINS":
                case "8-CARBON-OLEFINS":
                case "9-CARBON-OLEFINS":
                case "10-CARBON-OLEFINS":
                case "11-CARBON-OLEFINS":
                    return true;
                default:
                    return false;
            }
        }
    }
}

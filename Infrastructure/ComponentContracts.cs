/*
 * Describes components and the list that holds them. A component exposes its identifiers, boiling
 * point and molecular-characterization mappings, and looks up any other property either by
 * property object or by name. The list finds components by name, converts between component names
 * and display names, selects components by group and adds new ones.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IAfamComponent
    {
        string Name { get; }
        string DisplayName { get; }
        /// <summary>
        /// Unlike Name and DisplayName, this and Formula have setters, so callers can change them
        /// after the component exists.
        /// </summary>
        string HysysDisplayName { get; set; }
        int HysysID { get; }
        string CASNumber { get; }
        string Formula { get; set; }
        IEnumerable<string> Aliases { get; }
        IAfamPropertyValue BoilingPoint { get; }
        double MaxBP { get; }
        double StdDeviation { get; set; }
        string MCCompMappingID { get; }
        string MCClassMapping { get; }
        string MCSpecialClassType { get; }
        int MCCarbonNumber { get; }
        int MCBranchCount { get; }
        string MCBranchType { get; }
        IAfamPropertyValue GetProperty(IAfamProperty property);
        IAfamPropertyValue GetPropertyByName(string propertyName);
        double[] ViscParams();
    }

    public interface IAfamComponentList
    {
        IEnumerable<IAfamComponent> Components { get; }
        bool RefsysFlag { get; set; }
        IAfamComponent FindComponent(string componentName);
        string GetComponentNameByDisplayName(string displayName);
        string GetDisplayNameByComponentName(string componentName);
        IEnumerable<IAfamComponent> ComponentsByGroup(string groupName);
        string[] ComponentNamesByGroup(string groupName);
        IAfamComponent AddComponent(string name, string casNumber, string formula, string type);
    }
}

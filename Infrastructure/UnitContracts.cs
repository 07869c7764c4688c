/*
 * Contracts for unit conversion: a unit value converts a number to SI and back, a dimension lists,
 * finds and creates unit values by name, a unit set gives one unit value for each dimension name,
 * and a unit table holds the unit sets, the SI set among them, and finds dimensions.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IAfamUnitValue
    {
        string Name { get; }
        double ToSIA { get; set; }
        double ToSIB { get; set; }
        double ConvertToSI(double value);
        double ConvertSIToThis(double value);
    }

    public interface IValvariaUnitDimension
    {
        IEnumerable<IAfamUnitValue> Values { get; }
        IAfamUnitValue FindValue(string unitName);
        IAfamUnitValue CreateValue(string unitName);
    }

    public interface IValvariaUnitSet
    {
        string Name { get; }
        IAfamUnitValue GetUnitValueForDimension(string dimensionName);
        /// <summary>
        /// The unit's name comes first and the dimension's name second.
        /// </summary>
        void SetUnitValueForDimension(string unitName, string dimensionName);
    }

    public interface IAfamUnitTable
    {
        IValvariaUnitSet SISet { get; }
        IEnumerable<IValvariaUnitSet> UnitSets { get; }
        IValvariaUnitSet FindUnitSet(string setName);
        IValvariaUnitSet CreateUnitSet(string setName, IValvariaUnitSet baseSet);
        IValvariaUnitDimension FindDimension(string dimensionName);
    }
}

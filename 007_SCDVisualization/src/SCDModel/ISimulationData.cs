using System;

namespace SCDVisualization.SCDModel 
{
    /// <summary>
    /// Read-only name and value pair; nothing here lets callers change either.
    /// </summary>
    public interface ISimulationData
    {
        /// <summary>
        /// data name
        /// </summary>
        String Name { get; }

        /// <summary>
        /// data value
        /// </summary>
        double DataValue { get; }
    }//end of ISimulationData

}//end of namespace

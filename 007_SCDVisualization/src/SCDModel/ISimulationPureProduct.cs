using System;
using System.Collections;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// Shares the name, yield, Spg and property members of a product cut, without Ecp values.
    /// </summary>
    public interface ISimulationPureProduct
    {
        String Name { get; }
        double YieldValue { get; }
        double SpgValue { get; }
        Hashtable PropertyValues { get; }
    }//end of ISimulationPureProduct

}//end of namespace

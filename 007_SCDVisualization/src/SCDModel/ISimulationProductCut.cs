/*
 * Read-only results for one product cut: yield, Spg, ECP values and ECP offsets with lower and
 * upper bounds, Sitop and Sibot, plus a hashtable of property values.
 */
using System;
using System.Collections;

namespace SCDVisualization.SCDModel
{
    public interface ISimulationProductCut
    {
        String Name { get; }
        double YieldValue { get; }
        double SpgValue { get; }
        double EcpValue { get; }
        double EcpValueLo { get; }
        double EcpValueUp { get; }
        double SitopValue { get; }
        double SibotValue { get; }
        double EcpOffsetValue { get; }
        double EcpOffsetValueLo { get; }
        double EcpOffsetValueUp { get; }
        Hashtable PropertyValues { get; }
    }//end of ISimulationProductCut

}//end of namespace

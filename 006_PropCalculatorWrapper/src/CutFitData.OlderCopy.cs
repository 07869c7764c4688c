/*
 * Plain holder for one cut: the lowTemp and uppTemp bounds, three conversion fields, and the fit
 * data compared against it.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class CutFitData
    {

        public double TwoPTbConvertSlope;
        public double TwoPTbConvertOffset;
        public double Tb0C;

        public double lowTemp;
        public double uppTemp; 

        public List<FitData> fitData;

    }
}

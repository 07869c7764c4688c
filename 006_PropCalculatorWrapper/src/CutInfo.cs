/*
 * Holds one cut description with mole, mass and volume composition arrays of equal length, each
 * zero-filled at construction.
 */
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class CutInfo
    {
        public IAfamCutDescription _myCut = null;
        public double[] myMolcomposition = null;
        public double[] myMasscomposition = null;
        public double[] myVolcomposition = null;

        /// <summary>
        /// numMicroCut sets all three array lengths; zero gives empty arrays, and a negative value
        /// makes the first allocation throw.
        /// </summary>
        public CutInfo(IAfamCutDescription cut, int numMicroCut)
        {
            _myCut = cut;
            myMolcomposition = new double[numMicroCut];
            myMasscomposition = new double[numMicroCut];
            myVolcomposition = new double[numMicroCut];
        } 
    }
}

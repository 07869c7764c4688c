/*
 * Bundles a by-volume flag with six double arrays (three property arrays and three ratio arrays),
 * keeping the caller's array references, so later changes to those arrays show through here.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class MicrocutPnaInfo
    {
        public bool byVol;
        public double[] pProp;
        public double[] nProp;
        public double[] aProp;
        public double[] pRatio;
        public double[] nRatio;
        public double[] aRatio;

        public MicrocutPnaInfo(bool ByVol, double[] PProp, double[] NProp, double[] AProp, double[] PRatio, double[] NRatio, double[] ARatio)
        {
            byVol = ByVol;
            pProp = PProp;
            nProp = NProp;
            aProp = AProp;
            pRatio = PRatio;
            nRatio = NRatio;
            aRatio = ARatio;
        }
    }
}

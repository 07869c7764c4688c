/*
 * Holds five numbers (Alpha, Beta, Mult, MinTemp and DiffTemp) as public fields that the
 * constructor sets without any checks.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class GammaGenInfo
    {
        public double Alpha;
        public double Beta;
        public double Mult;
        public double MinTemp;
        public double DiffTemp;

        public GammaGenInfo(double alpha, double beta, double mult, double minTemp, double diffTemp)
        {
            Alpha = alpha;
            Beta = beta;
            Mult = mult;
            MinTemp = minTemp;
            DiffTemp = diffTemp;
        }
    }
}

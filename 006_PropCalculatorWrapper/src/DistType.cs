/*
 * Lists six named distribution kinds that can be chosen in this namespace.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public enum DistType
    {
        Gamma,
        Uniform,
        Alter,
        Scale,
        Discrete,
        Triangle
    }
}

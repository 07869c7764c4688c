using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// A point of a property plot: the property value at a temperature.
    /// </summary>
    internal class PlotPoint : IAfamGuidePoint
    {
        public PlotPoint(IAfamAssay assay, IAfamPropertyInstance property, IAfamPropertyInstance temperature)
        {
            Value = property.CreatePropertyValue();
            Temperature = temperature.CreatePropertyValue();
        }

        public IAfamPropertyValue Temperature { get; private set; }

        public IAfamPropertyValue Value { get; private set; }
    }
}

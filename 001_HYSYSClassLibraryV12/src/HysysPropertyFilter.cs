/*
 * Marks formula properties to be filtered out: a property is excluded exactly when IsFormula is
 * true.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysPropertyFilterService : IValvariaUIPrpertyFilter
    {
        public bool IsFilterOut(IValvariaProperty prop)
        {
            return prop.IsFormula;
        }
    }
}

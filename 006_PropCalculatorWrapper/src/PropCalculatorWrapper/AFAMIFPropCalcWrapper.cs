using BelneLia.TorroRex.Infrastructure;
using AMOS;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
    }
}

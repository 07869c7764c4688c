using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Orders doubles from the largest to the smallest.
    /// </summary>
    public class Sorter : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            return y.CompareTo(x);
        }
    }
}

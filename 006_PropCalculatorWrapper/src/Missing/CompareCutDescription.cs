using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Orders the cuts of an assay by initial, then final temperature, then by their yield (by weight or volume)
    /// in the assay's merged input data.
    /// </summary>
    public class CompareCutDescription : IComparer<IAfamCutDescription>
    {
        public IAfamAssay Assay { get; set; }
        public bool ByWt { get; set; }

        public int Compare(IAfamCutDescription x, IAfamCutDescription y)
        {
            return CompareCuts(x, y, Assay.MergedRawData, ByWt);
        }

        internal static int CompareCuts(IAfamCutDescription x, IAfamCutDescription y, IAfamPropertiesForCutsTable table, bool byWt)
        {
            int c = x.LowerTemperature.ValueSI.CompareTo(y.LowerTemperature.ValueSI);
            if (c == 0)
                c = x.UpperTemperature.ValueSI.CompareTo(y.UpperTemperature.ValueSI);
            if (c == 0)
                c = CutYield(table, x, byWt).CompareTo(CutYield(table, y, byWt));
            return c;
        }

        private static double CutYield(IAfamPropertiesForCutsTable table, IAfamCutDescription cut, bool byWt)
        {
            IAfamPropertyInstance inst = table.Properties.PropertyInstancesForProperty(byWt ? "CutYieldByWt" : "CutYieldByVol").FirstOrDefault();
            IAfamPropertyValue value = inst == null ? null : table[cut, inst];
            return value == null ? 0.0 : value.ValueSI;
        }
    }

    /// <summary>
    /// Orders the cuts of a table to shift like CompareCutDescription, the whole crude last.
    /// </summary>
    public class CompareShiftCutDescription : IComparer<IAfamCutDescription>
    {
        public IAfamAssay Assay { get; set; }
        public bool ByWt { get; set; }
        public IAfamPropertiesForCutsTable Table { get; set; }
        public PropCalculatorWrapper Wrapper { get; set; }

        public int Compare(IAfamCutDescription x, IAfamCutDescription y)
        {
            int c = Wrapper.IsWholeCrude(x).CompareTo(Wrapper.IsWholeCrude(y));
            if (c == 0)
                c = CompareCutDescription.CompareCuts(x, y, Table, ByWt);
            return c;
        }
    }
}

using System;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Estimates the micro-cut properties that no input gives once the micro-cuts are populated:
        /// the critical properties and acentric factors (Twu) from the boiling points and densities.
        /// </summary>
        private bool EstimateMicroCutsProperties(IAfamAssay assay)
        {
            PopulateCritProps(assay);
            return true;
        }

        /// <summary>
        /// Makes the micro-cut yields agree again after the bulk shifting changed densities and molecular weights:
        /// the yields on the other bases are derived again from the input basis.
        /// </summary>
        private void PropertyConsistency(IAfamAssay assay)
        {
            FinalCutYieldAdjust(assay, !isCutYieldByVol);
        }

        /// <summary>
        /// Spreads a contaminant given on the whole crude only over the micro-cuts. Contaminants stay with the
        /// carbon residue: each micro-cut gets a value in proportion to its Conradson carbon, or, without it, the
        /// micro-cuts of the atmospheric residue (above 343 C) share it evenly; the mass average over the micro-cuts
        /// gives back the whole-crude value.
        /// </summary>
        public void EstimateOneContaminant(IAfamAssay assay, IAfamPropertyInstance inst)
        {
            IAfamCutDescription wholeCrude = assay.MergedRawData.Cuts.Cuts.FirstOrDefault(c => IsWholeCrude(c));
            IAfamPropertyInstance mergedInst = assay.MergedRawData.Properties.PropertyInstancesForProperty(inst.Property.Name).FirstOrDefault();
            if (wholeCrude == null || mergedInst == null || !IsValidPropertyValue(assay.MergedRawData[wholeCrude, mergedInst]))
                return;
            double wholeValue = assay.MergedRawData[wholeCrude, mergedInst].ValueSI;

            double[] yields = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            double[] ccr = GetAfamProps(assay.MicroCuts, "ConradsonCarbonByWt");
            double[] centroid = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            int n = assay.MicroCuts.Cuts.Length;
            bool useCcr = ccr != null && ccr.Any(v => v > 0 && v != FEMPTY);
            double[] share = new double[n];
            double sum = 0.0;
            for (int i = 0; i < n; i++)
            {
                if (useCcr)
                    share[i] = ccr[i] > 0 && ccr[i] != FEMPTY ? ccr[i] : 0.0;
                else
                    share[i] = centroid[i] - 273.15 >= 343.0 ? 1.0 : 0.0;
                if (yields[i] > 0 && yields[i] != FEMPTY)
                    sum += yields[i] * share[i];
            }
            if (sum == 0.0)
                return;

            double total = yields.Where(y => y > 0 && y != FEMPTY).Sum();
            int index = assay.MicroCuts.Properties.IndexOf(inst);
            for (int i = 0; i < n; i++)
            {
                IAfamPropertyValue value = assay.MicroCuts[i, index] ?? assay.MicroCuts.CreateAt(i, index);
                value.SetValueSI(wholeValue * total * share[i] / sum, false);
            }
        }

        /// <summary>
        /// The gamma profile shape of a property over the boiling range: at numVOfB points vOfB spread evenly over
        /// [0, 1] (the fraction of the range), prob is the gamma density with shape alpha and scale beta.
        /// </summary>
        private void CreateStatisticalCurves(int numVOfB, double[] vOfB, double[] prob, double alpha, double beta)
        {
            double lnNorm = PC_Blend_gammln(alpha) + alpha * Math.Log(beta);
            for (int i = 0; i < numVOfB; i++)
            {
                vOfB[i] = (double)i / (numVOfB - 1);
                prob[i] = Math.Exp((alpha - 1) * Math.Log(vOfB[i]) - vOfB[i] / beta - lnNorm);
            }
        }
    }
}

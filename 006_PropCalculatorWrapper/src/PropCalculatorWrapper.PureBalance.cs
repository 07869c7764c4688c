/*
 * Works out and rebalances the pure-component part of each micro cut in an assay. The routines
 * filter a cut's composition property instances the same way: the instance's parameter string
 * names a component, which must be found in ComponentList and have a HysysID below 19999, and must
 * appear in petroleumComps where that check is applied. Its cell for the cut must also be
 * non-null, have a nonzero VType and not hold FEMPTY. Molecular-weight averages and the centroid
 * boiling temperature are read from those cells, while the Balance methods convert one composition
 * basis into another through each component's MolecularWeight and StdLiquidDensity and write
 * normalized fractions back into the MicroCuts table. PureCutIndex drives the set: it walks the
 * cuts in order, balances and stamps density and molecular weight on the leading cuts that hold
 * pure components, and fills the caller's lists with each such cut's pure fraction, density and
 * molecular weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Pure Comp Calcs
        /// <summary>
        /// Mass-fraction-weighted harmonic mean: returns massSum divided by the sum of w_i / M_i
        /// over qualifying components. For 0.5 of a component with MolecularWeight 100 and 0.5 with
        /// 200, invMWSum is 0.005 + 0.0025 = 0.0075, dividing by massSum 1 leaves 0.0075, and the
        /// result is 1 / 0.0075 = 133.3.
        /// </summary>
        public double PureMolWtByMass(IAfamAssay assay, int cutIndex)
        {            
            double invMWSum = 0;
            double massSum = 0;
            // Each MassComposition instance carries the component name in its Parameter string,
            // and its position in Properties is the column used to index the cut row.
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                // Components outside petroleumComps are never counted here; this method has no
                // switch to turn that filter off.
                if (!petroleumComps.Contains(compName))
                    continue;
                // Names unknown to ComponentList are skipped without any error.
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999)  //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0))
                        continue;
                    // FEMPTY marks an empty cell; it is excluded so the sentinel is never summed
                    // as a fraction.
                    if (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                        continue;
                    else
                    {
                        double value = 0;
                        // Only a VType of 1 supplies the stored value; any other nonzero VType
                        // leaves value at 0, so the component adds nothing to either sum.
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            value = assay.MicroCuts[cutIndex, propIndex].ValueSI;

                        double molWt = FEMPTY;
                        if (iafamComp.GetPropertyByName("MolecularWeight").VType == (AfamValueType)1)
                            molWt = iafamComp.GetPropertyByName("MolecularWeight").ValueSI;

                        invMWSum += value * 1.0 / molWt;
                        massSum += value;
                    }
                }
            }
            // No qualifying mass means there is nothing to average, so FEMPTY is returned instead
            // of dividing by zero.
            if (massSum == 0) return FEMPTY;
            // Both sums use the same raw fractions, so they need not add to 1: dividing by massSum
            // normalizes them before the reciprocal is taken.
            invMWSum /= massSum;
            return 1.0/(invMWSum);
            
        }

        /// <summary>
        /// Mole-fraction-weighted arithmetic mean of component molecular weights, sum(x_i * M_i) /
        /// sum(x_i). With 0.25 at MW 16 and 0.75 at MW 30 the sums are 4 + 22.5 = 26.5 and 1,
        /// giving 26.5. PureProperties uses it for a cut's molecular weight and PureCutIndex for
        /// partly pure cuts.
        /// </summary>
        public double PureMolWt(IAfamAssay assay, int cutIndex)
        {
            double sumMoleWgt = 0;
            double moleSum = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }
              
                if (iafamComp.HysysID < 19999)  //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0))
                        continue;
                    if (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                        continue;
                    else
                    {
                        double value = 0;
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            value = assay.MicroCuts[cutIndex, propIndex].ValueSI;

                        double molWt = FEMPTY;
                        if (iafamComp.GetPropertyByName("MolecularWeight").VType == (AfamValueType)1)
                            molWt = iafamComp.GetPropertyByName("MolecularWeight").ValueSI;
                        // A component with no MolecularWeight counts as MW 0: its mole fraction
                        // still enters moleSum but adds nothing to sumMoleWgt, so it lowers the
                        // average rather than being skipped.
                        if (molWt == FEMPTY) molWt = 0;

                        sumMoleWgt += value * molWt;
                        moleSum += value;
                    }
                }
            }
            // FEMPTY when no qualifying mole fraction was found, which also keeps the division
            // below from dividing by zero.
            if (moleSum == 0) return FEMPTY;
            sumMoleWgt /= moleSum;
            return sumMoleWgt;
        }

        /// <summary>
        /// Volume-basis molecular weight: each volume fraction v becomes moles v * rho / M, and the
        /// result is sum(moles * M) / sum(moles), that is sum(v * rho) / sum(v * rho / M). With v
        /// 0.5, rho 500, M 50 (5 moles, 250 mass) and v 0.5, rho 800, M 100 (4 moles, 400 mass) the
        /// result is 650 / 9 = 72.2.
        /// </summary>
        public double PureMolWtByVol(IAfamAssay assay, int cutIndex)
        {
            double sumMoleWgt = 0;
            double moleSum = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999)  //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0))
                        continue;
                    if (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                        continue;
                    else
                    {
                        double value = 0;
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            value = assay.MicroCuts[cutIndex, propIndex].ValueSI;

                        double molWt = FEMPTY;
                        double density = FEMPTY;
                        if (iafamComp.GetPropertyByName("MolecularWeight").VType == (AfamValueType)1)
                            molWt = iafamComp.GetPropertyByName("MolecularWeight").ValueSI;
                        // Without a molecular weight the moles cannot be formed, so the component
                        // is dropped from both sums instead of dividing by FEMPTY.
                        if (molWt == FEMPTY) continue;
                        if (iafamComp.GetPropertyByName("StdLiquidDensity").VType == (AfamValueType)1)
                            density = iafamComp.GetPropertyByName("StdLiquidDensity").ValueSI;
                        // A missing density becomes 0, which gives the component zero moles and
                        // zero mass, so it drops out of both sums.
                        if (density == FEMPTY) density = 0;

                        double molSum = value *  density / molWt;

                        sumMoleWgt += molSum * molWt;
                        moleSum += molSum;
                    }
                }
            }
            // Also returns FEMPTY when every qualifying component had zero density or zero volume,
            // since the mole sum is then 0.
            if (moleSum == 0) return FEMPTY;
            sumMoleWgt /= moleSum;
            return sumMoleWgt;
        }

        /// <summary>
        /// Derives mole fractions from the cut's mass fractions: each mass fraction w is divided by
        /// the component's MolecularWeight, and each mole count is written to that component's
        /// MoleComposition cell as factor * mole / total. With factor 1, mass 0.5 at MW 100 (0.005)
        /// and mass 0.5 at MW 50 (0.01) give a total of 0.015 and mole fractions 0.333 and 0.667.
        /// The written fractions sum to factor, which BalancePartialPureByBasis uses to make them
        /// add up to the pure mole share of a partial cut.
        /// </summary>
        public void BalancePureMoles(IAfamAssay assay, int cutIndex, double factor = 1, bool checkComponentList = true)
        {
            Dictionary<string, double> molMap = new Dictionary<string, double>();
            double molMole = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                // checkComponentList set to false lets components outside petroleumComps through;
                // the ComponentList lookup and the HysysID limit still apply.
                if (checkComponentList && !petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999) //include only Pure Components 7.1.2
                {
                    // is property value valid?                    
                    if (assay.MicroCuts[cutIndex, propIndex] == null
                         || assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == 0)
                        continue;
                    else
                    {
                        // Zero mass fractions are excluded along with empty ones, so such
                        // components get no map entry and their MoleComposition cell keeps its old
                        // value.
                        double value = 0;
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            value = assay.MicroCuts[cutIndex, propIndex].ValueSI;

                        double molWt = FEMPTY;
                        if (iafamComp.GetPropertyByName("MolecularWeight").VType == (AfamValueType)1)
                            molWt = iafamComp.GetPropertyByName("MolecularWeight").ValueSI;

                        double mole = value / molWt;
                        molMole += mole;
                        // A repeated name adds to molMole again but keeps only its first mole
                        // value in molMap.
                        if (!molMap.ContainsKey(compName))
                            molMap.Add(compName, mole);
                    }
                }
            }
            // With no mole total the fractions cannot be normalized, so each collected component's
            // MoleComposition cell is written as 0 instead.
            if (molMole == 0)
            {
                var moleCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
                foreach (IAfamPropertyInstance moleCompPropInstance in moleCompPropInstances)
                {
                    // Only components gathered in the mass pass are written; other MoleComposition
                    // cells of the cut are left as they were.
                    if (!molMap.ContainsKey(moleCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(moleCompPropInstance);                    
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        // A missing cell is created so the write always has a target.
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(0);
                }

            }
            else {
                var moleCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
                foreach (IAfamPropertyInstance moleCompPropInstance in moleCompPropInstances)
                {
                    if (!molMap.ContainsKey(moleCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(moleCompPropInstance);                    
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(factor * molMap[moleCompPropInstance.Parameter.StringValue] / molMole);
                }

            }
        }
        /// <summary>
        /// Derives mass fractions from volume fractions: each volume fraction times the component's
        /// StdLiquidDensity gives a mass, and each mass is written to the component's
        /// MassComposition cell as factor * mass / total. With volumes 0.5 at density 600 (300) and
        /// 0.5 at density 900 (450), the total is 750 and the mass fractions are 0.4 and 0.6 for
        /// factor 1. Zero and empty volume fractions are skipped, so those components' mass cells
        /// are not touched.
        /// </summary>
        public void BalancePureMass(IAfamAssay assay, int cutIndex, double factor = 1, bool checkComponentList = true)
        {
            Dictionary<string, double> massMap = new Dictionary<string, double>();
            Dictionary<string, double> volMap = new Dictionary<string, double>();
            double massMass = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                if (checkComponentList && !petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999) //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null
                        || assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == 0) 
                        continue; 
                    else
                    {
                        double volume = 0;
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            volume = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                        if (!volMap.ContainsKey(compName))
                            volMap.Add(compName, volume);

                        double density = FEMPTY;
                        if (iafamComp.GetPropertyByName("StdLiquidDensity").VType == (AfamValueType)1)
                            density = iafamComp.GetPropertyByName("StdLiquidDensity").ValueSI;

                        double mass = volume * density;
                        massMass += mass;
                        if (!massMap.ContainsKey(compName))
                            massMap.Add(compName, mass);
                    }
                }
            }
            // A zero mass total cannot be normalized, so each collected component's
            // MassComposition cell is set to 0.
            if (massMass == 0)
            {
                var massCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                foreach (IAfamPropertyInstance massCompPropInstance in massCompPropInstances)
                {
                    if (!massMap.ContainsKey(massCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(massCompPropInstance);                    
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(0);
                }

            }
            else {
                var massCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                foreach (IAfamPropertyInstance massCompPropInstance in massCompPropInstances)
                {
                    if (!massMap.ContainsKey(massCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(massCompPropInstance);                    
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(factor * massMap[massCompPropInstance.Parameter.StringValue] / massMass);
                }
            }
            
        }
        /// <summary>
        /// Derives volume fractions from mass fractions: each mass fraction divided by the
        /// component's StdLiquidDensity gives a volume, written to the component's
        /// VolumeComposition cell as factor * volume / total. With mass 0.4 at density 600 and 0.6
        /// at density 900, both volumes are 0.000667, so each volume fraction is 0.5 for factor 1.
        /// </summary>
        public void BalancePureVolume(IAfamAssay assay, int cutIndex, double factor = 1, bool checkComponentList = true)
        {
            Dictionary<string, double> volMap = new Dictionary<string, double>();
            double volSum = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;

                // The petroleumComps filter applies only from cut index 1 on; for cut 0 any
                // component found in ComponentList with a low enough HysysID is balanced, even
                // with checkComponentList true.
                if (checkComponentList && !petroleumComps.Contains(compName) && cutIndex > 0)// for pseudo cut
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999)  //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null 
                        || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0)
                        || (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY))
                        continue;
                    else
                    {
                        // Unlike the mole and mass balances, a zero mass fraction is not skipped:
                        // it gets a volMap entry and its VolumeComposition cell is rewritten along
                        // with the others.
                        double value = 0;
                        if (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)1)
                            value = assay.MicroCuts[cutIndex, propIndex].ValueSI;

                        double density = FEMPTY;
                        if (iafamComp.GetPropertyByName("StdLiquidDensity").VType == (AfamValueType)1)
                            density = iafamComp.GetPropertyByName("StdLiquidDensity").ValueSI;

                        double volume = value / density;
                        volSum += volume;
                        if (!volMap.ContainsKey(compName))
                            volMap.Add(compName, volume);
                    }
                }
            }
            // As in the other balances, a zero total sets each collected component's
            // VolumeComposition cell to 0 rather than dividing.
            if (volSum == 0)
            {
                var volCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                foreach (IAfamPropertyInstance volCompPropInstance in volCompPropInstances)
                {
                    if (!volMap.ContainsKey(volCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(volCompPropInstance);        
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(0);
                }

            }
            else {
                var volCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                foreach (IAfamPropertyInstance volCompPropInstance in volCompPropInstances)
                {
                    if (!volMap.ContainsKey(volCompPropInstance.Parameter.StringValue))
                        continue;
                    int propIndex = assay.MicroCuts.Properties.IndexOf(volCompPropInstance);
                    IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
                    if (propValue == null)
                    {
                        propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
                    }
                    propValue.SetValueSI(factor * volMap[volCompPropInstance.Parameter.StringValue] / volSum);
                }
            }
            
        }
        /// <summary>
        /// Balances a cut that is only partly pure on the basis the assay was entered on: mass when
        /// isPureMassBasis reports MassComposition, volume otherwise. Returns the pure volume
        /// fraction of the cut as computed by BalancePartialPureByBasis.
        /// </summary>
        public double BalancePartialPure(IAfamAssay assay, int cutIndex, double pureDens, double pureMW, double cutDens, double cutMW, bool checkComponentList = true)
        {//7.1.2
            bool isMass = isPureMassBasis(assay);
            return (BalancePartialPureByBasis(assay, cutIndex, pureDens, pureMW, cutDens, cutMW, isMass, checkComponentList));
           
        }

        /// <summary>
        /// Splits a partly pure cut between its pure components and the rest. The pure fraction on
        /// the entered basis is summed, converted to the other basis through the ratio of cut
        /// density to pure density, and the other basis is rebalanced so its pure fractions sum to
        /// that converted total. Mole fractions are rebalanced last so they sum to the pure mole
        /// share from GetMoleSumFromVol. The returned value is the pure volume fraction of the cut.
        /// </summary>
        public double BalancePartialPureByBasis(IAfamAssay assay, int cutIndex, double pureDens, double pureMW, double cutDens, double cutMW,bool isMass, bool checkComponentList = true)
        {//7.1.2
            // rule 1: volSum based constraint
            // rule 2: maintain constant moles
            double pureVolSum = FEMPTY;
            double pureMassSum = FEMPTY;
            // On the mass basis a pure mass share of 0.3 with cutDens 800 and pureDens 600 gives
            // pureVolSum = 800 * 0.3 / 600 = 0.4; the volume branch is the inverse, 600 * 0.4 /
            // 800 = 0.3.
            if (isMass)
            {
                pureMassSum = pureFraction(assay, cutIndex, "MassComposition",checkComponentList);
                pureVolSum = cutDens * pureMassSum / pureDens;
            }
            else
            {
                pureVolSum = pureFraction(assay, cutIndex, "VolumeComposition",checkComponentList);
                pureMassSum = pureDens * pureVolSum / cutDens;
            }


           // sum of moles contributed by pures and psuedos
            double  molarSum  = GetMoleSumFromVol(pureVolSum, cutDens, pureDens, cutMW, pureMW);

            // molar sum of pure among the sum of pures and psuedos
            double molarSumPure = pureVolSum / pureMW * cutMW / cutDens* pureDens ;
                       
            //volume: seed value bu apply the factor internally; moles: directly copy and normalize

            if (isMass)
                BalancePureVolume(assay, cutIndex, pureVolSum, checkComponentList);
            else
                BalancePureMass(assay, cutIndex, pureMassSum, checkComponentList);

            // Has to follow the volume or mass rebalance just before it: BalancePureMoles reads
            // MassComposition, which on the volume basis has just been rewritten by
            // BalancePureMass, and its factor molarSum makes the pure mole fractions add up to the
            // pure mole share instead of 1.
            BalancePureMoles(assay, cutIndex, molarSum,checkComponentList);     
            // PureCutIndex appends this value to gcVolFrac as the cut's pure volume fraction.
            return pureVolSum;
        }

        /// <summary>
        /// Returns the pure mole share of a cut from its pure volume share by taking the root (-b -
        /// sqrt(b^2 - 4ac)) / (2a) of the quadratic c*x^2 + b*x + a built from the volume sum, both
        /// densities and both molecular weights. As checks: volSum 0 gives a = cutDens, b =
        /// -cutDens, c = 0 and x = 0; with pureDens * volSum equal to cutDens and cutMW equal to
        /// pureMW, the discriminant is 0 and x = 1.
        /// </summary>
        public double GetMoleSumFromVol(double volSum, double cutDens, double pureDens, double cutMW, double pureMW)
        {
            // from volSum(volume fraction) to mole fraction sum
            // from, sum of xi* Mi* P_i = P
            // to I = sum of xi = V_i* P_i* sum ^ {n+1} x_j (1/M_i - 1/M_j) /Mcut, i from 1 to n
            double molarVol = volSum * pureDens / pureMW;
            double oneMinusMolarVolSum =  cutDens - pureDens * volSum;  // = sum of volume fraction of pseudocut cuts 
            // volMolarVol holds the same value as molarVol; both stand for volSum * pureDens /
            // pureMW in the coefficients.
            double volMolarVol = volSum * pureDens / pureMW;
            // f(xi) = c * xi^2+ b *xi + a
            
            double a =       pureMW * molarVol + oneMinusMolarVolSum;
            double b = -(cutMW * molarVol + oneMinusMolarVolSum+ pureMW * volMolarVol);
            double c = cutMW * volMolarVol;

            // it is assumed the pureVolSum is within [0, cutDens/pureDens]
            double x = (-b - Math.Sqrt(Math.Pow(b, 2) - 4.0 * a * c)) / (2.0 * a);
            // Math.Sqrt returns NaN for a negative discriminant, and that NaN is returned as the
            // mole sum.
            return x;
        }

        /// <summary>
        /// Decides whether pure compositions were entered by mass. Blends always answer false.
        /// Otherwise the cuts of ComponentData are scanned in order and the first non-null value
        /// with a nonzero VType decides: true if its property is MassComposition, false for any
        /// other property, so the answer depends on the order ValuesForCut yields its pairs. With
        /// no such value the answer is false, meaning the volume basis.
        /// </summary>
        public bool isPureMassBasis(IAfamAssay assay)
        { //7.3.1
            IAfamPropertyValue pVal;
            if (assay is IAfamBlend)
                return false;
            foreach(IAfamCutDescription cut in assay.ComponentData.Cuts.Cuts ) {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in assay.ComponentData.ValuesForCut(cut))
                {
                    if (((pVal = kvp.Value) != null) && (int)pVal.VType != 0) {
                        if (kvp.Key.Property.Name == "MassComposition")                        
                            return true;                        
                        else                        
                            return false;                        
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Sums the cut's values of the named composition property (MassComposition or
        /// VolumeComposition as passed) over qualifying pure components, giving the cut's pure
        /// share on that basis. A value is summed as stored for any nonzero VType, not only VType
        /// 1, and zero values are included; with no match the sum is 0.
        /// </summary>
        public double pureFraction(IAfamAssay assay, int cutIndex, string composition, bool checkComponentList =true )
        {//7.1.2 add composition to handle vol and mass fraction
            double massSum = 0;
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty(composition);
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;

                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (checkComponentList && !petroleumComps.Contains(compName))
                    continue;

                if (iafamComp.HysysID < 19999)  //include only Pure Components 7.1.2
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null
                        || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0)
                        || (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY))
                        continue;
                    else
                    {
                        double value = assay.MicroCuts[cutIndex, propIndex].ValueSI;                        
                        massSum += value;
                    }
                }
            }
            return massSum;
        }

        /// <summary>
        /// Walks the micro cuts in order to find how many leading cuts contain pure components,
        /// balancing each and appending its pure volume fraction, density and molecular weight to
        /// gcVolFrac, gcDensity and gcMW. byWt picks the yield property and tells whether cut 0's
        /// compositions were entered by mass. Returns -1 when cut 0's pure properties cannot be
        /// computed, 0 when no pure content is found or when cut 0 ends the run early, and
        /// otherwise the number of cuts after cut 0 passed before the scan stopped.
        /// </summary>
        public int PureCutIndex(IAfamAssay assay, bool byWt, List<double> gcDensity, List<double> gcVolFrac, List<double> gcMW)
        {
            double[] cutYields = byWt ? GetAfamProps(assay.MicroCuts, "CutYieldByWt") : GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            // tolerance treats a pure volume sum within 0.001 of 1 as a fully pure cut;
            // partialLimit makes any sum above 0.001 and below that band a partly pure cut.
            double tolerance = 0.001;
            double partialLimit = 0.999;
            int pureCount = 0;
            // First throws when the table has no StdLiquidDensity or MolecularWeight instance, so
            // both columns must exist; only the first instance of each is used.
            int densityIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
            int molWtIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());
            bool hasPure = false;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                int cutIndex = assay.MicroCuts.Cuts.IndexOf(cut);
                // Cut 0 is handled on its own: it is balanced from the entered basis and never
                // increments pureCount.
                if (cutIndex == 0)
                {
                    if (cutYields[cutIndex] == 0)
                    {
                        // With zero yield in cut 0 nothing is balanced and _pureIndex is recorded
                        // as 0, since pureCount has not moved yet.
                        _pureIndex = pureCount;
                    }
                    else
                    {
                        hasPure = true;
                        // Mass-entered data is converted to volume fractions and volume-entered
                        // data to mass fractions; moles are then derived from the mass fractions,
                        // so BalancePureMoles has to run after either call.
                        if (byWt)
                            BalancePureVolume(assay, cutIndex);
                        else
                            BalancePureMass(assay, cutIndex);
                        BalancePureMoles(assay, cutIndex);
                        double density, molWt;
                        // If the density or molecular weight of the pure part comes back as
                        // FEMPTY, the scan stops with -1.
                        if (!PureProperties(assay, cutIndex, out density, out molWt))
                            return -1;
                        _pureIndex = pureCount;
                        ShiftBulkDensity(assay);
                        // Unless IsPureCompConsistency is set or the run mode is 3, the scan ends
                        // here with 0 and later cuts are not examined.
                        if (!assay.AdvSetting.IsPureCompConsistency && assay.GetRunMode() != (RunMode)3)
                            return 0;
                    }
                }
                else
                {
                    double volSum = 0;
                    // For later cuts the pure share is always measured on the volume basis, and
                    // the petroleumComps filter always applies.
                    var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                    foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
                    {
                        int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                        string compName = compPropInstance.Parameter.StringValue;

                        IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                        if (iafamComp == null)
                        {
                            continue;
                        }

                        if (!petroleumComps.Contains(compName))
                            continue;

                        if (iafamComp.HysysID < 19999)  //include only Pure Components
                        {
                            // is property value valid?
                            if (assay.MicroCuts[cutIndex, propIndex] == null
                                || (assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0)
                                || (assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY))
                                continue;
                            else
                            {
                                double value = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                                volSum += value;
                            }
                        }
                    }
                    // A pure volume sum above 1.001 stops the scan and returns the count of cuts
                    // passed so far, leaving this cut unbalanced.
                    if (volSum > 1.0 + tolerance)
                        return pureCount;
                    // Cuts with zero yield are not balanced but are still counted, so the scan
                    // continues past them.
                    if (cutYields[cutIndex] > 0)
                    {
                        if (Math.Abs(1.0 - volSum) < tolerance)
                        {
                            // cut made of pure components only
                            hasPure = true;
                            // A fully pure cut keeps its entered volume fractions; only moles are
                            // rebalanced. Unlike cut 0, the result of PureProperties is not
                            // tested, and whatever density and molWt it returns are appended.
                            BalancePureMoles(assay, cutIndex);
                            double density, molWt;
                            PureProperties(assay, cutIndex, out density, out molWt);
                            gcVolFrac.Add(volSum);
                            gcDensity.Add(density);
                            gcMW.Add(molWt);
                        }
                        else if (Math.Abs(1.0 - volSum) < partialLimit)
                        {
                            // cut partly made of pure components
                            hasPure = true;
                            double pureDens = PureDensity(assay, cutIndex, true);
                            double cutDens = assay.MicroCuts[cutIndex, densityIndex].ValueSI;
                            // Blends the stored cut density toward the pure density by the pure
                            // volume share: volSum * pureDens + (1 - volSum) * cutDens. With
                            // pureDens 600, stored cutDens 800 and volSum 0.25 the new value is
                            // 750, written back to the cut before the partial balance.
                            cutDens = (pureDens - cutDens) * volSum + cutDens;
                            // A non-positive blended density stops the scan with the count so far.
                            if (cutDens <= 0)
                                return pureCount;
                            assay.MicroCuts[cutIndex, densityIndex].SetValueSI(cutDens);
                            // PureMolWt reads the cut's MoleComposition values as they stand,
                            // before BalancePartialPure rewrites them.
                            double pureMW = PureMolWt(assay, cutIndex);
                            double cutMW = assay.MicroCuts[cutIndex, molWtIndex].ValueSI;
                            // Molecular weight is blended the same way; pureMW 80, cutMW 120 and
                            // volSum 0.25 give (80 - 120) * 0.25 + 120 = 110.
                            cutMW = (pureMW - cutMW) * volSum + cutMW;
                            if (cutMW <= 0)
                                return pureCount;
                            assay.MicroCuts[cutIndex, molWtIndex].SetValueSI(cutMW);
                            // The blended cutDens and cutMW, now stored on the cut, are the totals
                            // against which the pure part is balanced.
                            double pureVolSum = BalancePartialPure(assay, cutIndex, pureDens, pureMW, cutDens, cutMW);
                            gcVolFrac.Add(pureVolSum);
                            gcDensity.Add(pureDens);
                            gcMW.Add(pureMW);
                        }
                        else
                        {
                            // A pure volume sum of 0.001 or less means the pure-component cuts
                            // have ended; the loop stops without counting this cut.
                            break;
                        }
                    }
                    pureCount++;
                }
            }
            // If no pure content was found the count is discarded and 0 is returned, even when
            // cuts were passed.
            if (hasPure)
                return pureCount;
            return 0;
        }

        /// <summary>
        /// Estimates the centroid boiling temperature of the cut's pure part as the mean of two
        /// averages of component boiling points: the mole-fraction-weighted average, and the cube
        /// of the volume-fraction-weighted average of cube roots. Boiling points are shifted by
        /// 273.15 before averaging and the result is shifted back. A single component with both
        /// fractions equal to 1 returns its own boiling point, since both averages equal it.
        /// </summary>
        public double PureCentroid(IAfamAssay assay, int cutIndex)
        {
            Dictionary<string, double> volMap = new Dictionary<string, double>();
            Dictionary<string, double> moleMap = new Dictionary<string, double>();
            Dictionary<string, IAfamComponent> compMap = new Dictionary<string, IAfamComponent>();
            var compPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            foreach (IAfamPropertyInstance compPropInstance in compPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(compPropInstance);
                string compName = compPropInstance.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999)  //include only Pure Components
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null
                        || assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == 0)
                        continue;
                    double value = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                    // Infinite or NaN fractions are skipped as well as zero and empty ones, so
                    // they cannot spread into the averages.
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        continue;
                    if (!compMap.ContainsKey(compName))
                        compMap.Add(compName, iafamComp);
                    if (!volMap.ContainsKey(compName))
                        volMap.Add(compName, value);
                }
            }
            // Without any usable volume fraction there is nothing to average, so FEMPTY is
            // returned.
            if (volMap.Count < 1) return FEMPTY;

            var moleCompPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
            foreach (IAfamPropertyInstance moleCompPropInstance in moleCompPropInstances)
            {
                int propIndex = assay.MicroCuts.Properties.IndexOf(moleCompPropInstance);
                string compName = moleCompPropInstance.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                    continue;
                IAfamComponent iafamComp = ComponentList.FindComponent(compName);
                if (iafamComp == null)
                {
                    continue;
                }

                if (iafamComp.HysysID < 19999)  //include only Pure Components
                {
                    // is property value valid?
                    if (assay.MicroCuts[cutIndex, propIndex] == null
                        || assay.MicroCuts[cutIndex, propIndex].VType == (AfamValueType)0
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY
                        || assay.MicroCuts[cutIndex, propIndex].ValueSI == 0)
                        continue;
                    double value = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        continue;
                    if (!moleMap.ContainsKey(compName))
                        moleMap.Add(compName, value);
                }
            }
            // Both bases must supply at least one fraction; otherwise FEMPTY is returned.
            if (moleMap.Count < 1) return FEMPTY;

            double moleAverage = 0;
            double cubeRootAverage = 0;
            // Only components with a volume fraction are iterated: one with a mole fraction but no
            // volume fraction is ignored, and one lacking a mole fraction adds to the cube-root
            // term only.
            foreach (string compName in volMap.Keys)
            {
                double boilingPoint = compMap[compName].BoilingPoint.ValueSI + 273.15;
                if (moleMap.ContainsKey(compName))
                    moleAverage += moleMap[compName] * boilingPoint;
                cubeRootAverage += volMap[compName] * Math.Pow(boilingPoint, 1.0 / 3.0);
            }
            return 0.5 * (moleAverage + Math.Pow(cubeRootAverage, 3)) - 273.15;
        }

        /// <summary>
        /// Stores the pure centroid boiling temperature on the cut, but only when it lies within
        /// the cut's LowerTemperature and UpperTemperature; otherwise the cut is left unchanged.
        /// </summary>
        public void SetPureCentroid(IAfamAssay assay, int cutIndex)
        {
            double centroid = PureCentroid(assay, cutIndex);
            IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(cutIndex);
            if (centroid < cut.LowerTemperature.ValueSI || centroid > cut.UpperTemperature.ValueSI)
                return;
            // The CentroidBoilTemp property instance is created on first use and then looked up
            // again to get its column index.
            int propIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CentroidBoilTemp");
            if (propIndex < 0)
            {
                assay.MicroCuts.Properties.CreatePropertyInstance("CentroidBoilTemp");
                propIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CentroidBoilTemp");
            }
            IAfamPropertyValue propValue = assay.MicroCuts[cutIndex, propIndex];
            if (propValue == null)
            {
                propValue = assay.MicroCuts.CreateAt(cutIndex, propIndex);
            }
            propValue.SetValueSI(centroid);
        }

        /// <summary>
        /// Computes the pure part's density and molecular weight for a cut and stores them in the
        /// cut's StdLiquidDensity and MolecularWeight cells, after first setting the centroid
        /// boiling temperature. Molecular weight comes from PureMolWt, or from PureMolWtBB when the
        /// assay is a back blend. Both outputs are assigned before the check, so callers receive
        /// the values even on failure; when either is FEMPTY nothing is written and false is
        /// returned.
        /// </summary>
        public bool PureProperties(IAfamAssay assay, int cutIndex, out double den, out double mw)
        {
            int densityIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
            int molWtIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());
            SetPureCentroid(assay, cutIndex);
            double density = PureDensity(assay, cutIndex, true);
            double molWt = FEMPTY;
            if (!assay.IsBackBlend)
                molWt = PureMolWt(assay, cutIndex);
            else
                molWt = PureMolWtBB(assay, cutIndex, true);
            den = density;
            mw = molWt;
            if (density == FEMPTY || molWt == FEMPTY)
                return false;
            assay.MicroCuts[cutIndex, densityIndex].SetValueSI(density);
            assay.MicroCuts[cutIndex, molWtIndex].SetValueSI(molWt);
            return true;
        }

        #endregion
    }

}

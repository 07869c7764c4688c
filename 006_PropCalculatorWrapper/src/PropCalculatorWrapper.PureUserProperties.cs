/*
 * Derives property values for the pure-component micro-cuts of an assay and recalculates cut
 * properties from a molecular model. PureUserProps and PureViscosity walk the micro-cut table from
 * cut 0 through _pureIndex. They weight per-component values by each cut's composition fractions
 * and then blend that result with whatever the cut already holds. Both skip composition entries
 * that are not in petroleumComps, that have no matching component, or whose component has a
 * HysysID of 19999 or more. ConvertToIndex and ConvertFromIndex map six petroleum properties to
 * and from blending indices, and each case of one is the algebraic inverse of the same case in the
 * other. ReCutPropertyMC and RecutTableMC rebuild the shared _myMolModelAssay field, optionally
 * fine-tune it, and then evaluate properties over temperature ranges, falling back to
 * ReCutProperty whenever the molecular evaluation returns FEMPTY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region "Pure User Properties"

        /// <summary>
        /// For every property in the "User Defined" group, blends the user's pure-component values
        /// into each pure micro-cut. The blending method picks which composition (mass, volume or
        /// mole) supplies the weights. The mixing equation picks which BlendUserRule runs. The
        /// result overwrites the cut's value in place.
        /// </summary>
        public void PureUserProps(IAfamAssay assay)
        {

            // The bound is inclusive, so cuts 0.._pureIndex are processed; with _pureIndex = 2
            // that is three cuts.
            for (int cutIndex = 0; cutIndex <= _pureIndex; cutIndex++)
            {

                // The group is looked up again for every cut, and when it is absent this cut gets
                // no user-property work at all.
                if (_propTable.GroupList.Find("User Defined") != null)
                {
                    foreach (IAfamProperty prop in _propTable.GroupList.Find("User Defined").Properties)
                    {
                        // Each property must have a column in the micro-cut table before a cell
                        // can be read or written. An existing instance is reused (the first one if
                        // several match), and one is created only when none exists.
                        IAfamPropertyInstance propI = null;

                        //we need to find or create the property instance for this property
                        if (assay.MicroCuts.Properties.PropertyInstancesForProperty(prop.Name).Count() == 0)
                            //we need to create one
                            propI = assay.MicroCuts.Properties.CreatePropertyInstance(prop.Name);
                        else
                            propI = assay.MicroCuts.Properties.PropertyInstancesForProperty(prop.Name).First<IAfamPropertyInstance>();

                        // A property whose instance could not be found or created is skipped
                        // rather than failing the whole pass.
                        if (propI == null)
                            continue;

                        // j is the column of this property instance and is used for both the read
                        // and the final write of this cut's value.
                        int j = assay.MicroCuts.Properties.IndexOf(propI);

                        IAfamPropertyValue pv = assay.MicroCuts[cutIndex, j];
                        // A missing cell is created and marked NominalSI with the FEMPTY marker,
                        // so the later pv.ValueSI read has a defined value to blend against.
                        if (pv == null)
                        {
                            pv = assay.MicroCuts.CreateAt(cutIndex, j);
                            if (pv.VType == AfamValueType.Empty)
                                pv.VType = AfamValueType.NominalSI;
                            pv.SetValueSI(FEMPTY, false);

                        }




                        // With no user pure values for this property and no usable existing cut
                        // value, there is nothing to blend, so the property is skipped for this
                        // cut. When user values exist, blending goes ahead even if the cell is
                        // empty.
                        if (!assay.PureUserValues.ContainsKey(prop.Name))
                        {
                            if (pv.VType == AfamValueType.Empty || pv.ValueSI == FEMPTY)
                                continue;


                        }



                        // Mass blending. Weights come from the MassComposition columns, and the
                        // result is a two-stage mix: first among the pure components, then between
                        // that mix and the existing cut value.
                        if (prop.BlendingMethod == "MassBlend")

                        {
                            // If MixingEquation is not 1-5, mixVal stays 0 and newPropMix stays
                            // FEMPTY, so the cell is written with FEMPTY.
                            double mixVal = 0;
                            double sum = 0;
                            List<double> solidProp = new List<double>();
                            List<double> liquidProp = new List<double>();



                            // Each MassComposition instance is one component's fraction column;
                            // its Parameter string names the component.
                            foreach (IAfamPropertyInstance massProp in
                                assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                            {

                                string comp = massProp.Parameter.StringValue;

                                // Only components listed in petroleumComps take part; anything
                                // else is ignored for both the sum and the blend lists.
                                if (!petroleumComps.Contains(comp))
                                    continue;

                                IAfamComponent afamComp = _compTable.FindComponent(comp);

                                if (afamComp == null)
                                    continue;



                                // Components with a HysysID of 19999 or more are left out. piona
                                // is the display name, which is also the key into PureUserValues.
                                if (afamComp.HysysID < 19999)
                                {
                                    string piona = afamComp.HysysDisplayName;
                                    int i = assay.MicroCuts.Properties.IndexOf(massProp);
                                    // A missing, Empty or FEMPTY composition cell means the
                                    // component contributes nothing to this cut, neither weight
                                    // nor value.
                                    if (assay.MicroCuts[cutIndex, i] == null ||
                                        assay.MicroCuts[cutIndex, i].VType == AfamValueType.Empty ||
                                        assay.MicroCuts[cutIndex, i].ValueSI == FEMPTY)
                                        continue;
                                    else
                                    {
                                        // sum accumulates the total pure-component fraction in
                                        // this cut and is used later as that group's weight
                                        // against the rest of the cut.
                                        double val = assay.MicroCuts[cutIndex, i].ValueSI;
                                        sum += val;


                                        // solidProp holds the weights and liquidProp the values,
                                        // kept index-aligned. A component with no user value still
                                        // gets its weight, paired with FEMPTY, and the
                                        // BlendUserRule methods receive that marker.
                                        if (assay.PureUserValues.ContainsKey(prop.Name)
                                            && assay.PureUserValues[prop.Name].ContainsKey(piona))
                                        {
                                            {
                                                double val2 = assay.PureUserValues[prop.Name][piona];
                                                solidProp.Add(val);
                                                liquidProp.Add(val2);

                                            }
                                        }
                                        else
                                        {
                                            solidProp.Add(val);
                                            liquidProp.Add(FEMPTY);

                                        }


                                    }
                                }
                            }

                            // Weights are normalised to the pure-component total; for example,
                            // fractions 0.1 and 0.3 give sum 0.4 and weights 0.25 and 0.75.
                            for (int p = 0; p < solidProp.Count; p++)
                                solidProp[p] = solidProp[p] / sum;

                            // A UseEmpty value of 1 turns on the bulk-mass flag passed to every
                            // BlendUserRule call for this property.
                            bool useBulkMass = prop.UseEmpty == 1;

                            // The first blend mixes only the pure components, producing one value
                            // for the whole pure group.
                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    mixVal = BlendUserRuleA(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    mixVal = BlendUserRuleB(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    mixVal = BlendUserRuleC(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    mixVal = BlendUserRuleD(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    mixVal = BlendUserRuleE(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }


                            // val3 is the cut's current value: FEMPTY for a freshly created cell,
                            // or whatever was stored before this pass.
                            double val3 = pv.ValueSI;

                            List<double> lhs = new List<double>();
                            List<double> rhs = new List<double>();


                            // The second blend treats the cut as two parts: the pure-group value
                            // weighted by sum and the existing value weighted by 1 - sum. For
                            // example, sum = 0.3 gives weights 0.3 and 0.7.
                            lhs.Add(mixVal);
                            lhs.Add(val3);

                            rhs.Add(sum);
                            rhs.Add(1 - sum);


                            double newPropMix = FEMPTY;


                            // The same mixing equation is used for both stages so that the inner
                            // and outer blends follow one rule.
                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    newPropMix = BlendUserRuleA(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    newPropMix = BlendUserRuleB(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    newPropMix = BlendUserRuleC(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    newPropMix = BlendUserRuleD(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    newPropMix = BlendUserRuleE(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }




                            // Overwrites the cell in place; the second argument is the same false
                            // flag used by every SetValueSI call here.
                            pv.SetValueSI(newPropMix,false);



                        }











                        /********** volume blend ********************************************************* */


                        if (prop.BlendingMethod == "VolumeBlend")

                        {
                            // Volume blending follows the same two-stage scheme as mass blending,
                            // with VolumeComposition fractions as weights and sum2 as the
                            // pure-group total.
                            double mixVal = 0;
                            bool useBulkMass = false;
                            double sum2 = 0;
                            List<double> solidProp = new List<double>();
                            List<double> liquidProp = new List<double>();



                            // The loop variable keeps the name massProp, but here it iterates the
                            // VolumeComposition columns.
                            foreach (IAfamPropertyInstance massProp in
                                assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
                            {

                                string comp = massProp.Parameter.StringValue;

                                if (!petroleumComps.Contains(comp))
                                    continue;

                                IAfamComponent afamComp = _compTable.FindComponent(comp);

                                if (afamComp == null)
                                    continue;



                                if (afamComp.HysysID < 19999)
                                {
                                    string piona = afamComp.HysysDisplayName;
                                    int i = assay.MicroCuts.Properties.IndexOf(massProp);
                                    if (assay.MicroCuts[cutIndex, i] == null ||
                                        assay.MicroCuts[cutIndex, i].VType == AfamValueType.Empty ||
                                        assay.MicroCuts[cutIndex, i].ValueSI == FEMPTY)
                                        continue;
                                    else
                                    {
                                        double val = assay.MicroCuts[cutIndex, i].ValueSI;
                                        // sum2 is the total volume fraction of contributing pure
                                        // components in this cut and becomes their weight in the
                                        // outer blend.
                                        sum2 += val;

                                        
                                        if (assay.PureUserValues.ContainsKey(prop.Name)
                                            && assay.PureUserValues[prop.Name].ContainsKey(piona))
                                        {
                                            {
                                                double val2 = assay.PureUserValues[prop.Name][piona];
                                                solidProp.Add(val);
                                                liquidProp.Add(val2);

                                            }
                                        }
                                        else
                                        {
                                            solidProp.Add(val);
                                            liquidProp.Add(FEMPTY);

                                        }

                                    }
                                }
                            }

                            // Normalises the volume weights to sum2, in the same way as in the
                            // mass case.
                            for (int p = 0; p < solidProp.Count; p++)
                                solidProp[p] = solidProp[p] / sum2;

                            // useBulkMass starts false and is set here from UseEmpty, so the
                            // volume case honours the same flag as the mass case.
                            useBulkMass = prop.UseEmpty == 1;

                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    mixVal = BlendUserRuleA(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    mixVal = BlendUserRuleB(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    mixVal = BlendUserRuleC(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    mixVal = BlendUserRuleD(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    mixVal = BlendUserRuleE(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }




                            double val3 = pv.ValueSI;

                            List<double> lhs = new List<double>();
                            List<double> rhs = new List<double>();


                            // Outer blend inputs: the pure-group value with weight sum2 and the
                            // old cut value with weight 1 - sum2.
                            lhs.Add(mixVal);
                            lhs.Add(val3);

                            rhs.Add(sum2);
                            rhs.Add(1 - sum2);

                            double newPropMix = FEMPTY;

                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    newPropMix = BlendUserRuleA(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    newPropMix = BlendUserRuleB(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    newPropMix = BlendUserRuleC(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    newPropMix = BlendUserRuleD(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    newPropMix = BlendUserRuleE(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }




                            // The volume-blended result replaces the cut's value.
                            pv.SetValueSI(newPropMix,false);

                        }








                        /*************** mole blend ************************************************* */


                        if (prop.BlendingMethod == "MoleBlend")

                        {
                            // Mole blending repeats the two-stage scheme with MoleComposition
                            // fractions and sum3 as the pure-group total.
                            double mixVal = 0;
                            bool useBulkMass = false;
                            double sum3 = 0;
                            List<double> solidProp = new List<double>();
                            List<double> liquidProp = new List<double>();



                            // The loop variable is still named massProp but iterates the
                            // MoleComposition columns.
                            foreach (IAfamPropertyInstance massProp in
                                assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition"))
                            {

                                string comp = massProp.Parameter.StringValue;

                                if (!petroleumComps.Contains(comp))
                                    continue;

                                IAfamComponent afamComp = _compTable.FindComponent(comp);

                                if (afamComp == null)
                                    continue;



                                if (afamComp.HysysID < 19999)
                                {
                                    string piona = afamComp.HysysDisplayName;
                                    int i = assay.MicroCuts.Properties.IndexOf(massProp);
                                    if (assay.MicroCuts[cutIndex, i] == null ||
                                        assay.MicroCuts[cutIndex, i].VType == AfamValueType.Empty ||
                                        assay.MicroCuts[cutIndex, i].ValueSI == FEMPTY)
                                        continue;
                                    else
                                    {
                                        double val = assay.MicroCuts[cutIndex, i].ValueSI;
                                        // sum3 totals the mole fractions of contributing pure
                                        // components; it feeds both the normalisation and the
                                        // outer weight 1 - sum3.
                                        sum3 += val;

                                        
                                        if (assay.PureUserValues.ContainsKey(prop.Name)
                                            && assay.PureUserValues[prop.Name].ContainsKey(piona))
                                        {
                                            {
                                                double val2 = assay.PureUserValues[prop.Name][piona];
                                                solidProp.Add(val);
                                                liquidProp.Add(val2);

                                            }
                                        }
                                        else
                                        {
                                            solidProp.Add(val);
                                            liquidProp.Add(FEMPTY);

                                        }

                                    }
                                }
                            }

                            // Normalises the mole weights so that the inner blend sees fractions
                            // of the pure group only.
                            for (int p = 0; p < solidProp.Count; p++)
                                solidProp[p] = solidProp[p] / sum3;

                            useBulkMass = prop.UseEmpty == 1;

                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    mixVal = BlendUserRuleA(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    mixVal = BlendUserRuleB(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    mixVal = BlendUserRuleC(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    mixVal = BlendUserRuleD(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    mixVal = BlendUserRuleE(liquidProp.ToArray(), solidProp.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }




                            double val3 = pv.ValueSI;

                            List<double> lhs = new List<double>();
                            List<double> rhs = new List<double>();


                            // Outer blend: pure-group value weighted by sum3 and the existing cut
                            // value by 1 - sum3.
                            lhs.Add(mixVal);
                            lhs.Add(val3);

                            rhs.Add(sum3);
                            rhs.Add(1 - sum3);

                            double newPropMix = FEMPTY;

                            switch (prop.MixingEquation)
                            {
                                case 1:
                                    newPropMix = BlendUserRuleA(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 2:
                                    newPropMix = BlendUserRuleB(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 3:
                                    newPropMix = BlendUserRuleC(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 4:
                                    newPropMix = BlendUserRuleD(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;

                                case 5:
                                    newPropMix = BlendUserRuleE(lhs.ToArray(), rhs.ToArray(), 0, prop.MixingParams, useBulkMass);
                                    break;
                            }




                            // The mole-blended result replaces the cut's value.
                            pv.SetValueSI(newPropMix,false);

                        }











                    }


                }

            }

        }


        /// <summary>
        /// Computes the kinematic viscosity of one cut for each KinematicViscosity column. It
        /// volume-averages per-component values from GetCompViscIdx over the pure components that
        /// have one, then mixes that average with the cut's existing value by the pure volume
        /// fraction. The three loops over KinematicViscosity instances rely on the same enumeration
        /// order, because position i pairs each instance with its accumulator slot.
        /// </summary>
        public void PureViscosityCutValue(IAfamAssay assay, int cutIndex)
        {
            // One accumulator slot per viscosity column; nVisc = 0 makes every later loop a no-op.
            int nVisc = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity").Count();

            // sumLiquidVisc accumulates volume fraction times component value.
            // sumLiquidViscCompnUsed accumulates the volume fraction of components for which
            // GetCompViscIdx returned FEMPTY.
            List<double> sumLiquidVisc = new List<double>(nVisc);
            List<double> sumLiquidViscCompnUsed = new List<double>(nVisc);
            for (int i = 0; i < nVisc; i++)
            {
                sumLiquidVisc.Add(0);
                sumLiquidViscCompnUsed.Add(0);
            }

            double volumeFraction = 0;

            foreach (IAfamPropertyInstance volumeProp in
                assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {

                int j  = assay.MicroCuts.Properties.IndexOf(volumeProp);
                string comp = volumeProp.Parameter.StringValue;

                if (!petroleumComps.Contains(comp))
                    continue;

                // Components are resolved through ComponentList here, while PureUserProps uses
                // _compTable.
                IAfamComponent afamComp = ComponentList.FindComponent(comp);

                if (afamComp == null)
                    continue;



                if (afamComp.HysysID < 19999)
                {
                    // A missing, Empty or FEMPTY volume cell means the component is not present in
                    // this cut and adds nothing to volumeFraction.
                    if (assay.MicroCuts[cutIndex, j] == null ||
                        assay.MicroCuts[cutIndex, j].VType == AfamValueType.Empty ||
                        assay.MicroCuts[cutIndex, j].ValueSI == FEMPTY)
                        continue;
                    else
                    {
                        double compVal = assay.MicroCuts[cutIndex, j].ValueSI;
                        int i = 0;
                        // Each viscosity column carries its own parameter value, and the component
                        // value is fetched at that parameter, so each column can get a different
                        // result.
                        foreach (IAfamPropertyInstance viscProp in
                            assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity"))
                        {
                            double viscValue = viscProp.Parameter.ValueSI;
                            double convertedCompValue = GetCompViscIdx(afamComp, viscValue);
                            // When the component has no value for this column, its volume is
                            // recorded as missing for this column only, and i still advances to
                            // keep the slots aligned.
                            if (convertedCompValue == FEMPTY)
                            {
                                sumLiquidViscCompnUsed[i] += compVal;
                                i++;
                                continue;
                            }
                            sumLiquidVisc[i] = sumLiquidVisc[i] + (compVal * convertedCompValue);
                            i++;

                        }

                        // volumeFraction is the total volume of contributing pure components,
                        // counted once per component whatever the per-column outcome.
                        volumeFraction += compVal;
                    }
                }
            }

            int ind = 0;
            foreach (IAfamPropertyInstance viscProp in
                assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {

                // The average divides by the volume that actually had values. For example, 0.2 at
                // value 1.5 plus 0.1 missing gives 0.3 / (0.3 - 0.1) = 1.5. If less than 0.001 of
                // volume had values, the column gets FEMPTY.
                if (Math.Abs(volumeFraction - sumLiquidViscCompnUsed[ind]) < 0.001)
                    sumLiquidVisc[ind] = FEMPTY;
                else
                    sumLiquidVisc[ind] = sumLiquidVisc[ind] / (volumeFraction - sumLiquidViscCompnUsed[ind]);


                ind++;
            }
            // The index is reset so the write-back loop walks the columns in the same order as the
            // averages.
            ind = 0;

            foreach (IAfamPropertyInstance viscProp in
                assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {
                    int j = assay.MicroCuts.Properties.IndexOf(viscProp);
                    IAfamPropertyValue pv = assay.MicroCuts[cutIndex, j];
                    if (pv == null)
                        pv = assay.MicroCuts.CreateAt(cutIndex, j);
                    double val = sumLiquidVisc[ind];
                    // An empty target cell takes the pure average directly, even when that average
                    // is FEMPTY.
                    if (pv.VType == AfamValueType.Empty || pv.ValueSI == FEMPTY)
                        pv.SetValueSI(val, false);
                    else
                    {
                        // With no pure average, an existing value is kept unless the pure
                        // components make up all but less than 0.001 of the cut, in which case
                        // FEMPTY replaces it.
                        if (val == FEMPTY)
                        {
                            if (1 - volumeFraction < 0.001)
                            {
                                pv.SetValueSI(val, false);
                            }
                            ind++;
                            continue;
                        }
                        double oldVal = pv.ValueSI;
                        // Linear mix by pure volume fraction, the same as avg*vf + old*(1 - vf).
                        // For example, avg 2, old 4 and vf 0.25 give (2 - 4)*0.25 + 4 = 3.5.
                        val = (sumLiquidVisc[ind] - oldVal) * (volumeFraction) + oldVal;
                        pv.SetValueSI(val, false);
                    }
                    ind++;

            }

        }

        /// <summary>
        /// Runs the viscosity calculation for each pure micro-cut from 0 through _pureIndex
        /// inclusive.
        /// </summary>
        public void PureViscosity(IAfamAssay assay)
        {
            for (int cutIndex = 0; cutIndex <= _pureIndex; cutIndex++)
            {
                PureViscosityCutValue(assay, cutIndex);
            }
        }
            #endregion

            #region "Convert from Petroleum to Index values"

            /// <summary>
            /// Maps a property value to a blending index. FEMPTY and unrecognised property names
            /// both return FEMPTY.
            /// </summary>
            public double ConvertToIndex(double val, string prop)
        {

            // The empty marker passes through unchanged, so callers can convert whole columns
            // without pre-filtering.
            if (val == FEMPTY) return FEMPTY;

            switch (prop)
            {
                // Converts Celsius to Fahrenheit and then takes exp(0.035*F). For example, 0 °C
                // gives 32 °F and exp(1.12), about 3.06.
                case "CloudPoint":
                    double tf = (val * 1.8) + 32;
                    double cl = (Math.Exp(0.035 * tf));
                    return cl;

                // Converts to kelvin, scales by 1.8 to Rankine, and raises to -1/0.6 (about
                // -1.667), so a higher flash point gives a smaller index.
                case "FlashPoint":
                    double tk = val + 273.15;
                    double fl = Math.Pow(tk * 1.8, -1.0/0.6);
                    return fl;

                // The same Fahrenheit conversion as cloud point, with a coefficient of 0.03
                // instead of 0.035.
                case "PourPoint":
                    tf = (val * 1.8) + 32;
                    double po = (Math.Exp(0.03 * tf));
                    return po;

                // Multiplies by 0.145, the kPa-to-psi factor, and raises the result to the power
                // 1.25.
                case "RVP":
                    double rv = Math.Pow(val * 0.145, 1.25);
                    return rv;

                // The index is the reciprocal of the smoke point, so val = 0 divides by zero in
                // floating point.
                case "SmokePt":
                    double sm = 1.0 / val;
                    return sm;

                // ln(ln(val + 0.8)); the outer log is finite only when val + 0.8 is greater than
                // 1, that is, when val is greater than 0.2.
                case "KinematicViscosity":
                    double Vb = Math.Log(Math.Log(val + 0.8, Math.E), Math.E);
                    return Vb;

            }




            // Property names without a case fall through to FEMPTY rather than throwing.
            return FEMPTY;

        }

        #endregion

        #region "Convert from Index to Petroleum values"

        /// <summary>
        /// Inverse of ConvertToIndex: maps a blending index back to a property value. Each case
        /// undoes the matching forward formula, and FEMPTY or an unknown name returns FEMPTY.
        /// </summary>
        public double ConvertFromIndex(double idx, string prop)
        {

            // FEMPTY passes through so empty blend results stay empty after conversion.
            if (idx == FEMPTY) return FEMPTY;
            switch (prop)
            {
                // ln(idx)/0.035 recovers Fahrenheit, which is then converted to Celsius. For
                // example, about 3.06 gives 32 °F and then 0 °C.
                case "CloudPoint":
                    double val = Math.Log(idx) / 0.035;
                    val = (val - 32) / 1.8;
                    return val;

                // idx^(-0.6) undoes the -1/0.6 power to give Rankine; dividing by 1.8 gives
                // kelvin, and subtracting 273.15 gives Celsius.
                case "FlashPoint":
                    val = Math.Pow(idx, -0.6) / 1.8;
                    val = val - 273.15;
                    return val;

                // Inverse of the pour-point index, using the same 0.03 coefficient as the forward
                // case.
                case "PourPoint":
                    val = Math.Log(idx) / 0.03;
                    val = (val - 32) / 1.8;
                    return val;

                // The power 0.8 undoes the forward power 1.25, and dividing by 0.145 reverses the
                // pressure scaling.
                case "RVP":
                    val = Math.Pow(idx, 0.8) / 0.145;
                    return val;

                // The reciprocal is its own inverse, so smoke point uses the same formula in both
                // directions.
                case "SmokePt":
                    val = 1.0 / idx;
                    return val;

                // exp(exp(idx)) - 0.8 reverses the double logarithm of the forward case.
                case "KinematicViscosity":
                    val = Math.Exp(Math.Exp(idx)) - 0.8;
                    return val;


            }
            return FEMPTY;

        }

        #endregion

        #region "Recut the property using Mixing EQ"

        /// <summary>
        /// Computes one property over a cut's temperature range from the molecular model, or over
        /// IBP..FBP when cut is null. It rebuilds _myMolModelAssay on every call and falls back to
        /// ReCutProperty when the model yields FEMPTY.
        /// </summary>
        public double ReCutPropertyMC(IAfamAssay assay, IAfamPropertyInstance property,
                                        IAfamCutDescription cut)
        {
            


            // Without mass fractions no molecular model can be built, so FEMPTY is returned
            // immediately and no fallback is tried.
            if (assay.MolChar.MassFrac == null)
                return FEMPTY;

            string region = String.Empty;
            string country = String.Empty;
            string well = String.Empty;
            string name = "Default";
            // Library assays use empty descriptive fields and the name "Default"; all other assays
            // pass their own region, country, well and name into the model.
            if (assay.AssayType != AfamAssayType.LIBRARY)
            {
                region = assay.Description.Region;
                country = assay.Description.Country;
                well = assay.Description.Well;
                name = assay.Name;
            }

            // Replaces the shared model field; any later use of _myMolModelAssay sees the model
            // built for this assay.
            _myMolModelAssay = new MolModelAssay(assay, this, region, country, well, name, assay.MolChar.MassFrac);

            bool fineTuneUseGC = true;

            // Fine-tuning runs only when requested and when AdjTb is still null, so an assay that
            // already has adjusted boiling points is not tuned again by this path.
            if (assay.MCFineTune && assay.MolChar.AdjTb == null)
            {

                bool[] useVISC;
                double[] visc20Val;
                bool useVisc99;
                bool useWaterFreeDens;
                // useVisc99 and useWaterFreeDens are read out but not used here; useVISC and
                // visc20Val feed the fit data.
                GetMolFitFromAssay(assay, out useVisc99, out useWaterFreeDens, out useVISC, out visc20Val);
                List<CutFitData> cfd = GetCutFitDataFromAssay(assay, useVISC);
                AssayFitData afd = new AssayFitData(this._myMolModelAssay, cfd, visc20Val, assay);
                afd.FineTuneWithGC(_myMolModelAssay, this, assay, fineTuneUseGC);

            }

            double res = FEMPTY;
            // A null cut means the whole range from IBP to FBP.
            double lowTemp = (cut is null) ? IBP : cut.LowerTemperature.ValueSI;
            double highTemp = (cut is null) ? FBP : cut.UpperTemperature.ValueSI;


            // The molecular evaluation comes first; FEMPTY from it triggers the conventional recut
            // over the same cut.
            res = EvaluatePropMC(property, lowTemp, highTemp);
            if (res == FEMPTY)
            {
                res = ReCutProperty(assay, property, cut);
            }


            return res;
        }


        /// <summary>
        /// Fills every cell of a cuts-by-properties table from the molecular model, using the same
        /// model setup and fine-tuning as ReCutPropertyMC. This setup duplicates that method's, so
        /// both should be changed together.
        /// </summary>
        public void RecutTableMC(IAfamAssay assay, IAfamPropertiesForCutsTable table)
        {

            // Without mass fractions the table is left untouched.
            if (assay.MolChar.MassFrac == null)
                return;

            string region = String.Empty;
            string country = String.Empty;
            string well = String.Empty;
            string name = "Default";
            if (assay.AssayType != AfamAssayType.LIBRARY)
            {
                region = assay.Description.Region;
                country = assay.Description.Country;
                well = assay.Description.Well;
                name = assay.Name;
            }

            _myMolModelAssay = new MolModelAssay(assay, this, region, country, well, name, assay.MolChar.MassFrac);

            bool fineTuneUseGC = true;

            if (assay.MCFineTune && assay.MolChar.AdjTb == null)
            {
               
               bool[] useVISC;
                double[] visc20Val;
                bool useVisc99;
                bool useWaterFreeDens;
                GetMolFitFromAssay(assay, out useVisc99, out useWaterFreeDens, out useVISC, out visc20Val);
                List<CutFitData> cfd = GetCutFitDataFromAssay(assay, useVISC);
                AssayFitData afd = new AssayFitData(this._myMolModelAssay, cfd, visc20Val, assay);
                afd.FineTuneWithGC(_myMolModelAssay, this, assay, fineTuneUseGC);

            }


            // Row i and column j come from the table's own index lookups, so results land in the
            // positions matching the cut and property descriptions.
            foreach (IAfamCutDescription cutResult in table.Cuts.Cuts)
            {
                int i = table.Cuts.IndexOf(cutResult);
                double lowTemp = cutResult.LowerTemperature.ValueSI;
                double highTemp = cutResult.UpperTemperature.ValueSI;


                foreach (IAfamPropertyInstance prop in table.Properties.PropertyInstances)
                {
                    int j = table.Properties.IndexOf(prop);


                    // Each cell tries the molecular model first and falls back to ReCutProperty
                    // when the result is FEMPTY; the result is stored even if the fallback is also
                    // FEMPTY.
                    double res = EvaluatePropMC(prop, lowTemp, highTemp);
                    if (res == FEMPTY)
                        res = ReCutProperty(assay, prop, cutResult);


                    // A missing cell is created before it is written; an existing cell is
                    // overwritten in place.
                    if (table[i, j] == null)
                    {
                        IAfamPropertyValue pv = table.CreateAt(i, j);
                        pv.SetValueSI(res, false);
                    }
                    else
                        table[i, j].SetValueSI(res, false);


                }
            }




        }



        #endregion
    }
}

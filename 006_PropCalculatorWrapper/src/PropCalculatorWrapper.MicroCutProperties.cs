/*
 * Maps property and yield data onto an assay's micro cuts. Property values known at a set of
 * boiling temperatures are spline-interpolated onto the micro-cut temperatures and clamped to the
 * property's lower and upper limits by CorrectExtrapolation. For properties with a temperature
 * range, cuts outside RangeMin..RangeMax are filled by DoExtrapolation using the property's
 * Linear, Spline, Fixed or None setting. Results go into the assay's micro-cut grid, which is
 * indexed by cut and property column, and the public Call methods then trigger user-value
 * filtering and re-evaluation of dependent properties. The yield routines turn a distillation
 * curve into per-cut fractions through the Blend_ routines and write them as percentages, and one
 * variant folds light ends into the first cut. Extrapolated low and high values are recorded per
 * property name in static dictionaries shared by all instances.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
         /// <summary>
         /// Builds centroid temperatures in °C from the assay's CentroidBoilTemp values,
         /// interpolates newPropVals (given at the temperatures in bt) onto them through
         /// GetMicroCutProperty, and writes one value per cut into the property's column. If the
         /// interpolation returns nothing, which happens with fewer than three points, the assay is
         /// left unchanged.
         /// </summary>
         private void PopulateMicroCutPropertyWithGivenValues(IAfamAssay assay, List<double> bt, double[] newPropVals, string propName, bool isUser = false)
        {
            try
            {
                // convert boilpoint unit from K to degC
                double[] centroidboilpointarray = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                // Holds one entry per micro cut, so GetAfamProps must return at least as many
                // values as there are cuts.
                List<double> centroidboilpoint = new List<double>();
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    // Converts Kelvin to Celsius, e.g. 373.15 K becomes 100 °C, so the centroids
                    // are on the same scale as bt.
                    centroidboilpoint.Add(centroidboilpointarray[i] - 273.15);
                }
                if (propName == "MolecularWeight")
                {
                    // For MolecularWeight only, the first cut's centroid is replaced by the fixed
                    // value -0.502 °C before interpolation.
                    centroidboilpoint[0] = -0.502;
                }

                // Copies the array into a list because GetMicroCutProperty takes List<double>
                // arguments.
                List<double> newProps = new List<double>();
                foreach(double item in newPropVals)
                newProps.Add(item);
                List<double> microcutsprop = new List<double>();
                GetMicroCutProperty(bt, newProps, centroidboilpoint, microcutsprop,
                                    propName, assay);
                // An empty result means GetMicroCutProperty returned early, and no property
                // instance is created or written in that case.
                if (microcutsprop.Count > 0)
                {
                    // find existing instance
                    IEnumerable<IAfamPropertyInstance> instances = assay.MicroCuts.Properties
                                                                        .PropertyInstancesForProperty(propName);

                    int assaypropIndex;
                    if (instances.Count() > 0)
                    {
                        // The position of the first matching instance in the Properties collection
                        // is the column index used in MicroCuts[cut, column].
                        assaypropIndex = assay.MicroCuts.Properties.IndexOf(instances.First());
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            // Cuts at or below _pureIndex are kept unless isUser is set. For
                            // example, with _pureIndex = 2 and 10 cuts, only cuts 3 to 9 are
                            // written.
                            if (i > _pureIndex || isUser)
                            {
                                IAfamPropertyValue value = assay.MicroCuts[i, assaypropIndex];
                                // A cell may not exist yet in an existing column, so it is created
                                // before the value is set.
                                if (value == null)
                                    value = assay.MicroCuts.CreateAt(i, assaypropIndex);
                                value.SetValueSI(microcutsprop[i], false);
                            }
                        }
                    }
                    // if instance does not exist, add corresponding property instance
                    else
                    {
                        IAfamPropertyInstance property = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
                        assaypropIndex = assay.MicroCuts.Properties.IndexOf(instances.First());
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            // In a new column, cells up to _pureIndex are never created, whatever
                            // isUser says.
                            if (i <= _pureIndex)
                                continue;
                            IAfamPropertyValue value = assay.MicroCuts.CreateAt(i, assaypropIndex);
                            value.SetValueSI(microcutsprop[i], false);
                        }
                    }
                    // we don't necessarily recut light ends
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Writes precomputed per-cut values into the property's column with no interpolation. When
        /// the list is non-empty it must have an entry for every cut index beyond _pureIndex. Cuts
        /// at or below _pureIndex are always skipped, and an empty list leaves the assay unchanged.
        /// </summary>
        private void PopulateMicroCutPropertyDirectly(IAfamAssay assay, List<double> microcutsprop, string propName)
        {
            try
            {
                if (microcutsprop.Count > 0)
                {
                    // find existing instance
                    IEnumerable<IAfamPropertyInstance> instances = assay.MicroCuts.Properties
                                                                        .PropertyInstancesForProperty(propName);

                    int assaypropIndex;
                    if (instances.Count() > 0)
                    {
                        assaypropIndex = assay.MicroCuts.Properties.IndexOf(instances.First());
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            // Unlike the interpolating variant, there is no isUser override here,
                            // so the cuts up to _pureIndex keep their current values.
                            if (i <= _pureIndex)
                                continue;
                            IAfamPropertyValue value = assay.MicroCuts[i, assaypropIndex];
                            if (value == null)
                                value = assay.MicroCuts.CreateAt(i, assaypropIndex);
                            value.SetValueSI(microcutsprop[i], false);
                        }
                    }
                    // if instance does not exist, add corresponding property instance
                    else
                    {
                        IAfamPropertyInstance property = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
                        assaypropIndex = assay.MicroCuts.Properties.IndexOf(instances.First());
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            if (i <= _pureIndex)
                                continue;
                            IAfamPropertyValue value = assay.MicroCuts.CreateAt(i, assaypropIndex);
                            value.SetValueSI(microcutsprop[i], false);
                        }
                    }
                    // we don't necessarily recut light ends
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs three steps in order: interpolate and write the property, reapply user-entered
        /// values for it, then re-evaluate the properties derived from it. Re-evaluation comes last
        /// so that dependents are computed from the values left after user input has been applied.
        /// </summary>
        public void CallGetMicroCutProperty(IAfamAssay assay, List<double> midTList, double[] newPropVals, string propName)
        {
            try
            {
                PopulateMicroCutPropertyWithGivenValues(assay, midTList, newPropVals, propName);
         
                // apply user input value while recalculating
                FilterUserPropByName(assay, propName);

                // re-evaluate dependent values (GasLiquidDensity -> CutYieldbyWt ...) 
                ReEvaluatePropertyValues(assay, propName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clamps the supplied values to the property's limits and then writes them per cut. The
        /// caller's list is modified in place by the clamping step.
        /// </summary>
        public void CallPutMicroCutProperty(IAfamAssay assay, List<double> microcutsprop, string propName)
        {
            try
            {
                // Must run before populating, because PopulateMicroCutPropertyDirectly writes
                // whatever the list holds at that point.
                CorrectExtrapolationForProperty(propName, microcutsprop);
                PopulateMicroCutPropertyDirectly(assay, microcutsprop, propName);

                // re-evaluate dependent values ( GasLiquidDensity <- LiquidDensity for planning ...) 
                ReEvaluatePropertyValues(assay, propName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clamps a per-cut value list to the limits of the property found by name in _propTable.
        /// It works on a stack copy and runs CorrectExtrapolation twice: first with boundaries
        /// found by scanning the original list from the ends inward, then with boundaries found by
        /// scanning the corrected copy in the opposite directions, which covers profiles that rise
        /// or fall with temperature. Corrected values are copied back only where the original entry
        /// is not FEMPTY.
        /// </summary>
        public unsafe void CorrectExtrapolationForProperty(string propName, List<double> microcutsprop)
        {
            IAfamProperty property = _propTable.Find(propName);
            double lowerlimit = property.LowerLimit;
            double upperlimit = property.UpperLimit;
            int inpLower = 0;
            int inpUpper = 0;
            int i = 0;
            double* yTemp = stackalloc double[microcutsprop.Count];
            for (i = 0; i < microcutsprop.Count; i++)
                yTemp[i] = microcutsprop[i];

            // low side
            for (i = 0; i < microcutsprop.Count; i++)
            {
                // inpLower becomes the first index whose value reaches the lower limit, or Count
                // if none does. For example, [0.5, 0.8, 1.2] with a lower limit of 1.0 gives 2.
                if (microcutsprop[i] >= lowerlimit)
                {
                    break;
                }
            }
            inpLower = i;

            for (i = (microcutsprop.Count - 1); i >= 0; i--)
            {
                // inpUpper becomes the last index whose value is at or below the upper limit, or
                // -1 if none is.
                if (microcutsprop[i] <= upperlimit)
                {
                    break;
                }
            }
            inpUpper = i;
            CorrectExtrapolation(yTemp, inpLower, inpUpper, microcutsprop.Count, lowerlimit, upperlimit);

            // high side
            for (i = (microcutsprop.Count - 1); i >= 0; i--)
            {
                // This pass scans the corrected copy from the end for the lower limit and from the
                // start for the upper limit, the mirror of the first pass. If no value qualifies,
                // the results are -1 and Count.
                if (yTemp[i] >= lowerlimit)
                {
                    break;
                }
            }
            inpLower = i;

            for (i = 0; i < microcutsprop.Count; i++)
            {
                if (yTemp[i] <= upperlimit)
                {
                    break;
                }
            }
            inpUpper = i;
            CorrectExtrapolation(yTemp, inpLower, inpUpper, microcutsprop.Count, lowerlimit, upperlimit);

            for (i = 0; i < microcutsprop.Count; i++)
            {
                // skip empty cuts
                if (microcutsprop[i] != FEMPTY) microcutsprop[i] = yTemp[i];
            }
        }
        /// <summary>
        /// Resolves the property instance for propName, creating one if the micro-cut grid has
        /// none, and delegates to the instance-based overload. With fewer than three values or
        /// three target temperatures, microcutsprop is left untouched.
        /// </summary>
        private static void GetMicroCutProperty(List<double> bt, List<double> propvalue,
                                                List<double> midtemp, List<double> microcutsprop,
                                                string propName, IAfamAssay assay)
        {
            if (propvalue.Count < 3 ||
                midtemp.Count < 3)
                return;

            // Find specific PropertyInstance
            IEnumerable<IAfamPropertyInstance> instances = assay.MicroCuts.Properties
                                                                .PropertyInstancesForProperty(propName);
            IAfamPropertyInstance api = null;
            if (instances.Any())
                api = instances.First();
            else
                api = assay.MicroCuts.Properties.CreatePropertyInstance(propName);

            GetMicroCutProperty(bt, propvalue, midtemp, microcutsprop, api, assay);
        }

        ///<summary>
        /// Extrapolates the properties to micro cuts using spline interpolation
        //target micro cut temperatures - midtemp
        //BP Temperature - bt
        //Property Value - propvalue
        //<returns>Interpolation of property values corresponding to M microcut temperatures given N discrete BP temperatures and corresponding N property values</returns>
        /// </summary>
        unsafe private static void GetMicroCutProperty(List<double> bt, List<double> propvalue,
                                                       List<double> midtemp, List<double> microcutsprop,
                                                       IAfamPropertyInstance api, IAfamAssay assay)
        {
            // At least three property values and three target temperatures are required, and
            // otherwise microcutsprop is left unchanged.
            if (propvalue.Count < 3 ||
               midtemp.Count < 3)
                return;

            bool blend = true;

            // For Straight and Falling gradients, the values are put in boiling-temperature order
            // and compared against their sorted orders to check whether they are monotonic.
            if (api.Property.Gradient == AfamGradientType.Straight || 
                api.Property.Gradient == AfamGradientType.Falling)
            {
                SortedList _slBt = new SortedList();
                for (int j = 0; j < bt.Count; j++)
                {
                    // SortedList rejects duplicate keys, so for repeated temperatures only the
                    // first value is kept.
                    if (!_slBt.ContainsKey(bt[j]))
                        _slBt.Add(bt[j], propvalue[j]);
                }
                List<double> _rawList = new List<double>();
                List<double> sortedAsc = new List<double>();
                List<double> sortedReverseAsc = new List<double>();
                for (int j = 0; j < _slBt.Count; j++)
                {
                    // GetKey(j) walks the keys in ascending order, so _rawList holds the values
                    // ordered by temperature.
                    double k = (double)_slBt.GetKey(j);
                    double v = (double)_slBt[k];
                    _rawList.Add(v);
                    sortedAsc.Add(v);
                    sortedReverseAsc.Add(v);
                }
                sortedAsc.Sort();
                Sorter s = new Sorter();
                sortedReverseAsc.Sort(s);

                // _rawList matches sortedAsc only when the values never decrease with temperature.
                // For example, temperatures 300, 350 and 400 with values 0.7, 0.8 and 0.9 match.
                if (_rawList.SequenceEqual(sortedAsc) && api.Property.Gradient == AfamGradientType.Straight)
                    blend = true;
                else if (_rawList.SequenceEqual(sortedReverseAsc) && api.Property.Gradient == AfamGradientType.Falling)
                    blend = true;
                
            }

            // The spline routines take raw pointers, so every list is copied into stack buffers
            // sized by its own count.
            double* midT = stackalloc double[midtemp.Count];
            for (int i = 0; i < midtemp.Count; i++)
                midT[i] = midtemp[i];

            double* value = stackalloc double[propvalue.Count];
            for (int i = 0; i < propvalue.Count; i++)
                value[i] = propvalue[i];

            double* BT = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++)
                BT[i] = bt[i];

            double* yTemp = stackalloc double[midtemp.Count];
            // Both routines take the number of known points, their temperatures and values, then
            // the number of targets, the target temperatures and the output buffer, which receives
            // one value per target.
            if (blend)
                Blend_spline(bt.Count, BT, value, midtemp.Count, midT, yTemp);
            else
                Simple_spline(bt.Count, BT, value, midtemp.Count, midT, yTemp);

            List<double> mcprop = new List<double>();
            for (int i = 0; i < midtemp.Count; i++)
                mcprop.Add(yTemp[i]);

            // Limits come from the property definition, and the same two-pass clamping as in
            // CorrectExtrapolationForProperty is applied to the spline output.
            double lowerlimit = api.Property.LowerLimit;
            double upperlimit = api.Property.UpperLimit;
            int inpLower = 0;
            int inpUpper = 0;
            int i1 = 0;

            //correct extrapolation: low end - given properties are increasing or decreasing
            for (i1 = 0; i1 < midtemp.Count; i1++)
            {
                // inpLower becomes the first target index whose value reaches the lower limit, or
                // midtemp.Count if none does.
                if (yTemp[i1] >= lowerlimit)
                {
                    break;
                }
            }
            inpLower = i1;

            for (i1 = (midtemp.Count - 1); i1 >= 0; i1--)
            {
                if (yTemp[i1] <= upperlimit)
                {
                    break;
                }
            }

            inpUpper = i1;

            CorrectExtrapolation(yTemp, inpLower, inpUpper, midtemp.Count, lowerlimit, upperlimit);

            mcprop = new List<double>();
            for (int i = 0; i < midtemp.Count; i++)
                mcprop.Add(yTemp[i]);

            // The second pass scans the corrected buffer in the opposite directions so that a
            // falling profile is also clamped at both ends.
            for (i1 = (midtemp.Count - 1); i1 >= 0; i1--)
            {
                if (yTemp[i1] >= lowerlimit)
                {
                    break;
                }
            }

            inpLower = i1;

            for (i1 = 0; i1 < midtemp.Count; i1++)
            {
                if (yTemp[i1] <= upperlimit)
                {
                    break;
                }
            }
            inpUpper = i1;

            CorrectExtrapolation(yTemp, inpLower, inpUpper, midtemp.Count, lowerlimit, upperlimit);

            mcprop = new List<double>();
            for (int i = 0; i < midtemp.Count; i++)
                mcprop.Add(yTemp[i]);


        

            // Maps spline values onto cuts in order. cnt indexes yTemp, so midtemp must have an
            // entry for every micro cut. For temperature-ranged properties, only cuts lying fully
            // inside RangeMin..RangeMax take the spline value. The other cuts get FEMPTY and their
            // midpoint is queued as below or above the range.
            int cnt = 0;
            SortedList propsByTemp = new SortedList();
            SortedList propsByTemp2 = new SortedList();
            List<double> belowLimitTemps = new List<double>();
            List<double> aboveLimitTemps = new List<double>();
            bool hasEmpty = false;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                if (api.Property.RangeType == AfamPropertyRange.Temp)
                {
                    if (api.Property.RangeMin <= cut.LowerTemperature.ValueSI &&
                        cut.UpperTemperature.ValueSI <= api.Property.RangeMax)
                    {
                        microcutsprop.Add(yTemp[cnt]);
                        // The variable i is the cut's midpoint temperature here. key1 is RangeMin
                        // minus the midpoint, so for in-range cuts the largest key1 belongs to the
                        // cut nearest RangeMin. For example, with RangeMin 300 a cut from 310 to
                        // 330 gives key1 = -20.
                        double i = (cut.UpperTemperature.ValueSI + cut.LowerTemperature.ValueSI) / 2;
                        double key1 = api.Property.RangeMin - i;
                        double key2 = i - api.Property.RangeMax;
                        // SortedList.Add throws on a duplicate key, so two in-range cuts with the
                        // same midpoint would raise an exception here.
                        propsByTemp.Add(key1, yTemp[cnt]);
                        propsByTemp2.Add(key2, yTemp[cnt]);
                    }
                    else
                    {
                        hasEmpty = true;
                        microcutsprop.Add(PropCalculatorWrapper.FEMPTY);
                        // A cut that starts below RangeMin counts as below the range even if it
                        // straddles RangeMin. Otherwise it counts as above when its upper
                        // temperature exceeds RangeMax.
                        if (cut.LowerTemperature.ValueSI < api.Property.RangeMin)
                            belowLimitTemps.Add((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                        else if (api.Property.RangeMax < cut.UpperTemperature.ValueSI)
                            aboveLimitTemps.Add((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                    }
                }
                else
                    microcutsprop.Add(yTemp[cnt]);
                // Properties without a temperature range take every spline value, and cnt advances
                // for every cut.
                cnt++;
            }

            if (hasEmpty )
            {
                // DoExtrapolation is given 0 for the low side and 1 for the high side. Each call
                // returns one value per queued midpoint, or an empty list when fewer than three
                // midpoints were queued.
                List<double> microcutsproplow = DoExtrapolation(propsByTemp, api, 0, belowLimitTemps);
                List<double> microcutspropHigh = DoExtrapolation(propsByTemp2, api, 1, aboveLimitTemps);

                // cnt1 and cnt2 walk the low and high lists in cut order, so the k-th empty cut
                // below the range receives the k-th low value.
                int cnt1 = 0, cnt2 = 0;
                int cnt3 = 0;
                foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                {

                    if (api.Property.RangeType == AfamPropertyRange.Temp)
                    {
                        // The count checks guard against short or empty extrapolation lists, and
                        // cuts that find no value stay FEMPTY.
                        if (microcutsprop[cnt3] == PropCalculatorWrapper.FEMPTY &&
                            cut.LowerTemperature.ValueSI <= api.Property.RangeMin && microcutsproplow.Count > cnt1)
                        {
                            microcutsprop[cnt3] = microcutsproplow[cnt1];
                            cnt1++;
                        }
                        else if (microcutsprop[cnt3] == PropCalculatorWrapper.FEMPTY &&
                                 api.Property.RangeMax <= cut.UpperTemperature.ValueSI && microcutspropHigh.Count > cnt2)
                        {
                            microcutsprop[cnt3] = microcutspropHigh[cnt2];
                            cnt2++;
                        }
                    }
                    cnt3++;
                }
                // Records the extrapolated values per property name. A later call replaces the
                // stored list, while the NeedExtrapolateLow flag is only ever added once.
                if (microcutsproplow.Count > 0)
                {
                    string propName = api.Property.Name;
                    if (!NeedExtrapolateLow.ContainsKey(propName))
                        NeedExtrapolateLow.Add(propName, true);
                    if (!_extrapolatedLow.ContainsKey(propName))
                        _extrapolatedLow.Add(propName, microcutsproplow);
                    else
                        _extrapolatedLow[propName] = microcutsproplow;
                }
                if (microcutspropHigh.Count > 0)
                {
                    string propName = api.Property.Name;
                    if (!NeedExtrapolateHigh.ContainsKey(propName))
                        NeedExtrapolateHigh.Add(propName, true);
                    if (!_extrapolatedHigh.ContainsKey(propName))
                        _extrapolatedHigh.Add(propName, microcutspropHigh);
                    else
                        _extrapolatedHigh[propName] = microcutspropHigh;
                }
            }
        }

        /// <summary>
        /// Extrapolates values for midTemp from the in-range points stored in sl, whose keys are
        /// offsets from the range boundary. The points with the largest keys, which lie nearest the
        /// boundary, are used as anchors, and the boundary is added back to each key. LoOrHigh
        /// selects the RangeMin side and its settings when 0, and the RangeMax side when 1.
        /// </summary>
        public static unsafe List<double> DoExtrapolation(SortedList sl, IAfamPropertyInstance api, int LoOrHigh,
                                                          List<double> midTemp)
        {
            List<double> microcutsprop = new List<double>();
            try
            {
                // With fewer than three target temperatures an empty list is returned, and the
                // caller then leaves those cuts FEMPTY.
                if (midTemp.Count < 3) return microcutsprop;
                double lolimit = PropCalculatorWrapper.FEMPTY;
                double loAbvVal = PropCalculatorWrapper.FEMPTY;
                double hilimit = PropCalculatorWrapper.FEMPTY;
                double hiAbvVal = PropCalculatorWrapper.FEMPTY;

                double lolimit2 = PropCalculatorWrapper.FEMPTY;
                double hilimit2 = PropCalculatorWrapper.FEMPTY;

                // If sl is null or empty, every anchor keeps the FEMPTY sentinel.
                if (sl != null && sl.Count > 0)
                {
                    // The last key is the largest, i.e. the in-range point nearest the boundary,
                    // and its value is loAbvVal.
                    lolimit = (double)sl.GetKey(sl.Count - 1);
                    loAbvVal = (double)sl[lolimit];
                    if (LoOrHigh == 0)
                        lolimit = lolimit + api.Property.RangeMin;
                    else
                        lolimit = lolimit + api.Property.RangeMax;
                    if (sl.Count > 1)
                    {
                        // The second-largest key gives the next anchor, which is used by the
                        // Linear and Spline methods.
                        hilimit = (double)sl.GetKey(sl.Count - 2);
                        hiAbvVal = (double)sl[hilimit];
                        if (LoOrHigh == 0)
                            hilimit = hilimit + api.Property.RangeMin;
                        else
                            hilimit = hilimit + api.Property.RangeMax;
                        if (sl.Count > 2)
                        {
                            // For the third anchor, lolimit2 holds the position and hilimit2 holds
                            // the value at that key.
                            lolimit2 = (double)sl.GetKey(sl.Count - 3);
                            hilimit2 = (double)sl[lolimit2];
                            if (LoOrHigh == 0)
                                lolimit2 = lolimit2 + api.Property.RangeMin;
                            else
                                lolimit2 = lolimit2 + api.Property.RangeMax;
                        }
                    }
                }

                // Linear uses the two nearest anchors and evaluates Blend_Linear at every target
                // temperature.
                if ((LoOrHigh == 0 && api.Property.ExtrapolationBelowRange == "Linear") || 
                    (LoOrHigh == 1 && api.Property.ExtrapolationAboveRange == "Linear"))
                {
                    double* lowx = stackalloc double[2];
                    lowx[0] = hilimit;
                    lowx[1] = lolimit;
                    double* lowy = stackalloc double[2];
                    lowy[0] = hiAbvVal;
                    lowy[1] = loAbvVal;

                    double* lowT = stackalloc double[midTemp.Count];
                    for (int i = 0; i < midTemp.Count; i++)
                        lowT[i] = midTemp[i];
                    double* lowPropVal = stackalloc double[midTemp.Count];

                    Blend_Linear(2, lowx, lowy, midTemp.Count, lowT, lowPropVal);
                    for (int i = 0; i < midTemp.Count; i++)
                        microcutsprop.Add(lowPropVal[i]);
                }
                else if ((LoOrHigh == 0 && api.Property.ExtrapolationBelowRange == "Spline") ||
                         (LoOrHigh == 1 && api.Property.ExtrapolationAboveRange == "Spline"))
                {
                    // Spline uses the three nearest anchors, placed in ascending key order as
                    // lolimit2, hilimit, lolimit.
                    double* lowx = stackalloc double[3];
                    lowx[0] = lolimit2;
                    lowx[1] = hilimit;
                    lowx[2] = lolimit;

                    double* lowy = stackalloc double[3];
                    lowy[0] = hilimit2;
                    lowy[1] = hiAbvVal;
                    lowy[2] = loAbvVal;

                    double* lowT = stackalloc double[midTemp.Count];
                    for (int i = 0; i < midTemp.Count; i++)
                        lowT[i] = midTemp[i];
                    double* lowPropVal = stackalloc double[midTemp.Count];

                    Blend_spline(3, lowx, lowy, midTemp.Count, lowT, lowPropVal);
                    for (int i = 0; i < midTemp.Count; i++)
                        microcutsprop.Add(lowPropVal[i]);
                }
                else if ((LoOrHigh == 0 && api.Property.ExtrapolationBelowRange == "Fixed") ||
                         (LoOrHigh == 1 && api.Property.ExtrapolationAboveRange == "Fixed"))
                {
                    // Fixed returns the property's constant for that side, repeated once per
                    // target temperature.
                    if (LoOrHigh == 0)
                    {
                        for (int i = 0; i < midTemp.Count; i++)
                            microcutsprop.Add(api.Property.FixedValueBelowRange);
                    }
                    else
                    {
                        for (int i = 0; i < midTemp.Count; i++)
                            microcutsprop.Add(api.Property.FixedValueAboveRange);
                    }
                }
                else if ((LoOrHigh == 0 && api.Property.ExtrapolationBelowRange == "None") ||
                         (LoOrHigh == 1 && api.Property.ExtrapolationAboveRange == "None"))
                {
                    // None returns FEMPTY for every target. Any other setting string matches no
                    // branch and returns an empty list.
                    for (int i = 0; i < midTemp.Count; i++)
                        microcutsprop.Add(PropCalculatorWrapper.FEMPTY);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return microcutsprop;
        }

        /// <summary>
        /// Returns the StdLiquidDensity stored for the cut in the assay's merged raw data. It
        /// returns FEMPTY when that value has type None, and 0.0 when the property is absent or
        /// when reading the data throws, since the exception is swallowed.
        /// </summary>
        private static double GetStdDensityByCut(IAfamAssay assay, IAfamUnitValue uvc, IAfamCutDescription cut)
        {
            double l_lowTemp = cut.LowerTemperature.ValueSI;
            double l_hiTemp = cut.UpperTemperature.ValueSI;
            // IBP and FBP act as sentinel bounds and are replaced by the assay's actual initial
            // and final boiling points.
            if (l_lowTemp == IBP)
                l_lowTemp = assay.InitialBoilingPoint.ValueSI;
            if (l_hiTemp == FBP)
                l_hiTemp = assay.FinalBoilingPoint.ValueSI;
            double midTemp = (l_lowTemp + l_hiTemp) / 2.0;
            double stdDensity = 0.0;
            try
            {
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> propVal =
                    assay.MergedRawData.ValuesForCut(cut);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> prop in propVal)
                {
                    string loopStr = prop.Key.Property.Name;
                    if (loopStr.Equals("StdLiquidDensity"))
                    {
                        if (prop.Value.VType == AfamValueType.None)
                            stdDensity = FEMPTY;
                        else
                            stdDensity = prop.Value.ValueSI;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return stdDensity;
        }


        #region get micro cut properties from cut-base properties


        /// <summary>
        /// Returns early when bt or density is empty, or when midtemp is empty. Otherwise it
        /// appends one value per entry of bt to microcutsdensity.
        /// </summary>
        public static unsafe void GetMicroCutDensity(List<double> bt, List<double> density, 
                                             List<double> midtemp, List<double> microcutsdensity)
        {
            if (!(bt.Count != 0 && density.Count != 0) || midtemp.Count == 0)
                return;
            
            double* midT = stackalloc double[midtemp.Count];
            for (int i = 0; i < midtemp.Count; i++)
                midT[i] = midtemp[i];

            double* density2 = stackalloc double[density.Count];
            for (int i = 0; i < density.Count; i++)
                density2[i] = density[i];

            double* BT = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++)
                BT[i] = bt[i];

            double* yTemp = stackalloc double[bt.Count];
            // The spline is built from midtemp.Count points taken from midT and density2, so
            // density needs at least that many entries, and it is evaluated at the bt
            // temperatures.
            Simple_spline(midtemp.Count, midT, density2, bt.Count, BT, yTemp);
            for (int i = 0; i < bt.Count; i++)
                microcutsdensity.Add(yTemp[i]);
        }

        /// <summary>
        /// Converts a TBP cut-yield curve with the IBP/FBP clamping turned off.
        /// </summary>
        private void GetMicroCutYieldFromCutYield(IAfamAssay assay, List<double> bt,
                                                 bool byWt, bool byVol,
                                                 List<double> tbp, List<double> yield)
        {
            GetMicroCutYield(assay, bt, byWt, byVol, tbp, yield, "TBP", false);
        }

        /// <summary>
        /// Converts a distillation curve (tbp in °C with cumulative yield fractions) into a
        /// fraction per micro cut at the bt temperatures and writes it as a percentage. byWt
        /// selects the CutYieldByWt column, and otherwise CutYieldByVol is used whatever byVol
        /// says. Nothing is written when the column does not exist.
        /// </summary>
        private static unsafe void GetMicroCutYield(IAfamAssay assay,List<double> bt,
                                            bool byWt, bool byVol,
                                            List<double> tbp, List<double> yield, string Distype, bool checkTBP_IBPFBP = true)
        {
            if (!(bt.Count != 0 && tbp.Count != 0) || yield.Count == 0)
                return;

            // comp has bt.Count slots and CutsCount entries are read from it, so bt must have an
            // entry for every micro cut.
            double* comp = stackalloc double[bt.Count];

            // Both lists are sorted independently and in place, so the caller's lists change and
            // the pairs are matched by ascending order.
            tbp.Sort();
            yield.Sort();

            if (Distype == "TBP" & checkTBP_IBPFBP)
            {
                // Clamps the first yield up to IBPOption/100 and the last down to FBPOption/100.
                // For example, an IBPOption of 1 raises a first yield of 0.005 to 0.01.
                if (yield[0] < assay.IBPOption / 100.0)
                    yield[0] = assay.IBPOption / 100.0;
                if (yield[yield.Count - 1] > assay.FBPOption / 100)
                    yield[yield.Count - 1] = assay.FBPOption / 100;
            }

            double* tbpK = stackalloc double[tbp.Count];
            for (int i = 0; i < tbp.Count; i++)
                tbpK[i] = tbp[i] + 273.15;

            double* Yield = stackalloc double[yield.Count];
            for (int i = 0; i < yield.Count; i++)
                Yield[i] = yield[i];

            double* btK = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++)
                btK[i] = bt[i] + 273.15;

            int CutsCount = assay.MicroCuts.Cuts.Cuts.Count();

            
            // Selects the conversion for the curve type, and any unrecognised Distype falls back
            // to the TBP conversion.
            if(Distype == "TBP")
                Blend_GetCompFromTBP(tbpK, Yield, yield.Count, btK, comp, CutsCount); 
            else if(Distype == "D86")
                Blend_GetD86CompOption(yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else if(Distype == "D2887")
                Blend_GetD2887Comp( yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else if(Distype == "D1160")
                Blend_GetD1160Comp(yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else
                Blend_GetCompFromTBP(tbpK, Yield, yield.Count, btK, comp, CutsCount);

            IEnumerable<IAfamPropertyInstance> instancesyield = null;
            if (byWt)
                instancesyield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else
                instancesyield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
            if (instancesyield != null && instancesyield.Count() > 0)
            {
                int assaypropIndex = assay.MicroCuts.Properties.IndexOf(instancesyield.First());
                for (int i = 0; i < CutsCount; i++)
                {
                    // Any fraction above 0.9 is written as zero. Otherwise the value is scaled to
                    // a percentage, e.g. 0.035 becomes 3.5.
                    if (comp[i] > 0.9)
                        comp[i] = 0;
                    // Existing cells are assigned directly, so every cell in the yield column must
                    // already exist.
                    assay.MicroCuts[i, assaypropIndex].ValueSI = 100.0 * comp[i];
                }
            }
        }

        /// <summary>
        /// Same conversion, but light-end pure components take the place of the first bt
        /// temperature. Their fractions are added into pureComposition and summed into micro cut
        /// 0's yield. The TBP clamping always applies here.
        /// </summary>
        private static unsafe void GetMicroCutYield(IAfamAssay assay, List<double> bt,
              bool byWt, bool byVol,
              List<double> tbp, List<double> yield, 
              string Distype, List<Tuple<string, double>> sortedLightEnds, 
              List<double> pureComposition)
        {
            if (!(bt.Count != 0 && tbp.Count != 0) || yield.Count == 0)
                return;

            // One slot per light end plus every bt entry except the first. For example, 3 light
            // ends and 10 bt entries give 12 slots.
            double* comp = stackalloc double[bt.Count + sortedLightEnds.Count - 1];

            tbp.Sort();
            yield.Sort();

            if (Distype == "TBP")
            {
                if (yield[0] < assay.IBPOption / 100.0)
                    yield[0] = assay.IBPOption / 100.0;
                if (yield[yield.Count - 1] > assay.FBPOption / 100)
                    yield[yield.Count - 1] = assay.FBPOption / 100;
            }

            double* tbpK = stackalloc double[tbp.Count];
            for (int i = 0; i < tbp.Count; i++)
                tbpK[i] = tbp[i] + 273.15;

            double* Yield = stackalloc double[yield.Count];
            for (int i = 0; i < yield.Count; i++)
                Yield[i] = yield[i];

            int i1 = 0;
            double* btK = stackalloc double[bt.Count + sortedLightEnds.Count - 1];
            for (i1 = 0; i1 < sortedLightEnds.Count; i1++)
            {
                // Light-end boiling points fill the first slots and are converted to Kelvin like
                // the other temperatures.
                btK[i1] = (sortedLightEnds[i1].Item2) + 273.15;
            }
            // bt[0] is skipped, and bt[i] goes to slot i + L - 1 where L is the number of light
            // ends. With 3 light ends, bt[1] lands in slot 3.
            for (int i = 0; i < bt.Count; i++)
                if (i == 0) { }
                else btK[i + i1 - 1] = bt[i] + 273.15;

            // Microcut += Light Ends
            int CutsCount = assay.MicroCuts.Cuts.Cuts.Count() + sortedLightEnds.Count() - 1;

            if (Distype == "TBP")
                Blend_GetCompFromTBP(tbpK, Yield, yield.Count, btK, comp, CutsCount);
            else if (Distype == "D86")
                Blend_GetD86CompOption(yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else if (Distype == "D2887")
                Blend_GetD2887Comp(yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else if (Distype == "D1160")
                Blend_GetD1160Comp(yield.Count, Yield, tbpK, btK, comp, CutsCount);
            else
                Blend_GetCompFromTBP(tbpK, Yield, yield.Count, btK, comp, CutsCount);

            IEnumerable<IAfamPropertyInstance> instancesyield = null;
            if (byWt)
                instancesyield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else if (byVol)
                instancesyield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
            // Each light-end fraction is zeroed if above 0.9, recorded in pureComposition, and
            // added to the first cut's yield, even when no yield column is found.
            double firstCutYield = 0;
            for (i1 = 0; i1 < sortedLightEnds.Count; i1++)
            {
                if (comp[i1] > 0.9)
                    comp[i1] = 0;
                pureComposition.Add(comp[i1]);
                firstCutYield += comp[i1];
            }
            if (instancesyield != null && instancesyield.Count() > 0)
            {
                int assaypropIndex = assay.MicroCuts.Properties.IndexOf(instancesyield.First());
                for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    // Cut 0 receives the summed light-end yield, and cut i from 1 onward reads
                    // comp[i + L - 1]. If neither byWt nor byVol is set, no column is chosen and
                    // nothing is written.
                    if (i == 0)
                    {
                        assay.MicroCuts[i, assaypropIndex].ValueSI = 100.0 * firstCutYield;
                    }
                    else
                    {
                        if (comp[i + i1 - 1] > 0.9)
                            comp[i + i1 - 1] = 0;
                        assay.MicroCuts[i, assaypropIndex].ValueSI = 100.0 * comp[i + i1 - 1];
                    }
                    
                }
            }
        }

        /// <summary>
        /// Gets the light ends and their boiling points from PureComponentsForDistillation,
        /// computes micro-cut yields with those components in place of the first cut, and then
        /// passes the resulting per-component fractions to SetLightEnds.
        /// </summary>
        private void GetMicroCutYieldLightEnds(IAfamAssay assay, List<double> bt, bool byWt, bool byVol, List<double> tbp, List<double> yield, string Distype)
        {
            // make a list to store Light Ends' NBP and Comp.
            List<Tuple<string, double>> sortedLightEnds = this.PureComponentsForDistillation(assay);
         
            // Yield of CKLast should be considered.
            // The convention is Ckn + empty + plus fractions.You don't see an empty cut in Aspen Plus Assay Manager, but the cut is used in internal calculation because IBP is an extrapolated value.
            
            List<double> pureComposition = new List<double>();
            GetMicroCutYield(assay, bt, byWt, byVol, tbp, yield, Distype, sortedLightEnds, pureComposition);

            // set light ends' composition values to Yield Output
            SetLightEnds(assay, sortedLightEnds, pureComposition, byVol);
        }
        #endregion
    }
}

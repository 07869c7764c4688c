/*
 * Derives index-type, leaded octane, freeze point, luminometer and refractive-index properties for
 * a recut, evaluates user-defined formula properties, and averages pure-component data over one
 * micro-cut row. Most Recut methods first resolve an estimation method: the assay's referenced
 * property, else the global one, overridden by the property instance's own Method. They then
 * either run a built-in correlation on values fetched through EvaluateProp, VolumeBlend or
 * MassBlend, or hand off to EvalulateFormulaMethod. Both formula evaluators parse colon-separated
 * dependent-property descriptors, compute each value, convert it to the descriptor's unit and pass
 * the resulting map to AfamPropertyFormula. FEMPTY marks "no value", and a missing input usually
 * ends a calculation with FEMPTY rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;




using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : BelneLia.TorroRex.Infrastructure.IAfamCalculateAssay
    {
        /// <summary>
        /// Returns the cloud point index for the cut, or FEMPTY. A forced instance method lets the
        /// calculation run even when no cloud point could be evaluated, which is what allows a user
        /// formula to supply the index on its own inputs.
        /// </summary>
        private double RecutCloudPtIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            double CloudPt = FEMPTY;

            // Only the existence of a CloudPoint column in the micro-cut table matters here; the
            // instance itself is unused and only gates whether EvaluateProp is asked for
            // CloudPoint.
            var cutCloudPt = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("CloudPoint").FirstOrDefault();
            if (cutCloudPt != null)
                CloudPt = EvaluateProp(null, cutinf, "CloudPoint");

            bool IsForced = false;
            // Lookup order is the assay's referenced properties first, then the global list; the
            // result is dereferenced without a check, so CloudPointIndex must be registered in one
            // of them.
            var global = _myAssay.ReferencedProperties.Find("CloudPointIndex");
            if (global == null)
                global = GlobalPropList.Find("CloudPointIndex");
         
            string method = global.EstimationMethod;
            string mypropInstMethod = myapi.Method;
            // A non-empty instance method that differs from the resolved one replaces it and sets
            // IsForced. An equal method leaves IsForced false, so the calculation then proceeds
            // only when a cloud point exists.
            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }


            // With no cloud point and no forced method, the result stays FEMPTY.
            if (CloudPt != FEMPTY || IsForced)
            {
                int nTrue = 1;
                int nFalse = 2;
                int count = 1;
                double[] CloudPtTrue = new double[count];
                double[] CloudPtFalse = new double[count];

                // ABMLCalculator works on parallel arrays of length count: the cloud point is
                // written to slot 0 of the first array and the index is read back from slot 0 of
                // the second.
                if (method.CompareTo("ABML_CloudPointIndex1") == 0 || method.CompareTo("ABML_CloudPointIndex2") == 0)
                {
                    CloudPtTrue[0] = CloudPt;
                    ABMLCalculator(count, CloudPtTrue, CloudPtFalse, method);
                    ret = CloudPtFalse[0];

                }
                else if (method.CompareTo("Aspen_CloudPointIndex") == 0 || method.CompareTo("Aspen_CloudPointIndex2") == 0)
                {

                    //convert K
                    double CloudPtInK = _unitTable.FindDimension("Temperature").FindValue("K").ConvertSIToThis(CloudPt);
                    // The PC_ correlations take Kelvin, so the SI temperature is converted first;
                    // a non-positive Kelvin value leaves the result FEMPTY.
                    if (CloudPtInK > 0)
                    {
                        if (method.CompareTo("Aspen_CloudPointIndex") == 0)
                        {
                            ret = PC_CloudPointIndex1(CloudPtInK);
                        }
                        else if (method.CompareTo("Aspen_CloudPointIndex2") == 0)
                        {
                            ret = PC_CloudPointIndex3(CloudPtInK);
                        }


                    }
                }
                else  //for user defined method
                {
                    // Any unrecognised method name is treated as user-defined. Formula definitions
                    // are found by this instance's property name in the global list.
                    // EvalulateFormulaMethod yields FEMPTY unless myapi.Method names one of that
                    // property's formula methods.
                    IAfamProperty p = GlobalPropList.Find(myapi.Property.Name);
                    if (p != null)
                        ret = EvalulateFormulaMethod(p, myapi, cutinf, 0.95, 0);

                }
            }
            return ret;

        }
        /// <summary>
        /// Same method resolution and dispatch as RecutCloudPtIndex, applied to PourPoint with one
        /// ABMLCalculator variant and three PC_ correlation variants.
        /// </summary>
        private double RecutPourPointIdx(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            double PourPt = FEMPTY;

            var cutPourPt = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("PourPoint").FirstOrDefault();
            if (cutPourPt != null)
                PourPt = EvaluateProp(null, cutinf, "PourPoint");

            bool IsForced = false;
            var global = _myAssay.ReferencedProperties.Find("PourPointIndex");
            if (global == null)
                global = GlobalPropList.Find("PourPointIndex");
            // As with cloud point, PourPointIndex must exist in the assay or global list, because
            // global is used without a null check.
            string method = global.EstimationMethod;
            string mypropInstMethod = myapi.Method;
            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }


            // The forced flag again lets a user formula run without a measured pour point.
            if (PourPt != FEMPTY || IsForced)
            {
                int nTrue = 1;
                int nFalse = 2;
                int count = 1;
                double[] PourPtTrue = new double[count];
                double[] PourPtFalse = new double[count];

                // Only the exact single ABML pour point method name goes to ABMLCalculator. The
                // pour point is passed in slot 0 and the index is read from slot 0 of the output
                // array.
                if (method.CompareTo("ABML_PourPointIndex") == 0)
                {
                    PourPtTrue[0] = PourPt;
                    ABMLCalculator(count, PourPtTrue, PourPtFalse, method);
                    ret = PourPtFalse[0];
                }
                else if ((method.CompareTo("Aspen_PourPointIndex") == 0) || (method.CompareTo("Aspen_PourPointIndex2") == 0) || (method.CompareTo("Aspen_PourPointIndex3") == 0))
                {

                    //convert K
                    double PourPointInK = _unitTable.FindDimension("Temperature").FindValue("K").ConvertSIToThis(PourPt);
                    // Each variant maps to its own PC_ correlation, all of which take the pour
                    // point in Kelvin; non-positive Kelvin values skip them and leave FEMPTY.
                    if (PourPointInK > 0)
                    {
                        if (method.CompareTo("Aspen_PourPointIndex") == 0)
                        {
                            ret = PC_PourPointIndex1(PourPointInK);
                        }
                        else if (method.CompareTo("Aspen_PourPointIndex2") == 0)
                        {
                            ret = PC_PourPointIndex2(PourPointInK);
                        }
                        else if (method.CompareTo("Aspen_PourPointIndex3") == 0)
                        {
                            ret = PC_PourPointIndex3(PourPointInK);
                        }


                    }

                }
                else  //for user defined method
                {
                    // User-defined methods resolve the formula from the global definition of this
                    // instance's property, not from the assay's referenced list.
                    IAfamProperty p = GlobalPropList.Find(myapi.Property.Name);
                    if (p != null)
                        ret = EvalulateFormulaMethod(p, myapi, cutinf, 0.95, 0);

                }
            }

            return ret;

        }
        /// <summary>
        /// Same pattern as the pour point method, with one ABMLCalculator variant and one PC_
        /// correlation variant for flash point.
        /// </summary>
        private double RecutFlashPointIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            double FlashPt = FEMPTY;

            var cutFlashPt = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("FlashPoint").FirstOrDefault();
            if (cutFlashPt != null)
                FlashPt = EvaluateProp(null, cutinf, "FlashPoint");

            bool IsForced = false;
            var globalFlash = _myAssay.ReferencedProperties.Find("FlashPointIndex");
            if (globalFlash == null)
                globalFlash = GlobalPropList.Find("FlashPointIndex");
            // The instance method overrides the resolved one when non-empty and different, exactly
            // as in the cloud and pour point methods.
            string method = globalFlash.EstimationMethod;
            string mypropInstMethod = myapi.Method;
            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }


            // The flash point gates the calculation unless the method was forced by the instance.
            if (FlashPt != FEMPTY || IsForced)
            {
                int nTrue = 1;
                int nFalse = 2;
                int count = 1;
                double[] FlashPtTrue = new double[count];
                double[] FlashPtFalse = new double[count];

                // The flash point goes into slot 0 of the input array, and the index comes back in
                // slot 0 of the output array.
                if (method.CompareTo("ABML_FlashPointIndex") == 0)
                {
                    FlashPtTrue[0] = FlashPt;
                    ABMLCalculator(count, FlashPtTrue, FlashPtFalse, method);
                    ret = FlashPtFalse[0];


                }
                else if (method.CompareTo("Aspen_FlashPointIndex") == 0)
                {

                    //convert K
                    double FlashPointInK = _unitTable.FindDimension("Temperature").FindValue("K").ConvertSIToThis(FlashPt);
                    // The correlation needs a positive Kelvin temperature; otherwise the result
                    // stays FEMPTY.
                    if (FlashPointInK > 0)
                    {
                        ret = PC_FlashPointIndex1(FlashPointInK);

                    }

                }
                else  //for user defined method
                {
                    IAfamProperty p = GlobalPropList.Find(myapi.Property.Name);
                    if (p != null)
                        ret = EvalulateFormulaMethod(p, myapi, cutinf, 0.95, 0);

                }

            }

            return ret;

        }
        /// <summary>
        /// Diesel index needs no measured trigger property. The built-in path divides
        /// AnilineGravityProduct by 100, so 6000 gives 60; any other method goes to the user
        /// formula path.
        /// </summary>
        private double RecutDieselIdx(IAfamPropertyInstance myapi, CutInfo cutinf)
        {

            double ret = FEMPTY;


            bool IsForced = false;
            var global = _myAssay.ReferencedProperties.Find("DieselIndex");
            if (global == null)
                global = GlobalPropList.Find("DieselIndex");
            string method = global.EstimationMethod;
            string mypropInstMethod = myapi.Method;
            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }


            // A null EstimationMethod also selects the built-in correlation, so a property with no
            // configured method still gets a value.
            if (method == null ||
                (method != null && method.CompareTo("Aspen_DieselIndex") == 0))
            {
                double AnilineGravityProduct = EvaluateProp(null, cutinf, "AnilineGravityProduct");

                // A missing aniline gravity product leaves the index FEMPTY instead of dividing
                // the marker value.
                if (AnilineGravityProduct != FEMPTY)
                    ret = AnilineGravityProduct / 100.0;

            }
            else  //for user defined method
            {
                IAfamProperty prop = GlobalPropList.Find(myapi.Property.Name);
                if (prop != null)
                    ret = EvalulateFormulaMethod(prop, myapi, cutinf, 0.95, 0);

            }



            return ret;



        }
        /// <summary>
        /// Penetration index uses pour point and a kinematic viscosity evaluated with an extra
        /// parameter argument; both must be present for the built-in path.
        /// </summary>
        private double RecutPenetrationIdx(IAfamPropertyInstance myapi, CutInfo cutinf)
        {

            double ret = FEMPTY;


            bool IsForced = false;
            var global = _myAssay.ReferencedProperties.Find("PenetrationIndex");
            if (global == null)
                global = GlobalPropList.Find("PenetrationIndex");
            string method = global.EstimationMethod;
            string mypropInstMethod = myapi.Method;
            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }


            // A null method or the built-in method name selects the correlation; any other name is
            // handled as a user formula.
            if (method == null ||
                (method != null && method.CompareTo("Aspen_PenetrationIndex") == 0))
            {
                double pour_point = EvaluateProp(null, cutinf, "PourPoint");
                double KVis100 = EvaluateProp(null, cutinf, "KinematicViscosity", null, 37.78);

                // Computes exp(-0.06443·PP + 0.017783·ln(KV)² + 26.102/(ln(KV)+3.6837)) with PP
                // and KV as EvaluateProp returns them. For example, PP = 0 and KV = 1 give ln(KV)
                // = 0 and exp(26.102/3.6837) = exp(7.086), about 1195.
                if (pour_point != FEMPTY && KVis100 != FEMPTY)
                    ret = Math.Pow(Math.E
                        , -.06443 * pour_point + .017783 * Math.Log(KVis100, Math.E) * Math.Log(KVis100, Math.E) + 26.102 / (Math.Log(KVis100, Math.E) + 3.6837));

            }
            else  //for user defined method
            {
                IAfamProperty prop = GlobalPropList.Find(myapi.Property.Name);
                if (prop != null)
                    ret = EvalulateFormulaMethod(prop, myapi, cutinf, 0.95, 0);

            }

            return ret;



        }
        /// <summary>
        /// Returns the refractive index in two stages. The volume-blended measured value is used
        /// when available; an estimate is used when the blend is missing or the instance forces its
        /// method. A Real instance parameter then shifts the result.
        /// </summary>
        private double RecutRefractIdx(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            double Temp = FEMPTY;

            // As in the other methods, the assay's referenced definition takes precedence over the
            // global list.
            IAfamProperty globalRefrac = _myAssay.ReferencedProperties.Find("RefractIdx");
            if (globalRefrac == null)
                globalRefrac = GlobalPropList.Find("RefractIdx");

            // With no RefractIdx definition anywhere, Temp is still FEMPTY, so FEMPTY is returned
            // before any blending.
            if (globalRefrac == null)
                return Temp;

            String method = null;
            if (globalRefrac != null && globalRefrac.EstimationMethod != null)
                method = globalRefrac.EstimationMethod;

            String mypropInstMethod = string.Empty;
            if (myapi != null && !string.IsNullOrEmpty(myapi.Method))
            {
                mypropInstMethod = myapi.Method;
            }

            // The blend is computed before the override check, so a valid measured blend survives
            // unless the method is forced.
            ret = VolumeBlend("RefractIdx", cutinf, 0.95);
            bool IsForced = false;

            if (!string.IsNullOrEmpty(mypropInstMethod) && method != mypropInstMethod)
            {
                method = mypropInstMethod;
                IsForced = true;
            }

            // NaN from the blend is treated like FEMPTY, so it triggers the estimate rather than
            // propagating.
            if ((ret == FEMPTY || double.IsNaN(ret)) || IsForced)
            {
                if (method == null ||
                    (method != null && method.CompareTo("Aspen_RefractIdx") == 0))
                {
                    double CentroidBoilTempC = EvaluateProp(null, cutinf, "CentroidBoilTemp");
                    double MW = EvaluateProp(null, cutinf, "MolecularWeight");
                    double StdLiqDensity = EvaluateProp(null, cutinf, "StdLiquidDensity");
                    // CentroidBoilTemp is treated as Celsius and shifted by 273.15 to Kelvin
                    // before the estimate; molecular weight and density are passed as returned.
                    Temp = PC_EstimateRefractIdx(CentroidBoilTempC + 273.15, StdLiqDensity, MW);
                }
                else  //for user defined method and prop already has state fixed at 60F
                {
                    // The user-defined path always looks up RefractIdx in the global list, not the
                    // assay's referenced list.
                    IAfamProperty prop = GlobalPropList.Find("RefractIdx");
                    if (prop != null)
                        Temp = EvalulateFormulaMethod(prop, myapi, cutinf, 0.95, 0);

                }
                ret = Temp;
            }

            //fix to value of property instance in stream if applicable   
            if (myapi.Parameter != null)
            {
                // A Real parameter shifts the value by 0.0004 per unit above 20: a parameter of 25
                // subtracts 0.002, and one of 15 adds 0.002. The shift applies whether the value
                // came from the blend or the estimate.
                if (myapi.Parameter.VType == AfamValueType.R)
                {
                    ret = ret - 0.0004 * (myapi.Parameter.ValueSI - 20.0);

                }
            }

            return ret;


        }
        /// <summary>
        /// Returns a freeze point, first from FreezePoint in its non-forced mode. Only when that
        /// gives FEMPTY is an estimate built from molecular weight and paraffin, naphthene and
        /// aromatic weight percents.
        /// </summary>
        private double RecutFreezePt(CutInfo cutinf)
        {
            double ret = FEMPTY;
            ret = FreezePoint(cutinf, 0); //non-forced calc
            if (ret == FEMPTY)
            {
                double MW = EvaluateProp(null, cutinf, "MolecularWeight");
                double Parr = EvaluateProp(null, cutinf, "ParaffinsByWt");
                double Nap = EvaluateProp(null, cutinf, "NaphthenesByWt");
                double Arom = EvaluateProp(null, cutinf, "AromByWt");
                double Par_mfp = FEMPTY;
                double Nap_mfp = FEMPTY;
                double Arom_mfp = FEMPTY;
                if (MW != FEMPTY)
                {
                    // Each group's freezing point in Kelvin is a correlation in MW. For example,
                    // MW 200 gives 397 - exp(6.5096 - 0.14187·200^0.47), which is 397 - 121.3,
                    // about 275.8 K for paraffins.
                    Par_mfp = 397 - Math.Exp(6.5096 - 0.14187 * Math.Pow(MW, 0.47));
                    Nap_mfp = 370 - Math.Exp(6.52504 - 0.04945 * Math.Pow(MW, 2.0 / 3.0));
                    Arom_mfp = 375 - Math.Exp(6.53599 - 0.04912 * Math.Pow(MW, 2.0 / 3.0));
                }
                // These subtractions convert Kelvin to Celsius. They also run on FEMPTY when MW is
                // missing, which is harmless because the blend below requires MW.
                Par_mfp -= 273.15;
                Nap_mfp -= 273.15;
                Arom_mfp -= 273.15;

                // Weight percents act as weights divided by 100. With 50/30/20 wt% the result is
                // 0.5·Par + 0.3·Nap + 0.2·Arom; percents that do not sum to 100 are not
                // renormalised.
                if (MW != FEMPTY && Parr != FEMPTY && Nap != FEMPTY && Arom != FEMPTY)
                    ret = (Parr * Par_mfp + Nap * Nap_mfp + Arom * Arom_mfp) / 100.0;

            }

            return ret;

        }

        /// <summary>
        /// Returns leaded MON. The volume-blended measured value comes first, otherwise clear MON
        /// plus a lead correction from the instance parameter. A marked blending method then
        /// recomputes the value regardless.
        /// </summary>
        private double RecutMONLeaded(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            ret = VolumeBlend("MONLeaded", cutinf, 0.95);
            if (ret == FEMPTY)  //not defined directly
            {
                double MONClear = FEMPTY;

                // The lead concentration comes from the instance's Parameter. Without one, or with
                // a parameter of type N, there is nothing to correct by, so FEMPTY is returned.
                if (myapi.Parameter == null || myapi.Parameter.VType == AfamValueType.N) //leaded property that has no Parameter set to reflect leaded value
                    return FEMPTY;
                double LeadConc = myapi.Parameter.ValueSI;
                double LeadConcSq = LeadConc * LeadConc;
                MONClear = MON(cutinf, 0.95, 0);
                if (MONClear != FEMPTY)
                {
                    // The lead correction is a quartic in concentration c: 11.06c - 3.406c² +
                    // 0.577c³ - 0.038c⁴. c = 1 adds 8.193, and c = 2 adds 22.12 - 13.624 + 4.616 -
                    // 0.608 = 12.504.
                    ret = MONClear + 11.06 * LeadConc - 3.406 * LeadConcSq + 0.577 * LeadConc * LeadConcSq - 0.038 * LeadConcSq * LeadConcSq;
                }
            }

            //if we are a stream blend property we should retain lead parameter value and recalc accordingly, same for diesel property
            if (myapi != null && myapi.Property != null && myapi.Property.BlendingMethod.Contains("Healy"))
            {
                // For a property whose BlendingMethod contains the marker string, the value is
                // always rebuilt from MON called with 1 instead of 0, overwriting any directly
                // blended result. A missing parameter here returns FEMPTY even when the blend
                // succeeded.
                double MONClear = FEMPTY;
                if (myapi == null || myapi.Parameter == null || myapi.Parameter.VType == AfamValueType.N) //leaded property that has no Parameter set to reflect leaded value
                    return FEMPTY;
                double LeadConc = myapi.Parameter.ValueSI;
                double LeadConcSq = LeadConc * LeadConc;
                MONClear = MON(cutinf, 0.95, 1);
                if (MONClear != FEMPTY)
                {
                    ret = MONClear + 11.06 * LeadConc - 3.406 * LeadConcSq + 0.577 * LeadConc * LeadConcSq - 0.038 * LeadConcSq * LeadConcSq;
                }
            }



            return ret;
        }

        /// <summary>
        /// Mirror of RecutMONLeaded for research octane, using RONLeaded, RON and the same lead
        /// correction and blending-method recomputation.
        /// </summary>
        private double RecutRONLeaded(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            ret = VolumeBlend("RONLeaded", cutinf, 0.95);
            if (ret == FEMPTY)  //not defined directly
            {
                double RONClear = FEMPTY;

                if (myapi.Parameter == null || myapi.Parameter.VType == AfamValueType.N) //leaded property that has no Parameter set to reflect leaded value
                    return FEMPTY;
                double LeadConc = myapi.Parameter.ValueSI;
                double LeadConcSq = LeadConc * LeadConc;
                // Clear RON in mode 0 feeds the correction only when no measured leaded value was
                // blended.
                RONClear = RON(cutinf, 0.95, 0);
                if (RONClear != FEMPTY)
                {
                    ret = RONClear + 11.06 * LeadConc - 3.406 * LeadConcSq + 0.577 * LeadConc * LeadConcSq - 0.038 * LeadConcSq * LeadConcSq;
                }

            }

            //if we are a stream blend property we should retain lead parameter value and recalc accordingly, same for diesel property
            if (myapi != null && myapi.Property != null && myapi.Property.BlendingMethod.Contains("Healy"))
            {
                // Under the marked blending method, RON is re-evaluated in mode 1 and replaces
                // whatever value was found above.
                double RONClear = FEMPTY;
                if (myapi == null || myapi.Parameter == null || myapi.Parameter.VType == AfamValueType.N) //leaded property that has no Parameter set to reflect leaded value
                    return FEMPTY;
                double LeadConc = myapi.Parameter.ValueSI;
                double LeadConcSq = LeadConc * LeadConc;
                RONClear = RON(cutinf, 0.95, 1);
                if (RONClear != FEMPTY)
                {
                    ret = RONClear + 11.06 * LeadConc - 3.406 * LeadConcSq + 0.577 * LeadConc * LeadConcSq - 0.038 * LeadConcSq * LeadConcSq;
                }
            }

            return ret;

        }

        /// <summary>
        /// Like the MON and RON variants but without the blending-method recomputation. Clear DON
        /// comes from EvaluateProp rather than a dedicated calculator.
        /// </summary>
        private double RecutDONLeaded(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double ret = FEMPTY;
            ret = VolumeBlend("DONLeaded", cutinf, 0.95);
            if (ret == FEMPTY)  //not defined directly
            {
                if (myapi.Parameter == null || myapi.Parameter.VType == AfamValueType.N) //leaded property that has no Parameter set to reflect leaded value
                    return FEMPTY;
                double LeadConc = myapi.Parameter.ValueSI;
                double LeadConcSq = LeadConc * LeadConc;
                double DONClear = EvaluateProp(null, cutinf, "DONClear");
                if (DONClear != FEMPTY)
                {
                    ret = DONClear + 11.06 * LeadConc - 3.406 * LeadConcSq + 0.577 * LeadConc * LeadConcSq - 0.038 * LeadConcSq * LeadConcSq;
                }

            }
            return ret;
        }

        /// <summary>
        /// Returns the luminometer number, preferring a mass-blended measured value. Otherwise it
        /// derives the number from smoke point, either calculated or estimated from API gravity and
        /// centroid boiling temperature.
        /// </summary>
        private double RecutLuminometerNumber(CutInfo cutinf)
        {
            double ret = FEMPTY;
            ret = MassBlend("LuminometerNumber", cutinf, 0.95);
            if (ret == FEMPTY)
            {

                // SmokePoint's result is handled in metres, matching the fallback below, which
                // divides its millimetre estimate by 1000.
                ret = SmokePoint(cutinf, 0.95);
                if (ret == FEMPTY)
                {
                    // ASTM 1322 from Goodyear petroleum handbook
                    double T = EvaluateProp(null, cutinf, "CentroidBoilTemp");
                    double SG = EvaluateProp(null, cutinf, "StdLiquidDensity");
                    // A StdLiquidDensity of 800 gives 141500/800 - 131.5 = 176.875 - 131.5 =
                    // 45.375.
                    double API = (141500 / SG) - 131.5;
                    // Smoke point in mm from API gravity and centroid temperature in Kelvin. API
                    // 45.375 at 200 °C gives 38.07 + 8.64 - 22.97, about 23.74 mm.
                    ret = 0.839 * API + 0.0182634 * (T + 273.15) - 22.97;	//smoke pt in mm
                    ret = ret / 1000.0; //smoke pt in meter
                }
                //lum number relationship as per ASTM D1322-95, altered to use m smoke pt vs mm which is spec standard
                ret = ret * 1000;
                // The metre value has been scaled back to mm, and a non-positive smoke point
                // yields FEMPTY. Otherwise LN = -12.03 + 3.009·SP - 0.0104·SP², so SP = 20 mm
                // gives -12.03 + 60.18 - 4.16 = 43.99.
                if (ret > 0.000001)
                    ret = -12.03 + 3.009 * ret - .0104 * ret * ret;
                else
                    ret = FEMPTY;
            }

            return ret;
        }

        /// <summary>
        /// Evaluates the property's own engine formula against its independent-property list for
        /// this cut. Each entry is Name:Unit:Type:Value:Method, optionally followed by
        /// Low:High:TempUnit. Entries with another token count, an uncreatable property or an
        /// unrecognised Type are skipped, while any entry whose value comes back FEMPTY aborts the
        /// whole evaluation with FEMPTY.
        /// </summary>
        private double EvaluateFormulaProperty(IAfamProperty iaprop, IAfamPropertyInstance PropertyInst,
            CutInfo cutinf, double MinThreshold = 0.95, double NCvolPerct = 0)
        {
            string FormulaString;


            // A property with no engine formula text cannot be evaluated, so FEMPTY is returned
            // before any parsing.
            if (string.IsNullOrEmpty(iaprop.FormulaStringForEngine))
                return FEMPTY;

            FormulaString = iaprop.FormulaStringForEngine;


            string[] separators2 = { ":" };
            string[] values2;

            const int countSetPropertyState = 5; //expected tokens
            const int countSetPropertyStateWithRange = 8; //with temperature range


            IEnumerable<string> IndepProps = iaprop.IndepPropInstList;
            // A missing or empty independent list leaves the formula with no inputs to bind, so
            // FEMPTY is returned.
            if (iaprop.IndepPropInstList == null || (iaprop.IndepPropInstList != null && iaprop.IndepPropInstList.Count() <= 0))
                return FEMPTY;

            IAfamPropertyFormula formulaProperty = new AfamPropertyFormula();
            double FormulaValue = FEMPTY;

            Dictionary<string, double> indepPropValue_inSI = new Dictionary<string, double>();
            //loop dependent props associated and put them into the dictionary as SI value
            foreach (string depropinstance in IndepProps)
            {
                // The split keeps empty fields, so an entry like A:u:Real:1.5: yields exactly five
                // tokens with an empty Method. A Type or Method of a single space counts as
                // absent.
                values2 = depropinstance.Split(separators2, System.StringSplitOptions.None);   //Name:Unit:Type:Value:Method
                if (values2.Count() != countSetPropertyState && values2.Count() != countSetPropertyStateWithRange)
                {
                    continue;
                }
                // Entries naming a property the assay cannot create are skipped rather than
                // failing the formula.
                var PropInst = _myAssay.CreatePropertyInstance(values2[0]);
                if (PropInst == null)
                {
                    continue;
                }
                double Val = FEMPTY;

                //check if it needs to set the state
                string stateType = values2[2];
                string stateVal = values2[3];
                string propmethod = values2[4];
                bool setWithRange = false;

                // Type decides how Value is stored on the instance parameter. Real and Integer
                // parse into ValueSI, and a parse failure leaves the type set but the value
                // untouched; String stores the raw text.
                if (!string.IsNullOrEmpty(stateType) && stateType != " ")
                {
                    if (stateType == "Real")
                    {
                        PropInst.Parameter.VType = AfamValueType.R;
                        double StateValue = 0.0;
                        if (double.TryParse(stateVal, out StateValue))
                        {
                            PropInst.Parameter.ValueSI = StateValue;
                        }
                    }
                    else if (stateType == "Integer")
                    {
                        PropInst.Parameter.VType = AfamValueType.I;
                        int StateValue = 0;
                        if (int.TryParse(stateVal, out StateValue))
                        {
                            PropInst.Parameter.ValueSI = StateValue;
                        }
                    }
                    else if (stateType == "String")
                    {
                        PropInst.Parameter.VType = AfamValueType.S;
                        PropInst.Parameter.StringValue = stateVal;
                    }
                    else
                    {
                        continue; //invalid state so next property
                    }
                }

                if (!string.IsNullOrEmpty(propmethod) && propmethod != " ")
                    PropInst.Method = propmethod;

                //special step for boiling point based properties - if it has a range - set a new cut with that range and normalize
                //then set  property value accordingly
                if (values2.Count() == countSetPropertyStateWithRange)
                {
                    // With eight tokens, the dependent value is taken over a separate cut spanning
                    // Low to High in TempUnit. IBP and FBP are keywords for this class's IBP and
                    // FBP values rather than numbers.
                    string StringTempLow = values2[5];
                    string StringTempHigh = values2[6];
                    string StringTempUnit = values2[7];
                    double TempLow = FEMPTY;
                    double TempHigh = FEMPTY;
                    bool parsedTempLow = false;
                    bool parsedTempHigh = false;
                    if (StringTempLow == "IBP")
                    {
                        TempLow = IBP;
                        parsedTempLow = true;
                    }

                    else
                        parsedTempLow = double.TryParse(StringTempLow, out TempLow);

                    if (StringTempHigh == "FBP")
                    {
                        TempHigh = FBP;
                        parsedTempHigh = true;
                    }

                    else
                        parsedTempHigh = double.TryParse(StringTempHigh, out TempHigh);

                    // If either bound fails to parse, the range is ignored and the value falls
                    // back to the current cut below. An unknown temperature unit aborts with
                    // FEMPTY.
                    if (parsedTempLow && parsedTempHigh)
                    {
                        var temperatureUnit = _unitTable.FindDimension("Temperature").FindValue(StringTempUnit);
                        if (temperatureUnit != null)
                        {
                            var mycut = _myAssay.CreateCut();
                            mycut.LowerTemperature.SetValueInUnits(TempLow, temperatureUnit);
                            mycut.UpperTemperature.SetValueInUnits(TempHigh, temperatureUnit);
                            // ReCutPropertyCheckMC evaluates the dependent over the new range cut
                            // instead of cutinf, and setWithRange stops the fallback below from
                            // overwriting it.
                            Val = ReCutPropertyCheckMC(_myAssay, PropInst, mycut);
                            setWithRange = true;
                        }
                        else
                            return FEMPTY;
                    }
                }

                if (!setWithRange)
                    Val = ReCutPropertyCheckMC(_myAssay, PropInst, cutinf);


                // One missing dependent makes the formula unevaluable, so the whole result is
                // FEMPTY rather than a partial evaluation.
                if (Val == FEMPTY)
                    return FEMPTY;


                //convert to SI
                if (PropInst.UnitDimensionName == null || values2[1] == "")
                {
                    //use SI value which must be returned from GetProperty;
                    indepPropValue_inSI.Add(depropinstance, Val);
                }
                else
                {
                    //need to convert
                    var PropertiesForCutsTable = _myAssay.MicroCuts;
                    // For entries with a unit token, the SI value is stored in a micro-cut table
                    // value and read back in that unit, so the formula sees the entry's unit
                    // despite the dictionary name. Keys are the full entry strings, and two
                    // identical entries make Dictionary.Add throw.
                    var propValue = PropertiesForCutsTable.Create(PropInst);
                    propValue.ValueSI = Val;
                    var unitValue = _unitTable.FindDimension(PropInst.UnitDimensionName).FindValue(values2[1]);
                    double myValueVol = propValue.GetValueInUnits(unitValue);
                    indepPropValue_inSI.Add(depropinstance, myValueVol);
                }
            }

            // The engine receives the property name, its formula text and the entry-to-value map;
            // the result comes back through the ref argument, which starts as FEMPTY.
            formulaProperty.GetFormulaPropertyValue(iaprop.Name, iaprop.FormulaStringForEngine, indepPropValue_inSI, ref FormulaValue);

            return FormulaValue;

        }

        /// <summary>
        /// Evaluates a named alternative formula for a property. The instance's Method selects
        /// among the global property's FormulaMethods, each an @-separated string
        /// Method@unused@Formula@Dep1@Dep2 and so on, and the dependents are evaluated on the
        /// current cut.
        /// </summary>
        private double EvalulateFormulaMethod(IAfamProperty iapropGlobal, IAfamPropertyInstance PropertyInst, CutInfo cutinf, double MinThreshold = 0.95, double NCvolPerct = 0)
        {
            double FormulaValue = FEMPTY;


            // Without an instance method there is nothing to match, so FEMPTY is returned; the
            // built-in index methods rely on this for unforced user methods.
            if (string.IsNullOrEmpty(PropertyInst.Method))
                return FormulaValue;
            string PropMethod = PropertyInst.Method;
            bool isMethodFound = false;
            string FormulaString = string.Empty;

            string FormulaMethod = string.Empty;
            List<string> DepPropList = new List<string>();

            string[] separators = { "@" };
            string[] values;

            string[] separators2 = { ":" };
            string[] values2;

            foreach (string formulaMethodStr in iapropGlobal.FormulaMethods)
            {
                values = formulaMethodStr.Split(separators, System.StringSplitOptions.None);
                if (values[0] != PropMethod)
                    continue;

                // An entry needs more than three fields, that is at least one dependent, to count,
                // and a match with an empty formula is skipped. If several entries match, the last
                // formula wins while dependents from all matches accumulate in DepPropList.
                if (values.Count() > 3)
                {
                    FormulaMethod = values[1];  //not used
                    FormulaString = values[2];
                    if (string.IsNullOrEmpty(FormulaString))
                        continue;

                    if (values.Count() > 3)
                    {
                        for (int i = 3; i < values.Count(); i++)
                            DepPropList.Add(values[i]);
                    }
                    isMethodFound = true;
                }
            }


            if (isMethodFound)
            {
                const int countSetPropertyState = 5; //expected tokens
                const int countSetPropertyStateWithRange = 8; //with temperature range

                IAfamPropertyFormula formulaProperty = new AfamPropertyFormula();

                Dictionary<string, double> indepPropValue_inSI = new Dictionary<string, double>();
                // Dependents use the same colon format and state handling as in
                // EvaluateFormulaProperty. Eight-token entries get no temperature range here:
                // their extra fields are ignored and the value is taken over cutinf.
                foreach (string depropinstance in DepPropList)
                {
                    values2 = depropinstance.Split(separators2, System.StringSplitOptions.None);   //Name:Unit:Type:Value:Method
                    if (values2.Count() != countSetPropertyState && values2.Count() != countSetPropertyStateWithRange)
                    {
                        continue;
                    }
                    var PropInst = _myAssay.CreatePropertyInstance(values2[0]);
                    if (PropInst == null)
                    {
                        continue;
                    }
                    double Val = FEMPTY;

                    //check if it needs to set the state
                    string stateType = values2[2];
                    string stateVal = values2[3];
                    string propmethod = values2[4];

                    if (!string.IsNullOrEmpty(stateType) && stateType != " ")
                    {
                        if (stateType == "Real")
                        {
                            PropInst.Parameter.VType = AfamValueType.R;
                            double StateValue = 0.0;
                            if (double.TryParse(stateVal, out StateValue))
                            {
                                PropInst.Parameter.ValueSI = StateValue;
                            }
                        }
                        else if (stateType == "Integer")
                        {
                            PropInst.Parameter.VType = AfamValueType.I;
                            int StateValue = 0;
                            if (int.TryParse(stateVal, out StateValue))
                            {
                                PropInst.Parameter.ValueSI = StateValue;
                            }
                        }
                        else if (stateType == "String")
                        {
                            PropInst.Parameter.VType = AfamValueType.S;
                            PropInst.Parameter.StringValue = stateVal;
                        }
                        else
                        {
                            continue; //invalid state so next property
                        }
                    }
                    if (!string.IsNullOrEmpty(propmethod) && propmethod != " ")
                        PropInst.Method = propmethod;

                    // EvaluateProp with the prepared instance and an empty name evaluates that
                    // configured instance on the current cut.
                    Val = EvaluateProp(PropInst, cutinf, "");
                    // As in EvaluateFormulaProperty, a single missing dependent abandons the whole
                    // formula.
                    if (Val == FEMPTY)
                        return FEMPTY;


                    //convert to SI
                    if (PropInst.UnitDimensionName == null || values2[1] == "")
                    {
                        //use SI value which must be returned from GetProperty;
                        indepPropValue_inSI.Add(depropinstance, Val);
                    }
                    else
                    {
                        //need to convert
                        var PropertiesForCutsTable = _myAssay.MicroCuts;
                        // The SI value is converted into the unit named by the entry before it
                        // reaches the formula engine. A repeated entry string would collide on
                        // Dictionary.Add.
                        var propValue = PropertiesForCutsTable.Create(PropInst);
                        propValue.ValueSI = Val;
                        var unitValue = _unitTable.FindDimension(PropInst.UnitDimensionName).FindValue(values2[1]);
                        double myValueVol = propValue.GetValueInUnits(unitValue);
                        indepPropValue_inSI.Add(depropinstance, myValueVol);
                    }
                }

                // Unlike EvaluateFormulaProperty, the formula text comes from the matched method
                // entry rather than FormulaStringForEngine.
                formulaProperty.GetFormulaPropertyValue(iapropGlobal.Name, FormulaString, indepPropValue_inSI, ref FormulaValue);
            }
            return FormulaValue;
        }

        /// <summary>
        /// Volume-weighted average of each pure component's RONClear over one micro-cut row.
        /// Components come from the VolumeComposition columns, whose parameter string names the
        /// component; unknown components, filtered IDs and empty composition cells are skipped.
        /// </summary>
        public double PureRON(IAfamAssay assay, int cutIndex)
        {
            double pureRON = 0.0;
            double totalVol = 0.0;
            var PropertyInstanceForVolComp = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            
            foreach(var propInst in PropertyInstanceForVolComp)
            {
                // propIndex is the column and cutIndex the row in the micro-cut table.
                var propIndex = assay.MicroCuts.Properties.IndexOf(propInst);
                var compName = propInst.Parameter.StringValue;
                var comp = ComponentList.FindComponent(compName);
                if (comp == null)
                    continue;
                if (comp.HysysID >= 19999) // continue if not a normal petroleum
                    continue;
                if (assay.MicroCuts[cutIndex, propIndex] == null || assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.N || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                    continue;
                double VolCompVal = 0.0;
                // A composition cell of any type other than Real passes the checks above but
                // contributes zero volume.
                if (assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.R) //should not be such a thing but just in case
                    VolCompVal = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                double RONVal = FEMPTY;
                if (comp.GetPropertyByName("RONClear").VType == AfamValueType.R)
                    RONVal = comp.GetPropertyByName("RONClear").ValueSI;
                // A component without a Real RONClear counts as RON 0, but its volume still enters
                // totalVol and pulls the average down. 60 units at RON 100 plus 40 units without
                // RON give 6000 / 100 = 60.
                if (RONVal == FEMPTY)
                    RONVal = 0.0;
                pureRON += VolCompVal * RONVal;
                totalVol += VolCompVal;

            }
            // A row with no qualifying composition gives FEMPTY instead of dividing by zero.
            if (totalVol == 0.0)
                return FEMPTY;
            pureRON = pureRON / totalVol;

            return pureRON;
        }

        /// <summary>
        /// Same volume-weighted average as PureRON, but of StdLiquidDensity; with
        /// checkComponentList, the component must also appear in petroleumComps.
        /// </summary>
        public double PureDensity(IAfamAssay assay, int cutIndex, bool checkComponentList = true)
        {
            double ret = 0.0;
            double totalVol = 0.0;
            var PropertyInstanceForVolComp = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            

            foreach (var propInst in PropertyInstanceForVolComp)
            {
                var propIndex = assay.MicroCuts.Properties.IndexOf(propInst);
                var compName = propInst.Parameter.StringValue;
                if (checkComponentList && !petroleumComps.Contains(compName))    //check if the comp is one of the petro list being used
                    continue;
                var comp = ComponentList.FindComponent(compName);
                if (comp == null)
                    continue;
                if (comp.HysysID >= 19999) // continue if not a normal petroleum
                    continue;
                if (assay.MicroCuts[cutIndex, propIndex] == null || assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.N || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                    continue;
                double VolCompVal = 0.0;
                if (assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.R) //should not be such a thing but just in case
                    VolCompVal = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                double Dens = FEMPTY;
                if (comp.GetPropertyByName("StdLiquidDensity").VType == AfamValueType.R)
                    Dens = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                // A missing density counts as 0 with its volume kept, exactly as missing RON does
                // in PureRON.
                if (Dens == FEMPTY)
                    Dens = 0.0;
                ret += VolCompVal * Dens;
                totalVol += VolCompVal;

            }
            if (totalVol==0.0)
                return FEMPTY;

            ret = ret / totalVol;
            return ret;
        }

        /// <summary>
        /// Mass-fraction weighted harmonic mean of component StdLiquidDensity, computed as 1 /
        /// (Σwᵢ/ρᵢ / Σwᵢ). Equal masses at 700 and 900 give 787.5; the petroleumComps filter is
        /// always applied here.
        /// </summary>
        public double PureDensityByMass(IAfamAssay assay, int cutIndex)
        {
            double ret = 0.0;
            double totalVol = 0.0;
            //change to use mass fractions
            var PropertyInstanceForVolComp = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            

            foreach (var propInst in PropertyInstanceForVolComp)
            {
                var propIndex = assay.MicroCuts.Properties.IndexOf(propInst);
                var compName = propInst.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))    //check if the comp is one of the petro list being used
                    continue;
                var comp = ComponentList.FindComponent(compName);
                if (comp == null)
                    continue;
                if (comp.HysysID >= 19999) // continue if not a normal petroleum
                    continue;
                if (assay.MicroCuts[cutIndex, propIndex] == null || assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.N || assay.MicroCuts[cutIndex, propIndex].ValueSI == FEMPTY)
                    continue;
                double VolCompVal = 0.0;
                if (assay.MicroCuts[cutIndex, propIndex].VType == AfamValueType.R) //should not be such a thing but just in case
                    VolCompVal = assay.MicroCuts[cutIndex, propIndex].ValueSI;
                double Dens = FEMPTY;
                if (comp.GetPropertyByName("StdLiquidDensity").VType == AfamValueType.R)
                    Dens = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                // Unlike PureDensity, a component without density is dropped entirely, weight
                // included, which also keeps the reciprocal below from dividing by a zero density.
                if (Dens == FEMPTY)
                    continue;
                ret += VolCompVal * 1.0 / Dens;
                totalVol += VolCompVal;

            }
            if (totalVol == 0.0)
                return FEMPTY;

            ret = ret / totalVol;
            // ret holds the mean specific volume per unit mass, and its reciprocal is the blended
            // density.
            return 1.0 / ret;

        }

    }
}

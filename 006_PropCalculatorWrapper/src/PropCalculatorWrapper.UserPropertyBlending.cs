#region Using Directives
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;
using System.Linq;

#endregion

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	/// <summary>
	/// Summary description for PropCalculatorWrapper.
	/// </summary>
	public partial class PropCalculatorWrapper : IAfamCalculateAssay
	{
		/// <summary>
		/// Recomputes the standard gas density for a cut. The result is FEMPTY when the cut has no
		/// molecular weight or its upper temperature is above 36. A cut that matches the first
		/// micro cut takes the measured value. Any other cut is computed from the light-end
		/// components found in its temperature range.
		/// </summary>
		unsafe private double ReCutStdGasDensity(IAfamPropertyInstance myAPI, CutInfo cutinf)
		{


			double StdGasDensity = FEMPTY; // initialize dummy value
			double UpperTemp = cutinf._myCut.UpperTemperature.ValueSI;
			// The lower bound is fixed, so the first-cut branch below is taken only when the
			// assay's first micro cut starts at exactly this temperature and ends where this cut
			// ends.
			double LowerTemp = -273.15;

            // Check MW for aval of cut. If Mw not avail -> modInd = FEMPTY
            double modInd = EvaluateProp(null, cutinf, "MolecularWeight");

            // include flags for swithin bottom cut
            double assayTBTemp = _myAssay.MicroCuts.Cuts[0].LowerTemperature.ValueSI;
            double assayFlashPt = _myAssay.MicroCuts.Cuts[0].UpperTemperature.ValueSI;

            //****logic: if ModInd = FEMPTY or if cut temp Too high (>36) then result empty
            if ((UpperTemp <= 36) && modInd != FEMPTY)
            {
				// check for fist cut
				// if first pure cut then use and return prop value of LPG
				if ((UpperTemp == assayFlashPt) && (LowerTemp == assayTBTemp))
				{

					IEnumerable<IAfamPropertyInstance> enumAPIs =  _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("StdGasDensity");
					if ((enumAPIs != null) && (enumAPIs.Count() > 0))
					{
						// Only the first instance of the property is used; its column index
						// addresses row 0 of the micro cuts.
						int i = _myAssay.MicroCuts.Properties.IndexOf(enumAPIs.First());
						// retrieve value of the measured (if)
						if ((_myAssay.MicroCuts[0, i] != null) && (_myAssay.MicroCuts[0, i].VType != AfamValueType.EMPTY))
						{
							StdGasDensity = _myAssay.MicroCuts[0, i].ValueSI;
						}
					}

				}
				else
				{
					// perform for all other cuts
					List<String> keys = new List<string>();
					List<double> TBs = new List<double>();

					// Fills keys and TBs and returns how many components lie between LowerTemp and
					// UpperTemp; zero or fewer means no light-end result.
					int nSortComp = SortlightEndCompByTb(keys, TBs, UpperTemp, LowerTemp);

					if (nSortComp <= 0)
					{
						return FEMPTY;
					}

					// These buffers live on the stack and are released on return; the guard above
					// ensures the size is positive.
					double* compMwLP = stackalloc double[nSortComp];
					double* compTbsLP = stackalloc double[nSortComp];
					double* compMolWeightsLP = stackalloc double[nSortComp];
					double * compxmo = stackalloc double[nSortComp];
					double* CompVlLP = stackalloc double[nSortComp];
					double* CompStdGasSgLP = stackalloc double[nSortComp];
					double* compStdLiqSgLP = stackalloc double[nSortComp];
					double* compLiqToPureGasDensityRatio = stackalloc double[nSortComp];
					double* compLiqToStdGasDensityRatios = stackalloc double[nSortComp];
					double* CompStdLiqSg = stackalloc double[nSortComp];
					double* CompXiLP = stackalloc double[nSortComp];
					int*    comptype = stackalloc int[nSortComp];
					double* compWi = stackalloc double[nSortComp];

                    // The buffers are indexed in step with keys: the loop below pairs keys[i] with
                    // compMolWeightsLP[i].
                    SortlightEndCompByName(keys, compMwLP, compTbsLP, compMolWeightsLP, compxmo, CompVlLP, CompStdGasSgLP, compStdLiqSgLP,
                        compLiqToPureGasDensityRatio, compLiqToStdGasDensityRatios, CompStdLiqSg, CompXiLP, comptype, nSortComp);

					bool foundGoodGasSG = false;

					double rhoStdGas = 0;
					// use mass composition and molecular weights to calculate mole composition
					double compMSum = 0;
					for (int i = 0; i < nSortComp; i++)
					{
						double val = 0;
						val = EvaluateProp(null, cutinf,"MassComposition", keys[i], 0.0);
						if ((val != FEMPTY) && (val != 0))
						{
                            // Mass percent divided by molecular weight gives moles per unit mass,
                            // e.g. 60% at MW 30 gives 0.02 and 40% at MW 44 gives about 0.00909.
                            compWi[i] = val / 100.0 / compMolWeightsLP[i];
							compMSum += compWi[i];//temp comp. to compute fractions
							foundGoodGasSG = true;
						}
						else
						{
							// Components with no or zero mass composition take no part in the
							// normalisation.
							compWi[i] = 0;
						}
					}					
					double mwLP = 0;
					// If no component had a mass composition, rhoStdGas stays 0 and the result
					// stays FEMPTY.
					if (foundGoodGasSG)
					{
						for (int i = 0; i < nSortComp; i++)
						{
							// Normalising to mole fractions: with the numbers above, the sum is
							// 0.02909, x is 0.6875 and 0.3125, and mwLP = 0.6875*30 + 0.3125*44 =
							// 34.375.
							compWi[i] = compWi[i] / compMSum;
							mwLP += compWi[i] * compMolWeightsLP[i];
						}

						double standardTemp = 298.15;
						double standardPressure = 101.325;
						int rhoStdLiqType = 5;
						int ipr = 0;
						// rhoStdGas is written through the pointer; it keeps 0 if the call leaves
						// it unset.
						int iprstype = PC_CalculatePropFromAFAM(nSortComp, compxmo, CompVlLP, CompStdGasSgLP, compStdLiqSgLP,
							compMolWeightsLP, compTbsLP, compMwLP, compLiqToPureGasDensityRatio, CompXiLP, compLiqToStdGasDensityRatios,
							CompStdLiqSg, comptype, ipr, rhoStdLiqType, standardTemp, standardPressure,
							compWi, &rhoStdGas);
					}

					if ((rhoStdGas != FEMPTY) && (rhoStdGas > 0))
					{
						// A non-positive or FEMPTY rhoStdGas leaves the result FEMPTY.
						StdGasDensity = (mwLP / rhoStdGas);

					}
				}


			}
			else
			{
				// ****logic: if ModInd = FEMPTY or if cut temp Too high (>36) then result empty
				StdGasDensity = FEMPTY;
			}

			return StdGasDensity;
		}

		unsafe private double ReCutDynamicViscosity(IAfamPropertyInstance myAPI, CutInfo cutinf)
		{
			// The instance parameter is passed as the temperature at which the kinematic viscosity
			// is evaluated.
			return ReCutDynamicViscosity(myAPI.Parameter.ValueSI, cutinf);
		}
		
		// Get Dynamic Viscosity on the fly via RecutKinematicViscosity()
		// DynVisc = Kinvisc at paramater temperature * density at standard conditions 
		// Overloaded ReCutDynamicViscosity vor blend property
		unsafe private double ReCutDynamicViscosity(double paramTempInC, CutInfo cutinf)
		{
			double dynvisc = FEMPTY;
			double tmwDynVisc = EvaluateProp(null, cutinf,"KinematicViscosity", null, paramTempInC);
			double tmwDynVisctempDens = EvaluateProp(null, cutinf,"StdLiquidDensity");

			// NaN or FEMPTY on either input leaves dynvisc as FEMPTY.
			if ((double.IsNaN(tmwDynVisc)) || double.IsNaN(tmwDynVisctempDens) || (tmwDynVisc == FEMPTY) || (tmwDynVisctempDens == FEMPTY))
			{
				//conversions between two units systems is done via recalc result
			}
			else
			{
				// Kinematic viscosity times standard liquid density, e.g. 2e-6 * 800 = 1.6e-3.
				dynvisc = tmwDynVisc * tmwDynVisctempDens;
			}
			return dynvisc;
		}


		// For lack of a better name, this calculates the density by knowing how many compontents
		// there are and their molecular weights and liquid densities.
		unsafe private double ReCutStdLiquidDensity(CutInfo cutinf)
		{

			double density_in = FEMPTY;
			double volume = 0;
			double total = 0;
			double[] stdLiqDensity = null;
			double[] mwVals = null; 

            stdLiqDensity = GetAfamMicroCutProps("StdLiquidDensity");
            mwVals = GetAfamMicroCutProps("MolecularWeight");
            double finalResult;
			// The loop runs over the density array, so the mole composition and molecular weight
			// arrays must be at least as long.
			for (int i = 0; i < stdLiqDensity.Count(); i++)
			{
                // Rows with a negative fraction or molecular weight, or a non-positive density,
                // add neither mass nor volume.
                if ((cutinf.myMolcomposition[i] < 0) || (mwVals[i]< 0) || (stdLiqDensity[i] <= 0)) continue;
                volume += cutinf.myMolcomposition[i] * mwVals[i] / stdLiqDensity[i];
                total += cutinf.myMolcomposition[i] * mwVals[i];
			}
			// Total mass over total volume. Example: x = 0.5, 0.5; MW = 100, 200; density = 700,
			// 800 gives 150 / (0.0714 + 0.125) = 763.6.
			finalResult = total / volume;
            // Results below 1e-6 are reported as FEMPTY rather than as a density.
            if (finalResult < 1e-6)
            {
                density_in = FEMPTY;
            }
            else
                density_in = finalResult;

			return density_in;
			
		}

		///===================================================================================
		///  Blended Refining properties
		///===================================================================================

		/// a special non 1 lin. Refinery mixing rule
		private double RVPIndexBlend(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
		{
			// Stays true only if every row has an empty or zero volume, or an empty RVP.
			bool allNulls = true;

            double RVPIndex = 0;

            double[] PropVals = GetAfamMicroCutProps("RVP", api);
            if (PropVals == null) return FEMPTY;


			for (int i = 0; i < PropVals.Count(); i++)
			{

                if ((cutinf.myVolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY) || (cutinf.myVolcomposition[i] == 0))
                {
                    continue;
                }

				allNulls = false;
				// A row with RVP at or below 1e-7 still counts as data, so the result is not
				// FEMPTY, but it adds nothing to the index.
				if (PropVals[i] <= 0.0000001)
					continue; // no contribution from this component
				// Each row adds volume * (0.145*RVP)^1.25. The sum is not divided by total volume.
				double rvpFactor = Math.Pow(PropVals[i] * 0.145,1.25);
				RVPIndex += cutinf.myVolcomposition[i] * rvpFactor;
			}
			if (allNulls)
				return FEMPTY;

			// This inverts the per-row transform. One row with volume 1.0 and RVP 50 gives
			// 7.25^1.25 = 11.90, then 11.90^0.8 / 0.145 = 50.
			RVPIndex = Math.Pow(RVPIndex, 0.8) / 0.145;
			return RVPIndex;
		}
		//*** convert in SI units
		private double VolumeBlend(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
		{
			double retVal = 0;

			double volblended = 0;
			double[] PropVals = GetAfamMicroCutProps(propName, api);

            if (PropVals == null) return FEMPTY;

			for (int i = 0; i < PropVals.Count(); i++)
			{

                if ((cutinf.myVolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
                {
                    continue;
                }

                // Only rows where both the fraction and the value are present count toward the
                // threshold.
                volblended += cutinf.myVolcomposition[i];
                retVal += cutinf.myVolcomposition[i] * PropVals[i];
			}
			// The sum is returned without dividing by the blended volume; only a blended volume
			// below the threshold turns it into FEMPTY.
			if (volblended < MinTreshold)
				retVal = FEMPTY;


			return retVal;
		}

        //*** convert in SI units
        // no min check return sum either way
        private double VolumeBlendNoMin(string propName, CutInfo cutinf, IAfamPropertyInstance api = null)
        {
            double retVal = 0;

            double volblended = 0;
            double[] PropVals = GetAfamMicroCutProps(propName, api);

            if (PropVals == null) return FEMPTY;

            for (int i = 0; i < PropVals.Count(); i++)
            {

                if ((cutinf.myVolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
                {
                    continue;
                }

                volblended += cutinf.myVolcomposition[i];
                retVal += cutinf.myVolcomposition[i] * PropVals[i];
			}

            // Unlike VolumeBlend, no threshold applies; only a blended volume of exactly zero
            // yields FEMPTY.
            if (volblended == 0)
                retVal = FEMPTY;

            return retVal;
        }

		// divide by volume % of the cut
		private double VolumeBlendNormalize(string propName, CutInfo cutinf)
		{
            double retVal = 0;
            double volblended = 0;
            double[] PropVals = GetAfamMicroCutProps(propName);

            if (PropVals == null) return FEMPTY;

            for (int i = 0; i < PropVals.Count(); i++)
            {
                if ((cutinf.myVolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
                {
                    continue;
                }

                volblended += cutinf.myVolcomposition[i];
                retVal += cutinf.myVolcomposition[i] * PropVals[i];
            }

            // Volume-weighted mean over the rows that have data, e.g. 0.2 at 10 and 0.3 at 20
            // gives 8/0.5 = 16.
            if (volblended == 0)
                retVal = FEMPTY;
            else retVal /= volblended;

            return retVal;

		}

		private double VolumeBlendUser(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
		{
			double retVal = 0;

            double volblended = 0;
            double[] PropVals = GetAfamMicroCutProps(propName, api);

            if (PropVals == null) return FEMPTY;
			
			bool atleastOneNonNull = false;

            for (int i = 0; i < PropVals.Count(); i++)
            {

                if ((cutinf.myVolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
                {
                    continue;
                }
                      atleastOneNonNull = true;
                volblended += cutinf.myVolcomposition[i];
                retVal += cutinf.myVolcomposition[i] * PropVals[i];
			}
			// FEMPTY only when no row had both a fraction and a value; otherwise the weighted mean
			// over those rows.
			if (!atleastOneNonNull)
				retVal = FEMPTY;
			else
			{
				// divide by volume % of the cut
				retVal = retVal / volblended;
			}
			return retVal;
		}

	private double MassBlend(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
	{
		double retVal = 0;

		double massblended = 0;
        double[] PropVals = GetAfamMicroCutProps(propName, api);

        if (PropVals == null) return FEMPTY;

        for (int i = 0; i < PropVals.Count(); i++)
        {
            if ((cutinf.myMasscomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
            {
                continue;
            }

            massblended +=cutinf. myMasscomposition[i];
            retVal +=cutinf. myMasscomposition[i] * PropVals[i];
		}
		// Mass-weighted sum, not a mean; FEMPTY when the mass fraction with data is below the
		// threshold.
		if (massblended < MinTreshold)
			retVal = FEMPTY;


		return retVal;
	}

	private double MassBlendUser(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
	{
		double retVal = 0;

		double massblended = 0;
        double[] PropVals = GetAfamMicroCutProps(propName, api);

        if (PropVals == null) return FEMPTY;
			
		bool atleastOneNonNull = false;

        for (int i = 0; i < PropVals.Count(); i++)
        {

            if ((cutinf.myMasscomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
            {
                continue;
            }
                atleastOneNonNull = true;
            massblended += cutinf.myMasscomposition[i];
            retVal += cutinf.myMasscomposition[i] * PropVals[i];
		}
		// FEMPTY only when no row had both a mass fraction and a value.
		if (!atleastOneNonNull)
			retVal = FEMPTY;
		else
		{
			// divide by mass % of the cut
			retVal = retVal / massblended;
		}
		return retVal;
	}
	private double MoleBlend(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
	{
		double retVal = 0;

		double molarblended = 0;
        double[] PropVals = GetAfamMicroCutProps(propName, api);

        if (PropVals == null) return FEMPTY;

        for (int i = 0; i < PropVals.Count(); i++)
        {
                if ( ( cutinf.myMolcomposition[i] == FEMPTY) || ( PropVals[i] == FEMPTY)) {
					continue;
				}
                molarblended += cutinf.myMolcomposition[i];
                retVal += cutinf.myMolcomposition[i] * PropVals[i];
        }
        // Mole-weighted sum, not a mean; FEMPTY when the mole fraction with data is below the
        // threshold.
        if (molarblended < MinTreshold)
            retVal = FEMPTY;

        return retVal;
	}
	private double MoleBlendUser(string propName, CutInfo cutinf, double MinTreshold, IAfamPropertyInstance api = null)
	{
		double retVal = 0;

		double molarblended = 0;
        double[] PropVals = GetAfamMicroCutProps(propName, api);
		if (PropVals == null) return FEMPTY;
			
		bool atleastOneNonNull = false;

        for (int i = 0; i < PropVals.Count(); i++)
        {

            if ((cutinf.myMolcomposition[i] == FEMPTY) || (PropVals[i] == FEMPTY))
            {
                continue;
            }
            atleastOneNonNull = true;
            molarblended += cutinf.myMolcomposition[i];
            retVal += cutinf.myMolcomposition[i] * PropVals[i];
		}
		// FEMPTY only when no row had both a mole fraction and a value.
		if (!atleastOneNonNull)
			retVal = FEMPTY;
		else
		{
			// divide by mole % of the cut
			retVal = retVal / molarblended;
		}
		return retVal;
	}

    // Called from UpdateBlendedUserPropertiesFromAFAM()
    private double BlendUserProperty(IAfamProperty prop, CutInfo cutinf)
    {
        double[] mixVals = GetAfamMicroCutProps(prop.Name);

        // figure out blending method
        double[] compositions = null; // composition values (molefrac, weightfrac, volfrac)
        // The property's blending method selects which composition weights the rows; any
        // unrecognised name falls back to volume.
        switch (prop.BlendingMethod)
        {
            case "MassBlend":
                compositions = cutinf.myMasscomposition;
                break;
            case "VolumeBlend":
                compositions = cutinf.myVolcomposition;
                break;
            case "MoleBlend":
                compositions = cutinf.myMolcomposition;
                break;
            default:
                compositions = cutinf.myVolcomposition; // unknown method, default to volume
                break;
        }

        if (mixVals == null || compositions == null)
            return FEMPTY;

        // A mixing equation outside 1 to 5 leaves the result FEMPTY.
        double retVal = FEMPTY ;

        // use empty values in calc -> if this changes, modify existing user props
        bool usePure = prop.UseEmpty == 1;

        // get equation type
        switch ( prop.MixingEquation)
        {
            case 1:
				retVal = BlendUserRuleA(mixVals, compositions, prop.MinThreshold, prop.MixingParams, usePure);
                break;
            case 2:
				retVal = BlendUserRuleB(mixVals, compositions, prop.MinThreshold, prop.MixingParams, usePure);
                break;
            case 3:
				retVal = BlendUserRuleC(mixVals, compositions, prop.MinThreshold, prop.MixingParams, usePure);
                break;
            case 4:
				retVal = BlendUserRuleD(mixVals, compositions, prop.MinThreshold, prop.MixingParams, usePure);
                break;
            case 5:
				retVal = BlendUserRuleE(mixVals, compositions, prop.MinThreshold, prop.MixingParams, usePure);
                break;
        }

        return retVal;
    }

    /// <summary>
    /// Adjust a pure value such that a blend with a different fraction of pure (because of unexpected yield) has the same value
    /// Useful for repair adjust when one of the yields becomes constrained
    /// </summary>
    /// <param name="prop">Final assay property/param</param>
    /// <param name="mixVal">value of the property in the final blend</param>
    /// <param name="pureVal">value of the propertyin the volume normalized pure</param>
    /// <param name="pureFrac">fraction of the pure actually used in the blend</param>
        /// <param name="pureFracWithEmpty">fraction of the pure actually used (vol normalized) in the blend with empties</param>
    /// <returns>adjusted value of the property such that if used to blend repacking yields the same property value as before</returns>
    public double AdjustUserProperty(IAfamProperty prop, double mixVal, double pureVal, double pureFrac, double pureFracWithEmpty)
    {
        double retVal = FEMPTY;

        // use empty values in calc -> if this changes, modify existing user props
        bool usePure = prop.UseEmpty == 1;

        // Dispatches on the same equation number as BlendUserProperty, so each adjust routine
        // inverts its matching blend rule.
        switch (prop.MixingEquation)
        {
            case 1:
                retVal = AdjustUserPropA(mixVal, pureVal, pureFrac, prop.MixingParams, usePure, pureFracWithEmpty);
                break;
            case 2:
                retVal = AdjustUserPropB(mixVal, pureVal, pureFrac, prop.MixingParams, usePure, pureFracWithEmpty);
                break;
            case 3:
                retVal = AdjustUserPropC(mixVal, pureVal, pureFrac, prop.MixingParams, usePure, pureFracWithEmpty);
                break;
            case 4:
                retVal = AdjustUserPropD(mixVal, pureVal, pureFrac, prop.MixingParams, usePure, pureFracWithEmpty);
                break;
            case 5:
                retVal = AdjustUserPropE(mixVal, pureVal, pureFrac, prop.MixingParams, usePure, pureFracWithEmpty);
                break;
        }

        return retVal;
    }

    //Handle user properties:
    // Procedure to enable/disable array so that blendvalues do not use pure value (just like LPG cut)
    // If the property has a valid value in the pure state then 'pure' is included in the list of cuts for linear blending.
    // break off when conversion is out of range for unblended value for properties that are formulas only.
    private void FilterUserPropByName(IAfamAssay assay, string name)
    {
        // First throws if the property has no instance, so the name must exist among the micro cut
        // properties.
        var inst = assay.MicroCuts.Properties.PropertyInstancesForProperty(name).First();

        if (inst != null)
        {
            if (inst.Property.IsFormula) // a property that is defined by formula only i.e. not available to be measured by a lab
                FilterUserProps(assay, inst);
        }
    }

    //Handle user properties:
    // There are 2 ways this can be done and each has it's own merits:
    // Mark results of formula forward transform as Empty, this changes the values reported by the recalc for non-pure microcuts
    // Use Concattenated curves: Rerun WRITETEMP() with a list of valid microcuts and use the 100 pt Y values for backward blending - this changes blended results for non-pure microcuts.
    // For now use the first method (also maintains behavior in the DCS).
    private void FilterUserProps(IAfamAssay assay, IAfamPropertyInstance inst, bool usePure = true)
    {
        // MixingParams must hold at least five entries.
        double a = inst.Property.MixingParams[0];
        double b = inst.Property.MixingParams[1];
        double c = inst.Property.MixingParams[2];
        double d = inst.Property.MixingParams[3];
        double e = inst.Property.MixingParams[4];

        int iLoc = assay.MicroCuts.Properties.IndexOf(inst);
        double[] propValues = GetAfamProps(assay.MicroCuts, inst.Property.Name);

        // SKIP pure if requested
        int imin = 0;
        // With usePure true, rows up to and including _pureIndex are left as they are.
        if (usePure)
            imin = _pureIndex + 1;

        for (int i = imin; i < propValues.Count(); i++)
        {
            double val = propValues[i];

            bool empty = false;
            bool zero = false;

            if (val == FEMPTY)
                continue;

            // Each case repeats the domain checks of the matching blend rule. A value that rule
            // could not transform is marked FEMPTY here, so blends and reports agree.
            switch (inst.Property.MixingEquation)
            {
                case 1:
                       if ( (d * val + c) / e < 0 || Math.Pow((d * val + c) / e, a) * b < 0)
                       {
                           empty = true;
                       }
                    break;
                case 2:
                    // Logarithms are not taken below 1e-6, matching BlendUserRuleB.
                    if (val < 0.000001 || Math.Pow(Math.Log(val), a) * b < 0)
                    {
                        empty = true;
                    }
                    break;
                case 3:
                    {
                        if (b * val > 100)
                        {
                            empty = true;
                            break;
                        }

                        double rv = a * val + Math.Pow(10, b * val);
                        // a*0 + 10^0 = 1, so a value whose transform is about 1 is stored as 0, as
                        // BlendUserRuleC returns.
                        if (rv == 1 || Math.Abs(rv - 1) < 0.000001)
                        {
                            zero = true;
                            break;
                        }
                        if (rv < 0)
                        {
                            empty = true;
                        }
                    }
                    break;

                case 4:
                    {
                        double cnd = a + val * b;
                        if (cnd > 100 || Math.Exp(cnd) < 0)
                        {
                            empty = true;
                        }
                    }
                    break;
                case 5:
                    {
                        double denom = d * val + c;
                        if (denom < 0.000001 || a + b / denom > 100 || Math.Pow(10, a + b / denom) < 0)
                        {
                            empty = true;
                        }
                    }
                    break;
            }

            if (empty)
            {
                // Entries overwritten here feed later blends as empty values.
                assay.MicroCuts[i, iLoc].SetValueSI(FEMPTY, false);
            }
            else if (zero)
            {
                assay.MicroCuts[i, iLoc].SetValueSI(0, false);
            }
        }
    }

	/// <summary>
	/// Calculates the value of an arbitrary user defined property of a blend based on the property and the composition
	/// from the method used to blend and parameters for the calculation.
	/// Note that using these functions can cause an exception if the property is not well behaved and/or the blend
	/// parameters are not well behaved.  The Argument exception should then be handled.
	/// </summary>
	/// <param name="propVals">wildcard array of values of the cut properties in SI units</param>
	/// <param name="cutComposition">array of composition used to weight the cuts (volume, weight or mole)</param>
	/// <param name="MinThreshold">minimum composition necessary to compute this property</param>
	/// <param name="Fparams">Array of parameters (5) used by the blend rule.  See the documentation
	/// for a given rule to see which given parameters should be in the 5 element array.</param>
	/// <param name="useEmpty">Include empty values in summation</param>
	/// <returns></returns>
	public double BlendUserRuleA(double[] propVals, double[] cutComposition, double MinThreshold, List<double> Fparams, bool useEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		if (((Math.Abs(a) > 100) || (Math.Abs(a) < 0.01) || (Math.Abs(d) < 0.000001))
			|| (Math.Abs(e) < 0.000001))
			return FEMPTY;

		// Forward transform f(x) = ((d*x + c)/e)^a. The b-scaled weighted mean of f is inverted
		// below, which is why a, d and e must be away from zero.
		double retVal = 0;
		double volFound = 0;

		int nCuts = cutComposition.Count();
		for (int i = 0; i < nCuts; i++)
		{
			double xm = propVals[i];
			double vol = cutComposition[i];

            if (vol < 0)
                continue; // empty -> skip it

			// for d1: handle pure invalid/null values
			if ((xm == FEMPTY) || ((a < 1) && ((d * xm + c) / e < 0)))
			{
				// With a below 1, a negative base would make Pow return NaN, so such rows are left
				// out.
				continue;
			}
			volFound += vol;
			retVal += vol * Math.Pow((d * xm + c) / e, a);
		}

		// The zero check keeps the division below from running with no contributing volume.
		if ((volFound < MinThreshold) || (volFound == 0)) return FEMPTY;

        if (!useEmpty) // only use volume fraction found over volume fraction actually used
            retVal /=  volFound;

			retVal = retVal * b;
			// Pow of a negative base with a fractional exponent 1/a returns NaN, so this case is
			// reported as FEMPTY.
			if ((retVal < 0) && (Math.Abs(a) > 1))
			{
				return FEMPTY;
			}
			// Example: a=2, b=1, c=0, d=1, e=1 and values 2 and 4 at 0.5 each give f = 4 and 16, a
			// mean of 10, and sqrt(10) = 3.162.
			retVal = (e * Math.Pow(retVal, (1.0 / a)) - c) / d;

		return retVal;
	}

    // adjust a user blend property by undoing the repacking blend operation of a single user property
    // yield(prop) = 100.f * mix(propFrac * pow((d * propVal + c) / e, a)) + pureFrac * pow((d * pureVal + c) / e, a)
    // where mixVal is yield(a), pureVal is yield(t=0), and pureFrac is max pure yield.
    public double AdjustUserPropA(double mixVal, double pureVal, double pureFrac, List<double> Fparams, bool useEmpty, double pureFracWithEmpty)
    {
        // Solves for the non-pure value x so that pureFrac*f(pure) + (1 - pureFracWithEmpty)*f(x)
        // equals f(mixVal)/b times the fraction used. pureFracWithEmpty must not be 1.
        double a = Fparams[0];
        double b = Fparams[1];
        double c = Fparams[2];
        double d = Fparams[3];
        double e = Fparams[4];

        // check invalid conditions for blend criteria per a set of syntypes
        if (((Math.Abs(a) > 100) || (Math.Abs(a) < 0.01)))
            return FEMPTY;

        // now have 2 options for normalizing the calcuation:
        // 1. to add empty to the denominator (normalizing with empties, i.e. the blend uses all volume, even for empties cuts)
        // 2. Just normalize with respect to the positive cuts, just like in AddRuleProperty (i.e. recalcing the blend "pretends" the empties don't exist)
        double mult = 1.0;

        //remove previous blend part
        double denominator = (1 - pureFracWithEmpty);
        // Without empties the blend was divided by the volume actually used, so that total is
        // multiplied back before removing the pure part.
        if (!useEmpty)
            mult = pureFrac + denominator;

        double num0 = Math.Pow((d * mixVal + c) / e, a) * mult;

        double pureValBlended = pureFrac * Math.Pow((d * pureVal + c) / e, a);
        // Example with a=b=d=e=1, c=0 and useEmpty: mix 10, pure 4, fractions 0.5 give (10 -
        // 2)/0.5 = 16, and 0.5*4 + 0.5*16 = 10.
        double retVal0 = Math.Pow((num0 / b - pureValBlended) / denominator, 1.0 / a);

        retVal0 = (e * retVal0 - c) / d;

        return retVal0;

    }

    /// <summary>
	/// Same as BlendUserRuleA but this user rule uses logarithms.
	/// Syn Property, Blend Index Property and Cloud Point user Props?
	/// </summary>
	public double BlendUserRuleB(double[] propVals, double[] cutComposition, double MinThreshold, List<double> Fparams, bool useEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		// a must fall in range by these results analysis...
		if ((Math.Abs(a) > 100) || (Math.Abs(a) < 0.01))
			return FEMPTY;

		double retVal = 0;
		double volFound = 0;

		int nCuts = cutComposition.Count();
		for (int i = 0; i < nCuts; i++)
		{
			double xm = propVals[i];
			double vol = cutComposition[i];

            // Negative fractions mark empty rows; zero fractions still count but add nothing.
            if (vol < 0)
                continue; // empty -> skip it

			// We dont do log evals below < 1e-6
			if ((xm == FEMPTY) || (xm < 0.000001))
			{
				continue;
			}
			volFound += vol;
			// Forward transform f(x) = ln(x)^a; the result is exp((b*mean)^(1/a)).
			retVal += vol * Math.Pow(Math.Log(xm), a);
		}

		if (volFound < MinThreshold) return FEMPTY;

        if (!useEmpty) // only use volume fraction found over volume fraction actually used
            retVal /=  volFound;

			retVal = retVal * b;

			if ((retVal < 0) && (Math.Abs(a) > 1))
			{
				return FEMPTY;
			}
			else
			{
				double tmp = Math.Pow(retVal, 1.0 / a);
                retVal = Math.Exp(tmp);
			}
		return retVal;
	}

    // adjust a user blend property by undoing the repacking blend operation of a single user property
    public double AdjustUserPropB(double mixVal, double pureVal, double pureFrac, List<double> Fparams, bool useEmpty, double pureFracWithEmpty)
    {
        double a = Fparams[0];
        double b = Fparams[1];
        double c = Fparams[2];
        double d = Fparams[3];
        double e = Fparams[4];

        if ((Math.Abs(a) > 100) || (Math.Abs(a) < 0.01))
            return FEMPTY;

        double mult = 1.0;

        double denominator = (1 - pureFracWithEmpty);
        //remove previous blend part
        if (!useEmpty)
            mult = pureFrac + denominator;

        // mixVal must be positive for the logarithm.
        double num0 = Math.Pow(Math.Log(mixVal), a) * mult;

        double pureValBlended = 0;
        // A negative pure value contributes nothing to the part removed.
        if (pureVal >= 0)
            pureValBlended = pureFrac * Math.Pow(Math.Log(pureVal), a);
        double retVal0 = Math.Pow((num0 / b - pureValBlended) / denominator, 1.0 / a);
        retVal0 = Math.Exp(retVal0);

        return retVal0;

    }

	/// <summary>
	/// Same as blendUserRuleA this user rule uses logarithms.
	///  Cetane number? Maximum True Boiling Point User Props?
	/// </summary>
	public double BlendUserRuleC(double[] propVals, double[] cutComposition, double MinThreshold, List<double> Fparams, bool useEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		if ((Math.Abs(b) > 100) || (Math.Abs(b) < 0.01))
			return FEMPTY;

		// The bounds start inverted so the first valid row sets both; they later clamp the Newton
		// steps.
		double minXm = 1E+10;
		double maxXm = -1E+10;
		double rhsSum = 0;

        double volFound = 0;

		int nCuts = cutComposition.Count();
		for (int i = 0; i < nCuts; i++)
		{
			double xm = propVals[i];
			double vol = cutComposition[i];
            // This rule skips zero fractions as well as negative ones.
            if (vol <= 0)
                continue; // skip this cut

			// For d3, if value is -32767 that is invalid and we will skip that row
			if ((xm == FEMPTY))
				continue;

			maxXm = Math.Max(maxXm, xm);
			minXm = Math.Min(minXm, xm);
			// One row with b*x above 100 aborts the whole blend.
			if ((b * xm) > 100)
				return FEMPTY;
			volFound += vol;
			// Forward transform f(x) = a*x + 10^(b*x). It has no closed-form inverse, so it is
			// solved iteratively below.
			rhsSum += vol * (a * xm + Math.Pow(10, b * xm));
		}

		if (volFound < MinThreshold) return FEMPTY;

        if (!useEmpty) // only use volume fraction found over volume fraction actually used
            rhsSum /= volFound;

		// Since f(0) = 1 for any a and b, a sum of about 1 has the root 0.
		if ((rhsSum == 1) || (Math.Abs(rhsSum - 1) < 0.000001))
		{
			return 0;
		}
		if (rhsSum < 0)
		{
			return FEMPTY;
		}
		else
		{
			// xStratA ignores the exponential term and xStratB ignores the linear term. The
			// smaller estimate seeds the iteration.
			double xStratA = FEMPTY;
			double xStratB = FEMPTY;
			double LOG10 = Math.Log(10.0);
			if (Math.Abs(a) > 1E-06)
				xStratA = rhsSum / a;
			if (Math.Abs(b) > 1E-06)
				xStratB = Math.Log(rhsSum) / (b * LOG10);
			else if (Math.Abs(a) > 1E-06)
				xStratA = (rhsSum - 1) / a;

			double gXm = FEMPTY;
			if ((xStratA != FEMPTY) && (xStratB != FEMPTY))
				gXm = Math.Min(xStratA, xStratB);
			else if (xStratA != FEMPTY)
				gXm = xStratA;
			else if (xStratB != FEMPTY)
				gXm = xStratB;
			else
				gXm = (minXm + maxXm) / 2.0;

			// Newton iteration on a*x + 10^(b*x) - rhsSum, with each step clamped to the range of
			// the contributing values.
			int numIter = 50;
			double versOld = FEMPTY;
			double val = 0;
			double slope = 0;
			double ex = 0;

			int i;
			for (i = 0; i < numIter; i++)
			{
				ex = Math.Exp( LOG10 * b * gXm);
				val = a * gXm + ex - rhsSum;
				slope = a + LOG10 * b * ex;
				if ((Math.Abs(val) < 0.000001) || (Math.Abs(slope) < 1E-30) || (Math.Abs(val / slope) < 1E-06))
				{
					break;
				}
				else
				{
					versOld = gXm - val / slope;
					gXm = Math.Min(versOld, maxXm); // When versOld is NaN, see behaviour below
					gXm = Math.Max(gXm, minXm); // .NET behavior: max(NaN, 1) returns NaN.
				}
			}

			// Reaching the iteration limit means no convergence, including when a NaN guess
			// carried through every step.
			if (i == numIter)
				return FEMPTY;

			return gXm;
		}
	}
	

	public double AdjustUserPropC(double mixVal, double pureVal, double pureFrac, List<double> Fparams, bool useEmpty, double pureFracWithEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		if ((Math.Abs(b) > 100) || (Math.Abs(b) < 0.01))
			return FEMPTY;

		// With no rows to bound the root, the clamp is wide open.
		double minXm = -1E+10;
		double maxXm = 1E+10;

		double mult = 1.0;
		double denominator = 1.0 - pureFracWithEmpty;
		//remove previous blend part
		if (!useEmpty)
			mult = pureFrac + denominator;

		// blended value with pure layer.
		double rhsSum = (a * mixVal + Math.Pow(10, b * mixVal)) * mult;

        double pureValBlended = 
            pureFrac * (a * pureVal + Math.Pow(10, b * pureVal));

        //remove pure part                                                               
        double tmpval = (rhsSum - pureValBlended) / denominator;

		// tmpval is the transform of the value sought once the pure part is removed; it is solved
		// as in BlendUserRuleC.
		double xStratA = FEMPTY;
		double xStratB = FEMPTY;
		double LOG10 = Math.Log(10.0);
		if (Math.Abs(a) > 1E-06)
			xStratA = tmpval / a;
		if (Math.Abs(b) > 1E-06)
			xStratB = Math.Log(tmpval) / (b * LOG10);
		else if (Math.Abs(a) > 1E-06)
			xStratA = (tmpval - 1) / a;

		// If neither estimate applies, the blended value itself is the starting guess.
		double gXm = FEMPTY;
		if ((xStratA != FEMPTY) && (xStratB != FEMPTY))
			gXm = Math.Min(xStratA, xStratB);
		else if (xStratA != FEMPTY)
			gXm = xStratA;
		else if (xStratB != FEMPTY)
			gXm = xStratB;
		else
			gXm = mixVal;

		int numIter = 50;
		double versOld = FEMPTY;
		double val = 0;
		double slope = 0;
		double ex = 0;

		int i;
		for (i = 0; i < numIter; i++)
		{
			ex = Math.Exp(LOG10 * b * gXm);
			val = a * gXm + ex - tmpval;
			slope = a + LOG10 * b * ex;
			if ((Math.Abs(val) < 0.000001) || (Math.Abs(slope) < 1E-30) || (Math.Abs(val / slope) < 1E-06))
			{
				break;
			}
			else
			{
				versOld = gXm - val / slope;
				gXm = Math.Min(versOld, maxXm); // When versOld is NaN, see behaviour below
				gXm = Math.Max(gXm, minXm); // .NET behavior: max(NaN, 1) returns NaN.
			}
		}

		if (i == numIter)
			return FEMPTY;

		return gXm;
	}
	
	/// <summary>
	/// Similar to fitExp, same except:  weighted by volume a + bx.  Comp index instead of Vush 
	/// </summary>
	/// <param name="propVals"></param>
	/// <param name="cutComposition"></param>
	/// <param name="MinThreshold"></param>
	/// <param name="Fparams"></param>
	/// <param name="useEmpty"></param>
	/// <returns></returns>
	public double BlendUserRuleD(double[] propVals, double[] cutComposition, double MinThreshold, List<double> Fparams, bool useEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		if ((Math.Abs(a) > 100) || (Math.Abs(b) < 0.000001))
			return FEMPTY;

		double rhsSum = 0;
		double volFound = 0;

		int nCuts = cutComposition.Count();
		for (int i = 0; i < nCuts; i++)
		{
			double vol = cutComposition[i];
            if ( vol < 0)
                continue; // empty skip it
			double xm = propVals[i];

			if (xm == FEMPTY)
				continue;
			// Forward transform exp(a + b*x); an exponent above 100 aborts the blend.
			double arg = Fparams[0] + xm * Fparams[1];
			if (arg > 100)
				return FEMPTY;
            volFound += vol;
            rhsSum += vol * Math.Exp(arg);
		}
        if (volFound < MinThreshold) return FEMPTY;

        if (!useEmpty) // only use volume fraction found over volume fraction actually used
            rhsSum /= volFound;

		// Inverse (ln S - a)/b. Example: a=0, b=1 and values 1 and 2 at 0.5 each give a mean of
		// 5.054 and ln = 1.620.
		if (rhsSum >= 0)
			return (Math.Log(rhsSum) - Fparams[0]) / Fparams[1];
		else
			return FEMPTY;
	}

    public double AdjustUserPropD(double mixVal, double pureVal, double pureFrac, List<double> Fparams, bool useEmpty, double pureFracWithEmpty)
    {
        double a = Fparams[0];
        double b = Fparams[1];
        double c = Fparams[2];
        double d = Fparams[3];
        double e = Fparams[4];

        // check invalid conditions for blend criteria per a set of syntypes
        if ((Math.Abs(a) > 100) || (Math.Abs(b) < 0.000001))
            return FEMPTY;

        //**** needs to add up the new (denom.)=fractions to simulate trying to run calc FBP with more empty from revised FBP index, etc.
        double mult = 1.0;
        double denominator = 1.0 - pureFracWithEmpty;
        //remove previous blend part
        if (!useEmpty)
            mult = pureFrac + denominator;

        // Same unwinding as AdjustUserPropA, with exp(a + b*x) as the transform.
        double rhsSum = Math.Exp(a + mixVal * b) * mult;
        double pureValBlended = pureFrac * Math.Exp(a + pureVal * b);
        double tmpval = (rhsSum - pureValBlended) / denominator;

        double retVal = (Math.Log(tmpval) - a) / b;

        return retVal;
    }

    /// <summary>
	/// add rule E
	///  TCF was this modelid = 393; Acid Point User Props?   
	///  Analine Point User Props?   
	///  Conradson Carbon Residue User Props?  
	///  Cetane Index User Props?  
	///  Smoke Point User Props?  
	/// </summary>
	/// <param name="propVals"></param>
	/// <param name="cutComposition"></param>
	/// <param name="MinThreshold"></param>
	/// <param name="Fparams"></param>
	/// <param name="useEmpty"></param>
	/// <returns></returns>
	public double BlendUserRuleE(double[] propVals, double[] cutComposition, double MinThreshold, List<double> Fparams, bool useEmpty)
	{
		double a = Fparams[0];
		double b = Fparams[1];
		double c = Fparams[2];
		double d = Fparams[3];
		double e = Fparams[4];

		// check invalid conditions for blend criteria per a set of syntypes
		if (((Math.Abs(a) > 100) || (Math.Abs(b) < 0.000001)) || (Math.Abs(d) < 0.000001))
			return FEMPTY;

		double rhsSum = 0;
		double volFound = 0;

		int nCuts = cutComposition.Count();
		for (int i = 0; i < nCuts; i++)
		{
			double vol = cutComposition[i];
            if ( vol < 0)
                continue; // empty skip it
			double xm = propVals[i];

			// Rows where d*x + c is near zero are skipped to avoid dividing by it.
			double den = d * xm + c;

			if ((xm == FEMPTY) || (Math.Abs(den) < 0.000001))
				continue;
			// Forward transform 10^(a + b/(d*x + c)); an exponent above 100 aborts the blend.
			double arg = a + b / den;
			if (arg > 100)
				return FEMPTY;
            volFound += vol;
            rhsSum += vol * Math.Pow(10, arg);
		}

		if (volFound < MinThreshold) return FEMPTY;

        if (!useEmpty) // only use volume fraction found over volume fraction actually used
            rhsSum /= volFound;

		// Inverse x = (b/(log10 S - a) - c)/d.
		if (rhsSum >= 0)
			return (b / (Math.Log(rhsSum) / Math.Log(10) - a) - c) / d;
		else
			return FEMPTY;
	}

    public double AdjustUserPropE(double mixVal, double pureVal, double pureFrac, List<double> Fparams, bool useEmpty, double pureFracWithEmpty)
    {
        double a = Fparams[0];
        double b = Fparams[1];
        double c = Fparams[2];
        double d = Fparams[3];
        double e = Fparams[4];

        // check invalid conditions for blend criteria per a set of syntypes
        if ((Math.Abs(a) > 100) || (Math.Abs(b) < 0.000001) || (Math.Abs(d) < 0.000001))
            return FEMPTY;

        //**** needs to add up the new (denom.)=fractions to simulate trying to run calc FBP with more empty from revised FBP index, etc.
        double mult = 1.0;
        double denominator = 1.0 - pureFracWithEmpty;
        //remove previous blend part
        if (!useEmpty)
            mult = pureFrac + denominator;

        // Same unwinding as AdjustUserPropA, with 10^(a + b/(d*x + c)) as the transform and its
        // inverse applied after Log10.
        double rhsSum = Math.Pow(10, a + b / (d * mixVal + c)) * mult;
        double pureValBlended = pureFrac * Math.Pow(10, a + b / (d * pureVal + c));
        double tmpval = Math.Log10((rhsSum - pureValBlended) / denominator);

        tmpval = b / (tmpval - a);
        tmpval = (tmpval - c) / d;

        return tmpval;
    }
	}
}

/*
 * Fills in back-blend microcut properties for an assay. It covers critical properties taken from
 * each cut's mid boiling temperature and density, partial pure-component blending of the light
 * cuts, cut yields built from per-stream distillation curves, and the conversion of user
 * distillation points into microcut compositions. CalculateBlendData gathers and checks the raw
 * heavy stream's distillation points through GetDataUserInput, builds the list of microcut upper
 * temperatures, and hands off to GetMicroCutYield, which then sets the stream and assay boiling
 * ends. The yield methods share the isCutYieldByVol flag and IsHeavyCutsByVol list with the rest
 * of the class, so PrepareCutYields must run before SetCutYieldsHeavyOnly.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelneLia.TorroRex.Infrastructure;
    using static BelneLia.TorroRex.PropCalculatorWrapper.Properties.AFAMPropCalculatorResources;

    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

		/// <summary>
		/// For each microcut, derives critical temperature, pressure, volume and the
		/// OmegaSRK/Accentricity value from the mid boiling temperature (fetched with the Celsius
		/// unit) and the standard liquid density. Only columns that exist (index above -1) are
		/// written. An exception on one cut shows a message box and the loop moves on to the next
		/// cut; columns already written for that cut keep their new values.
		/// </summary>
		public void PopulateCritProps(IAfamAssay assay)
		{
			// Some properties may not be available.
			int critTemperatureIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalTemperature");
			int critPressureIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalPressure");
			int critVolumeIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalVolume");
			int omegaSRKIndex = FindPropertyIndex(assay.MicroCuts.Properties, "OmegaSRK");
			int accentricIndex = FindPropertyIndex(assay.MicroCuts.Properties, "Accentricity");
			// An index of -1 means the column is absent; every write below checks for this first.
			int balPropIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CentroidBoilTemp");
			IAfamUnitValue convertUnit = _unitTable.FindDimension("Temperature").FindValue("C");
			// Densities are read once, and dens[i] is taken as the density of cut i.
			double[] dens = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
			for (int i = 0; i < assay.MicroCuts.Cuts.Length; ++i) {
				try {
					var cut = assay.MicroCuts.Cuts[i];

					double midBoilingTemp = GetMidBoilingTemp(convertUnit, cut, assay);
					double density = dens[i];

					// A missing or invalid centroid value is backfilled with the mid boiling
					// temperature; valid values are left as they are.
					if (balPropIndex > -1 && !IsValidPropertyValue(assay.MicroCuts[i, balPropIndex])) {
						assay.MicroCuts[i, balPropIndex].ValueSI = midBoilingTemp;
					}

					// Default kept when the temperature in kelvin is 300 or less, e.g. a cut at 20
					// C (293.15 K) keeps it; the same threshold guards every correlation below.
					double tc_twuCalc = 152.049005126953;
					if (midBoilingTemp + 273.15 > 300) {
						// The correlation works in kelvin, and its result is shifted back by
						// 273.15 before it is stored.
						tc_twuCalc = PC_tc_twu(midBoilingTemp + 273.15, density) - 273.15;
					}
					if (critTemperatureIndex > -1) {
						assay.MicroCuts[i, critTemperatureIndex].ValueSI = tc_twuCalc;
					}

					double pc_twu_Calc = 3796.6201171875;
					if (midBoilingTemp + 273.15 > 300) {
						pc_twu_Calc = PC_pc_twu(midBoilingTemp + 273.15, density);
					}
					if (critPressureIndex > -1) {
						assay.MicroCuts[i, critPressureIndex].ValueSI = pc_twu_Calc;
					}

					double vc_twu_Calc = 0.254990011453629;
					if (midBoilingTemp + 273.15 > 300) vc_twu_Calc = PC_vc_twu(midBoilingTemp + 273.15, density);
					if (critVolumeIndex > -1) {
						assay.MicroCuts[i, critVolumeIndex].ValueSI = vc_twu_Calc;
					}

					double w_twu_Calc = 0.20100000500679;
					// Uses the critical pressure and temperature computed just above, with the
					// temperature shifted back up by 273.15, so those two steps must come first.
					if (midBoilingTemp + 273.15 > 300) w_twu_Calc = PC_w_twu(midBoilingTemp + 273.15,
																   pc_twu_Calc,
																   tc_twuCalc + 273.15,
																   density);
					// The same value is written to both the OmegaSRK and Accentricity columns.
					if (omegaSRKIndex > -1) {
						assay.MicroCuts[i, omegaSRKIndex].ValueSI = w_twu_Calc;
					}
					if (accentricIndex > -1) {
						assay.MicroCuts[i, accentricIndex].ValueSI = w_twu_Calc;
					}
				}
				catch (Exception e) {
					System.Windows.MessageBox.Show(e.Message);
				}
			}
		}

		/// <summary>
		/// Splines the input values onto the microcut column one past _pureIndex, then recomputes
		/// the microcut properties from the given cuts with the back-blend flag set to true.
		/// </summary>
		public void ShiftInputDensityBackblend(IAfamAssay assay,
									   IAfamPropertyInstance inst,
									   List<IAfamCutDescription> cuts,
									   double[] inputVals,
									   List<double> inputT,
									   List<double> bt,
									   IAfamPropertyInstance microInst)
		{
			int index = _pureIndex + 1;

			SplineProperty(assay, index, microInst, bt, inputT, inputVals);
			
			PopulateMicroCutGivenDensityBackBlend(assay, cuts, true); 
		}

		/// <summary>
		/// Writes the supplied microcut densities first, so the recalculation that follows works
		/// from them; a null inputCuts falls back to the raw heavy stream's cuts.
		/// </summary>
		public void BackblendDoShiftDensity(IAfamAssay assay, List<double> microcutdensity, List<IAfamCutDescription> inputCuts = null)
		{
			PopulateMicrocutDensity(assay, microcutdensity);
			if (inputCuts == null) inputCuts = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ToList();
			PopulateMicroCutGivenDensityBackBlend(assay, inputCuts, true);
		}


		// Blend Pure Cut handling.

		public int BBPureCutIndex(IAfamAssay assay)
		{
			
			// Walks the light microcuts and stops at the first whose lower temperature ValueSI
			// reaches 250. The first cut is balanced as wholly pure material; later cuts are
			// blended by the sum of their qualifying volume fractions. Returns -1 if the first
			// cut's pure properties fail. Otherwise it returns the number of later cuts blended
			// while every earlier cut succeeded. It returns early with the count so far when a sum
			// exceeds 1 or a blended density or molecular weight is not positive.
			double MinLiqDensity = 0.001;
			double MaxLiqDensity = 0.999;
			int retVal = 0;
			
			// First() throws when the microcut table has no StdLiquidDensity or no MolecularWeight
			// instance.
			int index = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
			int ind_mw = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());

			bool allPures = true;
			
			foreach (var cut in assay.MicroCuts.Cuts.Cuts)
			{
				if (cut.LowerTemperature.ValueSI >= 250)
				{
					break;
				}

				int cutIndex = assay.MicroCuts.Cuts.IndexOf(cut);

				if (cutIndex == 0)
				{
					// Passing 1 to both balancing calls treats the whole first cut as pure
					// components before its pure properties are read.
					BalancePureMass(assay, cutIndex, 1); 
					BalancePureMoles(assay, cutIndex, 1);

					double pureDensity, pureMolWt;
					if (!PureProperties(assay, cutIndex, out pureDensity, out pureMolWt))
					{
						retVal = -1;
						allPures = false;
					}
				}
				else
				{
					
					

					// Accumulates the cut's volume fractions for the qualifying components only;
					// the total is compared with 1 below.
					double pseudoDensity = 0; 

					
					foreach (var volumeInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
					{
						var volumeIndex = assay.MicroCuts.Properties.IndexOf(volumeInst);
						var compId = volumeInst.Parameter.StringValue;
						var comp = ComponentList.FindComponent(compId);
						if (comp == null)
						{
							continue;
						}

						// Only components found in ComponentList, listed in petroleumComps and
						// with a HysysID below 19999 count; null, empty or FEMPTY cells add
						// nothing.
						if (!petroleumComps.Contains(compId))
						{
							continue;
						}

						if (comp.HysysID < 19999)
						{
							if (assay.MicroCuts[cutIndex, volumeIndex] == null || assay.MicroCuts[cutIndex, volumeIndex].VType == AfamValueType.Empty || assay.MicroCuts[cutIndex, volumeIndex].ValueSI == FEMPTY)
							{
								continue;
							}
							double fraction = assay.MicroCuts[cutIndex, volumeIndex].ValueSI;
							pseudoDensity = pseudoDensity + fraction; 
						}
					}
					
					
					// if total volume is more than 1 it should not goes with the pure calc.

					if (pseudoDensity > 1.0) return retVal;

					// A sum within 0.001 of 1, e.g. 0.9995, makes the cut wholly pure; the return
					// value of PureProperties is not checked on this path.
					if (Math.Abs(1 - pseudoDensity) < MinLiqDensity)
					{
						BalancePureMass(assay, cutIndex, 1);
						BalancePureMoles(assay, cutIndex, 1); 
						double pureDens, pureMolWt;
						PureProperties(assay, cutIndex, out pureDens, out pureMolWt);
					}
					else if (Math.Abs(1 - pseudoDensity) < MaxLiqDensity)
					{
						var pureDens = PureDensity(assay, cutIndex);
						var backBlendDensity = assay.MicroCuts[cutIndex, index].ValueSI;
						backBlendDensity = (pureDens - backBlendDensity) * pseudoDensity + backBlendDensity;
						if (backBlendDensity <= 0) return retVal;
						// The density is stored before the molecular weight step, so an early
						// return on a non-positive molecular weight leaves the new density in
						// place.
						assay.MicroCuts[cutIndex, index].SetValueSI(backBlendDensity);  // setting in shift backblend and backblend pure calc.

						var pureMw = PureMolWtBB(assay, cutIndex);
						var backBlendMolWt = assay.MicroCuts[cutIndex, ind_mw].ValueSI;
						backBlendMolWt = (pureMw - backBlendMolWt) * pseudoDensity + backBlendMolWt;
						if (backBlendMolWt <= 0) return retVal;
						assay.MicroCuts[cutIndex, ind_mw].SetValueSI(backBlendMolWt); // backblend calc only
						// Passes both the pure values and the blended values on to the overload
						// that balances the rest of the cut.
						BalancePartialPure(assay, cutIndex, pureDens, pureMw, backBlendDensity, backBlendMolWt);
					}
					else
					{
						// A sum of 0.001 or less, including 0 when no component qualifies, leaves
						// the cut untouched and stops any further cuts from adding to the count.
						allPures = false;
						continue;
					}

					if (allPures) retVal++;
				}
			}
					
			return retVal;
		}
		/// <summary>
		/// Recomputes pure density and molecular weight with false passed to each (for PureMolWtBB
		/// this skips the petroleumComps filter). It reads the cut's current density and molecular
		/// weight from the given columns and balances the partial pure part. Returns true in every
		/// case.
		/// </summary>
		public bool BalancePartialPure(IAfamAssay assay, int cutIndex, int densIndex, int molIndex)
		{
			var pureDens = PureDensity(assay, cutIndex, false);
			double backBlendDensity = assay.MicroCuts[cutIndex, densIndex].ValueSI;

			var pureMw = PureMolWtBB(assay, cutIndex, false);
			double backBlendMolWt = assay.MicroCuts[cutIndex, molIndex].ValueSI;
			BalancePartialPure(assay, cutIndex, pureDens, pureMw, backBlendDensity, backBlendMolWt, false);
			return true;
		}
		/// <summary>
		/// Gathers every microcut index past _pureIndex that holds a positive value in any light
		/// stream array, then rebalances each index once; the set drops indices repeated across
		/// streams.
		/// </summary>
		public bool CheckForPureBalance(IAfamAssay assay, Dictionary<string, double[]> lightMicroValues)
		{
			HashSet<int> pureIndices = new HashSet<int>();

			foreach (var item in lightMicroValues)
			{
				// Indices up to _pureIndex are skipped, e.g. with _pureIndex 2 and
				// {0,0,0,0.3,0,0.1} this adds 3 and 5.
				for (int i = _pureIndex + 1; i < item.Value.Count(); i++)
				{
					if (item.Value[i] > 0) pureIndices.Add(i);
				}
			}
	
			int index = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
			int ind_mw = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());
			foreach(int purecut in pureIndices)
			{
				BalancePartialPure(assay, purecut, index, ind_mw);
			}
			return true;
		}

		/// <summary>
		/// Returns sum(x·density)/sum(x·density/MW) over the qualifying pure components, i.e. their
		/// mass over their moles. For x 0.5, density 600, MW 30 and x 0.5, density 800, MW 80: num
		/// is 700, den is 10+5 = 15, and the result is about 46.7. Returns FEMPTY when nothing
		/// contributes.
		/// </summary>
		public double PureMolWtBB(IAfamAssay assay, int cutIndex, bool checkComponentList = true)
		{
			double num = 0;
			double den = 0;
			foreach (var inst in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
			{
				int Index = assay.MicroCuts.Properties.IndexOf(inst);
				if(checkComponentList)
				{
					if (!petroleumComps.Contains(inst.Parameter.StringValue))
					{
						continue;
					}
				}
			
				var comp = ComponentList.FindComponent(inst.Parameter.StringValue);
				if (comp == null)
				{
					continue;
				}

				if (comp.HysysID < 19999)
				{
					if (assay.MicroCuts[cutIndex, Index] == null || assay.MicroCuts[cutIndex, Index].VType == AfamValueType.Empty || assay.MicroCuts[cutIndex, Index].ValueSI == FEMPTY)
					{
						continue;
					}
					double fraction = 0;
					// A cell that exists but is not a DoubleValue contributes with a fraction of
					// 0.
					if(assay.MicroCuts[cutIndex, Index].VType == AfamValueType.DoubleValue) fraction = assay.MicroCuts[cutIndex, Index].ValueSI;
					double compMW = FEMPTY;
					if(comp.GetPropertyByName("MolecularWeight").VType == AfamValueType.DoubleValue) compMW = comp.GetPropertyByName("MolecularWeight").ValueSI;
					double compDensity = FEMPTY;
					if(comp.GetPropertyByName("StdLiquidDensity").VType == AfamValueType.DoubleValue) compDensity = comp.GetPropertyByName("StdLiquidDensity").ValueSI;

					// Components missing either property are skipped, so compMW is never FEMPTY in
					// the division.
					if(compMW == FEMPTY || compDensity == FEMPTY)
					{
						continue;
					}

					num = num + fraction * compDensity; 
					den = den + fraction * compDensity / compMW;
				}
			}
			if (den == 0) return FEMPTY;
			num = num / den;
			return num; 
		}

		// Cut yields and distillation curve calcs.

		public void PrepareCutYields(IAfamAssay assay)
		{
			// The presence of a CutYieldByVol column on the raw heavy stream decides the basis
			// that SetCutYieldsHeavyOnly uses later.
			if (assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").Any())
			{
				isCutYieldByVol = true;
			}
			else
			{
				isCutYieldByVol = false;
			}
		}
		/// <summary>
		/// Builds volume-basis yields per microcut. Each heavy-stream cut's volume distillation
		/// curve is weighted by that cut's entry in CutVolume, optional light stream arrays are
		/// added, and the result is scaled to percent. If any heavy cut is missing from CutVolume,
		/// the volume and weight yield columns are set to FEMPTY on every microcut and false is
		/// returned.
		/// </summary>
		public bool SetCutYields(IAfamAssay assay, Dictionary<string, double> CutVolume, Dictionary<string, double[]> LightVolume = null)
		{
			double[] CutYields = new double[assay.MicroCuts.Cuts.Cuts.Count()];
			
			string prop = "CutYieldByVol";
			string basis = "vol";
			
			var propInst = assay.MicroCuts.Properties.PropertyInstancesForProperty(prop).First();
			int microCutyieldIndex = assay.MicroCuts.Properties.IndexOf(propInst);
			// Running total of every weighted contribution; it becomes the divisor when light
			// streams are given.
			double divFactor = 0;
            foreach (var cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                double vol;
                if (!CutVolume.ContainsKey(cut.Name))
                {
					var propWt = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").First();
					int microWtyieldIndex = assay.MicroCuts.Properties.IndexOf(propWt);
					for(int i = 0; i < CutYields.Count(); i++)
					{
						assay.MicroCuts[i, microCutyieldIndex].SetValueSI(FEMPTY, false);
						assay.MicroCuts[i,microWtyieldIndex].SetValueSI(FEMPTY, false);
                    }
                    
                    return false; // couldn't calculate 
                }

                vol = CutVolume[cut.Name];
                // Curve position i is added into microcut i, so each curve must be no longer than
                // the microcut list.
                for (int i = 0; i < assay.BackBlend.StreamDistillationCurves[cut.Name][basis].Count(); i++)
                {
                    CutYields[i] = CutYields[i] + vol * assay.BackBlend.StreamDistillationCurves[cut.Name][basis][i];  // volume cut yield
                    divFactor = divFactor + vol * assay.BackBlend.StreamDistillationCurves[cut.Name][basis][i]; 
                }
            }
			
			if(LightVolume != null)
			{
				foreach (var item in LightVolume)
				{
					// Every light stream key must also be present in CutVolume, or the indexer
					// throws KeyNotFoundException.
					var volFactor = CutVolume[item.Key];
					for(int i = 0; i < item.Value.Count();i++)
					{
						CutYields[i] = CutYields[i] + volFactor * item.Value[i];
						divFactor = divFactor + volFactor * item.Value[i];
					}
				}
			}
			else divFactor = 100; // assume its 100 for the full heavy stream.

			// Without light streams the divisor is fixed at 100, so a summed contribution of 25
			// stays 25. With light streams, a contribution of 30 over a total of 120 gives 25.
			for (int i = 0; i < CutYields.Count(); i++)
			{
				// A new value object is created for each cell and assigned in place of the old
				// one.
				var prop1 = assay.MicroCuts.Create(propInst);
				prop1.ValueSI = 100 * CutYields[i] / divFactor;
				assay.MicroCuts[i, microCutyieldIndex] = prop1;
			}
			return true; 
		}
		/// <summary>
		/// Works like SetCutYields, but each cut's weight comes from the raw heavy stream's own
		/// yield column, on the basis chosen by isCutYieldByVol. The weighted sums are stored
		/// without normalising.
		/// </summary>
		public void SetCutYieldsHeavyOnly(IAfamAssay assay)
		{
			double[] CutYields = new double[assay.MicroCuts.Cuts.Cuts.Count()];

			string prop = "";
			string basis = "";
            if (isCutYieldByVol)
            {
				prop = "CutYieldByVol";
				basis = "vol";
			}
            else
            {
				prop = "CutYieldByWt";
				basis = "mass";
            }
			var propInstHeavy = assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty(prop).First();
			
			var propInst = assay.MicroCuts.Properties.PropertyInstancesForProperty(prop).First();
			int microCutyieldIndex = assay.MicroCuts.Properties.IndexOf(propInst);
			foreach (var cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
			{
				// On the mass basis this variable holds a mass yield, not a volume.
				var vol = assay.BackBlend.HeavyStreamRaw[cut, propInstHeavy].ValueSI;
				for (int i = 0; i < assay.BackBlend.StreamDistillationCurves[cut.Name][basis].Count(); i++)
				{
					CutYields[i] = CutYields[i] + vol * assay.BackBlend.StreamDistillationCurves[cut.Name][basis][i];
				}
			}
			for (int i = 0; i < CutYields.Count(); i++)
			{
				var prop1 = assay.MicroCuts.Create(propInst);
				prop1.ValueSI = CutYields[i];
				assay.MicroCuts[i, microCutyieldIndex] = prop1;
			}
			return;
		}

		/// <summary>
		/// Rebuilds IsHeavyCutsByVol with one entry per recognised curve type. TBP and D1160 follow
		/// the method text, D86 is always by volume, and D2887 is by volume when D2887Option is 0.
		/// Any other type, including an empty one, adds no entry. CutMethods needs at least as many
		/// entries as CurveTypes.
		/// </summary>
		public void PrepareDistillationCuts(IAfamAssay assay, List<string> CurveTypes, List<string> CutMethods)
		{
			IsHeavyCutsByVol = new List<bool>();

			for (int i = 0; i < CurveTypes.Count; i++)
			{
			  switch (CurveTypes[i])
				{
					case "TBP":
						// Only the exact text "By volume" counts; GetDataUserInput produces either
						// "By mass" or "By volume".
						IsHeavyCutsByVol.Add(CutMethods[i] == "By volume");
						break;

					case "D86":
						IsHeavyCutsByVol.Add(true);
						break;

					case "D1160":
						IsHeavyCutsByVol.Add(CutMethods[i] == "By volume");
						break;

					case "D2887":
						IsHeavyCutsByVol.Add(assay.D2887Option == 0);
						break;

				}
			}

			return;
		}

        /// <summary>
        /// Checks the raw heavy stream's distillation data before computing microcut yields.
        /// Returns false when there are no cuts, when data collection gives null, when any cut has
        /// fewer than three points, or when more than three of a cut's points are FEMPTY.
        /// </summary>
        public bool CalculateBlendData(IAfamAssay assay)
        {
			IAfamPropertiesForCutsTable heavyRaw = assay.BackBlend.HeavyStreamRaw;

			List<string> CurveTypes = new List<string>();
			List<string> CutsMethods = new List<string>();

			int iCut; 
			iCut = heavyRaw.Cuts.Cuts.Count();

			if (iCut < 1) return false;            

			// These jagged arrays are sized by the cut count and filled in place by
			// GetDataUserInput, one row per cut.
			double[][] CutsDistTempData = new double[iCut][];
			double[][] CutsDistYieldData = new double[iCut][]; 

			List<IAfamCutDescription> DistCuts = GetDataUserInput(heavyRaw, CurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData);

			if (DistCuts == null) return false; 
			
			PrepareDistillationCuts(assay, CurveTypes, CutsMethods); 

			int nCut = 0;
			for (int i = 0; i < DistCuts.Count; i++)
			{
				int iCount = 0; 
				if (CutsDistTempData[i] == null || CutsDistTempData[i].Count() < 3) return false;
				for (int j = 0; j < CutsDistTempData[i].Count(); j++) if(CutsDistTempData[i][j] == FEMPTY) iCount = iCount + 1;
				if(iCount > 3)
				{
					return false;
				}
				nCut++;
			}
            if (nCut == 0)
            {
				return false; 
            }
			IAfamUnitValue convertUnit = _unitTable.FindDimension("Temperature").FindValue("C");

			List<double> bt = new List<double>();

			// bt receives each microcut's upper temperature in degrees C; this list is the
			// temperature grid for the composition mapping.
			foreach (var cut in assay.MicroCuts.Cuts.Cuts)
			{
				var presT = cut.UpperTemperature.GetValueInUnits(convertUnit);
				var pastT = cut.LowerTemperature.GetValueInUnits(convertUnit);
				var midT = (presT + pastT) / 2;
				bt.Add(presT);
			}
			return GetMicroCutYield(assay, bt, DistCuts, CurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData);
		}

		/// <summary>
		/// Fills the caller's arrays and lists in place. For each raw heavy cut it keeps the
		/// non-empty distillation values and stores their temperatures, with the yields divided by
		/// 100 (50 becomes 0.5). The last accepted value sets the cut's curve type (its Method) and
		/// its basis label. Every cut goes into the returned list; a cut without data gets empty
		/// arrays and empty type strings.
		/// </summary>
		public List<IAfamCutDescription> GetDataUserInput(IAfamPropertiesForCutsTable heavyRaw, List<string> CurveTypes, List<string> CutsMethods, double[][] CutsDistTempData, double[][] CutsDistYieldData)
		{
			List<IAfamCutDescription> cutlist = new List<IAfamCutDescription>();
			int iCut = 0;
			if (heavyRaw == null) return null;
			
			try
			{
				foreach (var cut in heavyRaw.Cuts.Cuts)
				{
					string cutName = cut.Name;
					string distType = "";
					string distMethod = "";

					// Adding each cut before its data is read keeps list position iCut aligned
					// with the array rows.
					cutlist.Add(cut); // list of cuts which have distillation data

					List<double> distTemp = new List<double>();
					List<double> distYield = new List<double>();

					foreach (var item in heavyRaw.ValuesForCut(cut))
					{
						if(item.Key.Property.Name.Contains("Distillation") == false)
                        {
							continue;
                        }
						if (item.Value == null || item.Value.VType == AfamValueType.Empty || item.Value.ValueSI == FEMPTY)
						{
							continue;
						}
						if (!String.IsNullOrEmpty(cut.LightBasis))
						{
							var thiscutbasis = item.Key.Description.Contains("Mass") ? "mass" : "volume";
							// A LightBasis of "mole" matches neither "mass" nor "volume", so every
							// point of such a cut is skipped; other LightBasis values apply no
							// filter.
							if (cut.LightBasis == "mass" || cut.LightBasis == "volume" || cut.LightBasis == "mole")
								if (!thiscutbasis.Contains(cut.LightBasis))
								{
									continue;
								}
						}
						distTemp.Add(item.Value.ValueSI);
						distYield.Add(item.Key.Parameter.ValueInCurrentUnits / 100); 
						distType = item.Key.Description.Contains("Mass") ? "By mass" : "By volume";
						distMethod = item.Key.Method;
					}

					CutsDistTempData[iCut] = new double[distTemp.Count];
					CutsDistYieldData[iCut] = new double[distYield.Count];

					for (int i = 0; i < distTemp.Count; i++)
					{
						CutsDistTempData[iCut][i] = distTemp[i];
					}
					for (int j = 0; j < distYield.Count; j++)
					{
						CutsDistYieldData[iCut][j] = distYield[j];
					}
					CurveTypes.Add(distMethod);
					CutsMethods.Add(distType);

					iCut++;
				}

				// Temperatures and yields are sorted separately, so points stay paired only when
				// both rise together.
				for (int i = 0; i < CutsDistYieldData.Length; i++)
				{
					Array.Sort(CutsDistYieldData[i]);
					Array.Sort(CutsDistTempData[i]);
				}
			}
			catch (Exception)
			{
			}

			return cutlist;
		}
		/// <summary>
		/// Resets CutDistillationCurves and estimatedLightEnds, then has CalcMicroCutCompsNew fill
		/// one row per distillation cut. It adds an assay error naming the first cut whose row has
		/// no positive entry and returns false. Otherwise SetStreamIBPFBP must succeed before
		/// EstimateAssayIBPFBP runs.
		/// </summary>
		public bool GetMicroCutYield(IAfamAssay assay, List<double> bt, List<IAfamCutDescription> DistCuts, List<string> CurveTypes, List<string> CutsMethods, double[][] CutsDistTempData, double[][] CutsDistYieldData)
		{
			if (bt.Count == 0 || DistCuts.Count == 0) return false;

			int ncut = DistCuts.Count;  // matching cuts between heavy stream and distillation data
            
			CutDistillationCurves = new double[ncut][];
			estimatedLightEnds = new Dictionary<string, Dictionary<string, double>>();

			CalcMicroCutCompsNew(assay, bt, DistCuts, CurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData, CutDistillationCurves);

			for (int i = 0; i < CutDistillationCurves.Count(); i++)
			{
				bool success = false;
				for (int j = 0; j < CutDistillationCurves[i].Count(); j++)
				{
					if (CutDistillationCurves[i][j] > 0)
					{
						success = true;
						break;
					}
				}
				if (!success)
				{
					string cutName = DistCuts[i].Name;
					string errorMessage = "Error@ " + Backblend_DistillationError + " " + cutName;
					assay.AddError(errorMessage);
					return false;
				}
			}
			if (!SetStreamIBPFBP(CutDistillationCurves, bt, assay)) return false;
			this.EstimateAssayIBPFBP(assay);

			return true;
		}

		/// <summary>
		/// Maps one cut's distillation curve onto the microcuts. The boundary and curve
		/// temperatures are shifted to kelvin, the routine for the cut's curve type fills pComp,
		/// and pComp is copied into row iCut of MicroCutcomp. Unrecognised types, including an
		/// empty one, use the TBP routine. All buffers are stack-allocated and sized by bt.Count.
		/// </summary>
		static unsafe void CalcSingleMicroCutMapped(IAfamAssay assay, List<double> bt, List<IAfamCutDescription> DistCuts, List<string> CutsCurveTypes, List<string> CutsMethods,
														double[][] CutsDistTempData, double[][] CutsDistYieldData, double[][] MicroCutcomp, int iCut)
		{
			if (bt.Count == 0 || DistCuts.Count == 0) return;
			double* xData = stackalloc double[bt.Count];

			for (int i = 0; i < bt.Count; i++) xData[i] = bt[i] + 273.15;

			int nComp = assay.MicroCuts.Cuts.Cuts.Count();

			int firstcomp = CutsDistTempData[iCut].Length;
			
			// A cut with no points returns before its row is created, so the row stays null.
			if (!(firstcomp > 0)) return;
			double* distTemperature = stackalloc double[firstcomp];
			for (int i = 0; i < firstcomp; i++) distTemperature[i] = CutsDistTempData[iCut][i] + 273.15;
			double* distYield = stackalloc double[firstcomp];
			for (int i = 0; i < firstcomp; i++) distYield[i] = CutsDistYieldData[iCut][i];
			double* pComp = stackalloc double[bt.Count];
			MicroCutcomp[iCut] = new double[bt.Count];

			var cut_type = CutsCurveTypes[iCut];


			if (cut_type == "TBP") Blend_GetCompFromTBP(distTemperature, distYield, firstcomp, xData, pComp, nComp);    // TBP
			else if (cut_type == "D86") Blend_GetD86CompOption(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D86 by volume "Mass" false by default
			else if (cut_type == "D2887") Blend_GetD2887Comp(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D2887
			else if (cut_type == "D1160") Blend_GetD1160Comp(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D1160
			else Blend_GetCompFromTBP(distTemperature, distYield, firstcomp, xData, pComp, nComp);                        // TBP

			for (int k = 0; k < bt.Count; k++) MicroCutcomp[iCut][k] = pComp[k];

		}
		/// <summary>
		/// Works like the mapped version, but the temperature grid starts with the sorted light-end
		/// temperatures followed by the microcut boundaries from the second onward. With 3 light
		/// ends and 10 boundaries the grid has 12 points: light ends at 0..2 and bt[1..9] at 3..11.
		/// </summary>
		static unsafe void CalcSingleMicroCutNotMapped(IAfamAssay assay, List<double> bt, List<IAfamCutDescription> DistCuts, List<string> CutsCurveTypes, List<string> CutsMethods,
														double[][] CutsDistTempData, double[][] CutsDistYieldData, double[][] MicroCutcomp, int iCut, List<Tuple<string, double>> sortedLightEnds, Dictionary<string, Dictionary<string, double>> MappedPureList)
		{
			if (bt.Count == 0) return;
			double* xData = stackalloc double[bt.Count + sortedLightEnds.Count - 1];

			int index = 0;
			for (; index < sortedLightEnds.Count; index++)
			{
				xData[index] = sortedLightEnds[index].Item2 + 273.15;
			}

			for (int i = 0; i < bt.Count; i++)
			{
				// bt[0] is skipped because its slot is taken by the light ends.
				if (i == 0) { }
				else xData[i + index - 1] = bt[i] + 273.15;
			}

			int firstcomp = CutsDistTempData[iCut].Length;
			if (!(firstcomp > 0)) return;
			int nComp = assay.MicroCuts.Cuts.Cuts.Count() + sortedLightEnds.Count - 1;
			double* distTemperature = stackalloc double[firstcomp];
			for (int i = 0; i < firstcomp; i++) distTemperature[i] = CutsDistTempData[iCut][i] + 273.15;
			double* distYield = stackalloc double[firstcomp];
			for (int i = 0; i < firstcomp; i++) distYield[i] = CutsDistYieldData[iCut][i];
			double* pComp = stackalloc double[bt.Count + sortedLightEnds.Count - 1];

			MicroCutcomp[iCut] = new double[bt.Count];

			var cut_type = CutsCurveTypes[iCut];


			if (cut_type == "TBP") Blend_GetCompFromTBP(distTemperature, distYield, firstcomp, xData, pComp, nComp);    // TBP
			else if (cut_type == "D86") Blend_GetD86CompOption(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D86 by volume "Mass" false by default
			else if (cut_type == "D2887") Blend_GetD2887Comp(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D2887
			else if (cut_type == "D1160") Blend_GetD1160Comp(firstcomp, distYield, distTemperature, xData, pComp, nComp);   // D1160
			else Blend_GetCompFromTBP(distTemperature, distYield, firstcomp, xData, pComp, nComp);                        // TBP
																										   // irrespective of success - because with the new mapped framework pseudes are expected to be 0 sometimes. 
																										   // need to look at all pseudos as a single stream.
			double totalvolFromOtherPure = 0;
            Dictionary<string, double> assumedPures = new Dictionary<string, double>(); 
			// Light-end fractions above 0.9 are zeroed. The rest are normalised among themselves
			// and recorded under the cut name only when their total is non-zero. For example, 0.2
			// and 0.3 become 0.4 and 0.6, and 0.5 goes to microcut 0.
			for(index = 0;index < sortedLightEnds.Count; index++)
            {
                if(pComp[index] > 0.9)
                {
					pComp[index] = 0;
                }
                var pname = sortedLightEnds.ElementAt(index).Item1;
				// Dictionary.Add throws if two light ends share a name; the same holds for a
				// repeated cut name in MappedPureList.
				assumedPures.Add(pname, pComp[index]);
				totalvolFromOtherPure = totalvolFromOtherPure + pComp[index];
            }
			if(totalvolFromOtherPure != 0)
            {
                foreach (var v in assumedPures.Keys.ToList())
                {
					assumedPures[v] = assumedPures[v] / totalvolFromOtherPure;
                }
				MappedPureList.Add(DistCuts[iCut].Name, assumedPures);
			}

            // Column 0 gets the light-end total. Column k reads pComp[k + index - 1], where index
            // now equals the light-end count; with 3 light ends, microcut 1 reads pComp[3].
            for (int k = 0; k < assay.MicroCuts.Cuts.Cuts.Count(); k++)
			{
				if(k == 0) MicroCutcomp[iCut][k] = totalvolFromOtherPure;
				else MicroCutcomp[iCut][k] = pComp[k + index - 1]; //first cut is "light ends", so skip it
            } 
		}
	}
}

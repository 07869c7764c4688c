namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Infrastructure;

	/// <summary>
	/// Implementation of the CalculateAssay interface.
	/// This assumes that all properties required for the basic calculations have
	/// been filled into the input. If not, the calculations will produce NULL.
	///
	/// It uses the ManagedXLP code to perform all calculations and returns the output
	/// as an IAfamPropertiesforCutsTable correponding to all the other input.  The results
	/// aare also recorded in the assay.AdditionalComponentData object for further use by the
	/// interface.
	/// </summary>
	public partial class PropCalculatorWrapper : IAfamCalculateAssay
	{
		/// <summary>
		/// GetGCInputYield return the sum of all yield from input table which has at least 1
		/// </summary>
		private double GetGCInputYield(IAfamAssay assay, bool byWt)
		{
			// -1 means no light-end match; every early exit and any exception caught below leave
			// it unchanged.
			double InputSum = -1;
			try
			{
				int i = 0;
				IAfamPropertiesForCutsTable rawData = assay.ComponentData;

				double InputYield = 0;
				bool needConvert = false;
				bool densityBasedOnVol = false;	// Match to Liquid density or Standard liquid density

				// If null input
				if (rawData == null || rawData.Cuts.Cuts.Count() == 0 || rawData.Properties.PropertyInstances.Count() == 0)
					return InputSum;  // return -1

				// If first Cut column is empty.
				if (TableEmpty(rawData))
					return InputSum;  // return -1

				bool hasWholec = false;

				// We may have multiple cuts in the raw data, we need pick up the Wholecrude one
				foreach (IAfamCutDescription cut in rawData.Cuts.Cuts)   // only one
				{
					if (!IsWholeCrude(cut))
						continue;

					hasWholec = true;

					string cutName = cut.Name + Convert.ToString(i);

					// Loop through all cut valrious per component
					bool reqBasis = false;

					// Now retrieve the CutYield from the object
					int componentProps = rawData.ValuesForCut(cut).Count();
					// A whole-crude cut with no component values adds nothing.
					if (componentProps < 1)
					{
						continue;
					}

					foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kv in rawData.ValuesForCut(cut))
					{
						// needConvert means the component basis (Mass or not) already matches
						// byWt, so yields add up directly. Once set, it stays set for all later
						// entries.
						reqBasis = kv.Key.Description.Contains("Mass") ? true : false;
						if ((reqBasis && byWt) ||
						    (!reqBasis && !byWt))
							needConvert = true;

						double standerdLiqDensity = 0;
						if (!needConvert)
						{
							Dictionary<IAfamCutDescription, double> stdLiquidDensity = GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");
							// We may have multiple cuts in the raw data, we need pick up the Wholecrude one
							foreach (IAfamCutDescription inputCut in stdLiquidDensity.Keys.ToList())   // only one
							{
								// If several whole-crude cuts carry a density, the last one wins.
								if (IsWholeCrude(inputCut))
									standerdLiqDensity = stdLiquidDensity[inputCut];
							}

							// Basis conversion is possible only with a positive whole-crude
							// standard liquid density.
							if (standerdLiqDensity > 0)
							{
								densityBasedOnVol = true;
							}
						}
						// Entries without a usable value are skipped and add nothing.
						double yield = FEMPTY;
						if (kv.Value != null
						    && kv.Value.VType != AfamValueType.None
						    && kv.Value.ValueSI != FEMPTY)
							yield = kv.Value.ValueSI / 100.0;
						else
							continue;

						string cpName = kv.Key.Parameter.StringValue;
						IAfamComponent comp = _compTable.FindComponent(cpName);

						// The light-end limit is the upper temperature of the first micro cut.
						// With no micro cuts this throws and the result is -1.
						double lightEndupperLmt = assay.MicroCuts.Cuts.Cuts.ElementAt(0).UpperTemperature.ValueSI;
						if (comp.BoilingPoint.VType == AfamValueType.Real
						    && comp.BoilingPoint.ValueSI <= lightEndupperLmt)
						{
							if (needConvert)
								InputYield += yield;
							else if (densityBasedOnVol)
							{
								// Calculate mass
								IAfamPropertyValue PureComponentStdLiqDensity;

								double returnValue = 0;
								PureComponentStdLiqDensity = comp.GetPropertyByName("StdLiquidDensity");
								if (PureComponentStdLiqDensity != null)
								{
									if (PureComponentStdLiqDensity.VType != AfamValueType.None)
									{
										returnValue = PureComponentStdLiqDensity.ValueSI;
									}
								}

								// Basis conversion scales by the density ratio. For example, vol
								// 0.02 with component density 600 and crude 850 gives wt
								// 0.02*600/850 ≈ 0.0141. A missing component density (0) adds 0 by
								// weight and gives infinity by volume, which then fails the range
								// check.
								if(byWt)
									InputYield += yield * returnValue / standerdLiqDensity;
								else
									InputYield += yield * standerdLiqDensity / returnValue;
							}
						}
					}
				}

				// if the data is raw data
				if (!hasWholec)
				{
					string newtableName = "MyGCtableCuts";
					IAfamPropertiesForCutsTable newtable = null;

					newtable = assay.CreatePropertiesForCutsTable(newtableName);

					// fill in our data
					newtable.MergeAndOverwrite(assay.ComponentData);
					RemoveOverlappingCuts(newtable);

					// input is cut yield table by wt or vol
					Dictionary<IAfamCutDescription, double> InputcutYield = new Dictionary<IAfamCutDescription, double>();
					bool ret = GetRawDataInputYield(assay, byWt, out InputcutYield);
					if (!ret)
					{
						string err = "Warning@ The input for pure component data are inconsistent with corresponding cut data, light end match will not be performed.";
						assay.AddError(err);
						return InputSum;
					}

					double lightEndupperLmt = assay.MicroCuts.Cuts.Cuts.ElementAt(0).UpperTemperature.ValueSI;
					double HighestCutUpperLmt = FEMPTY;
					for (int inputcut = 0; inputcut < InputcutYield.Count; inputcut++)
					{
						IAfamCutDescription cut = InputcutYield.Keys.ElementAt(inputcut);
						double lowerTLmt = cut.LowerTemperature.ValueSI;
						double upperTLmt = cut.UpperTemperature.ValueSI;
						// Cuts starting above the light-end limit are ignored. Cuts wholly below
						// it are summed here. A cut straddling the limit is handled in the next
						// pass.
						if (lowerTLmt > lightEndupperLmt)
							continue;
						if (upperTLmt <= lightEndupperLmt)
						{
							InputYield += InputcutYield[cut];
							// FEMPTY marks that no cut has been counted yet.
							if (HighestCutUpperLmt == FEMPTY || upperTLmt > HighestCutUpperLmt)
								HighestCutUpperLmt = upperTLmt;
						}
					}

					double ExtraCutWght = 0;

					for (int inputcut = 0; inputcut < InputcutYield.Count; inputcut++)
					{
						// Instead of getting last cut upperTlmt, get the highest cut upperTlmt instead.
						// Make sure that you will get cut yield corectly
						IAfamCutDescription cut = InputcutYield.Keys.ElementAt(inputcut);
						double lowerTLmt = cut.LowerTemperature.ValueSI;
						double upperTLmt = cut.UpperTemperature.ValueSI;
						if (lowerTLmt > lightEndupperLmt)
							continue;
						if (upperTLmt > lightEndupperLmt)
						{
							// Only the first straddling cut in dictionary order contributes. For
							// example, with limit 310, lower 290, highest upper 300 and InputYield
							// 0.05, this adds (20/573.15)*0.05.
							ExtraCutWght = ((lightEndupperLmt - lowerTLmt) / (HighestCutUpperLmt - -273.15)) * InputYield;
							break;
						}
					}
					// if there is overlap of the: light end range and input cut we need to devide it into two part:
					// 1.none overlap part ---normal cut
					// 2.overlapped part
					// The second part, is calculated by comparing the temperature difference
					// of light end and the overlapped cut.

					InputYield += ExtraCutWght;
				}

				if (hasWholec == true)
				{
					// A whole-crude input with a different basis and no crude density cannot be
					// converted.
					if ((needConvert == false) && (densityBasedOnVol == false))
					{
						string err = "Warning@ The Light end will not match pure component input with different basis.";
						assay.AddError(err);
						return InputSum;
					}
				}

				// Only a fraction strictly between 0 and 1 is accepted. Zero, 1 and above, or
				// infinity count as inconsistent.
				if ((InputYield > 0) && (InputYield < 1))
					InputSum = InputYield;
				else
				{
					string err = "Warning@ The input for pure component data are inconsistent with corresponding cut data, light end match will not be performed.";
					assay.AddError(err);
				}
			}
			catch (Exception)
			{
			}
			return InputSum;
		}

		/// <summary>
		/// Returns true if the whole table is empty.
		/// </summary>
		private bool TableEmpty(IAfamPropertiesForCutsTable table)
		{
			// An empty cut list also counts as empty. One real, non-FEMPTY value makes the table
			// non-empty.
			foreach (IAfamCutDescription cut in table.Cuts.Cuts)
			{
				foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kv in table.ValuesForCut(cut))
				{
					if (kv.Value != null
					    && kv.Value.VType != AfamValueType.None
					    && kv.Value.ValueSI != FEMPTY)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true if there is raw cut for Bulk property, which follow the cut.
		/// </summary>
		private bool GetRawDataInputYield(IAfamAssay assay, bool byWt, out Dictionary<IAfamCutDescription, double> InputcutYield)
		{

			Dictionary<IAfamCutDescription, double> InputData = new Dictionary<IAfamCutDescription, double>();
			IAfamPropertiesForCutsTable assayRawData = assay.MergedRawData;
			string bulkKeyWord = "CutYieldByVol";
			if (byWt == true)
				bulkKeyWord = "CutYieldByWt";
			IEnumerable<IAfamPropertyInstance> cutYieldbyXX = assayRawData.Properties.PropertyInstancesForProperty(bulkKeyWord);
			// Only the first instance of the matching cut-yield property is read.
			if (cutYieldbyXX.Any() != false)
			{
				IAfamPropertyInstance inputInstance = cutYieldbyXX.First();
				IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> inputYield = assayRawData.ValuesForProperty(inputInstance);
				if (inputYield.Count() > 0)
				{
					foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pair in inputYield)
					{
						IAfamCutDescription cut = pair.Key;
						IAfamPropertyValue value = pair.Value;
						// Non-real values or percentages outside 0..100 are stored as 0, so the
						// cut stays listed. Valid ones become fractions, e.g. 45 becomes 0.45.
						if ((value.VType == AfamValueType.Real) && (0.0 <= value.ValueSI && value.ValueSI <= 100.0))
						{
							double yield = value.ValueSI / 100;
							InputData.Add(cut, yield);
						}
						else
						{
							InputData.Add(cut, 0);
						}

					}
					InputcutYield = InputData;
					return true;
				}
				else
				{
					// The output is null whenever false is returned, so callers must read it only
					// on true.
					InputcutYield = null;
					return false;
				}
			}
			else
			{
				InputcutYield = null;
				return false;
			}
		}

	}
}

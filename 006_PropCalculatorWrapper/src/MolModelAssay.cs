/*
 * Builds the pure-component composition of a crude assay as mass, mole and standard-volume
 * fractions over nPure signals. The first constructor looks up a profile from region, country,
 * field and oil name. The second takes a ready profile. The third rebuilds a profile from the
 * distributions, class weights and viscosity inputs stored in the assay's MolChar, then applies
 * given mass fractions. All three size the shared fraction arrays from nPure and set the sloppy
 * amount. Fine-tuning helpers adjust boiling points and standard liquid densities and write them
 * back into the assay's MolChar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	/// <summary>
	/// Wrapper for MolModel (molecular type characterization)
	/// </summary>
	public partial class MolModelAssay
	{
		/// <summary>
		/// Source of all MolChar inputs, and also the target of the write-backs done by
		/// SaveTbKToMolChar, UpdateStdLiqDen, SaveStdLiqDenToMolChar and CheckSloppyLimit.
		/// </summary>
		IAfamAssay _assay;
		/// <summary>
		/// In this code it is used only by UpdateStdLiqDen, for its curve fit.
		/// </summary>
		PropCalculatorWrapper _wrapper;

		public string name;
		public string region, country, field, profName;

		/// <summary>
		/// nPure sizes every per-signal array; nType is the number of classes, and
		/// UpdateComposition indexes class weights by MolModelSignal.MolType()[i], which must be
		/// below nType.
		/// </summary>
		private int nPure, nType;
		/// <summary>
		/// tbK is a separate copy of MolModelSignal.Tbk(), so writes through UpdateTbKMolAssay do
		/// not go into the array Tbk() returned.
		/// </summary>
		private double[] tbK, _stdliqdens;

		private MolModelProf molProf;
		private double[] moleFrac, massFrac, volFrac;
		/// <summary>
		/// A value of zero means no fixed volume adjustment; a positive value makes the first
		/// constructor pick the volume-based isomer update.
		/// </summary>
		private double _fixedVolumeFractionAdjustment;

		private double[] fixedMassFracValue;
		private double[] profFixedMassFracValue;

		private List<string> advDataSignalList;
		private DataQuality[] userSelectedMassFracDataQuality;

		/// <summary>
		/// The -1 sentinel makes each constructor take MolModelOption.SloppyAmt before any stored
		/// assay value is considered.
		/// </summary>
		public double sloppy = -1.0;

		private SloppyInfo sLast;
		private bool newFineTune = true;

		// no prof constructor
		public MolModelAssay(IAfamAssay assay, PropCalculatorWrapper wrapper,
			string Region, string Country, string Field, string Oil)
		{
			_assay = assay;
			_wrapper = wrapper;
			region = Region;
			country = Country;
			field = Field;
			name = Oil;

			// Precedence: the option default applies first, and a stored SloppyValue above 0.0001
			// overrides it.
			if (sloppy <= 0)
				sloppy = MolModelOption.SloppyAmt;
			if (assay.MolChar.SloppyValue > 0.0001)
				sloppy = assay.MolChar.SloppyValue;
			
			if (assay.MCFineTune && !(newFineTune))
				sloppy = this.CheckSloppyLimit(assay);
			
			// With a stored version and stored mass fractions, the signal count depends on both;
			// otherwise the default count is used.
			if (assay.MolChar.MCAssayVersion != "" && assay.MolChar != null && assay.MolChar.MassFrac != null)
			{
				nPure = MolModelSignal.NumberPure
					(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
			}
			else
			{
				nPure = MolModelSignal.NumberPure();
			}

			nType = MolModelSignal.NumberType();

			tbK = new double[MolModelSignal.Tbk().Count()];
			for (int i=0; i<MolModelSignal.Tbk().Count(); i++)
				tbK[i] = MolModelSignal.Tbk()[i];
			// Adjusted boiling points replace the defaults only when fine-tuning is on and their
			// count matches exactly.
			if (assay.MolChar.AdjTb != null && assay.MolChar.AdjTb.Count() == tbK.Count() && assay.MCFineTune)
			{
				for (int j = 0; j < MolModelSignal.Tbk().Count(); j++)
					tbK[j] = assay.MolChar.AdjTb[j];
			}

			_stdliqdens = new double[MolModelSignal.StdDen().Count()];
			for (int k = 0; k < MolModelSignal.StdDen().Count(); k++)
				_stdliqdens[k] = MolModelSignal.StdDen()[k];
			// Under fine-tuning, the stored array itself replaces the copied defaults.
			if (assay.MolChar.AdjStdLiqDens != null && assay.MCFineTune)
			{
				_stdliqdens = assay.MolChar.AdjStdLiqDens;
			}

			moleFrac = new double[nPure];
			massFrac = new double[nPure];
			volFrac = new double[nPure];
			userSelectedMassFracDataQuality = new DataQuality[nPure];
			fixedMassFracValue = new double[nPure];
			_fixedVolumeFractionAdjustment = 0.0;
			
			// update stored values only if current value is fixed
			bool IsGCMassConfigured = false;
			// The stored quality array replaces the freshly allocated one. Its first nPure entries
			// are then scanned, and one InputFixed entry is enough to select the GC-mass path.
			if (_assay.MolChar.MassFracDataQuality != null)
				userSelectedMassFracDataQuality = _assay.MolChar.MassFracDataQuality;
			if (userSelectedMassFracDataQuality != null)
			{
				for (int x = 0; x < nPure; x++)
				{
					if (userSelectedMassFracDataQuality[x] == DataQuality.InputFixed)
					{
						IsGCMassConfigured = true;
						break;
					}
				}
			}

			// The matched profile's weight profile drives whichever composition update follows.
			profName = MolModelMatch.FindProf(region, country, field, name);
			molProf = new MolModelProf(profName, true);
			double[] wgtProf = molProf.WtProf();

			// Every stored mass fraction is copied, not only the fixed ones. The fixed volume
			// fraction is reread on each pass but has the same value every time.
			if (IsGCMassConfigured)
			{
				for (int y = 0; y < nPure; y++)
				{
					fixedMassFracValue[y] = _assay.MolChar.MassFrac[y];
					_fixedVolumeFractionAdjustment = _assay.MolChar.FixedVolumeFraction;
				}

				UpdateCompositionWithGCMass(userSelectedMassFracDataQuality, fixedMassFracValue,
					wgtProf, assay.MolChar.ListClassWeight, _fixedVolumeFractionAdjustment);

			}
			else
			{
				UpdateComposition(wgtProf);
			}

			// Runs only when all three isomer collections are non-null.
			if (isomerDists != null && isomerSignalArrays != null && isomerSignalSegments != null)
			{
				if (_fixedVolumeFractionAdjustment > 0.0)
					UpdateCompositionByVolWithIsomerResults(isomerDists, isomerSignalArrays, isomerSignalSegments,
						_fixedVolumeFractionAdjustment);
				else
					UpdateCompositionByWtWithIsomerResults(isomerDists, isomerSignalArrays, isomerSignalSegments);
			}
		}

		/// <summary>
		/// Set together by SaveCompactnessFactor, which keeps the caller's references.
		/// </summary>
		MolModelDist[] isomerDists = null;
		List<int[]> isomerSignalArrays = null;
		List<int[]> isomerSignalSegments = null;

		public void SaveCompactnessFactor(MolModelDist[] IsomerDists, 
			List<int[]> IsomerSignalArrays, List<int[]> IsomerSignalSegments)
		{
			this.isomerDists = IsomerDists;
			this.isomerSignalArrays = IsomerSignalArrays;
			this.isomerSignalSegments = IsomerSignalSegments;
		}

		/// <summary>
		/// Parses colon-separated signal indices from FinalIsomerSignalList. Signals not listed
		/// there and with positive mass fraction are grouped by segment, and each group is appended
		/// as a string like "0:1:". The same list is changed and returned. Example: with ["3:5:"],
		/// if signals 0 and 1 share a segment and both have mass, "0:1:" is appended.
		/// </summary>
		public List<string> AddSegmentProbabilitySignals(IAfamAssay assay, List<string> FinalIsomerSignalList)
		{
			// update probability for all segments that do not appear in isomer FinalIsomerSignalList
			int nPure;
			if (assay.MolChar.MCAssayVersion != "" && assay.MolChar != null && assay.MolChar.MassFrac != null)
			{
				nPure = MolModelSignal.NumberPure
					(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
			}
			else
			{
				nPure = MolModelSignal.NumberPure();
			}

			var molType = MolModelSignal.MolType();
			var subClass = MolModelSignal.SubClass();
			var numCarbon = MolModelSignal.NumCarbon();
			var paraffinBranchCnt = MolModelSignal.ParaffinBranchCount();
			var aromCnt = MolModelSignal.AromaticRings();
			var naphCnt = MolModelSignal.NaphthenicRings();

			var isomerSignalsMap = new Dictionary<int, string>();

			var segSignal = new Dictionary<Tuple<int, string, int, int, int, int>, string>();

			foreach (var signals in FinalIsomerSignalList)
			{
				var splitSignals = signals.Split( ':' );
				foreach (var sig in splitSignals)
				{
					// Empty pieces come from the trailing colon and are skipped.
					if (sig != "") 
					{
						// A non-numeric piece makes Convert.ToInt32 throw. An index that appears
						// twice across the list makes Dictionary.Add throw.
						int signalNum = Convert.ToInt32(sig);
						isomerSignalsMap.Add(signalNum,"");
					}
				}
			}

			for (int j = 0; j < nPure; j++)
			{
				//if signals is not a key in isomerSignalsMap then
				//add j element to appropriate segment
				if (!isomerSignalsMap.ContainsKey(j))
				{
					// Signals with zero or negative mass fraction never start or join a group.
					if (assay.MolChar.MassFrac[j] <= 0.0)
					{
						// only list non-zero segments
						continue;
					}

					// Tuples compare by value, so every signal with the same six attributes lands
					// in one entry.
					var segment = new Tuple<int, string, int, int, int, int>
						(molType[j], subClass[j], numCarbon[j], 
						paraffinBranchCnt[j], naphCnt[j], aromCnt[j]);
					
					string tempString;

					if (!(segSignal.TryGetValue(segment, out tempString)))
					{
						tempString = j.ToString() + ":";
						segSignal.Add(segment, tempString);
					}
					else
					{
						segSignal[segment] += j.ToString() + ":";
					}

				}
			}

			foreach (var signal in segSignal)
			{
				FinalIsomerSignalList.Add(signal.Value);
			}


			return FinalIsomerSignalList;
		}

		/// <summary>
		/// Takes the narrowest cut, starting from 30000, and uses one third of its width as a cap.
		/// The smaller of the cap and sloppy is stored in MolChar.SloppyValue and returned.
		/// Example: widths 60 and 90 with sloppy 25 give a cap of 20, so the result is 20. With no
		/// cuts, the cap is 10000.
		/// </summary>
		public double CheckSloppyLimit(IAfamAssay assay)
		{
			double minInterval = 30000;
			double checkSloppy;
			for (int i = 0; i < assay.MergedRawData.Cuts.Cuts.Count(); i++)
			{
				var thisCut = assay.MergedRawData.Cuts.Cuts.ElementAt(i);
				double thisLowBoundTemp = thisCut.LowerTemperature.ValueSI;
				double thisHighBoundTemp = thisCut.UpperTemperature.ValueSI;
				double tempDiff = thisHighBoundTemp - thisLowBoundTemp;
				// Cuts with reversed bounds are ignored. A zero-width cut makes the cap 0.
				if (tempDiff < 0.0) continue;
				else if (tempDiff < minInterval)
				{
					minInterval = tempDiff;
				}
			}

			checkSloppy = minInterval/3.0;
			if (sloppy < checkSloppy)
			{
				assay.MolChar.SloppyValue = sloppy;
				return sloppy;
			}
			else
			{
				assay.MolChar.SloppyValue = checkSloppy;
				return checkSloppy;
			}
		}

		// prof constructor
		public MolModelAssay(IAfamAssay assay, PropCalculatorWrapper wrapper,
			string Region, string Country, string Field, string Oil, MolModelProf MolProf)
		{
			// Unlike the other constructors, this one does not apply AdjTb and does not set
			// _stdliqdens. Stored arrays are adopted only when their length equals nPure.
			_assay = assay;
			_wrapper = wrapper;
			region = Region;
			country = Country;
			field = Field;
			name = Oil;

			molProf = MolProf;

			if (sloppy <= 0)
				sloppy = MolModelOption.SloppyAmt;
			if (assay.MolChar.SloppyValue > 0.0001)
				sloppy = assay.MolChar.SloppyValue;

			if (assay.MCFineTune && !(newFineTune))
				sloppy = this.CheckSloppyLimit(assay);
			
			if (assay.MolChar.MCAssayVersion != "" && assay.MolChar != null && assay.MolChar.MassFrac != null)
			{
				nPure = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, 
					assay.MolChar.MassFrac.Count());
			}
			else
			{
				nPure = MolModelSignal.NumberPure();
			}

			nType = MolModelSignal.NumberType();

			tbK = new double[MolModelSignal.Tbk().Count()];
			for (int i = 0; i < MolModelSignal.Tbk().Count(); i++)
				tbK[i] = MolModelSignal.Tbk()[i];

			moleFrac = new double[nPure];
			massFrac = new double[nPure];
			volFrac = new double[nPure];
			userSelectedMassFracDataQuality = new DataQuality[nPure];
			fixedMassFracValue = new double[nPure];
			_fixedVolumeFractionAdjustment = 0.0;

			profFixedMassFracValue = new double[nPure];

			// When the stored profile values are missing or a different length, the profile-fixed
			// values stay at zeros.
			if (assay.MolChar.StoredProfMassFrac != null && assay.MolChar.StoredProfMassFrac.Count() == nPure)
				profFixedMassFracValue = assay.MolChar.StoredProfMassFrac;
			if (assay.MolChar.MassFracDataQuality != null && assay.MolChar.MassFracDataQuality.Count() == nPure)
				userSelectedMassFracDataQuality = assay.MolChar.MassFracDataQuality;
			if (assay.MolChar.StoredSignalList != null)
			{
				advDataSignalList = assay.MolChar.StoredSignalList;
			}

			_fixedVolumeFractionAdjustment = assay.MolChar.FixedVolumeFraction;
			// The quality array may be the assay's own array, so downgrading InputFixed to Ideal
			// also changes the qualities stored in MolChar.
			for (int j = 0; j < nPure; j++)
				if (userSelectedMassFracDataQuality[j] == DataQuality.InputFixed)
					userSelectedMassFracDataQuality[j] = DataQuality.Ideal;
 
			double[] wgtProf = molProf.WtProf();
			// Only the profile path is used here; there is no GC-mass branch.
			UpdateComposition(wgtProf);
		}

		// given mass frac
		public MolModelAssay(IAfamAssay assay, PropCalculatorWrapper wrapper,
			string Region, string Country, string Field, string Oil, double[] MassFrac)
		{
			// Given mass fractions: the profile is rebuilt from stored MolChar settings, and the
			// composition comes directly from MassFrac.
			_assay = assay;
			_wrapper = wrapper;
			region = Region;
			country = Country;
			field = Field;
			name = Oil;

			if (sloppy <= 0)
				sloppy = MolModelOption.SloppyAmt;
			if (assay.MolChar.SloppyValue > 0.0001)
				sloppy = assay.MolChar.SloppyValue;
			
			if (assay.MCFineTune && !(newFineTune))
				sloppy = this.CheckSloppyLimit(assay);
			
			if (assay.MolChar.MCAssayVersion != "" && assay.MolChar != null && assay.MolChar.MassFrac != null)
			{
				nPure = MolModelSignal.NumberPure
					(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
			}
			else
			{
				nPure = MolModelSignal.NumberPure();
			}

			this.nType = MolModelSignal.NumberType();

			tbK = new double[MolModelSignal.Tbk().Count()];
			for (int i = 0; i < MolModelSignal.Tbk().Count(); i++)
				tbK[i] = MolModelSignal.Tbk()[i];
			if (assay.MolChar.AdjTb != null && assay.MolChar.AdjTb.Count() == tbK.Count() && assay.MCFineTune)
			{
				for (int j = 0; j < MolModelSignal.Tbk().Count(); j++)
					tbK[j] = assay.MolChar.AdjTb[j];
			}

			_stdliqdens = new double[MolModelSignal.StdDen().Count()];
			for (int k = 0; k < MolModelSignal.StdDen().Count(); k++)
				_stdliqdens[k] = MolModelSignal.StdDen()[k];
			if (assay.MolChar.AdjStdLiqDens != null && assay.MCFineTune)
			{
				_stdliqdens = assay.MolChar.AdjStdLiqDens;
			}

			moleFrac = new double[nPure];
			massFrac = new double[nPure];
			volFrac = new double[nPure];
			userSelectedMassFracDataQuality = new DataQuality[nPure];

			if (_assay.MolChar.MassFracDataQuality != null)
				userSelectedMassFracDataQuality = _assay.MolChar.MassFracDataQuality;
			MolModelDist[] tmpDists;
			// Assays with this exact version string use the default distribution set and the
			// profile constructor without a version.
			string prof_version = "V12.0.0.CustomLib";
			if (assay.MolChar.MCAssayVersion == prof_version)
				tmpDists = MolModelGenToSignals.CopyDists();
			else
				tmpDists = MolModelGenToSignals.CopyDists(assay.MolChar.MCAssayVersion);
			int nTmpDists = tmpDists.Count();
			// This local shadows the field of the same name. Class weights are sized from it.
			int nType = MolModelSignal.NumberType();
			int nParam = MolModelProf.NumberParam();
			double[] classWt = new double[nType];
			double[] viscInput = new double[nParam];
			for (int i = 0; i < nTmpDists; i++)
			{
				// Only distributions whose name appears in DictionaryMolDist get the stored type,
				// parameters and discrete probabilities.
				if (assay.MolChar.DictionaryMolDist.ContainsKey(tmpDists[i].name))
				{
					var listMolDist = assay.MolChar.DictionaryMolDist[tmpDists[i].name];
					tmpDists[i].dType = (DistType)listMolDist.FunctionType;
					tmpDists[i].p1 = listMolDist.Parameter1.MCParamValue;
					tmpDists[i].p2 = listMolDist.Parameter2.MCParamValue;

					if (listMolDist.ProfileHasDiscreteProbabilityValues &&
						listMolDist.DiscreteProfileProbability != null)
					{
						tmpDists[i].isProbReadFromFile = listMolDist.ProfileHasDiscreteProbabilityValues;
						int lRange = tmpDists[i].lRange;
						int uRange = tmpDists[i].uRange;
						int lBound = Convert.ToInt32(listMolDist.Parameter2.LowerBound);
						int uBound = Convert.ToInt32(listMolDist.Parameter2.UpperBound);
						
						// Realigns the stored probabilities, which start at lBound, onto indices
						// that start at lRange. Example: lRange 5, uRange 10, lBound 7 and four
						// values give slots 0 and 1 the value zero and slots 2 to 5 the stored
						// values 0 to 3.
						int newCount = uRange - lRange + 1;
						int oldCount = listMolDist.DiscreteProfileProbability.Count();
						int dboundDiff = lRange - lBound;

						if (lRange == lBound && uRange == uBound)
						{
							// When the ranges match exactly, the stored array is shared as is.
							tmpDists[i].probRead = listMolDist.DiscreteProfileProbability;
						}
						else
						{
							tmpDists[i].probRead = new double[newCount];

							for (int nnew = 0; nnew < newCount; nnew++)
							{
								if (nnew + lRange < lBound)
								{
									tmpDists[i].probRead[nnew] = 0.0;
								}
								else if (nnew + lRange > uBound)
								{
									tmpDists[i].probRead[nnew] = 0.0;
								}
								else if (nnew + dboundDiff + 1 > oldCount)
								{
									//list does not contain range, so probability should be 0.0
									tmpDists[i].probRead[nnew] = 0.0;
								}
								else
								{
									tmpDists[i].probRead[nnew] = listMolDist.DiscreteProfileProbability[nnew + dboundDiff];
								}
							}
						}
					}
					
				}
			}

			// Class weights are stored in percent and scaled to fractions, so 25 becomes 0.25.
			// Each goes into the slot found from its class name.
			var weightingFactors = assay.MolChar.ListClassWeight;
			for (int i = 0; i < weightingFactors.Count; i++)
			{
				var mcParam = weightingFactors[i];
				int k = MolModelSignal.FindClass(mcParam.MCParamName);
				classWt[k] = 0.01 * mcParam.MCParamValue;
			}

			// Viscosity inputs are placed by parameter name and are not scaled.
			var viscParameters = assay.MolChar.ListViscosity;
			for (int i = 0; i < viscParameters.Count; i++)
			{
				var mcParam = viscParameters[i];
				int k = MolModelProf.FindParam(mcParam.MCParamName);
				viscInput[k] = mcParam.MCParamValue;
			}

			string activeProfile = assay.Description.ProfileName;

			// ignore modifiers from PA input
			if (assay.MolChar.MCAssayVersion == prof_version)
			{
				molProf = new MolModelProf(activeProfile, tmpDists, classWt, viscInput);
			}
			else
			{
				molProf = new MolModelProf(activeProfile, tmpDists, classWt, viscInput, assay.MolChar.MCAssayVersion);
			}

			// On a count mismatch, the profile's mass fractions replace both the argument and the
			// assay's stored copy.
			if (molProf.MassFrac().Count() != MassFrac.Count())
			{
				assay.MolChar.MassFrac = molProf.MassFrac();
				MassFrac = molProf.MassFrac();
			}
			this.UpdateCompositionByMass(MassFrac);
		}

		/// <summary>
		/// These accessors return the live arrays, so a caller that writes into them changes this
		/// object's state.
		/// </summary>
		public double[] MassFrac() { return this.massFrac; }
		public double[] VolFrac() { return this.volFrac; }
		public double[] MolFrac() { return this.moleFrac; }

		public double[] ProfFixedMassFracValue() { return this.profFixedMassFracValue; }

		public double[] FixedMassFracValue() { return this.fixedMassFracValue; }

		// for performCutRollup composition
		public double FixedVolumeFractionAdjustment() { return this._fixedVolumeFractionAdjustment; }

		// isomer signal list 
		public List<string> AdvDataSignalList() { return this.advDataSignalList; }

		// Fixed PPlus MassFrac for plus cuts.
		public DataQuality[] MassFracDataQuality()
		{
			return this.userSelectedMassFracDataQuality;
		}

		public double ComputeCCCutYield(double t1, double t2, bool isByWt)
		{
			return -1.0;
		}

		// given TbK
		public void UpdateTbKMolAssay(double[] TbKUpdate)
		{
			// When the length does not match, the call is silently ignored. Otherwise it copies
			// element by element into the existing tbK.
			if (TbKUpdate.Count() != tbK.Count()) return;
			for (int i = 0; i < tbK.Count(); i++)
				tbK[i] = TbKUpdate[i];
		}

		public void SaveTbKToMolChar(double[] TbKUpdate)
		{
			if (TbKUpdate.Count() != tbK.Count()) return;
			for (int i = 0; i < tbK.Count(); i++)
				tbK[i] = TbKUpdate[i];

			// The assay now holds tbK itself, so later UpdateTbKMolAssay calls also change the
			// stored AdjTb.
			_assay.MolChar.AdjTb = tbK;	
		}

		public double[] GetTbK()
		{
			return this.tbK;
		}
		//saves StdLiqDens to the assay MolChar after fine tuning
		public void UpdateStdLiqDen()
		{
			// Signals labelled "A-B-N" are grouped by class AB and carbon number N. For each class
			// with at least three carbon numbers, GenerateCurve receives the default Tb as x, the
			// default densities as y and the current tbK as z. Its outputs overwrite those
			// signals' densities, and all other signals keep their default density.
			double[] molTbk = MolModelSignal.Tbk();

			double[] molSTD = MolModelSignal.StdDen();
			double[] userTbk = tbK; // in the fine tuning case this is set based on the fine tuning cut
			string[] comps = MolModelSignal.Comp();
			double[] userSTD = new double[molSTD.Count()];
			for (int i = 0; i < userSTD.Count(); i++)
				userSTD[i] = molSTD[i];

			Dictionary<string, SortedList<int, double>> map_tb = new Dictionary<string, SortedList<int, double>>();
			Dictionary<string, SortedList<int, double>> map_std = new Dictionary<string, SortedList<int, double>>();
			Dictionary<string, SortedList<int, double>> map_vis = new Dictionary<string, SortedList<int, double>>();
			Dictionary<string, SortedList<int, int>> map_num = new Dictionary<string, SortedList<int, int>>();

			// MolModel has convention to label signals by class prefix
			// BPP (total (n-) paraffin) vs IPP (iso-paraffin)
			for (int i = 0; i < comps.Count(); i++)
			{
				string s = comps[i];
				
				//extract the carbon number from the label
				string[] tokens = s.Split('-');
				// Labels without exactly three dash-separated tokens are left out of every group.
				if (tokens.Count() != 3)
				{
					continue;
				}
				string classString = tokens[0] + tokens[1];
				// A non-numeric carbon token makes int.Parse throw.
				int num = int.Parse(tokens[2]);
				if (map_tb.ContainsKey(classString))
				{
					// When a class and carbon number repeat, only the first signal is recorded.
					if (!map_tb[classString].ContainsKey(num))
					{
						map_tb[classString].Add(num, molTbk[i]);
						map_std[classString].Add(num, molSTD[i]);
						map_vis[classString].Add(num, userTbk[i]);
						map_num[classString].Add(num, i);
					}
				}
				else
				{
					SortedList<int, double> newMap_tb = new SortedList<int, double>();
					SortedList<int, double> newMap_std = new SortedList<int, double>();
					SortedList<int, double> newMap_vis = new SortedList<int, double>();
					SortedList<int, int> newMap_num = new SortedList<int, int>();

					newMap_tb.Add(num, molTbk[i]);
					newMap_std.Add(num, molSTD[i]);
					newMap_vis.Add(num, userTbk[i]);
					newMap_num.Add(num, i);

					map_tb.Add(classString, newMap_tb);
					map_std.Add(classString, newMap_std);
					map_vis.Add(classString, newMap_vis);
					map_num.Add(classString, newMap_num);
				}
			}

			// need at least 3 h/c to do spline fit
			for (int i = 0; i < map_tb.Count; i++)
			{
				SortedList<int, double> dict = map_tb.ElementAt(i).Value;
				if (dict.Count < 3)
					continue;

				// By the code, sd holds the tbK values from map_vis, and tb holds the default
				// densities from map_std.
				SortedList<int, double> sd = map_vis.ElementAt(i).Value;
				SortedList<int, double> tb = map_std.ElementAt(i).Value;
				SortedList<int, int> num = map_num.ElementAt(i).Value;

				List<double> xData = dict.Values.ToList();
				List<double> yData = tb.Values.ToList();
				List<double> zData = sd.Values.ToList();

				List<double> newYData;
				this._wrapper.GenerateCurve(xData, yData, zData, out newYData);

				for (int j = 0; j < dict.Count; j++)
				{
					int k = num.ElementAt(j).Value;
					if (k >= 0)
						userSTD[k] = newYData[j];
				}
			}
			// The same array becomes both the local densities and the assay's stored
			// AdjStdLiqDens.
			this._stdliqdens = userSTD;
			this._assay.MolChar.AdjStdLiqDens = this._stdliqdens;
		}

		public void UpdateStdLiqDen(double[] stdliqdens)
		{
			// Replaces the reference without a length check or write-back. SaveStdLiqDenToMolChar
			// does the opposite: it updates only the assay.
			this._stdliqdens = stdliqdens;
		}

		public void SaveStdLiqDenToMolChar(double[] stdliqdens)
		{
			this._assay.MolChar.AdjStdLiqDens = stdliqdens;
		}

		/// <summary>
		/// Each mass fraction is the normalised class weight of the signal's type times its pure
		/// fraction within the profile. Example: ProfFrac [3,1] normalises to [0.75,0.25], so a
		/// type-0 signal with pure 0.4 gets 0.3. ProfFrac needs at least nType entries.
		/// </summary>
		public void UpdateComposition(double[] ProfFrac)
		{
			if (sloppy < 0)
				sloppy = MolModelOption.SloppyAmt;

			double[] pure = molProf.MassFrac();
			double[] frac = molProf.WtProf();

			var profileMassFrac = molProf.StoredProfMassFrac();
			var quality = molProf.MassFracDataQuality();
			// For signals whose quality is Guided, the stored profile mass fractions replace the
			// pure contributions.
			if ((quality != null) && (profileMassFrac != null))
			{
				for (int i = 0; i < nPure; i++)
				{
					// override pure component contribution if gc data present
					if (quality[i] == DataQuality.Guided)
						pure[i] = profileMassFrac[i];
				}
			}

			double s = 0;
			for (int i = 0; i < nType; i++)
				s += ProfFrac[i];

			// since sum can become 0 when we initially run through the UpdateCompositions() method, this code catches that and returns a non-erraneous value
			if (s == 0.0)
			{
				molProf.SetFracSum(1.0);
				s = 1.0 / nType;
				for (int i = 0; i < nType; i++)
					frac[i] = s;
			}
			else
			{
				molProf.SetFracSum(s);
				s = 1.0 / s;
				for (int i = 0; i < nType; i++)
					frac[i] = s * ProfFrac[i];
			}
			

			// Volume fractions use the default MolModelSignal.StdDen(), not _stdliqdens.
			int[] molType = MolModelSignal.MolType();
			double[] molW = MolModelSignal.MW();
			double[] den = MolModelSignal.StdDen();
			for (int i = 0; i < nPure; i++)
				massFrac[i] = frac[molType[i]] * pure[i];

			// Mole fractions are mass over molecular weight, then normalised. Example: masses
			// [0.5,0.5] and weights [100,200] give [2/3,1/3]. If every mass is zero, the sum is
			// zero and all values become NaN.
			s = 0;
			for (int i = 0; i < nPure; i++)
			{
				moleFrac[i] = massFrac[i] / molW[i];
				s += moleFrac[i];
			}
			s = 1.0 / s;
			for (int i = 0; i < nPure; i++)
				moleFrac[i] *= s;

			// std vol fraction
			s = 0;
			for (int i = 0; i < nPure; i++)
			{
				volFrac[i] = massFrac[i] / den[i];
				s += volFrac[i];
			}
			s = 1.0 / s;
			for (int i = 0; i < nPure; i++)
				volFrac[i] *= s;
		}

		// mainly used for multi-pass processing
		public void UpdateCompositionByMass(double[] MassFrac)
		{
			// The mass fractions are adopted by reference and not renormalised; only mole and
			// volume fractions are rescaled to sum to one. MassFrac needs at least nPure entries.
			if (sloppy < 0)
				sloppy = MolModelOption.SloppyAmt;

			double[] molW = MolModelSignal.MW();
			double[] den = MolModelSignal.StdDen();
			massFrac = MassFrac;

			int i = 0;
			// mole fraction
			double s = 0;
			for (i = 0; i < nPure; i++)
			{
				moleFrac[i] = massFrac[i] / molW[i];
				s += moleFrac[i];
			}
			s = 1.0 / s;
			for (i = 0; i < nPure; i++)
				moleFrac[i] *= s;

			// std vol fraction
			s = 0;
			for (i = 0; i < nPure; i++)
			{
				volFrac[i] = massFrac[i] / den[i];
				s += volFrac[i];
			}
			s = 1.0 / s;
			for (i = 0; i < nPure; i++)
				volFrac[i] *= s;
		}
	}
}

/*
 * Builds and reads the molecular-characterization data of an assay. GetGammaInfo finds the
 * temperature span of the microcuts that have a positive yield and stores it with the property's
 * alpha and beta in a GammaGenInfo. It then has GenGammaProf map a statistical curve onto the
 * microcut centroid temperatures and scales that curve to match the assay's own microcut values.
 * The profile methods copy molecular distributions, class weights and viscosity parameters between
 * stored MolModelProf profiles and the assay's MolChar lists: PutMolDataInAssay writes into the
 * assay, while GetMolDataFromAssay reads back out for UpdateMolecularProfile and
 * SaveMolDataToProfile. GetMolVaryFromAssay turns every parameter flagged for regression, where
 * its bounds allow, into VaryData entries.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Fills gamma with the temperature window and the alpha and beta of api.Property, then
        /// sets Mult to the ratio of Euclidean norms, assay microcut values over model values. For
        /// example, model values [1,2,2] have norm 3 and assay values [2,4,4] have norm 6, so Mult
        /// is 2. Exceptions are shown to the user, not thrown. Gamma can then be null, or built but
        /// still holding Mult 1.
        /// </summary>
        private void GetGammaInfo(IAfamAssay assay, IAfamPropertyInstance api, out GammaGenInfo gamma)
        {
            // Stays null if anything fails before the GammaGenInfo is constructed.
            gamma = null;
            try
            {
                // These sentinels let the first qualifying cut set both limits. If no cut
                // qualifies they remain, and diffTemp becomes -2e20.
                double maxTemp = -1e+20;
                double minTemp = 1e+20;
                double diffTemp = 0;
                // Upper cut temperatures are read in kelvin and then shifted to Celsius, so
                // minTemp and diffTemp are in Celsius.
                IAfamUnitValue TempUnitAt1atm = _unitTable.FindDimension("Temperature").FindValue("K");
                IEnumerable<IAfamPropertyInstance> pCByWt = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                int CByWt = -1;
                // Column index of the first weight-yield property, or -1 if the assay has none.
                if (pCByWt.Count() > 0) CByWt = assay.MicroCuts.Properties.IndexOf(pCByWt.First());
                IEnumerable<IAfamPropertyInstance> pCByVol = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
                int CByVol = -1;
                // Column index of the first volume-yield property, or -1 if the assay has none.
                if (pCByVol.Count() > 0) CByVol = assay.MicroCuts.Properties.IndexOf(pCByVol.First());
                for (int iCut = 0; iCut < assay.MicroCuts.Cuts.Length; iCut++)
                {
                    IAfamCutDescription cut = assay.MicroCuts.Cuts[iCut];
                    double TempC = cut.UpperTemperature.GetValueInUnits(TempUnitAt1atm) - 273.15;
                    double PropVal = FEMPTY;
                    // Weight yield wins. A null weight cell leaves PropVal unset.
                    if (CByWt > -1) if (assay.MicroCuts[iCut, CByWt].VType != enumAssayPropertyVType.PVT_Null) PropVal = assay.MicroCuts[iCut, CByWt].ValueSI;
                    // Volume yield is read only when the assay has no weight-yield column at all.
                    // It is not used as a fallback for null weight cells.
                    if (CByVol > -1 && CByWt == -1) if (assay.MicroCuts[iCut, CByVol].VType != enumAssayPropertyVType.PVT_Null) PropVal = assay.MicroCuts[iCut, CByVol].ValueSI;
                    // Skip microcuts with not usable property value (often happens the highest cut)
                    if (PropVal > 0 && TempC > maxTemp) maxTemp = TempC;
                    // Only cuts with a positive yield widen the window. For example, qualifying
                    // cuts at 40 °C and 540 °C give minTemp 40 and diffTemp 500.
                    if (PropVal > 0 && TempC < minTemp) minTemp = TempC;
                }
                diffTemp = maxTemp - minTemp;

                // Pass Gamma information to MolModel class GammaGenInfo

                double alpha = api.Property.alpha;
                double beta = api.Property.beta;
                // Mult starts at 1 so GenGammaProf returns the unscaled curve, which is what the
                // normalization below needs.
                double mult = 1;
                gamma = new GammaGenInfo(alpha, beta, mult, minTemp, diffTemp);

                // Compute 'theoretical' curve
                List<double> mutCutsV;
                // mutCutsV receives one model value per entry that GetMicroCutProperty produces
                // for the microcut centroid temperatures.
                GenGammaProf(assay, api, gamma, out mutCutsV);

                // Compute afam microcut result
                double[] afamProp = GetAfamPropsInC(assay.MicroCuts, api.Property.Name);

                // Compute normalization factor
                double sum_model2 = 0;
                double sum_afam2 = 0;
                double sumModelAfam = 0;
                // The loop runs over the assay values. mutCutsV must have at least as many
                // entries, otherwise the list indexer throws and the catch below reports it.
                for (int i = 0; i < afamProp.Length; i++)
                {
                    sum_model2 += mutCutsV[i] * mutCutsV[i];
                    sumModelAfam += mutCutsV[i] * afamProp[i];
                    sum_afam2 += afamProp[i] * afamProp[i];
                }
                sum_model2 = Math.Sqrt(sum_model2);
                sum_afam2 = Math.Sqrt(sum_afam2);

                // A zero model norm makes this an infinite or NaN ratio under double division.
                mult = sum_afam2 / sum_model2;

                // Storing Mult on gamma makes later GenGammaProf calls with this object return the
                // scaled curve.
                gamma.Mult = mult;               
            }
            catch (Exception E)
            {
                // The error is only displayed. Callers must check gamma themselves.
                MessageBox.Show(E.Message);
            }
        }
        /// <summary>
        /// Turns gamma into per-microcut values. CreateStatisticalCurves fills 11 points of vOfB
        /// and prob from alpha and beta. Each vOfB is mapped to a Celsius temperature as
        /// vOfB*DiffTemp+MinTemp. GetMicroCutProperty then fills microcutsProp from that curve at
        /// the microcut centroid temperatures. Finally every non-empty value is multiplied by
        /// gamma.Mult. On an exception the message is shown and microcutsProp may be null or partly
        /// filled.
        /// </summary>
        public void GenGammaProf(IAfamAssay assay, IAfamPropertyInstance api, GammaGenInfo gamma, out List<double> microcutsProp)
        {
            microcutsProp = null;
            try
            {
                // Number of points in the statistical curve. All three arrays below share this
                // length.
                int numVOfB = 11;
                double[] vOfB = new double[numVOfB];
                double[] prob = new double[numVOfB];
                double[] tempC = new double[numVOfB];

                double alpha = gamma.Alpha;
                double beta = gamma.Beta;
                double mult = gamma.Mult;
                double minTemp = gamma.MinTemp;
                double diffTemp = gamma.DiffTemp;

                // Compute statistical distributions
                CreateStatisticalCurves(numVOfB, vOfB, prob, alpha, beta);

                List<double> xvals = new List<double>();
                List<double> yvals = new List<double>();
                microcutsProp = new List<double>();
                for (int i = 0; i < numVOfB; i++)
                {
                    // For example, vOfB 0.5 with diffTemp 500 and minTemp 40 gives 290 °C.
                    tempC[i] = vOfB[i] * diffTemp + minTemp;
                    xvals.Add(tempC[i]);
                    yvals.Add(prob[i]);
                }

                // Centroid boiling temperatures are converted below by subtracting 273.15, so they
                // use the same Celsius scale as xvals.
                double[] microCenterTempsC = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                List<double> microCenterTempsCollection = new List<double>();
                // The loop uses the number of cuts, so the returned centroid array must be at
                // least that long.
                for (int iCut = 0; iCut < assay.MicroCuts.Cuts.Length; iCut++)
                    microCenterTempsCollection.Add(microCenterTempsC[iCut] - 273.15);

                // The curve points, the centroid temperatures and the property name go in, and
                // microcutsProp is filled in place.
                GetMicroCutProperty(xvals, yvals, microCenterTempsCollection, microcutsProp, api.Property.Name, assay);

                // Computing theoretical curve (does not work with RON)
                if (mult != 1)
                {
                    // Scaling is skipped when mult is exactly 1, which is the case during the
                    // first pass from GetGammaInfo.
                    for (int i = 0; i < microcutsProp.Count; i++)
                    {
                        // FEMPTY markers are left as they are, so scaling never turns them into
                        // ordinary numbers.
                        if (microcutsProp[i] != FEMPTY) microcutsProp[i] = microcutsProp[i] * mult;
                    }
                }
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }
        /// <summary>
        /// Loads the profile table from CSV into the static MolModelMatch. If it holds no profiles,
        /// an empty list and empty dictionaries come back. Otherwise each non-null descriptive
        /// column goes into ProfileListId and each non-null numeric bulk column goes into
        /// ProfileListBulkId, under fixed keys.
        /// </summary>
        public List<string> GetMolecularProfileList(out Dictionary<string, List<string>> ProfileListId, out Dictionary<string, List<double>> ProfileListBulkId)
        {
            ProfileListId = new Dictionary<string, List<string>>();
            ProfileListBulkId = new Dictionary<string, List<double>>();
            List<string> list = new List<string>();
            MolModelMatch.LoadMolModelMatchCSV();
            // The out dictionaries are already created, so callers get empty ones rather than null
            // here.
            if (MolModelMatch.NProfs == 0) return list;

            if (MolModelMatch.Profile   != null) ProfileListId.Add("ProfileName", MolModelMatch.Profile);
            if (MolModelMatch.Country   != null) ProfileListId.Add("Country", MolModelMatch.Country);
            if (MolModelMatch.Region    != null) ProfileListId.Add("Region", MolModelMatch.Region);
            if (MolModelMatch.Field     != null) ProfileListId.Add("Field", MolModelMatch.Field);
            if (MolModelMatch.Oil       != null) ProfileListId.Add("Oil", MolModelMatch.Oil);

            if (MolModelMatch.StdLiqDen != null) ProfileListBulkId.Add("StdLiquidDensity", MolModelMatch.StdLiqDen);
            if (MolModelMatch.SulfurByWt != null) ProfileListBulkId.Add("SulfurByWt", MolModelMatch.SulfurByWt);
            if (MolModelMatch.KinVisc != null) ProfileListBulkId.Add("KViscosity100F", MolModelMatch.KinVisc);
            if (MolModelMatch.Acidity != null) ProfileListBulkId.Add("TotalAcidNumber", MolModelMatch.Acidity);
            if (MolModelMatch.PourPoint != null) ProfileListBulkId.Add("PourPoint", MolModelMatch.PourPoint);

            // This returns the same list object that MolModelMatch holds and that is stored under
            // "ProfileName", not a copy. It is null if that column is absent.
            return MolModelMatch.Profile;
        }
        /// <summary>
        /// Records the profile name on the assay and rewrites the names, classes and bounds of the
        /// four MolChar lists. Only then does it copy the named profile's values in through
        /// GetMolDataFromProfile. The descriptors are changed even when that copy fails. The result
        /// is the copy's result.
        /// </summary>
        public bool SetSelectedMolecularProfile(IAfamAssay assay, string ProfileName, bool SysBuildIn)
        {
            bool ok = true;
            assay.Description.ProfileName = ProfileName;

            // class concentration descriptions
            var classWts = assay.MolChar.ListClassWeight;
            // The name arrays ClassWeightParamName, ViscosityParamName, DistributionStructure and
            // DistributionClass are indexed by list position. Each must be at least as long as its
            // list.
            for (int iParam = 0; iParam < classWts.Count; iParam++)
            {
                classWts[iParam].MCClassName = "Weight";
                classWts[iParam].MCParamName = ClassWeightParamName[iParam];
                // Class weights are percentages, so each is bounded to 0..100.
                classWts[iParam].LowerBound = 0.0;    // Set to 0
                classWts[iParam].UpperBound = 100.0;   // Set to 100
            }
            // viscosity parameters descriptions
            var viscs = assay.MolChar.ListViscosity;
            for (int iParam = 0; iParam < viscs.Count; iParam++)
            {
                viscs[iParam].MCClassName = "Viscosity";
                viscs[iParam].MCParamName = ViscosityParamName[iParam];
                // Bounds depend on position alone. Index 0 gets -10..0, 1 gets -1000..1000, 2 gets
                // 0..1e6 and 3 gets 0..1e4. Any later entries keep their existing bounds.
                if (iParam == 0) { viscs[iParam].LowerBound = -10; viscs[iParam].UpperBound = 0; }
                if (iParam == 1) { viscs[iParam].LowerBound = -1000; viscs[iParam].UpperBound = 1000; }
                if (iParam == 2) { viscs[iParam].LowerBound = 0; viscs[iParam].UpperBound = 1000000; }
                if (iParam == 3) { viscs[iParam].LowerBound = 0; viscs[iParam].UpperBound = 10000; }
            }
            // molecular distribution descriptions
            var molDists = assay.MolChar.ListMolDistribution;
            for (int iParam = 0; iParam < molDists.Count; iParam++)
            {
                molDists[iParam].DistributionName = "Molecular Distribution";
                molDists[iParam].StructureName = DistributionStructure[iParam];
                molDists[iParam].BelongToClass = DistributionClass[iParam];
                // FunctionType -1 and FEMPTY are placeholders. PutMolDataInAssay in copy-all mode
                // overwrites FunctionType for every distribution the profile supplies.
                molDists[iParam].FunctionType = -1;
                molDists[iParam].MCConstant = FEMPTY;
                molDists[iParam].Parameter1.MCClassName = "Distribution";
                molDists[iParam].Parameter1.MCParamName = "";
                molDists[iParam].Parameter1.LowerBound = 0.010;
                molDists[iParam].Parameter1.UpperBound = 1000;
                molDists[iParam].Parameter2.MCClassName = "Distribution";
                molDists[iParam].Parameter2.MCParamName = "";
                molDists[iParam].Parameter2.LowerBound = 1.0;
                molDists[iParam].Parameter2.UpperBound = 1000;

                // The match is case-insensitive, so names such as "Heavy Fraction" also qualify.
                // These get FunctionType 2 and a Parameter1 range of 0..1 instead of 0.01..1000.
                if ((molDists[iParam].StructureName.ToUpperInvariant()).Contains("FRACTION"))
                {
                    molDists[iParam].FunctionType = 2;
                    molDists[iParam].Parameter1.LowerBound = 0.0;
                    molDists[iParam].Parameter1.UpperBound = 1.0;
                }
            }
            var compactness = assay.MolChar.ListCompactnessParameter;
            for (int iParam = 0; iParam < compactness.Count; iParam++)
            {
                compactness[iParam].DistributionName = "Signal Distribution";
                compactness[iParam].Parameter1.MCClassName = "CF";
                compactness[iParam].Parameter2.MCClassName = "CF";

                //for NVR log values must be 10..1000 and 0..100 with default 20 and 50
                compactness[iParam].Parameter1.MCParamValue = 20.0;
                // The values 20 and 50 are defaults placed inside the ranges 10..1000 and 0..100.
                compactness[iParam].Parameter1.LowerBound = 10.0;
                compactness[iParam].Parameter1.UpperBound = 1000;
                compactness[iParam].Parameter2.MCParamValue = 50.0;
                compactness[iParam].Parameter2.LowerBound = 0.0;
                compactness[iParam].Parameter2.UpperBound = 100;
            }
            // Copy selected molecular profile to assay  
            string internProfileName = ProfileName;

            // The last argument selects the built-in profile source when MolModelProf is
            // constructed.
            ok = GetMolDataFromProfile(assay, internProfileName, SysBuildIn);
            return ok;
        }

        /// <summary>
        /// Builds a profile from the assay's current values and saves it under ProfileName. The
        /// result reports whether saving succeeded.
        /// </summary>
        public bool SaveSelectedMolecularProfile(IAfamAssay assay, string ProfileName)
        {
            bool ok = SaveMolDataToProfile(assay, ProfileName);
            return ok;
        }

        /// <summary>
        /// Loads the named profile and copies everything in mode 1. fracSum is fixed at 1.0 because
        /// PutMolDataInAssay only uses it in mode 2.
        /// </summary>
        public bool GetMolDataFromProfile(IAfamAssay assay, string ProfileName, bool intern)
        {
            bool ok = true;
            
            MolModelProf profile = new MolModelProf(ProfileName, intern);

            double fracSum = 1.0;
            ok = PutMolDataInAssay(assay, profile, fracSum, 1);

            return ok;
        }

        /// <summary>
        /// Rebuilds a profile in memory from the assay's current values and refreshes only the
        /// per-class averages in DicAvgProperty. Nothing is saved, and the assay's parameters are
        /// not changed.
        /// </summary>
        public bool UpdateMolecularProfile(IAfamAssay assay)
        {
            bool ok = true;
            MolModelDist[] dists;
            double[] wtProf;
            double[] param;
            GetMolDataFromAssay(assay, out dists, out wtProf, out param);
            string owner = assay.Description.ProfileName;
            MolModelProf profile;
            string assayVersion = "V12.0.0.CustomLib"; // Assay version custom will take care of every param including IVP and FBP
            // An assay with this exact version string uses the constructor without a version. Any
            // other version is passed through so the profile matches that layout.
            if (assay.MolChar.MCAssayVersion == assayVersion)
                profile = new MolModelProf(owner, dists, wtProf, param);
            else
                profile = new MolModelProf(owner, dists, wtProf, param, assay.MolChar.MCAssayVersion);

            // One slot per molecular class type. FindClass results index into these arrays.
            int nc = MolModelSignal.NumberType();
            double[] avgSpgf = new double[nc];
            double[] avgBpgf = new double[nc];
            double[] avgCpgf = new double[nc];
            profile.ComputeClassStat(avgSpgf, avgBpgf, avgCpgf);

            var values = assay.MolChar.DicAvgProperty;
            var classWts = assay.MolChar.ListClassWeight;
            for (int iParam = 0; iParam < classWts.Count; iParam++)
            {
                // gettng the classwts's average values
                var classWt = classWts[iParam];
                // An unknown class name yields a negative index, which is mapped to class 0 on the
                // next line.
                int iType = MolModelSignal.FindClass(classWt.MCParamName);
                if (iType < 0) iType = 0; // putting to 0(Parafins) if the value is negetive;
                // The averages entry is picked by position, so DicAvgProperty must enumerate in
                // the same order as ListClassWeight. Each entry holds density, boiling point and a
                // third property at indices 0, 1 and 2.
                var pvlist = values.ElementAt(iParam).Value;    // a list of sg, bp and cp
                // Density
                pvlist[0].ValueSI = avgSpgf[iType];

                // Boiling Point
                pvlist[1].ValueSI = avgBpgf[iType] - 273.15;

                // Critical Point
                pvlist[2].ValueSI = avgCpgf[iType];

                // Empty value check
                if (Double.IsNaN(avgSpgf[iType]))
                    pvlist[0].ValueSI = 0.0;
                // A zero average boiling point would otherwise show as -273.15 °C, so it is stored
                // as FEMPTY like NaN. A NaN density becomes 0.0 instead.
                if (avgBpgf[iType] == 0 || Double.IsNaN(avgBpgf[iType]))
                    pvlist[1].ValueSI = PropCalculatorWrapper.FEMPTY;
                if (Double.IsNaN(avgCpgf[iType]))
                    pvlist[2].ValueSI = PropCalculatorWrapper.FEMPTY;
            }

            return ok;
        }

        /// <summary>
        /// Reads the assay into arrays and builds a profile with the same version choice as
        /// UpdateMolecularProfile. It then writes the profile under ProfileName and returns
        /// SaveProfile's result.
        /// </summary>
        public bool SaveMolDataToProfile(IAfamAssay assay, string ProfileName)
        {
            bool ok = true;
            MolModelDist[] dists;
            double[] wtProf;
            double[] param;

            GetMolDataFromAssay(assay, out dists, out wtProf, out param);
            MolModelProf profile;
            string assayVersion = "V12.0.0.CustomLib"; // Assay version custom will take care of every param including IVP and FBP
            if (assay.MolChar.MCAssayVersion == assayVersion)
                profile = new MolModelProf(ProfileName, dists, wtProf, param);
            else
                profile = new MolModelProf(ProfileName, dists, wtProf, param, assay.MolChar.MCAssayVersion);

            ok = profile.SaveProfile(ProfileName);
            return ok;
        }

        /// <summary>
        /// Produces the model-side arrays from the assay. dists starts as a fresh template for the
        /// assay's version. Entries whose name is in DictionaryMolDist take their type, parameters
        /// and, when present, discrete probabilities from it. Other entries keep template values.
        /// Class weights become fractions in wtProf and viscosity values fill param, each placed by
        /// its name lookup. The result is always true.
        /// </summary>
        public bool GetMolDataFromAssay(IAfamAssay assay, out MolModelDist[] dists, out double[] wtProf, out double[] param)
        {
            bool ok = true;
            string assayVersion = "V12.0.0.CustomLib"; // Assay version custom will take care of every param including IVP and FBP
            if (assay.MolChar.MCAssayVersion == assayVersion)
                dists = MolModelGenToSignals.CopyDists();
            else
                dists = MolModelGenToSignals.CopyDists(assay.MolChar.MCAssayVersion);
            // Add data to feedstockassaymanager data structure
            int nDists = dists.Length;
            // nt and np size wtProf and param, so every index from FindClass and FindParam must
            // fall within them.
            int nt = MolModelSignal.NumberType();
            int np = MolModelProf.NumberParam();

            wtProf = new double[nt];
            param = new double[np];
            // Copy dist
            var molDists = assay.MolChar.ListMolDistribution;
            for (int iSig = 0; iSig < nDists; iSig++)
            {
                // we are taking distributions parameters from dictionaries(Assay Management Forms)
                // we can add to assays only those dists which are present in the dictionary(from GUI)
                if (assay.MolChar.DictionaryMolDist.ContainsKey(dists[iSig].name))
                {
                    // The dictionary is keyed by distribution name, so the match works whatever
                    // the order of the assay lists.
                    var md = assay.MolChar.DictionaryMolDist[dists[iSig].name];
                    dists[iSig].dType = (DistType)md.FunctionType;
                    dists[iSig].p1 = md.Parameter1.MCParamValue;
                    dists[iSig].p2 = md.Parameter2.MCParamValue;

                    if (md.ProfileHasDiscreteProbabilityValues
                        && md.DiscreteProfileProbability != null)
                    {
                        dists[iSig].isProbReadFromFile = md.ProfileHasDiscreteProbabilityValues;
                        var uRangeCur = dists[iSig].uRange;
                        var lRangeCur = dists[iSig].lRange;

                        // The new range is read from Parameter2's bounds, which PutMolDataInAssay
                        // sets to the profile's lRange and uRange.
                        var uRangeNew = Convert.ToInt32(md.Parameter2.UpperBound);
                        var lRangeNew = Convert.ToInt32(md.Parameter2.LowerBound);
                        var totCounts = uRangeCur - lRangeCur + 1;
                        var origCounts = md.DiscreteProfileProbability.Length;
                        var prefix = lRangeCur - lRangeNew;

                        // With an unchanged range the assay's array is referenced directly, not
                        // copied.
                        if (lRangeCur == lRangeNew && uRangeCur == uRangeNew)
                        {
                            dists[iSig].probRead = md.DiscreteProfileProbability;
                        }
                        else
                        {
                            dists[iSig].probRead = new double[totCounts];

                            // Trying to be flexible on number of differences
                            for (int i = 0; i < totCounts; i++)
                            {
                                // The template range decides the output length. Slots outside the
                                // new range, or at positions past the stored array, become 0. For
                                // example, a template range 5..14 and a new range 7..14 give
                                // prefix -2. Slots 0 and 1 (values 5 and 6) are 0, and slot 2
                                // reads stored element 0.
                                if (i + lRangeCur < lRangeNew)
                                    dists[iSig].probRead[i] = 0.0;
                                else if (i + lRangeCur > uRangeNew)
                                    dists[iSig].probRead[i] = 0.0;
                                else if ((i + 1) > origCounts)
                                    dists[iSig].probRead[i] = 0.0;
                                else
                                {
                                    // A positive prefix, when the new lower bound is below the
                                    // template's, skips that many leading stored values.
                                    dists[iSig].probRead[i] = md.DiscreteProfileProbability[i + prefix];
                                }
                            }
                        }
                    }
                }
            }

            // Copy weights

            var classWts = assay.MolChar.ListClassWeight;
            for (int iParam = 0; iParam < classWts.Count; iParam++)
            {
                var classWt = classWts[iParam];
                string paraName = classWt.MCParamName; //  iParam = 0 Paraffins, iParam = 1 Naphthenes, iParam = 2  Aromatics, iParam = 3 Other HC, iParam = 4  NVR
                int iType = MolModelSignal.FindClass(paraName);
                // Percent becomes a fraction, so 35 becomes 0.35. The slot is chosen by class
                // name, not list position.
                wtProf[iType] = 0.01 * classWt.MCParamValue;
            }

            // Copy param

            var viscs = assay.MolChar.ListViscosity;
            for (int iParam = 0; iParam < viscs.Count; iParam++)
            {
                var visc = viscs[iParam];
                string paraName = visc.MCParamName;
                int iType = MolModelProf.FindParam(paraName);
                // Viscosity values are placed by parameter name through FindParam.
                param[iType] = visc.MCParamValue;
            }

            return ok;
        }
        /// <summary>
        /// Copies a profile into the assay. Mode 1 overwrites every distribution, class weight and
        /// viscosity value and clears status and regression flags. Mode 2 writes only values
        /// already flagged for regression, sets their status to 2 and scales class weights by
        /// fracSum. Any other mode writes no parameters. In every mode the per-class averages are
        /// refreshed. It returns false, leaving the assay untouched, if the profile lacks any of
        /// its three arrays.
        /// </summary>
        public bool PutMolDataInAssay(IAfamAssay assay, MolModelProf molProf, double fracSum, int mode)
        {
            MolModelDist[] dists = molProf.Dists();
            double[] wtProf = molProf.WtProf();
            double[] param = molProf.Param();
            if (dists == null || wtProf == null || param == null) return false;

            bool ok = true;
            int nDists = dists.Length;
            int nt = MolModelSignal.NumberType();
            int np = MolModelProf.NumberParam();

            bool CopyAll = (mode == 1);
            bool CopyOnlyBeRegressed = (mode == 2);

            // Copy dist
            var molDists = assay.MolChar.ListMolDistribution;
            // The assay list is indexed by position, so it must have at least as many entries as
            // the profile has distributions.
            for (int iSig = 0; iSig < nDists; iSig++)
            {
                var molDist = molDists[iSig];
                // Parameter1 applies to every non-uniform type. Parameter2 is regressed only for
                // triangle and discrete types.
                bool isQuantile = (dists[iSig].dType != DistType.Uniform);
                bool isTriPoint = (dists[iSig].dType == DistType.Triangle || dists[iSig].dType == DistType.Discrete);
                if (CopyAll)
                {
                    // Both parameters are cleared first, so a uniform distribution ends with
                    // FEMPTY values.
                    molDist.Parameter1.MCParamStatus = 0;
                    molDist.Parameter1.MCParamValue = FEMPTY;
                    molDist.Parameter1.MCToBeRegressed = false;
                    molDist.Parameter2.MCParamStatus = 0;
                    molDist.Parameter2.MCParamValue = FEMPTY;
                    molDist.Parameter2.MCToBeRegressed = false;
                    molDist.FunctionType = (int)dists[iSig].dType;
                    if (isQuantile) molDist.Parameter1.MCParamValue = dists[iSig].p1;
                    if (isQuantile) molDist.Parameter2.MCParamValue = dists[iSig].p2;
                    // Parameter2's bounds carry the profile's integer range. GetMolDataFromAssay
                    // later compares against this range when it re-maps discrete probabilities.
                    molDist.Parameter2.LowerBound = dists[iSig].lRange;
                    molDist.Parameter2.UpperBound = dists[iSig].uRange;
                    // The discrete flag is only ever set to true here, never cleared, while the
                    // probability array is always replaced.
                    if (dists[iSig].isProbReadFromFile) molDist.ProfileHasDiscreteProbabilityValues = dists[iSig].isProbReadFromFile;
                    molDist.DiscreteProfileProbability = dists[iSig].probRead;
                }
                if (CopyOnlyBeRegressed)
                {
                    if (isQuantile && molDist.Parameter1.MCToBeRegressed)
                    {
                        molDist.Parameter1.MCParamStatus = 2;
                        molDist.Parameter1.MCParamValue = dists[iSig].p1;
                    }
                    if (isTriPoint && molDist.Parameter2.MCToBeRegressed)
                    {
                        molDist.Parameter2.MCParamStatus = 2;
                        molDist.Parameter2.MCParamValue = dists[iSig].p2;
                    }
                }
            }

            // Copy weights
            var classWts = assay.MolChar.ListClassWeight;
            double[] avgSpgf = new double[nt];
            double[] avgBpgf = new double[nt];
            double[] avgCpgf = new double[nt];
            molProf.ComputeClassStat(avgSpgf, avgBpgf, avgCpgf);
            var values = assay.MolChar.DicAvgProperty;
            for (int iParam = 0; iParam < classWts.Count; iParam++)
            {
                var classWt = classWts[iParam];
                string paraName = classWt.MCParamName; //  iParam = 0 Paraffins, iParam = 1 Naphthenes, iParam = 2  Aromatics, iParam = 3 Other HC, iParam = 4  NVR
                int iType = MolModelSignal.FindClass(paraName);
                // Unknown class names fall back to class 0, the same fallback used in
                // UpdateMolecularProfile.
                if (iType < 0)
                    iType = 0;
                if (CopyAll)
                {
                    classWt.MCParamStatus = 0;
                    // A fraction becomes a percent, so 0.35 becomes 35.
                    classWt.MCParamValue = 100.0 * wtProf[iType];
                    classWt.MCToBeRegressed = false;
                }
                if (CopyOnlyBeRegressed && classWt.MCToBeRegressed)
                {
                    // For example, fracSum 0.8 with a fraction of 0.35 gives 28.
                    classWt.MCParamValue = 100.0 * fracSum * wtProf[iType];
                    classWt.MCParamStatus = 2;
                }
                
                // copying the class average values
                var pvlist = values.ElementAt(iParam).Value;    // a list of sg, bp and cp
                // Density
                pvlist[0].ValueSI = avgSpgf[iType];

                // Boiling Point
                pvlist[1].ValueSI = avgBpgf[iType] - 273.15;

                // Critical Point
                pvlist[2].ValueSI = avgCpgf[iType];

                // Empty value check
                if (Double.IsNaN(avgSpgf[iType]))
                    pvlist[0].ValueSI = 0.0;
                if (avgBpgf[iType] == 0 || Double.IsNaN(avgBpgf[iType]))
                    pvlist[1].ValueSI = PropCalculatorWrapper.FEMPTY;
                if (Double.IsNaN(avgCpgf[iType]))
                    pvlist[2].ValueSI = PropCalculatorWrapper.FEMPTY;
            }

            // Viscosity values are looked up by name through FindParam, following the same mode
            // rules as the class weights.
            var viscs = assay.MolChar.ListViscosity;
            for (int iParam = 0; iParam < viscs.Count; iParam++)
            {
                var visc = viscs[iParam];
                string paraName = visc.MCParamName;
                int iType = MolModelProf.FindParam(paraName);
                if (CopyAll)
                {
                    visc.MCParamStatus = 0;
                    visc.MCParamValue = param[iType];
                    visc.MCToBeRegressed = false;
                }
                if (CopyOnlyBeRegressed && visc.MCToBeRegressed)
                {
                    visc.MCParamStatus = 2;
                    visc.MCParamValue = param[iType];
                }
            }
            return ok;
        }

        // We are not populating in vary data what was not offered to regress
        public bool GetMolVaryFromAssay(IAfamAssay assay, out List<VaryData> vdata, ref RegressionInfo regInfo)
        {
            // Collects one VaryData entry per regressable parameter. Distribution parameters are
            // indexed by list position. Class weights and viscosity values are indexed by their
            // looked-up type, and class-weight bounds are converted from percent to fraction. RON,
            // MON and cetane blending terms are added when the regression-utility option is on. An
            // entry flagged for regression but with LowerBound not below UpperBound is left out,
            // and nothing reports it.
            bool ok = true;
            vdata = new List<VaryData>();
            // Copy dist
            var molDists = assay.MolChar.ListMolDistribution;
            for (int iSig = 0; iSig < molDists.Count; iSig++)
            {
                var param = molDists[iSig];
                DistType ft = (DistType) param.FunctionType;
                bool isQuantile = (ft != DistType.Uniform);
                bool isTriPoint = (ft == DistType.Triangle || ft == DistType.Discrete);
                var par = param.Parameter1;
                // to be regessed
                if (isQuantile && par.MCToBeRegressed)
                {
                    // Bounds that are equal or inverted give the optimizer no room, so the
                    // parameter is left out.
                    if (par.LowerBound < par.UpperBound)
                    {
                        var vd = new VaryData(VaryType.DistP1, iSig, par.LowerBound, par.UpperBound);
                        vdata.Add(vd);
                    }

                }


                par = param.Parameter2;
                if (isTriPoint && par.MCToBeRegressed)
                {
                    if (par.LowerBound < par.UpperBound)
                    {
                        var vd = new VaryData(VaryType.DistP2, iSig, par.LowerBound, par.UpperBound);
                        vdata.Add(vd);
                    }
                }
            }

            var classWts = assay.MolChar.ListClassWeight;
            for (int iParam = 0; iParam < classWts.Count; iParam++)
            {
                var param = classWts[iParam];

                string paraName = param.MCParamName; //  iParam = 0 Paraffins, iParam = 1 Naphthenes, iParam = 2  Aromatics, iParam = 3 Other HC, iParam = 4  NVR
                int iType = MolModelSignal.FindClass(paraName);
                if (param.MCToBeRegressed)
                {
                    if (param.LowerBound < param.UpperBound)
                    {
                        // Percent bounds become fractions, so 0..100 becomes 0..1, matching the
                        // fractions in wtProf.
                        var vd = new VaryData(VaryType.ClassWt, iType, 0.01 * param.LowerBound, 0.01 * param.UpperBound);
                        vdata.Add(vd);
                    }
                }
            }

            var viscs = assay.MolChar.ListViscosity;
            for (int iParam = 0; iParam < viscs.Count; iParam++)
            {
                var param = viscs[iParam];
                string paraName = param.MCParamName;
                int iType = MolModelProf.FindParam(paraName);
                if (param.MCToBeRegressed)
                {
                    if (param.LowerBound < param.UpperBound)
                    {
                        var vd = new VaryData(VaryType.ViscParam, iType, param.LowerBound, param.UpperBound);
                        vdata.Add(vd);
                    }
                }
            }

            // The same option gates the RON, MON and cetane blocks, so all three are on together
            // or off together.
            bool isRONUsecase = MolModelOption.UseCaseRegressionUtility;
            if (isRONUsecase)
            {
                var ronParamRegActive = MolModelBlendingParameters.IsRONParameterRegressionActive;
                for (int i = 0; i < ronParamRegActive.GetLength(0); i++)
                {
                    for (int j = 0; j < ronParamRegActive.GetLength(1); j++)
                    {
                        // Each active (i, j) cell adds one entry with fixed bounds of -1000..1000.
                        // The type index is always 0.
                        var isactive = ronParamRegActive[i, j];
                        if (isactive == true)
                        {
                            int iType = 0;
                            double mgMinRON = -1000, mgMaxRON = 1000;
                            var vd = new VaryData(VaryType.RONParam, iType, i, j, mgMinRON, mgMaxRON);
                            vdata.Add(vd);
                        }
                    }
                }
            }

            bool isMONUsecase = MolModelOption.UseCaseRegressionUtility;
            if (isMONUsecase)
            {
                var monParamRegActive = MolModelBlendingParameters.IsMONParameterRegressionActive;
                for (int i = 0; i < monParamRegActive.GetLength(0); i++)
                {
                    for (int j = 0; j < monParamRegActive.GetLength(1); j++)
                    {
                        // MON cells use the same fixed bounds as RON but are tagged MONParam.
                        var isactive = monParamRegActive[i, j];
                        if (isactive == true)
                        {
                            int iType = 0;
                            double mgMinRON = -1000, mgMaxRON = 1000;
                            var vd = new VaryData(VaryType.MONParam, iType, i, j, mgMinRON, mgMaxRON);
                            vdata.Add(vd);
                        }
                    }
                }
            }

            bool isCNUsecase = MolModelOption.UseCaseRegressionUtility;
            if (isCNUsecase)
            {
                bool[] CNParamRegActive = MolModelBlendingParameters.IsCetaneNumberParameterRegressionActive;
                for (int i = 0; i < CNParamRegActive.GetLength(0); i++)
                {
                    // Cetane flags form a single row. Each active one adds an entry with j set to
                    // 0 and bounds of -100..100.
                    bool isactive = CNParamRegActive[i];
                    if (isactive == true)
                    {
                        int iType = 0;
                        double mgMinCN = -100, mgMaxCN = 100;
                        var vd = new VaryData(VaryType.CNParam, iType, i, 0, mgMinCN, mgMaxCN);
                        vdata.Add(vd);
                    }
                }
            }
            // Regression specific data in Molchar
            regInfo.regTol = assay.MolChar.RegTol;
            // Only the tolerance and iteration limit of regInfo come from the assay. Its other
            // fields keep what the caller passed in.
            regInfo.regMaxIter = assay.MolChar.RegMaxIter;

            return ok;
        }
	}
}

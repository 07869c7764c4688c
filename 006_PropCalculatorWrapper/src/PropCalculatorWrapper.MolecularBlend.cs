/*
 * Blends several source assays into one blend assay held on this partial wrapper class.
 * Blend_CalculationMC is the public entry point: it rejects sources with a positive OverWriteType,
 * clears the blend and sets its boiling range, mixes the sources' molecular mass fractions,
 * boiling temperatures and densities by weight or by volume, and then derives reactor data and
 * recuts the blend's characterizations. Private helpers fill per-cut properties on the blend's
 * micro cuts: predetermined yields, molecular weight and density by mixing rules, centroid boiling
 * temperatures, critical constants from each cut's mid boiling point, and kinematic viscosity at
 * each temperature found in the sources. Any method that uses myABML initializes it only when it
 * is not yet initialized, and uninitializes it at the end only in that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper: IAfamCalculateAssay
    {
        #region Blending methods
        #region Blend_CalculateViscosityDirectFitMC2

        /// <summary>
        /// this is the old direct fit methods based on Vol fraction from OPASSAY data
        /// </summary>
        /// <param name="AssayInputs">selected assay names to be blended</param>
        /// <param name="volmPercent">the volumetric fraction of each cut in each assay</param>
        /// <param name="Assayvolfraction">the volumetric fraction of the assays in the blend</param>
        private void Blend_CalculateViscosityDirectFitMC2(List<IAfamAssay> AssayInputs,
            double[][] volmPercent, List<double> Assayvolfraction, IAfamAssay BlendAssayMC)
        {
            // calculate viscosities based on system base temperatures
            IAfamUnitValue Temp = _unitTable.FindDimension("Temperature").FindValue("C");

            // Holds the distinct SI temperatures at which any input has a Convertible viscosity
            // parameter. Each one becomes a blended viscosity instance on the blend.
            List<double> TempList = new List<double>();
            
            // Used only when no input has a viscosity instance. Otherwise every instance visited
            // overwrites it, so the last instance seen in the last input picks the rule for all
            // temperatures.
            string blendingmethod = "VolumeBlend";

            #region Get Temperature list for KV700
            foreach (IAfamAssay AssayInput in AssayInputs)
            {
                IEnumerable<IAfamPropertyInstance> Vis = AssayInput.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                if (Vis.Any())
                {
                    foreach (IAfamPropertyInstance singleKV in Vis)
                    {
                        if (singleKV.Parameter.VType == AfamValueType.Convertible)
                        {
                            // Matches exact double values, so temperatures that differ only by
                            // rounding stay as separate entries.
                            if (TempList.Contains(singleKV.Parameter.ValueSI) == false)
                                TempList.Add(singleKV.Parameter.ValueSI);
                        }
                        blendingmethod = singleKV.Property.BlendingMethod;    // not a good design here
                    }
                }
            }
            #endregion
            
            // Ascending order, so blend instances are filled from the lowest to the highest
            // temperature.
            TempList.Sort();
            // set up AMOS for ABML methods
            bool Conversion_OK = false;
            bool uninit = false;
            bool bAMOS_Initialized = false;
            // ABML is prepared only when myABML exists. Otherwise Conversion_OK stays false and
            // the ABML_Viscosity branches leave the result at FEMPTY. uninit records that this
            // call did the initialization, so it is undone at the end only then.
            if (myABML != null)
            {
                bAMOS_Initialized = myABML.ABML_IsInitialized();
                if (!bAMOS_Initialized)
                {
                    Conversion_OK = myABML.ABML_Initialization();
                    uninit = true;
                }
                else
                    Conversion_OK = true;
            }

            foreach (double dTemp in TempList)
            {
                // j is the number of assays and sizes the per-assay arrays built for each cut.
                int j = AssayInputs.Count;
                double percentVol = 1e-2;   // minimum volume fraction base on 1% cut base
                //blending process on this temperture
                SortedList<int, double> blendprop = new SortedList<int, double>();
                foreach (IAfamCutDescription cut in BlendAssayMC.MicroCuts.Cuts.Cuts)
                {
                    // Position of the cut in the blend. The same position selects the matching cut
                    // in each input and the column in volmPercent, so all assays must share one
                    // cut ordering.
                    int index = BlendAssayMC.MicroCuts.Cuts.IndexOf(cut);
                    int i = 0;
                    double[] prop = new double[j];
                    // ABML gets one value per assay for this cut: its viscosity at dTemp.
                    int numOfArgs = 1;  // the count of parameters used to call ABML
                    double[][] ABMLprop = new double[j][];
                    double[] blendresult = new double[numOfArgs];
                    // Output buffer for the ABML call, one slot per argument, preset to the FEMPTY
                    // sentinel.
                    blendresult[0] = FEMPTY;
                    foreach (IAfamAssay input in AssayInputs)
                    {
                        // The input's cut collection is indexed by the blend cut position, not
                        // searched by temperature range.
                        IAfamCutDescription AssayCut = input.MicroCuts.Cuts[index];
                        IEnumerable<IAfamPropertyInstance> vis = input.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                        IAfamPropertyInstance curVisInst = null; 
                        if (vis.Any())
                        {
                            bool found = false;
                            foreach (IAfamPropertyInstance visInst in vis)
                            {
                                // Reuses an input viscosity instance whose temperature is within
                                // AFAMPreDefineValue.Tol of dTemp. Unlike the temperature scan
                                // above, this check ignores the value type.
                                if (Math.Abs(visInst.Parameter.ValueSI - dTemp) < AFAMPreDefineValue.Tol)
                                {
                                    found = true;
                                    curVisInst = visInst;
                                    break;
                                }
                            }
                            // If the input has no instance at dTemp, one is created through the
                            // input assay's own property collection.
                            if (!found)
                                curVisInst = input.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }
                        else
                        {
                            curVisInst = input.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }

                        // The instance's temperature is set to dTemp before ReCutProperty computes
                        // this input cut's viscosity from it.
                        curVisInst.Parameter.ValueSI = dTemp;
                        double afamr = ReCutProperty(input, curVisInst, AssayCut);
                        prop[i] = afamr;
                        // A NaN or FEMPTY value in a cut that holds more than 1% of its input by
                        // volume becomes FEMPTY, so the blending loops below skip it.
                        if ((double.IsNaN(afamr) || afamr == FEMPTY) && volmPercent[i][index] > percentVol)
                        {
                            prop[i] = FEMPTY;
                        }
                        ABMLprop[i] = new double[numOfArgs];
                        ABMLprop[i][0] = prop[i];
                        i++;
                    }

                    // correct Nan to negative value
                    double result = FEMPTY;
                    double blendresultVIS = FEMPTY;
                    double resultvis;
                    // Linear volume blend. Each input is weighted by its cut volume fraction times
                    // its assay fraction; inputs below 1% or without a value are skipped. Example:
                    // weights 0.3*0.6=0.18 and 0.2*0.4=0.08 with viscosities 10 and 20 give
                    // (1.8+1.6)/0.26 ≈ 13.08. If every input is skipped, denor is 0 and result is
                    // FEMPTY.
                    if (blendingmethod == "VolumeBlend")
                    {
                        double numer1 = 0;
                        double denor = 0;
                        i = 0;
                        while (i < j)
                        {
                            if (volmPercent[i][index] < percentVol || prop[i] == FEMPTY)
                            {
                                i++;
                                continue;
                            }
                            numer1 = numer1 + volmPercent[i][index] * Assayvolfraction[i] * prop[i];
                            denor = denor + volmPercent[i][index] * Assayvolfraction[i];
                            i++;
                        }
                        if (denor == 0)
                            result = FEMPTY;
                        else
                            result = numer1 / denor;
                    }
                    else if (blendingmethod == "ViscosityIndex" || blendingmethod == "ViscosityIndex2")
                    {
                        // Index blend. Each viscosity is mapped to an index
                        // (PC_Blend_ViscosityIndex2 for ViscosityIndex, PC_ViscosityIndex3 for
                        // ViscosityIndex2), the indices are averaged with the same weights as the
                        // volume blend, and the mean is mapped back with the matching inverse.
                        // Inputs whose index comes back FEMPTY are also left out.
                        double numer1 = 0;
                        double denor = 0;
                        double vi = FEMPTY;
                        i = 0;
                        while (i < j)
                        {
                            if (volmPercent[i][index] < percentVol || prop[i] == FEMPTY)
                            {
                                i++;
                                continue;
                            }
                            if (blendingmethod.CompareTo("ViscosityIndex") == 0)
                                vi = PC_Blend_ViscosityIndex2(prop[i]);
                            else
                                vi = PC_ViscosityIndex3(prop[i]);

                            if (vi == FEMPTY)
                            {
                                i++;
                                continue;
                            }
                            numer1 = numer1 + volmPercent[i][index] * Assayvolfraction[i] * vi;
                            denor = denor + volmPercent[i][index] * Assayvolfraction[i];
                            i++;
                        }
                        if (denor == 0) // all invalidate data !
                        {
                            blendresultVIS = FEMPTY;
                            result = FEMPTY;
                        }
                        else
                        {
                            blendresultVIS = numer1 / denor;
                            if (blendingmethod.CompareTo("ViscosityIndex") == 0)
                                result = PC_Blend_ViscosityFromIndex2Mix(blendresultVIS);
                            else
                                result = PC_ViscosityFromIndex3Mix(blendresultVIS);
                        }
                    }
                    else if (blendingmethod == "ABML_Viscosity1")
                    {
                        // Without a working ABML the result stays FEMPTY. The call receives the
                        // whole volmPercent array together with the cut index, and its first
                        // output slot becomes the result.
                        if (Conversion_OK)
                        {
                            myABML.ABML_Viscosity1(numOfArgs, volmPercent, ABMLprop, Assayvolfraction, blendresult, index);
                            result = blendresult[0];
                        }
                    }
                    else if (blendingmethod == "ABML_Viscosity2")
                    {
                        if (Conversion_OK)
                        {
                            myABML.ABML_Viscosity2(numOfArgs, volmPercent, ABMLprop, Assayvolfraction, blendresult, index);
                            result = blendresult[0];
                        }
                    }
                    else if (blendingmethod == "ABML_Viscosity3")
                    {
                        if (Conversion_OK)
                        {
                            myABML.ABML_Viscosity3(numOfArgs, volmPercent, ABMLprop, Assayvolfraction, blendresult, index);
                            result = blendresult[0];
                        }
                    }
                    // The value stored for the cut is PC_ViscosityIndex3 of the blended result,
                    // not the result itself. A FEMPTY result is stored as FEMPTY, whatever the
                    // mapping returns for it.
                    resultvis = PC_ViscosityIndex3(result);
                    if (result == FEMPTY)
                        resultvis = FEMPTY;
                    // Keyed by cut position. Blend cuts are distinct, so each position is added
                    // once, and the write loop below reads blendprop by the same positions.
                    if (!blendprop.ContainsKey(index))
                        blendprop.Add(index, resultvis);
                }
                #region add component for that cut
                // Once every cut at this temperature is done, the blend gets one
                // KinematicViscosity instance for dTemp. An existing Convertible instance within
                // tolerance is reused; otherwise a new one is created.
                IEnumerable<IAfamPropertyInstance> BlendVis = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");

                IAfamPropertyInstance BlendVisInst = null;
                if (BlendVis.Any())
                {
                    bool found = false;
                    foreach (IAfamPropertyInstance BVisInst in BlendVis)
                    {
                        if (BVisInst.Parameter.VType == AfamValueType.Convertible &&
                            Math.Abs(BVisInst.Parameter.ValueSI - dTemp) < AFAMPreDefineValue.Tol)
                        {
                            found = true;
                            BlendVisInst = BVisInst;
                            break;
                        }
                    }
                    if (!found)
                        BlendVisInst = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }
                else
                {
                    BlendVisInst = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }

                BlendVisInst.Parameter.ValueSI = dTemp;
                // Column of that instance in the micro-cut table; the cut position supplies the
                // row.
                int bVisInd = BlendAssayMC.MicroCuts.Properties.IndexOf(BlendVisInst);
                for (int j1 = 0; j1 < BlendAssayMC.MicroCuts.Cuts.Cuts.Count(); j1++)
                {
                    // A missing cell is created as Convertible before its value is set; an
                    // existing cell only gets the new SI value.
                    if (BlendAssayMC.MicroCuts[j1, bVisInd] == null)
                    {
                        IAfamPropertyValue val = BlendAssayMC.MicroCuts.CreateAt(j1, bVisInd);
                        val.VType = AfamValueType.Convertible;
                        val.ValueSI = blendprop[j1];
                    }
                    else
                    {
                        BlendAssayMC.MicroCuts[j1, bVisInd].ValueSI = blendprop[j1];
                    }
                }
                #endregion
            }
            // set up AMOS for ABML methods
            if (uninit && myABML != null)
            {
                // Runs only when this method did the initialization, so a caller that already had
                // ABML initialized finds it unchanged.
                myABML.ABML_Uninitialization();
            }
        }

        #endregion // Blend_CalculateViscosityDirectFitMC2
        #region Blend_CBTBlendMixingRuleMC
        /// <summary>
        /// CBT (Cut by temperature) mixing rule
        /// </summary>
        private int Blend_CBTBlendMixingRuleMC2(IAfamAssay BlendAssayMC)
        {
            #region Calculate CentroidBoilTemp for BlendAssay  MC
            // All with a lambda that always returns true works as a loop over every blend micro
            // cut. Each cut's CentroidBoilTemp is set to the midpoint of its lower and upper SI
            // temperatures; for example, 300 and 320 give 310. If the blend has no
            // CentroidBoilTemp instance, nothing is written.
            try
            {
                BlendAssayMC.MicroCuts.Cuts.Cuts.All(cut =>
                {
                    IEnumerable<IAfamPropertyInstance> CBT = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CentroidBoilTemp");

                    double LowerT = cut.LowerTemperature.ValueSI;
                    double HigherT = cut.UpperTemperature.ValueSI;
                    double cbt = (HigherT + LowerT) / 2;
                    if (CBT.Count() > 0)
                        BlendAssayMC.MicroCuts[cut, CBT.First()].ValueSI = cbt;
                    return true;
                }
                );
            }
            catch (Exception e)
            {
                // Any exception stops the remaining cuts and is shown to the user; the method
                // still returns 0.
                MessageBox.Show(e.Message);
            }
            #endregion
            return 0;
        }
        #endregion
        #region CalculateIBPFBPForBlendMC
        /// <summary>
        /// get the min IBP and max FBP from inputassays
        /// </summary>
        /// <param name="AssayInputs"></param>
        /// <returns></returns>
        private bool CalculateIBPFBPForBlendMC(List<IAfamAssay> AssayInputs, IAfamAssay BlendAssayMC)
        {
            bool bResult = false;
            bool IBPok = true;
            bool FBPok = true;
            // The seeds are crossed: IBP starts at the FBP default and FBP at the IBP default. The
            // loop then keeps the lowest Convertible input IBP and the highest Convertible input
            // FBP measured against those seeds.
            BlendAssayMC.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
            BlendAssayMC.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;
            foreach (IAfamAssay assay in AssayInputs)
            {
                // An input whose IBP or FBP is not Convertible takes no part in that search.
                if (assay.InitialBoilingPoint.VType == AfamValueType.Convertible)
                {
                    double ibp = assay.InitialBoilingPoint.ValueSI;
                    if (ibp <= BlendAssayMC.InitialBoilingPoint.ValueSI)
                        BlendAssayMC.InitialBoilingPoint.ValueSI = ibp;
                }
                else
                    IBPok = false;
                if (assay.FinalBoilingPoint.VType == AfamValueType.Convertible)
                {
                    double fbp = assay.FinalBoilingPoint.ValueSI;
                    if (fbp >= BlendAssayMC.FinalBoilingPoint.ValueSI)
                        BlendAssayMC.FinalBoilingPoint.ValueSI = fbp;
                }
                else
                    FBPok = false;
            }

            // If no input moved a seed, the IBP and FBP fall back to their own defaults instead of
            // staying crossed.
            if (BlendAssayMC.InitialBoilingPoint.ValueSI == AFAMPreDefineValue.FBP)
                BlendAssayMC.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;
            if (BlendAssayMC.FinalBoilingPoint.ValueSI == AFAMPreDefineValue.IBP)
                BlendAssayMC.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
            // Returns true in every case.
            bResult = true;
            return bResult;
        }
        #endregion
        //-----------------
        #region Blend for Molecular Characterization
        public bool UseMCCaseRegressionUtility()
        {
            bool bUse = false;
            // Returns the UseCaseRegressionUtility setting of MolModelOption.
            bUse = MolModelOption.UseCaseRegressionUtility;  // get data from Managed wrapper
            return bUse;
        }
        /// <summary>
        /// AssayBlendFraction follows the order of AssayInputs. It is used as mass fractions when
        /// bywt is true and as volume fractions otherwise. Returns -1 when AssayInputs is null or a
        /// source has a positive OverWriteType, and 0 otherwise.
        /// </summary>
        public int Blend_CalculationMC(List<IAfamAssay> AssayInputs, List<double> AssayBlendFraction, bool bywt, string propname, IAfamAssay BlendAssayMC)
        {
            // MolModelSignal supplies the pseudo-component count and per-component defaults.
            // adjTbr stands in for sources without AdjTb; StdDen converts between mass and volume
            // fractions and gives the density of components absent from the blend.
            int nPseudo = MolModelSignal.NumberPure();
            int ntype = MolModelSignal.NumberType();
            double[] adjTbr = MolModelSignal.Tbk();
            double[] StdDen = MolModelSignal.StdDen();

            // Set before the null check, so the blend is flagged even when -1 is returned for null
            // inputs.
            BlendAssayMC.MolecularCharacterization = true;

            if (AssayInputs == null) return -1;

            #region Check overwrite type for all input assays
            // Every input is checked before returning, so the warning names all offending assays,
            // each followed by a comma.
            bool overwriteTypeDetected = false;
            string overwriteAssayNames = string.Empty;
            for (int k = 0; k < AssayInputs.Count(); k++)
            {
                if (AssayInputs[k].OverWriteType > 0)
                {
                    overwriteAssayNames = overwriteAssayNames + AssayInputs[k].Name + ",";
                    overwriteTypeDetected = true;
                }
            }
            if (overwriteTypeDetected)
            {
                MessageBox.Show("One or more source assays (" + overwriteAssayNames + ") is not characterized by AAM, please characterize them before blending by clicking Characterize button on the home ribbon.", "AAM Blend", MessageBoxButton.OK, MessageBoxImage.Warning);
                return -1;
            }
            #endregion

            // The blend is cleared and its boiling range set before any molecular data is written
            // to it.
            CleanupAssay(BlendAssayMC);

            bool bIBPFBP = CalculateIBPFBPForBlendMC(AssayInputs, BlendAssayMC);  // only if user input the temp in source assay

            IAfamUnitValue Temp = _unitTable.FindDimension("Temperature").FindValue("K");
            // set up AMOS for ABML methods
            bool Conversion_OK = false;
            bool uninit = false;
            bool bAMOS_Initialized = false;
            // Same ABML setup as in the viscosity blend. The -1 returns above happen before this
            // point, so they leave ABML untouched.
            if (myABML != null)
            {
                bAMOS_Initialized = myABML.ABML_IsInitialized();
                if (!bAMOS_Initialized)
                {
                    Conversion_OK = myABML.ABML_Initialization();
                    uninit = true;
                }
                else
                    Conversion_OK = true;
            }

            int i =0 ;
            // Each pass replaces the blend arrays with new zero-filled arrays sized to that
            // input's MassFrac, so the last input sets the length. The loops below index every
            // input's arrays with that length and with nPseudo, so all inputs are expected to
            // share it.
            foreach(IAfamAssay AssayInput in AssayInputs)
            {
               int n = AssayInput.MolChar.MassFrac.Length;
               double[] massFrac = new double[n];
               double[] adjTB = new double[n];
               double[] adjStdLiqDens = new double[n];
               for (int j = 0; j < n; j++)
               {
                   massFrac[j] = 0.0;
                   adjTB[j] = 0.0;
                   adjStdLiqDens[j] = 0.0;
               }
               BlendAssayMC.MolChar.MassFrac = massFrac;
               BlendAssayMC.MolChar.AdjTb = adjTB;
               BlendAssayMC.MolChar.AdjStdLiqDens = adjStdLiqDens;
               i++;
            }

            i = 0;
            // Mass basis: component j's blend mass fraction is the sum of each input's mass
            // fraction times its blend fraction. For example, 0.6 and 0.2 with fractions 0.5 and
            // 0.5 give 0.4.
            if (bywt)
            {
                foreach (IAfamAssay AssayInput in AssayInputs)
                {
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        BlendAssayMC.MolChar.MassFrac[j] = BlendAssayMC.MolChar.MassFrac[j] + AssayInput.MolChar.MassFrac[j] * AssayBlendFraction[i]; 
                    }
                    i++;
                }
            }
            else
            {
                // Volume basis: each input's mass fractions become volume fractions by dividing by
                // StdDen and normalizing; these are scaled by the input's volume fraction and
                // summed. The sums are converted back with StdDen and normalized to total 1. One
                // input with mass fractions 0.5 and 0.5 and densities 700 and 1000 gives volume
                // fractions of about 0.588 and 0.412, which convert back to 0.5 and 0.5.
                double[] numer = new double[nPseudo];
                for (int j = 0; j < nPseudo; j++)
                    numer[j] = 0.0;

                double sumNumer = 0.0;
                double denom = 0.0;

                foreach (IAfamAssay AssayInput in AssayInputs)
                {
                    double[] tmpNumer = new double[nPseudo];
                    for (int j = 0; j < nPseudo; j++)
                        tmpNumer[j] = 0.0;
                    sumNumer = 0.0;
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        tmpNumer[j] = tmpNumer[j] + AssayInput.MolChar.MassFrac[j] / StdDen[j];
                        sumNumer = sumNumer + AssayInput.MolChar.MassFrac[j] / StdDen[j];
                    }
                    // An input whose mass fractions are all zero contributes nothing.
                    if (sumNumer != 0)
                    {
                        for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                        {
                            tmpNumer[j] = tmpNumer[j] / sumNumer * AssayBlendFraction[i];
                            numer[j] = numer[j] + tmpNumer[j];
                        }
                    }
                    i++;
                }
                for (int j = 0; j < nPseudo; j++)
                {
                    BlendAssayMC.MolChar.MassFrac[j] = StdDen[j] * numer[j];
                    denom = denom + StdDen[j] * numer[j];
                }
                // If every blended fraction is zero, the array stays all zero instead of being
                // divided by zero.
                if (denom != 0)
                {
                    for (int j = 0; j < nPseudo; j++)
                        BlendAssayMC.MolChar.MassFrac[j] = BlendAssayMC.MolChar.MassFrac[j] / denom;
                }
            }

            // The blend is fine-tuned if any input is.
            BlendAssayMC.MCFineTune = false;
            foreach (IAfamAssay AssayInput in AssayInputs)
            {
                if (AssayInput.MCFineTune) BlendAssayMC.MCFineTune = true;
            }
            i = 0;
            foreach (IAfamAssay AssayInput in AssayInputs)
            {
                // AdjTb is the fraction-weighted sum of each input's AdjTb, with adjTbr standing
                // in for an input that has none. When the fractions sum to 1 this is a weighted
                // mean. The term added is the same whether or not the blend holds the component.
                if (AssayInput.MolChar.AdjTb != null)
                {
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        if (BlendAssayMC.MolChar.MassFrac[j] != 0)
                        {
                            BlendAssayMC.MolChar.AdjTb[j] = BlendAssayMC.MolChar.AdjTb[j] + AssayInput.MolChar.AdjTb[j] * AssayBlendFraction[i];
                        }
                        else
                        {
                            BlendAssayMC.MolChar.AdjTb[j] = BlendAssayMC.MolChar.AdjTb[j] + AssayInput.MolChar.AdjTb[j] * AssayBlendFraction[i];
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        if (BlendAssayMC.MolChar.MassFrac[j] != 0)
                        {
                            BlendAssayMC.MolChar.AdjTb[j] = BlendAssayMC.MolChar.AdjTb[j] + (adjTbr[j] *
                              AssayBlendFraction[i]);
                        }
                        else
                        {
                            BlendAssayMC.MolChar.AdjTb[j] = BlendAssayMC.MolChar.AdjTb[j] + adjTbr[j] *
                              AssayBlendFraction[i];
                        }
                    }
                }
                // For a component present in the blend, AdjStdLiqDens is a mass-weighted mean of
                // the input densities: each input adds its density times its mass fraction times
                // its blend fraction, divided by the blend mass fraction. Example: densities 800
                // and 900, input mass fractions 0.6 and 0.2, fractions 0.5 each and a blend
                // fraction of 0.4 give (240+90)/0.4 = 825. Components absent from the blend get
                // StdDen.
                if (AssayInput.MolChar.AdjStdLiqDens != null)
                {
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        if (BlendAssayMC.MolChar.MassFrac[j] != 0)
                        {
                            BlendAssayMC.MolChar.AdjStdLiqDens[j] = BlendAssayMC.MolChar.AdjStdLiqDens[j] + AssayInput.MolChar.AdjStdLiqDens[j] *
                              AssayInput.MolChar.MassFrac[j] * AssayBlendFraction[i] /
                              BlendAssayMC.MolChar.MassFrac[j];
                        }
                        else
                        {
                            BlendAssayMC.MolChar.AdjStdLiqDens[j] = StdDen[j];
                        }
                    }
                }
                else
                {
                    // A source without AdjStdLiqDens contributes StdDen in place of its own
                    // density, with the same weighting.
                    for (int j = 0; j < BlendAssayMC.MolChar.MassFrac.Length; j++)
                    {
                        if (BlendAssayMC.MolChar.MassFrac[j] != 0)
                        {
                            BlendAssayMC.MolChar.AdjStdLiqDens[j] = BlendAssayMC.MolChar.AdjStdLiqDens[j] + StdDen[j] * AssayInput.MolChar.MassFrac[j] *
                              AssayBlendFraction[i] / BlendAssayMC.MolChar.MassFrac[j];
                        }
                        else
                        {
                            BlendAssayMC.MolChar.AdjStdLiqDens[j] = StdDen[j];
                        }
                    }
                }
                i++;
            }

            // Called only after MassFrac, AdjTb and AdjStdLiqDens are complete, because it
            // receives the whole blend assay.
            BlendAssayMC.MolChar.MBReactorResults = ConvertMCToMBReactorData(BlendAssayMC, out Dictionary<string, string> OPSettings,
                                                     out double[] sampledmasscurve, out double[] tbpbptemps);

            i = 0;
            IAfamAssayCharacterization DistAssay = BlendAssayMC.Characterization;
            // The blend's three characterizations are recut in turn, after its molecular data and
            // reactor results are in place.
            ReCut(BlendAssayMC, DistAssay);    // convert MC bulk to cut properties 

            IAfamAssayCharacterization CharDistAssay = BlendAssayMC.CharacterizedDistillation;
            ReCut(BlendAssayMC, CharDistAssay);

            // The naphtha GC component object is built from the filled blend before the components
            // characterization is recut.
            AfamCalculateNaphthaGCcomponents afamGCcomp = new AfamCalculateNaphthaGCcomponents(BlendAssayMC, _unitTable, _compTable, this);
            IAfamAssayCharacterization CharCompAssay = BlendAssayMC.CharacterizedComponents;
            ReCut(BlendAssayMC, CharCompAssay);

            // RegStatusFlag is set to 1 only on this successful path; the -1 returns leave it as
            // it was.
            BlendAssayMC.MolChar.RegStatusFlag = 1;

            if (uninit && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }
            return 0;
        }
        /// <summary>
        /// call to converted original code by converting all crude/atmres etc to micro cut
        /// summarize or extract all pump around properties and assign to bulk
        /// the CrudeAssayMC should not be Const if there are unused microcut calculated
        /// </summary>
        private int Blend_PreBlendCalculationMC(List<IAfamAssay> AssayInputs, double[][] massPercent, List<double> Assaymassfraction, List<string> PredeterminedProp, IAfamAssay BlendAssayMC)
        {
            // One array per source assay, refilled for each property with that assay's micro-cut
            // values in cut order.
            double[][] ABMLprop = new double[AssayInputs.Count][];
            int count = PredeterminedProp.Count;
            // Mixing rules here always run on a mass basis, with massPercent indexed by assay and
            // then cut.
            bool bywt = true;
            try
            {
                int i = 0;
                // Properties are handled in PredeterminedProp order. CutYieldByVol reads the
                // blend's own CutYieldByWt and StdLiquidDensity, so those must come earlier in the
                // list for it to see blended values. Any other name only gets an instance created
                // on the blend.
                while (i < count)
                {
                    string propname = PredeterminedProp[i];
                    int j = 0;
                    foreach (IAfamAssay AssayInput in AssayInputs)
                    {
                        ABMLprop[j] = GetAfamProps(AssayInput.MicroCuts, propname);
                        j++;
                    }
                    IAfamPropertyInstance BlendProp = null;

                    IEnumerable<IAfamPropertyInstance> Props = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty(propname);
                    // The blend's first instance of the property is reused; a new one is created
                    // if none exists.
                    if (!(Props.Count() > 0))
                    {
                        BlendProp = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance(propname);
                    }
                    else
                    {
                        BlendProp = Props.First();
                    }

                    if (propname == "CutYieldByWt")
                    {
                        AfamBlendMixingRules.CutYieldByWtMixingRule(massPercent, ABMLprop, Assaymassfraction, bywt, BlendProp, BlendAssayMC);
                        //convert back <--test
                        double[] propval = GetAfamProps(BlendAssayMC.MicroCuts, propname);
                    }
                    else if (propname == "MolecularWeight")
                    {
                        AfamBlendMixingRules.MoleWeightMixingRule(massPercent, ABMLprop, Assaymassfraction, bywt, BlendProp, BlendAssayMC);
                        double[] propval = GetAfamProps(BlendAssayMC.MicroCuts, propname);
                    }
                    else if (propname == "StdLiquidDensity")
                    {
                        AfamBlendMixingRules.StdLiqDenMixingRule(massPercent, ABMLprop, Assaymassfraction, bywt, BlendProp, BlendAssayMC);
                        double[] propval = GetAfamProps(BlendAssayMC.MicroCuts, propname);
                    }
                    else if (propname == "CutYieldByVol")
                    {
                        // Volume yields are derived from the blended weight yields and densities
                        // rather than mixed from the sources. sumNumer is the total of yield over
                        // density across cuts; for example, yields 0.4 and 0.6 with densities 800
                        // and 1000 give 0.0005+0.0006=0.0011.
                        double[] temp1 = GetAfamProps(BlendAssayMC.MicroCuts, "CutYieldByWt");
                        double[] temp2 = GetAfamProps(BlendAssayMC.MicroCuts, "StdLiquidDensity");
                        double sumNumer = 0;
                        for (int k = 0; k < temp1.Length; k++)
                        {
                            sumNumer = sumNumer + temp1[k] / temp2[k];
                        }
                        AfamBlendMixingRules.CutYieldByVolMixingRule(temp1, temp2, sumNumer, BlendProp, BlendAssayMC);
                        double[] propval = GetAfamProps(BlendAssayMC.MicroCuts, propname);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                // Any exception skips the remaining properties and is shown to the user; the
                // method still returns 0.
                MessageBox.Show(e.Message);
            }

            return 0;
        }
        /// <summary>
        /// volmPercent and Assayvolfraction are only passed on to the viscosity blend at the end.
        /// The critical constants depend only on each blend cut's own values.
        /// </summary>
        private int Blend_CriticalPropertyCalculationMC(List<IAfamAssay> AssayInputs,
            double[][] volmPercent, List<double> Assayvolfraction, IAfamAssay BlendAssayMC)
        {
            IAfamUnitValue Temp = _unitTable.FindDimension("Temperature").FindValue("C");
            foreach (IAfamCutDescription cut in BlendAssayMC.MicroCuts.Cuts.Cuts)
            {
                #region estimate critical temperature and pressure in case the blend is PCM
                try
                {
                    // Mid boiling temperature of the cut in Celsius. It is converted to kelvin by
                    // adding 273.15 for the threshold test and for every correlation.
                    double boilTemp = GetMidBoilingTemp(Temp, cut, BlendAssayMC);    // in C
                    // from sim code AssayTransfer.acrun
                    double MW = FEMPTY;
                    // Stays FEMPTY when the blend has no StdLiquidDensity instance or the cell is
                    // empty, and is then passed to the correlations unchanged.
                    double StdLiqDen = FEMPTY;
                    IEnumerable<IAfamPropertyInstance> MWProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                    if (MWProps.Count() > 0)
                    {
                        if (BlendAssayMC.MicroCuts[cut, MWProps.First()].VType != AfamValueType.Empty)
                            MW = BlendAssayMC.MicroCuts[cut, MWProps.First()].ValueSI;
                    }
                    IEnumerable<IAfamPropertyInstance> StdLiqDenProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
                    if (StdLiqDenProps.Count() > 0)
                    {
                        if (BlendAssayMC.MicroCuts[cut, StdLiqDenProps.First()].VType != AfamValueType.Empty)
                            StdLiqDen = BlendAssayMC.MicroCuts[cut, StdLiqDenProps.First()].ValueSI;
                    }
                    // The fixed defaults apply at or below 300 K. For example, a 20 C mid point
                    // (293.15 K) keeps them, while 100 C (373.15 K) uses the correlations.
                    // PC_tc_twu works in kelvin, so its result is converted back to Celsius.
                    double Tc = 152.049005126953;
                    if ((boilTemp + 273.15) > 300)
                    {
                        Tc = PC_tc_twu((boilTemp + 273.15), StdLiqDen) - 273.15;
                    }

                    // Each constant is written only if the blend has the matching property
                    // instance, and only its first instance is used.
                    IEnumerable<IAfamPropertyInstance> tcProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalTemperature");
                    if (tcProps.Count() > 0)
                    {
                        BlendAssayMC.MicroCuts[cut, tcProps.First()].ValueSI = Tc;
                    }

                    double Pc = 3796.6201171875;
                    if ((boilTemp + 273.15) > 300)
                    {
                        Pc = PC_pc_twu((boilTemp + 273.15), StdLiqDen);	// --->calculation goes here
                    }

                    IEnumerable<IAfamPropertyInstance> pcProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalPressure");
                    if (pcProps.Count() > 0)
                    {
                        BlendAssayMC.MicroCuts[cut, pcProps.First()].ValueSI = Pc;
                    }

                    double Vc = 0.254990011453629;
                    if ((boilTemp + 273.15) > 300)
                        Vc = PC_vc_twu((boilTemp + 273.15), StdLiqDen);	// --->calculation goes here

                    IEnumerable<IAfamPropertyInstance> vcProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalVolume");
                    if (vcProps.Count() > 0)
                    {
                        BlendAssayMC.MicroCuts[cut, vcProps.First()].ValueSI = Vc;
                    }

                    // The acentric factor takes Pc as computed and Tc converted back to kelvin.
                    double w = 0.20100000500679;
                    if ((boilTemp + 273.15) > 300)
                        w = PC_w_twu((boilTemp + 273.15), Pc, Tc + 273.15, StdLiqDen);	// --->calculation goes here

                    IEnumerable<IAfamPropertyInstance> omegaSRKProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("OmegaSRK");
                    IEnumerable<IAfamPropertyInstance> accentricityProps = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("Accentricity");
                    // Accentricity is written with the same value as OmegaSRK, and only when an
                    // OmegaSRK instance exists.
                    if (omegaSRKProps.Count() > 0)
                    {
                        BlendAssayMC.MicroCuts[cut, omegaSRKProps.First()].ValueSI = w;
                        BlendAssayMC.MicroCuts[cut, accentricityProps.First()].ValueSI = w;
                    }
                }
                catch (Exception e)
                {
                    // An exception skips only the rest of the current cut; the loop continues with
                    // the next cut.
                    MessageBox.Show(e.Message);
                }
                #endregion
            }
            // calculate blended bulk kinematic viscosity64 for use in corr
            bool blendInMassBasis = true;   // so setting bulk
            // blendInMassBasis is always true, so the viscosity blend always runs once the
            // critical constants of every cut have been set.
            if (blendInMassBasis) Blend_CalculateViscosityDirectFitMC(AssayInputs, volmPercent, Assayvolfraction, BlendAssayMC);

            return 0;
        }
        #endregion

        #endregion

    }
}

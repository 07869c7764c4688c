/*
 * Blends several source assays into one blend assay, microcut by microcut. Blend_Calculation
 * rejects a null list or sources flagged by OverWriteType, clears the blend and sets its boiling
 * range. It then turns each source's share into mass, volume and mole fractions using that
 * source's density and molecular weight. Yields, molecular weight, density and volume yield are
 * blended first, then centroid temperatures and critical properties. Every other property goes to
 * the mixing rule named by its blending method, after which the blend's characterization tables
 * are recut. An external ABML object is initialised on demand and uninitialised only by the call
 * that initialised it.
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
        #region private methods

        /// <summary>
        /// PC_VISCOSITY, PC_VISCOSITY_INDEX_2
        /// </summary>
        private void Blend_CalculateViscosityDirectFitMC(List<IAfamAssay> AssayInputs, double[][] volmPercent,
            List<double> Assayvolfraction, IAfamAssay BlendAssayMC)
        {
            // Blends kinematic viscosity separately at each reference temperature found in any
            // source. For each temperature and blend microcut, it recuts the viscosity of the
            // same-index microcut in every source and combines the results with the blending
            // method. It writes the result into the blend's viscosity instance for that
            // temperature. The method used is whatever the last viscosity instance seen reports.
            IAfamUnitValue TempUnitC = _unitTable.FindDimension("Temperature").FindValue("C");
            List<double> viscsByTemps = new List<double>();
            string blendingMethod = "VolumeBlend";
            //order by temperature
            foreach (var assay in AssayInputs)
            {
                // Collects distinct reference temperatures from instances whose parameter is a
                // plain value; exact equality is used here, while the matching further down uses a
                // tolerance.
                var visc = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                if (visc.Any())
                {
                    foreach (var a in visc)
                    {
                        if (a.Parameter.VType == AfamValueType.Value)
                        {
                            if (!viscsByTemps.Contains(a.Parameter.ValueSI))
                                viscsByTemps.Add(a.Parameter.ValueSI);
                        }
                        blendingMethod = a.Property.BlendingMethod;
                    }
                }
            }
            viscsByTemps.Sort();
            // Sources holding under 0.01 volume percent in a cut are left out of that cut's blend.
            double zeroConc = 0.01;
            bool bABMLInit = false;
            bool doABMLUninit = false;
            bool blendtype = false;
            // ABML is initialised here only if it was not already, and doABMLUninit records that
            // this call must undo it.
            if (myABML != null)
            {
                blendtype = myABML.ABML_IsInitialized();
                if (!blendtype)
                {
                    bABMLInit = myABML.ABML_Initialization();
                    doABMLUninit = true;
                }
                else
                {
                    bABMLInit = true;
                }
            }
            foreach (var viscByTemp in viscsByTemps)
            {
                // kol indexes sources in AssayInputs order, matching the first index of
                // volmPercent and the order of Assayvolfraction.
                int n = AssayInputs.Count;//number of assay
                SortedList<int, double> blendedViscs = new SortedList<int, double>();
                //Loop for MicroCuts
                foreach (var cut in BlendAssayMC.MicroCuts.Cuts.Cuts)
                {

                    int iCut = BlendAssayMC.MicroCuts.Cuts.IndexOf(cut);
                    int kol = 0; // Index

                    double[] viscs = new double[n];

                    //visc by all Temperate
                    int nPar = 1;

                    double[][] ParsMc1 = new double[n][];
                    double[] magValue = { FEMPTY };

                    foreach (var assay in AssayInputs)
                    {
                        // Sources are indexed by the blend's cut position, so every source needs
                        // at least as many microcuts as the blend.
                        var acut = assay.MicroCuts.Cuts[iCut];
                        var visc = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                        IAfamPropertyInstance viscProp = null;
                        // When a source has no viscosity instance at this temperature, a new
                        // instance is created on the source assay itself and its parameter set
                        // below, so the inputs gain a column.
                        if (visc.Any())
                        {
                            bool found = false;
                            foreach (var v in visc)
                            {
                                if (Math.Abs(v.Parameter.ValueSI - viscByTemp) < AFAMPreDefineValue.Tol)
                                {
                                    found = true;
                                    viscProp = v;
                                    break;
                                }
                            }
                            if (!found)
                                viscProp = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }
                        else
                        {
                            viscProp = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }
                        viscProp.Parameter.ValueSI = viscByTemp;
                        var blendPropValue = ReCutProperty(assay, viscProp, acut);
                        viscs[kol] = blendPropValue;
                        // A failed recut is marked FEMPTY only if the source contributes more than
                        // the threshold to this cut; the blending loops then skip it.
                        if ((double.IsNaN(blendPropValue) || blendPropValue == FEMPTY) && volmPercent[kol][iCut] > zeroConc)
                        {
                            viscs[kol] = FEMPTY;
                        }
                        // Each source's value also goes into a one-element parameter array, the
                        // layout the ABML calls take.
                        ParsMc1[kol] = new double[nPar];
                        ParsMc1[kol][0] = viscs[kol];
                        kol++;
                    }




                    double blendviscosity = FEMPTY;
                    double BlendVolmViscIndexSum = FEMPTY;

                    switch (blendingMethod)
                    {
                        // Volume blending is a weighted mean, with weights of cut volume percent ×
                        // source volume fraction. For example, viscosities 10 and 4 with volume
                        // percents 2 and 4 and fractions of 0.5 each give (1×10 + 2×4)/(1+2) = 6.
                        // If no source qualifies, the cut gets FEMPTY.
                        case "VolumeBlend"://"EQ_VOL_SUM"
                            double VLSum = 0.0;
                            double volSum = 0.0;
                            kol = 0;
                            for (; kol < n; kol++)
                            {
                                if ((volmPercent[kol][iCut] < zeroConc) || (viscs[kol] == FEMPTY)) continue;
                                VLSum = VLSum + volmPercent[kol][iCut] * Assayvolfraction[kol] * viscs[kol];
                                volSum = volSum + volmPercent[kol][iCut] * Assayvolfraction[kol];
                            }
                            if (volSum == 0)
                                blendviscosity = FEMPTY;
                            else
                                blendviscosity = VLSum / volSum;
                            break;
                        // Each viscosity is converted to an index, the indices are volume-averaged
                        // with the same weights, and the mean is converted back. ViscosityIndex
                        // uses the PC_Blend_…2 pair of functions and ViscosityIndex2 uses the …3
                        // pair. A source whose index comes back FEMPTY is skipped.
                        case "ViscosityIndex":
                        case "ViscosityIndex2":
                            double VIMSum = 0.0;
                            double VIVolSum = 0.0;
                            double VIBlend = FEMPTY;
                            kol = 0;
                            for (; kol < n; kol++)
                            {
                                if ((volmPercent[kol][iCut] < zeroConc) || (viscs[kol] == FEMPTY)) continue;
                                if (blendingMethod.CompareTo("ViscosityIndex") == 0)
                                {
                                    VIBlend = PC_Blend_ViscosityIndex2(viscs[kol]);
                                }
                                else
                                {
                                    VIBlend = PC_ViscosityIndex3(viscs[kol]);
                                }
                                if (VIBlend == FEMPTY)
                                {
                                    continue;
                                }
                                VIMSum = VIMSum + volmPercent[kol][iCut] * Assayvolfraction[kol] * VIBlend;
                                VIVolSum = VIVolSum + volmPercent[kol][iCut] * Assayvolfraction[kol];
                            }
                            if (VIVolSum == 0)
                            {
                                BlendVolmViscIndexSum = FEMPTY;
                                blendviscosity = FEMPTY;
                            }
                            else
                            {
                                BlendVolmViscIndexSum = VIMSum / VIVolSum;
                                if (blendingMethod.CompareTo("ViscosityIndex") == 0)
                                {
                                    blendviscosity = PC_Blend_ViscosityFromIndex2Mix(BlendVolmViscIndexSum);
                                }
                                else
                                {
                                    blendviscosity = PC_ViscosityFromIndex3Mix(BlendVolmViscIndexSum);
                                }
                            }
                            break;
                        // The ABML methods read all sources from ParsMc1 and return the blended
                        // value in magValue[0]; if ABML could not be initialised, the cut stays
                        // FEMPTY.
                        case "ABML_Viscosity1":
                            if (bABMLInit)
                            {
                                myABML.ABML_Viscosity1(nPar, volmPercent, ParsMc1, Assayvolfraction, magValue, iCut);
                                blendviscosity = magValue[0];
                            }
                            break;
                        case "ABML_Viscosity2":
                            if (bABMLInit)
                            {
                                myABML.ABML_Viscosity2(nPar, volmPercent, ParsMc1, Assayvolfraction, magValue, iCut);
                                blendviscosity = magValue[0];
                            }
                            break;
                        case "ABML_Viscosity3":
                            if (bABMLInit)
                            {
                                myABML.ABML_Viscosity3(nPar, volmPercent, ParsMc1, Assayvolfraction, magValue, iCut);
                                blendviscosity = magValue[0];
                            }
                            break;
                        default:
                            break;
                    }
                    // The stored value is the blended viscosity passed through PC_ViscosityIndex3,
                    // or FEMPTY when no blend was possible. Every cut index gets an entry, which
                    // the write loop below reads by position.
                    double blendviscidx = PC_ViscosityIndex3(blendviscosity);
                    if (blendviscosity == FEMPTY)
                        blendviscidx = FEMPTY;

                    if (!blendedViscs.ContainsKey(iCut))
                        blendedViscs.Add(iCut, blendviscidx);
                }

                // Finds the blend's viscosity instance for this temperature within the tolerance,
                // otherwise creates one, then writes one value per microcut and creates any cell
                // that is still null.
                var props = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                IAfamPropertyInstance viscdydxProp = null;
                if (props.Any())
                {
                    bool bfound = false;
                    foreach (var v in props)
                    {
                        if (v.Parameter.VType == AfamValueType.Value &&
                            Math.Abs(v.Parameter.ValueSI - viscByTemp) < AFAMPreDefineValue.Tol)
                        {
                            bfound = true;
                            viscdydxProp = v;
                            break;
                        }
                    }
                    if (!bfound)
                        viscdydxProp = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }
                else
                {
                    viscdydxProp = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }
                viscdydxProp.Parameter.ValueSI = viscByTemp;
                int prpIdx = BlendAssayMC.MicroCuts.Properties.IndexOf(viscdydxProp);
                for (int i = 0; i < BlendAssayMC.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    if (BlendAssayMC.MicroCuts[i, prpIdx] == null)
                    {
                        var v = BlendAssayMC.MicroCuts.CreateAt(i, prpIdx);
                        v.VType = AfamValueType.Value;
                        v.ValueSI = blendedViscs[i];
                    }
                    else
                    {
                        BlendAssayMC.MicroCuts[i, prpIdx].ValueSI = blendedViscs[i];
                    }
                }
            }
            // Uninitialises ABML only when this method initialised it.
            if (doABMLUninit == true)
            {
                if (myABML != null)
                {
                    myABML.ABML_Uninitialization();
                }
            }
        }


        /// <summary>
        /// PC_ID_CBT_MIXING
        /// </summary>
        private int Blend_CBTBlendMixingRuleMC(IAfamAssay BlendAssayMC)
        {

            // Sets each blend microcut's centroid boiling temperature to the midpoint of its
            // bounds (e.g. 300 and 310 give 305) instead of mixing the sources' values. Nothing is
            // written when the blend has no CentroidBoilTemp instance. Any exception is shown in a
            // message box, and the return is 0 either way.
            try
            {
                //Microcut blending, additional method, no experimental yet.
                foreach (var c in BlendAssayMC.MicroCuts.Cuts.Cuts)//extended for microcut.RVC dimension
                {
                    var cbts = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CentroidBoilTemp");
                    var blendvalue = (c.LowerTemperature.ValueSI + c.UpperTemperature.ValueSI) / 2;
                    if (cbts.Count() > 0)
                        BlendAssayMC.MicroCuts[c, cbts.First()].ValueSI = blendvalue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Sets the blend's boiling range to the lowest source IBP and the highest source FBP,
        /// considering only values of type Value.
        /// </summary>
        private bool CalculateIBPFBPForBlend(List<IAfamAssay> AssayInputs, IAfamAssay BlendAssay)
        {
            bool success = false;
            bool bFbpType = true, bIbpType = true;
            // The IBP starts at the FBP default and the FBP at the IBP default, so the first real
            // source value replaces each. If none does, the checks after the loop restore the
            // defaults. For example, sources with IBPs of 300 and 280 give 280.
            BlendAssay.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
            BlendAssay.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;
            foreach (var assay in AssayInputs)
            {
                if (assay.InitialBoilingPoint.VType == AfamValueType.Value)
                {
                    double IBPSource = assay.InitialBoilingPoint.ValueSI;
                    if (IBPSource <= BlendAssay.InitialBoilingPoint.ValueSI)
                        BlendAssay.InitialBoilingPoint.ValueSI = IBPSource;
                }
                else
                    bIbpType = false;
                if (assay.FinalBoilingPoint.VType == AfamValueType.Value)
                {
                    double FBPSource = assay.FinalBoilingPoint.ValueSI;
                    if (FBPSource >= BlendAssay.FinalBoilingPoint.ValueSI)
                        BlendAssay.FinalBoilingPoint.ValueSI = FBPSource;
                }
                else
                    bFbpType = false;
            }
            if (BlendAssay.InitialBoilingPoint.ValueSI == AFAMPreDefineValue.FBP)
                BlendAssay.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;
            if (BlendAssay.FinalBoilingPoint.ValueSI == AFAMPreDefineValue.IBP)
                BlendAssay.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
            // Returns true in every case.
            success = true;

            return success;
        }

        #endregion

        #region internal methods
        /// <summary>
        /// Returns -1 without changes for a null list, or after a message listing any source with
        /// OverWriteType above 0; it returns 0 once blending ran. Assayfraction holds each source's
        /// share by weight when bywt is true and by volume otherwise, in AssayInputs order.
        /// </summary>
        public int Blend_Calculation(List<IAfamAssay> AssayInputs, List<double> Assayfraction, bool bywt, string propname, IAfamAssay BlendAssay)
        {
            if (AssayInputs == null) return -1;
            bool bCharFlag = false;
            string CharFlag = string.Empty;
            for (int i = 0; i < AssayInputs.Count; i++)
            {
                if (AssayInputs[i].OverWriteType > 0)
                {
                    CharFlag = CharFlag + AssayInputs[i].Name + ",";
                    bCharFlag = true;
                }
            }
            if (bCharFlag == true)
            {
                MessageBox.Show("One or more source assays (" + CharFlag + ") is not characterized by AAM, please characterize them before blending by clicking Characterize button on the home ribbon.", "AAM Blend", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return -1;
            }
            // The blend is cleared before anything is written, so values from an earlier blend
            // cannot mix into this one.
            CleanupAssay(BlendAssay);
            bool success = CalculateIBPFBPForBlend(AssayInputs, BlendAssay);
            IAfamUnitValue TempUnitK = _unitTable.FindDimension("Temperature").FindValue("K");
            bool bABMLInit = false;
            bool doABMLUninit = false;
            if (myABML != null)
            {
                bool testblend = myABML.ABML_IsInitialized();
                if (!testblend)
                {
                    bABMLInit = myABML.ABML_Initialization();
                    doABMLUninit = true;
                }
                else
                {
                    bABMLInit = true;
                }
            }
            // Per-source arrays indexed [source][microcut] hold weight and volume yields, mole
            // percents and a working array, mwsMc. mwsMc first holds molecular weights and later
            // each blended property's values.
            double[][] massPercentMc = new double[AssayInputs.Count][];
            double[][] volmPercentMc = new double[AssayInputs.Count][];
            double[][] molePercentMc = new double[AssayInputs.Count][];
            double[][] mwsMc = new double[AssayInputs.Count][];

            List<double> assaymassfraction = new List<double>();
            List<double> sglis = new List<double>();
            List<double> mws = new List<double>();
            List<double> volfractions = new List<double>();
            List<double> molefractions = new List<double>();
            double totsg = 0;
            double totmw = 0;
            int arcIndex = 0;
            foreach (var assay in AssayInputs)
            {
                massPercentMc[arcIndex] = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
                volmPercentMc[arcIndex] = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

                double sg = 0, mw = 0;

                // A crude oil with a whole-crude cut gets its density and molecular weight by
                // recutting that cut. Other sources use the bulk values of the first
                // StdLiquidDensity and MolecularWeight microcut instances. Values that are missing
                // stay 0.
                IAfamCutDescription wholeCut = null;
                if (assay.AssayType == AfamAssayType.CRUDEOIL)
                    wholeCut = GetWholeCrude(assay);


                if (wholeCut == null || assay.AssayType == AfamAssayType.NAPHTHAGC)
                {
                    IAfamPropertyInstance propd = null;
                    var pds = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
                    if (pds.Count() > 0)
                        propd = pds.First();
                    IAfamPropertyValue prop = assay.BulkProperty(propd);
                    if (prop != null && prop.VType == AfamValueType.Value)
                        sg = prop.ValueSI;
                    var pmws = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                    propd = pmws.Count() > 0 ? pmws.First() : null;
                    IAfamPropertyValue prop1 = assay.BulkProperty(propd);
                    if (prop1 != null && prop1.VType == AfamValueType.Value)
                        mw = prop1.ValueSI;
                }
                else
                {
                    IAfamPropertyInstance sgInst = GetPropertyInstance(assay.MicroCuts, "StdLiquidDensity");
                    if (sgInst != null)
                        sg = ReCutProperty(assay, sgInst, wholeCut);
                    IAfamPropertyInstance mwInst = GetPropertyInstance(assay.MicroCuts, "MolecularWeight");
                    if (mwInst != null)
                        mw = ReCutProperty(assay, mwInst, wholeCut);
                }

                sglis.Add(sg);//one value;
                // totsg and totmw are denominators for converting shares. By weight they are Σ
                // w/sg and Σ w/mw; by volume they are Σ v·sg and Σ v·sg/mw. Sources with density
                // or molecular weight 0 are left out.
                if (sg > 0)
                {
                    if (bywt)
                        totsg += Assayfraction[arcIndex] / sg;
                    else
                        totsg += Assayfraction[arcIndex] * sg;
                }

                mws.Add(mw);
                if (mw > 0)
                {
                    if (bywt)
                        totmw += Assayfraction[arcIndex] / mw;
                    else
                        totmw += Assayfraction[arcIndex] * sg / mw;
                }
                arcIndex++;

            }
            arcIndex = 0;
            foreach (var assay in AssayInputs)
            {
                double massfraction = 0;
                double molefraction = 0;
                // By weight, a source's volume fraction is (w/sg)/totsg. For example, equal
                // weights with densities 800 and 1000 give a totsg of 0.001125 and volume
                // fractions of about 0.556 and 0.444. By volume, the mass fraction is v·sg/totsg.
                // Mole fractions follow the same pattern using mw.
                if (bywt)
                {
                    assaymassfraction.Add(Assayfraction[arcIndex]);
                    massfraction = sglis[arcIndex] > 0 ? Assayfraction[arcIndex] / sglis[arcIndex] / totsg : 0;
                    volfractions.Add(massfraction);
                    molefraction = mws[arcIndex] > 0 ? Assayfraction[arcIndex] / mws[arcIndex] / totmw : 0;
                    molefractions.Add(molefraction);
                }
                else
                {
                    volfractions.Add(Assayfraction[arcIndex]);
                    massfraction = Assayfraction[arcIndex] * sglis[arcIndex] / totsg;
                    assaymassfraction.Add(massfraction);
                    molefraction = mws[arcIndex] > 0 ? Assayfraction[arcIndex] * sglis[arcIndex] / mws[arcIndex] / totmw : 0;
                    molefractions.Add(molefraction);// for naphtha
                }
                arcIndex++;
            }
            List<string> PredeterminedProp = new List<string>();
            PredeterminedProp.Add("CutYieldByWt");
            PredeterminedProp.Add("MolecularWeight");
            PredeterminedProp.Add("StdLiquidDensity");
            PredeterminedProp.Add("CutYieldByVol");
            // Blends the four base properties in list order, which matters because the
            // volume-yield step reads the blended weight yield and density.
            Blend_PreBlendCalculation(AssayInputs, massPercentMc, assaymassfraction, PredeterminedProp, BlendAssay);
            arcIndex = 0;
            // The microcut count comes from the first source and is applied to every source.
            int NumCuts = AssayInputs[0].MicroCuts.Cuts.Length;
            foreach (var assay in AssayInputs)
            {
                mwsMc[arcIndex] = GetAfamProps(assay.MicroCuts, "MolecularWeight");
                molePercentMc[arcIndex] = new double[NumCuts];
                double molepercen = 0;
                // A source's mole percents are its weight percents divided by microcut molecular
                // weight, normalised to sum 1 per source.
                for (int j = 0; j < NumCuts; j++)
                {
                    molePercentMc[arcIndex][j] = massPercentMc[arcIndex][j] / mwsMc[arcIndex][j];
                    molepercen += molePercentMc[arcIndex][j];
                }
                for (int j = 0; j < NumCuts; j++)
                    molePercentMc[arcIndex][j] = molePercentMc[arcIndex][j] / molepercen;
                arcIndex++;
            }

            // Centroid temperatures and critical properties are filled by their own routines
            // before the general property loop.
            Blend_CBTBlendMixingRuleMC(BlendAssay);

            Blend_CriticalPropertyCalculationMC(AssayInputs, volmPercentMc, volfractions, BlendAssay);
            var property = BlendAssay.MicroCuts.Properties;
            var len = property.Length;
            for (var i = 0; i < len; i++)
            {
                string PropertyC1 = property[i].Property.Name;
                // Properties handled above are only read back here, not blended again.
                if (
                     PropertyC1.CompareTo("CutYieldByWt") == 0 ||
                     PropertyC1.CompareTo("MolecularWeight") == 0 ||
                     PropertyC1.CompareTo("StdLiquidDensity") == 0 ||
                     PropertyC1.CompareTo("CutYieldByVol") == 0)
                {
                    double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                }
                else if (//double
                     PropertyC1.CompareTo("CriticalTemperature") == 0 ||
                    PropertyC1.CompareTo("CriticalPressure") == 0 ||
                     PropertyC1.CompareTo("CriticalVolume") == 0 ||
                     PropertyC1.CompareTo("CharacteristicVolume") == 0 ||
                     PropertyC1.CompareTo("OmegaSRK") == 0 ||
                     PropertyC1.CompareTo("Accentricity") == 0 ||
                     PropertyC1.CompareTo("ThetaA") == 0 ||
                     PropertyC1.CompareTo("ThetaB") == 0 ||
                     PropertyC1.CompareTo("CentroidBoilTemp") == 0 ||
                     PropertyC1.CompareTo("KinematicViscosity") == 0)

                {
                    double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                }
                else
                {
                    // For any other property, the blending method comes from the first source's
                    // instance; if that source lacks the property, it is skipped even when other
                    // sources have it.
                    var propdyds = AssayInputs[0].MicroCuts.Properties.PropertyInstancesForProperty(PropertyC1);
                    IAfamPropertyInstance propDefinition = null;
                    if (propdyds.Any())
                    {
                        propDefinition = AssayInputs[0].MicroCuts.Properties.PropertyInstancesForProperty(PropertyC1).First();
                    }
                    else
                    {
                        continue;
                    }

                    string blendingMethod = propDefinition.Property.BlendingMethod;
                    arcIndex = 0;
                    foreach (var assay in AssayInputs)
                    {
                        // mwsMc now holds this property's values per source, overwriting the
                        // molecular weights loaded earlier, after the mole percents were already
                        // derived from them.
                        mwsMc[arcIndex] = GetAfamProps(assay.MicroCuts, PropertyC1);
                        arcIndex++;
                    }
                    IAfamPropertyInstance dydxs = null;
                    //get dydx property from blend;
                    var dydxsb = BlendAssay.MicroCuts.Properties.PropertyInstancesForProperty(PropertyC1);
                    if (dydxsb.Count() > 0)
                    {
                        dydxs = dydxsb.First();
                    }
                    else
                    {
                        dydxs = BlendAssay.MicroCuts.Properties.CreatePropertyInstance(PropertyC1);
                    }
                    // Each method names a mixing rule that writes into dydxs on the blend; FIX and
                    // unlisted methods leave the blend's values untouched.
                    switch (blendingMethod)
                    {
                        case "MassBlend":
                            AfamBlendMixingRules.MassBlendMixingRule(massPercentMc, mwsMc, assaymassfraction, bywt, dydxs, BlendAssay);
                            break;
                        case "VolumeBlend":
                            AfamBlendMixingRules.VolumeBlendMixingRule(volmPercentMc, mwsMc, volfractions, bywt, dydxs, BlendAssay);
                            break;
                        case "MoleBlend":
                            AfamBlendMixingRules.MoleBlendMixingRule(molePercentMc, mwsMc, molefractions, bywt, dydxs, BlendAssay);
                            break;
                        case "FIX":
                            break;
                        case "HealyMethod":
                            AfamBlendMixingRules.RONMONMixingRule(AssayInputs, PropertyC1, mwsMc, volfractions, dydxs, BlendAssay);
                            break;
                        case "AnilinePointIndex":
                            AfamBlendMixingRules.AnilinePointIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                            break;
                        case "FreezePointIndex":
                        case "FreezePointIndex2":
                            AfamBlendMixingRules.FreezePointIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay, blendingMethod);
                            break;
                        case "PourPointIndex":
                        case "PourPointIndex2":
                        case "PourPointIndex3":
                            AfamBlendMixingRules.PourPointIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay, blendingMethod);
                            break;
                        case "CloudPointIndex":
                        case "CloudPointIndex2":
                            AfamBlendMixingRules.CloudPointIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay, blendingMethod);
                            break;
                        case "FlashPointIndex":
                            AfamBlendMixingRules.FlashPointIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                            break;
                        case "RVPIndex":
                            AfamBlendMixingRules.RVPIndex(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                            break;
                        //ABML use RK ,convert K back to C
                        case "ABML_PourPoint":
                        case "ABML_FlashPoint":
                        case "ABML_CloudPoint1":
                        case "ABML_CloudPoint2":
                            // For the ABML temperature methods, every non-empty value passes
                            // through the kelvin unit's ConvertToSI before the call. This changes
                            // mwsMc in place, which is reloaded for the next property.
                            int BlendedN = AssayInputs.Count;
                            for (int indexn = 0; indexn < BlendedN; indexn++)
                            {
                                for (int indexm = 0; indexm < NumCuts; indexm++)
                                {
                                    if (mwsMc[indexn][indexm] == FEMPTY)
                                        continue;
                                    else
                                    {
                                        double magvalue = mwsMc[indexn][indexm];
                                        mwsMc[indexn][indexm] = TempUnitK.ConvertToSI(magvalue);
                                    }
                                }
                            }
                            if (blendingMethod.CompareTo("ABML_PourPoint") == 0)
                            {
                                if (bABMLInit)
                                {
                                    myABML.ABML_PourPoint(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                                }
                            }
                            else if (blendingMethod.CompareTo("ABML_FlashPoint") == 0)
                            {
                                if (bABMLInit)
                                {
                                    myABML.ABML_FlashPoint(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                                }
                            }
                            else if (blendingMethod.CompareTo("ABML_CloudPoint1") == 0)
                            {
                                if (bABMLInit)
                                {
                                    myABML.ABML_CloudPoint1(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                                }
                            }
                            else if (blendingMethod.CompareTo("ABML_CloudPoint2") == 0)
                            {
                                if (bABMLInit)
                                {
                                    myABML.ABML_CloudPoint2(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                                }
                            }

                            break;
                        case "ABML_RVP":
                            if (bABMLInit)
                            {
                                myABML.ABML_RVP(volmPercentMc, mwsMc, volfractions, dydxs, BlendAssay);
                            }
                            break;
                        default:
                            break;
                    }
                    double[] Props12 = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                }
            }
            // Once all microcut properties are blended, the characterization, characterized
            // distillation and characterized component tables are recut from them. An
            // AfamCalculateNaphthaGCcomponents object is constructed over the blend before the
            // component recut.
            IAfamPropertiesForCutsTable characterization = BlendAssay.Characterization;
            ReCut(BlendAssay, characterization);
            var characterizationDis = BlendAssay.CharacterizedDistillation;
            ReCut(BlendAssay, characterizationDis);
            var calNaphatGC = new AfamCalculateNaphthaGCcomponents(
                    BlendAssay, _unitTable, _compTable, this);
            var charactarizationComponents = BlendAssay.CharacterizedComponents;
            ReCut(BlendAssay, charactarizationComponents);
            if (doABMLUninit == true)
            {
                if (myABML != null)
                {
                    myABML.ABML_Uninitialization();
                }
            }

            return 0;
        }

        #endregion

        #region Establish Property Instances for microcut properties
        /// <summary>
        /// Blends the base properties named in PredeterminedProp in list order. Weight yield,
        /// molecular weight and density use their own mixing rules on the source weight yields.
        /// Volume yield is derived from the blended weight yield and density. Any other name is
        /// ignored, and exceptions are shown in a message box with 0 returned.
        /// </summary>
        private int Blend_PreBlendCalculation(List<IAfamAssay> AssayInputs, double[][] massPercent,
                   List<double> Assaymassfraction, List<string> PredeterminedProp, IAfamAssay BlendAssay)
        {
            double[][] mwsMc = new double[AssayInputs.Count][];
            int PropertiesNumber = PredeterminedProp.Count;
            // bywt is fixed to true because Assaymassfraction already holds weight fractions
            // whatever basis the caller used.
            bool bywt = true;
            try
            {
                for (int i = 0; i < PropertiesNumber; i++)
                {
                    string PropertyC1 = PredeterminedProp[i];
                    int arcIndex = 0;
                    foreach (var assay in AssayInputs)
                    {
                        mwsMc[arcIndex] = GetAfamProps(assay.MicroCuts, PropertyC1);
                        arcIndex++;
                    }
                    IAfamPropertyInstance dydxs = null;
                    var dydxsb = BlendAssay.MicroCuts.Properties.PropertyInstancesForProperty(PropertyC1);
                    if (dydxsb.Count() > 0)
                        dydxs = dydxsb.First();
                    else
                        dydxs = BlendAssay.MicroCuts.Properties.CreatePropertyInstance(PropertyC1);
                    if (PropertyC1 == "CutYieldByWt")
                    {
                        AfamBlendMixingRules.CutYieldByWtMixingRule(massPercent, mwsMc,
                            Assaymassfraction, bywt, dydxs, BlendAssay);
                        double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                    }
                    else if (PropertyC1 == "MolecularWeight")
                    {
                        AfamBlendMixingRules.MoleWeightMixingRule(massPercent, mwsMc,
                           Assaymassfraction, bywt, dydxs, BlendAssay);
                        double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                    }
                    else if (PropertyC1 == "StdLiquidDensity")
                    {
                        AfamBlendMixingRules.StdLiqDenMixingRule(massPercent, mwsMc,
                          Assaymassfraction, bywt, dydxs, BlendAssay);
                        double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                    }
                    else if (PropertyC1 == "CutYieldByVol")
                    {
                        //CutYieldByWt Stdliquiddensity is needed
                        double[] PercentWt = GetAfamProps(BlendAssay.MicroCuts, "CutYieldByWt");
                        double[] SG = GetAfamProps(BlendAssay.MicroCuts, "StdLiquidDensity");
                        // totalHeavy is Σ weight%/density over the blend's microcuts and is passed
                        // to the rule with both arrays; e.g. cuts of 40% at 800 and 60% at 1000
                        // give 0.05 + 0.06 = 0.11.
                        double totalHeavy = 0;
                        for (int j = 0; j < PercentWt.Length; j++)
                        {
                            totalHeavy += PercentWt[j] / SG[j];
                        }
                        AfamBlendMixingRules.CutYieldByVolMixingRule(PercentWt, SG,
                             totalHeavy, dydxs, BlendAssay);
                        double[] Props = GetAfamProps(BlendAssay.MicroCuts, PropertyC1);
                    }
                    else
                    {

                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return 0;
        }

        #endregion

    }
}

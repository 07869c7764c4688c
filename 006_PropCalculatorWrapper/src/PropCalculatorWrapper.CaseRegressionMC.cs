/*
 * Builds and blends characterized assay data for the molecular-model path, working on shared
 * fields such as _heavyToLightStreamMap, myABML, _unitTable, IsMolBased and ViscosityHandler.
 * MapLightStreams fills the heavy-to-light cut map, and CalcMicroCutCompsNew then reads it to pick
 * a per-cut composition routine. CharacterizeBBAssay runs merge, micro-cut population and property
 * estimation in that order inside one try block. RegressCaseParametersMC collects fit data from
 * every input assay and runs three regressions on the blending parameters, one each for RON, MON
 * and cetane number. The Blend_* methods fill the blend assay's micro-cut properties with mixing
 * rules and then derive critical properties from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
#pragma warning disable 1591
namespace BelneLia.TorroRex.PropCalculatorWrapper{
public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

    /// <summary>
    /// Fills micro-cut compositions cut by cut and does nothing when there are no boiling
    /// temperatures or no distillation cuts. Each index in DistCuts also indexes
    /// _heavyToLightStreamMap, so the map needs at least DistCuts.Count entries. Those entries are
    /// set by MapLightStreams.
    /// </summary>
    private void CalcMicroCutCompsNew(IAfamAssay assay, List<double> bt, List<IAfamCutDescription> DistCuts, List<string> CutsCurveTypes, List<string> CutsMethods,
    double[][] CutsDistTempData, double[][] CutsDistYieldData, double[][] MicroCutcomp)
    {
        if (bt.Count == 0 || DistCuts.Count == 0)
            return;

        // Light-end properties are computed once before the loop and shared by every unmapped cut,
        // not recomputed per cut.
        int cutIndex = DistCuts.Count;
        // Estimate Light Ends Properties
        var lightEndsProperties = PureComponentsForDistillation(assay);


        for (int DistCutIndex = 0; DistCutIndex < cutIndex; DistCutIndex++)
        {
            // A map value of -1 means no light-stream cut matched this heavy cut, so the
            // composition comes from the light-end estimate. Any other value is a light-stream cut
            // index, which the mapped routine uses instead.
            if (_heavyToLightStreamMap[DistCutIndex] == -1)
                CalcSingleMicroCutNotMapped(assay, bt, DistCuts, CutsCurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData, MicroCutcomp, DistCutIndex, lightEndsProperties, estimatedLightEnds);
            else
                CalcSingleMicroCutMapped(assay, bt, DistCuts, CutsCurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData, MicroCutcomp, DistCutIndex);
        }
    }

    /// <summary>
    /// For each heavy-stream cut index i, finds the first light-stream cut with the same name. It
    /// writes that light cut's index j into _heavyToLightStreamMap[i] only if the light cut holds
    /// real data. Map entries with no qualifying match keep whatever value they already had. Heavy
    /// cuts are read by position with ElementAt(i), so the map must not be longer than the heavy
    /// stream's cut list.
    /// </summary>
    private void MapLightStreams(IAfamAssay assay)
    {
            for (int i = 0; i < _heavyToLightStreamMap.Count; i++)
            {
                for (int j = 0; j < assay.BackBlend.LightStreamRaw.Cuts.Cuts.Count(); j++)
                {
                    if (assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i).Name == assay.BackBlend.LightStreamRaw.Cuts.Cuts.ElementAt(j).Name)
                    {
                        foreach (var prop in assay.BackBlend.LightStreamRaw.ValuesForCut(assay.BackBlend.LightStreamRaw.Cuts.Cuts.ElementAt(j)))
                        {
                            // Yield entries are skipped because a cut yield alone does not count
                            // as measured light-end data for the mapping.
                            if (prop.Key.Description.Contains("CutYield"))
                                continue;
                            IAfamPropertyValue value = prop.Value;
                            // A property counts as present only when it has a value type and its
                            // SI value differs from the FEMPTY sentinel. One such property is
                            // enough to map the cut.
                            if (value.VType != AfamValueType.None && value.ValueSI != FEMPTY)
                            {
                                _heavyToLightStreamMap[i] = j;
                                break;
                            }
                        }
                        // Leaves the j loop after the first name match whether or not that cut
                        // qualified. Later light cuts with the same name are never looked at.
                        break;
                    }
                }
            }
    }

    /// <summary>
    /// Returns the names of light-stream cuts that have at least one non-yield property with a real
    /// value, in the stream's cut order. The check is the same one MapLightStreams uses. Each cut
    /// name appears at most once because of the break, and the list is empty when no cut qualifies.
    /// </summary>
    private IList<string> GetValidLightStreams(IAfamAssay assay) 
    {
        List<string> validLightEndStreams = new List<string>();
        foreach (IAfamCutDescription cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
        {
            foreach (var prop in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
            {
                if (prop.Key.Description.Contains("CutYield"))
                    continue;
                if (prop.Value.VType != AfamValueType.None && prop.Value.ValueSI != FEMPTY)
                {
                    validLightEndStreams.Add(cut.Name);
                    break;
                }
            }
        }
        return validLightEndStreams;
    }
   
    /// <summary>
    /// Characterizes a back-blend assay and returns false only if one of the steps in the try block
    /// throws. The values returned by the steps do not affect the result. ABML is initialized here
    /// only when it exists and is not already initialized, and only that case is torn down at the
    /// end. The teardown sits after the catch, so it runs on failure too.
    /// </summary>
    private bool CharacterizeBBAssay(IAfamAssay assay)
    {
        bool Bvacuum = false;
        bool BMW1 = false;
        bool characterized = true;
        // Resets the viscosity handler before characterization so that no earlier selection
        // carries over.
        ViscosityHandler = -1;

        #region Mol Based
        bool molBasedCharacterization = false;
        molBasedCharacterization = assay.MolecularCharacterization;
        // Molecular characterization stays on only if the assay asks for it and a molecular
        // blender can be obtained. A null blender turns it off, and IsMolBased records the final
        // decision.
        if (molBasedCharacterization)
        {
            var molBlender = GetMolecularBased();
            if (null == molBlender)
                molBasedCharacterization = false;
        }
        IsMolBased = molBasedCharacterization;
        #endregion

        #region ABML

        bool ABMLStatus = false;
        bool ABMLNotInitialized = false;
        bool ABMLInitializedByPropcalc = false;

        if (myABML != null)
        {
            ABMLInitializedByPropcalc = myABML.ABML_IsInitialized();
            // ABMLNotInitialized marks that this method did the initialization, so the matching
            // uninitialization below runs only in that case.
            if (!ABMLInitializedByPropcalc)
            {
                ABMLStatus = myABML.ABML_Initialization();
                ABMLNotInitialized = true;
            }
            else
            {
                ABMLStatus = true;
            }
        }
        #endregion

        // The order matters because each step feeds the next: raw data is merged before micro-cuts
        // are populated, and micro-cut properties are estimated only after the cuts exist.
        try
        {
            // merge data with the rules in previous version characterization
            GetNonoverlapMergedRawData(assay);

            // 4. Populate Microcut Sampler in Inter-convert Class
            Bvacuum = PopulateMicroCuts(assay, molBasedCharacterization);

            // 5. Estimate Props of Microcuts
            BMW1 = EstimateMicroCutsProperties(assay);

            // Set after property estimation so that later recuts of this assay use its GC data.
            assay.UseGCDataInRecut = true;

            CalculateStdGasDensityForMicroCut(assay);
            assay.Description.CharacterizedBy = Environment.UserName;
            assay.Description.CharacterizationDateAsString = System.DateTime.Now.ToShortTimeString().ToString();
        }
        catch
        {
            // Any exception from the steps above is absorbed here. Callers see only the false
            // return, not the exception.
            characterized = false;
            
        }

        if (ABMLNotInitialized && myABML != null)
        {
            myABML.ABML_Uninitialization();
        }

        return characterized;
    }



    /// <summary>
    /// For Molecular and Micro Characterization
    /// </summary>
    /// <param name="AssayInputs"></param>
    /// <param name="BlendAssayMC"></param>
    /// <returns></returns>
    private bool CalculateIBPFBPForBlendMC2(List<IAfamAssay> AssayInputs, IAfamAssay BlendAssayMC)
    {
        bool pcStatus = false;
        bool blendHasIBP = true;
        bool blendHasFBP = true;

        #region Initialize IBP, FBP.  IBP is the lowest of the intput assays' IBP. FBP is the highest of the intput assays' FBP.
        // The blend's IBP is seeded with the FBP constant and its FBP with the IBP constant. The
        // minimum and maximum scans below therefore start from opposite ends. Example: input IBPs
        // of 30 and 45 and FBPs of 550 and 600 give a blend IBP of 30 and FBP of 600, assuming the
        // seeds lie outside those values.
        BlendAssayMC.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
        BlendAssayMC.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;
        #endregion

        // Only values whose type is Assay take part. An assay without one clears blendHasIBP or
        // blendHasFBP but does not stop the scan.
        foreach (IAfamAssay assay in AssayInputs)
        {
            #region Calculate IBP & FBP
            if (assay.InitialBoilingPoint.VType == AfamValueType.Assay)
            {
                double tempIBP = assay.InitialBoilingPoint.ValueSI;
                // Uses <= so that an input exactly equal to the current minimum still writes the
                // value. The FBP branch uses >= the same way.
                if (tempIBP <= BlendAssayMC.InitialBoilingPoint.ValueSI)
                    BlendAssayMC.InitialBoilingPoint.ValueSI = tempIBP;
            }
            else
                blendHasIBP = false;

            if (assay.FinalBoilingPoint.VType == AfamValueType.Assay)
            {
                double tempFBP = assay.FinalBoilingPoint.ValueSI;
                if (tempFBP >= BlendAssayMC.FinalBoilingPoint.ValueSI)
                    BlendAssayMC.FinalBoilingPoint.ValueSI = tempFBP;
            }
            else
                blendHasFBP = false;
            #endregion
        }

        #region For V6.4.  because v6.4 generates dummy value of IBP or FBP by PC if original assay doesn't have them
        // If no input replaced a seed, for example with an empty list or no Assay-typed values,
        // the swapped seed is put back to its own predefined constant.
        if (BlendAssayMC.InitialBoilingPoint.ValueSI == AFAMPreDefineValue.FBP)
            BlendAssayMC.InitialBoilingPoint.ValueSI = AFAMPreDefineValue.IBP;

        if (BlendAssayMC.FinalBoilingPoint.ValueSI == AFAMPreDefineValue.IBP)
            BlendAssayMC.FinalBoilingPoint.ValueSI = AFAMPreDefineValue.FBP;
        #endregion

        // Always reports success. The IBP/FBP results are carried only in BlendAssayMC.
        pcStatus = true;
        return pcStatus;

    }
    /// <summary>
    /// Returns -1 when AssayInputs is null or when any input still has an overwrite type greater
    /// than zero. Otherwise it returns 0 and sets the blend's RegStatusFlag to 1, even if no
    /// regression ran. The blend is marked molecular before any check, so a rejected call still
    /// leaves that flag set.
    /// </summary>
    public int RegressCaseParametersMC(List<IAfamAssay> AssayInputs, List<double> AssayRegressionWeighting, bool byWtBasis, string propname, IAfamAssay BlendAssayMC)
    {
            BlendAssayMC.MolecularCharacterization = true; /* make sure the blend assay has what it needs for Molecular Characterization */
            if (AssayInputs == null)
                return -1;

            {
                bool assayBlockOverWrite = false;
                string overWriteReasons = string.Empty;
                for (int i = 0; i < AssayInputs.Count(); i++)
                {
                    // Collects every blocked assay name, each followed by a comma, so one message
                    // box lists all of them.
                    if (AssayInputs[i].OverWriteType > 0)
                    {
                        overWriteReasons = overWriteReasons + AssayInputs[i].Name + ",";
                        assayBlockOverWrite = true;
                    }
                }
                if (assayBlockOverWrite)
                {
                    System.Windows.MessageBox.Show("One or more source assays (" + overWriteReasons +
                        ") is not characterized by AAM, please characterize them before blending by clicking Characterize button on the home ribbon.",
                        "AAM Blend", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return -1;
                }
            }

            // clean the blend assay before adding new properties
            CleanupAssay(BlendAssayMC);

            bool pcCalculateIBPFBPStatus = false;
            // Runs after CleanupAssay so the fresh IBP/FBP values are not wiped by the cleanup.
            pcCalculateIBPFBPStatus = CalculateIBPFBPForBlendMC2(AssayInputs, BlendAssayMC);

            IAfamUnitValue kSingleUV = _unitTable.FindDimension("Temperature").FindValue("K");


            #region ABML
            bool ABMLStatus = false;
            bool ABMLInitializedByPropcalc = false;
            bool ABMLNotInitialized = false;

            if (myABML != null)
            {
                // Despite its name, ABMLNotInitialized holds the result of ABML_IsInitialized
                // here. ABMLInitializedByPropcalc marks that this method did the initialization,
                // and only then is ABML_Uninitialization called at the end.
                ABMLNotInitialized = myABML.ABML_IsInitialized();
                if (!ABMLNotInitialized)
                {
                    ABMLStatus = myABML.ABML_Initialization();
                    ABMLInitializedByPropcalc = true;
                }
                else
                {
                    ABMLStatus = true;
                }
            }
            #endregion

            List<List<CutFitData>> allCutData = new List<List<CutFitData>>();
            string[] assayNames = new string[AssayInputs.Count];
            AssayFitData[] curAssayData = new AssayFitData[AssayInputs.Count];
            MolModelAssay[] mma = new MolModelAssay[AssayInputs.Count];
            RegressionInfo regInfo = new RegressionInfo();

            List<VaryData> theVary = null;
            int assayIndex = -1;
            // Starts at 1 and then grows by each cut's fit-point count across all assays. The
            // error arrays below get this length, and the residual loops sum over every entry.
            int allocNumberOfDataPoints = 1;
            int numberOfDataPoints = 0;
            double[] error = null;
            double[] regPram = new double[MolModelBlendingParameters.NumberOfRegressableRONParameters];
            bool[,] RONIsActive = MolModelBlendingParameters.IsRONParameterRegressionActive;

            // Builds one molecular model and one fit-data record per input, indexed by assayIndex.
            // After the loop, assayIndex is the last input's index, or -1 when the list is empty.
            foreach (IAfamAssay assay in AssayInputs)
            {
                IAfamAssay curAssay = assay;
                assayIndex++;

                #region init
                bool[] isCharacterizationPoint;
                double[] variance;
                bool isCutPointReconcile;
                bool isGum;
                // Reads the per-assay fit settings: which points are characterization points and
                // their variances, which later go into AssayFitData.
                GetMolFitFromAssay(curAssay, out isCutPointReconcile, out isGum, out isCharacterizationPoint, out variance);

                MolModelProf moProf = null;
                MolModelDist[] dist = null;
                double[] TBPTemperature = null;
                double[] yield = null;
                GetMolDataFromAssay(curAssay, out dist, out TBPTemperature, out yield);

                // The profile gets the assay's version string except when the version equals
                // exactly "V12.0.0.CustomLib". In that case the constructor without a version is
                // used.
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                {
                    moProf = new MolModelProf(curAssay.Name, dist, TBPTemperature, yield);
                }
                else
                {
                    moProf = new MolModelProf(curAssay.Name, dist, TBPTemperature, yield, assay.MolChar.MCAssayVersion); // AM 1.1
                }


                IAfamAssayDescription desc = curAssay.Description;

                // User-chosen data-quality functions and stored signals are applied only when the
                // assay carries them. Otherwise the profile keeps its own defaults.
                if(curAssay.MolChar.MassFracDataQuality != null) moProf.CheckFunctionsChosenByUser(curAssay.MolChar.MassFracDataQuality);      
                if (curAssay.MolChar.StoredProfMassFrac != null) moProf.SetAssaySignals(curAssay.MolChar.StoredProfMassFrac);

                assayNames[assayIndex] = curAssay.Name;
                mma[assayIndex] = new MolModelAssay(curAssay, this, desc.Region, desc.Country, desc.Well, curAssay.Name, moProf);

                // Both GC readers take the assay and its model by reference and may modify them
                // before the GC mass update below uses the model.
                System.Collections.Generic.List<string> pgc =  ReadPureGCInput(ref curAssay, ref mma[assayIndex]);
                System.Collections.Generic.List<string> lgc = ReadLumpGCInput(ref curAssay, ref mma[assayIndex]);

                // The composition is updated with GC masses after both GC inputs have been read
                // into the model.
                mma[assayIndex].UpdateCompositionWithGCMass(mma[assayIndex].MassFracDataQuality(),
                    mma[assayIndex].FixedMassFracValue(), TBPTemperature, curAssay.MolChar.ListClassWeight, curAssay.MolChar.FixedVolumeFraction);

                List<CutFitData> aCutData = GetCutFitDataFromAssay(curAssay, isCharacterizationPoint);
                allCutData.Add(aCutData);

                curAssayData[assayIndex] = new AssayFitData(mma[assayIndex], aCutData, variance, curAssay);


                // theVary is overwritten on every pass, so the regressions below use the vary set
                // from the last assay. It stays null for an empty list, and then all three
                // regressions are skipped.
                GetMolVaryFromAssay(curAssay, out theVary, ref regInfo);
                foreach (CutFitData cfd in curAssayData[assayIndex].cutData)
                    allocNumberOfDataPoints += cfd.fitData.Count;
                #endregion

            }

            // First of three passes with the same shape, for RON, MON and cetane number. Each
            // builds case data from all models and cut data, with the last assay's cut data and
            // standard deviations as the primary set. It runs the nonlinear solver into regPram,
            // stores the sum of squared errors as the residual and writes results back.
            if (theVary != null)
            {
                CaseFitData cfd = new CaseFitData(mma, curAssayData[assayIndex].cutData, curAssayData[assayIndex].stdDev, AssayInputs, allCutData);
                // The solver's return value replaces ABMLStatus, which is not read again in this
                // method.
                ABMLStatus = FitAllMolAssayInCase.RunNLESolver(cfd, this, regPram, theVary, regInfo);
                error = new double[allocNumberOfDataPoints];

                cfd.EvaluateErrors(mma, ref numberOfDataPoints, ref error, true, assayNames);

                // Residual is the plain sum of squares over all allocated error slots. Example:
                // errors 0.1, -0.2 and 0 give 0.01 + 0.04 + 0 = 0.05.
                double temp1 = 0.0;
                for (numberOfDataPoints = 0; numberOfDataPoints < allocNumberOfDataPoints; numberOfDataPoints++)
                    temp1 += error[numberOfDataPoints] * error[numberOfDataPoints];
                regInfo.residual = temp1;

                // Results are written to the last input only, and not when that assay comes from
                // the library without being an edit input.
                if (!(AssayInputs[assayIndex].IsFromLibrary && !AssayInputs[assayIndex].IsEditInput))
                {
                    SetupRegressionFitResults(AssayInputs[assayIndex]);
                    PutRegResultInAssay(AssayInputs[assayIndex], curAssayData[assayIndex].cutData);
                }
                // indicate regression succeeded
                bool stat = true; // temp until we understand the 0,1,2 stuff
                PutMolStatusInAssay(AssayInputs[assayIndex], stat, regInfo);

                string file = System.Environment.GetEnvironmentVariable("MicroCutFile");

                // The dump is enabled when MicroCutFile is set to anything other than "0" or a
                // case-insensitive "FALSE". Its contents must also include an uppercase K, because
                // Contains is case-sensitive.
                if (file != null && file != "0" && file.ToUpperInvariant() != "FALSE") // Test the environment variable that was passed in. If it contains K, write to a k value file.
                {
                    if (file.Contains("K"))
                    {
                        // The relative path resolves against the process working directory, and
                        // append mode adds each run to the end of the file. The writer is closed
                        // only at the end of this block.
                        TextWriter tex = new StreamWriter("kRONParameterRegression.txt", true);
                        string[] classNames = MolModelBlendingParameters.RONClassNames;
                        double[,] beta = MolModelBlendingParameters.InitialRONBlendingParameter;
                        tex.WriteLine("Initial Parameters (in MolModelBlendingParameters.csv)");
                        for (int i = 0; i < beta.GetLength(0); i++)
                            for (int j = 0; j < beta.GetLength(1); j++)
                            {
                                // Diagonal entries are written as β, entries below the diagonal as
                                // kA and entries above as kB. Example: i=2, j=0 writes "kA_" +
                                // classNames[2] + "/" + classNames[0] + ";" + value.
                                if (i == j)
                                {
                                    tex.WriteLine("β_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i > j)
                                {
                                    tex.WriteLine("kA_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i < j)
                                {
                                    tex.WriteLine("kB_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                            }
                        tex.WriteLine("");
                        tex.WriteLine("Parameters (after Regression)");
                        // The same matrix is then written with its post-regression values, giving
                        // a before/after pair in the file.
                        beta = MolModelBlendingParameters.RONBlendingParameter;
                        for (int i = 0; i < beta.GetLength(0); i++)
                            for (int j = 0; j < beta.GetLength(1); j++)
                            {
                                if (i == j)
                                {
                                    tex.WriteLine("β_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i > j)
                                {
                                    tex.WriteLine("kA_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i < j)
                                {
                                    tex.WriteLine("kB_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                            }
                        tex.Close();
                    }
                }
            }


            /* regress MON parameters */
            regPram = new double[MolModelBlendingParameters.NumberOfRegressableMONParameters];
            // The regression for MON reuses the same case data, vary set and regInfo as the RON
            // pass. Only the size of regPram changes.
            bool[,] MONIsActive = MolModelBlendingParameters.IsMONParameterRegressionActive;

            if (theVary != null)
            {
                CaseFitData cfd = new CaseFitData(mma, curAssayData[assayIndex].cutData, curAssayData[assayIndex].stdDev, AssayInputs, allCutData);
                ABMLStatus = FitAllMolAssayInCase.RunNLESolver(cfd, this, regPram, theVary, regInfo);
                error = new double[allocNumberOfDataPoints];

                cfd.EvaluateErrors(mma, ref numberOfDataPoints, ref error, true, assayNames);

                double temp1 = 0.0;
                for (numberOfDataPoints = 0; numberOfDataPoints < allocNumberOfDataPoints; numberOfDataPoints++)
                    temp1 += error[numberOfDataPoints] * error[numberOfDataPoints];
                regInfo.residual = temp1;

                if (!(AssayInputs[assayIndex].IsFromLibrary && !AssayInputs[assayIndex].IsEditInput))
                {
                    SetupRegressionFitResults(AssayInputs[assayIndex]);
                    PutRegResultInAssay(AssayInputs[assayIndex], curAssayData[assayIndex].cutData);
                }
                // indicate regression succeeded
                bool stat2 = true; // temp until we understand the 0,1,2 stuff
                PutMolStatusInAssay(AssayInputs[assayIndex], stat2, regInfo);

                string file = System.Environment.GetEnvironmentVariable("MicroCutFile");

                if (file != null && file != "0" && (file.ToUpperInvariant() != "FALSE"))
                {
                    if (file.Contains("K"))
                    {
                        TextWriter tex = new StreamWriter("kMONParameterRegression.txt", true);
                        string[] classNames = MolModelBlendingParameters.MONClassNames;
                        double[,] beta = MolModelBlendingParameters.InitialMONBlendingParameter;
                        tex.WriteLine("Initial Parameters (in MolModelBlendingParameters.csv)");
                        for (int i = 0; i < beta.GetLength(0); i++)
                            for (int j = 0; j < beta.GetLength(1); j++)
                            {
                                if (i == j)
                                {
                                    tex.WriteLine("β_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i > j)
                                {
                                    tex.WriteLine("kA_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i < j)
                                {
                                    tex.WriteLine("kB_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                            }
                        tex.WriteLine("");
                        tex.WriteLine("Parameters (after Regression)");
                        beta = MolModelBlendingParameters.MONBlendingParameter;
                        for (int i = 0; i < beta.GetLength(0); i++)
                            for (int j = 0; j < beta.GetLength(1); j++)
                            {
                                if (i == j)
                                {
                                    tex.WriteLine("β_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i > j)
                                {
                                    tex.WriteLine("kA_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                                else if (i < j)
                                {
                                    tex.WriteLine("kB_" + classNames[i].ToString() + "/" + classNames[j] + ';' + beta[i, j].ToString());
                                }
                            }
                        tex.Close();
                    }
                }
            }




            // The regression for cetane number also sizes regPram from its own parameter count and
            // otherwise repeats the same steps.
            regPram = new double[MolModelBlendingParameters.NumberOfRegressableCetaneNumberParameters];
            bool[] CetaneNumberIsActive = MolModelBlendingParameters.IsCetaneNumberParameterRegressionActive;

            if(theVary != null)
            {
                CaseFitData cfd = new CaseFitData(mma, curAssayData[assayIndex].cutData, curAssayData[assayIndex].stdDev, AssayInputs, allCutData);
                ABMLStatus = FitAllMolAssayInCase.RunNLESolver(cfd, this, regPram, theVary, regInfo);
                error = new double[allocNumberOfDataPoints];

                cfd.EvaluateErrors(mma, ref numberOfDataPoints, ref error, true, assayNames);

                double temp1 = 0.0;
                for (numberOfDataPoints = 0; numberOfDataPoints < allocNumberOfDataPoints; numberOfDataPoints++)
                    temp1 += error[numberOfDataPoints] * error[numberOfDataPoints];
                regInfo.residual = temp1;

                if(!(AssayInputs[assayIndex].IsFromLibrary && !AssayInputs[assayIndex].IsEditInput))
                {
                    SetupRegressionFitResults(AssayInputs[assayIndex]);
                    PutRegResultInAssay(AssayInputs[assayIndex], curAssayData[assayIndex].cutData);
                }
                // indicate regression succeeded
                bool stat3 = true; // temp until we understand the 0,1,2 stuff
                PutMolStatusInAssay(AssayInputs[assayIndex], stat3, regInfo);

                string file = System.Environment.GetEnvironmentVariable("MicroCutFile");

                if (file != null && file != "0" && (file.ToUpperInvariant() != "FALSE"))
                {
                    if (file.Contains("K"))
                    {
                        TextWriter tex = new StreamWriter("kCetaneNumberParameterRegression.txt", true);
                        string[] classNames = MolModelBlendingParameters.CetaneNumberClassNames;
                        double[] beta = MolModelBlendingParameters.InitialCetaneNumberBlendingParameter;
                        tex.WriteLine("Initial Parameters (in MolModelBlendingParameters.csv)");
                        // Cetane parameters form a one-dimensional array, so each entry is written
                        // as a single β line per class with no kA or kB pairs.
                        for (int i = 0; i < beta.GetLength(0); i++)
                        {
                            tex.WriteLine("β_" + classNames[i].ToString() + ';' + beta[i].ToString());
                        }
                        tex.WriteLine("");
                        tex.WriteLine("Parameters (after Regression)");
                        beta = MolModelBlendingParameters.CetaneNumberBlendingParameter;
                        for (int i = 0; i < beta.GetLength(0); i++)
                        {
                            tex.WriteLine("β_" + classNames[i].ToString() + ';' + beta[i].ToString());
                        }
                        tex.Close();
                    }
                }
            }


            // Set on every path that gets past the input checks, whether or not the regressions
            // ran.
            BlendAssayMC.MolChar.RegStatusFlag = 1; // yep its a success

            // Tears down ABML only if this method initialized it, leaving an ABML that was already
            // running as it was found.
            if (ABMLInitializedByPropcalc && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }


        return 0;
    }

    /// <summary>
    /// For each property name in PredeterminedProp, gathers that property's micro-cut values from
    /// every input assay. It finds or creates the matching property instance on the blend and
    /// applies the mixing rule chosen by the name. Names without a rule still get an instance but
    /// no values. An exception shows a message box and ends the loop at that property. The method
    /// always returns 0.
    /// </summary>
    private int Blend_PreBlendCalculationMC2(List<IAfamAssay> AssayInputs, double[][] massPercent, List<double> Assaymassfraction, List<string> PredeterminedProp, IAfamAssay BlendAssayMC)
    {
        // Holds one micro-cut value array per input assay. It is reused and overwritten for each
        // property in turn.
        double[][] tempAssayPropties = new double[AssayInputs.Count][];
        int numberOfProperties = PredeterminedProp.Count;
        bool All3CutsProvided = true;

        try
        {
            // To calculate properties for each cut in PredeterminedProp
            for (int index = 0; index < numberOfProperties; index++)
            {
                string theProperty = PredeterminedProp[index];
                int tempIndex = 0;

                // get a list of the properties for all assays, of type Double[] and put it into an Array of 6 or 7 (based on NumberOfAssays)
                foreach (IAfamAssay assay in AssayInputs)
                {
                    tempAssayPropties[tempIndex] = GetAfamProps(assay.MicroCuts, theProperty);
                    tempIndex++;
                }

                // convert the property into a property instance so it can be used in a propInstance Sampler
                IAfamPropertyInstance tempPI = null;
                // Reuses the blend's first existing instance of the property, or creates one when
                // there is none, so the mixing rule always has a target.
                IEnumerable<IAfamPropertyInstance> propInstanceList = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty(theProperty);
                if (propInstanceList.Count() == 0)
                {
                    tempPI = BlendAssayMC.MicroCuts.Properties.CreatePropertyInstance(theProperty);
                }
                else
                {
                    tempPI = propInstanceList.First();
                }

                #region Run the property through the correct mixing rule function based on which property is found.
                if (theProperty == "CutYieldByWt")
                {
                    AfamBlendMixingRules.CutYieldByWtMixingRule(massPercent, tempAssayPropties, Assaymassfraction, All3CutsProvided, tempPI, BlendAssayMC);
                    double[] tempArray = GetAfamProps(BlendAssayMC.MicroCuts, theProperty);
                }
                else if ((theProperty == "MolecularWeight"))
                {
                    AfamBlendMixingRules.MoleWeightMixingRule(massPercent, tempAssayPropties, Assaymassfraction, All3CutsProvided, tempPI, BlendAssayMC);
                    double[] tempArray = GetAfamProps(BlendAssayMC.MicroCuts, theProperty);
                }
                else if (theProperty == "StdLiquidDensity")
                {
                    AfamBlendMixingRules.StdLiqDenMixingRule(massPercent, tempAssayPropties, Assaymassfraction, All3CutsProvided, tempPI, BlendAssayMC);
                    double[] tempArray = GetAfamProps(BlendAssayMC.MicroCuts, theProperty);
                }
                else if ((theProperty == "CutYieldByVol"))
                {
                    // Reads the blend's already-mixed values, so CutYieldByWt and StdLiquidDensity
                    // must come before CutYieldByVol in PredeterminedProp. Both arrays are indexed
                    // together and are assumed to have the same length.
                    double[] cutYieldByWt = GetAfamProps(BlendAssayMC.MicroCuts, "CutYieldByWt"); // CutYieldByWt must be before CutYieldByVol
                    double[] stdLiquidDensity = GetAfamProps(BlendAssayMC.MicroCuts, "StdLiquidDensity"); // StdLiquidDensity must be before CutYieldByVol

                    // Sums mass yield divided by density over all micro-cuts. This is the total
                    // volume the volume-yield rule needs. Example: yields 0.2 and 0.3 with
                    // densities 800 and 600 give 0.00025 + 0.0005 = 0.00075.
                    double cutYieldByWtSum = 0.0;
                    for (int i = 0; i < cutYieldByWt.Length; i++)
                    {
                        cutYieldByWtSum += (cutYieldByWt[i] / stdLiquidDensity[i]);
                    }

                    AfamBlendMixingRules.CutYieldByVolMixingRule(cutYieldByWt, stdLiquidDensity, cutYieldByWtSum, tempPI, BlendAssayMC);
                    double[] tempArray = GetAfamProps(BlendAssayMC.MicroCuts, theProperty);
                }
                #endregion

            }   // for loop ends.
        }
        catch (Exception ex)
        {
            // Failures are reported to the user and not rethrown. Properties after the failing one
            // are not processed.
            System.Windows.MessageBox.Show(ex.Message);
        }

        return 0;
    }
    /// <summary>
    /// For each blend micro-cut, derives critical temperature, pressure, volume and the acentric
    /// factor from the mid boiling temperature and standard liquid density. Fixed defaults are used
    /// when the mid boiling temperature is not above 300 K. Each cut has its own try/catch, so one
    /// failing cut does not stop the rest. A viscosity fit always runs afterwards and the method
    /// returns 0.
    /// </summary>
    private int Blend_CriticalPropertyCalculationMC2(List<IAfamAssay> AssayInputs, double[][] volmPercent, List<double> Assayvolfraction, IAfamAssay BlendAssayMC)
        {
        IAfamUnitValue CunittableValue = _unitTable.FindDimension("Temperature").FindValue("C");

        foreach (IAfamCutDescription cut in BlendAssayMC.MicroCuts.Cuts.Cuts)
        {
            try
            {
                // The mid boiling temperature d is in °C because the Celsius unit is passed in.
                // The 300 K tests below add 273.15 to it. Example: d = 100 gives 373.15 K and uses
                // the correlations, while d = 20 gives 293.15 K and keeps the defaults.
                double d = GetMidBoilingTemp(CunittableValue, cut, BlendAssayMC);

                /////Tc
                double MolWtCutValue = FEMPTY;
                double SGCutValue = FEMPTY;

                IEnumerable<IAfamPropertyInstance> thelist = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                if(thelist.Count() > 0)
                {
                    if(BlendAssayMC.MicroCuts[cut, thelist.First()].VType != AfamValueType.None)
                        MolWtCutValue = BlendAssayMC.MicroCuts[cut, thelist.First()].ValueSI;
                }
                // Density falls back to FEMPTY when the blend has no such instance or no value for
                // the cut. That sentinel is then passed to the correlations.
                IEnumerable<IAfamPropertyInstance> thelist1 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
                if (thelist1.Count() > 0)
                {
                    if (BlendAssayMC.MicroCuts[cut, thelist1.First()].VType != AfamValueType.None)
                        SGCutValue = BlendAssayMC.MicroCuts[cut, thelist1.First()].ValueSI; // Not really SG, but Std Liquid density in kg/m3
                }
               
                double t1 = 152.049005126953;
                if (d + 273.15 > 300.0)
                {
                        // The correlation works in kelvin, and the result is turned back to °C
                        // before it is stored.
                        t1 = PC_tc_twu(d + 273.15, SGCutValue) - 273.15;
                }
                IEnumerable<IAfamPropertyInstance> thelist2 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalTemperature");
                if (thelist2.Count() > 0)
                {
                    BlendAssayMC.MicroCuts[cut, thelist2.First()].ValueSI = t1;
                }

                ////Pc
                double t2 = 3796.6201171875;
                // Critical pressure is computed before the acentric factor because the
                // acentric-factor correlation uses both t2 and t1.
                if (d + 273.15 > 300.0)
                {
                        t2 = PC_pc_twu(d + 273.15, SGCutValue);
                }
                IEnumerable<IAfamPropertyInstance> thelist3 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalPressure");
                if (thelist3.Count() > 0)
                {
                    BlendAssayMC.MicroCuts[cut, thelist3.First()].ValueSI = t2;
                }

                //Vc
                double t3 = 0.254990011453629;
                if (d + 273.15 > 300.0)
                    t3 = PC_vc_twu(d + 273.15, SGCutValue);
                IEnumerable<IAfamPropertyInstance> thelist4 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("CriticalVolume");
                if (thelist4.Count() > 0)
                {
                    BlendAssayMC.MicroCuts[cut, thelist4.First()].ValueSI = t3;
                }

                //w
                double t4 = 0.20100000500679;
                // t1 is converted back to kelvin here because it was stored in °C above.
                if (d + 273.15 > 300.0)
                    t4 = PC_w_twu(d + 273.15, t2, t1 + 273.15, SGCutValue);
                IEnumerable<IAfamPropertyInstance> thelist5 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("OmegaSRK");
                IEnumerable<IAfamPropertyInstance> thelist6 = BlendAssayMC.MicroCuts.Properties.PropertyInstancesForProperty("Accentricity");
                // Both OmegaSRK and Accentricity get the same value, but only when an OmegaSRK
                // instance exists. An Accentricity instance is then expected too; without one,
                // First throws and the error is caught for this cut.
                if (thelist5.Count() > 0)
                {
                    BlendAssayMC.MicroCuts[cut, thelist5.First()].ValueSI = t4;
                    BlendAssayMC.MicroCuts[cut, thelist6.First()].ValueSI = t4;
                }
            }
            catch (Exception e)
            {
                // Shows the error and moves on to the next cut. The values already written for
                // this cut stay.
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        // when used from preblend UI the Blend_CalculateViscosityDirectFitMC call fails since the BlendAssayProps are not set before.
        // due to that we will have to for the time being find a workaround to check the context from which the call was made and determine 
        // the call to this function.
        bool regHeavyOil = true;
        // regHeavyOil is always true, so the viscosity direct fit runs after every call, once all
        // cuts are done.
        if (regHeavyOil)
            Blend_CalculateViscosityDirectFitMC(AssayInputs,  volmPercent, Assayvolfraction, BlendAssayMC);
        return 0;
    }
}
}

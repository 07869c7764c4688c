/*
 * Estimates a per-component gas-chromatography breakdown of a naphtha assay and writes it into the
 * assay's micro-cut table. For a blend assay, the constructor only combines the sub-assays'
 * composition columns, weighting them by blend fractions and cut yields. For other assays it reads
 * a TBP curve and bulk paraffin, naphthene and aromatic volumes, and interpolates a composition at
 * 29 boiling points. It splits that composition by per-cut PNA, then has a two-unknown Newton
 * solver tune the aromatic and naphthene multipliers; the solver's objective callback fills the 78
 * base lumps as a side effect. User component input then overrides lumps, and CompNormDis spreads
 * each component over the micro-cuts and writes mass, volume and mole columns back.
 */
using BelneLia.TorroRex.Infrastructure;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// All state is built by the constructor in a fixed order; field lists are only appended to and
    /// never cleared, so each instance performs one calculation.
    /// </summary>
    class AfamCalculateNaphthaGCcomponents
    {

        /// <summary>
        /// Sentinel meaning "no value". Empty property cells, missing boiling points and missing
        /// densities are stored as this constant, and every test for it uses exact equality, so
        /// only values assigned from this constant are recognised as empty.
        /// </summary>
        public const double FEMPTY = -32767.0;
        /// <summary>
        /// The 78 base lump names, all upper case. A name's position is its lump index everywhere:
        /// ComponentNumber members up to cnH2O have the same positions, CompList maps each name to
        /// its position, and slots 0 to 77 of myNormalizedLumps, pure_SG and pure_MW follow this
        /// order. Inserting or reordering a name therefore shifts every hard-coded index in
        /// ObjFunction and PopulateGCLump.
        /// </summary>
        public static readonly string[] purecomp = new string[] {"HYDROGEN", "METHANE", "ETHANE",
            "ETHYLENE", "PROPANE", "PROPYLENE", "ISOBUTANE", "N-BUTANE", "TOTAL-BUTANES",
            "1-BUTENE", "ISOPENTANE", "N-PENTANE", "TOTAL-PENTANES", "PENTYLENES",
            "CYCLOPENTANE",  "2,2-DIMETHYL-BUTANE", "2,3-DIMETHYL-BUTANE",
            "MULTI-BRANCH-BUTANES",  "2-METHYL-PENTANE", "3-METHYL-PENTANE",
            "SINGLE-BRANCH-PENTANES",  "N-HEXANE", "HEXENES", "METHYLCYCLOPENTANE",
            "BENZENE", "CYCLOHEXANE", "2,2-DIMETHYLPENTANE", "2,3-DIMETHYLPENTANE",
            "2,4-DIMETHYLPENTANE", "MULTI-BRANCH-7-CARBON-PARAFFINS",
            "2-METHYLHEXANE", "3-METHYLHEXANE", "3-ETHYLPENTANE",
            "SINGLE-BRANCH-7-CARBON-PARAFFINS", "N-HEPTANE", "HEPTENE" ,
            "1,1-DIMETHYLCYCLOPENTANE","ETHYLCYCLOPENTANE",  "BRANCHED-7-CARBON-CYCLOPENTANES",
            "TOLUENE", "METHYLCYCLOHEXANE", "MULTI-BRANCH-8-CARBON-PARAFFINS",
            "SINGLE-BRANCH-8-CARBON-PARAFFINS",  "OCTENES",
            "N-OCTANE", "BRANCHED-8-CARBON-CYCLOPENTANES",
            "ETHYLBENZENE", "O-XYLENE", "M-XYLENE", "P-XYLENE",
            "8-CARBON-AROMATICS", "8-CARBON-CYCLOHEXANES",
            "9-CARBON-ISOPARAFFINS",  "N-NONANE",
            "9-CARBON-CYCLOPENTANES",  "9-CARBON-AROMATICS", "9-CARBON-CYCLOHEXANES",
            "10-CARBON-ISOPARAFFINS",  "N-DECANE",
            "10-CARBON-CYCLOPENTANES",  "10-CARBON-AROMATICS", "10-CARBON-CYCLOHEXANES",
            "11-CARBON-ISOPARAFFINS",
            "N-UNDECANE", "11-CARBON-CYCLOPENTANES",
            "11-CARBON-AROMATICS", "11-CARBON-CYCLOHEXANES",
            "12-CARBON-PARAFFINS","12-CARBON-NAPHTHENES","12-CARBON-AROMATICS",
            "13-CARBON-PARAFFINS", "13-CARBON-NAPHTHENES","13-CARBON-AROMATICS",
            "14-CARBON-PARAFFINS", "14-CARBON-NAPHTHENES","14-CARBON-AROMATICS",
            "COKE","WATER"};
        /// <summary>
        /// Must equal purecomp.Length; arrays and loops over base lumps take their size from this
        /// constant, not from the array.
        /// </summary>
        public const int num_purecomp = 78;
        /// <summary>
        /// ObjFunction and GetCarbonLumpCompFromPNA assume 29 = 2 + 9 × 3 entries: two leading
        /// slots followed by nine paraffin, naphthene and aromatic triples.
        /// </summary>
        public const int theNumCarbonNBP = 29; // = 29
        /// <summary>
        /// Ascending boiling points that the constructor passes with unit C. The first and last
        /// entries, widened by 1.0, bound the analysed cut from 30.96 to 269.33, and
        /// GC_Blend_GetCompFromTBP returns one composition value for each entry.
        /// </summary>
        public readonly double[] theCarbonNBP = new double[theNumCarbonNBP] { 31.96, 49.26,
            62.33, 76.27, 80.1, 91.76, 97.13, 110.62, 117.81, 131.36, 139.51, 145.68,
            148.89, 159.44, 169.84, 173.89, 176.67, 191.83, 211.11, 212.78, 216.28,
            232.22, 233.33, 235.43, 237.78, 246.11, 253.57, 265.56, 268.33};

        /// <summary>
        /// Distillation fractions at which TBP temperatures are requested. The constructor
        /// multiplies each by 100 for the percent parameter, and GC_Blend_GetCompFromTBP uses them
        /// as the curve's y values paired with TBParr.
        /// </summary>
        public const int theNumTBP = 9;
        public readonly double[] theTBPComp = new double[theNumTBP] { 0.0001, 0.05,
            0.1, 0.3, 0.5, 0.7, 0.9, 0.95, 0.9999 };

        /// <summary>
        /// Bulk volume percents of the analysed cut, set to FEMPTY by initialize until the
        /// constructor reads them; ObjFunction uses the aromatic and naphthene values as solver
        /// targets.
        /// </summary>
        public double bvPbyvol;
        public double bvNbyvol;
        public double bvAbyvol;
        private string assayname;
        private IAfamUnitTable _unitTable = null;

        /// <summary>
        /// Composition at each theCarbonNBP point. GC_Blend_GetCompFromTBP fills it, and
        /// GetCarbonLumpCompFromPNA then rewrites it in place: slot 0 holds paraffins and slot 1
        /// the rest of the lightest group, followed by paraffin, naphthene, aromatic triples.
        /// ObjFunction only reads it.
        /// </summary>
        public double[] myCarbonComp = new double[theNumCarbonNBP];
        /// <summary>
        /// TBP temperature at each theTBPComp fraction, as returned by ReCutProperty for the
        /// analysed cut.
        /// </summary>
        public double[] TBParr = new double[theNumTBP];
        /// <summary>
        /// Split ratios that ObjFunction reads by position 0 to 25 to divide a carbon group among
        /// named lumps. The constructor's non-blend path replaces this array with the values of the
        /// assay's default GC ratio dictionary, overlaid with user settings.
        /// </summary>
        public double[] myFeedRatios = new double[26] { 0.2, 0.8, 0.2, 0.026, 0.183,
            0.168, 0.508, 0.01, 0.058, 0.026, 0.008, 0.004, 0.232, 0.203, 0.013,
            0.26, 0.055, 0.423, 0.164, 0.455, 0.637, 0.103, 0.869, 0.5, 0.9, 0.5};
        /// <summary>
        /// Base-lump mass fractions written by ObjFunction; the constructor derives the volume and
        /// mole arrays below from them using pure_SG and pure_MW.
        /// </summary>
        public double[] myNormalizedLumps = new double[num_purecomp];
        public double[] myNormalizedLumpsvol = new double[num_purecomp];
        public double[] myNormalizedLumpsmol = new double[num_purecomp];
        /// <summary>
        /// Working copies that start as the 78 base values and gain one slot per weighted user
        /// component outside the base list. Light-end normalisation, user overrides and the rescale
        /// of non-input lumps act on these lists, and CompNormDis reads them by totCompNameList
        /// position.
        /// </summary>
        private List<double> myNewNormalizedLumps = new List<double>();
        private List<double> myNewNormalizedLumpsvol = new List<double>();
        private List<double> myNewNormalizedLumpsmol = new List<double>();
        /// <summary>
        /// Solver unknowns: ObjFunction multiplies aromatic slots by [0] and naphthene slots by
        /// [1]. initialize sets both to 1.0, each Newton pass updates them, and NewIndepVars stores
        /// absolute values.
        /// </summary>
        public double[] myIndepVars = new double[2];
        public const int numLightEnds = 15;
        /// <summary>
        /// Light-end fractions for the first 15 base lumps, filled before solve; ObjFunction copies
        /// each positive entry over the computed lump.
        /// </summary>
        public double[] myLightEnds = new double[numLightEnds];
        /// <summary>
        /// Residuals from the latest ObjFunction call, aromatic first and naphthene second; each
        /// call resets them to FEMPTY before computing.
        /// </summary>
        private double[] objFunc = new double[2];
        /// <summary>
        /// Boiling point per component, parallel to totCompNameList like pure_SG, pure_MW,
        /// pureMaxBP and pureStddev; the constructor appends exactly one entry to each list per
        /// name.
        /// </summary>
        private List<double> pureTBParr = new List<double>();
        private List<double> pure_SG = new List<double>();
        private List<double> pure_MW = new List<double>();
        /// <summary>
        /// Upper-case base name mapped to base index, built once by initialize; it decides whether
        /// a user component overwrites a base slot or is appended.
        /// </summary>
        private Dictionary<string, int> CompList = new Dictionary<string, int>();
        /// <summary>
        /// User composition per component name, by weight, volume and mole, filled by GetUserInput.
        /// A FEMPTY weight marks an input without a weight value, and such entries are skipped
        /// wherever weights are used.
        /// </summary>
        private Dictionary<string, double> CompPctInputWt = new Dictionary<string, double>();
        private Dictionary<string, double> CompPctInputVt = new Dictionary<string, double>();
        private Dictionary<string, double> CompPctInputMt = new Dictionary<string, double>();
        /// <summary>
        /// All component names in lump order: the 78 base names upper-cased, then resolved names of
        /// weighted user components outside that set. Its length becomes new_num_Comp, and every
        /// per-component table in CompNormDis is indexed by position in this list.
        /// </summary>
        public List<string> totCompNameList = new List<string>();
        /// <summary>
        /// Set by CheckC5inInput before solve; when true, ObjFunction zeroes slots 10, 11, 12 and
        /// 14 and considers all 15 light-end slots instead of the first 10.
        /// </summary>
        public bool bHasC5Input = false;
        public int new_num_Comp = 0;
        /// <summary>
        /// Centre and spread that CompNormDis uses to distribute a component over cuts. The centre
        /// falls back to the boiling point and the spread to 0.5 when unset.
        /// </summary>
        private List<double> pureMaxBP = new List<double>();
        private List<double> pureStddev = new List<double>();
        /// <summary>
        /// Wrapper passed to the constructor and reused by GetCarbonLumpCompFromPNA for
        /// ReCutProperty; the other methods create their own PropCalculatorWrapper.
        /// </summary>
        protected PropCalculatorWrapper _pcw = null;


        /// <summary>
        /// Names for base lump positions; a member cast to int indexes purecomp, the lump arrays
        /// and the rows of the composition tables.
        /// </summary>
        public enum ComponentNumber
        {
            cnH2, cnP1, cnP2, cnOL2, cnP3, cnO3, cnIP4, cnNP4, cnP4, cnO4, cnIP5,
            cnNP5, cnP5, cnO5, cn5N5, cn22DMC4, cn23DMC4, cnMBP6, cn2MC5, cn3MC5,
            cnSBP6, cnNP6, cnO6, cn5N6, cnA6, cn6N6, cn22DMC5, cn23DMC5,
            cn24DMC5, cnMBP7, cn2MC6, cn3MC6, cn3EC5, cnSBP7, cnNP7, cnO7,
            cnDMMCP, cnEMCP, cn5N7, cnA7, cn6N7, cnMBP8, cnSBP8, cnO8,
            cnNP8, cn5N8, cnETHYLBEN, cnOXYLENE, cnMXYLENE, cnPXYLENE, cnA8,
            cn6N8, cnIP9, cnNP9, cn5N9, cnA9, cn6N9, cnIP10, cnNP10, cn5N10,
            cnA10, cn6N10, cnIP11, cnNP11, cn5N11, cnA11, cn6N11, cnP12, cnN12,
            cnA12, cnP13, cnN13, cnA13, cnP14, cnN14, cnA14, cnCOKE, cnH2O, etHYLENE
        };

        /// <summary>
        /// Runs the whole calculation. The non-blend path depends on its order: the parallel
        /// component lists must exist before CompNormDis, and bHasC5Input and myLightEnds must be
        /// set before solve because ObjFunction reads them. myNormalizedLumps is valid only after
        /// solve returns.
        /// </summary>
        public AfamCalculateNaphthaGCcomponents(IAfamAssay assay, IAfamUnitTable unitTable, 
            IAfamComponentList components, PropCalculatorWrapper pcw)
        {
            // A blend only merges its sub-assays' composition columns. The boolean result is
            // discarded, and none of the fields below are filled on this path.
            if (assay.AssayType == AfamAssayType.atBlendAssay)
            {
                BlendPureComponentCalc(assay);
            }
            else
            {
                try
                {
                    _pcw = pcw;
                    List<double> comp_SG = new List<double>();
                    List<double> comp_MW = new List<double>();
                    List<int> compIndex = new List<int>();
                    List<string> InputCompNameList = new List<string>();
                    Dictionary<int, double[]> distribution_wt = new Dictionary<int, double[]>();
                    Dictionary<int, double[]> distribution_vol = new Dictionary<int, double[]>();
                    Dictionary<int, double[]> distribution_mol = new Dictionary<int, double[]>();
                    bool hasCompInput = false;
                    // Must run before any user input is matched against CompList, and only once
                    // per instance.
                    initialize();
                    this.assayname = assay.Name;
                    // Base names come first, so index i below 78 in every parallel list refers to
                    // lump i.
                    for (int kk = 0; kk < num_purecomp; kk++)
                    {
                        totCompNameList.Add(purecomp[kk].ToUpperInvariant());
                    }
                    _unitTable = unitTable;
                    // Temperatures in this method are handled in C, gravities in SG_H2O60nbs, and
                    // percents in %.
                    IAfamUnitValue unitTemperature = _unitTable.FindDimension("Temperature").FindValue("C");
                    IAfamUnitValue unitSGH2Onbs = _unitTable.FindDimension("Mass Density").FindValue("SG_H2O60nbs");
                    IAfamUnitValue unitPercent = _unitTable.FindDimension("Percent").FindValue("%");
                    // The cut spans the carbon boiling-point table plus 1.0 on each side, 30.96 to
                    // 269.33 C.
                    IAfamCutDescription cut = assay.CreateCut();
                    cut.Name = "Cut(36to200)";
                    cut.LowerTemperature.SetValueInUnits(this.theCarbonNBP.First() - 1.0, unitTemperature);
                    cut.UpperTemperature.SetValueInUnits(this.theCarbonNBP.Last() + 1.0, unitTemperature);
                    IAfamPropertyInstance Distribution = assay.CreatePropertyInstance("Distillation Vol @ X Pct");

                    Distribution.Method = "TBP";
                    // Nine TBP points; the parameter is in percent, so the fraction 0.05 is sent
                    // as 5.
                    for (int i = 0; i < theNumTBP; i++)
                    {
                        Distribution.Parameter.SetValueInUnits(this.theTBPComp[i] * 100.0, unitPercent);
                        TBParr[i] = pcw.ReCutProperty(assay, Distribution, cut);
                    }

                    // The same property instance variable is reused for the three bulk PNA reads
                    // on the same cut.
                    Distribution = assay.CreatePropertyInstance("ParaffinsByVol");
                    bvPbyvol = pcw.ReCutProperty(assay, Distribution, cut);
                    Distribution = assay.CreatePropertyInstance("NaphthenesByVol");
                    bvNbyvol = pcw.ReCutProperty(assay, Distribution, cut);
                    Distribution = assay.CreatePropertyInstance("AromByVol");
                    bvAbyvol = pcw.ReCutProperty(assay, Distribution, cut);
                    // A missing aromatic value is taken as the balance; for example, P = 40 and N
                    // = 35 give A = 25.
                    if (bvAbyvol == FEMPTY) bvAbyvol = 100.0 - bvPbyvol - bvNbyvol;

                    IAfamPropertyInstance SG = assay.CreatePropertyInstance("StdLiquidDensity");

                    double total_input = 0;
                    // GetUserInput fills the three composition dictionaries, the input name list
                    // and per-input distributions keyed by input-list position. A true result
                    // marks that user input exists.
                    if (pcw.GetUserInput(assay, components, CompPctInputWt, CompPctInputVt,
                        CompPctInputMt, unitTable, InputCompNameList, out total_input, distribution_wt, distribution_vol, distribution_mol))
                        hasCompInput = true;

                    //check if assay component input requires lump extension
                    for (int ii = 0; ii < InputCompNameList.Count; ii++)
                    {
                        // Names already in the base list are compared upper-cased and are not
                        // appended again. Inputs whose weight is FEMPTY are skipped, so
                        // totCompNameList grows only by weighted components.
                        if (totCompNameList.Contains(InputCompNameList[ii].ToUpperInvariant()))
                        {
                            continue;
                        }
                        if (CompPctInputWt[InputCompNameList[ii]] == FEMPTY)
                        {
                            continue;
                        }

                        // The input's display name is resolved to a component name, falling back
                        // to a direct component lookup. When neither yields a name, the input adds
                        // no lump.
                        string pureCompName = components.GetComponentNameByDisplayName(InputCompNameList[ii]);
                        if (pureCompName == null || pureCompName == string.Empty)
                        {
                            IAfamComponent inputComp = components.FindComponent(InputCompNameList[ii]);
                            if (inputComp != null && inputComp.Name != null)
                                pureCompName = inputComp.Name;
                        }

                        if(!string.IsNullOrEmpty(pureCompName))
                            totCompNameList.Add(pureCompName);
                    }
                    
                    // Fixes the component count that CompNormDis sizes its tables with; names
                    // added to totCompNameList after this line would not be counted.
                    new_num_Comp = this.totCompNameList.Count;

                    //get pure component standard min/max/ standard deviation
                    IAfamComponent pureComp_var;
                    // Each pass appends exactly one entry to each of the five property lists, in
                    // both branches, so the lists stay the same length as totCompNameList.
                    for (int i = 0; i < new_num_Comp; i++)
                    {
                        pureComp_var = components.FindComponent(totCompNameList[i]);
                        if (pureComp_var != null)
                        {
                            // An empty boiling point is stored as FEMPTY and still fills the slot.
                            double tempTBP = pureComp_var.BoilingPoint.VType != AfamValueType.vtEmpty ? pureComp_var.BoilingPoint.ValueSI : AfamCalculateNaphthaGCcomponents.FEMPTY;
                            pureTBParr.Add(tempTBP);
                            double max_BP = pureComp_var.MaxBP;
                            double std_dev = pureComp_var.StdDeviation;
                            string cName = pureComp_var.Name;
                            // Advanced-setting entries keyed by the component name override its
                            // own maximum boiling point and spread.
                            if (assay.AdvSetting.GCMaxBP.ContainsKey(cName)) { max_BP = assay.AdvSetting.GCMaxBP[cName]; }
                            if (assay.AdvSetting.GCStdDev.ContainsKey(cName)) { std_dev = assay.AdvSetting.GCStdDev[cName]; }
                            
                            // A maximum boiling point at or below -273.15 counts as unset and is
                            // replaced by the boiling point; a spread that is zero or negative
                            // becomes 0.5.
                            if (max_BP > -273.15) pureMaxBP.Add(max_BP); else pureMaxBP.Add(tempTBP);
                            if (std_dev > 0.0) pureStddev.Add(std_dev); else pureStddev.Add(0.5);

                            // Gravity is read in SG_H2O60nbs, the same unit CompNormDis uses for
                            // micro-cut density, so the two can be divided directly.
                            IAfamPropertyValue pureComp_prop = pureComp_var.GetPropertyByName("StdLiquidDensity");
                            if (pureComp_prop != null && pureComp_prop.VType != AfamValueType.vtEmpty)
                                pure_SG.Add(pureComp_prop.GetValueInUnits(unitSGH2Onbs));
                            else
                                pure_SG.Add(AfamCalculateNaphthaGCcomponents.FEMPTY);

                            // A missing molecular weight is stored as 0.0, not FEMPTY.
                            pureComp_prop = pureComp_var.GetPropertyByName("MolecularWeight");
                            if (pureComp_prop != null && pureComp_prop.VType != AfamValueType.vtEmpty)
                                pure_MW.Add(pureComp_prop.ValueSI);
                            else
                                pure_MW.Add(0.0);
                        }
                        else
                        {
                            this.pureTBParr.Add(AfamCalculateNaphthaGCcomponents.FEMPTY);
                            this.pure_SG.Add(AfamCalculateNaphthaGCcomponents.FEMPTY);
                            this.pureMaxBP.Add(AfamCalculateNaphthaGCcomponents.FEMPTY);
                            this.pureStddev.Add(0.5);
                            this.pure_MW.Add(0.0);
                        }
                        
                    }

                    // Starts from the default ratio dictionary and overwrites only keys it already
                    // has. User keys unknown to the defaults are ignored, and the ratio count
                    // stays that of the defaults.
                    Dictionary<string, double> defaultFeedRatios = assay.AdvSetting.GetDefaultGCDistRatio();
                    for (int i = 0; i < assay.AdvSetting.GCDistRatio.Count(); i++)
                    {
                        string key = assay.AdvSetting.GCDistRatio.ElementAt(i).Key;
                        double val = assay.AdvSetting.GCDistRatio.ElementAt(i).Value;
                        if (defaultFeedRatios.ContainsKey(key)) defaultFeedRatios[key] = val;
                    }
                    // ObjFunction reads ratios by position 0 to 25, so the enumeration order of
                    // the default dictionary defines which ratio is which. The dictionary needs at
                    // least 26 entries.
                    myFeedRatios = defaultFeedRatios.Values.ToArray();

                    // TBParr is turned into myCarbonComp, and the PNA split then rewrites it; both
                    // steps must precede solve.
                    GC_Blend_GetCompFromTBP();

                    GetCarbonLumpCompFromPNA(assay); 

                    // Returns true only when the user input has a component boiling below 36.0;
                    // otherwise it fills myLightEnds from the cut yield curve and returns false.
                    bool NoOlefinLightEnds = this.LightEndComponentCalcWithoutOlefin(assay, hasCompInput, components);
                    // Must be set before solve, because ObjFunction reads it on every evaluation.
                    this.bHasC5Input = this.CheckC5inInput(hasCompInput, components);

                    // Two unknowns. After it returns, myNormalizedLumps holds the lumps written by
                    // the final ObjFunction evaluation.
                    this.solve(2);

                    //to get concentrations by volume and mol
                    //normalized SG
                    double sumlump = 0.0;
                    // Mixture gravity from mass fractions is 1 / Σ(w/SG); for example, w = 0.5 and
                    // 0.5 with SG 0.7 and 0.8 gives 1 / 1.339 = 0.747.
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        sumlump = sumlump + myNormalizedLumps[i] / pure_SG[i];
                    }
                    double totalNormSG = 1 / sumlump;
                    //normalized vol
                    double totalNormVol = 0.0;
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        // Each volume share is w × SGmix / SG. Shares are normalised again so the
                        // column sums to 1 even when the mass column does not.
                        myNormalizedLumpsvol[i] = myNormalizedLumps[i] * totalNormSG / pure_SG[i];
                        totalNormVol = totalNormVol + myNormalizedLumpsvol[i];
                    }
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        myNormalizedLumpsvol[i] = myNormalizedLumpsvol[i] / totalNormVol;
                    }

                    //normalized mol
                    double totalNormMol = 0.0;
                    // Mole shares are w / MW normalised to 1; for example, w = 0.5 and 0.5 with MW
                    // 72 and 100 give 0.581 and 0.419.
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        myNormalizedLumpsmol[i] = myNormalizedLumps[i] / pure_MW[i];
                        totalNormMol = totalNormMol + myNormalizedLumpsmol[i];
                    }
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        myNormalizedLumpsmol[i] = myNormalizedLumpsmol[i] / totalNormMol;
                    }
                    // Copies into the growable lists that later steps modify, leaving
                    // myNormalizedLumps unchanged as the reference for the rescale below.
                    for (int i = 0; i < num_purecomp; i++)
                    {
                        myNewNormalizedLumps.Add(myNormalizedLumps[i]);
                        myNewNormalizedLumpsvol.Add(myNormalizedLumpsvol[i]);
                        myNewNormalizedLumpsmol.Add(myNormalizedLumpsmol[i]);
                    } 
                    // Runs only when the input has no light component: lumps boiling below 36.0
                    // are scaled to the first cut's mass yield fraction, and the rest share the
                    // balance.
                    if (!NoOlefinLightEnds)
                    {
                        NormalizationGC(assay);
                    }

                    // User values replace base slots matched by upper-cased name and are appended
                    // for other names. Appends follow CompPctInputWt's enumeration order, skipping
                    // FEMPTY weights. Slots past 77 line up with totCompNameList only while that
                    // order matches the order in which names were added above.
                    if (hasCompInput)
                    {
                        int inputCount = CompPctInputWt.Count;

                        foreach (KeyValuePair<string, double> kvp in CompPctInputWt)
                        {
                            if (kvp.Value == AfamCalculateNaphthaGCcomponents.FEMPTY)
                                continue;
                            string pureCompName = kvp.Key;
                            int thecomponentIndex = -1;
                            if (CompList.ContainsKey(pureCompName.ToUpperInvariant()))
                            {
                                thecomponentIndex = CompList[pureCompName.ToUpperInvariant()];
                                myNewNormalizedLumps[thecomponentIndex] = kvp.Value;
                                // The volume and mole dictionaries are read with the same key as
                                // the weight, so every weighted input needs entries in both.
                                myNewNormalizedLumpsvol[thecomponentIndex] = CompPctInputVt[pureCompName];
                                myNewNormalizedLumpsmol[thecomponentIndex] = CompPctInputMt[pureCompName];
                            }
                            else
                            {
                                myNewNormalizedLumps.Add(kvp.Value);
                                myNewNormalizedLumpsvol.Add(CompPctInputVt[pureCompName]);
                                myNewNormalizedLumpsmol.Add(CompPctInputMt[pureCompName]);
                            }
                        }

                        // User mass inputs are treated as fractions of one here.
                        double totalWtPctInput = 0;
                        List<string> WtInputComp = new List<string>();
                        foreach (KeyValuePair<string, double> kvp in CompPctInputWt)
                        {
                            if (kvp.Value == AfamCalculateNaphthaGCcomponents.FEMPTY)
                                continue;
                            totalWtPctInput = totalWtPctInput + kvp.Value;
                            WtInputComp.Add(kvp.Key);
                        }

                        // The rescale applies only when inputs total between 0 and 1 and the
                        // working lumps sum to more than that. Non-input base lumps become their
                        // original value × (total − input) / total, where total is the base sum
                        // plus positive appended values; for example, total 1.0 and input 0.2 give
                        // a factor of 0.8.
                        if (totalWtPctInput > 0.0 && totalWtPctInput < 1.0 &&
                            myNewNormalizedLumps.Sum() > totalWtPctInput)
                        {

                            double wtCompPct = 0.0;
                            if (myNewNormalizedLumps.Count > AfamCalculateNaphthaGCcomponents.num_purecomp)
                            {
                                for (int ii = AfamCalculateNaphthaGCcomponents.num_purecomp; ii < myNewNormalizedLumps.Count; ii++)
                                {
                                    if (myNewNormalizedLumps[ii] > 0)
                                        wtCompPct += myNewNormalizedLumps[ii];
                                }
                            }

                            double ratioOrigTotal2TotalWtPct = myNormalizedLumps.Sum() + wtCompPct;
                            double ratioTotalInputToOrigTotalWt = (ratioOrigTotal2TotalWtPct - totalWtPctInput) / ratioOrigTotal2TotalWtPct;
                            // Slots belonging to a weighted input keep the user value; appended
                            // slots are not touched by this loop.
                            for (int i = 0; i < myNormalizedLumps.Count(); i++)
                            {
                                int compIdx = -1;
                                for (int j = 0; j < WtInputComp.Count(); j++)
                                {
                                    if (CompList.ContainsKey(WtInputComp[j].ToUpperInvariant()) && i == this.CompList[WtInputComp[j].ToUpperInvariant()])
                                    {
                                        compIdx = i;
                                        break;
                                    }
                                }

                                if (compIdx > -1)
                                    continue;
                                myNewNormalizedLumps[i] = ratioTotalInputToOrigTotalWt * myNormalizedLumps[i];
                            }

                        }

                    }

                    // The lower limit walks from 30.96 in steps of 10 while it stays below 269.33,
                    // which gives 24 passes. The upper limit stays at 269.33, so each pass
                    // averages over every listed component from the current lower limit to the
                    // top, and each list gains one entry per pass.
                    double BPlightLimit = this.theCarbonNBP.First() - 1.0;
                    double BPheavyLimit = this.theCarbonNBP.Last() + 1.0;
                    int kount = comp_SG.Count;

                    List<double> M__Naptha_rconc = new List<double>();
                    List<double> M_Naptha_curve = new List<double>();
                    while (BPlightLimit < BPheavyLimit)
                    {
                        double sumvol = 0.0;
                        double sumvolprop = 0.0;
                        double sumvolpropvol = 0.0;
                        for (int i = 0; i < kount; i++)
                        {
                            // comp_SG, comp_MW and compIndex are parallel: entry i supplies the
                            // property values for the lump at compIndex[i].
                            int idx = compIndex[i];
                            if ((this.pureTBParr[idx] >= BPlightLimit) && (this.pureTBParr[idx] <= BPheavyLimit))
                            {
                                sumvolprop += comp_SG[i] * myNewNormalizedLumps[idx];
                                sumvolpropvol += comp_MW[i] * myNewNormalizedLumps[idx];
                                sumvol += myNewNormalizedLumps[idx];
                            }
                        }
                        // When no weight falls in the range, this division gives NaN; the writer
                        // below skips NaN entries.
                        sumvolprop /= sumvol;
                        sumvolpropvol /= sumvol;
                        M__Naptha_rconc.Add(sumvolprop);
                        M_Naptha_curve.Add(sumvolpropvol);
                        BPlightLimit = BPlightLimit + 10.0;
                    }

                    // Counts only micro-cuts that lie inside the range, so the k-th such cut
                    // receives the k-th average.
                    int i4 = 0;
                    IAfamPropertyInstance RONClearRef = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear").FirstOrDefault();
                    IAfamPropertyInstance MONClearRef = assay.MicroCuts.Properties.PropertyInstancesForProperty("MONClear").FirstOrDefault();

                    // Missing columns are created, so both references are non-null below.
                    if (RONClearRef == null)
                        RONClearRef = assay.MicroCuts.Properties.CreatePropertyInstance("RONClear");
                    if (MONClearRef == null)
                        MONClearRef = assay.MicroCuts.Properties.CreatePropertyInstance("MONClear");

                    foreach (IAfamCutDescription cut2 in assay.MicroCuts.Cuts.Cuts)
                    {
                        double cuts1 = cut2.LowerTemperature.GetValueInUnits(unitTemperature);
                        double cuts2 = cut2.UpperTemperature.GetValueInUnits(unitTemperature);

                        // Only cuts lying wholly inside 30.96 to 269.33 receive values, and only
                        // where the cell is empty or FEMPTY; existing values are kept.
                        if (cuts1 >= this.theCarbonNBP.First() - 1.0 && cuts2 <= this.theCarbonNBP.Last() + 1.0)
                        {
                            IAfamPropertyValue propVal = assay.MicroCuts[cut2, RONClearRef];
                            if (propVal == null)
                                propVal = assay.MicroCuts.CreateAt(cut2, RONClearRef);
                            // The comp_SG-weighted averages go to RONClear.
                            if ((propVal.VType == AfamValueType.vtEmpty || propVal.ValueSI == FEMPTY) && i4 < M__Naptha_rconc.Count && !double.IsNaN(M__Naptha_rconc[i4]))
                                propVal.ValueSI = M__Naptha_rconc[i4];
                            propVal = assay.MicroCuts[cut2, MONClearRef];
                            if (propVal == null)
                                propVal = assay.MicroCuts.CreateAt(cut2, MONClearRef);
                            // The comp_MW-weighted averages go to MONClear.
                            if ((propVal.VType == AfamValueType.vtEmpty || propVal.ValueSI == FEMPTY) && i4 < M_Naptha_curve.Count && !double.IsNaN(M_Naptha_curve[i4]))
                                propVal.ValueSI = M_Naptha_curve[i4];
                            i4 = i4 + 1;
                        }
                    }
                    // Uses pureMaxBP, pureStddev, pure_SG, pure_MW and myNewNormalizedLumps as
                    // filled above, and writes all composition columns.
                    this.CompNormDis(assay, unitTable, InputCompNameList, distribution_wt, distribution_vol, distribution_mol);
                }
                catch (Exception ex) { throw ex; } 
            }
        }

        /// <summary>
        /// Builds three tables over components and micro-cuts: mass concentration in Comp_RConc,
        /// volume share in Comp_Curve and mole share in Comp_MCurve. Components with a user
        /// distribution copy it; others are spread by shares from PC_ndtr around pureMaxBP, scaled
        /// to cut mass yields and capped at the component's overall fraction. Each cut is then
        /// normalised with user components taking precedence, and the first cut is rebalanced
        /// separately.
        /// </summary>
        private void CompNormDis(IAfamAssay assay, IAfamUnitTable unitTable, List<string> InputCompNameList,
            Dictionary<int, double[]> distri_wt, Dictionary<int, double[]> distri_vol,
            Dictionary<int, double[]> distri_mol)
        {
            _unitTable = unitTable;
            IAfamUnitValue unitTemperature = _unitTable.FindDimension("Temperature").FindValue("C");
            IAfamUnitValue unitSG_H2Onbs = _unitTable.FindDimension("Mass Density").FindValue("SG_H2O60nbs");

            double stdDev = 0.5;
            double z;
            double az;
            int numCuts = assay.MicroCuts.Cuts.Cuts.Count();
            // Rows are components in totCompNameList order, and columns are micro-cuts in table
            // order.
            double[][] Comp_RConc = new double[this.new_num_Comp][];
            double[] arrMaxBP = new double[numCuts];
            double[] arrMassYield = new double[numCuts];
            double[][] Comp_Curve = new double[this.new_num_Comp][];
            double[] arrDensity = new double[numCuts];
            double[] arrVolYield = new double[numCuts];
            double[][] Comp_MCurve = new double[this.new_num_Comp][];
            double[] arrMolYield = new double[numCuts];
            for (int i = 0; i < new_num_Comp; i++)
            {
                Comp_RConc[i] = new double[numCuts];
                Comp_Curve[i] = new double[numCuts];
                Comp_MCurve[i] = new double[numCuts];
            }

            PropCalculatorWrapper pcw = new PropCalculatorWrapper();

            IEnumerable<IAfamPropertyInstance> MaxBP = assay.MicroCuts.Properties.PropertyInstancesForProperty("CentroidBoilTemp");
            int arrMaxBPIndex = -1;
            if (MaxBP.Count() > 0)
            {
                arrMaxBPIndex = assay.MicroCuts.Properties.IndexOf(MaxBP.First());
            }

            IEnumerable<IAfamPropertyInstance> MassYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            int arrMassYieldIndex = -1;
            if (MassYield.Count() > 0)
            {
                arrMassYieldIndex = assay.MicroCuts.Properties.IndexOf(MassYield.First());
            }

            IEnumerable<IAfamPropertyInstance> VolYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
            int arrVolYieldIndex = -1;
            if (VolYield.Count() > 0)
            {
                arrVolYieldIndex = assay.MicroCuts.Properties.IndexOf(VolYield.First());
            }

            IEnumerable<IAfamPropertyInstance> MolYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol");
            int arrMolYieldIndex = -1;
            if (MolYield.Count() > 0)
            {
                arrMolYieldIndex = assay.MicroCuts.Properties.IndexOf(MolYield.First());
            }

            IEnumerable<IAfamPropertyInstance> Density = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
            int arrDensityIndex = -1;
            if (Density.Count() > 0)
            {
                arrDensityIndex = assay.MicroCuts.Properties.IndexOf(Density.First());
            }

            IEnumerable<IAfamPropertyInstance> MW = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
            int arrMWIndex = -1;
            if (MW.Count() > 0)
            {
                arrMWIndex = assay.MicroCuts.Properties.IndexOf(MW.First());
            }

            // Reads per-cut inputs: the cut's upper temperature in C goes to arrMaxBP, and yields
            // and density come from their columns. A missing column gives 0.0, while an empty
            // yield cell gives FEMPTY; later steps skip only cuts whose mass yield is exactly 0.0.
            int kount1 = 0;
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
            {
                double temAMassYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                double temAVolYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                double temAMolYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                double temADen = AfamCalculateNaphthaGCcomponents.FEMPTY;
                arrMaxBP[kount1] = assay.MicroCuts.Cuts[i].UpperTemperature.GetValueInUnits(unitTemperature);
                if (arrMassYieldIndex > -1)
                {
                    double tempAMassYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                    if (assay.MicroCuts[i, arrMassYieldIndex].VType != AfamValueType.vtEmpty)
                    {
                        tempAMassYield = assay.MicroCuts[i, arrMassYieldIndex].ValueSI;
                    }
                    temAMassYield = tempAMassYield;
                    arrMassYield[kount1] = temAMassYield;
                }
                else
                {
                    arrMassYield[kount1] = 0.0;
                }

                if (arrVolYieldIndex > -1)
                {
                    double tempAVolYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                    if (assay.MicroCuts[i, arrVolYieldIndex].VType != AfamValueType.vtEmpty)
                    {
                        tempAVolYield = assay.MicroCuts[i, arrVolYieldIndex].ValueSI;
                    }
                    temAVolYield = tempAVolYield;
                    arrVolYield[kount1] = temAVolYield;
                }
                else
                {
                    arrVolYield[kount1] = 0.0;
                }

                if (arrMolYieldIndex > -1)
                {
                    double tempAMolYield = AfamCalculateNaphthaGCcomponents.FEMPTY;
                    if (assay.MicroCuts[i, arrMolYieldIndex].VType != AfamValueType.vtEmpty)
                    {
                        tempAMolYield = assay.MicroCuts[i, arrMolYieldIndex].ValueSI;
                    }
                    temAMolYield = tempAMolYield;
                    arrMolYield[kount1] = temAMolYield;
                }
                else
                {
                    arrMolYield[kount1] = 0.0;
                }

                if (arrDensityIndex > -1)
                {
                    // Density is read without an empty check and converted to SG_H2O60nbs.
                    temADen = assay.MicroCuts[i, arrDensityIndex].GetValueInUnits(unitSG_H2Onbs);
                    arrDensity[kount1] = temADen;
                }
                else // if doesn't have this property, set to 0.0
                {
                    arrDensity[kount1] = 0.0;
                }

                kount1++;
            }

            // These sums collect the user-distributed components' first-cut values by mass, volume
            // and mole; the end of the method uses them to share cut 0 between input and computed
            // components.
            int newTotalCName = distri_wt.Count();
            double ndtr_sum = 0.0;
            double tempwt_pctsum = 0.0;
            double temp_sum_vol = 0.0;
            double temp_sum_wt = 0.0;
            for (int i = 0; i < new_num_Comp; i++)
            {
                int inputwtindex = -1;
                // Input distributions are keyed by position in InputCompNameList and are looked up
                // only when both have the same count. A null entry ends the search for that name
                // without a match.
                for (int k = 0; k < InputCompNameList.Count; k++)
                {
                    if (distri_wt.Count() != InputCompNameList.Count())
                        continue;
                    if (InputCompNameList[k].ToUpperInvariant().Equals(totCompNameList[i]))
                    {
                        if (distri_wt[k] != null)
                        {
                            inputwtindex = k;
                            break;
                        }
                        else
                            break;

                    }
                } // end of k, compare foreach inputList are in totCompName 
                if (inputwtindex != -1 && newTotalCName > 0 && distri_wt.ContainsKey(inputwtindex))
                {
                    for (int k = 0; k < numCuts; k++)
                    {
                        // A user distribution is copied unchanged for all three bases.
                        Comp_RConc[i][k] = distri_wt[inputwtindex][k];
                        Comp_Curve[i][k] = distri_vol[inputwtindex][k];
                        Comp_MCurve[i][k] = distri_mol[inputwtindex][k];
                    }
                    temp_sum_wt = temp_sum_wt + Comp_RConc[i][0];
                    temp_sum_vol = temp_sum_vol + Comp_Curve[i][0];
                    tempwt_pctsum = tempwt_pctsum + Comp_MCurve[i][0];
                    // In the first-cut sums, a value above 1.0 contributes only its part above
                    // 1.0.
                    if (Comp_RConc[i][0] > 1.0)
                    {
                        temp_sum_wt -= 1.0;
                        temp_sum_vol -= 1.0;
                        tempwt_pctsum -= 1.0;
                    }
                    // end of calculate the compRconc for given wt distribution
                }//if matches, then calc RConc
                else
                {
                    // No input (by wt) calc comp distribution as usual
                    if (pureStddev[i] > 0.0)
                        stdDev = this.pureStddev[i];
                    // stdDev keeps the last positive spread, and every pureStddev entry is
                    // positive, so each component uses its own. With z = (cut upper temperature −
                    // max BP) / spread, cut 0 takes PC_ndtr(z0), and cut j takes PC_ndtr(zj) −
                    // PC_ndtr(zj−1).
                    z = (arrMaxBP[0] - this.pureMaxBP[i]) / stdDev;
                    Comp_RConc[i][0] = pcw.PC_ndtr(z);
                    ndtr_sum = Comp_RConc[i][0];
                    for (int j = 1; j < numCuts; j++)
                    {
                        z = (arrMaxBP[j] - this.pureMaxBP[i]) / stdDev;
                        az = (arrMaxBP[j - 1] - this.pureMaxBP[i]) / stdDev;
                        Comp_RConc[i][j] = pcw.PC_ndtr(z) - pcw.PC_ndtr(az);
                        ndtr_sum = ndtr_sum + Comp_RConc[i][j];
                    }
                    // wtpct is a fraction of one; multiplied by 100, it is compared with yields in
                    // percent.
                    double wtpct = myNewNormalizedLumps[i];
                    double ndtr_sum_adjust = 0.0;
                    // Shares are divided by ndtr_sum and weighted by cut mass yield, so
                    // ndtr_sum_adjust is the component's yield-weighted total in percent.
                    for (int j = 0; j < numCuts; j++)
                    {
                        if (arrMassYield[j] == 0.0)
                            continue;
                        Comp_RConc[i][j] = Comp_RConc[i][j] / ndtr_sum * arrMassYield[j];
                        ndtr_sum_adjust = ndtr_sum_adjust + Comp_RConc[i][j];
                    }
                    // When every weighted share vanishes, the component keeps its unscaled shares
                    // and gets no volume values.
                    if (ndtr_sum_adjust < 1.0E-40)
                        continue;
                    for (int j = 0; j < numCuts; j++)
                    {
                        // ratioNdtr = 100 × wtpct / ndtr_sum_adjust, capped at 1, keeps the
                        // component's mass over all cuts at or below its overall percent; for
                        // example, wtpct 0.01 with ndtr_sum_adjust 4 gives 0.25. Dividing by the
                        // cut yield then turns mass into concentration within the cut.
                        double ratioNdtr = wtpct / ndtr_sum_adjust * 100.0;
                        if (ratioNdtr > 1.0)
                            ratioNdtr = 1.0;
                        Comp_RConc[i][j] = Comp_RConc[i][j] * ratioNdtr;
                        if (arrMassYield[j] > 0)
                        {
                            Comp_RConc[i][j] = Comp_RConc[i][j] / arrMassYield[j];
                        }
                        Comp_Curve[i][j] = Comp_RConc[i][j] * arrDensity[j] / pure_SG[i];
                    }
                    // Handles a component that needs more mass than the capped spread gave.
                    // User-listed names fill whole cuts from a chosen start; others are scaled by
                    // the uncapped ratio, for example 2 when wtpct is 0.02 and ndtr_sum_adjust is
                    // 1.
                    if ((wtpct * 100) > ndtr_sum_adjust) //only check if user input less than 100%.
                    {
                        Boolean bExist = false;
                        // The name test here is a case-sensitive list lookup.
                        if (InputCompNameList.Contains(this.totCompNameList[i])) bExist = true;
                        if (bExist)
                        {
                            double remain_wtpct = wtpct * 100 - ndtr_sum_adjust;
                            double cumdist = 0.0;
                            double percentmax = 0.0;
                            int maxpctcut = 0;
                            int k = 0;
                            // Finds the first cut after cut 0 where the running sum of
                            // concentrations exceeds 0.5 and the cut's own value is zero. When no
                            // such cut exists, filling starts at cut 0.
                            for (k = 0; k < numCuts; k++)
                            {
                                cumdist = cumdist + Comp_RConc[i][k];
                                percentmax = cumdist - Comp_RConc[i][k];
                                if (cumdist > 0.5 && percentmax == cumdist && k != 0)
                                {
                                    maxpctcut = k; break;
                                }
                            }// find first cut beyond 50% for the component
                            // Sets whole cuts to concentration 1.0, subtracting their yields,
                            // until the remainder fits in a cut, which gets remainder / yield. For
                            // example, a remainder of 3 with yields 2 and 4 gives 1.0, then 1/4 =
                            // 0.25.
                            for (k = maxpctcut; k < numCuts; k++)
                            {
                                if ((arrMassYield[k] != 0) && (remain_wtpct / arrMassYield[k] < 1.0))
                                {
                                    Comp_RConc[i][k] = remain_wtpct / arrMassYield[k]; break;
                                }
                                else
                                {
                                    Comp_RConc[i][k] = 1.0;
                                    remain_wtpct -= arrMassYield[k];
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            //Calc compdistribution as usual
                            for (int k = 0; k < numCuts; k++)
                            {
                                // ratioNdtr exceeds 1 in this branch, so the shares grow to reach
                                // the component's percent.
                                double ratioNdtr = wtpct / ndtr_sum_adjust * 100.0;
                                Comp_RConc[i][k] = Comp_RConc[i][k] * ratioNdtr;
                            }
                        }// end of calc comp distribution as usual
                    }
                }
            } // end of first group of three loops.

            //joint all compwt column
            double sum_inputcomp;
            double kCompCon;
            int jmax;
            // Per-cut normalisation: sum_inputcomp totals all components and kCompCon totals
            // user-listed ones; factor1 scales listed components and factor2 the rest.
            for (int i = 0; i < numCuts; i++)
            {
                sum_inputcomp = 0.0; kCompCon = 0.0;
                Dictionary<string, int> userInputfor1cut = new Dictionary<string, int>();
                for (int j = 0; j < new_num_Comp; j++)
                {
                    sum_inputcomp += Comp_RConc[j][i];
                    for (int k = 0; k < InputCompNameList.Count(); k++)
                    {
                        // Here the match is case-insensitive through the upper-cased name.
                        // Dictionary.Add throws if two input names upper-case to the same text.
                        if (totCompNameList.Contains(InputCompNameList[k].ToUpperInvariant()) && j == totCompNameList.IndexOf(InputCompNameList[k].ToUpperInvariant()))
                        {
                            kCompCon += Comp_RConc[j][i];
                            userInputfor1cut.Add(InputCompNameList[k].ToUpperInvariant(), j);
                        }
                    }
                }
                double factor1 = 1.0;
                double factor2 = 1.0;
                // Both factors stay 1.0 for an empty cut.
                if (sum_inputcomp > 0.0)
                {
                    // If every component is listed, the listed ones are scaled to 1. If none are
                    // listed, all are scaled to 1. If the listed total is below 1, the listed
                    // values are kept and the rest fill 1 − kCompCon. If it is 1 or more, the rest
                    // are dropped and the listed ones are scaled to 1. For example, total 1.2 with
                    // 0.3 listed gives factor2 = 0.7 / 0.9.
                    if (sum_inputcomp == kCompCon)
                        factor1 = 1 / sum_inputcomp;
                    else if (kCompCon == 0)
                        factor2 = 1 / sum_inputcomp;
                    else if (kCompCon > 0 && kCompCon < 1.0)
                    {
                        double temp = sum_inputcomp - kCompCon;
                        factor2 = (1.0 - kCompCon) / (sum_inputcomp - kCompCon);
                        factor1 = 1.0;
                    }
                    else if (kCompCon >= 1.0)
                    {
                        factor2 = 0.0;
                        factor1 = 1 / kCompCon;
                    }
                }
                for (int j = 0; j < new_num_Comp; j++)
                {
                    // Membership of component j in this cut's input set decides which factor
                    // applies.
                    int jcs = -1;
                    for (int k = 0; k < userInputfor1cut.Count(); k++)
                    {
                        if (j == userInputfor1cut.ElementAt(k).Value)
                        {
                            jcs = j; break;
                        }
                    }
                    if (jcs > -1)
                        Comp_RConc[j][i] = factor1 * Comp_RConc[j][i];
                    else
                    {
                        Comp_RConc[j][i] = factor2 * Comp_RConc[j][i];
                    }
                }
            }

            //get lv% swt% and mol% for components
            for (int j = 0; j < numCuts; j++)
            {
                // Volume share per cut is concentration × cut density / component SG, normalised
                // to 1. Cuts whose total is at or below 1e-10 keep the raw products.
                double totalVol = 0.0;
                for (int i = 0; i < new_num_Comp; i++)
                {
                    Comp_Curve[i][j] = Comp_RConc[i][j] * arrDensity[j] / pure_SG[i];
                    totalVol = totalVol + Comp_Curve[i][j];
                }
                if (totalVol <= 1.0E-10) continue;
                for (int i = 0; i < new_num_Comp; i++)
                    Comp_Curve[i][j] = Comp_Curve[i][j] / totalVol;
            }

            //get mol % for components
            for (int j = 0; j < numCuts; j++)
            {
                // Mole shares are computed only where no positive value exists, so user mole
                // distributions survive. The computed share is (w / MW) / Σ(w / MW), and a cut
                // with zero total is skipped.
                double totalMol = 0.0;
                for (int i = 0; i < new_num_Comp; i++)
                {
                    totalMol = totalMol + Comp_RConc[i][j] / pure_MW[i];
                }
                if (totalMol == 0.0) continue;
                for (int i = 0; i < new_num_Comp; i++)
                {
                    if (Comp_MCurve[i][j] <= 0.0)
                        Comp_MCurve[i][j] = Comp_RConc[i][j] / (pure_MW[i] * totalMol);
                }
            }

            // Values below 1e-20, including negatives, are cleared in all three tables.
            for (int j = 0; j < numCuts; j++)
            {
                for (int i = 0; i < new_num_Comp; i++)
                {
                    if (Comp_RConc[i][j] < 1.0E-20) Comp_RConc[i][j] = 0.0;
                    if (Comp_Curve[i][j] < 1.0E-20) Comp_Curve[i][j] = 0.0;
                    if (Comp_MCurve[i][j] < 1.0E-20) Comp_MCurve[i][j] = 0.0;
                }
            }
            // above users input on lightends have been normalized.
            double sumlight = 0.0;
            // First-cut sums for each table, with values above 1.0 counting only their part above
            // 1.0. sumlightwt holds the volume sum and sumlightmolwt the mole sum; sumlightvol,
            // sumlightmol and sumlightmolvol later hold the share left for computed components.
            double sumlightwt = 0.0;
            double sumlightvol = 0.0;
            double sumlightmol = 0.0;
            double sumlightmolwt = 0.0;
            double sumlightmolvol = 0.0;
            for (int i = 0; i < new_num_Comp; i++)
            {
                sumlight += Comp_RConc[i][0];
                if (Comp_RConc[i][0] > 1.0) sumlight -= 1.0;
                sumlightwt += Comp_Curve[i][0];
                if (Comp_Curve[i][0] > 1.0) sumlightwt -= 1.0;
                sumlightmolwt += Comp_MCurve[i][0];
                if (Comp_MCurve[i][0] > 1.0) sumlightmolwt -= 1.0;
            }
            // If user first-cut mass values total more than 1.0, every component is divided by the
            // first-cut sum, using only the part above 1.0 for values that exceed it. Otherwise,
            // computed components are scaled to fill 1 − input total; for example, input 0.3 with
            // a computed sum of 0.5 gives a factor of 0.7 / 0.5 = 1.4.
            if (temp_sum_wt > 1.0)
            {
                for (int i = 0; i < new_num_Comp; i++)
                    if (Comp_RConc[i][0] > 1.0) Comp_RConc[i][0] = (Comp_RConc[i][0] - 1.0) / sumlight + 1;
                    else Comp_RConc[i][0] = Comp_RConc[i][0] / sumlight;
            }
            else
            {
                sumlight -= temp_sum_wt;
                sumlightvol = 1 - temp_sum_wt;
                if ((sumlight > 0) && (sumlightvol > 0))
                {
                    for (int i = 0; i < new_num_Comp; i++)
                    {
                        int jkph = -1;
                        // This name comparison is case-sensitive, unlike the upper-cased match
                        // made when the distributions were copied.
                        for (int j = 0; j < InputCompNameList.Count; j++)
                        {
                            if (distri_wt.Count() != InputCompNameList.Count())
                                continue;
                            if (InputCompNameList[j] == totCompNameList[i])
                            {
                                if (distri_wt[j] != null)
                                {
                                    jkph = i;
                                    break;
                                }
                                else
                                    break;

                            }
                        } // end of k, compare foreach inputList are in totCompName 
                        if (jkph > -1) continue;
                        Comp_RConc[i][0] = Comp_RConc[i][0] / sumlight * sumlightvol;
                    }
                }
            }
            // The same first-cut treatment for the volume table, using the volume input total.
            if (temp_sum_vol > 1.0)
            {
                for (int i = 0; i < new_num_Comp; i++)
                    if (Comp_Curve[i][0] > 1.0) Comp_Curve[i][0] = (Comp_Curve[i][0] - 1.0) / sumlightwt + 1;
                    else Comp_Curve[i][0] = Comp_Curve[i][0] / sumlightwt;
            }
            else
            {
                sumlightwt -= temp_sum_vol;
                sumlightmol = 1 - temp_sum_vol;
                if ((sumlightwt > 0) && (sumlightmol > 0))
                {
                    for (int i = 0; i < new_num_Comp; i++)
                    {
                        int jkph = -1;
                        for (int j = 0; j < InputCompNameList.Count; j++)
                        {
                            if (distri_vol.Count() != InputCompNameList.Count())
                                continue;
                            if (InputCompNameList[j] == totCompNameList[i])
                            {
                                if (distri_vol[j] != null)
                                {
                                    jkph = i;
                                    break;
                                }
                                else
                                    break;

                            }
                        } // end of k, compare foreach inputList are in totCompName 
                        if (jkph > -1) continue;
                        Comp_Curve[i][0] = Comp_Curve[i][0] / sumlightwt * sumlightmol;
                    }
                }
            }
            // The same first-cut treatment for the mole table, using the mole input total.
            if (tempwt_pctsum > 1.0)
            {
                for (int i = 0; i < new_num_Comp; i++)
                    if (Comp_MCurve[i][0] > 1.0) Comp_MCurve[i][0] = (Comp_MCurve[i][0] - 1.0) / sumlightmolwt + 1;
                    else Comp_MCurve[i][0] = Comp_MCurve[i][0] / sumlightmolwt;
            }
            else
            {
                sumlightmolwt -= tempwt_pctsum;
                sumlightmolvol = 1 - tempwt_pctsum;
                if ((sumlightmolwt > 0) && (sumlightmolvol > 0))
                {
                    for (int i = 0; i < new_num_Comp; i++)
                    {
                        int jkph = -1;
                        for (int j = 0; j < InputCompNameList.Count; j++)
                        {
                            if (distri_mol.Count() != InputCompNameList.Count())
                                continue;
                            if (InputCompNameList[j] == totCompNameList[i])
                            {
                                if (distri_mol[j] != null)
                                {
                                    jkph = i;
                                    break;
                                }
                                else
                                    break;

                            }
                        } // end of k, compare foreach inputList are in totCompName 
                        if (jkph > -1) continue;
                        Comp_MCurve[i][0] = Comp_MCurve[i][0] / sumlightmolwt * sumlightmolvol;
                    }
                }
            }
            // From first-cut mass values, the mole fraction is x = (w / MW) / Σ(w / MW), the
            // mixture MW is Σ x·MW, and the gravity is Σ x·MW / Σ x·MW / SG. For example, x = 0.5
            // and 0.5 with MW 80 and 100 and SG 0.7 and 0.8 give MW 90 and SG 0.752.
            double totalMW = 0.0;
            double temMol_wt = 0.0;
            double totalMW_i = 0.0;
            double temAMaxBP = 0.0;
            for (int i = 0; i < new_num_Comp; i++)
            {
                totalMW_i = totalMW_i + Comp_RConc[i][0] / pure_MW[i];
            }
            if (totalMW_i > 0.0)
            {
                double[] mol_wt = new double[new_num_Comp];
                double sumMolMW = 0.0;
                for (int i = 0; i < new_num_Comp; i++)
                {
                    mol_wt[i] = Comp_RConc[i][0] / pure_MW[i] / totalMW_i;
                }
                for (int i = 0; i < new_num_Comp; i++)
                {
                    temMol_wt = temMol_wt + mol_wt[i] * (pure_MW[i] / pure_SG[i]);
                    sumMolMW = sumMolMW + mol_wt[i] * pure_MW[i];
                    totalMW = totalMW + Comp_RConc[i][0];
                }
                temAMaxBP = sumMolMW / temMol_wt;
                // Cut 0 density and molecular weight are overwritten only where those columns
                // exist.
                if (arrDensityIndex > -1)
                    assay.MicroCuts[0, arrDensityIndex].SetValueInUnits(temAMaxBP, unitSG_H2Onbs);
                if (arrMWIndex > -1)
                    assay.MicroCuts[0, arrMWIndex].SetValueInUnits(sumMolMW, null);
                sumMolMW = 0.0;
                temMol_wt = 0.0;
                for (int i = 0; i < new_num_Comp; i++)
                {
                    sumMolMW = sumMolMW + Comp_RConc[i][0];
                    temMol_wt = temMol_wt + Comp_RConc[i][0] / pure_SG[i];
                }
                temAMaxBP = sumMolMW / temMol_wt;
            }

            // The final writes, in order: mole yields for micro-cuts, one column per component,
            // the summed group columns, and then a dump of the micro-cut table.
            pcw.CalculateCutYieldByMolForMicroCut(assay);
            pcw.PopulateGCComp(assay, totCompNameList, Comp_RConc, Comp_Curve, Comp_MCurve);
            PopulateGCLump(assay, totCompNameList, Comp_RConc, Comp_Curve, Comp_MCurve);
            pcw.DumpMicroCuts(assay, false, "3");
        }

        /// <summary>
        /// Appends to GCDistribution.txt in the working directory one line per row of dist: "comp",
        /// the row index, the name at that index in totCompNameList, and then each value. dist must
        /// have no more rows than totCompNameList.
        /// </summary>
        private void WriteOutGCDistribution(double[][] dist)
        {
            TextWriter tw = new System.IO.StreamWriter("GCDistribution.txt", true);
            for (int j = 0; j < dist.Count(); j++)
            {
                string s = "comp" + j.ToString() + " " + this.totCompNameList[j] + " ";
                for (int i = 0; i < dist[j].Count(); i++)
                {
                    s = s + dist[j][i].ToString() + " ";
                }
                tw.WriteLine(s);
            }
            tw.Close();
        }

        /// <summary>
        /// Copies the TBP temperatures and fractions into stack buffers and has the wrapper
        /// interpolate a composition at each of the 29 carbon boiling points, storing the results
        /// in myCarbonComp. TBParr must already be filled.
        /// </summary>
        private unsafe void GC_Blend_GetCompFromTBP()
        {
            PropCalculatorWrapper pcw = new PropCalculatorWrapper();
            double* ttt = stackalloc double[theNumTBP];
            double* yyy = stackalloc double[theNumTBP];
            double* xxx = stackalloc double[theNumCarbonNBP];
            for (int i = 0; i < theNumTBP; i++)
            {
                ttt[i] = TBParr[i];
                yyy[i] = theTBPComp[i];
            }
            for (int i = 0; i < theNumCarbonNBP; i++)
            {
                xxx[i] = theCarbonNBP[i];
            }
            double* x = stackalloc double[theNumCarbonNBP];
            pcw.PC_Blend_GetCompFromTBP(ttt, yyy, theNumTBP, xxx, x, theNumCarbonNBP);
            for (int i = 0; i < theNumCarbonNBP; i++)
            {
                myCarbonComp[i] = x[i];
            }
        }

        /// <summary>
        /// Reads paraffin, naphthene and aromatic volume percents for ten fixed windows and
        /// rewrites myCarbonComp. The leading pair is re-split with window 0, and each later triple
        /// with windows 1 to 9.
        /// </summary>
        private void GetCarbonLumpCompFromPNA(IAfamAssay assay)
        {
            IAfamCutDescription cut = assay.CreateCut();
            IAfamPropertyInstance Distribution = assay.CreatePropertyInstance("ParaffinsByVol");
            IAfamPropertyInstance Distribution1 = assay.CreatePropertyInstance("NaphthenesByVol");
            IAfamPropertyInstance Distribution2 = assay.CreatePropertyInstance("AromByVol");

            int NoCut = 10;
            double[] LoTempCut = {28.0, 50.0, 85.0, 115.0, 145.0, 165.0, 185.0,
                215.0, 235.0, 250.0 };
            double[] HiTempCut = {50.0, 85.0, 115.0, 145.0, 165.0, 185.0,
                215.0, 235.0, 250.0, 270.0 };
            double[] p = new double[NoCut];
            double[] n = new double[NoCut];
            double[] a = new double[NoCut];

            for (int i = 0; i < NoCut; i++)
            {
                // These bounds are set through ValueSI, whereas the constructor's cut sets its
                // bounds in C.
                cut.LowerTemperature.ValueSI = LoTempCut[i];
                cut.UpperTemperature.ValueSI = HiTempCut[i];
                p[i] = this._pcw.ReCutProperty(assay, Distribution, cut);
                n[i] = this._pcw.ReCutProperty(assay, Distribution1, cut);
                a[i] = this._pcw.ReCutProperty(assay, Distribution2, cut);
            }
            // Slots 0 and 1 are pooled, then slot 0 gets the paraffin share and slot 1 the
            // naphthene plus aromatic share; for example, a pool of 0.04 with P = 75 and N + A =
            // 25 gives 0.03 and 0.01.
            double sumPAC5 = myCarbonComp[0] + myCarbonComp[1];
            myCarbonComp[0] = sumPAC5 * (p[0]) / 100.0;
            myCarbonComp[1] = sumPAC5 * (n[0] + a[0]) / 100.0;
            // The clone keeps the pre-split values, because each of the three loops overwrites one
            // member of a triple while the others still need the original sum.
            double[] origCarbonComp = (double[])myCarbonComp.Clone();
            // The triple starting at slot 2 + 3g, for g = 0 to 8, uses window g + 1. Its paraffin
            // slot is rewritten here and the next two loops handle the naphthene and aromatic
            // slots; for example, original values 0.02, 0.03 and 0.05 with P 50, N 30 and A 20
            // give 0.05, 0.03 and 0.02.
            for (int i = 2; i < theNumCarbonNBP; i += 3)
            {
                double sumC6 = origCarbonComp[i] + origCarbonComp[i + 1] +
                    origCarbonComp[i + 2];
                myCarbonComp[i] = sumC6 * (p[1 + (i - 2) / 3]) / 100.0;
            }
            for (int i = 3; i < theNumCarbonNBP; i += 3)
            {
                double sumC6 = origCarbonComp[i - 1] + origCarbonComp[i] + origCarbonComp[i + 1];
                myCarbonComp[i] = sumC6 * (n[1 + (i - 3) / 3]) / 100.0;
            }
            for (int i = 4; i < theNumCarbonNBP; i += 3)
            {
                double sumC6 = origCarbonComp[i - 2] + origCarbonComp[i - 1] + origCarbonComp[i];
                myCarbonComp[i] = sumC6 * (a[1 + (i - 4) / 3]) / 100.0;
            }

        }

        /// <summary>
        /// Sets the start multipliers to 1.0, the bulk PNA to FEMPTY and the light ends to zero,
        /// and builds CompList. Dictionary.Add throws on a repeated key, so a second call on the
        /// same instance throws.
        /// </summary>
        private void initialize()
        {
            for (int i = 0; i < 2; i++)
                myIndepVars[i] = 1.0;
            bvPbyvol = FEMPTY;
            bvNbyvol = FEMPTY;
            bvAbyvol = FEMPTY;
            for (int i = 0; i < AfamCalculateNaphthaGCcomponents.numLightEnds; i++)
                myLightEnds[i] = 0;
            for (int i = 0; i < AfamCalculateNaphthaGCcomponents.num_purecomp; i++)
            {
                CompList.Add(AfamCalculateNaphthaGCcomponents.purecomp[i].ToUpperInvariant(), i);
            }
        }

        /// <summary>
        /// Damped Newton iteration through the wrapper. Each of up to 30 passes evaluates the
        /// residuals, stops once their squared sum is below 1e-10, builds the Jacobian, gets a step
        /// and subtracts it. The residuals are read from objFunc, which only ObjFunction writes, so
        /// the loop depends on PC_ComputeRHS invoking the registered objective callback.
        /// </summary>
        private unsafe void solve(int numIndepVars)
        {
            int numVars = numIndepVars;
            PropCalculatorWrapper pcw = new PropCalculatorWrapper();
            if (numIndepVars > 0 && numVars > 0)
            {
                double[] newIndepVars = new double[numVars];
                double[] newdelta = new double[numVars];
                double[][] StepJacob = new double[numIndepVars][];
                double[] StepRHS = new double[numIndepVars];
                // Unmanaged buffers for current values, residuals and step, handed to the wrapper
                // by pointer.
                double* vals2 = stackalloc double[numIndepVars];
                double* delta2 = stackalloc double[numIndepVars];
                double* indepdelta = stackalloc double[numIndepVars];
                for (int i = 0; i < numIndepVars; i++)
                    StepJacob[i] = new double[numIndepVars];


                for (int i = 0; i < numIndepVars; i++)
                {
                    vals2[i] = myIndepVars[i];
                }
                // The solver starts from myIndepVars, both 1.0 after initialize.
                pcw.PC_InitializeNRsolver(numIndepVars, numVars, vals2, delta2);

                NewIndepVars callback1 = new NewIndepVars(this.NewIndepVars);
                ObjectiveFunction callback3 = new ObjectiveFunction(ObjFunction);

                // The GCHandles keep both delegates reachable while the wrapper holds them; they
                // are freed only after the loop ends.
                var handle1 = GCHandle.Alloc(callback1);
                var handle3 = GCHandle.Alloc(callback3);

                pcw.PC_SetCallbacks(callback1, callback3);
                double minErr = 1.0E-5;
                int maxIter = 30;

                for (int i = 0; i < maxIter; i++)
                {
                    // On failure, two message boxes are shown and the pass continues with whatever
                    // objFunc holds. The messages read indices 0 and 1, so at least two unknowns
                    // are assumed.
                    try
                    {
                        pcw.PC_ComputeRHS(vals2, delta2);
                    }
                    catch (Exception ex)
                    {
                        string wrapper = "Wrapper.PC_ComputeRHS";
                        string eassayname = this.assayname;
                        string info1 = string.Format("  {0:F6}", vals2[0]) + string.Format("  {0:F6}", vals2[1]);
                        string info2 = string.Format("  {0:F6}", delta2[0])
                            + string.Format("  {0:F6}", delta2[1]);
                        MessageBox.Show(wrapper + "\n" + eassayname + "\n" + info1 + "\n" + info2);
                        MessageBox.Show(ex.StackTrace + "\n Message:" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                    }

                    double vsum = 0;
                    for (int j = 0; j < numIndepVars; j++)
                    {
                        vsum += Math.Pow(objFunc[j], 2);
                    }
                    // A tolerance of 1e-5 on the residual norm, compared as squares.
                    if (vsum < Math.Pow(minErr, 2))
                        break;

                    // Each Jacobian row is pinned and its address stored in a pointer array, so
                    // the wrapper receives a double** of rows; the pins are released right after
                    // the call.
                    fixed (double* bb0 = &StepJacob[0][0])
                    {
                        double*[] pointerarray7 = new double*[StepJacob.Length];
                        GCHandle[] pins7 = new GCHandle[StepJacob.Length];
                        for (int j = 0; j < StepJacob.Length; j++)
                        {
                            pins7[j] = GCHandle.Alloc(StepJacob[j], GCHandleType.Pinned);
                            pointerarray7[j] = (double*)pins7[j].AddrOfPinnedObject().ToPointer();
                        }

                        fixed (double** b2 = &pointerarray7[0])
                        {
                            try
                            {
                                pcw.PC_ComputeJacobian(vals2, b2);
                            }
                            catch (Exception ex)
                            {
                                string wrapper = "Wrapper.PC_ComputeJacobian";
                                string eassayname = this.assayname;
                                string info1 = string.Format("  {0:F6}", vals2[0]) + string.Format("  {0:F6}", vals2[1]);
                                string info2 = string.Format("  {0:F6}", b2[0][0])
                                    + string.Format("  {0:F6}", b2[0][1])
                                    + string.Format("  {0:F6}", b2[1][0])
                                    + string.Format("  {0:F6}", b2[1][1]);
                                MessageBox.Show(wrapper + "\n" + eassayname + "\n" + info1 + "\n" + info2);
                                MessageBox.Show(ex.StackTrace + "\n Message:" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                            }

                        }
                        for (int j = 0; j < pins7.Length; j++)
                            pins7[j].Free();
                    }

                    // Same row pinning for computing the step from the Jacobian and the residuals.
                    fixed (double* bb = &StepJacob[0][0])
                    {
                        double*[] pointerarray6 = new double*[StepJacob.Length];
                        GCHandle[] pins6 = new GCHandle[StepJacob.Length];
                        for (int j = 0; j < StepJacob.Length; j++)
                        {
                            pins6[j] = GCHandle.Alloc(StepJacob[j], GCHandleType.Pinned);
                            pointerarray6[j] = (double*)pins6[j].AddrOfPinnedObject().ToPointer();
                        }

                        fixed (double** b1 = &pointerarray6[0])
                        {
                            try
                            {
                                pcw.PC_ComputeNewDelta(b1, delta2, indepdelta);
                                // Step damping: if Σ|step| exceeds max(Σ|values|, 1), the step is
                                // scaled down to that size. For example, values (1, 1) with step
                                // (3, 1) give a limit of 2 and a factor of 0.5, so the step
                                // becomes (1.5, 0.5).
                                double vsumnew = 0;
                                double vdeltanew = 0;
                                for (int j = 0; j < numIndepVars; j++)
                                {
                                    vsumnew += Math.Abs(vals2[j]);
                                    vdeltanew += Math.Abs(indepdelta[j]);
                                }
                                vsumnew = Math.Max(vsumnew, 1);

                                if (vdeltanew > vsumnew)
                                {
                                    double ggg = vsumnew / vdeltanew;
                                    for (int j = 0; j < numIndepVars; j++)
                                        indepdelta[j] *= ggg;
                                }
                            }
                            catch (Exception ex)
                            {
                                string wrapper = "Wrapper.PC_ComputeNewDelta";
                                string eassayname = this.assayname;
                                string info1 = string.Format("  {0:F6}", b1[0][0])
                                + string.Format("  {0:F6}", b1[0][1])
                                + string.Format("  {0:F6}", b1[1][0])
                                + string.Format("  {0:F6}", b1[1][1]);
                                string info2 = string.Format("  {0:F6}", delta2[0])
                                + string.Format("  {0:F6}", delta2[1]);
                                string info3 = string.Format("  {0:F6}", indepdelta[0])
                                + string.Format("  {0:F6}", indepdelta[1]);
                                MessageBox.Show(wrapper + "\n" + eassayname + "\n" + info1 + "\n" + info2 + "\n" + info3);
                                MessageBox.Show(ex.StackTrace + "\n Message:" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                            }

                        }
                        for (int j = 0; j < pins6.Length; j++)
                            pins6[j].Free();

                    }
                    // The new values are old minus step, stored both in myIndepVars and in the
                    // buffer for the next pass.
                    for (int j = 0; j < numIndepVars; j++)
                    {
                        myIndepVars[j] = vals2[j] - indepdelta[j];
                        vals2[j] = myIndepVars[j];
                    }
                } // end for (int i = 0; i < maxIter; i++)

                handle1.Free();
                handle3.Free();



            }
        }

        /// <summary>
        /// Callback that stores absolute values of the first two entries, so the multipliers
        /// ObjFunction applies are never negative.
        /// </summary>
        public unsafe void NewIndepVars(double* vals)
        {
            for (int i = 0; i < 2; i++)
            {
                myIndepVars[i] = (Math.Abs(vals[i]));
            }
        }

        /// <summary>
        /// Objective callback. It scales aromatic slots by myIndepVars[0] and naphthene slots by
        /// myIndepVars[1], leaves paraffin slots fixed, normalises to 1, and returns the aromatic
        /// and naphthene volume mismatches against the bulk values. It also rebuilds
        /// myNormalizedLumps each time, and the constructor uses the lumps from the last call.
        /// </summary>
        private unsafe void ObjFunction(double* vals)
        {
            for (int i = 0; i < 2; i++)
                objFunc[i] = AfamCalculateNaphthaGCcomponents.FEMPTY;

            double sumcarbon = 0.0;
            double[] newCarbonComp = new double[theNumCarbonNBP];

            // Slot 1 and slots 3, 6, … count as naphthenes; slots 4, 7, … as aromatics; and slots
            // 0, 2, 5, … as paraffins, matching the split in GetCarbonLumpCompFromPNA.
            newCarbonComp[0] = myCarbonComp[0];
            newCarbonComp[1] = myCarbonComp[1] * myIndepVars[1];
            for (int i = 2; i < theNumCarbonNBP; i += 3)
            {
                newCarbonComp[i] = myCarbonComp[i];
            }
            for (int i = 3; i < theNumCarbonNBP; i += 3)
            {
                newCarbonComp[i] = myCarbonComp[i] * myIndepVars[1];
            }
            for (int i = 4; i < theNumCarbonNBP; i += 3)
            {
                newCarbonComp[i] = myCarbonComp[i] * myIndepVars[0];
            }
            for (int i = 0; i < theNumCarbonNBP; i++)
            {
                sumcarbon = sumcarbon + newCarbonComp[i];
            }
            // An all-zero composition returns early, leaving objFunc at FEMPTY, vals unchanged and
            // the lumps from the previous call in place.
            if (sumcarbon < 1.0E-10) return;

            for (int i = 0; i < theNumCarbonNBP; i++)
                newCarbonComp[i] = newCarbonComp[i] / sumcarbon;

            // Residual = bulk percent − 100 × the group's normalised sum; for example, bulk
            // aromatics of 20 with aromatic slots summing to 0.18 give 2.
            objFunc[0] = bvAbyvol - 100.0 * (newCarbonComp[4] + newCarbonComp[7] + newCarbonComp[10]
                + newCarbonComp[13] + newCarbonComp[16] + newCarbonComp[19]
                + newCarbonComp[22] + newCarbonComp[25] + newCarbonComp[28]);

            objFunc[1] = bvNbyvol - 100.0 * (newCarbonComp[1] + newCarbonComp[3] + newCarbonComp[6]
                + newCarbonComp[9] + newCarbonComp[12] + newCarbonComp[15]
                + newCarbonComp[18] + newCarbonComp[21] + newCarbonComp[24]
                + newCarbonComp[27]);
            {
                // The residuals are also written through the pointer for the wrapper.
                vals[0] = this.objFunc[0];
                vals[1] = this.objFunc[1];

            }
            // Slots 0 to 9 are cleared here; positive light ends restore them further down.
            this.myNormalizedLumps[0] = 0.0;
            this.myNormalizedLumps[1] = 0.0;
            this.myNormalizedLumps[2] = 0.0;
            this.myNormalizedLumps[3] = 0.0;
            this.myNormalizedLumps[4] = 0.0;
            this.myNormalizedLumps[5] = 0.0;
            this.myNormalizedLumps[6] = 0.0;
            this.myNormalizedLumps[7] = 0.0;
            this.myNormalizedLumps[8] = 0.0;
            myNormalizedLumps[9] = 0.0;
            // Without pentane input, slot 0 of the composition is split by ratios 0 and 1 into
            // lumps 10 and 11, and composition slot 1 goes to lump 14; with pentane input those
            // lumps are zero.
            if (!this.bHasC5Input)
            {
                myNormalizedLumps[10] = newCarbonComp[0] * myFeedRatios[0];
                myNormalizedLumps[11] = newCarbonComp[0] * myFeedRatios[1];
                myNormalizedLumps[14] = newCarbonComp[1];
            }
            else
            {
                myNormalizedLumps[10] = 0;
                myNormalizedLumps[11] = 0;
                myNormalizedLumps[12] = 0;
                myNormalizedLumps[14] = 0;
            }
            myNormalizedLumps[13] = 0.0;
            // Composition slot 2 is split by ratios 2 to 5, and lump 21 gets the remainder. For
            // example, 0.1 with ratios 0.2, 0.026, 0.183 and 0.168 gives 0.02, 0.0026, 0.0183,
            // 0.0168 and 0.0423.
            myNormalizedLumps[15] = newCarbonComp[2] * myFeedRatios[2];
            myNormalizedLumps[16] = newCarbonComp[2] * myFeedRatios[3];
            myNormalizedLumps[17] = 0.0;
            myNormalizedLumps[18] = newCarbonComp[2] * myFeedRatios[4];
            myNormalizedLumps[19] = newCarbonComp[2] * myFeedRatios[5];
            myNormalizedLumps[20] = 0.0;
            double apc3 = newCarbonComp[2] - myNormalizedLumps[15] - myNormalizedLumps[16] -
                myNormalizedLumps[18] - myNormalizedLumps[19];
            // The remainder uses Math.Abs, so ratios summing above 1 produce a positive leftover
            // rather than a negative one; the same holds for lumps 34, 40 and 42.
            myNormalizedLumps[21] = System.Math.Abs(apc3);
            myNormalizedLumps[22] = 0.0;
            // Composition slot 3 is split between lumps 23 and 25 by ratio 6, and slot 4 goes
            // whole to lump 24.
            myNormalizedLumps[23] = newCarbonComp[3] * myFeedRatios[6];
            myNormalizedLumps[24] = newCarbonComp[4];
            myNormalizedLumps[25] = newCarbonComp[3] * (1.0 - myFeedRatios[6]);
            // Composition slot 5 is split among six lumps by ratios 7, 8, 9, 12, 13 and 14, with
            // the remainder in lump 34.
            myNormalizedLumps[26] = newCarbonComp[5] * myFeedRatios[7];
            myNormalizedLumps[27] = newCarbonComp[5] * myFeedRatios[8];
            myNormalizedLumps[28] = newCarbonComp[5] * myFeedRatios[9];
            myNormalizedLumps[29] = 0.0;
            myNormalizedLumps[30] = newCarbonComp[5] * myFeedRatios[12];
            myNormalizedLumps[31] = newCarbonComp[5] * myFeedRatios[13];
            myNormalizedLumps[32] = newCarbonComp[5] * myFeedRatios[14];
            myNormalizedLumps[33] = 0.0;
            double apc9 = newCarbonComp[5] - myNormalizedLumps[26] - myNormalizedLumps[27] -
                myNormalizedLumps[28] - myNormalizedLumps[30] -
                myNormalizedLumps[31] - myNormalizedLumps[32];
            myNormalizedLumps[34] = System.Math.Abs(apc9);
            myNormalizedLumps[35] = 0.0;
            // Composition slot 6 is split by ratios 15 and 16 into lumps 36 and 37, with the rest
            // in lump 40; slot 7 goes whole to lump 39.
            myNormalizedLumps[36] = newCarbonComp[6] * myFeedRatios[15];
            myNormalizedLumps[37] = newCarbonComp[6] * myFeedRatios[16];
            myNormalizedLumps[38] = 0.0;
            myNormalizedLumps[39] = newCarbonComp[7];
            myNormalizedLumps[40] = System.Math.Abs(newCarbonComp[6]
                - myNormalizedLumps[36] - myNormalizedLumps[37]);
            // Composition slot 8 goes to lump 41 by ratio 18 and lump 44 by ratio 17, with the
            // rest in lump 42.
            myNormalizedLumps[41] = newCarbonComp[8] * myFeedRatios[18];
            myNormalizedLumps[42] = System.Math.Abs(newCarbonComp[8] *
                (1 - myFeedRatios[18] - myFeedRatios[17]));
            myNormalizedLumps[43] = 0.0;
            myNormalizedLumps[44] = newCarbonComp[8] * myFeedRatios[17];
            // Composition slot 9 is split by ratio 19 between lumps 45 and 51; slot 10 is shared
            // equally by lumps 46 to 49.
            myNormalizedLumps[45] = newCarbonComp[9] * myFeedRatios[19];
            myNormalizedLumps[46] = newCarbonComp[10] / 4.0;
            myNormalizedLumps[47] = newCarbonComp[10] / 4.0;
            myNormalizedLumps[48] = newCarbonComp[10] / 4.0;
            myNormalizedLumps[49] = newCarbonComp[10] / 4.0;
            myNormalizedLumps[50] = 0.0;
            myNormalizedLumps[51] = newCarbonComp[9] * (1.0 - myFeedRatios[19]);
            // From composition slot 11 onward, each naphthene or paraffin slot is split by one
            // ratio r into r and 1 − r, and aromatic slots go whole. Slots 20 to 28 map one to one
            // onto lumps 67 to 75, and lumps 76 and 77 are zero.
            myNormalizedLumps[52] = newCarbonComp[11] * myFeedRatios[20];
            myNormalizedLumps[53] = newCarbonComp[11] * (1.0 - myFeedRatios[20]);
            myNormalizedLumps[54] = newCarbonComp[12] * myFeedRatios[21];
            myNormalizedLumps[55] = newCarbonComp[13];
            myNormalizedLumps[56] = newCarbonComp[12] * (1.0 - myFeedRatios[21]);
            myNormalizedLumps[57] = newCarbonComp[14] * myFeedRatios[22];
            myNormalizedLumps[58] = newCarbonComp[14] * (1.0 - myFeedRatios[22]);
            myNormalizedLumps[59] = newCarbonComp[15] * myFeedRatios[23];
            myNormalizedLumps[60] = newCarbonComp[16];
            myNormalizedLumps[61] = newCarbonComp[15] * (1.0 - myFeedRatios[23]);
            myNormalizedLumps[62] = newCarbonComp[17] * myFeedRatios[24];
            myNormalizedLumps[63] = newCarbonComp[17] * (1.0 - myFeedRatios[24]);
            myNormalizedLumps[64] = newCarbonComp[18] * myFeedRatios[25];
            myNormalizedLumps[65] = newCarbonComp[19];
            myNormalizedLumps[66] = newCarbonComp[18] * (1.0 - myFeedRatios[25]);
            myNormalizedLumps[67] = newCarbonComp[20];
            myNormalizedLumps[68] = newCarbonComp[21];
            myNormalizedLumps[69] = newCarbonComp[22];
            myNormalizedLumps[70] = newCarbonComp[23];
            myNormalizedLumps[71] = newCarbonComp[24];
            myNormalizedLumps[72] = newCarbonComp[25];
            myNormalizedLumps[73] = newCarbonComp[26];
            myNormalizedLumps[74] = newCarbonComp[27];
            myNormalizedLumps[75] = newCarbonComp[28];
            myNormalizedLumps[76] = 0.0;
            myNormalizedLumps[77] = 0.0;
            double sumTotalNormCompon = 0.0;
            // Negative lumps are clamped to 0 and left out of the sum.
            for (int i = 0; i < num_purecomp; ++i)
            {
                if (myNormalizedLumps[i] < 0.0)
                {
                    myNormalizedLumps[i] = 0.0;
                }
                else
                {

                    sumTotalNormCompon += myNormalizedLumps[i];

                }
            }

            double tempSum = 0;
            int numLightEnds1 = AfamCalculateNaphthaGCcomponents.numLightEnds;
            // With pentane input all 15 light-end slots are considered; otherwise only the first
            // 10. A positive light end replaces the computed lump and adds to tempSum.
            if (!bHasC5Input) numLightEnds1 -= 5;
            for (int i = 0; i < numLightEnds1; i++)
            {
                if (myLightEnds[i] > 0.0)
                {
                    myNormalizedLumps[i] = myLightEnds[i];
                    tempSum += myLightEnds[i];
                }
            }

            // Lumps from numLightEnds1 upward are scaled to total 1 − tempSum relative to the
            // computed sum; light-end slots below that index keep their values. For example, light
            // ends of 0.05 with a computed sum of 0.8 multiply each heavier lump by 0.95 / 0.8.
            if (sumTotalNormCompon > 1.0E-10)
            {
                for (int i = numLightEnds1; i < num_purecomp; ++i)
                {
                    myNormalizedLumps[i] /= sumTotalNormCompon;
                    myNormalizedLumps[i] *= (1.0 - tempSum);
                }
            }
        }

        #region Blend
        /// <summary>
        /// Builds the blend's composition columns from its sub-assays. For every component named in
        /// any sub-assay's MassComposition column, per-cut amounts are summed as sub value × blend
        /// fraction × sub cut yield, then divided by the blend's own cut yield. If any sub-assay
        /// lacks one of the three composition kinds, the method returns false before anything is
        /// written.
        /// </summary>
        private bool BlendPureComponentCalc(IAfamAssay assay)
        {
            try
            {
                var blendAssay = (IAfamBlend)assay;
                if (blendAssay == null) return false;

                //get pure component input
                List<double> comp_SG = new List<double>();
                List<double> comp_MW = new List<double>();
                List<string> InputCompNameList = new List<string>();
                
                int sub_size = blendAssay.Assays.Count();
                double cSG = FEMPTY;
                double cMW = FEMPTY;

                // Each sub-assay's bulk gravity and molecular weight convert the blend fractions
                // between mass, volume and mole.
                for (int i = 0; i < sub_size; ++i)
                {
                    IAfamAssay assayBlend = blendAssay.Assays.ElementAt(i);
                    IAfamPropertyInstance propSG = assayBlend.CreatePropertyInstance("StdLiquidDensity");
                    IAfamPropertyValue theprop = assayBlend.BulkProperty(propSG);
                    if (theprop != null && theprop.VType != AfamValueType.vtEmpty)
                    {
                        cSG = theprop.ValueInDefaultUnits;
                    }
                    comp_SG.Add(cSG);

                    IAfamPropertyInstance propMW = assayBlend.CreatePropertyInstance("MolecularWeight");
                    IAfamPropertyValue theprop2 = assayBlend.BulkProperty(propMW);
                    if (theprop2 != null && theprop2.VType != AfamValueType.vtEmpty)
                    {
                        cMW = theprop2.ValueInDefaultUnits;
                    }
                    comp_MW.Add(cMW);

                    // The union of parameter strings across sub-assays, in first-seen order, fixes
                    // the component rows.
                    IEnumerable<IAfamPropertyInstance> userCompInput = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                    foreach( IAfamPropertyInstance pureCompPro in userCompInput)
                    {
                        string pureCompName = pureCompPro.Parameter.StringValue;
                        if (!InputCompNameList.Contains(pureCompName))
                            InputCompNameList.Add(pureCompName);
                    }
                }

                double[] fwt = new double[sub_size];
                double[] fvol = new double[sub_size];
                double[] fmol = new double[sub_size];
                
                // By weight: vol = (w / SG) / Σ(w / SG) and mol = (w / MW) / Σ(w / MW). For
                // example, w = 0.5 and 0.5 with SG 0.7 and 0.8 give volume fractions 0.533 and
                // 0.467.
                if (blendAssay.IsByWeight)
                {
                    double sum_1 = 0.0;
                    double sum_2 = 0.0;
                    for (int i = 0; i < sub_size; ++i)
                    {
                        fwt[i] = blendAssay.Fractions[i];
                        sum_1 += fwt[i] / comp_SG[i];
                        sum_2 += fwt[i] / comp_MW[i];
                    }
                    for (int i = 0; i < sub_size; ++i)
                    {
                        fvol[i] = fwt[i] / (comp_SG[i] * sum_1);
                        fmol[i] = fwt[i] / (comp_MW[i] * sum_2);
                    }
                }
                else
                {
                    // By volume: mass = v × SG / Σ(v × SG), then mole is derived from mass as
                    // above.
                    double sum_1 = 0.0;
                    double sum_2 = 0.0;
                    for (int i = 0; i < sub_size; ++i)
                    {
                        fvol[i] = blendAssay.Fractions[i];
                        sum_1 += fvol[i] * comp_SG[i];
                    }
                    for (int i = 0; i < sub_size; ++i)
                    {
                        fwt[i] = fvol[i] * comp_SG[i] / sum_1;
                        sum_2 += fwt[i] / comp_MW[i];
                    }
                    for (int i = 0; i < sub_size; ++i)
                    {
                        fmol[i] = fwt[i] / (comp_MW[i] * sum_2);
                    }
                }
                //union user input name list
                int new_size = InputCompNameList.Count;

                //cut
                int numOfCuts = assay.MicroCuts.Cuts.Cuts.Count();
                // Accumulators per component and blend cut. The yield arrays are sized from the
                // blend's cut count and reused for each sub-assay, so no sub-assay may have more
                // cuts than the blend.
                double[][] conct = new double[new_size][];
                double[][] conctvol = new double[new_size][];
                double[][] conctmol = new double[new_size][];
                double[] arrMassYield = new double[numOfCuts];
                double[] arrVolYield = new double[numOfCuts];
                double[] arrMolYield = new double[numOfCuts];
                for (int i = 0; i < new_size; ++i)
                {
                    conct[i] = new double[numOfCuts];
                    conctvol[i] = new double[numOfCuts];
                    conctmol[i] = new double[numOfCuts];
                    for (int j = 0; j < numOfCuts; ++j)
                    {
                        conct[i][j] = 0;
                        conctvol[i][j] = 0;
                        conctmol[i][j] = 0;
                    }
                }

                int arrMassYieldIndex = -1;
                int arrVolYieldIndex = -1;
                int arrMolYieldIndex = -1;
    
                IEnumerable<IAfamPropertyInstance> MassYield = null;
                //read cut yield by wt.
                for (int i = 0; i < sub_size; ++i)
                {
                    // Yield column indices are looked up again per sub-assay, because column
                    // positions can differ between assays.
                    IAfamAssay assayBlend = blendAssay.Assays.ElementAt(i);
                    arrMassYieldIndex = -1;
                    MassYield = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                    if (MassYield.Count() > 0)
                    {
                        arrMassYieldIndex = assayBlend.MicroCuts.Properties.IndexOf(MassYield.First());
                    }
                    arrVolYieldIndex = -1;
                    IEnumerable<IAfamPropertyInstance> VolYield = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
                    if (VolYield.Count() > 0)
                    {
                        arrVolYieldIndex = assayBlend.MicroCuts.Properties.IndexOf(VolYield.First());
                    }
                    arrMolYieldIndex = -1;
                    IEnumerable<IAfamPropertyInstance> MolYield = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol");
                    if (MolYield.Count() > 0)
                    {
                        arrMolYieldIndex = assayBlend.MicroCuts.Properties.IndexOf(MolYield.First());
                    }
                    // Per-cut yields of this sub-assay: a missing column gives 0.0, and an empty
                    // cell gives FEMPTY.
                    int kount1 = 0;
                    for (int j = 0; j < assayBlend.MicroCuts.Cuts.Length; ++j)
                    {
                        double temAMassYield = FEMPTY;
                        double temAVolYield = FEMPTY;
                        double temAMolYield = FEMPTY;
                        if (arrMassYieldIndex > -1)
                        {
                            double tempAMassYield = FEMPTY;
                            if (assayBlend.MicroCuts[j, arrMassYieldIndex].VType != AfamValueType.vtEmpty)
                            {
                                tempAMassYield = assayBlend.MicroCuts[j, arrMassYieldIndex].ValueSI;
                            }
                            temAMassYield = tempAMassYield;
                            arrMassYield[kount1] = temAMassYield;
                        }
                        else
                        {
                            arrMassYield[kount1] = 0.0;
                        }

                        if (arrVolYieldIndex > -1)
                        {
                            double tempAVolYield = FEMPTY;
                            if (assayBlend.MicroCuts[j, arrVolYieldIndex].VType != AfamValueType.vtEmpty)
                            {
                                tempAVolYield = assayBlend.MicroCuts[j, arrVolYieldIndex].ValueSI;
                            }
                            temAVolYield = tempAVolYield;
                            arrVolYield[kount1] = temAVolYield;
                        }
                        else
                        {
                            arrVolYield[kount1] = 0.0;
                        }

                        if (arrMolYieldIndex > -1)
                        {
                            double tempAMolYield = FEMPTY;
                            if (assayBlend.MicroCuts[j, arrMolYieldIndex].VType != AfamValueType.vtEmpty)
                            {
                                tempAMolYield = assayBlend.MicroCuts[j, arrMolYieldIndex].ValueSI;
                            }
                            temAMolYield = tempAMolYield;
                            arrMolYield[kount1] = temAMolYield;
                        }
                        else
                        {
                            arrMolYield[kount1] = 0.0;
                        }
                        kount1++;
                    }//end data retrieval from sub 
                    IEnumerable<IAfamPropertyInstance> userWtPctInput = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                    IEnumerable<IAfamPropertyInstance> userVolPctInput = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                    IEnumerable<IAfamPropertyInstance> userMolPctInput = assayBlend.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
                    // All three composition kinds must exist in every sub-assay; otherwise the
                    // calculation stops and returns false.
                    if (userWtPctInput != null && userWtPctInput.Count() > 0 &&
                        userVolPctInput != null && userVolPctInput.Count() > 0 &&
                        userMolPctInput != null && userMolPctInput.Count() > 0)
                    {
                        for (int ij = 0; ij < new_size; ++ij)
                        {
                            IAfamPropertyInstance InputWtPctCompParam = null;
                            IAfamPropertyInstance InputVolPctCompParam = null;
                            IAfamPropertyInstance InputMolPctCompParam = null;
                            int propID1 = -1;
                            int propID2 = -1;
                            int propID3 = -1;
                            //get is wt% is specified
                            string pureCompName = InputCompNameList[ij].ToUpperInvariant();

                            foreach (IAfamPropertyInstance Pureprop1 in userWtPctInput)
                            {
                                // Parameter strings are matched case-sensitively against the
                                // upper-cased name, and the volume and mole instances are searched
                                // only when a mass instance was found.
                                if (Pureprop1.Parameter.StringValue.Equals(pureCompName))
                                {
                                    InputWtPctCompParam = Pureprop1;
                                    propID1 = assayBlend.MicroCuts.Properties.IndexOf(InputWtPctCompParam);
                                    break;
                                }
                            }//end of wt%
                            if (InputWtPctCompParam != null)
                            {
                                foreach (IAfamPropertyInstance Pureprop2 in userVolPctInput)
                                {
                                    if (Pureprop2.Parameter.StringValue.Equals(pureCompName))
                                    {
                                        InputVolPctCompParam = Pureprop2;
                                        propID2 = assayBlend.MicroCuts.Properties.IndexOf(InputVolPctCompParam);
                                        break;
                                    }
                                }//end of vol pct
                                foreach (IAfamPropertyInstance Pureprop3 in userMolPctInput)
                                {
                                    if (Pureprop3.Parameter.StringValue.Equals(pureCompName))
                                    {
                                        InputMolPctCompParam = Pureprop3;
                                        propID3 = assayBlend.MicroCuts.Properties.IndexOf(InputMolPctCompParam);
                                        break;
                                    }
                                }//end of mol pct
                            }//end of user given wt pct, vol pct and mol pct
                            for (int jcu = 0; jcu < assayBlend.MicroCuts.Cuts.Length; ++jcu)
                            {
                                // A cut contributes only when all three cells exist and hold
                                // doubles; otherwise this sub-assay adds nothing to that cut.
                                if (InputWtPctCompParam == null || assayBlend.MicroCuts[jcu, propID1] == null ||
                                    assayBlend.MicroCuts[jcu, propID1].VType != AfamValueType.vtDouble ||
                                    InputVolPctCompParam == null || assayBlend.MicroCuts[jcu, propID2] == null ||
                                    assayBlend.MicroCuts[jcu, propID2].VType != AfamValueType.vtDouble ||
                                    InputMolPctCompParam == null || assayBlend.MicroCuts[jcu, propID3] == null ||
                                    assayBlend.MicroCuts[jcu, propID3].VType != AfamValueType.vtDouble)
                                {
                                    conct[ij][jcu] += 0;
                                    conctvol[ij][jcu] += 0;
                                    conctmol[ij][jcu] += 0;
                                    continue;
                                }
                                // For example, two sub-assays with mass fractions 0.6 and 0.4, cut
                                // concentrations 0.1 and 0.2, and yields 5 and 10 contribute 0.3 +
                                // 0.8 = 1.1, later divided by the blend's yield.
                                conct[ij][jcu] += assayBlend.MicroCuts[jcu, propID1].ValueSI * fwt[i] * arrMassYield[jcu];
                                conctvol[ij][jcu] += assayBlend.MicroCuts[jcu, propID2].ValueSI * fvol[i] * arrVolYield[jcu];
                                conctmol[ij][jcu] += assayBlend.MicroCuts[jcu, propID3].ValueSI * fmol[i] * arrMolYield[jcu];
                            }// end of numberofcuts
                        }
                        //end of index loop in numberOfCuts
                    }
                    else
                        return false;
                }// end of index loop in subAssay
                arrMassYieldIndex = -1;
                MassYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                if (MassYield.Count() > 0)
                {
                    arrMassYieldIndex = assay.MicroCuts.Properties.IndexOf(MassYield.First());
                }
                arrVolYieldIndex = -1;
                IEnumerable<IAfamPropertyInstance> VolYield1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
                if (VolYield1.Count() > 0)
                {
                    arrVolYieldIndex = assay.MicroCuts.Properties.IndexOf(VolYield1.First());
                }
                arrMolYieldIndex = -1;
                IEnumerable<IAfamPropertyInstance> MolYield1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol");
                if (MolYield1.Count() > 0)
                {
                    arrMolYieldIndex = assay.MicroCuts.Properties.IndexOf(MolYield1.First());
                }

                // The blend's own yields overwrite the shared arrays before the division.
                for (int j = 0; j < assay.MicroCuts.Cuts.Length; ++j)
                {
                    double temAMassYield = FEMPTY;
                    double temAVolYield = FEMPTY;
                    double temAMolYield = FEMPTY;
                    if (arrMassYieldIndex > -1)
                    {
                        double tempAMassYield = FEMPTY;
                        if (assay.MicroCuts[j, arrMassYieldIndex].VType != AfamValueType.vtEmpty)
                        {
                            tempAMassYield = assay.MicroCuts[j, arrMassYieldIndex].ValueSI;
                        }
                        temAMassYield = tempAMassYield;
                        arrMassYield[j] = temAMassYield;
                    }
                    else
                    {
                        arrMassYield[j] = 0.0;
                    }

                    if (arrVolYieldIndex > -1)
                    {
                        double tempAVolYield = FEMPTY;
                        if (assay.MicroCuts[j, arrVolYieldIndex].VType != AfamValueType.vtEmpty)
                        {
                            tempAVolYield = assay.MicroCuts[j, arrVolYieldIndex].ValueSI;
                        }
                        temAVolYield = tempAVolYield;
                        arrVolYield[j] = temAVolYield;
                    }
                    else
                    {
                        arrVolYield[j] = 0.0;
                    }

                    if (arrMolYieldIndex > -1)
                    {
                        double tempAMolYield = FEMPTY;
                        if (assay.MicroCuts[j, arrMolYieldIndex].VType != AfamValueType.vtEmpty)
                        {
                            tempAMolYield = assay.MicroCuts[j, arrMolYieldIndex].ValueSI;
                        }
                        temAMolYield = tempAMolYield;
                        arrMolYield[j] = temAMolYield;
                    }
                    else
                    {
                        arrMolYield[j] = 0.0;
                    }
                }//end data retrieval from sub 
                IEnumerable<IAfamPropertyInstance> userWtPctInput1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                IEnumerable<IAfamPropertyInstance> userVolPctInput1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                IEnumerable<IAfamPropertyInstance> userMolPctInput1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");

                for (int ij = 0; ij < new_size; ++ij)
                {
                    IAfamPropertyInstance InputWtPctCompParam = null;
                    IAfamPropertyInstance InputVolPctCompParam = null;
                    IAfamPropertyInstance InputMolPctCompParam = null;
                    int propID1 = -1;
                    int propID2 = -1;
                    int propID3 = -1;
                    //get is wt% is specified
                    string pureCompName = InputCompNameList[ij].ToUpperInvariant();
                    // Find-or-create for the mass column. The volume and mole columns are searched
                    // only if the previous one was found, so a newly created mass column is
                    // followed by newly created volume and mole columns.
                    bool bFound = false;
                    if (userWtPctInput1.Any())
                    {
                        foreach (IAfamPropertyInstance Pureprop1 in userWtPctInput1)
                        {
                            if (Pureprop1.Parameter.StringValue.Equals(pureCompName))
                            {
                                bFound = true;
                                InputWtPctCompParam = Pureprop1;
                                break;
                            }
                        }//end of wt%
                        if (!bFound)
                            InputWtPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");
                    }
                    else
                        InputWtPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");

                    // Every column used gets the upper-cased component name as its parameter.
                    InputWtPctCompParam.Parameter.StringValue = pureCompName;
                    propID1 = assay.MicroCuts.Properties.IndexOf(InputWtPctCompParam);

                    InputVolPctCompParam = null;
                    if (bFound == true && userVolPctInput1.Any())
                    {
                        bFound = false;
                        foreach (IAfamPropertyInstance Pureprop2 in userVolPctInput1)
                        {
                            if (Pureprop2.Parameter.StringValue.Equals(pureCompName))
                            {
                                bFound = true;
                                InputVolPctCompParam = Pureprop2;
                                break;
                            }
                        }//end of vol%

                        if (!bFound)
                            InputVolPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                    }
                    else
                        InputVolPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");

                    InputVolPctCompParam.Parameter.StringValue = pureCompName;
                    propID2 = assay.MicroCuts.Properties.IndexOf(InputVolPctCompParam);

                    InputMolPctCompParam = null;
                    if (bFound == true && userMolPctInput1.Any())
                    {
                        bFound = false;
                        foreach (IAfamPropertyInstance Pureprop3 in userMolPctInput1)
                        {
                            if (Pureprop3.Parameter.StringValue.Equals(pureCompName))
                            {
                                bFound = true;
                                InputMolPctCompParam = Pureprop3;
                                break;
                            }
                        }//end of mol%

                        if (!bFound)
                            InputMolPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                    }
                    else
                        InputMolPctCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");

                    InputMolPctCompParam.Parameter.StringValue = pureCompName;
                    propID3 = assay.MicroCuts.Properties.IndexOf(InputMolPctCompParam);

                    for (int jcu = 0; jcu < assay.MicroCuts.Cuts.Length; ++jcu)
                    {
                        // Amounts become concentrations by dividing by the blend's cut yield; for
                        // example, 1.1 / 8 = 0.1375. With a mass or volume yield that is not
                        // positive, the cut keeps the raw amounts, and mole is divided only when
                        // the mole yield is positive.
                        if (arrMassYield[jcu] > 0.0 && arrVolYield[jcu] > 0.0)
                        {
                            conct[ij][jcu] /= arrMassYield[jcu];
                            conctvol[ij][jcu] /= arrVolYield[jcu];
                            if (arrMolYield[jcu] > 0.0)
                                conctmol[ij][jcu] /= arrMolYield[jcu];
                        }
                        // Missing cells are created as doubles before the value is set.
                        if(assay.MicroCuts[jcu, propID1] == null)
                        {
                            IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(jcu, propID1);
                            propVal.VType = AfamValueType.vtDouble;
                            propVal.ValueSI = conct[ij][jcu];
                        }
                        else
                        {
                            assay.MicroCuts[jcu, propID1].ValueSI = conct[ij][jcu];
                        }
                        
                        if(assay.MicroCuts[jcu, propID2] == null)
                        {
                            IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(jcu, propID2);
                            propVal.VType = AfamValueType.vtDouble;
                            propVal.ValueSI = conctvol[ij][jcu];
                        }
                        else
                        {
                            assay.MicroCuts[jcu, propID2].ValueSI = conctvol[ij][jcu];
                        }
                            
                        if(assay.MicroCuts[jcu, propID3] == null)
                        {
                            IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(jcu, propID3);
                            propVal.VType = AfamValueType.vtDouble;
                            propVal.ValueSI = conctmol[ij][jcu];
                        }
                        else
                        {
                            assay.MicroCuts[jcu, propID3].ValueSI = conctmol[ij][jcu];
                        }
                            
                    }//end of number of cuts
                } //end of index loop in user specified user component size, new name list.

                return true;
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion

        /// <summary>
        /// Variant over 82 reference temperatures that fills all 15 light-end slots by boiling
        /// point. With light user input it only checks consistency and returns true. Otherwise it
        /// turns cut mass yields into a cumulative curve, interpolates that curve at the reference
        /// temperatures, gives each light end the value at the first reference temperature at or
        /// above its boiling point, and returns false.
        /// </summary>
        private unsafe bool LightEndComponentCalc(IAfamAssay assay, bool hasInput, IAfamComponentList components)
        {

            IAfamUnitValue unitTemperature = _unitTable.FindDimension("Temperature").FindValue("C");
            int J = 82;
            double[] recom_temp_comp = new double[] { -252.59, -161.50, -103.75, -88.50,
                -47.75, -42.10, -11.72, -6.25, -0.50, 27.88, 29.962, 36.00,
                40.00, 50.00, 60.00, 70.00, 80.00, 90.00, 100.00, 110.00, 120.00, 130.00,
                140.00, 150.00, 160.00, 170.00, 180.00, 190.00, 200.00, 210.00, 220.00, 230.00,
                240.00, 250.00, 260.00, 270.00, 280.00, 290.00, 300.00, 310.00, 320.00, 330.00,
                340.00, 350.00, 360.00, 370.00, 380.00, 390.00, 400.00, 410.00, 420.00, 430.00,
                440.00, 450.00, 460.00, 480.00, 500.00, 520.00, 540.00, 560.00, 580.00, 600.00,
                625.00, 650.00, 675.00, 700.00, 725.00, 750.00, 775.00, 800.00, 825.00, 850.00,
                875.00, 900.00, 925.00, 950.00, 975.00, 1000.00, 1050.00, 1100.00, 1150.00, 1350 };
            try
            {
                // Only inputs whose component has a boiling point below 36.0 count as light, and
                // their weights are totalled.
                if (hasInput)
                {
                    // check if C5 concentration is zero
                    int inputCount = CompPctInputWt.Count;
                    IAfamComponent pureComp_var = null;
                    double totInputPureCompWt = 0.0;
                    bool bHasInput_C5 = false;
                    foreach (KeyValuePair<string, double> kvp in CompPctInputWt)
                    {
                        string pureCompName = kvp.Key;
                        pureComp_var = components.FindComponent(pureCompName);
                        if (pureComp_var != null)
                        {
                            double tempTBP = FEMPTY;
                            if (pureComp_var.BoilingPoint.VType != AfamValueType.vtEmpty)
                            {
                                tempTBP = pureComp_var.BoilingPoint.ValueSI;
                                if (tempTBP < 36.0)
                                {
                                    totInputPureCompWt += kvp.Value;
                                    bHasInput_C5 = true;
                                }
                            }
                        }// for pureCompName in range of components.
                    }
                    IAfamPropertyInstance CutInternalYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").FirstOrDefault();
                    int arrMassYieldIndex = CutInternalYield != null ? assay.MicroCuts.Properties.IndexOf(CutInternalYield) : -1;
                    if (arrMassYieldIndex > -1)
                    {
                        if (assay.MicroCuts[0, arrMassYieldIndex] != null &&
                            assay.MicroCuts[0, arrMassYieldIndex].VType == AfamValueType.vtDouble)
                        {
                            double tempCYield = assay.MicroCuts[0, arrMassYieldIndex].ValueSI;
                            // Adds a warning when the first cut has a positive yield but the light
                            // input weights total zero.
                            if (tempCYield > 0 && totInputPureCompWt == 0)
                            {
                                string warning = "Warning@ Light end input data are inconsistent with corresponding cut yields. Results may not be correct. Please check input.";
                                assay.AddError(warning);
                            }
                        }
                    }
                    if (bHasInput_C5)
                        return bHasInput_C5;
                }

                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                List<double> wtPct = new List<double>();
                List<double> vl2 = new List<double>();
                int arrMassYieldIndex1 = -1;
                IEnumerable<IAfamPropertyInstance> CutInternalYield1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                if (CutInternalYield1.Count() > 0)
                {
                    arrMassYieldIndex1 = assay.MicroCuts.Properties.IndexOf(CutInternalYield1.First());
                }
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    if (arrMassYieldIndex1 > -1)
                    {
                        double tempACDen = FEMPTY;
                        if (assay.MicroCuts[i, arrMassYieldIndex1].VType != AfamValueType.vtEmpty)
                        {
                            tempACDen = assay.MicroCuts[i, arrMassYieldIndex1].ValueSI;
                        }
                        wtPct.Add(tempACDen);
                    }
                    else
                        wtPct.Add(0);
                    vl2.Add(assay.MicroCuts.Cuts[i].UpperTemperature.GetValueInUnits(unitTemperature));
                }
                List<double> sgp = new List<double>();

                // Cut tops and reference points are both shifted by +273.15 before interpolation.
                double* tTemp = stackalloc double[J];
                double* sTemp = stackalloc double[vl2.Count];
                for (int i = 0; i < vl2.Count; i++)
                    sTemp[i] = vl2[i] + 273.15;

                // Cumulative yield as a fraction: yields 2, 3 and 5 give 0.02, 0.05 and 0.10. An
                // empty yield cell enters the running sum as FEMPTY.
                double sumwt = 0;
                foreach (double yield in wtPct)
                {
                    sumwt += yield;
                    sgp.Add(sumwt / 100);
                }
                double* y = stackalloc double[sgp.Count];
                for (int i = 0; i < sgp.Count; i++)
                    y[i] = sgp[i];
                double* x = stackalloc double[J];
                for (int i = 0; i < J; i++) x[i] = recom_temp_comp[i] + 273.15;

                pcw.PC_Blend_GetCompFromTBP(sTemp, y, sgp.Count, x, tTemp, J);

                vl2.Clear();
                for (int i = 0; i < J; ++i)
                {
                    vl2.Add(tTemp[i]);
                }

                // A boiling point at or below the first reference point takes tTemp[0]; otherwise
                // the first interval (j−1, j] that contains it selects tTemp[j]. A boiling point
                // above every reference point leaves the slot unchanged.
                for (int i = 0; i < numLightEnds; i++)
                {
                    if (pureTBParr[i] <= recom_temp_comp[0])
                    {
                        myLightEnds[i] = tTemp[0];
                    }
                    else
                    {
                        for (int j = 1; j < J; j++)
                        {
                            if (pureTBParr[i] <= recom_temp_comp[j] &&
                                pureTBParr[i] > recom_temp_comp[j - 1])
                            {
                                myLightEnds[i] = tTemp[j];
                                break;
                            }
                        }
                    }
                }
                // Slots 8 and 12, the two TOTAL lumps, receive no light-end value.
                myLightEnds[8] = 0;
                myLightEnds[12] = 0;
                return false;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Called by the constructor. It returns true when a user input component boils below 36.0,
        /// which also makes the constructor skip NormalizationGC. Otherwise it interpolates the
        /// cumulative yield curve at 77 reference temperatures, scales the first six values to the
        /// first cut's yield, places them in light-end slots 1, 2, 4, 6, 7 and 10, and returns
        /// false.
        /// </summary>
        private unsafe bool LightEndComponentCalcWithoutOlefin(IAfamAssay assay, bool hasInput, 
            IAfamComponentList components)
        {

            IAfamUnitValue unitTemperature = _unitTable.FindDimension("Temperature").FindValue("C");
            int J = 77;
            double[] recom_temp_comp = new double[] { -161.50, -88.50,
                -42.10, -11.72, -0.50, 27.88, 36.00, 40, 50, 60.00, 70.00, 80.00, 90.00, 100.00, 
                110.00, 120.00, 130.00, 140.00, 150.00, 160.00, 170.00, 180.00, 190.00, 200.00, 
                210.00, 220.00, 230.00, 240.00, 250.00, 260.00, 270.00, 280.00, 290.00, 300.00, 
                310.00, 320.00, 330.00, 340.00, 350.00, 360.00, 370.00, 380.00, 390.00, 400.00, 
                410.00, 420.00, 430.00, 440.00, 450.00, 460.00, 480.00, 500.00, 520.00, 540.00, 
                560.00, 580.00, 600.00, 625.00, 650.00, 675.00, 700.00, 725.00, 750.00, 775.00, 
                800.00, 825.00, 850.00, 875.00, 900.00, 925.00, 950.00, 975.00, 1000.00, 1050.00, 
                1100.00, 1150.00, 1350 };
            try
            {
                if (hasInput)
                {
                    // check if C5 concentration is zero
                    int inputCount = CompPctInputWt.Count;
                    IAfamComponent pureComp_var = null;
                    double totInputPureCompWt = 0.0;
                    bool bHasInput_C5 = false;
                    foreach (KeyValuePair<string, double> kvp in CompPctInputWt)
                    {
                        string pureCompName = kvp.Key;
                        pureComp_var = components.FindComponent(pureCompName);
                        if (pureComp_var != null)
                        {
                            double tempTBP = FEMPTY;
                            if (pureComp_var.BoilingPoint.VType != AfamValueType.vtEmpty)
                            {
                                tempTBP = pureComp_var.BoilingPoint.ValueSI;
                                if (tempTBP < 36.0)
                                {
                                    totInputPureCompWt += kvp.Value;
                                    bHasInput_C5 = true;
                                }
                            }
                        }// for pureCompName in range of components.
                    }
                    IAfamPropertyInstance CutInternalYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").FirstOrDefault();
                    int arrMassYieldIndex = CutInternalYield != null ? assay.MicroCuts.Properties.IndexOf(CutInternalYield) : -1;
                    if (arrMassYieldIndex > -1)
                    {
                        if (assay.MicroCuts[0, arrMassYieldIndex] != null &&
                            assay.MicroCuts[0, arrMassYieldIndex].VType == AfamValueType.vtDouble)
                        {
                            double tempCYield = assay.MicroCuts[0, arrMassYieldIndex].ValueSI;
                            // Same consistency warning as in LightEndComponentCalc: a positive
                            // first-cut yield with zero light input weight.
                            if (tempCYield > 0 && totInputPureCompWt == 0)
                            {
                                string warning = "Warning@ Light end input data are inconsistent with corresponding cut yields. Results may not be correct. Please check input.";
                                assay.AddError(warning);
                            }
                        }
                    }
                    if (bHasInput_C5)
                        return bHasInput_C5;
                }

                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                List<double> wtPct = new List<double>();
                List<double> vl2 = new List<double>();
                int arrMassYieldIndex1 = -1;
                IEnumerable<IAfamPropertyInstance> CutInternalYield1 = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                if (CutInternalYield1.Count() > 0)
                {
                    arrMassYieldIndex1 = assay.MicroCuts.Properties.IndexOf(CutInternalYield1.First());
                }
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    if (arrMassYieldIndex1 > -1)
                    {
                        double tempACDen = FEMPTY;
                        if (assay.MicroCuts[i, arrMassYieldIndex1].VType != AfamValueType.vtEmpty)
                        {
                            tempACDen = assay.MicroCuts[i, arrMassYieldIndex1].ValueSI;
                        }
                        wtPct.Add(tempACDen);
                    }
                    else
                        wtPct.Add(0);
                    vl2.Add(assay.MicroCuts.Cuts[i].UpperTemperature.GetValueInUnits(unitTemperature));
                }
                List<double> sgp = new List<double>();

                double* tTemp = stackalloc double[J];
                double* sTemp = stackalloc double[vl2.Count];
                for (int i = 0; i < vl2.Count; i++)
                    sTemp[i] = vl2[i] + 273.15;

                double sumwt = 0;
                foreach (double yield in wtPct)
                {
                    sumwt += yield;
                    sgp.Add(sumwt / 100);
                }
                double* y = stackalloc double[sgp.Count];
                for (int i = 0; i < sgp.Count; i++)
                    y[i] = sgp[i];
                double* x = stackalloc double[J];
                for (int i = 0; i < J; i++) x[i] = recom_temp_comp[i] + 273.15;

                pcw.PC_Blend_GetCompFromTBP(sTemp, y, sgp.Count, x, tTemp, J);

                vl2.Clear();
                for (int i = 0; i < J; ++i)
                {
                    vl2.Add(tTemp[i]);
                }

                // The six values are scaled to sum to the first cut's yield as a fraction. For
                // example, a yield of 4 and a raw sum of 0.5 give sumlight 50 and a factor of 4 /
                // 50 = 0.08, for a new sum of 0.04.
                double sumlight = 0;
                for (int i = 0; i < 6; i++) sumlight += tTemp[i] * 100.0;
                double ttp1 = wtPct.First();

                if (sumlight > 0)
                {
                    for (int i = 0; i < 6; i++) tTemp[i] = tTemp[i] * ttp1 / (sumlight);
                }


                // Zero slots are not positive, so ObjFunction keeps its computed values there.
                myLightEnds[0] = 0;
                myLightEnds[1] = tTemp[0];
                myLightEnds[2] = tTemp[1];
                myLightEnds[3] = 0;
                myLightEnds[4] = tTemp[2];
                myLightEnds[5] = 0;
                myLightEnds[6] = tTemp[3];
                myLightEnds[7] = tTemp[4];
                myLightEnds[8] = 0;
                myLightEnds[9] = 0;
                myLightEnds[10] = tTemp[5];
                myLightEnds[11] = 0;
                myLightEnds[12] = 0;
                myLightEnds[13] = 0;
                myLightEnds[14] = 0;

                return false;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Returns true when any user input name resolves to a component whose name equals the
        /// purecomp entry at cnIP5, cnNP5, cnP5 or cn5N5 (case-sensitive); returns false without
        /// input.
        /// </summary>
        private bool CheckC5inInput(bool hasInput, IAfamComponentList components)
        {
            if (hasInput)
            {
                int inputCount = CompPctInputWt.Count;
                IAfamComponent pureComp_var = null;
                foreach (KeyValuePair<string, double> kvp in CompPctInputWt)
                {
                    string pureCompName = kvp.Key;
                    pureComp_var = components.FindComponent(pureCompName);
                    if (pureComp_var != null)
                    {
                        string temname = pureComp_var.Name;
                        if (temname == purecomp[(int)ComponentNumber.cnIP5]
                            || temname == purecomp[(int)ComponentNumber.cnNP5]
                            || temname == purecomp[(int)ComponentNumber.cnP5]
                            || temname == purecomp[(int)ComponentNumber.cn5N5])
                            return true;
                    }
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Splits the working lumps into those boiling below 36.0 and the rest, scales the first
        /// group to the first cut's mass yield as a fraction, and scales the second group to the
        /// balance. A missing boiling point is FEMPTY, which is below 36.0, so such a component
        /// counts as light. Without a yield column or with an empty first cell, the target is 0.
        /// </summary>
        private void NormalizationGC(IAfamAssay assay)
        {
            double volFrac = 0;
            List<double> userRconc = new List<double>();
            // The snapshot lets the rescale read original values while writing into
            // myNewNormalizedLumps.
            for (int i = 0; i < myNewNormalizedLumps.Count; i++)
            {
                userRconc.Add(myNewNormalizedLumps[i]);
            }

            int arrMassYieldIndex = -1;
            IEnumerable<IAfamPropertyInstance> MassYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            if (MassYield.Count() > 0)
            {
                arrMassYieldIndex = assay.MicroCuts.Properties.IndexOf(MassYield.First());
            }

            if (arrMassYieldIndex > -1 && assay.MicroCuts[0, arrMassYieldIndex].VType != AfamValueType.vtEmpty)
                volFrac = assay.MicroCuts[0, arrMassYieldIndex].ValueSI / 100;

            List<int> validIndex = new List<int>();
            List<int> keepIndex = new List<int>();
            for (int i = 0; i < myNewNormalizedLumps.Count; i++)
            {
                if (pureTBParr[i] < 36.0)
                {
                    validIndex.Add(i); continue;
                }
                keepIndex.Add(i);
            }
            LightEndNormalize(userRconc, myNewNormalizedLumps, validIndex, keepIndex, volFrac);
        }

        /// <summary>
        /// Scales validIndex entries to total targetValue and keepIndex entries to total 1 −
        /// targetValue, both computed from inputComp. For example, a target of 0.04 with a light
        /// sum of 0.05 multiplies light entries by 0.8, and a heavy sum of 0.95 multiplies heavy
        /// entries by 0.96 / 0.95. If the light group sums to zero, nothing changes.
        /// </summary>
        private void LightEndNormalize(List<double> inputComp, List<double> outputComp,
            List<int> validIndex, List<int> keepIndex, double targetValue)
        {
            int counter = validIndex.Count;
            double t1 = 0;
            int k;
            for (int i = 0; i < counter; i++)
            {
                k = validIndex[i];
                t1 += inputComp[k];
            }
            if (t1 == 0) return;
            for (int i = 0; i < counter; i++)
            {
                k = validIndex[i];
                outputComp[k] = inputComp[k] / t1 * targetValue;
            }
            counter = keepIndex.Count;
            t1 = 0;
            double t2 = 1 - targetValue;
            for (int i = 0; i < counter; i++)
            {
                k = keepIndex[i];
                t1 += inputComp[k];
            }
            for (int i = 0; i < counter; i++)
            {
                k = keepIndex[i];
                outputComp[k] = inputComp[k] / t1 * t2;
            }
        }

        /// <summary>
        /// Writes mass, volume and mole columns for 28 group names by adding the member components'
        /// per-cut values from the three tables. Member rows are base positions taken from
        /// ComponentNumber, so the tables must keep base lumps at rows 0 to 77.
        /// </summary>
        public void PopulateGCLump(IAfamAssay assay, List<string> totCompNameList, double[][] Comp_RConc, double[][] Comp_Curve, double[][] Comp_MCurve)
        {
            string[] LumpGCComponents = {"TOTAL-BUTANES","C5-PARAFFINS","C5-ISOPARAFFINS","TOTAL-PENTANES",
                "C6-ISOPARAFFINS","MULTI-BRANCH-BUTANES","SINGLE-BRANCH-PENTANES","C6-PARAFFINS",
                "C6-NAPHTHENES","C7-NPARAFFINS","C7-ISOPARAFFINS","MULTI-BRANCH-7-CARBON-PARAFFINS","SINGLE-BRANCH-7-CARBON-PARAFFINS","C7-PARAFFINS",
                "C7-NAPHTHENES","BRANCHED-7-CARBON-CYCLOPENTANES",
                "C8-NPARAFFINS","C8-ISOPARAFFINS","C8-PARAFFINS","C8-NAPHTHENES","8-CARBON-AROMATICS",
                "C9-NPARAFFINS","C9-PARAFFINS","C9-NAPHTHENES",
                "C10-NPARAFFINS","C10-PARAFFINS","C10-NAPHTHENES","11-CARBON-NAPHTHENES"};

            int numGCLumps = LumpGCComponents.Length;
            IEnumerable<IAfamPropertyInstance> Masscompparam = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            IEnumerable<IAfamPropertyInstance> Volcompparam = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            IEnumerable<IAfamPropertyInstance> Molcompparam = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");

            for (int j = 0; j < numGCLumps; ++j)
            {
                // Groups already present as components are skipped, except the eight listed names:
                // those are also base lumps and are always recomputed from their members.
                bool bAlreadyInGroup1 = false;
                if (totCompNameList.Contains(LumpGCComponents[j]))
                    bAlreadyInGroup1 = true;
                if (LumpGCComponents[j] == "TOTAL-BUTANES" || LumpGCComponents[j] == "TOTAL-PENTANES" ||
                    LumpGCComponents[j] == "MULTI-BRANCH-BUTANES" || LumpGCComponents[j] == "SINGLE-BRANCH-PENTANES" ||
                    LumpGCComponents[j] == "MULTI-BRANCH-7-CARBON-PARAFFINS" ||
                    LumpGCComponents[j] == "SINGLE-BRANCH-7-CARBON-PARAFFINS" || LumpGCComponents[j] == "BRANCHED-7-CARBON-CYCLOPENTANES" || LumpGCComponents[j] == "8-CARBON-AROMATICS")
                    bAlreadyInGroup1 = false;

                if (bAlreadyInGroup1) continue;
                    
                List<int> jwwj = new List<int>();
                // Maps each group name to its member base positions; for example, TOTAL-BUTANES
                // sums the isobutane and n-butane rows rather than its own row.
                switch (LumpGCComponents[j])
                {
                    case "TOTAL-BUTANES":
                        ComponentNumber[] gt1 = new ComponentNumber[] { 
                            ComponentNumber.cnIP4, ComponentNumber.cnNP4 };
                        for (int i = 0; i < gt1.Length; i++) jwwj.Add((int)gt1[i]);
                        break;
                    case "C5-PARAFFINS":
                        ComponentNumber[] gt2 = new ComponentNumber[] { 
                            ComponentNumber.cnNP5 };
                        for (int i = 0; i < gt2.Length; i++) jwwj.Add((int)gt2[i]);
                        break;
                    case "C5-ISOPARAFFINS":
                        ComponentNumber[] gt3 = new ComponentNumber[] { 
                            ComponentNumber.cnIP5 };
                        for (int i = 0; i < gt3.Length; i++) jwwj.Add((int)gt3[i]);
                        break;
                    case "TOTAL-PENTANES":
                        ComponentNumber[] gt4 = new ComponentNumber[] { 
                            ComponentNumber.cnIP5, ComponentNumber.cnNP5 };
                        for (int i = 0; i < gt4.Length; i++) jwwj.Add((int)gt4[i]);
                        break;
                    case "C6-ISOPARAFFINS":
                        ComponentNumber[] gt5 = new ComponentNumber[] { 
                            ComponentNumber.cn22DMC4, ComponentNumber.cn23DMC4,
                            ComponentNumber.cn2MC5, ComponentNumber.cn3MC5};
                        for (int i = 0; i < gt5.Length; i++) jwwj.Add((int)gt5[i]);
                        break;
                    case "MULTI-BRANCH-BUTANES":
                        ComponentNumber[] gt6 = new ComponentNumber[] { 
                            ComponentNumber.cn22DMC4, ComponentNumber.cn23DMC4};
                        for (int i = 0; i < gt6.Length; i++) jwwj.Add((int)gt6[i]);
                        break;
                    case "SINGLE-BRANCH-PENTANES":
                        ComponentNumber[] gt7 = new ComponentNumber[] { 
                            ComponentNumber.cn2MC5, ComponentNumber.cn3MC5};
                        for (int i = 0; i < gt7.Length; i++) jwwj.Add((int)gt7[i]);
                        break;
                    case "C6-PARAFFINS":
                        ComponentNumber[] gt8 = new ComponentNumber[] { 
                            ComponentNumber.cnNP6, ComponentNumber.cn22DMC4,
                            ComponentNumber.cn23DMC4, ComponentNumber.cn2MC5,
                            ComponentNumber.cn3MC5};
                        for (int i = 0; i < gt8.Length; i++) jwwj.Add((int)gt8[i]);
                        break;
                    case "C6-NAPHTHENES":
                        ComponentNumber[] gt9 = new ComponentNumber[] { 
                            ComponentNumber.cn5N6, ComponentNumber.cn6N6};
                        for (int i = 0; i < gt9.Length; i++) jwwj.Add((int)gt9[i]);
                        break;
                    case "C7-NPARAFFINS":
                        ComponentNumber[] gt10 = new ComponentNumber[] { 
                            ComponentNumber.cnNP7};
                        for (int i = 0; i < gt10.Length; i++) jwwj.Add((int)gt10[i]);
                        break;
                    case "C7-ISOPARAFFINS":
                        ComponentNumber[] gt11 = new ComponentNumber[] { 
                            ComponentNumber.cn22DMC5, ComponentNumber.cn23DMC5,
                            ComponentNumber.cn24DMC5, ComponentNumber.cn2MC6,
                            ComponentNumber.cn3MC6, ComponentNumber.cn3EC5};
                        for (int i = 0; i < gt11.Length; i++) jwwj.Add((int)gt11[i]);
                        break;
                    case "MULTI-BRANCH-7-CARBON-PARAFFINS":
                        ComponentNumber[] gt12 = new ComponentNumber[] { 
                            ComponentNumber.cn22DMC5, ComponentNumber.cn23DMC5,
                            ComponentNumber.cn24DMC5};
                        for (int i = 0; i < gt12.Length; i++) jwwj.Add((int)gt12[i]);
                        break;
                    case "SINGLE-BRANCH-7-CARBON-PARAFFINS":
                        ComponentNumber[] gt13 = new ComponentNumber[] { 
                            ComponentNumber.cn2MC6, ComponentNumber.cn3MC6,
                            ComponentNumber.cn3EC5};
                        for (int i = 0; i < gt13.Length; i++) jwwj.Add((int)gt13[i]);
                        break;
                    case "C7-PARAFFINS":
                        ComponentNumber[] gt14 = new ComponentNumber[] { ComponentNumber.cnNP7, 
                            ComponentNumber.cn22DMC5, ComponentNumber.cn23DMC5,
                            ComponentNumber.cn24DMC5, ComponentNumber.cn2MC6,
                            ComponentNumber.cn3MC6, ComponentNumber.cn3EC5};
                        for (int i = 0; i < gt14.Length; i++) jwwj.Add((int)gt14[i]);
                        break;
                    case "C7-NAPHTHENES":
                        ComponentNumber[] gt15 = new ComponentNumber[] { 
                            ComponentNumber.cnDMMCP, ComponentNumber.cnEMCP,
                            ComponentNumber.cn6N7};
                        for (int i = 0; i < gt15.Length; i++) jwwj.Add((int)gt15[i]);
                        break;
                    case "BRANCHED-7-CARBON-CYCLOPENTANES":
                        ComponentNumber[] gt16 = new ComponentNumber[] { 
                            ComponentNumber.cnDMMCP, ComponentNumber.cnEMCP};
                        for (int i = 0; i < gt16.Length; i++) jwwj.Add((int)gt16[i]);
                        break;
                    case "C8-NPARAFFINS":
                        ComponentNumber[] gt17 = new ComponentNumber[] { 
                            ComponentNumber.cnNP8};
                        for (int i = 0; i < gt17.Length; i++) jwwj.Add((int)gt17[i]);
                        break;
                    case "C8-ISOPARAFFINS":
                        ComponentNumber[] gt18 = new ComponentNumber[] { 
                            ComponentNumber.cnMBP8, ComponentNumber.cnSBP8};
                        for (int i = 0; i < gt18.Length; i++) jwwj.Add((int)gt18[i]);
                        break;
                    case "C8-PARAFFINS":
                        ComponentNumber[] gt19 = new ComponentNumber[] { 
                            ComponentNumber.cnNP8, ComponentNumber.cnMBP8,
                            ComponentNumber.cnSBP8};
                        for (int i = 0; i < gt19.Length; i++) jwwj.Add((int)gt19[i]);
                        break;
                    case "C8-NAPHTHENES":
                        ComponentNumber[] gt20 = new ComponentNumber[] { 
                            ComponentNumber.cn5N8, ComponentNumber.cn6N8};
                        for (int i = 0; i < gt20.Length; i++) jwwj.Add((int)gt20[i]);
                        break;
                    case "8-CARBON-AROMATICS":
                        ComponentNumber[] gt21 = new ComponentNumber[] { 
                            ComponentNumber.cnETHYLBEN, ComponentNumber.cnOXYLENE,
                            ComponentNumber.cnMXYLENE, ComponentNumber.cnPXYLENE};
                        for (int i = 0; i < gt21.Length; i++) jwwj.Add((int)gt21[i]);
                        break;
                    case "C9-NPARAFFINS":
                        ComponentNumber[] gt22 = new ComponentNumber[] { 
                            ComponentNumber.cnNP9};
                        for (int i = 0; i < gt22.Length; i++) jwwj.Add((int)gt22[i]);
                        break;
                    case "C9-PARAFFINS":
                        ComponentNumber[] gt23 = new ComponentNumber[] { 
                            ComponentNumber.cnNP9, ComponentNumber.cnIP9};
                        for (int i = 0; i < gt23.Length; i++) jwwj.Add((int)gt23[i]);
                        break;
                    case "C9-NAPHTHENES":
                        ComponentNumber[] gt24 = new ComponentNumber[] { 
                            ComponentNumber.cn5N9, ComponentNumber.cn6N9};
                        for (int i = 0; i < gt24.Length; i++) jwwj.Add((int)gt24[i]);
                        break;
                    case "C10-NPARAFFINS":
                        ComponentNumber[] gt25 = new ComponentNumber[] { 
                            ComponentNumber.cnNP10};
                        for (int i = 0; i < gt25.Length; i++) jwwj.Add((int)gt25[i]);
                        break;
                    case "C10-PARAFFINS":
                        ComponentNumber[] gt26 = new ComponentNumber[] { 
                            ComponentNumber.cnNP10, ComponentNumber.cnIP10};
                        for (int i = 0; i < gt26.Length; i++) jwwj.Add((int)gt26[i]);
                        break;
                    case "C10-NAPHTHENES":
                        ComponentNumber[] gt27 = new ComponentNumber[] { 
                            ComponentNumber.cn5N10, ComponentNumber.cn6N10};
                        for (int i = 0; i < gt27.Length; i++) jwwj.Add((int)gt27[i]);
                        break;
                    case "11-CARBON-NAPHTHENES":
                        ComponentNumber[] gt28 = new ComponentNumber[] { 
                            ComponentNumber.cn5N11, ComponentNumber.cn6N11};
                        for (int i = 0; i < gt28.Length; i++) jwwj.Add((int)gt28[i]);
                        break;
                    default:
                        break;
                }

                // A group with no mass in any cut creates no columns.
                double tempSumLumpConc = 0.0;
                for (int j1 = 0; j1 < assay.MicroCuts.Cuts.Length; j1++)
                {
                    for (int i1 = 0; i1 < jwwj.Count(); i1++)
                    {
                        tempSumLumpConc = tempSumLumpConc + Comp_RConc[jwwj[i1]][j1];
                    }
                }

                if (tempSumLumpConc == 0.0)
                    continue;

                //assign the mass composition 
                IAfamPropertyInstance InputCompParam = null;
                // Find-or-create for each of the three column kinds, matched by the upper-cased
                // group name.
                if (Masscompparam.Any()) 
                {
                    bool FoundIt = false;
                    foreach (IAfamPropertyInstance Pureprop1 in Masscompparam)
                    {
                        string pureCompName = LumpGCComponents[j].ToUpperInvariant();
                        if (Pureprop1.Parameter.StringValue.Equals(pureCompName))
                        {
                            FoundIt = true;
                            InputCompParam = Pureprop1;
                            break;
                        }
                    }
                    if (!FoundIt)
                        InputCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");
                }
                else
                    InputCompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");

                InputCompParam.Parameter.StringValue = LumpGCComponents[j].ToUpperInvariant();
                int propID1 = assay.MicroCuts.Properties.IndexOf(InputCompParam);

                //upadte volume compostion 
                IAfamPropertyInstance InputVolcompParam = null;
                if (Volcompparam.Any())
                {
                    bool FoundIt = false;
                    foreach (IAfamPropertyInstance Pureprop1 in Volcompparam)
                    {
                        string pureCompName = LumpGCComponents[j].ToUpperInvariant();
                        if (Pureprop1.Parameter.StringValue.Equals(pureCompName))
                        {
                            FoundIt = true;
                            InputVolcompParam = Pureprop1;
                            break;
                        }
                    }
                    if (!FoundIt)
                        InputVolcompParam = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                }
                else
                    InputVolcompParam = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                InputVolcompParam.Parameter.StringValue = LumpGCComponents[j].ToUpperInvariant();
                int propID2 = assay.MicroCuts.Properties.IndexOf(InputVolcompParam);

                //upadte mol compostion 
                IAfamPropertyInstance InputMolcompParam = null;
                if (Molcompparam.Any())
                {
                    bool FoundIt = false;
                    foreach (IAfamPropertyInstance Pureprop1 in Molcompparam)
                    {
                        string pureCompName = LumpGCComponents[j].ToUpperInvariant();
                        if (Pureprop1.Parameter.StringValue.Equals(pureCompName))
                        {
                            FoundIt = true;
                            InputMolcompParam = Pureprop1;
                            break;
                        }
                    }
                    if (!FoundIt)
                        InputMolcompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                }
                else
                    InputMolcompParam = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                InputMolcompParam.Parameter.StringValue = LumpGCComponents[j].ToUpperInvariant();
                int propID3 = assay.MicroCuts.Properties.IndexOf(InputMolcompParam);

                //update in each cut value

                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    double tempRConc = 0.0;
                    double tempCurve = 0.0;
                    double tempMCurve = 0.0;
                    for (int i1 = 0; i1 < jwwj.Count(); i1++)
                    {
                        tempRConc = tempRConc + Comp_RConc[jwwj[i1]][i];
                        tempCurve = tempCurve + Comp_Curve[jwwj[i1]][i];
                        tempMCurve = tempMCurve + Comp_MCurve[jwwj[i1]][i];
                    }
                    // Cuts with zero group mass are left untouched in all three columns.
                    if (tempRConc == 0.0)
                        continue;
                    if(assay.MicroCuts[i, propID1] == null)
                    {
                        IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(i, propID1);
                        propVal.VType = AfamValueType.vtDouble;
                        propVal.SetValueSI(tempRConc, false);
                    }
                    else
                    {
                        assay.MicroCuts[i, propID1].SetValueSI(tempRConc, false);
                    }

                    if(assay.MicroCuts[i, propID2] == null)
                    {
                        IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(i, propID2);
                        propVal.VType = AfamValueType.vtDouble;
                        propVal.SetValueSI(tempCurve, false);
                    }
                    else
                    {
                        assay.MicroCuts[i, propID2].SetValueSI(tempCurve, false);
                    }

                    if(assay.MicroCuts[i, propID3] == null)
                    {
                        IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(i, propID3);
                        propVal.VType = AfamValueType.vtDouble;
                        propVal.SetValueSI(tempMCurve, false);
                    }
                    else
                    {
                        assay.MicroCuts[i, propID3].SetValueSI(tempMCurve, false);
                    }
                     
                     
                }
            }
        }
    }
}

/*
 * Turns an assay's molecular-characterization settings into regression inputs, writes regression
 * results back into the assay, picks a molecular profile from a match table, and writes diagnostic
 * text files. The Get methods build VaryData lists, RegressionInfo tolerance and iteration limits,
 * and fit flags from assay.MolChar. The Put methods write status, estimates and errors into the
 * assay's RegressionEst and RegressionErr tables. FitData.fitNames ties the two sides together:
 * fit position i in GetMolFitFromAssay and (int)FitType in PutRegResultInAssay both refer to
 * fitNames[i]. The Dump methods run only when the MicroCutFile environment variable enables them,
 * and they index the MolModelSignal arrays by component index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using System.Text;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	public partial class PropCalculatorWrapper : IAfamCalculateAssay
	{
	    /// <summary>
	    /// Returns the same two regression variables for every assay, whatever its distributions
	    /// hold: DistP1 at index 0 bounded 10 to 500 and DistP2 at index 0 bounded 1 to 100. Only
	    /// the tolerance and iteration limit come from the assay. It always returns true.
	    /// </summary>
	    public bool GetIsomerVaryFromAssay(IAfamAssay assay, out List<VaryData> vdata, ref RegressionInfo regInfo)
		{
			bool retCode = true;
			vdata = new List<VaryData>();

			VaryData vartmp;

			vartmp = new VaryData(VaryType.DistP1, 0, 10.0, 500.0);
			vdata.Add(vartmp);

			vartmp = new VaryData(VaryType.DistP2, 0, 1.0, 100.0);
			vdata.Add(vartmp);

			regInfo.regTol = assay.MolChar.RegTol;
			regInfo.regMaxIter = assay.MolChar.RegMaxIter;
			return retCode;
		}

        /// <summary>
        /// Collects regression variables in a fixed order: distribution parameters, then class
        /// weights, then viscosity parameters. A null RequiredClass turns off class filtering. The
        /// filter matches distributions by BelongToClass and class weights by MCParamName, and
        /// viscosity parameters are never filtered. It always returns true and always fills
        /// regInfo.
        /// </summary>
        public bool GetMolVaryFromAssay(IAfamAssay assay, out List<VaryData> vdata, 
			ref RegressionInfo regInfo, string[] RequiredClass)
		{
			bool retCode = true;
			vdata = new List<VaryData>();

			VaryData vartmp;

			List<IAfamAssayMCMolDist> 
				molDist = assay.MolChar.ListMolDistribution;

			bool 
				needDist;
			bool 
				needP1;
			IAfamAssayMCParamBase
				param;
			// The index i is the position in ListMolDistribution, counting items the filter skips.
			// A VaryData index therefore refers to the assay list, not to the filtered set.
			for (int i = 0; i < molDist.Count; i++)
			{
				IAfamAssayMCMolDist
					aitem = molDist[i];
				if(RequiredClass!=null && ! RequiredClass.Contains(aitem.BelongToClass))
					continue;
				DistType tdd = (DistType)aitem.FunctionType;
				// A Uniform distribution gets no Parameter1 variable. Every other function type
				// does.
				needDist =
					!(tdd == DistType.Uniform);
				// needP1 controls Parameter2. Only the Gamma and Discrete types get a second
				// regressed parameter.
				needP1 =
					(int) tdd == (int) DistType.Gamma ||
					tdd == DistType.Discrete;
				param = aitem.Parameter1;
				// A parameter becomes a variable only if it is flagged for regression and its
				// lower bound is strictly below its upper bound. Equal or reversed bounds leave it
				// fixed.
				if (needDist && (param.MCToBeRegressed && (param.LowerBound<param.UpperBound)))
                {
					vartmp = new VaryData(VaryType.DistP1, i, 
						param.LowerBound, param.UpperBound);
					vdata.Add(vartmp);
				}
				param = aitem.Parameter2;
				if (needP1 && (param.MCToBeRegressed && (param.LowerBound<param.UpperBound)))
				{
					vartmp = new VaryData(VaryType.DistP2, i, 
						param.LowerBound, param.UpperBound);
					vdata.Add(vartmp);
				}
			}

			List<IAfamAssayMCParamBase>
				bpVector;
			bpVector = assay.MolChar.ListClassWeight;
			for (int i = 0; i < bpVector.Count; i++)
			{
				IAfamAssayMCParamBase
					aitem = bpVector[i];
				if(RequiredClass!=null && ! RequiredClass.Contains(aitem.MCParamName))
					continue;
				// The VaryData index is the position FindClass returns for the name, not the loop
				// position in ListClassWeight.
				int k = MolModelSignal.FindClass(aitem.MCParamName);
				if(aitem.MCToBeRegressed && (aitem.LowerBound<aitem.UpperBound))
				{
					// Class-weight bounds are scaled by 0.01, so assay bounds 20 and 80 become 0.2
					// and 0.8. Distribution and viscosity bounds are passed through unscaled.
					VaryData vdtmp = new VaryData(
						VaryType.ClassWt, k,
						0.01 * aitem.LowerBound, 
						0.01 * aitem.UpperBound);
					vdata.Add(vdtmp);
				}
			}
			
			List<IAfamAssayMCParamBase>
				viscVector;
			viscVector = assay.MolChar.ListViscosity;
			for (int i = 0; i < viscVector.Count; i++)
			{
				IAfamAssayMCParamBase
					aitem = viscVector[i];
				// The index comes from MolModelProf.FindParam using the parameter name, so list
				// order in the assay does not matter here.
				int k = MolModelProf.FindParam(aitem.MCParamName);
				if(aitem.MCToBeRegressed && (aitem.LowerBound<aitem.UpperBound))
				{
					VaryData vdtmp = new VaryData(
						VaryType.ViscParam, k,
						aitem.LowerBound, 
						aitem.UpperBound);
					vdata.Add(vdtmp);
				}
			}

			// Copied after all three lists are built. The assay values are used even when no
			// variable qualified and vdata is empty.
			regInfo.regTol = assay.MolChar.RegTol;
			regInfo.regMaxIter = assay.MolChar.RegMaxIter;
			return retCode;
		}

        /// <summary>
        /// Builds arrays parallel to FitData.fitNames, so element i belongs to fitNames[i]. A name
        /// missing from ListRegData leaves propIncl[i] false and stdDev[i] at its default 0. For
        /// example, with fit names {A, B} and only B in the dictionary, the results are propIncl
        /// {false, true} and stdDev {0, sd(B)}. It always returns true.
        /// </summary>
        public bool GetMolFitFromAssay(IAfamAssay assay, out bool doreg, 
			out bool complete, out bool[] propIncl, out double[] stdDev)
		{
			bool retCode = true;
			doreg = assay.MolChar.EnableRegression;
			complete = assay.MolChar.InputComplete;
			int 
				nfit = FitData.fitNames.Length;
			propIncl = new bool[nfit];
			stdDev = new double[nfit];
			for (int i = 0; i < nfit; i++)
			{
				propIncl[i] = false;
				string
					aname = FitData.fitNames[i];
				// The lookup uses the exact fit name as the dictionary key, so a name spelled
				// differently counts as not included.
				if(assay.MolChar.ListRegData.ContainsKey(aname))
				{
					IAfamAssayMCRegData
						bitem = assay.MolChar.ListRegData[aname];
					propIncl[i] = true;
					stdDev[i] = bitem.MCRegStdDev;
				}
			}
			return retCode;
		}

        /// <summary>
        /// The objective label and residual are written on every call. Flag, text and iteration
        /// count come from regInfo only when regression was run.
        /// </summary>
        public void PutMolStatusInAssay(IAfamAssay assay, bool doreg, RegressionInfo regInfo)
		{
			assay.MolChar.ObjectiveFunction = "Sum of squared residuals"; 
			assay.MolChar.Residual = regInfo.residual;
			if (doreg)
			{
				assay.MolChar.RegStatusFlag = regInfo.statusFlag;
				assay.MolChar.RegStatusText = regInfo.statusText;
				assay.MolChar.NumberOfIteration = regInfo.numberIter;
			}
			else
			{
				// Without regression the status flag is forced to 1 and the text is cleared,
				// whatever regInfo holds.
				assay.MolChar.RegStatusFlag = 1; // match not enabled.
				assay.MolChar.RegStatusText = "";
				// Note: NumberOfIteration of assay is not changed!
			}
		}

        /// <summary>
        /// Makes two passes over cutDatas with the same matching logic. The first writes each fit's
        /// actValue into RegressionEst. The second writes each fit's error into RegressionErr.
        /// Existing cells and property instances are reused, and missing ones are created.
        /// </summary>
        public void PutRegResultInAssay(IAfamAssay assay, List<CutFitData> cutDatas)
		{
			foreach(CutFitData cut in cutDatas)
			{
				//****************************************** Filter Data
				bool 
					isFilter = false;
				// Cuts whose name contains "distilCut" are skipped entirely. A null or empty name
				// is not filtered and goes on to matching.
				if (!string.IsNullOrEmpty(cut.cutName) && cut.cutName.Contains("distilCut"))
				{
					isFilter = true;
				}
				if(isFilter)
					continue;
				//****************************************** End Filter Data

				int 
					ucut = -1;
				double 
					ltval = cut.lowTemp,
					utval = cut.uppTemp;
				// A cut matches by exact name and by both lower and upper temperatures within
				// AFAMPreDefineValue.Tol. The loop does not stop at the first hit, so the last
				// matching cut wins.
				for(int j=0; j<assay.RegressionEst.Cuts.Length; j++)
				{
					if(assay.RegressionEst.Cuts[j].Name==cut.cutName
						&& Math.Abs(assay.RegressionEst.Cuts[j].LowerTemperature.ValueSI-ltval)<AFAMPreDefineValue.Tol
						&& Math.Abs(assay.RegressionEst.Cuts[j].UpperTemperature.ValueSI-utval)<AFAMPreDefineValue.Tol)
						ucut = j;
				}
				// An unmatched cut ends this whole pass, so later cuts in cutDatas are not written
				// to RegressionEst. The RegressionErr pass still runs.
				if(ucut<0)
				{
					break;
				}
				IAfamCutDescription
					assayCut = assay.RegressionEst.Cuts[ucut];
				for (int ifit = 0; ifit<cut.fitData.Count; ifit++)
				{
					FitData ft = cut.fitData[ifit];
					FitType ftype = ft.fitType;
                    double pvalue = ft.paramValue;
                    double avalue = ft.actValue;
					// parameter name
					string 
						aname = FitData.fitNames[(int) ftype];
                    // Property Instance
                    IEnumerable<IAfamPropertyInstance> propInst = assay.RegressionEst.Properties.PropertyInstancesForProperty(aname);
                    // Picks the property instance the value belongs to. Properties with several
                    // instances are told apart by their Parameter value.
                    IAfamPropertyInstance instance = null;
					// check for singleton properties
                    if (propInst.Any())
                    {
                        // A paramValue equal to FEMPTY means the fit carries no parameter, so the
                        // first existing instance of the property is used.
                        if (pvalue == FEMPTY)
                        {
                            instance = propInst.First();
                        }
                        else
                        {
                            // Chooses the instance whose parameter lies within Tol of pvalue. If
                            // several do, the last one wins.
                            foreach (IAfamPropertyInstance instanceL in propInst)
                            {
                                 if (Math.Abs(instanceL.Parameter.ValueSI - pvalue) < AFAMPreDefineValue.Tol)
                                     instance = instanceL;
                            }
                        }
                    }
                    // With no match, a new instance is created. For example, a fit at parameter
                    // 0.5 with only an instance at 0.3 gets a new instance set to 0.5. A FEMPTY
                    // parameter leaves the new instance's parameter untouched.
                    if (instance == null)
                    {
                        instance = assay.RegressionEst.Properties.CreatePropertyInstance(aname);
                        if (pvalue != FEMPTY)
                            instance.Parameter.ValueSI = pvalue;
                    }
                    // The indexer is checked first and a cell is created only when it returns
                    // null. The value is then overwritten either way.
                    IAfamPropertyValue val = assay.RegressionEst[assayCut, instance];
                    if (val == null)
                        val = assay.RegressionEst.CreateAt(assayCut, instance);
                    val.ValueSI = avalue;
				}
			}
            // Second pass: same filtering, cut matching and instance selection as above, but
            // against RegressionErr, storing ft.error instead of ft.actValue.
            foreach (CutFitData cut in cutDatas)
            {
                //****************************************** Filter Data
                bool
                    isFilter = false;
                if (!string.IsNullOrEmpty(cut.cutName) && cut.cutName.Contains("distilCut"))
                {
                    isFilter = true;
                }
                if (isFilter)
                    continue;
                //****************************************** End Filter Data

                int
                    ucut = -1;
                double
                    ltval = cut.lowTemp,
                    utval = cut.uppTemp;
                for (int j = 0; j < assay.RegressionErr.Cuts.Length; j++)
                {
                    if (assay.RegressionErr.Cuts[j].Name == cut.cutName
                        && Math.Abs(assay.RegressionErr.Cuts[j].LowerTemperature.ValueSI - ltval) < AFAMPreDefineValue.Tol
                        && Math.Abs(assay.RegressionErr.Cuts[j].UpperTemperature.ValueSI - utval) < AFAMPreDefineValue.Tol)
                        ucut = j;
                }
                // An unmatched cut likewise ends this pass, leaving the remaining cuts' errors
                // unwritten.
                if (ucut < 0)
                {
                    break;
                }
                IAfamCutDescription
                    assayCut = assay.RegressionErr.Cuts[ucut];
                for (int ifit = 0; ifit < cut.fitData.Count; ifit++)
                {
                    FitData ft = cut.fitData[ifit];
                    FitType ftype = ft.fitType;
                    double pvalue = ft.paramValue;
                    double evalue = ft.error;
                    // parameter name
                    string
                        aname = FitData.fitNames[(int)ftype];
                    // Property Instance
                    IEnumerable<IAfamPropertyInstance> propInst = assay.RegressionErr.Properties.PropertyInstancesForProperty(aname);
                    IAfamPropertyInstance instance = null;
                    // check for singleton properties
                    if (propInst.Any())
                    {
                        if (pvalue == FEMPTY)
                        {
                            instance = propInst.First();
                        }
                        else
                        {
                            foreach (IAfamPropertyInstance instanceL in propInst)
                            {
                                if (Math.Abs(instanceL.Parameter.ValueSI - pvalue) < AFAMPreDefineValue.Tol)
                                    instance = instanceL;
                            }
                        }
                    }
                    if (instance == null)
                    {
                        instance = assay.RegressionErr.Properties.CreatePropertyInstance(aname);
                        if (pvalue != FEMPTY)
                            instance.Parameter.ValueSI = pvalue;
                    }
                    IAfamPropertyValue val = assay.RegressionErr[assayCut, instance];
                    if (val == null)
                        val = assay.RegressionErr.CreateAt(assayCut, instance);
                    val.ValueSI = evalue;
                }
            }
		}

        /// <summary>
        /// Does nothing if the assay already has a profile name. Otherwise it looks one up by
        /// region, country, well and assay name. A null lookup leaves the assay unchanged. A found
        /// profile is applied through SetSelectedMolecularProfile before ProfileName is recorded.
        /// </summary>
        public void FindProfforAssay(IAfamAssay assay)
		{
            if(assay.Description.ProfileName != null)
			{
			    return;
			}

			// The match table is loaded before every lookup that gets past the early return.
			MolModelMatch.LoadMolModelMatchCSV();

			string 
				aregion = assay.Description.Region,
				acountry = assay.Description.Country,
				awell = assay.Description.Well,
				aname = assay.Name;

			string molprof = MolModelMatch.FindProf(aregion, 
				acountry, awell, aname);
            
			if (molprof == null)
				return;

	        SetSelectedMolecularProfile(assay, molprof, true);	
			assay.Description.ProfileName = molprof;
		}

        /// <summary>
        /// Each Dump method is off when MicroCutFile is unset, "0", or "false" in any case. Letters
        /// in the value then choose the output, and the Contains check is case-sensitive, so only
        /// an uppercase "P" turns this file on. Files are appended to in the working directory, and
        /// any exception is swallowed.
        /// </summary>
        public void DumpMCUnmappedPureComponent(string molAssayName, List<string> UnmappedComponents, string logDateTime)
        {
            string
                logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if ((logenv != null) && (logenv != "0") && (logenv.ToUpperInvariant() != "FALSE"))
            {
                try
                {
                    string
                        fname = molAssayName;
                    if (logenv.Contains("P"))
                    {
                        // The second StreamWriter argument true opens the file in append mode.
                        // Repeated calls with the same assay name and logDateTime add to one file.
                        TextWriter tw = new StreamWriter("MCUnmappedPureComponentsAndLumpsList_" + fname + "_" + logDateTime + ".txt", true);

                        foreach (string str in UnmappedComponents)
                        {
                            tw.WriteLine(str);
                        }
                        tw.Close();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Enabled by "B". Writes only three lines: a begin marker, the column header and an end
        /// marker. They go to the same MCIsomerList file the DumpMCIsomerList overloads append to
        /// when "A" is also set. The arrays are fetched before the letter check, so a failure there
        /// is swallowed even when "B" is absent.
        /// </summary>
        public void DumpMCPureComponentList(string dataSource, DataQuality[] fixedComponentFlag, double[] massFrac, MolModelAssay molAssay, string logDateTime)
        {
            string
                logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if ((logenv != null) && (logenv != "0") && (logenv.ToUpperInvariant() != "FALSE"))
            {
                try
                {

                    string
                        fname = molAssay.name;

                    string[]
                        comp = MolModelSignal.Comp();
                    int[]
                        paraffinBranchCount = MolModelSignal.ParaffinBranchCount();
                    int[]
                         rings = MolModelSignal.AromaticRings();
                    int[]
                        naphtheneRings = MolModelSignal.NaphthenicRings();
                    int[]
                        numCarbon = MolModelSignal.NumCarbon();
                    int[]
                        dbe = MolModelSignal.MoleculeDBE();
                    double[]
                        mw = MolModelSignal.MW(),
                        tbk = MolModelSignal.Tbk(),
                        stdDen = MolModelSignal.StdDen();
                    double[]
                        massf = molAssay.MassFrac(),
                        volf = molAssay.VolFrac(),
                        molf = molAssay.MolFrac();

                    if (logenv.Contains("B"))
                    {
                        TextWriter tw = new StreamWriter("MCIsomerList_" + fname + "_" + logDateTime + ".txt", true);

                        tw.WriteLine("FILTER;" + dataSource + ";Begins");
                        tw.WriteLine("FILTER;" + dataSource + ";Signal / Lump;;Comp. ID;CN;Paraffin Branches;Naphthene Rings;Aromatic Rings;DBE;TbK;Density;MW;;MassFrac;VolFrac;MolFrac");
                        tw.WriteLine("FILTER;" + dataSource + ";Ends");
                        tw.Close();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Enabled by "A". Each isomerStringList item is a colon-separated list of component
        /// indices. Each item gets a line with colons turned into semicolons, then one property row
        /// per index. Empty tokens are skipped, so "3:7:" yields rows for 3 and 7 only.
        /// </summary>
        public void DumpMCIsomerList(string dataSource, List<string> isomerStringList, MolModelAssay molAssay, string logDateTime)
        {
            string
                logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if ((logenv != null) && (logenv != "0") && (logenv.ToUpperInvariant() != "FALSE"))
            {
                try
                {

                    string
                        fname = molAssay.name;

                    string[]
                        comp = MolModelSignal.Comp();
                    int[]
                        paraffinBranchCount = MolModelSignal.ParaffinBranchCount();
                    int[]
                         rings = MolModelSignal.AromaticRings();
                    int[]
                        naphtheneRings = MolModelSignal.NaphthenicRings();
                    int[]
                        numCarbon = MolModelSignal.NumCarbon();
                    int[]
                        dbe = MolModelSignal.MoleculeDBE();
                    double[]
                        mw = MolModelSignal.MW(),
                        tbk = MolModelSignal.Tbk(),
                        stdDen = MolModelSignal.StdDen();
                    double[]
                        massf = molAssay.MassFrac(),
                        volf = molAssay.VolFrac(),
                        molf = molAssay.MolFrac();

                    double[]
                        ron = MolModelSignal.RONClear(),
                        mon = MolModelSignal.MONClear();

                    if (logenv.Contains("A"))
                    {
                        TextWriter tw = new StreamWriter("MCIsomerList_" + fname + "_" + logDateTime + ".txt", true);

                        tw.WriteLine("FILTER;" + dataSource + ";Begins");
                        tw.WriteLine("FILTER;" + dataSource + ";Signal / Lump;;Comp. ID;CN;Paraffin Branches;Naphthene Rings;Aromatic Rings;DBE;TbK;Density;MW;;MassFrac;VolFrac;MolFrac;;MON;MONContribution;RON;RONContribution");
                        foreach (string item in isomerStringList)
                        {
                            tw.WriteLine("FILTER;" + dataSource.ToString() + ";MolModelPure Index List / Signal Array;" + item.Replace(':', ';'));
                            string[] pc = item.Split(':');
                            foreach (string item2 in pc)
                            {
                                if (item2 != "")
                                {
                                    StringBuilder sb = new StringBuilder();
                                    // The same index k reads both the MolModelSignal arrays and
                                    // the assay fraction arrays, so both must share component
                                    // ordering. A non-numeric token throws and ends the dump
                                    // through the outer catch.
                                    int k = Convert.ToInt32(item2);
                                    sb.Append("FILTER;" + dataSource + ";MolModelPure Comp ID");
                                    sb.Append(";");
                                    sb.Append(";");
                                    sb.Append(comp[k].ToString() + ";");
                                    sb.Append(numCarbon[k].ToString() + ";");
                                    sb.Append(paraffinBranchCount[k].ToString() + ";");
                                    sb.Append(naphtheneRings[k].ToString() + ";");
                                    sb.Append(rings[k].ToString() + ";");
                                    sb.Append(dbe[k].ToString() + ";");
                                    sb.Append(tbk[k].ToString() + ";");
                                    sb.Append(stdDen[k].ToString() + ";");
                                    sb.Append(mw[k].ToString() + ";");
                                    sb.Append(";");
                                    sb.Append(massf[k].ToString() + ";");
                                    sb.Append(volf[k].ToString() + ";");
                                    sb.Append(molf[k].ToString() + ";");
                                    sb.Append(";");
                                    // Each contribution column is the octane value times the
                                    // component's volume fraction. For example, MON 90 with volume
                                    // fraction 0.1 gives 9.
                                    sb.Append(mon[k].ToString() + ";" + (mon[k]*volf[k]).ToString() + ";");
                                    sb.Append(ron[k].ToString() + ";" + (ron[k] * volf[k]).ToString() + ";");
                                    tw.WriteLine(sb.ToString());
                                }
                            }
                        }
                        tw.WriteLine("FILTER;" + dataSource + ";Ends");
                        tw.Close();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes two optional files. "B" gives MBReactorArray with one line per MBRXRNames entry,
        /// reading the three RXN arrays at the same position. "C" gives MBReactorInfo, which
        /// averages signal properties over the components grouped under each mbComponentInfo key.
        /// </summary>
        public void DumpMBReactorArray(string dataSource, MolModelAssay molAssay, Dictionary<string, string> mbComponentInfo, 
            double[] RXNMassFrac, double[] RXNMolFrac, double[] RXNVolFrac, string[] MBRXRNames, string logDateTime)
        {
            string
                logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if ((logenv != null) && (logenv != "0") && (logenv.ToUpperInvariant() != "FALSE"))
            {
                try
                {
                    string
                        fname = molAssay.name;

                    string[]
                        comp = MolModelSignal.Comp();
                    int[]
                        numCarbon = MolModelSignal.NumCarbon(),
                        nitrogenCount = MolModelSignal.NitrogenCount(),
                        sulfurCount = MolModelSignal.SulfurCount(),
                        oxygenCount = MolModelSignal.OxygenCount(),
                        dbe = MolModelSignal.MoleculeDBE(),
                        rings = MolModelSignal.AromaticRings(),
                        naphtheneRings = MolModelSignal.NaphthenicRings(),
                        paraffinBranchCount = MolModelSignal.ParaffinBranchCount();
                    double[]
                        mw = MolModelSignal.MW(),
                        tbk = MolModelSignal.Tbk(),
                        stdDen = MolModelSignal.StdDen();
                    double[]
                        massf = molAssay.MassFrac(),
                        volf = molAssay.VolFrac(),
                        molf = molAssay.MolFrac();

                    double[]
                        tbkVec = MolModelSignal.Tbk(),
                        stdDenVec = MolModelSignal.StdDen(),
                        viscAVec = MolModelSignal.ViscA(),
                        viscBVec = MolModelSignal.ViscB(),
                        viscCVec = MolModelSignal.ViscC(),
                        paccCount = MolModelSignal.PACCCount(),
                        denAVec = MolModelSignal.DenA(),
                        denBVec = MolModelSignal.DenB(),
                        denCVec = MolModelSignal.DenC(),
                        denTLVec = MolModelSignal.DenTL(),
                        denTUVec = MolModelSignal.DenTU(),
                        vp100f = MolModelSignal.Vp100F(),
                        ccrWTVec = MolModelSignal.CcrWT(),
                        monVec = MolModelSignal.MONClear(),
                        ronVec = MolModelSignal.RONClear(),
                        cetaneNumVec = MolModelSignal.CetaneNumber();

                    if (logenv.Contains("B"))
                    {
                        TextWriter tw = new StreamWriter("MBReactorArray_" + fname + "_" + logDateTime + ".txt", true);
                        tw.WriteLine("MBComponentName;MassFraction;VolFraction;MolFraction");

                        for (int k = 0; k < MBRXRNames.Length; k++)
                        {
                            // Columns are written as mass, volume, mole to match the header,
                            // although the parameters arrive in mass, mole, volume order.
                            tw.WriteLine(MBRXRNames[k].ToString() + ";" + RXNMassFrac[k].ToString() + ";" + RXNVolFrac[k].ToString() + ";" + RXNMolFrac[k].ToString());
                        }
                        tw.Close();
                    }
                    if (logenv.Contains("C"))
                    {
                        TextWriter tw = new StreamWriter("MBReactorInfo_" + fname + "_" + logDateTime + ".txt", true);
                        tw.WriteLine(
                            "MBComponentName/MCIndex;MCMassFrac;MCVolFrac;MCMolFrac;IsomerCount;" + 
                            "MbMassFrac;MbVolFrac;MbMolFrac;MCCompID;CN#;N#;S#;O#;DBE;ARing#;NRing#;BranchCount");

                        foreach (KeyValuePair<string, string> kvp in mbComponentInfo)
                        {
                            double 
                                Tbk = 0, 
                                StdDen = 0, 
                                ViscA = 0, 
                                ViscB = 0, 
                                ViscC = 0, 
                                PACCCount = 0, 
                                DenA = 0, 
                                DenB = 0, 
                                DenC = 0, 
                                DenTL = 0, 
                                DenTU = 0,
                                Vp100F = 0,
                                CcrWT = 0,
                                MONClear = 0,
                                RONClear = 0,
                                CetaneNumber = 0;

                            // Each dictionary value holds lines split on Environment.NewLine. Each
                            // line must start with an integer component index before its first
                            // semicolon. A line that doesn't, including an empty one, throws and
                            // ends the dump through the outer catch.
                            string[] val = kvp.Value.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                            foreach (string vals in val)
                            {
                                string[] indiVal = vals.Split(';');
                                int valInd = Convert.ToInt32(indiVal[0]);
                                // Each property is a plain unweighted mean over the key's lines,
                                // computed in double arithmetic. For example, three components
                                // with Tbk 400, 410 and 420 each add a third, giving 410.
                                Tbk += tbkVec[valInd] * 1 / val.Length;
                                StdDen += stdDenVec[valInd] * 1 / val.Length;

                                ViscA += viscAVec[valInd] * 1 / val.Length;
                                ViscB += viscBVec[valInd] * 1 / val.Length;
                                ViscC += viscCVec[valInd] * 1 / val.Length;
                                PACCCount += paccCount[valInd] * 1 / val.Length;
                                DenA += denAVec[valInd] * 1 / val.Length;
                                DenB += denBVec[valInd] * 1 / val.Length;
                                DenC += denCVec[valInd] * 1 / val.Length;
                                DenTL += denTLVec[valInd] * 1 / val.Length;
                                DenTU += denTUVec[valInd] * 1 / val.Length;
                                Vp100F += vp100f[valInd] * 1 / val.Length;
                                CcrWT += ccrWTVec[valInd] * 1 / val.Length;

                                MONClear += monVec[valInd] * 1 / val.Length;
                                RONClear += ronVec[valInd] * 1 / val.Length;
                                CetaneNumber += cetaneNumVec[valInd] * 1 / val.Length;
                            }

                            // The summary line holds the key, an empty field, then the 16 averages
                            // in the order of the accumulators above.
                            tw.WriteLine(kvp.Key + ";" + 
                                ";" + Tbk.ToString() + ";" + StdDen.ToString() + ";" + ViscA.ToString() + ";" + ViscB.ToString() + ";" + ViscC.ToString() + ";" + PACCCount.ToString() + ";" + DenA.ToString() + ";" + DenB.ToString() + ";" + DenC.ToString() + ";" + DenTL.ToString() + ";" + DenTU.ToString() + ";" + Vp100F.ToString() + ";" + CcrWT.ToString() + ";" + MONClear.ToString() + ";" + RONClear.ToString() + ";" + CetaneNumber.ToString()
                                );

                            // Each original line is written back unchanged, followed by that
                            // component's id, carbon count, heteroatom counts, DBE, ring counts
                            // and branch count.
                            foreach (string vals in val)
                            {
                                string[] indiVal = vals.Split(';');
                                int valInd = Convert.ToInt32(indiVal[0]);
                                tw.WriteLine(vals + ";" + comp[valInd].ToString() + ";" + numCarbon[valInd].ToString() + ";" + nitrogenCount[valInd].ToString() + ";" + sulfurCount[valInd].ToString() + ";" + oxygenCount[valInd].ToString() + ";" + dbe[valInd].ToString() + ";" + rings[valInd].ToString() + ";" + naphtheneRings[valInd].ToString() + ";" + paraffinBranchCount[valInd].ToString()
                                    );
                            }
                        }

                        tw.Close();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Behaves like the other DumpMCIsomerList overload, but first writes P1, P2 and the
        /// probability array of isomerDist[0], and its rows stop at the mole fraction with no
        /// octane columns. Only the first element of isomerDist is read.
        /// </summary>
        public void DumpMCIsomerList(string dataSource, List<string> isomerStringList, MolModelAssay molAssay, MolModelDist[] isomerDist, string logDateTime)
        {
            string
                logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if ((logenv != null) && (logenv != "0") && (logenv.ToUpperInvariant() != "FALSE"))
            {
                try
                {
                    string 
                        fname = molAssay.name;

                    string[] 
                        comp = MolModelSignal.Comp();
                    int[] 
                        paraffinBranchCount = MolModelSignal.ParaffinBranchCount();
                    int[] 
                        rings = MolModelSignal.AromaticRings();
                    int[] 
                        naphtheneRings = MolModelSignal.NaphthenicRings();
                    int[] 
                        numCarbon = MolModelSignal.NumCarbon();
                    int[] 
                        dbe = MolModelSignal.MoleculeDBE();
                    double[] 
                        mw = MolModelSignal.MW(), 
                        tbk = MolModelSignal.Tbk(), 
                        stdDen = MolModelSignal.StdDen();
                    double[] 
                        massf = molAssay.MassFrac(), 
                        volf = molAssay.VolFrac(),
                        molf = molAssay.MolFrac();

                    string
                        isomerDistString = string.Empty;

                    // Builds the probabilities as a semicolon-terminated list. For example, prob
                    // {0.2, 0.8} becomes "0.2;0.8;". This runs before the "A" check, so an empty
                    // isomerDist throws and is swallowed even when "A" is absent.
                    for (int k = 0; k < isomerDist[0].prob.Length; k++)
                    {
                        isomerDistString = isomerDistString + isomerDist[0].prob[k].ToString() + ";";
                    }

                    string
                        boundedIsomerRes = isomerDist[0].p1.ToString() + ";" + isomerDist[0].p2.ToString() + ";" + isomerDistString;

                    if (logenv.Contains("A"))
                    {
                        TextWriter tw = new StreamWriter("MCIsomerList_" + fname + "_" + logDateTime + ".txt", true);

                        tw.WriteLine("FILTER;P1;P2;ProbArray");
                        tw.WriteLine("FILTER;" + boundedIsomerRes);
                        tw.WriteLine("FILTER;" + dataSource + ";Begins");
                        tw.WriteLine("FILTER;" + dataSource + ";Signal / Lump;;Comp. ID;CN;Paraffin Branches;Naphthene Rings;Aromatic Rings;DBE;TbK;Density;MW;;MassFrac;VolFrac;MolFrac");
                        
                        foreach (string item in isomerStringList)
                        {
                            tw.WriteLine("FILTER;" + dataSource.ToString() + ";MolModelPure Index List / Signal Array;" + item.Replace(':', ';'));
                            string[] pc = item.Split(':');
                            foreach (string item2 in pc)
                            {
                                if (item2 != "")
                                {								
                                    StringBuilder sb = new StringBuilder();
                                    int k = Convert.ToInt32(item2);
                                    sb.Append("FILTER;" + dataSource + ";MolModelPure Comp ID");
                                    sb.Append(";");
                                    sb.Append(";");
                                    sb.Append(comp[k].ToString() + ";");
                                    sb.Append(numCarbon[k].ToString() + ";");
                                    sb.Append(paraffinBranchCount[k].ToString() + ";");
                                    sb.Append(naphtheneRings[k].ToString() + ";");
                                    sb.Append(rings[k].ToString() + ";");
                                    sb.Append(dbe[k].ToString() + ";");
                                    sb.Append(tbk[k].ToString() + ";");
                                    sb.Append(stdDen[k].ToString() + ";");
                                    sb.Append(mw[k].ToString() + ";");
                                    sb.Append(";");
                                    sb.Append(massf[k].ToString() + ";");
                                    sb.Append(volf[k].ToString() + ";");
                                    sb.Append(molf[k].ToString() + ";");									
                                    tw.WriteLine(sb.ToString());
                                }
                            }
                        }
                        tw.WriteLine("FILTER;" + dataSource + ";Ends");
                        tw.Close();
                    }
                }
                catch
                {
                }
            }
        }
    }
}

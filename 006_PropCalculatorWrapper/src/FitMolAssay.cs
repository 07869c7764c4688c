/*
 * Fits a molecular model of an assay with an external non-linear solver and then prints how well
 * the fitted values match the measured ones. Each method loads a solver factory from a native
 * library by file name and sets print and convergence options on it. It then builds a
 * FitMolAssayNLA problem object from the assay fit data and drives the solver step by step until
 * it stops answering Continue. The outcome, status text and iteration count are written into the
 * caller's RegressionInfo. If the problem object recorded initial calculated values, a table of
 * spec values, calculated values and residuals is written through the wrapper's message handler.
 * RunNLESolverIsomer follows the same path but also gives the problem object isomer distributions
 * and signal arrays and segments.
 */
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;


namespace BelneLia.TorroRex.PropCalculatorWrapper
  {
  /// <summary>
  /// Holds only static methods, so nothing is kept between runs. Everything a run needs comes in
  /// through the arguments or lives in the FitMolAssayNLA instance created inside each call.
  /// </summary>
  public class FitMolAssay
    {
    /// <summary> 
    /// Initialize and run the non-linear equation solver for molecular characterization
    /// </summary> 
    [STAThread]
    public static bool RunNLESolver(AssayFitData assayData, PropCalculatorWrapper wrapper, IAfamAssay assay, List<VaryData> vdata, RegressionInfo regInfo)
      {
      // Returns true only when the last SolveStep result is Success. If the solver library cannot
      // be loaded, the method returns false before anything is solved. Every other outcome is
      // reported through regInfo and the output device. wrapper, assayData.molAssay and
      // assay.MolChar are dereferenced before any check, so they must not be null.
      AMOS.AMOSretcode rc;
      int nF;
      // The one handler carries the header, the load error, the solver's own output and the final
      // table. It is passed to both the problem object and the solver, so all their text goes to
      // the same device as this method's.
      AMOS.IAMOSMessagesHandler msgh = wrapper.AosMsgHandler();
      MolModelAssay molassay = assayData.molAssay;
      // Class weights come from the assay's molecular characterization, not from assayData, and go
      // straight into the problem object's constructor.
      List<IAfamAssayMCParamBase> classweights = assay.MolChar.ListClassWeight;

      nF = 0;
      // The header names the assay being fitted: name, field, country and region on one line, the
      // profile name on the next. This String.Format call has no culture argument, unlike the
      // table formatting further down.
      msgh.WriteToOutputDevice(String.Format("\n Using molecular-based approach" +
                                              "\n Assay: {0}  Field: {1}  Country: {2}  Region: {3}" +
                                              "\n Profile: {4}\n",
                                              molassay.name, molassay.field, molassay.country, molassay.region,
                                              molassay.profName));

      //*** Set and compile equations
      AMOS.IAMOSNonLinearEquationSolverFactory solverFactory = null;//Internal solver factory interface
      // Creating the factory loads the native solver by file name. Any exception is caught without
      // rethrow, reported as two lines and turned into a false return, so regInfo is left exactly
      // as the caller passed it.
      try
        {
        solverFactory = new AMOSNonLinear.NonLinearSolverFactory("aos_nl2sol.dll");
        }
      catch
        {
        msgh.WriteToOutputDevice("RunNLESolver: Failed to load aos_nl2sol solver.  Please verify that\n");
        msgh.WriteToOutputDevice("  the required Bravilio Open Solver of the correct version is installed.\n");
        return false;//With error message
        }

      // The factory is used as a parameter table through an as-cast. All options below are set
      // before CreateSolver runs.
      AMOS.IAMOSParameterTable solPar = solverFactory as AMOS.IAMOSParameterTable;
      // Of the four print-named options, ParPrt gets 0 and X0Prt, SolPrt and StatPrt get 1.
      solPar.SetParameter("ParPrt", 0);
      solPar.SetParameter("X0Prt", 1);
      solPar.SetParameter("SolPrt", 1);
      solPar.SetParameter("StatPrt", 1);

      // NumJac and EpsFcn are fixed constants here, while MaxIter and RelFTol come from regInfo.
      // The iteration limit and the tolerance are therefore the only solver settings a caller can
      // change without editing this method.
      solPar.SetParameter("NumJac", 1);
      solPar.SetParameter("EpsFcn", 1e-12);
      solPar.SetParameter("MaxIter", regInfo.regMaxIter);
      solPar.SetParameter("RelFTol", regInfo.regTol);
      // The problem object is built from the assay data, the handler, the variable list and the
      // class weights. It is handed to CreateSolver as the problem to solve, and after solving it
      // supplies actValue0, F0 and F for the report.
      FitMolAssayNLA nla = new FitMolAssayNLA(assayData, msgh, vdata, classweights);
      AMOS.IAMOSNonLinearEquationSolver solver; //Solver interface
      // The solver is created for this one problem object and handler, and the factory serves this
      // single solve before it is disposed at the end of the method.
      solverFactory.CreateSolver(nla, msgh, out solver);
      // Gives the problem object a reference back to the solver. This call must come after
      // CreateSolver, because the solver only exists from that call on, and before the first
      // SolveStep, so the link exists when solving starts.
      nla.SetSolver(solver);

      //*** Solve
      rc = solver.SolveStep(AMOS.AMOSSolverDirective.Initialize, out nF);
      // Initialize starts the run and each Resume advances it. The loop keeps going only while the
      // solver answers Continue. Any other code, Success or a failure, ends the loop and stays in
      // rc for the status checks below.
      while (AMOS.AMOSretcode.Continue == rc)
        {
        rc = solver.SolveStep(AMOS.AMOSSolverDirective.Resume, out nF);
        }

      // The status starts as converged and is overwritten only when rc is not Success, so a
      // successful run always reports flag 1 and "Converged".
      regInfo.statusFlag = 1;
      regInfo.statusText = "Converged";

      // The extended table is optional. When the solver does not implement it, the as-cast gives
      // null and both the detailed status and the iteration count are skipped, so a failed run
      // keeps flag 2 and "Not Converged".
      var isExt = solver as AMOS.IAMOSExtendedParameterTable;
      object v;
      // Worked example: rc is a failure and the solver reports STATUS 5, so the flag becomes 5 and
      // the text "Possibly false convergence". With STATUS 4 the flag becomes 4 but the text stays
      // "Not Converged", because only 2, 5, 6 and 7 have their own text. A null STATUS gives flag
      // 0.
      if (AMOS.AMOSretcode.Success != rc)
        {
        regInfo.statusFlag = 2;
        regInfo.statusText = "Not Converged";
        if (isExt != null)
          {
          isExt.GetInfo("STATUS", out v);
          // (int)v is an unboxing cast, so a non-null STATUS must be a boxed int or the cast
          // throws.
          regInfo.statusFlag = v == null ? 0 : (int)v;
          if (regInfo.statusFlag == 2)
            regInfo.statusText = "Iteration limit";
          else if (regInfo.statusFlag == 5)
            regInfo.statusText = "Possibly false convergence";
          else if (regInfo.statusFlag == 6)
            regInfo.statusText = "Bad input or undefined function at starting point";
          else if (regInfo.statusFlag == 7)
            regInfo.statusText = "Incorrect bounds";
          }
        // This line is written for every result other than Success, whatever detailed status was
        // found.
        msgh.WriteToOutputDevice("RunNLESolver: problem failed to convrge\n");
        }

      // The iteration count is read after success and failure alike. Null becomes 0, and a
      // non-null value must again be a boxed int.
      if (isExt != null)
        {
        isExt.GetInfo("NUM_ITER", out v);
        regInfo.numberIter = v == null ? 0 : (int)v;
        }
      (solver as IDisposable).Dispose();
      (solverFactory as IDisposable).Dispose();//Release solver factory

      // Invariant culture fixes the decimal separator and exponent style of every number in the
      // table, whatever the machine's regional settings.
      var culturer = System.Globalization.CultureInfo.InvariantCulture;
      // The solver and factory are already disposed here, so the report reads only values held by
      // the problem object. A null actValue0 skips the whole table, but the flush and the return
      // below still run.
      if (nla.actValue0 != null)
        {
        // Column headings. The row format below puts each initial residual right after the initial
        // calculation and each final residual right after the final calculation, matching this
        // order.
        msgh.WriteToOutputDevice("\n Type        Spec Value     Init Calc     Init Res     Final Calc   Final Res   Desc\n");

        int jj = 1; // because F0[0] is Jacobian check residual
        // ii indexes actValue0 from 0 and jj indexes F0 and F from 1, so the two counters stay one
        // apart. Example: cuts with 3 and 2 fit items print five rows using actValue0[0..4] and F0
        // and F[1..5]. The arrays therefore need at least as many entries as all fit items
        // together, and F0 and F one more.
        int ii = 0;
        // Cuts and their fit items are walked in list order. Rows are paired with values purely by
        // position, so this order has to match the order in which the problem object filled its
        // arrays.
        foreach (CutFitData cfd in assayData.cutData)
          {
          // Cut boundaries only feed the description column.
          double sintemp = cfd.lowTemp;
          double suptemp = cfd.uppTemp;
          for (int i = 0; i < cfd.fitData.Count; i++)
            {
            FitData fitparam = cfd.fitData[i];
            FitType ftype = fitparam.fitType;
            string fitname = "Unknown";
            double paramValue = fitparam.paramValue;
            string desc;
            // TBP rows and rows whose paramValue equals the FEMPTY marker print only the range;
            // all others append the parameter. Example: lowTemp 350.4, uppTemp 400.6 and
            // paramValue 50 give "(350 - 401) @ 50", while a TBP row for the same cut gives "(350
            // - 401)". F0 rounds to whole numbers.
            if (ftype == FitType.TBP || paramValue == MolModelProf.FEMPTY)
              desc = string.Format(culturer, "({0:F0} - {1:F0})", sintemp, suptemp);
            else
              desc = string.Format(culturer, "({0:F0} - {1:F0}) @ {2:F0}", sintemp, suptemp, paramValue);

            // Maps the fit type to the label in the first column. The labels are written out by
            // hand and several differ from the enum names, so renaming an enum member does not
            // change the output. A new FitType needs a case here and in the matching switch of
            // RunNLESolverIsomer, or it prints as "Unknown". TBP has no case and prints "Unknown".
            switch (ftype)
              {
              case FitType.StdLiqDens:
                fitname = "StdLiqDens";
                break;

              case FitType.KinVisc:
                fitname = "KinVisc";
                break;

              case FitType.DynVisc:
                fitname = "DynVisc";
                break;

              case FitType.VolPpct:
                fitname = "VolPpct";
                break;

              case FitType.VolNpct:
                fitname = "VolNpct";
                break;

              case FitType.VolApct:
                fitname = "VolApct";
                break;

              case FitType.MassPpct:
                fitname = "MassPpct";
                break;

              case FitType.MassNpct:
                fitname = "MassNpct";
                break;

              case FitType.MassApct:
                fitname = "MassApct";
                break;

              // Yield labels put the basis first: YieldByVol prints "VolYield" and YieldByWt
              // prints "WtYield".
              case FitType.YieldByVol:
                fitname = "VolYield";
                break;

              case FitType.YieldByWt:
                fitname = "WtYield";
                break;

              case FitType.SulfWtP:
                fitname = "SulfWtP";
                break;

              case FitType.UopK:
                fitname = "UopK";
                break;

              case FitType.BureauMinesCorrelationIndex:
                fitname = "BureauMinesCorrelationIndex";
                break;

              case FitType.ReidVP:
                fitname = "ReidVP";
                break;

              case FitType.TrueVP:
                fitname = "TrueVP";
                break;

              case FitType.CarbonWtP:
                fitname = "CarbonWtP";
                break;

              case FitType.HydrogenWtP:
                fitname = "HydrogenWtP";
                break;

              case FitType.CtoHRatio:
                fitname = "CtoHRatio";
                break;

              // These two print with "ByWt" and "ByVol" suffixes instead of the "WtP" and "VolP"
              // endings of their enum names.
              case FitType.ThiopheWtP:
                fitname = "ThiopheByWt";
                break;

              case FitType.ThiopheVolP:
                fitname = "ThiopheByVol";
                break;

              case FitType.LiquidDens:
                fitname = "LiqDens";
                break;

              case FitType.SpecificVol:
                fitname = "SpecVol";
                break;

              // LiquidDens, SpecificVol and MolecularWt print shortened labels, so searching the
              // output for the enum name will not find them.
              case FitType.MolecularWt:
                fitname = "MolWeight";
                break;

              case FitType.TotalAcid:
                fitname = "TotalAcid";
                break;

              case FitType.TotalAcidNumberByVol:
                fitname = "TotalAcidNumberByVol";
                break;

              // C5 labels drop the "Percent" wording and print as "C5Mass" and "C5Vol".
              case FitType.C5WtPercent:
                fitname = "C5Mass";
                break;

              case FitType.C5VolPercent:
                fitname = "C5Vol";
                break;

              // The N+2A and N+A labels contain a plus sign.
              case FitType.NP2AVolPercent:
                fitname = "N+2A";
                break;

              case FitType.NPAVolPercent:
                fitname = "N+A";
                break;

              case FitType.BasicNitrogenByWt:
                fitname = "BasNitroByWt";
                break;

              // The carbon residue types print the short forms "CCRByWt" and "MCCRByWt" rather
              // than their enum names.
              case FitType.ConradsonCarbonByWt:
                fitname = "CCRByWt";
                break;

              case FitType.MicroCRWtPercent:
                fitname = "MCCRByWt";
                break;

              case FitType.WaxWtPercent:
                fitname = "WaxWtP";
                break;

              case FitType.NitrogenByWt:
                fitname = "NitrogenByWt";
                break;

              case FitType.MercapSulfWtPercent:
                fitname = "MercapSulfWtP";
                break;

              case FitType.SulfideWtPercent:
                fitname = "SulfideWtP";
                break;

              case FitType.nC7WtPercent:
                fitname = "nC7WtP";
                break;

              case FitType.NaphAcidWtPercent:
                fitname = "NaphAcidWtP";
                break;

              case FitType.NaphAcidVolPercent:
                fitname = "NaphAcidVolP";
                break;

              case FitType.SaturatesVolPercent:
                fitname = "SaturatesVolP";
                break;

              case FitType.SaturatesWtPercent:
                fitname = "SaturatesWtP";
                break;

              case FitType.RefracIdx:
                fitname = "RefracIdx";
                break;

              case FitType.NaphthalVolPercent:
                fitname = "NaphthalVolP";
                break;

              case FitType.NaphthalWtPercent:
                fitname = "NaphthalWtP";
                break;

              case FitType.NParaffWtPercent:
                fitname = "NParaffWtP";
                break;

              case FitType.NParaffVolPercent:
                fitname = "NParaffVolP";
                break;

              case FitType.iParaffWtPercent:
                fitname = "iParaffWtP";
                break;

              case FitType.iParaffVolPercent:
                fitname = "iParaffVolP";
                break;

              case FitType.GrossHeatingValue:
                fitname = "GHeatingV";
                break;

              case FitType.NetHeatingValue:
                fitname = "NHeatingV";
                break;

              case FitType.MonoAromByWt:
                fitname = "MonoAromByWt";
                break;

              case FitType.DiAromByWt:
                fitname = "DiAromByWt";
                break;

              case FitType.PolyAromByWt:
                fitname = "PolyAromByWt";
                break;

              // From here on, the ring-count families put a hyphen between the family name and the
              // ring part, and "Over" members print with a "+", so AromOver4RingByWt prints
              // "Arom-4+RingByWt".
              case FitType.Arom1RingByWt:
                fitname = "Arom-1RingByWt";
                break;

              case FitType.Arom2RingByWt:
                fitname = "Arom-2RingByWt";
                break;

              case FitType.Arom3RingByWt:
                fitname = "Arom-3RingByWt";
                break;

              case FitType.Arom4RingByWt:
                fitname = "Arom-4RingByWt";
                break;

              case FitType.AromOver4RingByWt:
                fitname = "Arom-4+RingByWt";
                break;

              case FitType.Naphthenes1RingByWt:
                fitname = "Naphthenes-1RingByWt";
                break;

              case FitType.Naphthenes2RingByWt:
                fitname = "Naphthenes-2RingByWt";
                break;

              case FitType.Naphthenes3RingByWt:
                fitname = "Naphthenes-3RingByWt";
                break;

              case FitType.Naphthenes4RingByWt:
                fitname = "Naphthenes-4RingByWt";
                break;

              case FitType.NaphthenesOver4RingByWt:
                fitname = "Naphthenes-4+RingByWt";
                break;

              case FitType.HydroArom1A1NByWt:
                fitname = "HydroArom-1A1NByWt";
                break;

              case FitType.HydroArom1A2NByWt:
                fitname = "HydroArom-1A2NByWt";
                break;

              case FitType.HydroArom1A3NByWt:
                fitname = "HydroArom-1A3NByWt";
                break;

              case FitType.HydroAromNaphthalene1NByWt:
                fitname = "HydroArom-Naphthalene1NByWt";
                break;

              case FitType.HydroAromFluoreneByWt:
                fitname = "HydroArom-FluoreneByWt";
                break;

              case FitType.HydroArom2A2NByWt:
                fitname = "HydroArom-2A2NByWt";
                break;

              case FitType.HydroArom3A1NByWt:
                fitname = "HydroArom-3A1NByWt";
                break;

              case FitType.HydroArom1AOver3NByWt:
                fitname = "HydroArom-1A3+NByWt";
                break;

              case FitType.HydroArom2AOver2NByWt:
                fitname = "HydroArom-2A2+NByWt";
                break;

              case FitType.HydroArom3AOver1NByWt:
                fitname = "HydroArom-3A1+NByWt";
                break;

              case FitType.HydroAromOver3AByWt:
                fitname = "HydroArom-3+AByWt";
                break;

              // "Only" members print with "0A0N" in place of "Only", so NeutralNitrogenOnlyByWt
              // prints "NeutralNitrogen-0A0NByWt". BasicNitrogenRing and Thiophenes follow the
              // same pattern below.
              case FitType.NeutralNitrogenOnlyByWt:
                fitname = "NeutralNitrogen-0A0NByWt";
                break;

              case FitType.NeutralNitrogen1AByWt:
                fitname = "NeutralNitrogen-1AByWt";
                break;

              case FitType.NeutralNitrogen2AByWt:
                fitname = "NeutralNitrogen-2AByWt";
                break;

              case FitType.NeutralNitrogen3AByWt:
                fitname = "NeutralNitrogen-3AByWt";
                break;

              case FitType.NeutralNitrogen1NByWt:
                fitname = "NeutralNitrogen-1NByWt";
                break;

              case FitType.NeutralNitrogen2NByWt:
                fitname = "NeutralNitrogen-2NByWt";
                break;

              case FitType.NeutralNitrogen3NByWt:
                fitname = "NeutralNitrogen-3NByWt";
                break;

              case FitType.NeutralNitrogen1A1NByWt:
                fitname = "NeutralNitrogen-1A1NByWt";
                break;

              case FitType.NeutralNitrogen2A1NByWt:
                fitname = "NeutralNitrogen-2A1NByWt";
                break;

              case FitType.NeutralNitrogen1A2NByWt:
                fitname = "NeutralNitrogen-1A2NByWt";
                break;

              case FitType.NeutralNitrogen2AOver1NByWt:
                fitname = "NeutralNitrogen-2A1+NByWt";
                break;

              case FitType.NeutralNitrogen1AOver2NByWt:
                fitname = "NeutralNitrogen-1A2+NByWt";
                break;

              case FitType.NeutralNitrogenOver3AByWt:
                fitname = "NeutralNitrogen-3+AByWt";
                break;

              case FitType.NeutralNitrogen0AOver3NByWt:
                fitname = "NeutralNitrogen-0A3+NByWt";
                break;

              case FitType.BasicNitrogenRingOnlyByWt:
                fitname = "BasicNitrogenRing-0A0NByWt";
                break;

              case FitType.BasicNitrogenRing1NByWt:
                fitname = "BasicNitrogenRing-1NByWt";
                break;

              case FitType.BasicNitrogenRing1AByWt:
                fitname = "BasicNitrogenRing-1AByWt";
                break;

              case FitType.BasicNitrogenRing1A1NByWt:
                fitname = "BasicNitrogenRing-1A1NByWt";
                break;

              case FitType.BasicNitrogenRing2AByWt:
                fitname = "BasicNitrogenRing-2AByWt";
                break;

              case FitType.BasicNitrogenRing2NByWt:
                fitname = "BasicNitrogenRing-2NByWt";
                break;

              case FitType.BasicNitrogenRing2A1NByWt:
                fitname = "BasicNitrogenRing-2A1NByWt";
                break;

              case FitType.BasicNitrogenRing1A2NByWt:
                fitname = "BasicNitrogenRing-1A2NByWt";
                break;

              case FitType.BasicNitrogenRing3AByWt:
                fitname = "BasicNitrogenRing-3AByWt";
                break;

              case FitType.BasicNitrogenRing3NByWt:
                fitname = "BasicNitrogenRing-3NByWt";
                break;

              case FitType.BasicNitrogenRing2AOver1NByWt:
                fitname = "BasicNitrogenRing-2A1+NByWt";
                break;

              case FitType.BasicNitrogenRing1AOver2NByWt:
                fitname = "BasicNitrogenRing-1A2+NByWt";
                break;

              case FitType.BasicNitrogenRingOver3AByWt:
                fitname = "BasicNitrogenRing-3+AByWt";
                break;

              case FitType.BasicNitrogenRing0AOver3NByWt:
                fitname = "BasicNitrogenRing-0A3+NByWt";
                break;

              case FitType.ThiophenesOnlyByWt:
                fitname = "Thiophenes-0A0NByWt";
                break;

              case FitType.Thiophenes1AByWt:
                fitname = "Thiophenes-1AByWt";
                break;

              case FitType.Thiophenes1NByWt:
                fitname = "Thiophenes-1NByWt";
                break;

              case FitType.Thiophenes1A1NByWt:
                fitname = "Thiophenes-1A1NByWt";
                break;

              case FitType.Thiophenes2AByWt:
                fitname = "Thiophenes-2AByWt";
                break;

              case FitType.Thiophenes2NByWt:
                fitname = "Thiophenes-2NByWt";
                break;

              case FitType.Thiophenes2A1NByWt:
                fitname = "Thiophenes-2A1NByWt";
                break;

              case FitType.Thiophenes1A2NByWt:
                fitname = "Thiophenes-1A2NByWt";
                break;

              case FitType.Thiophenes3AByWt:
                fitname = "Thiophenes-3AByWt";
                break;

              case FitType.Thiophenes3NByWt:
                fitname = "Thiophenes-3NByWt";
                break;

              case FitType.Thiophenes1AOver2NByWt:
                fitname = "Thiophenes-1A2+NByWt";
                break;

              case FitType.Thiophenes2AOver1NByWt:
                fitname = "Thiophenes-2A1+NByWt";
                break;

              case FitType.ThiophenesOver3AByWt:
                fitname = "Thiophenes-3+AByWt";
                break;

              case FitType.Thiophenes0AOver3NByWt:
                fitname = "Thiophenes-0A3+NByWt";
                break;

              case FitType.AromaticCarbon_Ca:
                fitname = "AromaticCarbon_Ca";
                break;

              case FitType.NaphthenicCarbon_Cn:
                fitname = "NaphthenicCarbon_Cn";
                break;

              // The C13 NMR labels add hyphens, and the total paraffinic member leaves "Total" out
              // of its label.
              case FitType.C13NMRTotalParaffinicCarbon_Ctp:
                fitname = "C13-NMR-ParaffinicCarbon_Ctp";
                break;

              case FitType.C13NMRNParaffinicCarbon_Cnp:
                fitname = "C13-NMR-NparaffinicCarbon_Cnp";
                break;

              case FitType.C13NMRIsoParaffinicCarbon_Cip:
                fitname = "C13-NMR-IsoparaffinicCarbon_Cip";
                break;

              case FitType.C13NMRNaphthenicCarbon_Cn:
                fitname = "C13-NMR-NaphthenicCarbon_Cn";
                break;

              case FitType.C13NMRAromaticCarbon_Ca:
                fitname = "C13-NMR-AromaticCarbon_Ca";
                break;

              // The "X" in these two labels is literal text. The actual value appears in the
              // description column through paramValue, unless paramValue holds the FEMPTY marker.
              case FitType.DistillationWt:
                fitname = "Distillation Mass @ X Pct";
                break;

              case FitType.DistillationVol:
                fitname = "Distillation Vol @ X Pct";
                break;

              // These are the last mapped types. Any FitType not listed in this switch keeps the
              // "Unknown" label set before it.
              case FitType.MassComposition:
                fitname = "MassComposition";
                break;

              case FitType.VolumeComposition:
                fitname = "VolumeComposition";
                break;
              }

            // {0,-8} pads the label to at least 8 characters, so longer labels push the other
            // columns right. Arguments are evaluated left to right, so F0[jj] is read before
            // F[jj++] increments jj, and both residuals in a row come from the same position. ii++
            // likewise moves to the next initial value for the next row.
            msgh.WriteToOutputDevice(string.Format(culturer, " {0,-8} {1,14:E} {2,14:E} {5,11:E3} {3,14:E} {6,11:E3} {4}\n",
                                                    fitname, fitparam.valueSI, nla.actValue0[ii++], fitparam.actValue,
                                                    desc, nla.F0[jj], nla.F[jj++]));
            }
          }
        }

      // Runs whether or not the table was written, so the header and status messages above also
      // reach the device.
      msgh.FlushOutputDevice();//Write the buffered output
      // The boolean reflects only rc. regInfo carries the detailed status code, its text and the
      // iteration count for callers that need more.
      return (AMOS.AMOSretcode.Success == rc);
      }
    /// <summary>
    /// Same solve-and-report sequence as RunNLESolver. The only difference is that isomerDist,
    /// FinalSignalArrays and FinalSignalSegments also go to the FitMolAssayNLA constructor, while
    /// the options, status handling and report stay the same. Any change to status codes, labels or
    /// table layout in one method has to be repeated in the other to keep their output consistent.
    /// </summary>
    public static bool RunNLESolverIsomer(AssayFitData assayData, PropCalculatorWrapper wrapper, IAfamAssay assay, List<VaryData> vdata, RegressionInfo regInfo, MolModelDist[] isomerDist, List<int[]> FinalSignalArrays, List<int[]> FinalSignalSegments)
    {
        AMOS.AMOSretcode rc;
        int nF;
        // As in RunNLESolver, this handler is shared by this method, the problem object and the
        // solver.
        AMOS.IAMOSMessagesHandler msgh = wrapper.AosMsgHandler();
        MolModelAssay molassay = assayData.molAssay;
        List<IAfamAssayMCParamBase> classweights = assay.MolChar.ListClassWeight;

        nF = 0;
        // The header text is identical to RunNLESolver's, so the output alone does not show which
        // of the two methods ran.
        msgh.WriteToOutputDevice(String.Format("\n Using molecular-based approach" +
                                                "\n Assay: {0}  Field: {1}  Country: {2}  Region: {3}" +
                                                "\n Profile: {4}\n",
                                                molassay.name, molassay.field, molassay.country, molassay.region,
                                                molassay.profName));

        //*** Set and compile equations
        AMOS.IAMOSNonLinearEquationSolverFactory solverFactory = null;//Internal solver factory interface
        // A load failure returns false with regInfo untouched, exactly as in RunNLESolver, and its
        // message also names RunNLESolver.
        try
        {
            solverFactory = new AMOSNonLinear.NonLinearSolverFactory("aos_nl2sol.dll");
        }
        catch
        {
            msgh.WriteToOutputDevice("RunNLESolver: Failed to load aos_nl2sol solver.  Please verify that\n");
            msgh.WriteToOutputDevice("  the required Bravilio Open Solver of the correct version is installed.\n");
            return false;//With error message
        }

        // Print options go on the factory before the solver is created, in the same order and with
        // the same values as RunNLESolver.
        AMOS.IAMOSParameterTable solPar = solverFactory as AMOS.IAMOSParameterTable;
        solPar.SetParameter("ParPrt", 0);
        solPar.SetParameter("X0Prt", 1);
        solPar.SetParameter("SolPrt", 1);
        solPar.SetParameter("StatPrt", 1);

        // The numerical settings match RunNLESolver: two fixed constants, plus the iteration limit
        // and tolerance from regInfo.
        solPar.SetParameter("NumJac", 1);
        solPar.SetParameter("EpsFcn", 1e-12);
        solPar.SetParameter("MaxIter", regInfo.regMaxIter);
        solPar.SetParameter("RelFTol", regInfo.regTol);
        // Besides the four arguments RunNLESolver passes, this constructor also receives the
        // isomer distributions and the final signal arrays and segments. This call is the only
        // place where the isomer inputs enter the fit.
        FitMolAssayNLA nla = new FitMolAssayNLA(assayData, msgh, vdata, classweights, isomerDist, FinalSignalArrays, FinalSignalSegments);
        AMOS.IAMOSNonLinearEquationSolver solver; //Solver interface
        solverFactory.CreateSolver(nla, msgh, out solver);
        // Links the problem object back to its solver after creation and before the first step, as
        // in RunNLESolver.
        nla.SetSolver(solver);

        //*** Solve
        rc = solver.SolveStep(AMOS.AMOSSolverDirective.Initialize, out nF);
        // Resumes until the solver answers anything other than Continue. The last code decides
        // both the status and the return value.
        while (AMOS.AMOSretcode.Continue == rc)
        {
            rc = solver.SolveStep(AMOS.AMOSSolverDirective.Resume, out nF);
        }

        // Default status, kept only when rc is Success.
        regInfo.statusFlag = 1;
        regInfo.statusText = "Converged";

        // A null extended table leaves the generic "Not Converged" status and no iteration count.
        var isExt = solver as AMOS.IAMOSExtendedParameterTable;
        object v;
        if (AMOS.AMOSretcode.Success != rc)
        {
            regInfo.statusFlag = 2;
            regInfo.statusText = "Not Converged";
            if (isExt != null)
            {
                isExt.GetInfo("STATUS", out v);
                // A solver code without its own text, for example 3, keeps the text "Not
                // Converged" while the flag holds 3.
                regInfo.statusFlag = v == null ? 0 : (int)v;
                if (regInfo.statusFlag == 2)
                    regInfo.statusText = "Iteration limit";
                else if (regInfo.statusFlag == 5)
                    regInfo.statusText = "Possibly false convergence";
                else if (regInfo.statusFlag == 6)
                    regInfo.statusText = "Bad input or undefined function at starting point";
                else if (regInfo.statusFlag == 7)
                    regInfo.statusText = "Incorrect bounds";
            }
            // Written for every result other than Success, and its text also names RunNLESolver.
            msgh.WriteToOutputDevice("RunNLESolver: problem failed to convrge\n");
        }

        // The iteration count is read regardless of the outcome, with null stored as 0.
        if (isExt != null)
        {
            isExt.GetInfo("NUM_ITER", out v);
            regInfo.numberIter = v == null ? 0 : (int)v;
        }
        (solver as IDisposable).Dispose();
        (solverFactory as IDisposable).Dispose();//Release solver factory

        var culturer = System.Globalization.CultureInfo.InvariantCulture;
        // The report uses only arrays held by the problem object, which still exists after the
        // solver is disposed. A null actValue0 skips the table.
        if (nla.actValue0 != null)
        {
            msgh.WriteToOutputDevice("\n Type        Spec Value     Init Calc     Init Res     Final Calc   Final Res   Desc\n");

            int jj = 1; // because F0[0] is Jacobian check residual
            // Same pairing as in RunNLESolver: ii walks actValue0 from 0 and jj walks F0 and F
            // from 1, one position per fit item.
            int ii = 0;
            // Rows line up with the problem object's arrays by position only, so cutData must not
            // be reordered between building the problem object and this loop.
            foreach (CutFitData cfd in assayData.cutData)
            {
                double sintemp = cfd.lowTemp;
                double suptemp = cfd.uppTemp;
                for (int i = 0; i < cfd.fitData.Count; i++)
                {
                    FitData fitparam = cfd.fitData[i];
                    FitType ftype = fitparam.fitType;
                    string fitname = "Unknown";
                    double paramValue = fitparam.paramValue;
                    string desc;
                    // Example: a KinVisc row for the cut 200 to 250 with paramValue 40 gets the
                    // description "(200 - 250) @ 40".
                    if (ftype == FitType.TBP || paramValue == MolModelProf.FEMPTY)
                        desc = string.Format(culturer, "({0:F0} - {1:F0})", sintemp, suptemp);
                    else
                        desc = string.Format(culturer, "({0:F0} - {1:F0}) @ {2:F0}", sintemp, suptemp, paramValue);

                    // Label mapping identical to RunNLESolver's switch. Types without a case print
                    // "Unknown".
                    switch (ftype)
                    {
                        case FitType.StdLiqDens:
                            fitname = "StdLiqDens";
                            break;

                        case FitType.KinVisc:
                            fitname = "KinVisc";
                            break;

                        case FitType.DynVisc:
                            fitname = "DynVisc";
                            break;

                        case FitType.VolPpct:
                            fitname = "VolPpct";
                            break;

                        case FitType.VolNpct:
                            fitname = "VolNpct";
                            break;

                        case FitType.VolApct:
                            fitname = "VolApct";
                            break;

                        case FitType.MassPpct:
                            fitname = "MassPpct";
                            break;

                        case FitType.MassNpct:
                            fitname = "MassNpct";
                            break;

                        case FitType.MassApct:
                            fitname = "MassApct";
                            break;

                        // Yield labels put the basis first here as well: "VolYield" and "WtYield".
                        case FitType.YieldByVol:
                            fitname = "VolYield";
                            break;

                        case FitType.YieldByWt:
                            fitname = "WtYield";
                            break;

                        case FitType.SulfWtP:
                            fitname = "SulfWtP";
                            break;

                        case FitType.UopK:
                            fitname = "UopK";
                            break;

                        case FitType.BureauMinesCorrelationIndex:
                            fitname = "BureauMinesCorrelationIndex";
                            break;

                        case FitType.ReidVP:
                            fitname = "ReidVP";
                            break;

                        case FitType.TrueVP:
                            fitname = "TrueVP";
                            break;

                        case FitType.CarbonWtP:
                            fitname = "CarbonWtP";
                            break;

                        case FitType.HydrogenWtP:
                            fitname = "HydrogenWtP";
                            break;

                        case FitType.CtoHRatio:
                            fitname = "CtoHRatio";
                            break;

                        case FitType.ThiopheWtP:
                            fitname = "ThiopheByWt";
                            break;

                        case FitType.ThiopheVolP:
                            fitname = "ThiopheByVol";
                            break;

                        case FitType.LiquidDens:
                            fitname = "LiqDens";
                            break;

                        case FitType.SpecificVol:
                            fitname = "SpecVol";
                            break;

                        case FitType.MolecularWt:
                            fitname = "MolWeight";
                            break;

                        case FitType.TotalAcid:
                            fitname = "TotalAcid";
                            break;

                        case FitType.TotalAcidNumberByVol:
                            fitname = "TotalAcidNumberByVol";
                            break;

                        case FitType.C5WtPercent:
                            fitname = "C5Mass";
                            break;

                        case FitType.C5VolPercent:
                            fitname = "C5Vol";
                            break;

                        // The N+2A and N+A labels contain a plus sign, as in RunNLESolver.
                        case FitType.NP2AVolPercent:
                            fitname = "N+2A";
                            break;

                        case FitType.NPAVolPercent:
                            fitname = "N+A";
                            break;

                        case FitType.BasicNitrogenByWt:
                            fitname = "BasNitroByWt";
                            break;

                        case FitType.ConradsonCarbonByWt:
                            fitname = "CCRByWt";
                            break;

                        case FitType.MicroCRWtPercent:
                            fitname = "MCCRByWt";
                            break;

                        case FitType.WaxWtPercent:
                            fitname = "WaxWtP";
                            break;

                        case FitType.NitrogenByWt:
                            fitname = "NitrogenByWt";
                            break;

                        case FitType.MercapSulfWtPercent:
                            fitname = "MercapSulfWtP";
                            break;

                        case FitType.SulfideWtPercent:
                            fitname = "SulfideWtP";
                            break;

                        case FitType.nC7WtPercent:
                            fitname = "nC7WtP";
                            break;

                        case FitType.NaphAcidWtPercent:
                            fitname = "NaphAcidWtP";
                            break;

                        case FitType.NaphAcidVolPercent:
                            fitname = "NaphAcidVolP";
                            break;

                        case FitType.SaturatesVolPercent:
                            fitname = "SaturatesVolP";
                            break;

                        case FitType.SaturatesWtPercent:
                            fitname = "SaturatesWtP";
                            break;

                        case FitType.RefracIdx:
                            fitname = "RefracIdx";
                            break;

                        case FitType.NaphthalVolPercent:
                            fitname = "NaphthalVolP";
                            break;

                        case FitType.NaphthalWtPercent:
                            fitname = "NaphthalWtP";
                            break;

                        case FitType.NParaffWtPercent:
                            fitname = "NParaffWtP";
                            break;

                        case FitType.NParaffVolPercent:
                            fitname = "NParaffVolP";
                            break;

                        case FitType.iParaffWtPercent:
                            fitname = "iParaffWtP";
                            break;

                        case FitType.iParaffVolPercent:
                            fitname = "iParaffVolP";
                            break;

                        case FitType.GrossHeatingValue:
                            fitname = "GHeatingV";
                            break;

                        case FitType.NetHeatingValue:
                            fitname = "NHeatingV";
                            break;

                        case FitType.MonoAromByWt:
                            fitname = "MonoAromByWt";
                            break;

                        case FitType.DiAromByWt:
                            fitname = "DiAromByWt";
                            break;

                        case FitType.PolyAromByWt:
                            fitname = "PolyAromByWt";
                            break;

                        // Ring-count labels use a hyphen and print "Over" members with a trailing
                        // "+".
                        case FitType.Arom1RingByWt:
                            fitname = "Arom-1RingByWt";
                            break;

                        case FitType.Arom2RingByWt:
                            fitname = "Arom-2RingByWt";
                            break;

                        case FitType.Arom3RingByWt:
                            fitname = "Arom-3RingByWt";
                            break;

                        case FitType.Arom4RingByWt:
                            fitname = "Arom-4RingByWt";
                            break;

                        case FitType.AromOver4RingByWt:
                            fitname = "Arom-4+RingByWt";
                            break;

                        case FitType.Naphthenes1RingByWt:
                            fitname = "Naphthenes-1RingByWt";
                            break;

                        case FitType.Naphthenes2RingByWt:
                            fitname = "Naphthenes-2RingByWt";
                            break;

                        case FitType.Naphthenes3RingByWt:
                            fitname = "Naphthenes-3RingByWt";
                            break;

                        case FitType.Naphthenes4RingByWt:
                            fitname = "Naphthenes-4RingByWt";
                            break;

                        case FitType.NaphthenesOver4RingByWt:
                            fitname = "Naphthenes-4+RingByWt";
                            break;

                        case FitType.HydroArom1A1NByWt:
                            fitname = "HydroArom-1A1NByWt";
                            break;

                        case FitType.HydroArom1A2NByWt:
                            fitname = "HydroArom-1A2NByWt";
                            break;

                        case FitType.HydroArom1A3NByWt:
                            fitname = "HydroArom-1A3NByWt";
                            break;

                        case FitType.HydroAromNaphthalene1NByWt:
                            fitname = "HydroArom-Naphthalene1NByWt";
                            break;

                        case FitType.HydroAromFluoreneByWt:
                            fitname = "HydroArom-FluoreneByWt";
                            break;

                        case FitType.HydroArom2A2NByWt:
                            fitname = "HydroArom-2A2NByWt";
                            break;

                        case FitType.HydroArom3A1NByWt:
                            fitname = "HydroArom-3A1NByWt";
                            break;

                        case FitType.HydroArom1AOver3NByWt:
                            fitname = "HydroArom-1A3+NByWt";
                            break;

                        case FitType.HydroArom2AOver2NByWt:
                            fitname = "HydroArom-2A2+NByWt";
                            break;

                        case FitType.HydroArom3AOver1NByWt:
                            fitname = "HydroArom-3A1+NByWt";
                            break;

                        case FitType.HydroAromOver3AByWt:
                            fitname = "HydroArom-3+AByWt";
                            break;

                        // "Only" members print with "0A0N", matching the other method.
                        case FitType.NeutralNitrogenOnlyByWt:
                            fitname = "NeutralNitrogen-0A0NByWt";
                            break;

                        case FitType.NeutralNitrogen1AByWt:
                            fitname = "NeutralNitrogen-1AByWt";
                            break;

                        case FitType.NeutralNitrogen2AByWt:
                            fitname = "NeutralNitrogen-2AByWt";
                            break;

                        case FitType.NeutralNitrogen3AByWt:
                            fitname = "NeutralNitrogen-3AByWt";
                            break;

                        case FitType.NeutralNitrogen1NByWt:
                            fitname = "NeutralNitrogen-1NByWt";
                            break;

                        case FitType.NeutralNitrogen2NByWt:
                            fitname = "NeutralNitrogen-2NByWt";
                            break;

                        case FitType.NeutralNitrogen3NByWt:
                            fitname = "NeutralNitrogen-3NByWt";
                            break;

                        case FitType.NeutralNitrogen1A1NByWt:
                            fitname = "NeutralNitrogen-1A1NByWt";
                            break;

                        case FitType.NeutralNitrogen2A1NByWt:
                            fitname = "NeutralNitrogen-2A1NByWt";
                            break;

                        case FitType.NeutralNitrogen1A2NByWt:
                            fitname = "NeutralNitrogen-1A2NByWt";
                            break;

                        case FitType.NeutralNitrogen2AOver1NByWt:
                            fitname = "NeutralNitrogen-2A1+NByWt";
                            break;

                        case FitType.NeutralNitrogen1AOver2NByWt:
                            fitname = "NeutralNitrogen-1A2+NByWt";
                            break;

                        case FitType.NeutralNitrogenOver3AByWt:
                            fitname = "NeutralNitrogen-3+AByWt";
                            break;

                        case FitType.NeutralNitrogen0AOver3NByWt:
                            fitname = "NeutralNitrogen-0A3+NByWt";
                            break;

                        case FitType.BasicNitrogenRingOnlyByWt:
                            fitname = "BasicNitrogenRing-0A0NByWt";
                            break;

                        case FitType.BasicNitrogenRing1NByWt:
                            fitname = "BasicNitrogenRing-1NByWt";
                            break;

                        case FitType.BasicNitrogenRing1AByWt:
                            fitname = "BasicNitrogenRing-1AByWt";
                            break;

                        case FitType.BasicNitrogenRing1A1NByWt:
                            fitname = "BasicNitrogenRing-1A1NByWt";
                            break;

                        case FitType.BasicNitrogenRing2AByWt:
                            fitname = "BasicNitrogenRing-2AByWt";
                            break;

                        case FitType.BasicNitrogenRing2NByWt:
                            fitname = "BasicNitrogenRing-2NByWt";
                            break;

                        case FitType.BasicNitrogenRing2A1NByWt:
                            fitname = "BasicNitrogenRing-2A1NByWt";
                            break;

                        case FitType.BasicNitrogenRing1A2NByWt:
                            fitname = "BasicNitrogenRing-1A2NByWt";
                            break;

                        case FitType.BasicNitrogenRing3AByWt:
                            fitname = "BasicNitrogenRing-3AByWt";
                            break;

                        case FitType.BasicNitrogenRing3NByWt:
                            fitname = "BasicNitrogenRing-3NByWt";
                            break;

                        case FitType.BasicNitrogenRing2AOver1NByWt:
                            fitname = "BasicNitrogenRing-2A1+NByWt";
                            break;

                        case FitType.BasicNitrogenRing1AOver2NByWt:
                            fitname = "BasicNitrogenRing-1A2+NByWt";
                            break;

                        case FitType.BasicNitrogenRingOver3AByWt:
                            fitname = "BasicNitrogenRing-3+AByWt";
                            break;

                        case FitType.BasicNitrogenRing0AOver3NByWt:
                            fitname = "BasicNitrogenRing-0A3+NByWt";
                            break;

                        case FitType.ThiophenesOnlyByWt:
                            fitname = "Thiophenes-0A0NByWt";
                            break;

                        case FitType.Thiophenes1AByWt:
                            fitname = "Thiophenes-1AByWt";
                            break;

                        case FitType.Thiophenes1NByWt:
                            fitname = "Thiophenes-1NByWt";
                            break;

                        case FitType.Thiophenes1A1NByWt:
                            fitname = "Thiophenes-1A1NByWt";
                            break;

                        case FitType.Thiophenes2AByWt:
                            fitname = "Thiophenes-2AByWt";
                            break;

                        case FitType.Thiophenes2NByWt:
                            fitname = "Thiophenes-2NByWt";
                            break;

                        case FitType.Thiophenes2A1NByWt:
                            fitname = "Thiophenes-2A1NByWt";
                            break;

                        case FitType.Thiophenes1A2NByWt:
                            fitname = "Thiophenes-1A2NByWt";
                            break;

                        case FitType.Thiophenes3AByWt:
                            fitname = "Thiophenes-3AByWt";
                            break;

                        case FitType.Thiophenes3NByWt:
                            fitname = "Thiophenes-3NByWt";
                            break;

                        case FitType.Thiophenes1AOver2NByWt:
                            fitname = "Thiophenes-1A2+NByWt";
                            break;

                        case FitType.Thiophenes2AOver1NByWt:
                            fitname = "Thiophenes-2A1+NByWt";
                            break;

                        case FitType.ThiophenesOver3AByWt:
                            fitname = "Thiophenes-3+AByWt";
                            break;

                        case FitType.Thiophenes0AOver3NByWt:
                            fitname = "Thiophenes-0A3+NByWt";
                            break;

                        case FitType.AromaticCarbon_Ca:
                            fitname = "AromaticCarbon_Ca";
                            break;

                        case FitType.NaphthenicCarbon_Cn:
                            fitname = "NaphthenicCarbon_Cn";
                            break;

                        case FitType.C13NMRTotalParaffinicCarbon_Ctp:
                            fitname = "C13-NMR-ParaffinicCarbon_Ctp";
                            break;

                        case FitType.C13NMRNParaffinicCarbon_Cnp:
                            fitname = "C13-NMR-NparaffinicCarbon_Cnp";
                            break;

                        case FitType.C13NMRIsoParaffinicCarbon_Cip:
                            fitname = "C13-NMR-IsoparaffinicCarbon_Cip";
                            break;

                        case FitType.C13NMRNaphthenicCarbon_Cn:
                            fitname = "C13-NMR-NaphthenicCarbon_Cn";
                            break;

                        case FitType.C13NMRAromaticCarbon_Ca:
                            fitname = "C13-NMR-AromaticCarbon_Ca";
                            break;

                        // The "X" is literal. The value itself appears in the description column
                        // when paramValue is not FEMPTY.
                        case FitType.DistillationWt:
                            fitname = "Distillation Mass @ X Pct";
                            break;

                        case FitType.DistillationVol:
                            fitname = "Distillation Vol @ X Pct";
                            break;

                        case FitType.MassComposition:
                            fitname = "MassComposition";
                            break;

                        case FitType.VolumeComposition:
                            fitname = "VolumeComposition";
                            break;
                    }

                    // Same row layout as RunNLESolver. Left-to-right evaluation makes F0[jj] and
                    // F[jj++] read the same index before jj moves on.
                    msgh.WriteToOutputDevice(string.Format(culturer, " {0,-8} {1,14:E} {2,14:E} {5,11:E3} {3,14:E} {6,11:E3} {4}\n",
                                                            fitname, fitparam.valueSI, nla.actValue0[ii++], fitparam.actValue,
                                                            desc, nla.F0[jj], nla.F[jj++]));
                }
            }
        }

        // Flushes the header, solver output and any table rows written during this call.
        msgh.FlushOutputDevice();//Write the buffered output
        // True only for Success. Every other outcome is described by regInfo.
        return (AMOS.AMOSretcode.Success == rc);

    }
    }
  }

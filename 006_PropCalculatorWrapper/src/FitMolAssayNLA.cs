using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper {
  internal class FitMolAssayNLA : IAMOSNonLinearAlgebraicESO {
    private int variableCount;
    private int nvar1;
    private int equationCount;
    private int nonzeroValueCount;

    // implementation of IAMOSNonLinearAlgebraicESO
    // link between variables defined as backfeed of SetVariables
    // and variables used by the other member routines
    double[] X;
    double[] XLowerBound;
    double[] XUpperBound;
    private MolModelAssay molAssay;
    private MolModelProf molProf;

    private AssayFitData rawAssayData;
    public List<double> actValue0;
    public double[] F0, F;
    private List<VaryData> parameterList;
    private List<IAfamAssayMCParamBase> listAssayClassWeight;
    private MolModelDist[] dists;
    private double[] profFrac;
    private double[] param;
    private int nType;  // data type for used in assay fit
    private List<int[]> finalSignalArrays = null;
    private List<int[]> finalSignalSegments = null;

    private IAMOSMessagesHandler _messages;
    private IAMOSNonLinearEquationSolver _solver;
    private bool profChanged;
    private bool distChanged;

    public FitMolAssayNLA(AssayFitData AssayDataSelectedForRegression, IAMOSMessagesHandler messages,
      List<VaryData> ParametersSelectedForRegression, List<IAfamAssayMCParamBase> ListAssayClassWeight) {
      rawAssayData = AssayDataSelectedForRegression;
      _messages = messages;
      // set up parameter
      this.parameterList = ParametersSelectedForRegression;
      this.nType = MolModelSignal.NumberType();

      molAssay = rawAssayData.molAssay;
      molProf = molAssay.MolProf();

      // add the assay class weight data as well here
      listAssayClassWeight = ListAssayClassWeight;

      dists = molProf.Dists();
      // The profile fractions are cloned and scaled by FracSum, so fitting edits a local array.
      // For example, a fraction of 0.25 with FracSum 80 starts X at 20.
      profFrac = (double[])molProf.WtProf().Clone();
      double totalSum = molProf.FracSum();
      for (int i = 0; i < profFrac.Length; i++)
        profFrac[i] *= totalSum;
      param = molProf.Param();
      this.variableCount = this.parameterList.Count;
      // One extra equation is counted before the cut values. Two cuts with 3 and 4 fit values give
      // 8 equations.
      this.equationCount = 1;
      foreach (var cut in rawAssayData.cutData)
        this.equationCount += cut.fitData.Count;
      X = new double[this.variableCount];
      XLowerBound = new double[this.variableCount];
      XUpperBound = new double[this.variableCount];
      int vIndex = 0;
      // X, the bounds and parameterList share one index, and GetResidDeriv relies on that order to
      // map X back. A type not in the switch leaves X at 0.
      for (int i = 0; i < parameterList.Count; i++) {
        var curVar = parameterList[i];
        int pIndex = curVar.molProfIndex;
        XLowerBound[vIndex] = curVar.lowerBound;
        XUpperBound[vIndex] = curVar.upperBound;
        switch (curVar.type) {
          case VaryType.DistP1:
            X[vIndex] = dists[pIndex].p1;
            break;
          case VaryType.DistP2:
            X[vIndex] = dists[pIndex].p2;
            break;
          case VaryType.ClassWt:
            X[vIndex] = profFrac[pIndex];
            break;
          case VaryType.ViscParam:
            X[vIndex] = param[pIndex];
            break;
        }
        vIndex++;
      }
      F0 = new double[this.equationCount];
      F = new double[this.equationCount];
      // The sentinel stays in F0[0] until the first value evaluation copies the residuals over it.
      F0[0] = -123456.0; // multiple parameter fit, -123456.0 is used > don't use -123456.0 for single param fit
      // The Jacobian is dense, so this count must equal the number of entries GetJacobianStruct
      // writes.
      nonzeroValueCount = this.variableCount * this.equationCount;
      // Both flags start true so the first residual evaluation rebuilds the profile even when X
      // matches the stored values.
      profChanged = true;
      distChanged = true;
    }

    /// <summary>
    /// This constructor uses the given isomerDist instead of molProf.Dists() and keeps the signal
    /// lists that enable the isomer composition update.
    /// </summary>
    public FitMolAssayNLA(AssayFitData AssayData, IAMOSMessagesHandler messages, List<VaryData> Vdata, List<IAfamAssayMCParamBase> ListAssayClassWeight, MolModelDist[] isomerDist, List<int[]> FinalSignalArrays, List<int[]> FinalSignalSegments) {
      rawAssayData = AssayData;
      _messages = messages;

      // set up parameter
      this.parameterList = Vdata;
      this.nType = MolModelSignal.NumberType();

      molAssay = rawAssayData.molAssay;
      molProf = molAssay.MolProf();

      // add the assay class weight data as well here
      listAssayClassWeight = ListAssayClassWeight;
      finalSignalArrays = FinalSignalArrays;
      finalSignalSegments = FinalSignalSegments;
      dists = isomerDist;
      profFrac = (double[])molProf.WtProf().Clone();
      double totalSum = molProf.FracSum();
      for (int i = 0; i < profFrac.Length; i++)
        profFrac[i] *= totalSum;
      param = molProf.Param();

      this.variableCount = this.parameterList.Count;
      this.equationCount = 1;
      foreach (var cut in rawAssayData.cutData)
        this.equationCount += cut.fitData.Count;
      X = new double[this.variableCount];
      XLowerBound = new double[this.variableCount];
      XUpperBound = new double[this.variableCount];
      int vIndex = 0;
      for (int i = 0; i < parameterList.Count; i++) {
        var curVar = parameterList[i];
        int pIndex = curVar.molProfIndex;
        XLowerBound[vIndex] = curVar.lowerBound;
        XUpperBound[vIndex] = curVar.upperBound;
        switch (curVar.type) {
          case VaryType.DistP1:
            X[vIndex] = dists[pIndex].p1;
            break;
          case VaryType.DistP2:
            X[vIndex] = dists[pIndex].p2;
            break;
          case VaryType.ClassWt:
            X[vIndex] = profFrac[pIndex];
            break;
          case VaryType.ViscParam:
            X[vIndex] = param[pIndex];
            break;
        }
        vIndex++;
      }
      F0 = new double[this.equationCount];
      F = new double[this.equationCount];
      // F0 holds the residuals of the first value evaluation, and F holds the latest ones.
      F0[0] = -123456.0; // multiple parameter fit, -123456.0 is used > don't use -123456.0 for single param fit
      nonzeroValueCount = this.variableCount * this.equationCount;
      profChanged = true;
      distChanged = true;
    }

    # region Implementation of interface IAMOSNonLinearAlgebraicESO
    // equationCount is the number of residuals (one plus one per fitted cut value)
    // variableCount is the number of parameter that need to be determined
    /// <summary>
    /// Specify a solver instance to the problem
    /// </summary>
    /// <param name="solver"></param>
    public void SetSolver(IAMOSNonLinearEquationSolver solver) {
      _solver = solver;
    }

    public int GetNumVars() {
      return this.variableCount;
    }

    public int GetNumEqns() {
      return this.equationCount;
    }

    public int GetNumNonzeros() {
      return nonzeroValueCount;
    }

    public AMOSretcode GetVariableName(int var_offset, out string vname) {
      CultureInfo ci = CultureInfo.InvariantCulture;
      vname = "Var " + var_offset.ToString(ci);
      return AMOSretcode.OKAY;
    }

    /// <summary>
    /// Provides the solver with current values of model variables. var_values_CA should be of length
    ///  at least variableCount; the first variableCount variables are copied.
    /// </summary>
    /// <param name="indices"></param>
    /// <param name="var_values_CA"></param>
    /// <returns></returns>
    public AMOSretcode GetVariables(ArrayList indices, ref double[] var_values_CA) {

      // The indices argument is ignored, and the caller's array must hold at least variableCount
      // entries.
      for (int i = 0; i < this.variableCount; i++)
        var_values_CA[i] = this.X[i];

      return AMOSretcode.OKAY;
    }

    /// <summary>
    /// the 'backfeed' function - used by the solver to communicate variable values it computed
    /// </summary>
    /// <param name="indices"></param>
    /// <param name="var_values"></param>
    /// <returns></returns>
    public AMOSretcode SetVariables(ArrayList indices, ref double[] var_values) {
      // This only stores the values. The model is updated on the next residual evaluation.
      for (int i = 0; i < this.variableCount; i++) {
        this.X[i] = var_values[i];
      }
      return AMOSretcode.OKAY;
    }

    public AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb_CA, ref double[] upperb_CA) {
      for (int i = 0; i < this.variableCount; i++) {
        lowerb_CA[i] = XLowerBound[i];
        upperb_CA[i] = XUpperBound[i];
      }

      return AMOSretcode.OKAY;
    }

    public AMOSretcode GetEquationName(int equ_offset, out string equ_name) {
      CultureInfo ci = CultureInfo.InvariantCulture;
      equ_name = "Eqn " + equ_offset.ToString(ci);

      return AMOSretcode.OKAY;
    }

    /// <summary>
    /// Provides solver with the structure of ESO Jacobian: a dense matrix of
    /// equationCount rows and variableCount columns.
    /// </summary>
    /// <param name="irows"> row index</param>
    /// <param name="icols"> column index</param>
    /// <param name="jacEntry"> whether it is function or derivative</param>
    /// <returns></returns>
    public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry) {
      int counter = 0;

      // Row and column indices are 1-based, and the rows are laid out row by row, each over all
      // variables.
      for (int row_index = 1; row_index <= equationCount; row_index++) {
        for (int col_index = 1; col_index <= variableCount; col_index++) {
          irows[counter] = row_index;
          icols[counter] = col_index;
          // Jacobian contains d res_i / d var_j not the residue itself
          jacEntry[counter] = 2;

          counter += 1;
        }
      }

      return AMOSretcode.OKAY;
    }

    /// <summary>
    /// The theoretical value is computed and residue is computed as the 
    /// difference between the experiemental value and theoretical value
    ///
    /// mathematically, the residue is 
    /// res=Rtheo(y, x)-Rexp(y)
    /// where y represents decision variables, x represents experimental condition
    /// 
    /// Task is an ORable flag for computing the Func/Jac (see IAMOSNonLinearAlgebraicESO
    /// Interface); only the residue is supported here.
    /// 
    /// res should be array length equationCount.
    /// </summary>
    /// <param name="indices"></param>
    /// <param name="res"></param>
    /// <param name="jac"></param>
    /// <param name="task"></param>
    /// <returns></returns>
    public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task) {
      bool useModeAndVariance = MolModelOption.UseModeAndVariance;
      bool useMassFrac = false;

      bool useFixedMassFracValue = false;

      if (molAssay.MassFracDataQuality() != null) {
        if (molAssay.MassFracDataQuality().Contains(DataQuality.FixedValue)) useMassFrac = true;
      }

      if (molAssay.ProfFixedMassFracValue() != null) {
        useFixedMassFracValue = true;
      }

      #region Compute residue first:
      // Bit 2 of task requests the residual.
      if ((task & 2) != 0) {
        IAMOSExtendedParameterTable extSolver = _solver as IAMOSExtendedParameterTable;
        int inJac = 0;
        if (extSolver != null) {
          // A non-zero InJacobian marks this call as a Jacobian evaluation by the solver, so F and
          // F0 are left untouched below. A null response keeps inJac at 0.
          extSolver.GetInfo("InJacobian", out object resp);
          if (resp != null)
            inJac = (int)resp;
        }

        int vIndex = 0;

        for (int i = 0; i < parameterList.Count; i++) {
          var curVar = parameterList[i];
          int pIndex = curVar.molProfIndex;
          switch (curVar.type) {
            case VaryType.DistP1:
              if (X[vIndex] != dists[pIndex].p1) {
                if (useModeAndVariance)
                  dists[pIndex].p2 = (dists[pIndex].p2 - 1.0) * dists[pIndex].p1 / X[vIndex] + 1.0;
                dists[pIndex].p1 = X[vIndex];
                distChanged = true;
              }
              break;
            case VaryType.DistP2:
              if (X[vIndex] != dists[pIndex].p2) {
                if (useModeAndVariance)
                  dists[pIndex].p1 = Math.Sqrt(dists[pIndex].p2 / X[vIndex]) * dists[pIndex].p1;
                dists[pIndex].p2 = X[vIndex];
                distChanged = true;
              }
              break;
            case VaryType.ClassWt:
              if (X[vIndex] != profFrac[pIndex]) {
                profFrac[pIndex] = X[vIndex];
                profChanged = true;
              }
              break;
            case VaryType.ViscParam:
              // ViscParam is always written but raises no changed flag, so on its own it triggers
              // no profile or composition recompute.
              param[pIndex] = X[vIndex];
              break;
          }
          vIndex++;
        }

        // The profile must be recomputed before the composition updates below, which read it.
        if (distChanged || profChanged) {
          molProf.ComputeAssayProf();
          if (useFixedMassFracValue) {
            molProf.CheckFunctionsChosenByUser(molAssay.MassFracDataQuality());
            molProf.SetAssaySignals(molAssay.ProfFixedMassFracValue());
          }
        }

        if (distChanged || profChanged) {
          if (useMassFrac)
            molAssay.UpdateCompositionWithGCMass(molAssay.MassFracDataQuality(), molAssay.FixedMassFracValue(), profFrac, listAssayClassWeight, molAssay.FixedVolumeFractionAdjustment());
          else
            molAssay.UpdateComposition(profFrac);
        }

        // This only runs for objects built with the isomer constructor, because the other
        // constructor leaves both signal lists null. It runs after the composition update above.
        if ((distChanged || profChanged) && finalSignalArrays != null && finalSignalSegments != null) {
          if (molAssay.FixedVolumeFractionAdjustment() > 0.0)
            molAssay.UpdateCompositionByVolWithIsomerResults(dists, finalSignalArrays, finalSignalSegments, molAssay.FixedVolumeFractionAdjustment());
          else
            molAssay.UpdateCompositionByWtWithIsomerResults(dists, finalSignalArrays, finalSignalSegments);
        }

        // The flags are cleared only after every update, so the next call recomputes only if some
        // X value differs from the stored one.
        profChanged = false;
        distChanged = false;

        // here compute the error list (res)
        int errorIndex = 0;
        // errorIndex starts at 0 and EvaluateErrors fills res from there.
        rawAssayData.EvaluateErrors(molAssay, ref errorIndex, ref res);
        // actValue0 is filled once, on the first residual evaluation, in the cut and fitData
        // order.
        if (actValue0 == null) {
          actValue0 = new List<double>();
          foreach (var cut in rawAssayData.cutData) {
            for (int i = 0; i < cut.fitData.Count; i++) {
              var fit = cut.fitData[i];
              actValue0.Add(fit.actValue);
            }
          }
        }

        // evaluate SSE if it is value function evaluation
        if (inJac == 0) {
          double sse = 0;
          errorIndex = 0;
          for (; errorIndex < equationCount; errorIndex++)
            sse += res[errorIndex] * res[errorIndex];
          sse *= 0.5;

          for (int errIndex = 0; errIndex < equationCount; errIndex++)
            F[errIndex] = res[errIndex];
          if (F0[0] == -123456.0) {  // -123456.0 signals that this is the first evaluation
            for (int errIndex = 0; errIndex < equationCount; errIndex++)
              F0[errIndex] = res[errIndex];
          }
        }
      }
      #endregion


      #region Numerically evaluate the derivative
      // Derivative requests are refused with NOT_READY. If the residual bit is also set, res has
      // already been filled.
      if ((task & (4 + 8)) != 0) {
        _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
        return AMOSretcode.NOT_READY;
      }

      return AMOSretcode.OKAY;
      #endregion

    }

    #endregion
  }
}

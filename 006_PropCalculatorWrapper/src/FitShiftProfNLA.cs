using System;
using System.Collections.Generic;
using System.Linq;

using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  /// <summary>
  /// Least-squares problem for the AMOS equation solver. It adjusts either the gamma parameters
  /// (Mult, Alpha, Beta) or a multiplier and additive shift on microcut values, so that the
  /// wrapper's calculated values match origValsList. Residuals are nvar regularization terms
  /// followed by one term per original value.
  /// </summary>
  class FitShiftProfNLA : IAMOSNonLinearAlgebraicESO
  {
    int nvar;
    int neqn;
    int nnz;

    // Input parameters
    private PropCalculatorWrapper wrapper;
    private IAfamAssay assay;
    private string propName;
    private IAfamPropertyInstance api;
    private GammaGenInfo gamma;
    private double[] mcProp;
    private List<double> origValsList;

    /// <summary>
    /// artif weights the pull back toward the starting point. minpar sets the smallest residual
    /// scale as a fraction of xmag.
    /// </summary>
    double artif = 0.05;
    double minpar = 0.5;

    // Optimizer problem parameter tuner - interface
    IAMOSNonLinearEquationSolver _solver = null;

    /// <summary>
    /// Marks an empty value. Entries equal to it are skipped, or passed through untransformed.
    /// </summary>
    double FEMPTY;
    IAMOSMessagesHandler _messages = null;
    double xmag;

    private double[] X;         // Current value of x
    public double[] Xs;         // scale factor
    public double[] X0;         // original values
    private double[] Xlb;       // lower bounds on x
    private double[] Xub;       // upper bounds on x

    public List<double> calcList0 = null;

    // Constructor - create ESO for fitting gamma distribution lines
    public FitShiftProfNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, string PropName,
      IAfamPropertyInstance Api, GammaGenInfo Gamma, List<double> OrigValsList, IAMOSMessagesHandler messages)
    {
      this.wrapper = Wrapper;
      this.assay = Assay;
      this.propName = PropName;
      this.api = Api;
      this.gamma = Gamma;
      this.origValsList = OrigValsList;
      this._messages = messages;

      this.FEMPTY = -32767.0;

      X = new double[3];
      Xs = new double[3];
      X0 = new double[3];
      Xlb = new double[3];
      Xub = new double[3];

      X[0] = gamma.Mult;
      X[1] = gamma.Alpha;
      X[2] = gamma.Beta;

      // A zero multiplier would make both bounds zero, so its upper bound is opened to 0.01. Alpha
      // and Beta stay within a factor of 5 and within 5 absolute units of their start: Alpha 10
      // gives [5, 15], Alpha 2 gives [0.4, 7].
      Xlb[0] = 0.1 * X[0];
      Xub[0] = 10.0 * X[0];
      if (X[0] == 0.0)
        Xub[0] = 0.01;
      Xlb[1] = Math.Max(0.2 * X[1], X[1]-5.0);
      Xub[1] = Math.Min(5.0 * X[1], X[1]+5.0);
      Xlb[2] = Math.Max(0.2 * X[2], X[2]-5.0);
      Xub[2] = Math.Min(5.0 * X[2], X[2]+5.0);

      // Set original values and scale factors
      for (int i = 0; i < 3; i++)
      {
        X0[i] = X[i];
        Xs[i] = X[i];
      }
      // Scales divide the regularization residuals, so zero starting values still get a nonzero
      // scale.
      if (Xs[0] == 0.0)
        Xs[0] = 0.1;
      if (Xs[1] == 0.0)
        Xs[1] = 1.0;
      if (Xs[2] == 0.0)
        Xs[2] = 1.0;

      // Number of variables (3, or number of residuals if less than 3)
      this.nvar = Math.Min(3, origValsList.Count());
      // Number of residuals - plus regularization
      this.neqn = nvar + origValsList.Count();
      // Number of non-zero entries
      this.nnz = nvar * neqn;

      // Find xmag from original values
      double midMin, midMax;
      // origValsList must hold at least one value; an empty list throws here.
      midMin = origValsList[0];
      midMax = origValsList[0];
      for (int k = 1; k < origValsList.Count; k++)
      {
        midMin = Math.Min(midMin, origValsList[k]);
        midMax = Math.Max(midMax, origValsList[k]);
      }

      // typical value of data
      xmag = 0.5 * (Math.Abs(midMin)+Math.Abs(midMax));
      // xmag is the mean of the absolute extremes, not their midpoint: values -2..6 give 4. A zero
      // is replaced by 1 because xmag sets the floor of the residual scale.
      if (xmag == 0.0)
        xmag = 1.0;

      _messages.WriteToOutputDevice(string.Format("\n ShiftGamma {0}: nvar={1} neqn={2}\n", PropName, nvar, neqn));
    }

    /// <summary>
    /// Variant that fits a multiplier and shift applied to mcProp as (value + shift) * multiplier.
    /// Entries equal to FEMPTY are left out of the data range.
    /// </summary>
    public FitShiftProfNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, string PropName,
      IAfamPropertyInstance Api, double[] McProp, List<double> OrigValsList, IAMOSMessagesHandler messages)
    {
      this.wrapper = Wrapper;
      this.assay = Assay;
      this.propName = PropName;
      this.api = Api;
      this.mcProp = McProp;
      this.origValsList = OrigValsList;
      this._messages = messages;

      this.FEMPTY = -32767.0;

      double midMin = 0.0;
      double midMax = 0.0;
      bool bInit = true;
      for (int i = 0; i < mcProp.Length; i++)
      {
        if (mcProp[i] != FEMPTY)
        {
          if (bInit)
          {
            midMin = mcProp[i];
            midMax = mcProp[i];
            bInit = false;
          }
          else
          {
            midMin = Math.Min(midMin, mcProp[i]);
            midMax = Math.Max(midMax, mcProp[i]);
          }
        }
      }

      // typical value of data
      xmag = 0.5 * (Math.Abs(midMin) + Math.Abs(midMax));
      if (xmag == 0.0)
        xmag = 1.0;

      // maximum shift
      double maxshift = Math.Max(0.5 * (midMax - midMin), 0.1 * xmag);
      // All-empty mcProp leaves bInit set, and NaN data gives a NaN maxshift; both are rejected
      // because the bounds and scales depend on maxshift. Data 10..30 give xmag 20 and maxshift
      // max(10, 2) = 10.
      if (bInit || maxshift == 0.0 || double.IsNaN(maxshift))
        throw new System.ArgumentException("Uninitialized", "McProp");

      double lblimit = api.Property.LowerLimit;
      double ublimit = api.Property.UpperLimit;

      nvar = 2;
      X = new double[nvar];
      Xs = new double[nvar];
      X0 = new double[nvar];
      Xlb = new double[nvar];
      Xub = new double[nvar];

      // The fit starts from the identity transform: multiplier 1, shift 0.
      X0[0] = X[0] = 1.0;     // multiplier
      X0[1] = X[1] = 0.0;
      Xs[0] = xmag / maxshift;
      Xs[1] = xmag;

      Xlb[0] = 0.1;
      Xub[0] = 10.0;
      // The shift may move the data down by at most maxshift and up by at most twice that. A limit
      // other than FEMPTY also keeps the shifted minimum or maximum inside it, before the
      // multiplier is applied.
      if (lblimit == FEMPTY)
        Xlb[1] = -maxshift;
      else
        Xlb[1] = Math.Max(lblimit-midMin, -maxshift);
      if (ublimit == FEMPTY)
        Xub[1] = 2.0*maxshift;
      else
        Xub[1] = Math.Min(ublimit-midMax, 2.0*maxshift);

      // For these two properties only the multiplier is fitted. With nvar 1, SetVariables never
      // writes X[1], so the shift stays 0. Scales grow fourfold, weakening the regularization.
      // xmag becomes the largest absolute non-empty original value, but no less than a sixteenth
      // of the previous xmag.
      if (propName == "RVP" || propName == "TVP")
      {
        Xs[0] *= 4.0;
        Xs[1] *= 4.0;
        xmag /= 16.0;

        // better typical value of data
        double absmax = xmag;
        for (int i = 0; i < OrigValsList.Count; i++)
          if (OrigValsList[i] != FEMPTY)
            absmax = Math.Max(absmax, Math.Abs(OrigValsList[i]));
        xmag = absmax;

        nvar = 1;
      }

      // Number of residuals - plus regularization
      neqn = nvar + origValsList.Count();
      // Number of non-zero entries
      nnz = nvar * neqn;

      _messages.WriteToOutputDevice(string.Format("\n ShiftProf {0}: nvar={1} neqn={2}\n", PropName, nvar, neqn));
    }

    //
    // IAMOSNonLinearAlgebraicESO implementation
    //

    // sets optimizer
    public void SetSolver(IAMOSNonLinearEquationSolver solver)
    {
      this._solver = solver;
    }

    // ---- Required methods ----

    // Get number of variables (x)
    public int GetNumVars()
    {
      return nvar;
    }

    // Get number of residuals (F)
    public int GetNumEqns()
    {
      return neqn;
    }

    // Get number of non-zero Jacobians
    public int GetNumNonzeros()
    {
      return nnz;
    }

    // Get variable name
    public AMOSretcode GetVariableName(int var_offset, out string vname)
    {
      vname = ("Var " + var_offset);
      return 0;
    }

    // Get value of variables
    public AMOSretcode GetVariables(System.Collections.ArrayList indices, ref double[] var_values)
    {
      // Indices are ignored; only the first nvar entries are exchanged.
      for (int i = 0; i < nvar; ++i)
        var_values[i] = X[i];
      return 0;
    }

    // Set value of variables
    public AMOSretcode SetVariables(System.Collections.ArrayList indices, ref double[] var_values)
    {
      for (int i = 0; i < nvar; ++i)
      {
        X[i] = var_values[i];
      }
      return 0;
    }

    public AMOSretcode GetBounds(System.Collections.ArrayList indices, ref double[] lowerb, ref double[] upperb)
    {
      for (int i = 0; i < nvar; ++i)
      {
        lowerb[i] = Xlb[i];
        upperb[i] = Xub[i];
      }
      return 0;
    }

    // Get equation/residuum name
    public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
    {
      equ_name = "Eqn " + equ_offset;
      return 0;
    }

    // Supply Jacobian structure - static part
    //  - This function is called when Jacobian structure needs to be recalculated
    //  - rows, cols and values are of size GetNumNonzeros()
    //  - This function doesn't have to return any value populated in jac vector.
    //    jac vector is passed by consultant for some optimization implementations used by consultant.
    public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
    {
      // Dense Jacobian with 1-based row and column numbers in row-major order: entry (equation j,
      // variable i) sits at offset (j-1)*nvar + (i-1). Example: nvar 2 and 5 values give neqn 7
      // and nnz 14.
      int offset = 0;
      for (int j = 1; j <= neqn; ++j)
      {
        for (int i = 1; i <= nvar; ++i)
        {
          irows[offset] = j;
          icols[offset] = i;
          jacEntry[offset] = (int)AMOSjacobian.jac_DENSE;
          offset++;
        }
      }
      return 0;
    }

    // Get residuals and derivatives of the ESO
    //  - task can be combination of constants in AMOSESOdependentVar (RESIDUALS, RESID_DERIVS)
    //  - indices will contain list of indices with offset 1
    //    (that should be subtracted in order to obtain zero-offset index) - you can ignore those, they will be sorted index-ascending.
    //  - If you're passing Jacobian back, you'll supply derivatives for specified indexes in "jac".
    //  - res vector is guaranteed to be of the size GetNumEqns()
    //  - jac vector is guaranteed to be of the size GetNumNonzeros()
    //  - res and jac vector are zero-initialized before method call
    public AMOSretcode GetResidDeriv(System.Collections.ArrayList indices, ref double[] res, ref double[] jac, int task)
    {
      // Assumes gradient signals are gotten outside off routine

      // Residual or Jacobian is required for this call
      if ((task & (int)AMOSESOdependentVar.RESIDUALS) != 0)
      {
        // InJacobian is read from the solver's parameter table when the solver exposes one; the
        // cast requires a boxed int.
        int inJacobian = 0;
        if ((_solver as IAMOSExtendedParameterTable) != null)
        {
          object solverParam;
          (_solver as IAMOSExtendedParameterTable).GetInfo("InJacobian", out solverParam);
          if (solverParam != null)
            inJacobian = (int)solverParam;
        }

        List<double> mcpros;

        // Trial values are written into the shared gamma object, so it holds the last evaluated
        // point afterwards.
        if (gamma != null)
        {
          // set gamma parameter and generate microcut properties
          gamma.Mult = X[0];
          gamma.Alpha = X[1];
          gamma.Beta = X[2];

          wrapper.GenGammaProf(assay, api, gamma, out mcpros);
        }
        else
        {
          // set property directly from microcuts
          double mult = X[0];
          double adda = X[1];
          mcpros = new List<double>();
          for (int i = 0; i < mcProp.Length; i++)
          {
            // Empty markers are kept so that positions stay aligned with mcProp.
            if (mcProp[i] == FEMPTY)
            {
              mcpros.Add(mcProp[i]);
            }
            else
            {
              double val = (mcProp[i] + adda) * mult;
              mcpros.Add(val);
            }
          }
        }

        // The property must be put before CalculatedValues is read.
        wrapper.CallPutMicroCutProperty(assay, mcpros, propName);
        List<double> calcpros = wrapper.CalculatedValues;
        // Keeps the list from the first evaluation only.
        if (calcList0 == null)
          calcList0 = calcpros;

        // first portion is "regularization" term
        int offset2 = 0;
        // Example: artif 0.05, scale 20 and a move of 4 from the start give 0.01.
        for (; offset2 < nvar; offset2++)
          res[offset2] = artif * (X[offset2] - X0[offset2]) / Xs[offset2];

        // second portion 
        for (int i = 0; i < calcpros.Count; i++)
        {
          if (calcpros[i] == FEMPTY || double.IsNaN(calcpros[i]))
          {
            // An empty or NaN calculated value gives a fixed residual of 10 instead of passing the
            // NaN on.
            res[offset2] = 10.0;
          }
          else
          {
            // The scale never drops below minpar * xmag: xmag 4 and target 0.5 give a scale of 2.
            double pscale = Math.Max(Math.Abs(origValsList[i]), minpar * xmag);
            res[offset2] = (calcpros[i] - origValsList[i]) / pscale;
          }
          offset2++;
        }

        if (inJacobian == 0)
        {
          double pen = 0.0;
          for (int i = 0; i < neqn; i++)
            pen += res[i]*res[i];
          pen *= 0.5;
        }
      }

      // Jacobian is required for this call
      if ((task & ((int)AMOSESOdependentVar.RESID_DERIVS | (int)AMOSESOdependentVar.RESID_DERIVS_NONSEP)) != 0)
      {
        _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
        return AMOSretcode.retC_ERROR;
      }
      else
        return AMOSretcode.retOKAY;
    }

  }
}

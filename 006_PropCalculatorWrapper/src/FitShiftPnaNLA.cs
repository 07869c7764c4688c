using System;
using System.Collections.Generic;
using System.Linq;

using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  /// <summary>
  /// Fits three PNA scaling factors. The residual vector holds three regularization rows followed
  /// by one row per original microcut value.
  /// </summary>
  class FitShiftPnaNLA : IAMOSNonLinearAlgebraicESO
  {
    int nvar;
    int neqn;
    int nnz;

    // Input parameters
    private PropCalculatorWrapper wrapper;
    private IAfamAssay assay;
    private MicrocutPnaInfo pnaInfo;
    private List<double> origValsList;

    double artif = 0.1;
    double minpar = 0.5;

    // Optimizer problem parameter tuner - interface
    IAMOSNonLinearEquationSolver _solver = null;

    double FEMPTY;
    IAMOSMessagesHandler _messages = null;
    double xmag;

    private double[] X;         // Current value of x
    private double[] Xlb;       // lower bounds on x
    private double[] Xub;       // upper bounds on x

    public List<double> calcList0 = null;

    // Constructor - create ESO for fitting PNA scaling factors
    public FitShiftPnaNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, 
      MicrocutPnaInfo PnaInfo,
      List<double> OrigValsList, IAMOSMessagesHandler messages)
    {
      this.wrapper = Wrapper;
      this.assay = Assay;
      this.pnaInfo = PnaInfo;
      this.origValsList = OrigValsList;
      this._messages = messages;

      this.FEMPTY = -32767.0;

      // Each factor starts at 1.0, meaning no scaling, and is bounded to 0.2–5.0.
      nvar = 3;
      X = new double[nvar];
      Xlb = new double[nvar];
      Xub = new double[nvar];

      for (int i = 0; i < X.Length; i++)
      {
        X[i] = 1.0;
        Xlb[i] = 0.2;
        Xub[i] = 5.0;
      }

      // Number of residuals - plus regularization
      this.neqn = nvar + origValsList.Count();
      // Number of non-zero entries
      this.nnz = nvar * neqn;

      xmag = 50.0;

      _messages.WriteToOutputDevice(string.Format("\n Shift {0}: nvar={1} neqn={2}\n", "PNA", nvar, neqn));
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
        int inJacobian = 0;
        if ((_solver as IAMOSExtendedParameterTable) != null)
        {
          object solverParam;
          (_solver as IAMOSExtendedParameterTable).GetInfo("InJacobian", out solverParam);
          if (solverParam != null)
            inJacobian = (int)solverParam;
        }

        List<double> mcpros;
        // The microcuts must be updated with the current X before CalculatedValues is read. The
        // list reflects this call.
        wrapper.CallUpdateMicroCutPNA(assay, pnaInfo, X);
        mcpros = wrapper.CalculatedValues;

        if (calcList0 == null)
          calcList0 = mcpros;

        // first portion is "regularization" term
        int offset2 = 0;
        for (; offset2 < nvar; offset2++)
          res[offset2] = artif * Math.Log(X[offset2]);

        // second portion 
        for (int i = 0; i < mcpros.Count; i++)
        {
          if (mcpros[i] == FEMPTY || double.IsNaN(mcpros[i]))
          {
            // An empty or NaN result gets a fixed penalty of 10 rather than a difference.
            res[offset2] = 10.0;
          }
          else
          {
            double pscale = 100.0;
            // This uses a fixed scale, so a difference of 5 gives a residual of 0.05.
            res[offset2] = (mcpros[i] - origValsList[i]) / pscale;
          }
          offset2++;
        }

        if (inJacobian == 0)
        {
          double pen = 0.0;
          for (int i = 0; i < neqn; i++)
            pen += res[i] * res[i];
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

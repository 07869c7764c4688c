using System;
using System.Collections.Generic;
using System.Linq;

using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  /// <summary>
  /// Fits shifted point values, one per mid-temperature. For a monotonic profile, the variables are
  /// one anchor value plus successive increments, which keeps the fitted profile ordered. Otherwise
  /// they are the values themselves.
  /// </summary>
  class FitShiftPointNLA : IAMOSNonLinearAlgebraicESO
  {
    int nvar;
    int neqn;
    int nnz;

    // Input parameters
    private PropCalculatorWrapper wrapper;
    private IAfamAssay assay;
    private string propName;
    private IAfamPropertyInstance api;
    private List<double> midTList;
    private List<double> pvalList;
    private List<double> origValsList;

    double artif = 0.2;
    double specArtif = 0.2;

    private IAMOSMessagesHandler _messages = null;
    private IAMOSNonLinearEquationSolver _solver;

    public double[] valsArr;

    private double[] X;         // Current value of x
    private double[] Xs;        // scale factor
    private double[] Xlb;       // lower bounds on x
    private double[] Xub;       // upper bounds on x

    double xmag;
    double FEMPTY;
    double minval, maxval;
    AfamGradientType gradient;
    double minpar = 0.5;

    public List<double> calcList0 = null;

    // Constructor - create ESO
    public FitShiftPointNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, string PropName,
      IAfamPropertyInstance Api, List<double> MidTList, List<double> PvalList, List<double> OrigValsList,
      bool specContam, IAMOSMessagesHandler messages)
    {

      this.wrapper = Wrapper;
      this.assay = Assay;
      this.propName = PropName;
      this.api = Api;
      this.midTList = MidTList;
      this.pvalList = PvalList;
      this.origValsList = OrigValsList;
      this._messages = messages;

      this.FEMPTY = -32767.0;

      // Number of variables
      this.nvar = pvalList.Count();
      // Number of residuals
      this.neqn = nvar + origValsList.Count();
      // Number of non-zero entries
      this.nnz = nvar * neqn;

      // Create arrays
      this.valsArr = new double[nvar];
      this.X = new double[nvar];
      this.Xs = new double[nvar];
      this.Xlb = new double[nvar];
      this.Xub = new double[nvar];

      // Find xmag, from original values
      double maxdiff;
      bool usepostop, usepostbot;
      double midMin, midMax, lblimit, ublimit, origMin;

      // pvalList must be non-empty, because valsArr[0] is read below.
      for (int k = 0; k < nvar; k++)
        valsArr[k] = pvalList[k];

      midMin = valsArr[0];
      midMax = valsArr[0];
      usepostop = true;
      usepostbot = true;
      // usepostop stays true only if the values never rise, and usepostbot only if they never
      // fall. For example, 5, 5, 3 keeps usepostop and clears usepostbot.
      for (int k = 1; k < nvar; k++)
      {
        if (valsArr[k] > valsArr[k - 1])
          usepostop = false;
        if (valsArr[k] < valsArr[k - 1])
          usepostbot = false;
        midMin = Math.Min(midMin, valsArr[k]);
        midMax = Math.Max(midMax, valsArr[k]);
      }

      // typical value of data
      xmag = 0.5 * (Math.Abs(midMin) + Math.Abs(midMax));
      if (xmag == 0.0)
        xmag = 1.0;

      // ...and now extend limits on each side
      maxdiff = Math.Max(0.5 * (midMax - midMin), 0.2 * Math.Abs(xmag));

      // use limits on property - if set
      lblimit = api.Property.LowerLimit;
      ublimit = api.Property.UpperLimit;
      // A limit equal to -32767 is treated as unset and replaced by a bound 100·maxdiff beyond the
      // data.
      if (lblimit == FEMPTY)
        lblimit = midMin - 100.0 * maxdiff;     // and anyway expand the range considerably
      if (ublimit == FEMPTY)
        ublimit = midMax + 100.0 * maxdiff;     // and anyway expand the range considerably

      // extend variable range
      origMin = midMin;
      midMin -= maxdiff;

      // nonneg, except for a few that may be negative
      if (origMin >= 0.0 && propName != "PourPoint" && propName != "CloudPoint" && propName != "AnilinePoint")
        midMin = Math.Max(0.0, midMin);

      midMax += maxdiff;
      // Properties with these prefixes are capped at 100.
      if (propName.StartsWith("NaphthenesBy") || propName.StartsWith("ParaffinsBy") || propName.StartsWith("AromBy"))
        midMax = Math.Min(100.0, midMax);

      gradient = api.Property.Gradient;
      // A declared profile the data does not follow falls back to constant. This is why ascending
      // increments start non-negative and descending ones start non-negative too.
      if (gradient == AfamGradientType.AscendingProfile && !usepostbot)
        gradient = AfamGradientType.ConstantType;
      if (gradient == AfamGradientType.DescendingProfile && !usepostop)
        gradient = AfamGradientType.ConstantType;

      if (gradient == AfamGradientType.AscendingProfile)
      {
        // The ascending profile is anchored at the first value, and each later X is the step from
        // its predecessor. For example, 10, 12, 15 give X = 10, 2, 3. The step bounds are [min(X,
        // 0.25X), max(2X, maxdiff)], so with maxdiff 5 the step 2 lies in [0.5, 5].
        X[0] = valsArr[0];
        Xlb[0] = Math.Max(lblimit, X[0] - maxdiff);
        Xub[0] = X[0] + 2.0 * maxdiff;
        for (int i = 1; i < nvar; i++)
        {
          X[i] = valsArr[i] - valsArr[i - 1];
          Xlb[i] = Math.Min(X[i], 0.25 * X[i]);
          Xub[i] = Math.Max(2.0 * X[i], maxdiff);
        }
      }
      else if (gradient == AfamGradientType.DescendingProfile)
      {
        // The descending profile is anchored at the last value, and each earlier X is the step
        // from its successor.
        X[nvar - 1] = valsArr[nvar - 1];
        Xlb[nvar - 1] = Math.Max(lblimit, X[nvar - 1] - maxdiff);
        Xub[nvar - 1] = X[nvar - 1] + 2.0 * maxdiff;
        for (int i = nvar - 2; i >= 0; i--)
        {
          X[i] = valsArr[i] - valsArr[i + 1];
          Xlb[i] = Math.Min(X[i], 0.25 * X[i]);
          Xub[i] = Math.Max(2.0 * X[i], maxdiff);
        }
      }
      else
      {
        for (int i = 0; i < nvar; i++)
        {
          X[i] = valsArr[i];
          Xlb[i] = Math.Max(lblimit, X[i] - maxdiff);
          // Only the constant case clips the upper bound to ublimit.
          Xub[i] = Math.Min(ublimit, X[i] + 2.0 * maxdiff);
        }
      }

      // Set scale factors
      for (int i = 0; i < nvar; i++)
        Xs[i] = Math.Max(Math.Abs(valsArr[i]), minpar * xmag);

      // specArtif = √(0.04 + 1) ≈ 1.02. It only weights row nvar-2.
      if (specContam)
        specArtif = Math.Sqrt(artif * artif + 1.0);

      _messages.WriteToOutputDevice(string.Format("\n ShiftPoint {0}: nvar={1} neqn={2}\n", PropName, nvar, neqn));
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
    // NOTE:
    //  - indices will contain list of indices with offset 1
    //    (that should be subtracted to obtain zero-offset index) - you can ignore those, they will be sorted index-ascending.
    public AMOSretcode GetVariables(System.Collections.ArrayList indices, ref double[] var_values)
    {
      for (int i = 0; i < nvar; ++i)
        var_values[i] = X[i];
      return 0;
    }

    // Set value of variables
    //  - indices will contain list of indices with offset 1
    //    (that should be subtracted to obtain zero-offset index) - you can ignore those, they will be sorted index-ascending.
    public AMOSretcode SetVariables(System.Collections.ArrayList indices, ref double[] var_values)
    {
      for (int i = 0; i < nvar; ++i)
      {
        X[i] = var_values[i];
      }
      return 0;
    }

    // NOTE:
    //  - indices will contain list of indices with offset 1
    //    (that should be subtracted to obtain zero-offset index) - you can ignore those, they will be sorted index-ascending.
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

      if (gradient == AfamGradientType.AscendingProfile)
      {
        valsArr[0] = X[0];
        for (int i = 1; i < nvar; i++)
          valsArr[i] = valsArr[i-1] + X[i];
      }
      else if (gradient == AfamGradientType.DescendingProfile)
      {
        valsArr[nvar-1] = X[nvar-1];
        for (int i = nvar-2; i >= 0; i--)
          valsArr[i] = valsArr[i+1] + X[i];
      }
      else
      {
        for (int i = 0; i < nvar; i++)
          valsArr[i] = X[i];
      }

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

        // The microcut property must be computed for the current valsArr before CalculatedValues
        // is read.
        wrapper.CallGetMicroCutProperty(assay, midTList, valsArr, propName);
        List<double> mcProps = wrapper.CalculatedValues;

        if (calcList0 == null)
          calcList0 = mcProps;

        // first portion is "regularization" term
        int offset2 = 0;
        for (; offset2 < nvar; offset2++)
        {
          // Row nvar-2 uses specArtif, while every other row uses artif. With fewer than two
          // points no row uses specArtif.
          if (offset2 == nvar - 2)
            res[offset2] = specArtif * (valsArr[offset2] - pvalList[offset2]) / Xs[offset2];
          else
            res[offset2] = artif * (valsArr[offset2] - pvalList[offset2]) / Xs[offset2];
        }

        // second portion is microcut values
        for (int i = 0; i < mcProps.Count; i++)
        {
          if (mcProps[i] == FEMPTY || double.IsNaN(mcProps[i]))
          {
            // An empty or NaN result gets a fixed penalty of 10.
            res[offset2] = 10.0;
          }
          else
          {
            // The scale is floored at 0.5·xmag. For example, original value 2 with xmag 20 gives
            // scale 10.
            double pscale = Math.Max(Math.Abs(origValsList[i]), minpar * xmag);
            res[offset2] = (mcProps[i] - origValsList[i]) / pscale;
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

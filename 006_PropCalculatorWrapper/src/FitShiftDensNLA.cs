using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
   /// <summary>
   /// Implementation of the Non Linear Algebraic equations interface for calculating shift and density
   /// </summary>
   class FitShiftDensNLA: IAMOSNonLinearAlgebraicESO
   {
      // Variable and equation counters are first set, then read by the subsequent Get functions.
      private int nvar;
      private int neqn;
      private int nnz;

      private double artif =  0.2;
      private double minpar = 0.5;

      private PropCalculatorWrapper wrapper = null;
      private IAfamAssay assay = null;
      private string propName = "";
      private IAfamPropertyInstance api = null;
      private List<double> origValsList = null;
      private bool byWt;
      private bool byVol;

      private List<IAfamCutDescription> _inputCuts = null;
      private bool _bulkMode;

      private IAMOSMessagesHandler _messages = null;
      private IAMOSNonLinearEquationSolver _solver = null;

      private List<double> midTList;
      private List<double> pvalList;
      private List<double> cbtList = null;

      public double[] valsArr;   // Values that will be output

      public List<double> calcList0 = null;

      private double [] mcProp;

      // Variables and work arrays for nonlinear minimization
      private bool shiftPoint = true;
      private double FEMPTY;      
      private double xmag;
      private double[] X;
      public double[] Xs;     // Variable scaling factor  
      public double[] X0;     // Search starting point
      private double[] Xlb;
      private double[] Xub;
      private bool _includeBulk = false;
      private double _bulkInput = 0.0;  

      /// <summary>
      /// FitShiftDensity Constructor (Ctor) for points
      /// This initializes variables and calculates a recommended bound for
      /// each shifting points - one for each mid-point temperature.
      /// </summary>
      /// <param name="Wrapper">Access to prop and estimate methods</param>
      /// <param name="Assay">Main Assay</param>
      /// <param name="PropName">Name, as text</param>
      /// <param name="Api"> Assay property instance</param>
      /// <param name="MidTList">Centroid temperatures (as doubles in Celsius) </param>
      /// <param name="PvalList">Shifted Prop. Values we want to regress to</param>
      /// <param name="OrigValsList">Values from the Assay</param>
      /// <param name="ByWt">TRUE for wt methods </param>
      /// <param name="ByVol">TRUE for vol methods</param>

      public FitShiftDensNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, string PropName, IAfamPropertyInstance Api, List<double> MidTList, List<double> PvalList, List<double> OrigValsList, bool ByWt, bool ByVol, IAMOSMessagesHandler messages, List<IAfamCutDescription> cuts = null)
      {
         // Initalize variables
         wrapper = Wrapper;
         assay = Assay;
         propName = PropName;
         api = Api;
         midTList = MidTList;
         pvalList = PvalList;
         origValsList = OrigValsList;
         byWt = ByWt;
         byVol = ByVol;
         _bulkMode = false;
         _messages = messages;

         FEMPTY = -32767.0;
         _inputCuts = cuts;

         // Set some values used for nonlinear minimization variables
         nvar = pvalList.Count;
         // One regularization equation per variable plus one per original assay value.
         neqn = nvar + origValsList.Count;
         nnz = nvar * neqn;

         valsArr = new double[nvar];
         X = new double[nvar];
         Xs = new double[nvar];
         Xlb = new double[nvar];
         Xub = new double[nvar];
         X0 = new double[nvar];

         double vmin, vmax, lb, pmin, pmax;
         // Compute a reasonable bound estimate on the step size.
         for (int i=0; i<nvar; i++) valsArr[i] = pvalList[i];
         // pvalList must not be empty, since its first entry seeds the minimum and maximum.
         vmin = valsArr[0];
         vmax = valsArr[0];
         for (int i=1; i<nvar; i++)
         {
            vmin = Math.Min(vmin, valsArr[i]);
            vmax = Math.Max(vmax,valsArr[i]);
         }
         // Step bound example: values 800 to 900 give xmag = 850 and lb = max(20, 85) = 85. A zero
         // xmag is set to 1 so lb and the scaling never collapse to zero.
         xmag = 0.5*(Math.Abs(vmin) + Math.Abs(vmax));
         if (xmag == 0.0) xmag = 1.0;
         lb = Math.Max(0.2*(vmax-vmin), 0.1*Math.Abs(xmag));
         pmin = api.Property.LowerLimit;
         pmax = api.Property.UpperLimit;
         // FEMPTY marks an unset property limit. 100 and 3000 are used in its place.
         if (pmin == FEMPTY) pmin = 100.0;
         if (pmax == FEMPTY) pmax = 3000.0;

         // Set the starting position vector
         X[0] = valsArr[0];

         // The first variable is an absolute value, limited to [X - lb, X + 2lb] inside the
         // property limits: 800 with lb 85 gives [715, 970].
         Xlb[0]= Math.Max(pmin, X[0]-lb);
         Xub[0]= Math.Min(pmax, X[0]+2.0*lb);
         for (int i=1; i<nvar; i++)
         {
            // The remaining variables are steps between neighbouring points. A step of 10 may fall
            // to 2.5 and rise to max(20, lb). A step of -10 may not drop lower but may rise to lb.
            X[i] = valsArr[i]-valsArr[i-1];
            Xlb[i]= Math.Min(X[i], 0.25*X[i]);
            Xub[i]= Math.Max(2.0*X[i], lb);
         }

         // Setup the XS (X scaling factor) and X0 position array
         for (int i=0; i<nvar; i++)
         {
            X0[i] = X[i];
            // The scale is at least half of xmag, so values near zero do not inflate the
            // regularization residual.
            Xs[i] = Math.Max(Math.Abs(valsArr[i]), minpar*xmag);
         }

         // The centroid boiling temperatures are converted from kelvin to Celsius, the unit of
         // midTList.
         double[] cbtArray = wrapper.GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
         cbtList = new List<double>();
         for (int i = 0; i < cbtArray.Length; i++)
            cbtList.Add(cbtArray[i] - 273.15);

         _messages.WriteToOutputDevice(String.Format("\n ShiftPoint {0}: nvar={1} neqn={2}\n", propName, nvar, neqn));
      }

      /// <summary>
      /// FitShiftProf Ctor overload for profile values (not points)
      /// </summary>
      /// <param name="Wrapper">Access to prop and estimate methods</param>
      /// <param name="Assay">Main Assay</param>
      /// <param name="PropName">Name, as text</param> 
      /// <param name="Api"> Assay property instance</param>
      /// <param name="McProp"> Shifted property values based on temperatures for every micro cut </param>
      /// <param name="OrigValsList"> Regressing property values we want to regress to</param>   
      /// <param name="ByWt">TRUE for wt methods </param> 
      /// <param name="ByVol">TRUE for vol methods</param>   
      /// <param name="BulkMode">Should we use bulk calculation if total property available</param>
      /// <param name="messages">Handler to use the AMOS messages</param>
      /// <param name="cuts">Input cut descriptions</param>   
      public FitShiftDensNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, string PropName, IAfamPropertyInstance Api,double [] McProp, List<double> OrigValsList, bool ByWt, bool ByVol, bool BulkMode
                  , IAMOSMessagesHandler messages, List<IAfamCutDescription> cuts = null)
      {
         shiftPoint = false;
         wrapper = Wrapper;

         assay = Assay;
         propName = PropName;
         api = Api;
         mcProp = McProp;
         origValsList = OrigValsList;
         byWt = ByWt;
         byVol = ByVol;
         _bulkMode = BulkMode;

         FEMPTY = -32767.0;
         artif = 0.1;
         _inputCuts = cuts;

         // Compute a reasonable bound estimate on the step size.
         double vmin = 0.0, vmax = 0.0;
         bool first = true;
         for (int i = 0; i < mcProp.Length; i++)
         {
            // FEMPTY entries mark empty micro cut values and do not count toward the range.
            if (mcProp[i] != FEMPTY)
            {
               if (first)
               {
                  vmin = mcProp[i];
                  vmax = mcProp[i];
                  first = false;
               }
               else
               {
                  vmin = Math.Min(vmin, mcProp[i]);
                  vmax = Math.Max(vmax, mcProp[i]);
               }
            }
         }
         xmag = 0.5 * (Math.Abs(vmin) + Math.Abs(vmax));
         if (xmag == 0.0) xmag = 1.0;
         double lb = Math.Max(0.5 *(vmax - vmin), 0.1 * xmag);
         // Throws when every mcProp entry is FEMPTY, since no range exists then.
         if ((first || lb == 0.0) || double.IsNaN(lb)) throw new ArgumentException("Uninitialized", "McProp");

         double pmin = api.Property.LowerLimit;
         double pmax = api.Property.UpperLimit;
         if (pmin == FEMPTY) pmin = 100.0;
         if (pmax == FEMPTY) pmax = 3000.0;

         // Setup the XS (X scaling factor)
         X = new double[2];
         // These arrays always hold two entries, even when nvar is 1.
         Xs = new double[2];
         X0 = new double[2];
         Xlb = new double[2];
         Xub = new double[2];

         // Profile mode uses X[0] as a slope starting at 1 and X[1] as a shift starting at 0,
         // applied below as (value + shift) * slope.
         X0[0] = X[0] = 1.0;
         X0[1] = X[1] = 0.0;

         // Example: xmag 850 and lb 85 give a slope scale of 10.
         Xs[0] = xmag/lb;
         Xs[1] = xmag;      // to have same xmag

         // Set the Upper and Lower bounds
         Xlb[0] = 0.25;
         Xub[0] = 4.0;
         // The shift keeps the shifted minimum at or above pmin and the maximum at or below pmax,
         // within [-lb, 2lb]. Values 800 to 900 with default limits give lb = 85 and shift bounds
         // [-85, 170].
         Xlb[1] = Math.Max(pmin - vmin, -lb);
         Xub[1] = Math.Min(pmax - vmax, 2.0 * lb);

         // Usually # eqns = # prop values, for bulk, add only 1 eqn (if user present)
         if (_bulkMode)
         {
            nvar = 1;   // just shift, try to keep profile shape
            // Bulk mode weakens the regularization tenfold, from 0.1 to 0.01.
            artif *= 0.1;
         }
         else
            nvar = 2;   // shift and scale

         neqn = nvar + origValsList.Count;
         nnz = nvar * neqn;

         _messages = messages;
         _messages.WriteToOutputDevice(String.Format("\n ShiftProf {0}: nvar={1} neqn={2}\n", propName, nvar, neqn));
      }
      public void SetSolver(IAMOSNonLinearEquationSolver solver)
      {
         _solver = solver;
      }

      #region Implementation of IAMOSNonLinearAlgebraicESO

      /// <summary>
      /// Returns the current values of the X variables
      /// </summary>
      /// <param name="indices"></param>
      /// <param name="var_values"></param> the array of X values, set in the object
      /// <returns></returns>
      public AMOSretcode GetVariables(System.Collections.ArrayList indices, ref double[] var_values)
      {
         for (int i = 0; i < nvar; i++) var_values[i] = X[i];
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }
      /// <summary>
      /// Number of variables
      /// </summary>
      /// <returns> </returns>             
      public int GetNumVars()
      {
         return nvar;
      }  
      /// <summary>
      /// Set Variables from AMOS
      /// </summary>
      /// <param name="indices"></param>
      /// <param name="var_values"></param>
      /// <returns></returns>
      public AMOSretcode SetVariables(System.Collections.ArrayList indices, ref double[] var_values)
      {
         // Set AMSWrappers X's to ivalue
         for (int i = 0; i < nvar; i++)
         {
            X[i] = var_values[i];
         }
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }  
      /// <summary>
      /// Set Lowerbound and Upperbound of X's, lb, ub are set in Ctor
      /// </summary>
      /// <param name="indices"></param>
      /// <param name="lowerb"></param>
      /// <param name="upperb"></param>
      /// <returns></returns>
      public AMOSretcode GetBounds(System.Collections.ArrayList indices, ref double[] lowerb, ref double[] upperb)
      {
         for (int i = 0; i < nvar; i++)
         {
            lowerb[i] = Xlb[i];
            upperb[i] = Xub[i];
         }
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }
      /// <summary>
      /// Number of equations
      /// </summary>
      /// <returns></returns>                   
      public int GetNumEqns()
      {
         return neqn;
      }
      /// <summary>
      /// Number of non zero Jacobian entries
      /// </summary>
      /// <returns></returns>
      public int GetNumNonzeros()
      {
         return nnz;
      }
      /// <summary>
      /// Name of a variable
      /// </summary>
      /// <param name="var_offset"></param>
      /// <param name="vname"></param>
      /// <returns></returns>
      public AMOSretcode GetVariableName(int var_offset, out string vname)
      {
         vname = "Var " + var_offset.ToString();
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }
      /// <summary>
      /// Name of an equation
      /// </summary>
      /// <param name="equ_offset"></param>
      /// <param name="equ_name"></param>
      /// <returns></returns>
      public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
      {
         equ_name = "Eqn " + equ_offset.ToString();
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }
      /// <summary>
      /// Sets jacobian structures eqn #row and X#colloms sparse matrix
      /// sets irows, icols, jacEntry tuples
      /// </summary>
      /// <param name="irows"></param>
      /// <param name="icols"></param>
      /// <param name="jacEntry"></param>
      /// <returns></returns>
      public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
      {
         int rownum = 0;
         for (int r = 1; r <= neqn; r++)
         {
            for (int c = 1; c <= nvar; c++)
            {
               irows[rownum] = r;
               icols[rownum] = c;
               jacEntry[rownum] = 2;
               rownum++;
            }
         }
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }  
      /// <summary>
      /// Adds the whole crude value as an additional equation
      /// </summary>
      /// <param name="wholeVal"></param>
      public void AddWholeCrude(double wholeVal)
      {
         // The bulk residual goes after all other equations. nnz grows by nvar since the pattern
         // stays dense.
         _bulkInput = wholeVal;
         neqn = neqn + 1;
         nnz = nvar * neqn;
         _includeBulk = true;
      }   

      public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task)
      {
         if ((task & (int)AMOStaskbits.AMOS_RESIDUALS) != 0)
         {
            // Check to see if we are doing a Jacobian calculation
            int inJacob = 0;
            IAMOSExtendedParameterTable solverOpt = _solver as IAMOSExtendedParameterTable;
            if (solverOpt != null)
            {
               object optValue;
               solverOpt.GetInfo("InJacobian", out optValue);
               if (optValue != null) inJacob = (int)optValue;
            }
            var resultList = new List<double>();

            // Turncate X to 10 decimal places to avoid numerical hiccups. I.e round to zero if the number is super tiny
            int precision = 10;
            var scaler = Math.Pow(10, precision);
            for (int k = 0; k < X.Count(); k++)
            {
               // Truncates toward zero and writes back into X, so GetVariables returns the
               // truncated values: 1.23456789012345 becomes 1.2345678901. Loops over all of X,
               // including entries beyond nvar.
               X[k] = Math.Truncate(X[k] * scaler) / scaler;
            }

            if (shiftPoint)
            {
               // Points are rebuilt as running sums of the steps: X = [800, 10, 15] gives 800,
               // 810, 825.
               valsArr[0] = X[0];
               for (int i = 1; i < nvar; i++) valsArr[i] = valsArr[i - 1] + X[i];

               var pointsList = new List<double>();
               for (int zz = 0; zz < nvar; zz++)
                  pointsList.Add(valsArr[zz]);

               PropCalculatorWrapper.GetMicroCutDensity(cbtList, pointsList, midTList, resultList);
            }
            else
            {
               double slope = X[0];
               double shift = X[1];
               for (int i = 0; i < mcProp.Length; i++)
               {
                  // Empty entries pass through unchanged so they stay marked as empty downstream.
                  if (mcProp[i] == FEMPTY)
                     resultList.Add(mcProp[i]);
                  else
                     resultList.Add((mcProp[i] + shift) * slope);
               }
            }

            if (assay.IsBackBlend)
            {
               wrapper.BackblendDoShiftDensity(assay, resultList, _inputCuts);
            }
            else
               wrapper.PopulateMicroCutGivenDensity2(assay, resultList, byWt, byVol, _bulkMode, true);

            var calcList = wrapper.CalculatedValues;
            // Keeps the results of the first residual evaluation only.
            if(calcList0 == null)
               calcList0 = calcList;
                  

            // Add the additional equations
            int eqnNum = 0;
            // Residual layout: rows 0 to nvar-1 pull each variable toward its start X0, then one
            // row per calculated value, then the bulk row last. calcList must be as long as
            // origValsList so the rows add up to neqn.
            for (; eqnNum < nvar; eqnNum++)
               res[eqnNum] = artif * (X[eqnNum] - X0[eqnNum]) / Xs[eqnNum];

            for (int i = 0; i < calcList.Count; i++)
            {
               // An empty or NaN result gets a fixed penalty of 10 rather than failing the
               // evaluation.
               if (calcList[i] == FEMPTY || Double.IsNaN(calcList[i]))
                  res[eqnNum] = 10.0;
               else
               {
                  // Relative error with a floor: original 850 and result 867 give 0.02. An
                  // original of 0 with xmag 850 is scaled by 425.
                  double scaleVal = Math.Max(Math.Abs(origValsList[i]), minpar * xmag);
                  res[eqnNum] = (calcList[i] - origValsList[i]) / scaleVal;
               }

               eqnNum++;
            }

            // Also add the bulk value if appropriate
            if (_includeBulk)
            {
               // Read only after the micro cuts have been populated for this X above.
               double valueSI = assay.BulkProperty(api).ValueSI;
               double scaleVal = Math.Max(Math.Abs(_bulkInput), minpar * xmag);
               res[eqnNum] = (valueSI - _bulkInput) / scaleVal;
            }

            if (inJacob == 0)
            {
               double objVal = 0.0;
               for (int i = 0; i < neqn; i++) objVal += res[i] * res[i];
               objVal *= 0.5;
            }
         }
         if ((task & (int)(AMOStaskbits.AMOS_INIT_RESIDUAL_JACOBIAN | AMOStaskbits.AMOS_POSTSOLVE_RESIDUAL)) != 0)
         {
            _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
            return AMOSretcode.AMOS_NOT_IMPLEMENTED;
         }
         return AMOSretcode.AMOS_NORMAL_RETURN;
      }

      #endregion

   }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
   /// <summary>
   /// Implementation of the Non Linear Algebraic equations interface for calculating shift and density
   /// </summary>
   class FitShiftInputNLA: IAMOSNonLinearAlgebraicESO
   {
      // Variable and equation counters are first set, then read by the subsequent Get functions.
      private int nvar;
      private int neqn;
      private int nnz;

      // Member variables intialized in the constructor
      private PropCalculatorWrapper wrapper = null;
      private IAfamAssay assay = null;
      private IAfamPropertyInstance api = null;
      private List<IAfamCutDescription> cuts;
      private List<double> pvalList;
      
      // Variables needed for implementing equation set evaluation
      private List<double> centroidPoints;
      private List<double> micropoints;
      private double FEMPTY;
      private string propName = "";
      private IAfamPropertyInstance microInst;
      private bool byWt;
      private IAMOSMessagesHandler _messages = null;
      private IAMOSNonLinearEquationSolver _solver = null;  
      public double[] valsArr;      // out only Values of Alternative miicro points
      public List<double> calcList0 = null;

      // Variables and work arrays for nonlinear minimization
      private double[] X;
      private double[] Xlb;
      private double[] Xub;


      /// <summary>
      /// FitShiftInput Constructor (Ctor) for points
      /// This initializes variables and calculates a recommended bound for
      /// each shifting points - one for each mid-point temperature.
      /// </summary>
      /// <param name="Wrapper">Access to prop and estimate methods</param>
      /// <param name="Assay">Main Assay</param>
      /// <param name="Api"> Assay property instance</param>
      /// <param name="Cuts">Cuts from assay definition</param>
      /// <param name="PvalList">Shifted Prop. Values we want to regress to</param>
      public FitShiftInputNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, IAfamPropertyInstance Api, List<IAfamCutDescription> Cuts, List<double> PvalList, 
                              IAMOSMessagesHandler messages, IAfamPropertyInstance MicroInst, bool isByWt)
      {
         // Initalize variables
         wrapper = Wrapper;
         assay = Assay;
         api = Api;
         // The cuts list is copied, so AddWholeCrude does not grow the caller's list. pvalList is
         // kept by reference, so AddWholeCrude also appends the whole-crude value to the caller's
         // list.
         cuts = Cuts.ToList();
         pvalList = PvalList;
         _messages = messages;
         // -32767.0 marks an empty value. Residual rows whose calculated value equals it are
         // skipped, so they keep whatever the solver passed in res.
         FEMPTY = -32767.0;
         propName = Api.Property.Name;

         microInst = MicroInst;
         byWt = isByWt;

         // Set some values used for nonlinear minimization variables
         nvar = pvalList.Count;
         neqn = nvar;
         // The Jacobian is declared dense, so every equation/variable pair counts. For example, 4
         // points give 16 entries. This must be recomputed whenever neqn changes.
         nnz = nvar * neqn;

         valsArr = new double[nvar];
         X = new double[nvar];
         Xlb = new double[nvar];
         Xub = new double[nvar];

         // When we call shiftPoint, pvalList == valsArr values will be changed and outputed
         for (int i = 0; i < nvar; i++) valsArr[i] = pvalList[i];
         
         // Set the starting position vector, We want to shift only a small amount so we start alt points with 0 X values.
         double lowerb = api.Property.LowerLimit;
         double upperb = api.Property.UpperLimit;
         for (int i = 0; i < nvar; i++)
         {
            X[i] = 0.0;
            // X is a shift added to each target value, so its bounds are the property limits
            // offset by that value. For example, LowerLimit 0.6 and a target of 0.85 give Xlb =
            // -0.25.
            Xlb[i] = lowerb - pvalList[i];
            Xub[i] = upperb - pvalList[i];
         }

         centroidPoints = new List<double>();
         foreach (var i in cuts)
            centroidPoints.Add(wrapper.CentroidPoint(assay, i));

         micropoints = wrapper.GetMicroTemps(assay);

         _messages.WriteToOutputDevice(String.Format("\n ShiftPoint {0}: nvar={1} neqn={2}\n", propName, nvar, neqn));
      }

      /// <summary>
      /// This adds an equation but no variable, so X, valsArr and the bounds stay length nvar. It
      /// must run before the solver reads the counts. The new row sits at index neqn-1 of pvalList
      /// and cuts, and CalculatedValues must then hold at least neqn entries.
      /// </summary>
      public void AddWholeCrude(IAfamCutDescription wholeCut, double wholeVal)
      {
         pvalList.Add(wholeVal);
         cuts.Add(wholeCut);
         neqn = neqn + 1;
         nnz = nvar * neqn;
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
         // Rows and columns are 1-based. Every pair is listed, so the arrays are filled with
         // exactly nnz entries.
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
      public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task)
      {
         // valsArr is rebuilt from the current X before any task check. The wrapper calls below
         // read it.
         for (int i = 0; i < nvar; i++) valsArr[i] = pvalList[i] + X[i];
         if ((task & (int)AMOStaskbits.AMOS_RESIDUALS) != 0)
         {
            // Check to see if we are doing a Jacobian calculation
            int inJacob = 0;
            // InJacobian is read only when the solver exposes the extended parameter table. A
            // missing value leaves 0. A non-null value must be a boxed int for the cast.
            IAMOSExtendedParameterTable solverOpt = _solver as IAMOSExtendedParameterTable;
            if (solverOpt != null)
            {
               object optValue;
               solverOpt.GetInfo("InJacobian", out optValue);
               if (optValue != null) inJacob = (int)optValue;
            }

            if (assay.IsBackBlend && api.Property.Name == "StdLiquidDensity")
            {
               wrapper.ShiftInputDensityBackblend(assay, api, cuts, valsArr, centroidPoints, micropoints, microInst);
            }
            else
            {
               wrapper.ShiftInputs(assay, api, cuts, valsArr, centroidPoints, micropoints, microInst);                
               if (api.Property.Name == "StdLiquidDensity" && byWt)
               {
                  // Re-populate the microcut  egual to wt. that happened in ShiftInputs.
                  var sg = wrapper.GetAfamProps(assay.MicroCuts,"StdLiquidDensity").ToList();
                  wrapper.PopulateMicroCutGivenDensity2(assay, sg, byWt, !byWt, false, true, cuts);
               }
            }
     
                              


            var calcList = wrapper.CalculatedValues;
            // This keeps the list reference returned on the first residual evaluation.
            if(calcList0 == null)
               calcList0 = calcList;


            // Add the additional equations
            for (int i = 0; i < neqn; i++)
            {
               // Targets of zero use the absolute difference, which avoids dividing by zero. Other
               // rows use relative error, weighted 25 for the whole crude and 10 otherwise. For
               // example, calc 0.88 against target 0.80 gives 1.0, or 2.5 for the whole crude.
               if (calcList[i] == FEMPTY)
                  continue;
               else if (pvalList[i] == 0.0)
                  res[i] = calcList[i] - pvalList[i];
               else
               {
                  if (wrapper.IsWholeCrude(cuts[i]))
                     res[i] = ((calcList[i] - pvalList[i]) / (pvalList[i]) * 25.0);
                  else 
                     res[i] = ((calcList[i] - pvalList[i])/(pvalList[i]) * 10.0);
               }
            }

            if (inJacob == 0)
            {
               // Half the sum of squared residuals, formed only outside Jacobian evaluations.
               double objVal = 0.0;
               for (int i = 0; i < neqn; i++) objVal += res[i] * res[i];
               objVal *= 0.5;
            }
         }
         // No analytic derivatives are supplied. The derivative task bits are answered with a
         // not-implemented code.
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

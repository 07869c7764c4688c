using System;
using System.Collections.Generic;
using System.Collections;
using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
   /// <summary>
   /// Implementation of the Non Linear Algebraic equations interface for fitting percent property values in log10 space
   /// </summary>
   class FitPercentNLA: IAMOSNonLinearAlgebraicESO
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
      private List<double> pvalList = null;
      private List<double> modifiedPvalList = null;

      // Variables needed for implementing equation set evaluation
      private List<double> centroidPoints;
      private List<double> micropoints;
      private IAfamPropertyInstance microInst;
      private IAMOSMessagesHandler _messages = null;
      private IAMOSNonLinearEquationSolver _solver = null;

      public double[] valsArr;      // out only Values of Alternative miicro points

      // Variables and work arrays for nonlinear minimization
      private double[] X;
      private double[] Xs;     // Variable scaling factor   
      private double[] Xlb;
      private double[] Xub;
      private double xmag;
      public List<double> calcList0 = null;

      private double FEMPTY;
      private double minval, maxval;

      private AfamGradientType gradient;

      private double artif =  0.8;
      private double specArtif = 0.2;
      private double minpar = 0.5;

      /// <summary>
      /// Constructor: converts the input values to log10 space.
      /// A zero input value is replaced by the smallest positive value and takes two variables,
      /// one at the lower and one at the upper temperature of its cut.
      /// </summary>
      /// <param name="Wrapper">Access to prop and estimate methods</param>
      /// <param name="Assay">Main Assay</param>
      /// <param name="Api"> Assay property instance</param>
      /// <param name="Cuts">Cuts from assay definition</param>
      /// <param name="PvalList">Prop. Values we want to regress to</param>
      /// <param name="messages">Handler to use the AMOS messages</param>
      /// <param name="MicroInst">Instance for microcut values</param>
      public FitPercentNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, IAfamPropertyInstance Api, List<IAfamCutDescription> Cuts, List<double> PvalList,
                           IAMOSMessagesHandler messages, IAfamPropertyInstance MicroInst)
      {
         // Initalize variables
         wrapper = Wrapper;
         assay = Assay;
         api = Api;
         cuts = Cuts;
         _messages = messages;
         FEMPTY = -32767.0;
         string propName = Api.Property.Name;
         microInst = MicroInst;

         // The variable count starts at one per input value and grows by one for each zero value
         // below, so nvar can exceed PvalList.Count.
         nvar = PvalList.Count;

         // Smallest positive value, used in place of zero values
         double minPositive = 1e-9;
         // minPositive ends as the smaller of 1e-9 and the smallest positive input. Negative
         // inputs never lower it.
         for (int i = 0; i < PvalList.Count; i++)
            if (PvalList[i] < minPositive && PvalList[i] > 0.0) minPositive = PvalList[i];

         pvalList = new List<double>();
         for (int i = 0; i < PvalList.Count; i++)
         {
            double logVal;
            // pvalList keeps one target per input, not the expanded order. A zero input targets
            // log10(minPositive), e.g. -9 when no positive input is below 1e-9.
            if (PvalList[i] == 0.0)
            {
               logVal = Math.Log10(minPositive);
               nvar++;
            }
            else
               logVal = Math.Log10(PvalList[i]);
            pvalList.Add(logVal);
         }

         // One equation per variable, and every equation depends on every variable, so the
         // Jacobian is dense: 3 inputs with one zero give nvar = neqn = 4 and nnz = 16.
         neqn = nvar;
         nnz = nvar * neqn;

         valsArr = new double[nvar];
         modifiedPvalList = new List<double>();
         X = new double[nvar];
         Xs = new double[nvar];
         Xlb = new double[nvar];
         Xub = new double[nvar];

         // Zero values are written twice here, so valsArr and modifiedPvalList follow the expanded
         // variable order, not the input order.
         int varIndex = 0;
         foreach (double val in PvalList)
         {
            double logVal = Math.Log10(minPositive);
            if (val != 0.0)
            {
               logVal = Math.Log10(val);
            }
            else
            {
               // A zero value takes an extra variable
               valsArr[varIndex] = logVal;
               modifiedPvalList.Add(logVal);
               varIndex++;
            }
            valsArr[varIndex] = logVal;
            modifiedPvalList.Add(logVal);
            varIndex++;
         }

         // Start with no shift, bounded by the smallest positive value and the property upper limit
         for (int i = 0; i < nvar; i++)
         {
            X[i] = 0.0;
            // Bounds are offsets from the log10 base value, so base + X stays between
            // log10(minPositive) and log10(UpperLimit). For example, base 1.699 (value 50) with
            // upper limit 100 gives Xub = 0.301.
            Xlb[i] = Math.Log10(minPositive) - modifiedPvalList[i];
            Xub[i] = Math.Log10(Api.Property.UpperLimit) - modifiedPvalList[i];
         }

         centroidPoints = new List<double>();
         int cutIndex = 0;
         // Entries follow the same expansion as valsArr: a zero cut adds its lower and then its
         // upper temperature, so each variable lines up with one temperature. Cuts is indexed into
         // PvalList, so it must not be longer.
         foreach (var cut in cuts)
         {
            if (PvalList[cutIndex] == 0.0)
            {
               centroidPoints.Add(cut.LowerTemperature.ValueSI);
               centroidPoints.Add(cut.UpperTemperature.ValueSI);
            }
            else
               centroidPoints.Add(wrapper.CentroidPoint(assay, cut));
            cutIndex++;
         }

         micropoints = wrapper.GetMicroTemps(assay);

         _messages.WriteToOutputDevice(String.Format("\n ShiftPoint {0}: nvar={1} neqn={2}\n", propName, nvar, neqn));
      }

      #region Implementation of IAMOSNonLinearAlgebraicESO

      /// <summary>
      ///  Adds the whole crude value (in log10) as an additional equation
      /// </summary>
      /// <param name="wholeCut"></param>
      /// <param name="wholeVal"></param>
      public void AddWholeCrude(IAfamCutDescription wholeCut, double wholeVal)
      {
         // Cannot handle negative or zero values with this method
         if (wholeVal == 0.0) return;
         var convertedVal = Math.Log10(wholeVal);
         pvalList.Add(convertedVal);
         // Cuts holds the caller's list, so this append is seen by the caller too. The whole cut
         // gets a target and an equation but no variable and no centroid point, since those were
         // fixed in the constructor.
         cuts.Add(wholeCut);
         neqn = neqn + 1;
         // The Jacobian pattern stays dense, so nnz grows by nvar.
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
         // Copies only the first nvar entries, so var_values must hold at least nvar.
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
         // Dense pattern with 1-based row and column numbers, row by row. It writes exactly neqn *
         // nvar entries, which must match GetNumNonzeros.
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
      /// Shifts the inputs by the X values, recalculates the property values with ShiftPercentInputs
      /// and sets the residuals in log10 space
      /// </summary>
      /// <param name="indices"></param>
      /// <param name="res"></param>
      /// <param name="jac"></param>
      /// <param name="task"></param>
      /// <returns></returns>
      public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task)
       {
            // Runs on every call, whatever the task bits. The solver's X is an offset added to the
            // log10 base values in modifiedPvalList.
            for (int i = 0; i < nvar; i++) valsArr[i] = modifiedPvalList[i] + X[i];    // set the values based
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

               wrapper.ShiftPercentInputs(assay, api, cuts, valsArr, centroidPoints, micropoints, microInst);

               var calcList = wrapper.CalculatedValues;
               // Results are turned to log10 in place so they compare with pvalList. A zero result
               // gives -Infinity and a negative one NaN.
               for (int v = 0; v < calcList.Count; v++)
               {
                  calcList[v] = Math.Log10(calcList[v]);
               }
               // Add the additional equations
               for (int i = 0; i < calcList.Count; i++)
               {
                  // The whole crude residual is weighted 2.5 times the others: a log10 error of
                  // 0.1 gives 0.25. Indexing cuts and pvalList by i needs calcList to be no longer
                  // than either.
                  if (wrapper.IsWholeCrude(cuts[i]))
                     res[i] = (calcList[i] - pvalList[i]) * 2.5;
                  else
                     res[i] = calcList[i] - pvalList[i];
               }
            }
            // If residuals were also requested, they are already filled in when this returns not
            // implemented.
            if ((task & (int)(AMOStaskbits.AMOS_INIT_RESIDUAL_JACOBIAN | AMOStaskbits.AMOS_POSTSOLVE_RESIDUAL)) != 0)
            {
               _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
               return AMOSretcode.AMOS_NOT_IMPLEMENTED;
            }
            return AMOSretcode.AMOS_NORMAL_RETURN;            
         }
         #endregion

      #endregion

   }
}

/*
 * Poses a single nonlinear equation for an AMOS equation solver: find per-cut density shifts and
 * per-cut GC shifts that make the wrapper's GC-modified density equal a target. The solver drives
 * it through the IAMOSNonLinearAlgebraicESO calls. It reads sizes, bounds and the Jacobian
 * pattern, writes trial points through SetVariables, and asks for residuals through GetResidDeriv.
 * Variables 0 to PureCuts-1 are density shifts and the next PureCuts variables are GC-fraction
 * shifts. After a solve, densDiff and newGC hold the last point evaluated.
 */
using AMOS;
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    internal class ShiftGCDensity : IAMOSNonLinearAlgebraicESO
    {
        // Number of variables
        private int nvar;

        // Number of equations
        private int neqn;

        // Number of non zeroes
        private int nnz;

        //PropCalculatorWrapper
        PropCalculatorWrapper wrapper;

        //Assay
        IAfamAssay assay;

        //Cut Density
        double[] _cutDensity;

        //Cut GC
        List<double> _cutGC;

        //GC Density
        List<double> _gcDensity;

        //Yields
        double[] _volYield;

        double targetVal;

        //Number of cuts
        int _numCuts;

        //Variable bound
        double artif = 0.8;
        /// <summary>
        /// Largest GC shift allowed in either direction.
        /// </summary>
        double specArtif = 0.2;
        double minpar = 0.5;

        //density differece
        public double[] densDiff;

        //Artificial GC
        public double[] newGC;


        private IAMOSMessagesHandler _messages;
        private IAMOSNonLinearEquationSolver _solver;

        // Variables:
        private double[] X, Xlb, Xub;
        private double xmag;

        private double FEMPTY = -32767.0;
        private double minval, maxval;

        private AfamGradientType gradient;

        public List<double> calcList0 = null;

        /// <summary>
        /// The arrays and lists are kept by reference, not copied, and CutGC must hold at least
        /// PureCuts entries.
        /// </summary>
        public ShiftGCDensity(PropCalculatorWrapper Wrapper,
            IAfamAssay Assay,
            double[] CutDensity,
            List<double> CutGC,
            List<double> GCDensity,
            double[] volYield,
            double TargetVal,
            int PureCuts,
             IAMOSMessagesHandler messages)
        {

            
            wrapper = Wrapper;
            assay = Assay;

            _messages = messages;

            
            FEMPTY = -32767.0;
            _numCuts = PureCuts;
            //create variables and set bounds
            _cutDensity = CutDensity;
            _cutGC = CutGC;
            _gcDensity = GCDensity;
            _volYield = volYield;

            // Two variables per cut and one equation, so the full Jacobian has 2 × PureCuts
            // entries.
            nvar = _numCuts * 2;
            neqn = 1;
            nnz = nvar * neqn;

            X = new double[nvar];
            Xlb = new double[nvar];
            Xub = new double[nvar];
            densDiff = new double[_numCuts];
            newGC = new double[_numCuts];

            for (int i = 0; i < _numCuts; i++)
            {
                X[i] = 0.0;
                // Density shifts start at zero within ±200.
                Xlb[i] = -200.0;
                Xub[i] = 200.0;


            }
            for (int i = _numCuts; i < nvar; i++)
            {
                X[i] = 0;
                // GC shifts are limited to ±0.2 and to keeping CutGC + shift within [0, 1]. For
                // CutGC 0.1 the bounds become -0.1 and 0.2, and for CutGC 0.95 they become -0.2
                // and 0.05.
                Xlb[i] = Math.Max(-specArtif, 0.0 - CutGC[i - _numCuts]);
                Xub[i] = Math.Min(specArtif, 1.0 - CutGC[i - _numCuts]);
            }

            targetVal = TargetVal;
        }

        public void SetSolver(IAMOSNonLinearEquationSolver solver)
        {
            _solver = solver;
        }

        public int GetNumVars()
        {

            return nvar;
        }

        public int GetNumEqns()
        {

            return neqn;
        }

        public int GetNumNonzeros()
        {

            return nnz;
        }

        public AMOSretcode GetVariableName(int var_offset, out string vname)
        {
            vname = "Var " + var_offset.ToString();
            return AMOSretcode.AMOS_RET_OK;
        }

        /// <summary>
        /// The indices list is ignored and all nvar values are copied, so the solver's array must
        /// be at least that long.
        /// </summary>
        public AMOSretcode GetVariables(ArrayList indices, ref double[] var_values)
        {
            for (int i = 0; i < nvar; i++)
                var_values[i] = X[i];

            return AMOSretcode.AMOS_RET_OK;
        }

        public AMOSretcode SetVariables(ArrayList indices, ref double[] var_values)
        {
            for (int i = 0; i < nvar; i++)
            {
                X[i] = var_values[i];
            }

            return AMOSretcode.AMOS_RET_OK;
        }

        public AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb, ref double[] upperb)
        {

            for (int i = 0; i < nvar; i++)
            {
                lowerb[i] = Xlb[i];
                upperb[i] = Xub[i];
            }

            return AMOSretcode.AMOS_RET_OK;
        }

        public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
        {
            equ_name = "Eqn " + equ_offset.ToString();
            return AMOSretcode.AMOS_RET_OK;
        }

        public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
        {

            // 1. FULL JACOBIAN (nonsparse): 
            //   jacEntry is an 'out array' and the array is already allocated.
            //   Fill out the rows, cols of the Jac. Ex: (1,2) -> (irows[n],icols[n])
            //   Up to user to decide linear or non-linear elements and so set jacEntry[n]=1 or 2 respectively
            int idx = 0;
            for (int i = 1; i <= neqn; i++)
            {
                for (int j = 1; j <= nvar; j++)
                {
                    irows[idx] = i;
                    icols[idx] = j;
                    jacEntry[idx] = 2;
                    idx += 1;
                }
            }
                

            return AMOSretcode.AMOS_RET_OK;
        }

        public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task)
        {

            // Splits the current point into the public densDiff and newGC arrays that
            // GCModifiedDensity reads.
            for (int i = 0; i < _numCuts; i++)
            {
                densDiff[i] = X[i];

                newGC[i] = _cutGC[i] + X[i + _numCuts];
            }

            // Recomputes the density-shift bounds from neighbouring entries, each clipped to ±200.
            // Shift i's upper bound is _cutDensity[i+2] minus _cutDensity[i+1] plus the next
            // shift, and its lower bound is _cutDensity[i] minus _cutDensity[i+1] plus the
            // previous shift. The first cut keeps its lower bound and the last cut keeps its upper
            // bound. The new bounds reach the solver only when it next calls GetBounds.
            for (int i = 0; i < _numCuts; i++)
            {
                int num = i + 1;
                if (num != _numCuts)
                {
                    Xub[i] = Math.Min(200, _cutDensity[num + 1] - _cutDensity[num] + X[i + 1]);
                }
                if (num != 1)
                {
                    Xlb[i] = Math.Max(-200, _cutDensity[num - 1] - _cutDensity[num] + X[i - 1]);
                }
            }

            // get the residual

            if ((task & (int)SolverTask.am_Resid) != 0)
            {
                double cost_val;

                // The InJacobian value is fetched only when the solver also implements
                // IAMOSExtendedParameterTable; otherwise IsInJac stays 0.
                IAMOSExtendedParameterTable extParams = _solver as IAMOSExtendedParameterTable;
                int IsInJac = 0;

                if (extParams != null)
                {
                    object infoOut;
                    extParams.GetInfo("InJacobian", out infoOut);           // InJacobian is 1 if this method is called by the Jacobian, else it is 0

                    if (infoOut != null)
                        IsInJac = (int)infoOut;
                }

                cost_val =  wrapper.GCModifiedDensity(assay, _cutDensity, densDiff, newGC, _gcDensity, _volYield);

                // A zero residual means the modified density matches the target; for example,
                // 0.842 against a target of 0.840 gives 0.002.
                res[0] = cost_val - targetVal;
            }

            // Only the residual is supplied; a request for a previous good Jacobian or for
            // no-Jacobian mode is refused with a not-implemented code after a message.
            if ((task & ((int)SolverTask.am_PrevGoodJac | (int)SolverTask.am_NoJac)) != 0)
            {
                _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
                return AMOSretcode.AMOS_RET_METHOD_NOT_IMPLEMENTED; // method not implemented
            }

            return 0;
        }




    }
}

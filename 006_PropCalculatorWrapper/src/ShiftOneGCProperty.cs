/*
 * Poses one nonlinear equation for an AMOS solver: find a shift for each cut's property value so
 * that the wrapper's GC-modified bulk property equals a target. The solver reads sizes, bounds and
 * the Jacobian pattern, sets trial shifts through SetVariables and calls GetResidDeriv. That
 * method adds the shifts to the cut values, evaluates the bulk property and returns its distance
 * from the target. Bounds depend on the property name, and RVP values pass through the wrapper's
 * index conversion before solving.
 */
using AMOS;
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    internal class ShiftOneGCProperty : IAMOSNonLinearAlgebraicESO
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

        //Property instance
        IAfamPropertyInstance _inst;

        //Cut property
        List<double> _cutProperty;

        //Cut GC
        List<double> _cutGC;

        //GC property
        List<double> _gcProperty;

        double targetVal;

        //Number of cuts
        int _numCuts;

        //Variable bound
        double artif = 0.8;
        double specArtif = 0.2;
        double minpar = 0.5;

        //property difference
        public double[] propDiff;


        /// <summary>
        /// Set by SetSolver and used only to look up the InJacobian value; it stays null if
        /// SetSolver is never called.
        /// </summary>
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
        /// CutProperty is kept by reference, so for RVP the caller's list is converted in place and
        /// stays converted after construction.
        /// </summary>
        public ShiftOneGCProperty(PropCalculatorWrapper Wrapper,
            IAfamAssay Assay,
            IAfamPropertyInstance inst,
            List<double> CutProperty,
            List<double> CutGC,
            List<double> GCProperty,
            double TargetVal,
            int PureCuts,
             IAMOSMessagesHandler messages)
        {


            wrapper = Wrapper;
            assay = Assay;

            _inst = inst;

            _messages = messages;


            FEMPTY = -32767.0;
            _numCuts = PureCuts;
            //create variables and set bounds
            _cutProperty = CutProperty;
            _cutGC = CutGC;
            _gcProperty = GCProperty;

            // One shift variable per cut and a single equation, so the Jacobian is one dense row
            // of PureCuts entries.
            nvar = _numCuts ;
            neqn = 1;
            nnz = nvar * neqn;

            X = new double[nvar];
            Xlb = new double[nvar];
            Xub = new double[nvar];
            propDiff = new double[_numCuts];


            targetVal = TargetVal;

            // Conversion runs over the whole list, which may be longer than PureCuts, and happens
            // before the bounds below are set.
            if (inst.Property.Name == "RVP")
            {
                for (int i = 0; i < CutProperty.Count; i++)
                {
                    CutProperty[i] = wrapper.ConvertToIndex(CutProperty[i], "RVP");
                }
            }

            for (int i = 0; i < _numCuts ; i++)
            {
                X[i] = 0.0;

                // RONClear allows shifts of ±35. RVP allows up to +5 and down to -5 or minus that
                // cut's GC value, whichever is larger. Any other property allows ±20% of the
                // target, so a target of 50 gives ±10 and a target of 0 fixes every shift at 0.
                if (inst.Property.Name == "RONClear")
                {
                    Xlb[i] = -35.0;
                    Xub[i] = 35.0;
                }
                else if (inst.Property.Name  == "RVP")
                {
                    Xlb[i] = Math.Max(-5.0, 0.0 - CutGC[i]);
                    Xub[i] = 5.0;
                }
                else
                {
                    Xlb[i] = -Math.Abs(TargetVal * 0.2);
                    Xub[i] = Math.Abs(TargetVal * 0.2);
                }

            }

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
        /// The indices list is ignored and all nvar values are copied.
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

            // A new list is built on each call. Cuts whose value equals FEMPTY stay FEMPTY, and
            // the others get their shift added, so 8.2 with a shift of -0.5 becomes 7.7.
            // _cutProperty itself is not altered here.
            List<double> _testProperty = new List<double>();

            for (int i = 0; i < _numCuts; i++)
            {
                if (_cutProperty[i] == FEMPTY)
                    _testProperty.Add(FEMPTY);
                else
                    _testProperty.Add(_cutProperty[i] + X[i]);

            }

   

            if ((task & (int)SolverTask.am_Resid) != 0)
            {



                // IsInJac is filled only when the solver exposes IAMOSExtendedParameterTable and
                // returns a non-null InJacobian value.
                IAMOSExtendedParameterTable extParams = _solver as IAMOSExtendedParameterTable;
                int IsInJac = 0;

                if (extParams != null)
                {
                    object infoOut;
                    extParams.GetInfo("InJacobian", out infoOut);           // InJacobian is 1 if this method is called by the Jacobian, else it is 0

                    if (infoOut != null)
                        IsInJac = (int)infoOut;
                }

                double cost_val = wrapper.GCModifiedPropertyCalculation(assay, _inst, _testProperty, _cutGC, _gcProperty);


                // When the shifted cuts give no bulk value, the calculation runs once more on the
                // unshifted cuts, a message is written, and the not-implemented code is returned
                // without setting res[0].
                if (cost_val == FEMPTY)
                {
                    wrapper.GCModifiedPropertyCalculation(assay, _inst, _cutProperty, _cutGC, _gcProperty);
                    _messages.WriteToOutputDevice("GetResidDeriv: Cannot calculate bulk value\n");
                    return AMOSretcode.AMOS_RET_METHOD_NOT_IMPLEMENTED;
                }
 
                res[0] = cost_val - targetVal;

                // Each residual evaluation appends the bulk value and the residual, tab-separated,
                // as one line of Resid.txt in the current working directory.
                StreamWriter log = new StreamWriter("Resid.txt", true);

                log.Write(cost_val + "\t");
                log.Write( cost_val - targetVal);
                
                log.WriteLine("");
                log.Close();
            }

            // A request for a previous good Jacobian or for no-Jacobian mode is refused after a
            // message; only residuals are produced.
            if ((task & ((int)SolverTask.am_PrevGoodJac | (int)SolverTask.am_NoJac)) != 0)
            {
                _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
                return AMOSretcode.AMOS_RET_METHOD_NOT_IMPLEMENTED; // method not implemented
            }

            return 0;
        }


    }
}

using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Equation-set object handed to the AMOS nonlinear solver. Its variables are the selected
    /// VaryData parameters, and its equations are the residuals that the case data's EvaluateErrors
    /// writes.
    /// </summary>
    class FitAllMolAssayInCaseNLA : IAMOSNonLinearAlgebraicESO
    {
        private int variableCount;
        private int nvar1;
        private int equationCount;
        private int nonzeroValueCount;

        private double[] X;
        private double[] XLowerBound;
        private double[] XUpperBound;


        public List<double> actValue0;

        public double[] F0;
        public double[] F;

        private CaseFitData rawCaseData;
        private MolModelAssay molAssay; 
        private MolModelProf molProf;
        private List<VaryData> parameterList;     // parameters we want to change for regression
        private MolModelDist[] dists;             // initially equal to those in original model profile, will be changed during fit
        private double[] profFrac;                // profile fraction, will be changed during fit
        private double[] param;          // model parameters, will be changed during fits
        private double[,] ronParam;
        private double[,] monParam;
        private double[] cnParam;

        private List<int[]> finalSignalArrays = null;
        private List<int[]> finalSignalSegments = null;

        private int nType;

        private IAMOSMessagesHandler _messages;
        private IAMOSNonLinearEquationSolver _solver;

        private bool profChanged;
        private bool distChanged;

        /// <summary>
        /// CaseDataSelectedForRegression: case data to be fitted
        /// parameterSelectedForRegression: the parameters to be regressed
        /// paramForRegression: a set of parameters which may include parameters that are not
        /// for this regression step.
        /// </summary>
        public FitAllMolAssayInCaseNLA(CaseFitData CaseDataSelectedForRegression, IAMOSMessagesHandler messages, List<VaryData> ParametersSelectedForRegression,
                               double[] ParamForRegression)
        {
            this.rawCaseData = CaseDataSelectedForRegression;     // keep the raw case data
            this.parameterList = ParametersSelectedForRegression;

            // number of variables or parameters, as used to carry out the regression
            variableCount = parameterList.Count;
            X = new double[variableCount];
            XLowerBound = new double[variableCount];
            XUpperBound = new double[variableCount];

            // number of experiment data points to be regressed
            equationCount = 1;
           // equationCount starts at one and gains one per fit data point. For example, two cuts
           // with 3 and 4 points give 8 equations, so res and F must hold that many entries.
           foreach (List<CutFitData> cutArr in CaseDataSelectedForRegression.compiledCutData)
           {
               foreach (CutFitData cut in cutArr)
               {
                   equationCount = equationCount + cut.fitData.Count;
               }
           }

           this._messages = messages;

           // Each assay overwrites molAssay, molProf, dists, profFrac and param, and refills X
           // from index 0, so only the last assay's values remain after the loop. With no assays,
           // X stays all zeros.
           foreach (MolModelAssay molAssaytemp in CaseDataSelectedForRegression.allMolAssay)
           {
               nType = MolModelSignal.NumberType();
               this.molAssay = molAssaytemp;
               this.molProf = this.molAssay.MolProf();
               this.dists = molProf.Dists();
               // Cloned so that the scaling below does not alter the profile's own weight array.
               // For example, WtProf {0.25, 0.75} with FracSum 0.8 becomes {0.2, 0.6}.
               this.profFrac = (double[])molProf.WtProf().Clone();  // profFrac comes from MolModelProf.cs
               double Sum = molProf.FracSum();         // converted to weight fraction
               for (int jj = 0; jj < this.profFrac.Length; jj++)
                   this.profFrac[jj] *= Sum;

               // because the first iteration can modify just every element in Param but not the number of
               // elements in Param.  Hence, the array always have the same number of elements.
               this.param = molProf.Param();

               // handle blending parameter

               if (MolModelBlendingParameters.RONBlendingParameter == null)            // work the 1st time only
               {
                   // The blending tables are static and shared. They are built from the Initial
                   // tables only while still null, and copied element by element so that fitting
                   // never writes into the Initial arrays.
                   MolModelBlendingParameters.RONBlendingParameter = new double[MolModelBlendingParameters.InitialRONBlendingParameter.GetLength(0), MolModelBlendingParameters.InitialRONBlendingParameter.GetLength(1)];
                   for (int ii = 0; ii < MolModelBlendingParameters.InitialRONBlendingParameter.GetLength(0); ii++)
                   {
                       for (int jj = 0; jj < MolModelBlendingParameters.InitialRONBlendingParameter.GetLength(1); jj++)
                           MolModelBlendingParameters.RONBlendingParameter[ii, jj] = MolModelBlendingParameters.InitialRONBlendingParameter[ii, jj];
                   }
               }

               // ok, it already has initial parameters for the 1st iteration
               this.ronParam = MolModelBlendingParameters.RONBlendingParameter;

               // Same one-time copy for MON. Later instances reuse whatever values earlier fits
               // left in the shared array.
               if (MolModelBlendingParameters.MONBlendingParameter == null)            // work the 1st time only
               {
                   MolModelBlendingParameters.MONBlendingParameter = new double[MolModelBlendingParameters.InitialMONBlendingParameter.GetLength(0), MolModelBlendingParameters.InitialMONBlendingParameter.GetLength(1)];
                   for (int ii = 0; ii < MolModelBlendingParameters.InitialMONBlendingParameter.GetLength(0); ii++)
                   {
                       for (int jj = 0; jj < MolModelBlendingParameters.InitialMONBlendingParameter.GetLength(1); jj++)
                           MolModelBlendingParameters.MONBlendingParameter[ii, jj] = MolModelBlendingParameters.InitialMONBlendingParameter[ii, jj];
                   }
               }

               // ok, it already has initial parameters for the 1st iteration
               this.monParam = MolModelBlendingParameters.MONBlendingParameter;

               // Same one-time copy for the one-dimensional cetane table.
               if (MolModelBlendingParameters.CetaneNumberBlendingParameter == null)            // work the 1st time only
               {
                   MolModelBlendingParameters.CetaneNumberBlendingParameter = new double[MolModelBlendingParameters.InitialCetaneNumberBlendingParameter.GetLength(0)];
                   for (int ii = 0; ii < MolModelBlendingParameters.InitialCetaneNumberBlendingParameter.GetLength(0); ii++)
                   {
                       MolModelBlendingParameters.CetaneNumberBlendingParameter[ii] = MolModelBlendingParameters.InitialCetaneNumberBlendingParameter[ii];
                   }
               }

               // ok, it already has initial parameters for the 1st iteration
               this.cnParam = MolModelBlendingParameters.CetaneNumberBlendingParameter;

               //fill the vector of the variables
               int varIndex = 0;
               foreach (VaryData curvaryVariable in this.parameterList)       // fill the X vector
               {
                   // What molProfIndex indexes depends on the type: dists for DistP1/DistP2,
                   // profFrac for ClassWt, and param for ViscParam. The blending types use
                   // onRow/onColumn instead, and CNParam uses onRow only.
                   int prof = curvaryVariable.molProfIndex;
                   XLowerBound[varIndex] = curvaryVariable.lowerBound;
                   XUpperBound[varIndex] = curvaryVariable.upperBound;
                   // A type not listed here leaves its X entry at zero. X order must match
                   // parameterList order, because GetResidDeriv maps X back by the same position.
                   switch (curvaryVariable.type)
                   {
                       case VaryType.DistP1:
                           X[varIndex] = this.dists[prof].p1;
                           break;
                     
                       case VaryType.DistP2:
                           X[varIndex] = this.dists[prof].p2;
                           break;
                       case VaryType.ClassWt:
                           X[varIndex] = this.profFrac[prof];
                           break;
                       case VaryType.ViscParam:
                           X[varIndex] = this.param[prof];
                           break;
                       case VaryType.RONParam:
                           int onRow = curvaryVariable.onRow;
                           int onCol = curvaryVariable.onColumn;
                           X[varIndex] = this.ronParam[onRow, onCol];         
                           break;
                       case VaryType.MONParam:
                           int monRow = curvaryVariable.onRow;
                           int monCol = curvaryVariable.onColumn;
                           X[varIndex] = this.monParam[monRow, monCol];
                           break;
                       case VaryType.CNParam:
                           int cnRow = curvaryVariable.onRow;
                           X[varIndex] = this.cnParam[cnRow];
                           break;
                   }
                   varIndex++;
               }
           
           }

            
            F0 = new double[equationCount];
            F = new double[equationCount];
            // Marker meaning F0 has not been captured yet. It is replaced on the first plain
            // residual call, because that call finds F0[0] still equal to this value.
            F0[0] = -123456;                // an initial dummy value to test whether it needs initialization

            // number of non-zero values in sparse Jacobian
            nonzeroValueCount = variableCount * equationCount;

            // signals need to be recomputed on the first evaluation
            this.profChanged = true;
            this.distChanged = true;
        }

        /// <summary>
        /// IAMOSESOSolver calls this to specify the solver being used.
        /// An ESO must be able to interrogate the solver to determine what
        /// features it supports.
        /// </summary>
        public void SetSolver(IAMOSNonLinearEquationSolver solver)
        {
            _solver = solver;
        }

        /// <summary>
        /// Return total number of variables. This method will always be
        /// called first.
        /// </summary>
        public int GetNumVars()
        {
            return variableCount;
        }

        /// <summary>
        /// Return total number of equations
        /// </summary>
        public int GetNumEqns()
        {
            return equationCount;
        }

        /// <summary>
        /// Return number of non-zero values in Jacobian
        /// </summary>
        public int GetNumNonzeros()
        {
            return nonzeroValueCount;
        }

        /// <summary>
        /// Return the name of variable by given variable offset
        /// </summary>
        public AMOSretcode GetVariableName(int var_offset, out string vname)
        {
            string temp;
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            // Invariant culture keeps the number's digits independent of the machine locale, e.g.
            // "Var 3".
            temp = "Var " + var_offset.ToString(invariantCulture);
            vname = temp;
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Return variable values
        /// </summary>
        public AMOSretcode GetVariables(ArrayList indices, ref double[]var_values_CA)
        {
            // indices is ignored and all variables are written, so the caller's array must hold at
            // least variableCount entries.
            for (int i = 0; i < this.variableCount; i++)
                var_values_CA[i] = X[i];
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Set new values of variables
        /// </summary>
        public AMOSretcode SetVariables(ArrayList indices, ref double[] var_values)
        {
            // Only X is stored here. Model parameters and residuals are not updated until the next
            // GetResidDeriv call.
            for (int i = 0; i < this.variableCount; i++)
            {
                X[i] = var_values[i];
            }
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Return variable bounds
        /// </summary>
        public AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb_CA, ref double[] upperb_CA)
        {
            for (int i = 0; i < this.variableCount; i++)
            {
                lowerb_CA[i] = this.XLowerBound[i];
                upperb_CA[i] = this.XUpperBound[i];
            }
            
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Return equation name
        /// </summary>
        public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
        {
            string temp;
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            temp = "Eqn " + equ_offset.ToString(invariantCulture);
            equ_name = temp;
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Return Jacobian structure
        /// The allocation of all work arrays are done by the ESO
        /// </summary>
        public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
        {
            // Dense pattern with 1-based row and column indices, equation-major. For 3 variables
            // and 8 equations, the arrays need 24 entries; entry 3 is (2,1). This count must match
            // GetNumNonzeros.
            int i = 0;
            for (int eq = 1; eq <= equationCount; eq++)
            {
                for (int v = 1; v <= variableCount; v++)
                {
                    irows[i] = eq;
                    icols[i] = v;
                    jacEntry[i] = 2;          // strongly variable entry
                    i++;
                }
            }
			return AMOSretcode.AMOS_OK;
        }

        /// <summary>
        /// Return Residual and Jacobian
        /// </summary>
        public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task)
        {
            // if "task" calls for residuals, compute them
            if ((task & 2) != 0)
            {
                
                // Need to know whether we're in the process of computing a Jacobian (the GetResidDeriv()
                // method can be called for residuals only or for both residuals and derivatives).
                // Knowing this tells us whether it's safe to do an error return when we encounter illegal
                // or undefined calculations, or whether we should invent an error so that the "IsItSafe" button
                // in BuildErrorDlg() can do a graceful job of choosing alternate initial inputs.  DANGER!  This
                // method calls for crude knowledge of the AMOS interfaces.
                IAMOSExtendedParameterTable EPT = _solver as IAMOSExtendedParameterTable;
                int InJac = 0;            // 0 = Work, 1 = InJacobian
                if (EPT != null)
                {
                	// Ask whether we're in the middle of a Jacobian evaluation
					object zInJac;
					// The cast below unboxes, so it throws if the solver returns a non-null value
					// that is not a boxed int.
					EPT.GetInfo("InJacobian", out zInJac);
						
					// See if we got a useful value back
					if (zInJac != null) InJac = (int)zInJac;			// Warning: drops type!
				}

                // update parameters
                int index = 0;
                // X is copied back by list position. Only these four types are written back;
                // DistP1, DistP2 and ClassWt values in X are not copied into dists or profFrac
                // here.
                foreach (VaryData curVaryVariable in this.parameterList)  
                {
                    int prof = curVaryVariable.molProfIndex;
                    switch (curVaryVariable.type)
                    {
                        case VaryType.ViscParam:
                            this.param[prof] = X[index];
                            break;

                        case VaryType.RONParam:
                            int onRow = curVaryVariable.onRow;
                            int onCol = curVaryVariable.onColumn;
                            // This writes into the shared static table, so the change is seen by
                            // every later instance and by anything else reading
                            // MolModelBlendingParameters.
                            this.ronParam[onRow, onCol] = X[index];
                            break;

                        case VaryType.MONParam:
                            int monRow = curVaryVariable.onRow;
                            int monCol = curVaryVariable.onColumn;
                            this.monParam[monRow, monCol] = X[index];
                            break;

                        case VaryType.CNParam:
                            int cnRow = curVaryVariable.onRow;
                            this.cnParam[cnRow] = X[index];
                            break;
                    }
                    index++;
                }

                this.profChanged = false;
                this.distChanged = false;


                // update the estimated properties and residuals
                string[] errorOutBuffer = new string[1];
                int errorReturn = 0;

                // Residuals are computed from the model objects reachable through allMolAssay,
                // which must already hold the values copied from X above.
                rawCaseData.EvaluateErrors(rawCaseData.allMolAssay, ref errorReturn, ref res, false, errorOutBuffer);
                
                // Built only once, on the first residual call, in the same cut and point order
                // used for equationCount. It therefore holds one entry fewer than equationCount.
                if (this.actValue0 == null)
                {
                    this.actValue0 = new List<double>();
                    foreach(List<CutFitData> cutArr in rawCaseData.compiledCutData)
                    {
                        foreach(CutFitData cut in cutArr)
                        {
                            for (int index3 = 0; index3 < cut.fitData.Count; index3++)
                            {
                                FitData curdata = cut.fitData[index3];
                                this.actValue0.Add(curdata.actValue);
                            }
                        }
                    }
                }

                // if this is a plain residual call, do the optional monitoring stuff
                if (InJac == 0)
                {
                    // add up residual terms and divide by two
                    double eSum = 0;
                    for (errorReturn = 0; errorReturn < equationCount; errorReturn++) eSum += res[errorReturn] * res[errorReturn];
                    eSum = eSum / 2.0;

                    // stash final residuals
                    for (int i = 0; i < equationCount; i++)
                        this.F[i] = res[i];

                    // first iter might not call GetResidDeriv(), so actually get the 0th now
                    if (this.F0[0] == -123456)
                    {
                        // Runs only while the marker is still in place, so F0 keeps the residuals
                        // from the first plain (non-Jacobian) evaluation, while F is overwritten
                        // on every such call.
                        for (int i = 0; i < equationCount; i++)
                            this.F0[i] = res[i];
                    }
                }
            }

            // if "task" calls for Jacobian, compute it. These fits use the solver's finite difference Jacobian method.
            // If you wanted to do analytic derivatives, you would compute and store them in double[ ] jac.
            if ((task & 12) != 0)
            {
                // Bits 4 and 8 request derivatives. jac is left untouched, and
                // AMOS_USE_FINITE_DIFF tells the solver to difference the residuals itself. When
                // both residual and derivative bits are set, the residuals above are already
                // filled before this return.
                _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
                return AMOSretcode.AMOS_USE_FINITE_DIFF;
            }

			return AMOSretcode.AMOS_OK;
        }
    }
}

// Stand-in for AMOSNonLinear (the Aspen/Bravilio Open Solvers factory that loads aos_nl2sol.dll):
// NonLinearSolverFactory hands out a bounded least-squares solver that minimizes 0.5*|F(x)|^2 of an
// IAMOSNonLinearAlgebraicESO with the Levenberg-Marquardt method of MathNet.Numerics. The Jacobian
// comes from the ESO where it gives one (NumJac = 0), else from forward differences, during which
// GetInfo("InJacobian") is 1. The whole solve runs in the first SolveStep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AMOS;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace AMOSNonLinear
{
    /// <summary>
    /// NonLinearSolverFactory keeps parameters by case-insensitive name and gives each solver its
    /// own copy when CreateSolver runs, so a SetParameter call reaches only solvers created after
    /// it. LeastSquaresSolver reads MaxIter, RelFTol, EpsFcn, NumJac and StatPrt from that copy,
    /// and reports its outcome through the GetInfo keys STATUS, NUM_ITER and INJACOBIAN. After a
    /// solve that passes the bounds and starting-point checks, the ESO's variables are left at the
    /// best point found, and its residuals are evaluated there.
    /// </summary>
    public class NonLinearSolverFactory : IAMOSNonLinearEquationSolverFactory, IAMOSParameterTable, IDisposable
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>dllName names the solver library (aos_nl2sol.dll); the stand-in has one solver.</summary>
        public NonLinearSolverFactory(string dllName)
        {
        }

        public AMOSretcode SetParameter(string name, object value)
        {
            parameters[name] = value;
            return AMOSretcode.OK;
        }

        public AMOSretcode CreateSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, out IAMOSNonLinearEquationSolver solver)
        {
            solver = new LeastSquaresSolver(eso, messages, new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase));
            return AMOSretcode.OK;
        }

        public void Dispose()
        {
        }
    }

    internal class LeastSquaresSolver : IAMOSNonLinearEquationSolver, IAMOSExtendedParameterTable, IDisposable
    {
        // nl2sol status numbers read by the callers through GetInfo("STATUS")
        private const int Converged = 1, IterationLimit = 2, FalseConvergence = 5, BadInput = 6, BadBounds = 7;
        private const double Infinite = 1e20;

        private readonly IAMOSNonLinearAlgebraicESO eso;
        private readonly IAMOSMessagesHandler messages;
        private readonly Dictionary<string, object> parameters;
        private int inJacobian;
        private int status;
        private int numIter;
        private bool esoJacobian;
        private double[] lb, ub;

        public LeastSquaresSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, Dictionary<string, object> parameters)
        {
            this.eso = eso;
            this.messages = messages;
            this.parameters = parameters;
        }

        public AMOSretcode GetInfo(string name, out object value)
        {
            switch (name.ToUpperInvariant())
            {
                case "INJACOBIAN": value = inJacobian; return AMOSretcode.OK;
                case "STATUS": value = status; return AMOSretcode.OK;
                case "NUM_ITER": value = numIter; return AMOSretcode.OK;
            }
            value = null;
            return AMOSretcode.CALLER_ERROR;
        }

        public AMOSretcode SolveStep(AMOSSolverDirective directive, out int iterations)
        {
            iterations = numIter;
            if (directive != AMOSSolverDirective.Start)
                return status == Converged ? AMOSretcode.OK : AMOSretcode.NOT_CONVERGED;

            int n = eso.GetNumVars();
            int m = eso.GetNumEqns();
            ArrayList varIndices = new ArrayList(Enumerable.Range(1, n).ToList());
            double[] x = new double[n];
            lb = new double[n];
            ub = new double[n];
            eso.GetVariables(varIndices, ref x);
            eso.GetBounds(varIndices, ref lb, ref ub);
            for (int i = 0; i < n; i++)
            {
                if (lb[i] > ub[i])
                {
                    status = BadBounds;
                    messages?.WriteToOutputDevice(string.Format(" Incorrect bounds on variable {0}\n", i + 1));
                    return AMOSretcode.CALLER_ERROR;
                }
                if (lb[i] <= -Infinite) lb[i] = double.NegativeInfinity;
                if (ub[i] >= Infinite) ub[i] = double.PositiveInfinity;
                x[i] = Math.Min(Math.Max(x[i], lb[i]), ub[i]);   // start projected onto the bounds
            }

            esoJacobian = GetInt("NumJac", 1) == 0;
            double step = Math.Max(Math.Sqrt(GetDouble("EpsFcn", 1e-12)), 1e-7);
            double[] r0 = Residuals(x);
            if (r0 == null || r0.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
            {
                status = BadInput;
                messages?.WriteToOutputDevice(" Bad input or undefined function at starting point\n");
                return AMOSretcode.CALLER_ERROR;
            }

            bool[] isFixed = Enumerable.Range(0, n).Select(i => lb[i] == ub[i]).ToArray();
            // MathNet takes finite bounds only; with an unbounded variable the problem is evaluated at x projected onto the bounds
            bool finite = lb.All(v => !double.IsInfinity(v)) && ub.All(v => !double.IsInfinity(v));
            Func<Vector<double>, Vector<double>, Vector<double>> f = (p, t) =>
                Vector<double>.Build.Dense(Residuals(Project(p.ToArray())) ?? Enumerable.Repeat(double.NaN, m).ToArray());
            Func<Vector<double>, Vector<double>, Matrix<double>> df = (p, t) => Jacobian(p.ToArray(), m, step);
            Vector<double> observedX = Vector<double>.Build.Dense(m, i => i);
            IObjectiveModel model = ObjectiveFunction.NonlinearModel(f, df, observedX, Vector<double>.Build.Dense(m));

            int maxIter = GetInt("MaxIter", 150);
            double fTol = GetDouble("RelFTol", 1e-10);
            var lm = new LevenbergMarquardtMinimizer(1e-3, 1e-15, 1e-15, fTol * 0.5 * r0.Sum(v => v * v), maxIter);
            double[] xBest = x;
            if (isFixed.All(v => v))
            {
                // nothing to vary: the starting point is the solution
                status = Converged;
                numIter = 0;
            }
            else try
            {
                NonlinearMinimizationResult result = lm.FindMinimum(model, Vector<double>.Build.Dense(x),
                    finite ? Vector<double>.Build.Dense(lb) : null, finite ? Vector<double>.Build.Dense(ub) : null, null, isFixed.ToList());
                xBest = Project(result.MinimizingPoint.ToArray());
                numIter = result.Iterations;
                status = result.ReasonForExit == ExitCondition.ExceedIterations ? IterationLimit
                    : result.ReasonForExit == ExitCondition.InvalidValues ? FalseConvergence : Converged;
            }
            catch (MaximumIterationsException)
            {
                status = IterationLimit;
                numIter = maxIter;
            }

            // leave the problem at the solution and let it compute its values there
            double[] r = Residuals(xBest);
            iterations = numIter;
            if (GetInt("StatPrt", 0) != 0)
                messages?.WriteToOutputDevice(string.Format(" Least squares: status {0}, {1} iterations, 0.5*|F|^2 = {2:E}\n",
                    status, numIter, r == null ? double.NaN : 0.5 * r.Sum(v => v * v)));
            return status == Converged ? AMOSretcode.OK : AMOSretcode.NOT_CONVERGED;
        }

        private double[] Project(double[] x)
        {
            return x.Select((v, i) => Math.Min(Math.Max(v, lb[i]), ub[i])).ToArray();
        }

        // Residuals at x (null if the ESO fails).
        private double[] Residuals(double[] x)
        {
            int n = eso.GetNumVars();
            int m = eso.GetNumEqns();
            double[] xs = (double[])x.Clone();
            double[] res = new double[m];
            double[] jac = new double[Math.Max(eso.GetNumNonzeros(), 0)];
            eso.SetVariables(new ArrayList(Enumerable.Range(1, n).ToList()), ref xs);
            AMOSretcode rc = eso.GetResidDeriv(new ArrayList(Enumerable.Range(1, m).ToList()), ref res, ref jac, (int)AMOStaskbits.AMOS_RESIDUALS);
            return rc == AMOSretcode.OK ? res : null;
        }

        // dF/dx (m x n): from the ESO where it gives one, else forward differences.
        private Matrix<double> Jacobian(double[] x, int m, double step)
        {
            int n = x.Length;
            Matrix<double> J = Matrix<double>.Build.Dense(m, n);
            if (esoJacobian)
            {
                int nnz = eso.GetNumNonzeros();
                int[] rows = new int[nnz], cols = new int[nnz], kinds = new int[nnz];
                double[] res = new double[m], jac = new double[nnz], xs = Project(x);
                eso.SetVariables(new ArrayList(Enumerable.Range(1, n).ToList()), ref xs);
                if (eso.GetJacobianStruct(ref rows, ref cols, ref kinds) == AMOSretcode.OK &&
                    eso.GetResidDeriv(new ArrayList(Enumerable.Range(1, nnz).ToList()), ref res, ref jac, (int)AMOStaskbits.AMOS_INIT_RESIDUAL_JACOBIAN) == AMOSretcode.OK)
                {
                    for (int k = 0; k < nnz; k++)
                        J[rows[k] - 1, cols[k] - 1] += jac[k];
                    return J;
                }
                esoJacobian = false;
            }

            inJacobian = 1;
            try
            {
                double[] r0 = Residuals(Project(x));
                for (int j = 0; j < n; j++)
                {
                    // step into the bounds; beyond a bound the projected problem is flat
                    double[] xh = (double[])x.Clone();
                    double h = step * Math.Max(Math.Abs(x[j]), 1.0);
                    xh[j] += x[j] + h > ub[j] ? -h : h;
                    xh = Project(xh);
                    h = xh[j] - Math.Min(Math.Max(x[j], lb[j]), ub[j]);
                    double[] rh = h == 0.0 ? null : Residuals(xh);
                    for (int i = 0; i < m; i++)
                        J[i, j] = (r0 == null || rh == null) ? 0.0 : (rh[i] - r0[i]) / h;
                }
            }
            finally
            {
                inJacobian = 0;
            }
            return J;
        }

        private int GetInt(string name, int def)
        {
            return parameters.TryGetValue(name, out object v) ? Convert.ToInt32(v) : def;
        }

        private double GetDouble(string name, double def)
        {
            return parameters.TryGetValue(name, out object v) ? Convert.ToDouble(v) : def;
        }

        public void Dispose()
        {
        }
    }
}

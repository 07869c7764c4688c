// Stand-in for AMOS (the managed interfaces of the Aspen/Bravilio Open Solvers): the solver and
// equation-set-object interfaces and enums that 006 PropCalculatorWrapper calls. The files of 006
// were written against four versions of these enums, so each enum carries every spelling the files
// use; spellings with the same meaning have the same value.
using System.Collections;

namespace AMOS
{
    /// <summary>Return codes of the solver and of the equation set object.</summary>
    public enum AMOSretcode
    {
        // finished, no error (the ESOs also return the literal 0)
        OK = 0,
        OKAY = 0,
        Success = 0,
        AMOS_OK = 0,
        AMOS_SUCCESS = 0,
        AMOS_RET_OK = 0,
        AMOS_NORMAL_RETURN = 0,
        AMOSRCSuccess = 0,
        retOKAY = 0,
        Solved = 0,

        // solve step done, call SolveStep again with the continue directive
        Continue = 1,
        TryAgain = 1,
        AMOS_MORE = 1,
        AMOS_IN_PROGRESS = 1,
        AMOSRCSolverBusy = 1,
        NewIterate = 1,

        // wrong call or bad problem
        CALLER_ERROR = -1,
        retC_ERROR = -1,

        // the solver stopped before it converged
        NOT_CONVERGED = -2,

        // the ESO does not compute what was asked (derivatives): the solver takes differences
        AMOS_NOT_IMPLEMENTED = -15,
        AMOS_RET_METHOD_NOT_IMPLEMENTED = -15,
        AMOS_USE_FINITE_DIFF = -15,
        NOT_READY = -15
    }

    /// <summary>What SolveStep is asked to do.</summary>
    public enum AMOSSolverDirective
    {
        // start a new solution
        Start = 0,
        StartSolve = 0,
        Initialize = 0,
        SolverRestart = 0,
        SS_FIRST = 0,
        AMOS_START_NEW_SOLUTION = 0,
        SDRInitializeNonLinearSolve = 0,

        // go on with the solution in progress
        Continue = 1,
        Resume = 1,
        SolverContinue = 1,
        SS_NEXT = 1,
        AMOS_CONTINUE_SOLUTION = 1,
        SDRSolve = 1
    }

    /// <summary>Task bits of GetResidDeriv (one of the four spellings).</summary>
    public enum AMOStaskbits
    {
        AMOS_RESIDUALS = 2,
        AMOS_INIT_RESIDUAL_JACOBIAN = 4,
        AMOS_POSTSOLVE_RESIDUAL = 8
    }

    /// <summary>Task bits of GetResidDeriv (one of the four spellings).</summary>
    public enum SolverTask
    {
        am_Resid = 2,
        am_PrevGoodJac = 4,
        am_NoJac = 8
    }

    /// <summary>Task bits of GetResidDeriv (one of the four spellings).</summary>
    public enum AMOSESOdependentVar
    {
        RESIDUALS = 2,
        RESID_DERIVS = 4,
        RESID_DERIVS_NONSEP = 8
    }

    /// <summary>Task bits of GetResidDeriv (one of the four spellings).</summary>
    public enum AMOSNonLinearEquationSolverTask
    {
        AMOS_TASK_RESID = 2,
        AMOS_TASK_JACOBIAN = 4
    }

    /// <summary>Kind of a Jacobian entry in GetJacobianStruct.</summary>
    public enum AMOSjacobian
    {
        jac_DENSE = 0
    }

    /// <summary>Kind of a Jacobian entry in GetJacobianStruct (other spelling).</summary>
    public enum AMOSDensityType
    {
        AMOS_DENSITY_DENSE = 0
    }

    public interface IAMOSMessagesHandler
    {
        void WriteToOutputDevice(string s);
        void FlushOutputDevice();
    }

    public interface IAMOSParameterTable
    {
        AMOSretcode SetParameter(string name, object value);
    }

    public interface IAMOSExtendedParameterTable
    {
        AMOSretcode GetInfo(string name, out object value);
    }

    public interface IAMOSNonLinearEquationSolver
    {
        AMOSretcode SolveStep(AMOSSolverDirective directive, out int iterations);
    }

    /// <summary>
    /// A least-squares problem: variables x with bounds, residuals F(x) (indices are 1-based).
    /// </summary>
    public interface IAMOSNonLinearAlgebraicESO
    {
        void SetSolver(IAMOSNonLinearEquationSolver solver);
        int GetNumVars();
        int GetNumEqns();
        int GetNumNonzeros();
        AMOSretcode GetVariableName(int var_offset, out string vname);
        AMOSretcode GetVariables(ArrayList indices, ref double[] var_values);
        AMOSretcode SetVariables(ArrayList indices, ref double[] var_values);
        AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb, ref double[] upperb);
        AMOSretcode GetEquationName(int equ_offset, out string equ_name);
        AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry);
        AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res, ref double[] jac, int task);
    }

    public interface IAMOSNonLinearEquationSolverFactory
    {
        AMOSretcode CreateSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, out IAMOSNonLinearEquationSolver solver);
    }
}

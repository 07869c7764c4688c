/*
 * Checks that both the reference and evaluation cases solved by reading SolutionStatus from
 * PrCase. It never adds anything to results. The method returns only a code: database error, solve
 * error or no error.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using System.Data;
using System.Text;

namespace Belnelia.Integration.Pims.Integrator
{
	public class SolveStatusDataSrc : IntegratorDataSrc
	{
		public SolveStatusDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{}
		public override string GetSelectSQL()
		{
			StringBuilder statement = new StringBuilder(512);           
			statement.Append("select PrCase.caseID, PrCase.SolutionStatus ");
			statement.Append("from PrCase where ");
			statement.AppendFormat("PrCase.SolutionID = {0} ", solutionID);
			statement.AppendFormat("and PrCase.CaseID in ({0},{1})", referenceCaseID, evaluationCaseID);
			return statement.ToString();
		}
		public override string GetTableName()
		{
			return "SpotCrudeEvalSolveStatus";
		}
		public override int addResults(Results results)
		{
			int solve;
			DataRow[] rows = getDataRows();
			// Fewer than two rows means a case is missing, which is reported as a database error.
			if ((rows == null) || (rows.GetLength(0) < 2))
			{
				return nErrorDB;
			}
			foreach (DataRow row in rows)
			{
				solve = System.Convert.ToInt32(row.ItemArray[1]);
				// Only status 1 passes. The first row with any other value returns nErrorSolve
				// without checking the remaining rows.
				if (solve != 1)
				{
					return nErrorSolve;
				}
			}
			return nNoError;
		}
	}
}

/*
 * Builds the SQL that reads process capacity limits for the reference and evaluation cases of one
 * solution and named model. Only limits with a nonzero marginal value are kept. Rows are passed to
 * the inherited addResults under the label "Process Limits". With an empty periodID, limits from
 * every period are read. Otherwise PrPeriod is joined, filtered on its Tag, and that tag becomes a
 * tenth column. IntegratorDataSrc.addResultsStrategy reads column index 9 as the period for this
 * label.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using System.Data;
using System.Text;

namespace Belnelia.Integration.Pims.Integrator
{
	public class ProcessLimitsDataSrc : KPIDataSrc
	{
		public ProcessLimitsDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{}
		public override string GetSelectSQL()
		{
			StringBuilder statement = new StringBuilder(512);
			// An empty periodID selects every period, and a null periodID throws here.
			if (periodID.Length == 0)
			{
				statement.Append("select PrProcessCapacity.CaseID, PrProcessCapacityLimit.PeriodID, PrProcessCapacity.ModelID, ");
				statement.Append("PrProcessCapacity.Tag, PrProcessCapacityLimit.Activity, PrProcessCapacityLimit.MarginalValue, ");
				statement.Append("PrProcessCapacityLimit.MinValue, PrProcessCapacityLimit.MaxValue, PrProcessCapacity.Description ");
				statement.Append("from PrProcessCapacity, PrProcessCapacityLimit, PrModel ");
				statement.Append("where PrProcessCapacity.SolutionID = PrProcessCapacityLimit.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrProcessCapacity.SolutionID ");
				statement.Append("and PrProcessCapacity.CaseID = PrProcessCapacityLimit.CaseID ");
				statement.Append("and PrProcessCapacity.ModelID = PrProcessCapacityLimit.ModelID ");
				// Limits are tied to their capacity by ProcessCapacityID, and the model joins keep
				// every row inside the named model.
				statement.Append("and PrProcessCapacity.ProcessCapacityID = PrProcessCapacityLimit.ProcessCapacityID ");
				statement.Append("and PrModel.ModelID = PrProcessCapacity.ModelID ");
				statement.Append("and PrModel.ModelID = PrProcessCapacityLimit.ModelID ");
				statement.AppendFormat("and PrProcessCapacity.SolutionID = {0} ", solutionID);
				// Drops limits whose marginal value is exactly zero.
				statement.Append("and PrProcessCapacityLimit.MarginalValue <> 0 ");
				statement.AppendFormat("and PrProcessCapacity.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				// quoteSql doubles embedded single quotes in the model name so that the literal
				// stays closed.
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				// This branch returns nine columns (indices 0 to 8), so the shared grouping finds
				// no index 9 and groups by case only. Ordering by case keeps those groups
				// contiguous.
				statement.AppendFormat("order by PrProcessCapacity.CaseID");
			}
			else
			{
				statement.Append("select PrProcessCapacity.CaseID, PrProcessCapacityLimit.PeriodID, PrProcessCapacity.ModelID, ");
				statement.Append("PrProcessCapacity.Tag, PrProcessCapacityLimit.Activity, PrProcessCapacityLimit.MarginalValue, ");
				// PrPeriod.Tag becomes column index 9, the period key read for process rows.
				statement.Append("PrProcessCapacityLimit.MinValue, PrProcessCapacityLimit.MaxValue, PrProcessCapacity.Description, PrPeriod.Tag ");
				statement.Append("from PrProcessCapacity, PrProcessCapacityLimit, PrModel, PrPeriod ");
				statement.Append("where PrProcessCapacity.SolutionID = PrProcessCapacityLimit.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrProcessCapacity.SolutionID ");
				statement.Append("and PrProcessCapacity.CaseID = PrProcessCapacityLimit.CaseID ");
				// PrPeriod is matched by case and by tag, and then linked to the limit's PeriodID.
				// A case without that tag contributes no rows.
				statement.Append("and PrPeriod.CaseID = PrProcessCapacity.CaseID ");
				statement.AppendFormat("and PrPeriod.Tag = '{0}' ", quoteSql(periodID));
				statement.Append("and PrPeriod.PeriodID = PrProcessCapacityLimit.PeriodID ");
				statement.Append("and PrProcessCapacity.ModelID = PrProcessCapacityLimit.ModelID ");
				statement.Append("and PrProcessCapacity.ProcessCapacityID = PrProcessCapacityLimit.ProcessCapacityID ");
				statement.Append("and PrModel.ModelID = PrProcessCapacity.ModelID ");
				statement.Append("and PrModel.ModelID = PrProcessCapacityLimit.ModelID ");
				statement.AppendFormat("and PrProcessCapacity.SolutionID = {0} ", solutionID);
				statement.Append("and PrProcessCapacityLimit.MarginalValue <> 0 ");
				statement.AppendFormat("and PrProcessCapacity.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				// Every row carries the same filtered tag, so ordering by case is enough to keep
				// groups contiguous.
				statement.AppendFormat("order by PrProcessCapacity.CaseID");
			}
			return statement.ToString();
		}
		public override string GetTableName()
		{
			// The base data source uses this name for the table that GetDataTable later returns.
			return "SpotCrudeEvalProcessLimits";
		}
		public override int addResults(Results results)
		{
			// The label selects column index 9 as the period in the shared grouping.
			return addResults(results, "Process Limits");
		}
	}
}

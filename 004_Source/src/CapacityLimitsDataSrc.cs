/*
 * Builds the SQL that reads capacity limits for the reference and evaluation cases of one solution
 * and named model. Only limits with a nonzero marginal value are kept. Grouping is handed to the
 * inherited addResults under the label "Capacity Limits". When periodID is empty, limits from
 * every period are read. Otherwise PrPeriod is joined, filtered on its Tag, and that tag is added
 * as a tenth column. IntegratorDataSrc.addResultsStrategy reads column index 9 as the period for
 * this label.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using System.Data;
using System.Text;

namespace Belnelia.Integration.Pims.Integrator
{
	public class CapacityLimitsDataSrc : KPIDataSrc
	{
		public CapacityLimitsDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{}
		public override string GetSelectSQL()
		{
			StringBuilder statement = new StringBuilder(512);
			// An empty periodID selects every period, and a null periodID throws here.
			if (periodID.Length == 0)
			{
				statement.Append("select PrCapacity.CaseID, PrCapacityLimit.PeriodID, PrCapacity.ModelID, ");
				statement.Append("PrCapacity.Tag, PrCapacityLimit.Activity, PrCapacityLimit.MarginalValue, ");
				statement.Append("PrCapacityLimit.MinValue, PrCapacityLimit.MaxValue, PrCapacity.Description ");
				statement.Append("from PrCapacity, PrCapacityLimit, PrModel ");
				statement.Append("where PrCapacity.SolutionID = PrCapacityLimit.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrCapacity.SolutionID ");
				statement.Append("and PrCapacity.CaseID = PrCapacityLimit.CaseID ");
				statement.Append("and PrCapacity.ModelID = PrCapacityLimit.ModelID ");
				statement.Append("and PrCapacity.CapacityID = PrCapacityLimit.CapacityID ");
				statement.Append("and PrModel.ModelID = PrCapacity.ModelID ");
				statement.Append("and PrModel.ModelID = PrCapacityLimit.ModelID ");
				// Numeric IDs are formatted straight into the text. Only string values go through
				// quoteSql.
				statement.AppendFormat("and PrCapacity.SolutionID = {0} ", solutionID);
				// Drops limits whose marginal value is exactly zero.
				statement.Append("and PrCapacityLimit.MarginalValue <> 0 ");
				statement.AppendFormat("and PrCapacity.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				// quoteSql doubles embedded single quotes, so a model name A'B is sent as 'A''B'.
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				// Ordering by case alone is enough because this branch yields only nine columns
				// (indices 0 to 8). With no column at index 9, every row gets an empty period, and
				// rows group by case only.
				statement.AppendFormat("order by PrCapacity.CaseID");
			}
			else
			{
				statement.Append("select PrCapacity.CaseID, PrCapacityLimit.PeriodID, PrCapacity.ModelID, ");
				statement.Append("PrCapacity.Tag, PrCapacityLimit.Activity, PrCapacityLimit.MarginalValue, ");
				// PrPeriod.Tag becomes column index 9, the period key the shared grouping reads
				// for capacity rows.
				statement.Append("PrCapacityLimit.MinValue, PrCapacityLimit.MaxValue, PrCapacity.Description, PrPeriod.Tag ");
				statement.Append("from PrCapacity, PrCapacityLimit, PrModel, PrPeriod ");
				statement.Append("where PrCapacity.SolutionID = PrCapacityLimit.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrCapacity.SolutionID ");
				statement.Append("and PrCapacity.CaseID = PrCapacityLimit.CaseID ");
				// PrPeriod is matched by case and by tag, and the next join ties it to the limit's
				// PeriodID. A tag absent from a case therefore returns no rows for that case.
				statement.Append("and PrPeriod.CaseID = PrCapacity.CaseID ");
				statement.AppendFormat("and PrPeriod.Tag = '{0}' ", quoteSql(periodID));
				statement.Append("and PrPeriod.PeriodID = PrCapacityLimit.PeriodID ");
				statement.Append("and PrCapacity.ModelID = PrCapacityLimit.ModelID ");
				statement.Append("and PrCapacity.CapacityID = PrCapacityLimit.CapacityID ");
				statement.Append("and PrModel.ModelID = PrCapacity.ModelID ");
				statement.Append("and PrModel.ModelID = PrCapacityLimit.ModelID ");
				statement.AppendFormat("and PrCapacity.SolutionID = {0} ", solutionID);
				statement.Append("and PrCapacityLimit.MarginalValue <> 0 ");
				statement.AppendFormat("and PrCapacity.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				// Every row here carries the same filtered tag, so ordering by case keeps each
				// case's rows contiguous.
				statement.AppendFormat("order by PrCapacity.CaseID");
			}
			return statement.ToString();
		}
		public override string GetTableName()
		{
			// The base data source uses this name for the table that GetDataTable later returns.
			return "SpotCrudeEvalCapacityLimits";
		}
		public override int addResults(Results results)
		{
			// The label selects which column the shared grouping reads as the period.
			return addResults(results, "Capacity Limits");
		}
	}
}

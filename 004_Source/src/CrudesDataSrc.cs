/*
 * Reads stream purchase activities for the reference and evaluation cases. Rows whose stream tag
 * is in a caller-supplied crude set become "Crude Activities" results. The SQL joins PrStream,
 * PrPurchase and PrModel for the named model and adds PrPeriod filtered by tag when periodID is
 * non-empty. addResults runs the base addResultsStrategy, which groups the case-ordered rows into
 * one Result per case and period. It calls addResultTypeSpecificData for each row, and that
 * override adds a named value for each matching crude.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Belnelia.Integration.Pims.Integrator
{
	public class CrudesDataSrc : IntegratorDataSrc
	{
		/// <summary>
		/// Membership uses the set's own comparer, and a null set makes Contains throw for the
		/// first row.
		/// </summary>
		private HashSet<string> Crudes { get; set; }

		public CrudesDataSrc(AbsractDataObjectFactory dataObjectFactory,IDbConnection dbConnection,long solutionID,string modelName,int referenceCaseID,int evaluationCaseID, string periodID, HashSet<string> crudes) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{
			Crudes = crudes;
		}
		public override string GetSelectSQL()
		{
			StringBuilder statement = new StringBuilder(512);
			if (periodID.Length == 0)
			{
				// Column order matters: addResultTypeSpecificData reads the tag at index 2 and the
				// activity at index 3.
				statement.Append("select PrPurchase.CaseID, PrPurchase.PeriodID, PrStream.Tag, PrPurchase.Activity, PrModel.ModelID ");
				statement.Append("from PrStream, PrPurchase, PrModel ");
				statement.Append("where PrStream.SolutionID = PrPurchase.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrStream.SolutionID ");
				statement.Append("and PrStream.CaseID = PrPurchase.CaseID ");
				statement.Append("and PrStream.StreamID = PrPurchase.StreamID ");
				// The purchase node must be the model itself, so purchases recorded on other nodes
				// are left out.
				statement.Append("and PrModel.ModelID = PrPurchase.NodeID ");
				statement.Append("and PrPurchase.NodeID = PrStream.NodeID ");
				statement.AppendFormat("and PrStream.SolutionID = {0} ", solutionID);
				statement.AppendFormat("and PrStream.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				statement.AppendFormat("order by PrStream.CaseID");
			}
			else
			{
				// PrPeriod.Tag becomes index 5. addResultsStrategy reads index 5 as the period
				// only when a row has more than five columns, so the other branch yields an empty
				// period.
				statement.Append("select PrPurchase.CaseID, PrPurchase.PeriodID, PrStream.Tag, PrPurchase.Activity, PrModel.ModelID, PrPeriod.Tag ");
				statement.Append("from PrStream, PrPurchase, PrModel, PrPeriod ");
				statement.Append("where PrStream.SolutionID = PrPurchase.SolutionID ");
				statement.Append("and PrModel.SolutionID = PrStream.SolutionID ");
				statement.Append("and PrStream.CaseID = PrPurchase.CaseID ");
				statement.Append("and PrPeriod.CaseID = PrStream.CaseID ");
				// quoteSql doubles single quotes in the tag before it is placed between quotes.
				statement.AppendFormat("and PrPeriod.Tag = '{0}' ", quoteSql(periodID));
				statement.Append("and PrPeriod.PeriodID = PrPurchase.PeriodID ");
				statement.Append("and PrStream.StreamID = PrPurchase.StreamID ");
				statement.Append("and PrModel.ModelID = PrPurchase.NodeID ");
				statement.Append("and PrPurchase.NodeID = PrStream.NodeID ");
				statement.AppendFormat("and PrStream.SolutionID = {0} ", solutionID);
				statement.AppendFormat("and PrStream.CaseID in ({0},{1}) ", referenceCaseID, evaluationCaseID);
				statement.AppendFormat("and PrModel.ModelName = '{0}' ", quoteSql(modelName));
				// Ordering by case keeps each case's rows contiguous, which the grouping needs
				// because it starts a new result on every case change.
				statement.AppendFormat("order by PrStream.CaseID");
			}
			return statement.ToString();
		}
		public override string GetTableName() 
		{
			return "SpotCrudeEvalCrudes";
		}
		protected override void addResultTypeSpecificData(Result result, DataRow row, string resultType)
		{
			// A null activity cell would make the conversion throw, because DBNull cannot convert
			// to double.
			string sourceStreamTag = row.ItemArray[2].ToString();
			double quantity = System.Convert.ToDouble(row.ItemArray[3]);
			// Rows for streams outside the set are skipped. A case with no matching crude keeps an
			// empty result, which addResultsStrategy discards. If a tag appears twice in a case,
			// it adds two entries.
			if (Crudes.Contains(sourceStreamTag))
			{
				// The value is appended through a List cast, which holds because createResult
				// always stores a List in Properties.
				PSCAssayContract.CompositeDataValue propertyValue = new PSCAssayContract.CompositeDataValue();

				propertyValue.Name = sourceStreamTag;
				propertyValue.Data = new DataValue();
				propertyValue.Data.Value = quantity;
				((List<PSCAssayContract.CompositeDataValue>)result.Properties).Add(propertyValue);
			}
		}
		public override int addResults(Results results)
		{
			// The label "Crude Activities" makes the grouping look for the period at column index
			// 5.
			return addResultsStrategy(results, "Crude Activities");
		}
	}
}

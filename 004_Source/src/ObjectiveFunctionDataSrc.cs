/*
 * Reads the objective function value of the reference and evaluation cases from PrCase. It adds
 * one "Economic Values" result per case, each holding a single "Objective Function" value. Fewer
 * than two rows counts as a database error, and then nothing is added.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Belnelia.Integration.Pims.Integrator
{
	public class ObjectiveFunctionDataSrc : IntegratorDataSrc
	{
		public ObjectiveFunctionDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{}
		public override string GetSelectSQL()
		{
			StringBuilder statement = new StringBuilder(512);           
			statement.Append("select PrCase.caseID, PrCase.ObjectiveFunction ");
			statement.Append("from PrCase where ");
			statement.AppendFormat("PrCase.SolutionID = {0} ", solutionID);
			// There is no ORDER BY, so results follow the order the database returns.
			statement.AppendFormat("and PrCase.CaseID in ({0},{1})", referenceCaseID, evaluationCaseID);
			return statement.ToString();
		}
		public override string GetTableName()
		{
			return "SpotCrudeEvalObjectiveFunction";
		}

		public override int addResults(Results results)
		{
			DataRow[] rows = getDataRows();
			// Both cases must be present. Since the constructor forces two distinct IDs, one row
			// means one case is missing.
			if ((rows == null) || (rows.GetLength(0) < 2))
			{
				return nErrorDB;
			}
			foreach (DataRow row in rows)
			{
				Result result = createResult("Economic Values", System.Convert.ToInt32(row.ItemArray[0]));
				var properties = new List<PSCAssayContract.CompositeDataValue>();
				PSCAssayContract.CompositeDataValue propertyValue = new PSCAssayContract.CompositeDataValue();

				propertyValue.Name = "Objective Function";
				// A null objective value would make this conversion throw.
				propertyValue.Data = new PSCAssayContract.DataValue {Value = System.Convert.ToDouble(row.ItemArray[1])};
				properties.Add(propertyValue);

				result.Properties = properties;
				results.Add(result);
			}
			return nNoError;
		}
	}
}

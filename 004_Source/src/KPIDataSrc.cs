/*
 * Turns one KPI data row into a named composite property and appends it to a result's property
 * list, picking a name prefix from the result type and from whether the final value sits on a
 * bound. addResults passes a result type through to the base class's addResultsStrategy.
 */
using AspenPimsDataSource;
using System.Collections.Generic;
using System.Data;

namespace Belnelia.Integration.Pims.Integrator
{
	public abstract class KPIDataSrc : IntegratorDataSrc
	{
		public KPIDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection, solutionID, modelName, referenceCaseID, evaluationCaseID, periodID)
		{ }
		protected override void addResultTypeSpecificData(PSCAssayContract.Result result, DataRow row, string resultType)
		{
			// Columns 3 to 8 are read as tag, value, marginal, minimum, maximum and description; a
			// null bound keeps EMPTY.
			string tag = row.ItemArray[3].ToString();
			double value = System.Convert.ToDouble(row.ItemArray[4]);
			double marginalValue = System.Convert.ToDouble(row.ItemArray[5]);
			double minValue = EMPTY;
			double maxValue = EMPTY;
			string description = "";

			if (row.ItemArray[6] != System.DBNull.Value)
			{
				minValue = System.Convert.ToDouble(row.ItemArray[6]);
			}
			if (row.ItemArray[7] != System.DBNull.Value)
			{
				maxValue = System.Convert.ToDouble(row.ItemArray[7]);
			}
			if (row.ItemArray[8] != System.DBNull.Value)
                description = row.ItemArray[8].ToString();

			PSCAssayContract.CompositeDataValue propertyValue = new PSCAssayContract.CompositeDataValue();
			// Capacity Limits overrides the bound checks. The lower bound is tested first, so tag
			// "X" with value 50, min 50 and max 50 is named "LLIMX".
			if (resultType == "Capacity Limits")
			{
				propertyValue.Name = "CCAP"+tag;
			}
			else if (System.Math.Abs(value - minValue) < 0.0001)
			{
				// final value at lower limit
                propertyValue.Name = "LLIM"+tag;
			}
			else if (System.Math.Abs(value - maxValue) < 0.0001)
			{
				// final value at upper limit
                propertyValue.Name = "GLIM"+tag;
			}
			else
				propertyValue.Name = tag;
            propertyValue.Description = description;

			propertyValue.Data = new PSCAssayContract.DataValue();
			propertyValue.Data.Value = value;
			propertyValue.Data.Marginal = marginalValue;
			
			((List<PSCAssayContract.CompositeDataValue>)result.Properties).Add(propertyValue);
		}
		/// <summary>
		/// Returns the base strategy's int unchanged.
		/// </summary>
		protected int addResults(PSCAssayContract.Results results, string resultType)
		{
			return addResultsStrategy(results, resultType);
		}
	}
}

/*
 * Abstract base for PIMS data sources that compare a reference case with an evaluation case within
 * one solution. It holds the solution ID, model name, case pair and optional period that
 * subclasses place in their SQL. getDataRows runs the inherited ReadData and then fetches the
 * table. addResultsStrategy starts a new Result whenever the case or period changes and fills it
 * through the virtual addResultTypeSpecificData. Subclass addResults methods return 0, 1 or 2 for
 * no error, database failure or solve failure.
 */
using AspenPimsDataSource;
using PSCAssayContract;
using PSCKPIContract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Belnelia.Integration.Pims.Integrator
{
	public abstract class IntegratorDataSrc : AbstractPimsDataSrc
	{
		public abstract int addResults(Results results);

		/// <summary>
		/// These three codes are the values returned by addResults implementations.
		/// </summary>
		protected static int nNoError = 0;
		protected static int nErrorDB = 1;
		protected static int nErrorSolve = 2;

		protected static double EMPTY = 1e30;

		protected Int64 solutionID { get; set; }
		protected String modelName { get; set; }
		protected Int32 referenceCaseID { get; set; }
		protected Int32 evaluationCaseID { get; set; }
		protected String periodID { get; set; }

		public IntegratorDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection, long solutionID, string modelName, int referenceCaseID, int evaluationCaseID, string periodID) : base(dataObjectFactory, dbConnection)
		{
			this.solutionID = solutionID;
			this.modelName = modelName;
			this.referenceCaseID = referenceCaseID;
			this.evaluationCaseID = evaluationCaseID;
			// The fields are assigned before this check, but the object is never returned when the
			// check fails. Equal IDs such as 5 and 5 are rejected as well.
			if (referenceCaseID >= evaluationCaseID)
			{
				throw new System.ArgumentException("Reference Case ID must be less than Evaluation Case ID");
			}
			this.periodID = periodID;
		}
		protected static string quoteSql(string value)
		{
			// Null passes through. AppendFormat then inserts nothing, which gives the empty
			// literal ''. For example, it's becomes it''s.
			return value == null ? null : value.Replace("'", "''");
		}
		protected virtual void addResultTypeSpecificData(Result result, DataRow row, string resultType)
		{
		}
		/// <summary>
		/// For rows with case and period (3,""), (3,""), (7,""), this yields one result for case 3
		/// and one for case 7. Results whose row handler added no properties are dropped. The
		/// method returns nErrorDB only when no table came back.
		/// </summary>
		protected int addResultsStrategy(Results results, string resultType)
		{
			DataRow[] rows = getDataRows();
			int sourceCase = -1;
			string sourcePeriod = "";
			Result result = null;

			if (rows == null) return nErrorDB;

			foreach (DataRow row in rows)
			{
				int rowCase = System.Convert.ToInt32(row.ItemArray[0]);
				string rowPeriod = "";
				// The period column depends on the label. Crude rows use index 5 when they have
				// more than five columns. Capacity and process rows use index 9 when they have
				// more than nine. Otherwise the period stays empty.
				if (resultType == "Crude Activities" && row.ItemArray.Count<Object>() > 5)
				{
					rowPeriod = row.ItemArray[5].ToString();
				}
				else if (resultType == "Capacity Limits" || resultType == "Process Limits")
				{
					if (row.ItemArray.Count<Object>() > 9)
						rowPeriod = row.ItemArray[9].ToString();
				}
				// if case IDs differ, this is a new result
				if ((rowCase != sourceCase) || (rowPeriod != sourcePeriod))
				{
					// The previous group is flushed only when it collected at least one property.
					if ((result != null) && (result.Properties.Count<PSCAssayContract.CompositeDataValue>() != 0))
					{
						results.Add(result);
					}
					result = createResult(resultType, rowCase, rowPeriod);
					sourceCase = rowCase;
					sourcePeriod = rowPeriod;
				}
				addResultTypeSpecificData(result, row, resultType);
			}
			// The last group has no following row to trigger a flush, so it is added here.
			if ((result != null) && (result.Properties.Count<PSCAssayContract.CompositeDataValue>() != 0))
			{
				results.Add(result);
			}
			return nNoError;         
		}

		protected DataRow[] getDataRows()
		{
			// ReadData must run first so that GetDataTable has something to return.
			ReadData();
			DataTable table = GetDataTable();
			if (table == null) return null;
			// Select with no filter returns all rows in the table's order, which preserves the SQL
			// ordering.
			DataRow[] rows = table.Select();
			return rows;
		}

		protected Result createResult(string resultType, 
									  Int32 caseID, 
									  string period = "")
		{
			Result result = new Result();
			result.Name = resultType;
			result.Case = new PSCAssayContract.Case();
			// The case is identified by its numeric ID rendered as text, for example 12 becomes
			// "12".
			result.Case.Name = caseID.ToString();
			result.Properties = new List<PSCAssayContract.CompositeDataValue>();
			result.Period = new PSCAssayContract.Period();
			result.Period.Name = period;
			return result;
		}
	}
}

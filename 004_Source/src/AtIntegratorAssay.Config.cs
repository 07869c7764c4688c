/*
 * Collects crude evaluation results from the PIMS database once an evaluation finishes, and holds
 * the static state that the integrator shares. Setting one of the Config completion flags raises
 * ActionCompleted with the matching AssayAction and then resets the flag, so each assignment acts
 * as a one-shot trigger. Setting CrudeEvaluationComplete to true calls CollectResults on the
 * instance stored in Config.AssayInt. That call opens one connection, fills a fresh Config.Results
 * from result sources run in a fixed order, and then derives break-even price and trade potential
 * from the two cases' objective functions. CleanUp clears most of the shared state between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belnelia.Integration.Pims.Integrator;
using PSCMessageContract;
using PSCAssayContract;
using PSCCase;

namespace Belnelia.Integration.Pims.Integrator
{
    public partial class AtIntegratorAssay
    {
        /// <summary>
        /// Config
        /// </summary>
        public static class Config
        {
            #region Events

            /// <summary>
            /// Backing fields for the completion flags. Each setter resets its field to false after
            /// raising the event, so the getter can read true only while the event handlers are
            /// running.
            /// </summary>
            static bool updateAssaysComplete;
            static bool crudeEvaluationComplete;
            static bool updateAssayExcelFilesComplete;
            static bool refreshDataComplete;

            /// <summary>
            /// Raised once per flag assignment with the outcome code. The setters invoke it
            /// directly without checking for subscribers, so a handler must be attached before any
            /// flag is set.
            /// </summary>
            public static event ActionCompletedDelegate ActionCompleted;

            /// <summary>
            /// Set by the full AtIntegratorAssay constructor to the instance being built.
            /// CrudeEvaluationComplete calls CollectResults on this instance, so it must be set
            /// before that flag is raised.
            /// </summary>
            public static AtIntegratorAssay AssayInt { get; set; }

            public static bool CrudeEvaluationComplete
            {
                get { return crudeEvaluationComplete; }
                set
                {
                    crudeEvaluationComplete = value;
                    if (crudeEvaluationComplete)
                    {
                        // CollectResults returns 0 on success, 1 when the database connection
                        // cannot be opened, and otherwise the first nonzero code from a data
                        // source. Only 0, 1 and 2 map to the outcomes below; any other value
                        // raises no event.
                        int result = AssayInt.CollectResults();
                        if (result == 0)
                            ActionCompleted(AssayAction.CrudeEvaluation);
                        else if (result == 1)
                            ActionCompleted(AssayAction.CrudeEvaluationErrorDB);
                        else if (result == 2)
                            ActionCompleted(AssayAction.CrudeEvaluationErrorSolve);
                    }
                    else
                    {
                       // Assigning false skips result collection entirely and reports a generic
                       // evaluation error.
                       ActionCompleted(AssayAction.CrudeEvaluationError);
                    }
                    // Reset after the event so the next assignment triggers again and the getter
                    // goes back to false. The other three flags follow the same pattern.
                    crudeEvaluationComplete = false;
                }
            }

            /// <summary>
            /// Reports UpdateAssays on true and UpdateAssaysError on false, and does no other work.
            /// </summary>
            public static bool UpdateAssaysComplete
            {
                get { return updateAssaysComplete; }
                set
                {
                    updateAssaysComplete = value;
                    if (updateAssaysComplete)
                    {
                        ActionCompleted(AssayAction.UpdateAssays);
                    }
                    else
                    {
                        ActionCompleted(AssayAction.UpdateAssaysError);
                    }
                    updateAssaysComplete = false;
                }
            }

            public static bool UpdateAssayExcelFilesComplete
            {
                get { return updateAssayExcelFilesComplete; }
                set
                {
                    updateAssayExcelFilesComplete = value;
                    if (updateAssayExcelFilesComplete)
                    {
                        ActionCompleted(AssayAction.UpdateAssayExcelFiles);
                    }
                    else
                    {
                        ActionCompleted(AssayAction.UpdateAssayExcelFilesError);
                    }
                    updateAssayExcelFilesComplete = false;
                }
            }

            public static bool RefreshDataComplete
            {
                get { return refreshDataComplete; }
                set
                {
                    refreshDataComplete = value;
                    if (refreshDataComplete)
                    {
                        ActionCompleted(AssayAction.RefreshData);
                    }
                    else
                    {
                        ActionCompleted(AssayAction.RefreshDataError);
                    }
                    refreshDataComplete = false;
                }
            }

            /// <summary>
            /// Clears the run-specific shared state. CurrentSolutionId becomes -1 rather than 0,
            /// while ParentWindow, AFAMLogging and AssayInt keep their values.
            /// </summary>
            public static void CleanUp()
            {
                Assays = null;
                AssayExcelFiles = null;
                AssayLibrary = null;
                Cases = null;
                ConnectionStringPIMS = null;
                CurrencyUnit = null;
                CurrentModelName = null;
                CurrentPeriodId = null;
                CurrentSolutionId = -1;
                DistUnits = null;
                FlowUnit = null;
                LocalDirectory = null;
                Messages = null;
                Periods = null;
                PropCalcs = null;
                Results = null;
                Supplies = null;
                TimeUnit = null;
                Units = null;
            }

            public delegate void ActionCompletedDelegate(AssayAction code);

            /// <summary>
            /// Outcome codes passed to ActionCompleted. Each action has a success value and at
            /// least one error value, and CrudeEvaluation has separate database and solve error
            /// codes.
            /// </summary>
            public enum AssayAction
            {
                UpdateAssays,
                UpdateAssaysError,
                CrudeEvaluation,
                CrudeEvaluationError,
                CrudeEvaluationErrorDB,
                CrudeEvaluationErrorSolve,
                UpdateAssayExcelFiles,
                UpdateAssayExcelFilesError,
                RefreshData,
                RefreshDataError
            }



            #endregion Events

            #region Member Properties

            /// <summary>
            /// Shared state filled elsewhere and read during result collection. Assays feeds the
            /// Crudes name set, Supplies must hold the single crude priced in the break-even
            /// calculation, and Cases must hold the reference case at index 0 and the evaluation
            /// case at index 1.
            /// </summary>
            public static string LocalDirectory { get; set; }
            public static IEnumerable<EntityBase> AssayLibrary { get; set; }
            public static Assays Assays { get; set; }
            public static Supplies Supplies { get; set; }
            public static DistillationUnits DistUnits { get; set; }
            public static Messages Messages { get; set; }
            public static Periods Periods { get; set; }
            public static Results Results { get; set; }
            public static Units Units { get; set; }
            public static PropertyCalculators PropCalcs { get; set; }
            public static AssayExcelFiles AssayExcelFiles { get; set; }
            public static Cases Cases { get; set; }
            public static IntPtr ParentWindow { get; set; }
            /// <summary>
            /// Set to -1 by CleanUp, and widened to long by SolutionID when passed to the data
            /// sources.
            /// </summary>
            public static int CurrentSolutionId { get; set; }
            public static string CurrentPeriodId { get; set; }
            public static string ConnectionStringPIMS { get; set; }
            public static string AFAMLogging { get; set; }
            public static string FlowUnit { get; set; }
            public static string CurrencyUnit { get; set; }
            public static string TimeUnit { get; set; }
            public static string CurrentModelName { get; set; }
        }
        #endregion Member Properties

        #region Properties

        /// <summary>
        /// Shorthands that pass the Config state to every data source. ReferenceCaseID and
        /// EvaluationCaseID index Cases directly, so Cases needs at least two entries when results
        /// are collected.
        /// </summary>
        private long SolutionID { get { return Config.CurrentSolutionId; } }
        private string ModelName { get { return Config.CurrentModelName; } }
        private int ReferenceCaseID { get { return Config.Cases[0].Id; } }
        private int EvaluationCaseID { get { return Config.Cases[1].Id; } }
        private string PeriodID { get { return Config.CurrentPeriodId; } }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns 0 when all five result sources succeed, 1 when the database connection cannot be
        /// opened, or the first nonzero code returned by a source. In that last case the later
        /// sources and the derived values are skipped.
        /// </summary>
        public int CollectResults()
        {
            int result = 0;

            if (Logging) OutputServiceLog("Begin CollectResults()");

            // A fresh Results collection for each call, so results from an earlier evaluation
            // never mix with this one; every data source adds into this shared object.
            Config.Results = new Results();

            AspenPimsDataSource.OleDbDataObjectFactory pimsOleDbDataObjectFactory = new AspenPimsDataSource.OleDbDataObjectFactory();
            // The using block disposes the connection on every return path, including the early
            // error returns.
            using (System.Data.IDbConnection dbConnection = pimsOleDbDataObjectFactory.CreateDbConnection(ConnectionStringPIMS))
            {
                try { dbConnection.Open(); }
                catch { if (Logging) OutputServiceLog("CollectResults() ERROR: Could not open the connection to the DB"); return 1; }
                
                /*0*/ result = CollectResults(new SolveStatusDataSrc(pimsOleDbDataObjectFactory, dbConnection, SolutionID, ModelName, ReferenceCaseID, EvaluationCaseID, PeriodID));
                // Solve status is checked first, so a failing status stops collection before any
                // economic or crude data is read.
                if (result != 0) { if (Logging) OutputServiceLog("CollectResults() ERROR: Solve Status was bad"); return result; }

                /*1*/ result = CollectResults(new ObjectiveFunctionDataSrc(pimsOleDbDataObjectFactory, dbConnection, SolutionID, ModelName, ReferenceCaseID, EvaluationCaseID, PeriodID));
                if (result != 0) { if (Logging) OutputServiceLog("CollectResults() ERROR: Could not get economic results"); return result; }

                /*2*/ result = CollectResults(new CrudesDataSrc(pimsOleDbDataObjectFactory, dbConnection, SolutionID, ModelName, ReferenceCaseID, EvaluationCaseID, PeriodID, Crudes ));
                if (result != 0) { if (Logging) OutputServiceLog("CollectResults() ERROR: Could not get crude activities"); return result; }

                /*3*/ result = CollectResults(new CapacityLimitsDataSrc(pimsOleDbDataObjectFactory, dbConnection, SolutionID, ModelName, ReferenceCaseID, EvaluationCaseID, PeriodID));
                if (result != 0) { if (Logging) OutputServiceLog("CollectResults() ERROR: Could not get capacity limits"); return result; }

                /*4*/ result = CollectResults(new ProcessLimitsDataSrc(pimsOleDbDataObjectFactory, dbConnection, SolutionID, ModelName, ReferenceCaseID, EvaluationCaseID, PeriodID));
                if (result != 0) { if (Logging) OutputServiceLog("CollectResults() ERROR: Could not get process limits"); return result; }

                // Runs only after every source returned 0. It looks up Economic Values results for
                // both cases in Config.Results, and Single throws if either one is absent.
                AddBreakEvenPriceAndTradePotential();
            }

            if (Logging)
            {
                OutputServiceLog("End CollectResults()");
                // The results file name has no directory part, so it is written relative to the
                // process's current directory.
                SaveToXml(Config.Results, @"RESULTSToAfam.xml");
            }


            return result;
        }

        #endregion Public Methods

        #region Private Methods
    
        /// <summary>
        /// Each data source writes its rows into the shared Config.Results and returns its own
        /// status code, which the caller checks before moving on.
        /// </summary>
        private int CollectResults(IntegratorDataSrc dataSource)
        {
            return dataSource.addResults(Config.Results);
        }

        private void AddBreakEvenPriceAndTradePotential()
        {

            // Single with an always-true predicate requires exactly one supply holding exactly one
            // crude; zero or several of either throws InvalidOperationException.
            PSCAssayContract.Crude crude = 
                Config.Supplies.Single((_supply) => {return true;}).
                Crudes.Single( (_crude) => {return true;} );
            double cost = crude.Cost.Value;
            double bbls = crude.Cost.Fix;
            // The evaluation case's Economic Values entry is found by matching the case name to
            // the case id as text, so a case with Id 7 must be named "7". The cast requires
            // Properties to be a List, because new values are appended to it.
            List<CompositeDataValue> properties = (List<CompositeDataValue>)Config.Results.Single((_result) => { return _result.Name == "Economic Values" && _result.Case.Name == EvaluationCaseID.ToString(); }).Properties;
            double pimsValue = 
                properties.Single((_compositeDataValue) => { return _compositeDataValue.Name == "Objective Function"; } ).Data.Value;
            double gasoilsValue = Config.Results.
                        Single( (_result) => { return _result.Name == "Economic Values" && _result.Case.Name == ReferenceCaseID.ToString(); }).Properties.
                        Single( (_compositeDataValue) => { return _compositeDataValue.Name == "Objective Function"; }).Data.Value;
            // Worked example: an objective of 1000 for the evaluation case, 800 for the reference
            // case, a crude cost of 50 and a Fix of 100 give ((1000 + 50 * 100) - 800) / 100 = 52
            // as the break-even price and 1000 - 800 = 200 as the trade potential. A Fix of zero
            // yields infinity or NaN from the double division instead of throwing.
            double breakEvenPrice = ((pimsValue + cost * bbls) - gasoilsValue) / bbls;
            // Both derived values are appended to the evaluation case's Economic Values
            // properties, so they stay with that case in Config.Results.
            AddCompositeDataValue(properties, "Break-even Price", breakEvenPrice);
            double tradePotential = pimsValue - gasoilsValue;
            AddCompositeDataValue(properties, "Trade Potential", tradePotential);
        }

        /// <summary>
        /// Wraps a number in a named CompositeDataValue. Nothing checks for an existing entry with
        /// the same name, so calling twice adds two entries.
        /// </summary>
        private void AddCompositeDataValue(List<CompositeDataValue> properties, string propertyName, double value)
        {
            CompositeDataValue compositeDataValue = new CompositeDataValue();
            compositeDataValue.Name = propertyName;
            compositeDataValue.Data = new DataValue();
            compositeDataValue.Data.Value = value;
            properties.Add(compositeDataValue);
        }

        /// <summary>
        /// Rebuilt on each read from every mode in Config.Assays. The set collapses a crude name
        /// that appears in several modes into a single entry.
        /// </summary>
        private HashSet<string> Crudes
        {
            get 
            {
                HashSet<string> result = new HashSet<string>();
                foreach (Mode mode in Config.Assays)
                    foreach (PSCAssayContract.Crude crude in mode.Crudes)
                        result.Add(crude.Name);
                return result;
            }
        }
        #endregion Private Methods
    }
}

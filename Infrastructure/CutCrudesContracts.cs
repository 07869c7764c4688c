/*
 * Declares the read-only shape of the PIMS cut-crude data. An assay's cut crudes hold a list of
 * cut ranges, a two-level dictionary of per-property cut-table information and a set of tower
 * calibrations keyed by string. Each tower bundles its feed, configuration, input streams, solver
 * settings and results. Both its configuration and its results list the PIMS cut codes they cover.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// The PIMS cut crudes of an assay: cut ranges, property adjustments and SCD calibration.
    /// </summary>
    public interface IAfamCutCrudes
    {
        List<IAfamCutCrudesCutInfo> CutInfoList { get; }
        /// <summary>
        /// A two-level string lookup: the outer key selects an inner dictionary, and that
        /// dictionary's keys select the cut-table information.
        /// </summary>
        Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>> PropertyCutTableInfoDic { get; }
        IAfamCutCrudesSCDCalibTowerList SCDCalib { get; }
    }

    public interface IAfamCutCrudesCutInfo
    {
        string PIMSCutCode { get; }
        double NewIBP { get; }
        double NewFBP { get; }
        /// <summary>
        /// NewIBP and NewFBP are bare doubles, so this string is the only unit carried with them.
        /// </summary>
        string TemperatureUnit { get; }
    }

    public interface IAfamCutCrudesPropertyInfo
    {
        string PIMSPropertyCode { get; }
        IAfamPropertyInstance AssayManagerPropInstance { get; }
    }

    /// <summary>
    /// Solver settings, weights and initial guesses of a tower calibration.
    /// </summary>
    public interface IAfamCutCrudesSCDCalibConfg
    {
        Dictionary<string, double[]> InitialGuess { get; }
        void ChangeInitialGuess(string cutName, string key, double value);
        Dictionary<string, double> WeightFactors { get; }
        bool CreepStepParamOn { get; }
        double ConvTol { get; }
        int MaxIteration { get; }
        int CreepMaxIter { get; }
        double CreepStepSize { get; }
    }

    /// <summary>
    /// Results of a tower calibration by PIMS cut code.
    /// </summary>
    public interface IAfamCutCrudesSCDCalibResults
    {
        List<string> PIMSCutCodes { get; }
        Dictionary<string, double[]> TunedParam { get; }
        Dictionary<string, double[]> TableResults { get; }
        /// <summary>
        /// Unlike TunedParam and TableResults, each cut code here maps to a list of arrays rather
        /// than a single array.
        /// </summary>
        Dictionary<string, List<double[]>> PlotResults { get; }
    }

    public interface IAfamCutCrudesSCDCalibTower
    {
        bool IsFirstTower { get; }
        string FeedStreamName { get; }
        double FeedStreamFlow { get; set; }
        /// <summary>
        /// Feed flow and distribution are the only tower members with setters, so they can be
        /// replaced after the tower is built.
        /// </summary>
        Dictionary<double, double> FeedStreamDist { get; set; }
        IAfamCutCrudesSCDCalibTowerConfg TowerConfiguration { get; }
        IAfamCutCrudesSCDCalibTowerInput TowerInput { get; }
        IAfamCutCrudesSCDCalibConfg TowerCalibConfiguration { get; }
        IAfamCutCrudesSCDCalibResults TowerCalibResults { get; }
    }

    public interface IAfamCutCrudesSCDCalibTowerConfg
    {
        List<string> PIMSCutCodes { get; }
        Dictionary<string, bool> CutIsPureComponent { get; }
    }

    public interface IAfamCutCrudesSCDCalibTowerInput
    {
        IAfamPropertiesForCutsTable HeavyStreamInput { get; }
        IAfamPropertiesForCutsTable LightStreamInput { get; }
        List<string> LightProdGCListDefault { get; }
    }

    public interface IAfamCutCrudesSCDCalibTowerList
    {
        Dictionary<string, IAfamCutCrudesSCDCalibTower> Towers { get; }
    }
}

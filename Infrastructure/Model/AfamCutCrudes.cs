using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// The PIMS cut crudes of an assay: cut ranges, property adjustments and the SCD calibration of its towers.
    /// </summary>
    public class AfamCutCrudes : IAfamCutCrudes
    {
        public AfamCutCrudes()
        {
            CutInfoList = new List<IAfamCutCrudesCutInfo>();
            PropertyCutTableInfoDic = new Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>>();
            SCDCalib = new AfamCutCrudesSCDCalibTowerList();
        }

        public List<IAfamCutCrudesCutInfo> CutInfoList { get; private set; }
        public Dictionary<string, Dictionary<string, IAfamPropertyCutTableInfo>> PropertyCutTableInfoDic { get; private set; }
        public IAfamCutCrudesSCDCalibTowerList SCDCalib { get; private set; }
    }

    /// <summary>
    /// The towers of an SCD calibration by name.
    /// </summary>
    public class AfamCutCrudesSCDCalibTowerList : IAfamCutCrudesSCDCalibTowerList
    {
        public AfamCutCrudesSCDCalibTowerList()
        {
            Towers = new Dictionary<string, IAfamCutCrudesSCDCalibTower>();
        }

        public Dictionary<string, IAfamCutCrudesSCDCalibTower> Towers { get; private set; }
    }

    /// <summary>
    /// A tower to calibrate: its products (PIMS cut codes), its measured streams and its calibration settings and results.
    /// The first tower is fed by the crude; any other one by the first tower's stream named FeedStreamName.
    /// </summary>
    public class AfamCutCrudesSCDCalibTower : IAfamCutCrudesSCDCalibTower
    {
        public AfamCutCrudesSCDCalibTower(bool isFirstTower, string feedStreamName, IAfamPropertiesForCutsTable heavyStreamInput, IAfamPropertiesForCutsTable lightStreamInput)
        {
            IsFirstTower = isFirstTower;
            FeedStreamName = feedStreamName;
            FeedStreamDist = new Dictionary<double, double>();
            TowerConfiguration = new AfamCutCrudesSCDCalibTowerConfg();
            TowerInput = new AfamCutCrudesSCDCalibTowerInput(heavyStreamInput, lightStreamInput);
            TowerCalibConfiguration = new AfamCutCrudesSCDCalibConfg();
            TowerCalibResults = new AfamCutCrudesSCDCalibResults();
        }

        public bool IsFirstTower { get; private set; }
        public string FeedStreamName { get; private set; }
        public double FeedStreamFlow { get; set; }
        public Dictionary<double, double> FeedStreamDist { get; set; }
        public IAfamCutCrudesSCDCalibTowerConfg TowerConfiguration { get; private set; }
        public IAfamCutCrudesSCDCalibTowerInput TowerInput { get; private set; }
        public IAfamCutCrudesSCDCalibConfg TowerCalibConfiguration { get; private set; }
        public IAfamCutCrudesSCDCalibResults TowerCalibResults { get; private set; }
    }

    public class AfamCutCrudesSCDCalibTowerConfg : IAfamCutCrudesSCDCalibTowerConfg
    {
        public AfamCutCrudesSCDCalibTowerConfg()
        {
            PIMSCutCodes = new List<string>();
            CutIsPureComponent = new Dictionary<string, bool>();
        }

        public List<string> PIMSCutCodes { get; private set; }
        public Dictionary<string, bool> CutIsPureComponent { get; private set; }
    }

    /// <summary>
    /// The measured streams of a tower: its products (heavy) and light ends (light), and the pure components of its light products.
    /// </summary>
    public class AfamCutCrudesSCDCalibTowerInput : IAfamCutCrudesSCDCalibTowerInput
    {
        public AfamCutCrudesSCDCalibTowerInput(IAfamPropertiesForCutsTable heavyStreamInput, IAfamPropertiesForCutsTable lightStreamInput)
        {
            HeavyStreamInput = heavyStreamInput;
            LightStreamInput = lightStreamInput;
            LightProdGCListDefault = new List<string>();
        }

        public IAfamPropertiesForCutsTable HeavyStreamInput { get; private set; }
        public IAfamPropertiesForCutsTable LightStreamInput { get; private set; }
        public List<string> LightProdGCListDefault { get; private set; }
    }

    /// <summary>
    /// Solver settings (the engine's defaults), weights ("cut:Yield", "cut:T50", ...) and initial guesses of a tower
    /// calibration. An initial guess holds, by cut, the ECP, the SI top, the SI bottom and the ECP offset, each as initial
    /// value, minimum and maximum; a guess changed for a cut that has none adds one.
    /// </summary>
    public class AfamCutCrudesSCDCalibConfg : IAfamCutCrudesSCDCalibConfg
    {
        private static readonly string[] InitialGuessKeys =
        {
            "ECP", "ECP MIN", "ECP MAX", "SI TOP", "SI TOP MIN", "SI TOP MAX",
            "SI BOTTOM", "SI BOTTOM MIN", "SI BOTTOM MAX", "ECP OFFSET", "ECP OFFSET MIN", "ECP OFFSET MAX"
        };

        public AfamCutCrudesSCDCalibConfg()
        {
            InitialGuess = new Dictionary<string, double[]>();
            WeightFactors = new Dictionary<string, double>();
            CreepStepParamOn = true;
            ConvTol = 1.0E-4;
            MaxIteration = 1500;
            CreepMaxIter = 1;
            CreepStepSize = 0.1;
        }

        public Dictionary<string, double[]> InitialGuess { get; private set; }
        public Dictionary<string, double> WeightFactors { get; private set; }
        public bool CreepStepParamOn { get; private set; }
        public double ConvTol { get; private set; }
        public int MaxIteration { get; private set; }
        public int CreepMaxIter { get; private set; }
        public double CreepStepSize { get; private set; }

        public void ChangeInitialGuess(string cutName, string key, double value)
        {
            double[] guess;
            if (!InitialGuess.TryGetValue(cutName, out guess))
            {
                guess = new double[InitialGuessKeys.Length];
                InitialGuess.Add(cutName, guess);
            }
            guess[Array.IndexOf(InitialGuessKeys, key)] = value;
        }
    }

    /// <summary>
    /// Results of a tower calibration by PIMS cut code: tuned ECP, SI top and SI bottom; by weight key the measured value,
    /// the weight and the calculated value; by cut the distillation curve (percents, measured, calculated).
    /// </summary>
    public class AfamCutCrudesSCDCalibResults : IAfamCutCrudesSCDCalibResults
    {
        public AfamCutCrudesSCDCalibResults()
        {
            PIMSCutCodes = new List<string>();
            TunedParam = new Dictionary<string, double[]>();
            TableResults = new Dictionary<string, double[]>();
            PlotResults = new Dictionary<string, List<double[]>>();
        }

        public List<string> PIMSCutCodes { get; private set; }
        public Dictionary<string, double[]> TunedParam { get; private set; }
        public Dictionary<string, double[]> TableResults { get; private set; }
        public Dictionary<string, List<double[]>> PlotResults { get; private set; }
    }
}

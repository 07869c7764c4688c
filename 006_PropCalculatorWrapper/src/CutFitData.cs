/*
 * Holds fitted property values for a named cut with a lower and an upper temperature, along with
 * the catalog of property names those values refer to. A CutFitData collects one FitData for each
 * AddData call. Each FitData pairs a FitType with a parameter value and an SI value. FitData also
 * maps a property name string to its position in fitNames, and keeps a table of per-property
 * minimum scales whose inline labels sit at the same positions as the matching names.
 */
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
  public class CutFitData
  {
    public String cutName;
    public double lowTemp;
    public double uppTemp;

    /// <summary>
    /// Starts as null, but the constructor always replaces it with an empty list, so AddData works
    /// on any constructed instance.
    /// </summary>
    public List<FitData> fitData = null;
    public CutFitData(String name, double lTemp, double uTemp)
    {
      cutName = name;
      lowTemp = lTemp;
      uppTemp = uTemp;
      fitData = new List<FitData>();
    }
    /// <summary>
    /// Appends without checking for an existing entry of the same type, so repeated calls keep
    /// every entry in insertion order.
    /// </summary>
    public void AddData(FitType type, double pvalue, double value)
    {
      fitData.Add(new FitData(type, pvalue, value));
    }


  }

  public class FitData
  {
    public FitType fitType;
    public double paramValue;
    public double valueSI; // in SI unit
    /// <summary>
    /// actValue and error start at 0.0 in the constructor and are not set anywhere else in this
    /// class.
    /// </summary>
    public double actValue;
    public double error;
    /// <summary>
    /// Compares with ==, an exact case-sensitive ordinal match, so "watson k" gives -1. An unknown
    /// name also returns -1. The loop does not stop at the first match, so a name listed twice
    /// would return its later index.
    /// </summary>
    public static int FindFitType(String name)
    {
      int type = -1;
      for (int i = 0; i < fitNames.Length; i++)
        if (fitNames[i] == name) type = i;
      return type;
    }
    public FitData(FitType type, double pvalue, double value)
    {
      fitType = type;
      paramValue = pvalue;
      valueSI = value;
      actValue = 0.0;
      error = 0.0;
    }
    /// <summary>
    /// A name's position in this array is the number FindFitType returns for it. Inserting or
    /// reordering entries shifts the index of every later name.
    /// </summary>
    public static string[] fitNames = 
    {
      "StdLiquidDensity", "KinematicViscosity", "DynamicViscosity", "ParaffinsByVol", "NaphthenesByVol",
      "AromByVol", "ParaffinsByWt", "NaphthenesByWt", "AromByWt", "CutYieldByVol",
      "CutYieldByWt", "SulfurByWt", "Watson K", "RVP", "AsphalteneByWt",
      "TVP", "CarbonByWt", "HydrogenByWt", "CtoHRatioByWt", "ThiophenesByWt",
      "ThiophenesByVol", "LiquidDensity", "SpecificVolume", "MolecularWeight", "TotalAcidNumber",
      "C5Mass", "C5Vol", "N+2A", "N+A", "BasicNitrogenByWt",
      "ConradsonCarbonByWt","MicroCarbonResidueByWt", "WaxContent", "NitrogenByWt", "MercaptanSulfurByWt",
      "SulfideByWt", "nC7ByWt", "NaphthenicAcidByWt", "NaphthenicAcidByVol", "SaturatesByVol",
      "SaturatesByWt", "RefractIdx", "NaphthalenesByVol", "NaphthalenesByWt", "nParaffinsByVol",
      "nParaffinsByWt", "isoParaffinsByVol", "isoParaffinsByWt", "RamsCarbonResidueByWt", "GrossHeatingValue",
      "NetHeatingValue", "AromaticityFactor", "MONClear", "RONClear", "DONClear",
      "AnilinePoint", "AnilineGravityProduct", "DieselIndex", "CetaneNumber", "CutYieldByMol",
      "Arom-1RingByWt", "NeutralNitrogen-0A0NByWt", "BasicNitrogenRing-1A2NByWt", "Arom-2RingByWt", "NeutralNitrogen-1AByWt",
      "BasicNitrogenRing-3AByWt", "Arom-3RingByWt", "NeutralNitrogen-2AByWt", "BasicNitrogenRing-3NByWt", "Arom-4RingByWt",
      "NeutralNitrogen-3AByWt", "BasicNitrogenRing-2A1+NByWt", "Arom-4+RingByWt", "NeutralNitrogen-1NByWt", "BasicNitrogenRing-1A2+NByWt",
      "Naphthenes-1RingByWt", "NeutralNitrogen-2NByWt", "BasicNitrogenRing-3+AByWt", "Naphthenes-2RingByWt", "NeutralNitrogen-3NByWt",
      "BasicNitrogenRing-0A3+NByWt", "Naphthenes-3RingByWt", "NeutralNitrogen-1A1NByWt", "Thiophenes-0A0NByWt", "Naphthenes-4RingByWt",
      "NeutralNitrogen-2A1NByWt", "Thiophenes-1AByWt", "Naphthenes-4+RingByWt", "NeutralNitrogen-1A2NByWt", "Thiophenes-1NByWt",
      "HydroArom-1A1NByWt", "NeutralNitrogen-2A1+NByWt", "Thiophenes-1A1NByWt", "HydroArom-1A2NByWt", "NeutralNitrogen-1A2+NByWt",
      "Thiophenes-2AByWt", "HydroArom-1A3NByWt", "NeutralNitrogen-3+AByWt", "Thiophenes-2NByWt", "HydroArom-Naphthalene1NByWt",
      "NeutralNitrogen-0A3+NByWt", "Thiophenes-2A1NByWt", "HydroArom-FluoreneByWt", "BasicNitrogenRing-0A0NByWt", "Thiophenes-1A2NByWt",
      "HydroArom-2A2NByWt", "BasicNitrogenRing-1NByWt", "Thiophenes-3AByWt", "HydroArom-3A1NByWt", "BasicNitrogenRing-1AByWt",
      "Thiophenes-3NByWt", "HydroArom-1A3+NByWt", "BasicNitrogenRing-1A1NByWt", "Thiophenes-1A2+NByWt", "HydroArom-2A2+NByWt",
      "BasicNitrogenRing-2AByWt", "Thiophenes-2A1+NByWt", "HydroArom-3A1+NByWt", "BasicNitrogenRing-2NByWt", "Thiophenes-3+AByWt",
      "HydroArom-3+AByWt", "BasicNitrogenRing-2A1NByWt", "Thiophenes-0A3+NByWt", "AromaticCarbon_Ca", "NaphthenicCarbon_Cn",
      "MonoAromByWt", "DiAromByWt", "PolyAromByWt", "VanadiumByWt", "NickelByWt",
      "OlefinsByWt", "OlefinsByVol", "Distillation Mass @ X Pct", "Distillation Vol @ X Pct",
      "MassComposition", "VolumeComposition", "BureauMinesCorrelationIndex", "TotalAcidNumberByVol",
      "C13-NMR-ParaffinicCarbon_Ctp", "C13-NMR-NparaffinicCarbon_Cnp", "C13-NMR-IsoparaffinicCarbon_Cip", "C13-NMR-NaphthenicCarbon_Cn", "C13-NMR-AromaticCarbon_Ca"
      
    };

    /// <summary>
    /// Entries are matched to names by position. The labelled values for Watson K, RVP, TVP and Tan
    /// sit at indices 12, 13, 15 and 24, the same indices those names have in fitNames, so an
    /// insertion in one array has to be mirrored in the other to keep them aligned.
    /// </summary>
    public static double[] minScale = {
      500.0,
      1.0,
      1.0,
      10, 10, 10, 10, 10, 10, 10, 10,
      1.0,
      1.0,  // watson K
      0.1,  // RVP
      1.0,
      0.1,  // TVP
      5, 5, 5,
      1.0,
      1.0,
      500, 1, 10,
      0.05,  // Tan
      2, 2,
      5, 5,
      0.1,
      2, 2,
      1,
      0.1,
      0.1,
      0.2,
      2, 0.1, 0.1, 5, 5, 1, 3, 3 ,3 ,3 ,3, 3,
      2,
      10000,  // HeatValue
      10000,
      3,   // AromaticityFactor
      5, 5, 5,  // octane
      5, 5, 5, 5,
      10,
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,  // Arom nitrogen and so on 
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
      1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
      1, 1, 1,
      3, 
      3, 
      5, 
      5, 
      5, 
      5,  
      5,
      1,  
      1,
      1,  
      1, 
      1,
      1, 
      1,
      1,
      3, 
      3, 
      3, 
      3, 
      3,
    };

  }

}

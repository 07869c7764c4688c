using System.Collections.Generic;
using System.IO;
using System.Reflection;


using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	/// <summary>
	/// Property cross calculation providing AFAM agnostic interface to PropertyCalculationDLL as well as other calculations.
	/// </summary>
	public partial class PropCalculatorWrapper : IAfamCalculateAssay
	{
		/// <summary>
		/// Lookup for Distribution Class Parameters.
		/// </summary>
		public string[] ClassWeightParamName = new string[]
		{
			 "Paraffins [HC]" ,
			 "Naphthenes [HC]" ,
			 "Aromatics [HC]" ,
			 "Mercaptans [S1]" ,
			 "Thiophene/Sulfide [S1]" ,
			 "Thiophene/Sulfide [S2]" ,
			 "Sulfoxide [SOx]" ,
			 "Sulfur/Oxygen [SOx]" ,
			 "Neutral Nitrogen [N1]" ,
			 "Neutral Nitrogen [N2]" ,
			 "Neutral Nitrogen/Sulfur [N1S1]" ,
			 "Neutral Nitrogen/Oxygen [N1Ox]" ,
			 "Basic Nitrogen [N1]" ,
			 "Basic Nitrogen [N2]" ,
			 "Basic Nitrogen/Sulfur [N1S1]" ,
			 "Basic Nitrogen/Oxygen [N1Ox]" ,
			 "Phenols [O1]" ,
			 "Paraffinic Acids [O2]" ,
			 "Aromatic Acids [O2]" ,
			 "Olefins [HC]" ,
			 "Nickel Porphyrins [Ni]" ,
			 "Vanadium Porphyrins [VO]"
		};

		/// <summary>
		/// Lookup for Viscosity Parameters.
		/// </summary>
		public string[] ViscosityParamName = new string[]
		{
			"C",
			"k1",
			"k2",
			"k3"
		 };

		/// <summary>
		/// Lookup for Distribution Structure.
		/// </summary>
		public string[] DistributionStructure = new string[]
		{
			"Total carbon number",
			"One-branch methylene",
			"Two-branch methylene",
			"Total carbon number",
			"Naphthenic side ring",
			"Mole fraction of 6CR",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"One-branch methylene",
			"Two-branch methylene",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Paraffinic Sulfide",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of SO2",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Phenol",
			"Mole fraction of Thiophene",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Paraffinic Sulfide",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of NO2",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Neutral Nitrogen",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Basic Nitrogen Paraffinic Sulfide",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of NO2",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Mole fraction of Aromatic Acid",
			"Total carbon number",
			"One-branch methylene",
			"Two-branch methylene",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring",
			"Total carbon number",
			"Aromatic side ring",
			"Naphthenic side ring"
		};

		/// <summary>
		/// Lookup for Distribution ClassType by TBPindex.
		/// </summary>
		public string[] DistributionClass = new string[]
		{
			"Paraffins [HC]",
			"Paraffins [HC]",
			"Paraffins [HC]",
			"Naphthenes [HC]",
			"Naphthenes [HC]",
			"Naphthenes [HC]",
			"Aromatics [HC]",
			"Aromatics [HC]",
			"Aromatics [HC]" ,
			"Mercaptans [S1]" ,
			"Mercaptans [S1]" ,
			"Mercaptans [S1]" ,
			"Mercaptans [S1]" ,
			"Mercaptans [S1]" ,
			"Thiophene/Sulfide [S1]" ,
			"Thiophene/Sulfide [S1]" ,
			"Thiophene/Sulfide [S1]" ,
			"Thiophene/Sulfide [S2]" ,
			"Thiophene/Sulfide [S2]" ,
			"Thiophene/Sulfide [S2]" ,
			"Thiophene/Sulfide [S2]" ,
			"Sulfoxide [SOx]",
			"Sulfoxide [SOx]",
			"Sulfoxide [SOx]" ,
			"Sulfoxide [SOx]" ,
			"Sulfur/Oxygen [SOx]",
			"Sulfur/Oxygen [SOx]",
			"Sulfur/Oxygen [SOx]" ,
			"Sulfur/Oxygen [SOx]" ,
			"Sulfur/Oxygen [SOx]" ,
			"Neutral Nitrogen [N1]" ,
			"Neutral Nitrogen [N1]" ,
			"Neutral Nitrogen [N1]" ,
			"Neutral Nitrogen [N2]" ,
			"Neutral Nitrogen [N2]" ,
			"Neutral Nitrogen [N2]" ,
			"Neutral Nitrogen/Sulfur [N1S1]" ,
			"Neutral Nitrogen/Sulfur [N1S1]" ,
			"Neutral Nitrogen/Sulfur [N1S1]" ,
			"Neutral Nitrogen/Sulfur [N1S1]" ,
			"Neutral Nitrogen/Oxygen [N1Ox]" ,
			"Neutral Nitrogen/Oxygen [N1Ox]" ,
			"Neutral Nitrogen/Oxygen [N1Ox]" ,
			"Neutral Nitrogen/Oxygen [N1Ox]" ,
			"Basic Nitrogen [N1]" ,
			"Basic Nitrogen [N1]" ,
			"Basic Nitrogen [N1]" ,
			"Basic Nitrogen [N2]" ,
			"Basic Nitrogen [N2]" ,
			"Basic Nitrogen [N2]" ,
			"Basic Nitrogen [N2]" ,
			"Basic Nitrogen/Sulfur [N1S1]" ,
			"Basic Nitrogen/Sulfur [N1S1]" ,
			"Basic Nitrogen/Sulfur [N1S1]" ,
			"Basic Nitrogen/Sulfur [N1S1]" ,
			"Basic Nitrogen/Oxygen [N1Ox]" ,
			"Basic Nitrogen/Oxygen [N1Ox]" ,
			"Basic Nitrogen/Oxygen [N1Ox]" ,
			"Basic Nitrogen/Oxygen [N1Ox]" ,
			"Phenols [O1]" ,
			"Phenols [O1]" ,
			"Phenols [O1]" ,
			"Paraffinic Acids [O2]" ,
			"Aromatic Acids [O2]" ,
			"Aromatic Acids [O2]" ,
			"Aromatic Acids [O2]" ,
			"Aromatic Acids [O2]" ,
			"Olefins [HC]" ,
			"Olefins [HC]" ,
			"Olefins [HC]" ,
			"Nickel Porphyrins [Ni]" ,
			"Nickel Porphyrins [Ni]" ,
			"Nickel Porphyrins [Ni]" ,
			"Vanadium Porphyrins [VO]" ,
			"Vanadium Porphyrins [VO]" ,
			"Vanadium Porphyrins [VO]"
		};
		/// <summary>
		/// Low End of fractionation TBP range for IBP/FBP calculation
		/// </summary>
		public double IBPFBPLOWER = 0.00001;
		/// <summary>
		/// Upper End of fractionation TBP range for IBP/FBP calculation
		/// </summary>
		public double IBPFBPUPPER = 0.99999;
		/// <summary>
		/// lower End of yield used in MolecularCharacteristics Trueboiling
		/// </summary>
		public double MCIBPYIELD = 0.00000001;
		/// <summary>
		/// Upper End of yield used in MolecularCharacteristics Trueboiling
		/// </summary>
		public double MCFBPYIELD = 0.999999;
		/// <summary>
		/// TBPs of cuts used for IBP/FBP calculation
		/// </summary>
		public List<double> IBPFBPTBP = new List<double>();
		/// <summary>
		/// Starts as null, so any reader must check for null before using it as a cuts table.
		/// </summary>
		internal IAfamPropertiesForCutsTable NonoverlapMergedRawData = null;
		/// <summary>
		/// Starts false, and neither constructor shown here changes it.
		/// </summary>
		bool isCutYieldByVol = false;
		/// <summary>
		/// a list of ref sys properties that shares the same basis of AspenComputeElementalComposition
		/// </summary>
		public string[] MCRefSYSProp = new string[]{
			"Arom-1RingByWt", 
			"Arom-2RingByWt", 
			"Arom-3RingByWt", 
			"Arom-4RingByWt", 
			"Arom-4+RingByWt", 
			"Naphthenes-1RingByWt", 
			"Naphthenes-2RingByWt", 
			"Naphthenes-3RingByWt", 
			"Naphthenes-4RingByWt", 
			"Naphthenes-4+RingByWt", 
			"HydroArom-1A1NByWt",
			"HydroArom-1A2NByWt", 
			"HydroArom-1A3NByWt", 
			"HydroArom-Naphthalene1NByWt", 
			"HydroArom-FluoreneByWt", 
			"HydroArom-2A2NByWt", 
			"HydroArom-3A1NByWt", 
			"HydroArom-1A3+NByWt",
			"HydroArom-2A2+NByWt", 
			"HydroArom-3A1+NByWt", 
			"HydroArom-3+AByWt", 
			"NeutralNitrogen-0A0NByWt", 
			"NeutralNitrogen-1AByWt", 
			"NeutralNitrogen-2AByWt",
			"NeutralNitrogen-3AByWt", 
			"NeutralNitrogen-1NByWt", 
			"NeutralNitrogen-2NByWt", 
			"NeutralNitrogen-3NByWt", 
			"NeutralNitrogen-1A1NByWt", 
			"NeutralNitrogen-2A1NByWt", 
			"NeutralNitrogen-1A2NByWt",
			"NeutralNitrogen-2A1+NByWt", 
			"NeutralNitrogen-1A2+NByWt", 
			"NeutralNitrogen-3+AByWt", 
			"NeutralNitrogen-0A3+NByWt", 
			"BasicNitrogenRing-0A0NByWt", 
			"BasicNitrogenRing-1NByWt", 
			"BasicNitrogenRing-1AByWt",
			"BasicNitrogenRing-1A1NByWt", 
			"BasicNitrogenRing-2AByWt", 
			"BasicNitrogenRing-2NByWt", 
			"BasicNitrogenRing-2A1NByWt", 
			"BasicNitrogenRing-1A2NByWt", 
			"BasicNitrogenRing-3AByWt", 
			"BasicNitrogenRing-3NByWt",
			"BasicNitrogenRing-2A1+NByWt", 
			"BasicNitrogenRing-1A2+NByWt", 
			"BasicNitrogenRing-3+AByWt", 
			"BasicNitrogenRing-0A3+NByWt", 
			"Thiophenes-0A0NByWt", 
			"Thiophenes-1AByWt", 
			"Thiophenes-1NByWt",
			"Thiophenes-1A1NByWt", 
			"Thiophenes-2AByWt", 
			"Thiophenes-2NByWt", 
			"Thiophenes-2A1NByWt", 
			"Thiophenes-1A2NByWt", 
			"Thiophenes-3AByWt", 
			"Thiophenes-3NByWt",
			"Thiophenes-1A2+NByWt", 
			"Thiophenes-2A1+NByWt", 
			"Thiophenes-3+AByWt", 
			"Thiophenes-0A3+NByWt"
		};
		/// <summary>
		/// The unrefined elemental properties used as Input Properties for Elemental Composition Assay Calc.
		/// </summary>
		public string[] MCElementalProp = new string[]{
		"NaphthenicAcidByWt", 
		"NaphthenicAcidByVol", 
		"SaturatesByVol", 
		"SaturatesByWt", 
		"ResinsByVol", 
		"ResinsByWt", 
		"ThiophenesByVol", 
		"ThiophenesByWt", 
		"NaphthalenesByVol", 
		"NaphthalenesByWt",
		"AromaticCarbon_Ca",
		"NaphthenicCarbon_Cn",
		"C13-NMR-ParaffinicCarbon_Ctp",
		"C13-NMR-NparaffinicCarbon_Cnp",
		"C13-NMR-IsoparaffinicCarbon_Cip",
		"C13-NMR-NaphthenicCarbon_Cn",
		"C13-NMR-AromaticCarbon_Ca"
		};
		/// <summary>
		/// This dictionary maps each segment to its raw data class.
		/// </summary>
		public Dictionary<string, string> SegmentToRawDataClassMapping = new Dictionary<string, string>
		{
			{"G-P-CH2","Paraffins [HC]"},
			{"G-N-N6-2","Naphthenes [HC]"},
			{"G-N-C","Naphthenes [HC]"},
			{"G-A-A6-2","Aromatics [HC]"},
			{"G-A-N6-H","Aromatics [HC]"},
			{"G-A-C","Aromatics [HC]"},
			{"G-S-CH2","Thiophene/Sulfide [S1]"},
			{"G-SN-N6-2","Thiophene/Sulfide [S1]"},
			{"G-SN-C","Thiophene/Sulfide [S1]"},
			{"G-T-A6-2","Thiophene/Sulfide [S1]"},
			{"G-T-N6-H","Thiophene/Sulfide [S1]"},
			{"G-T-C","Thiophene/Sulfide [S1]"},
			{"G-NN-A6-2","Neutral Nitrogen [N1]"},
			{"G-NN-N6-H","Neutral Nitrogen [N1]"},
			{"G-NN-C","Neutral Nitrogen [N1]"},
			{"G-PH-C","Phenols [O1]"},
			{"G-PH-A-2","Phenols [O1]"},
			{"G-PH-N5","Phenols [O1]"},
			{"G-PA-CH2","Paraffinic Acids [O2]"},
			{"G-NA-N6-2","Aromatic Acids [O2]"},
			{"G-NA-C","Aromatic Acids [O2]"},
			{"G-AA-A6-2","Aromatic Acids [O2]"},
			{"G-AA-N6-H","Aromatic Acids [O2]"},
			{"G-AA-C","Aromatic Acids [O2]"},
			{"G-BN-A6-2","Basic Nitrogen [N1]"},
			{"G-BN-N6-H","Basic Nitrogen [N1]"},
			{"G-BN-C","Basic Nitrogen [N1]"},
			{"G-NO-C","Basic Nitrogen-Oxygen [N1O1]"},
			{"G-NO-A-2","Basic Nitrogen-Oxygen [N1O1]"},
			{"G-NO-N-H","Basic Nitrogen-Oxygen [N1O1]"},
			{"G-N2-C","Basic Nitrogen [N2]"},
			{"G-N2-A-2","Basic Nitrogen [N2]"},
			{"G-N2-N-H","Basic Nitrogen [N2]"},
			{"G-SO-C","Sulfoxides [S1O1]"},
			{"G-SO-A-2","Sulfoxides [S1O1]"},
			{"G-SO-N-H","Sulfoxides [S1O1]"},
			{"G-M-CH2","Mercaptans [S1]"},
			{"G-M-A6-2","Mercaptans [S1]"},
			{"G-M-N6-H","Mercaptans [S1]"},
			{"G-S2-C","Thiophene/Sulfide [S2]"},
			{"G-S2-A-2","Thiophene/Sulfide [S2]"},
			{"G-S2-N-H","Thiophene/Sulfide [S2]"},
			{"G-SA-C","Sulfur-Oxygen [S1O1]"},
			{"G-SA-A-2","Sulfur-Oxygen [S1O1]"},
			{"G-SA-N-H","Sulfur-Oxygen [S1O1]"},
			{"G-NN2-C","Neutral Nitrogen [N2]"},
			{"G-NN2-A-2","Neutral Nitrogen [N2]"},
			{"G-NN2-N-H","Neutral Nitrogen [N2]"},
			{"G-NNS-C","Neutral Nitrogen-Sulfur [N1S1]"},
			{"G-NNS-A-2","Neutral Nitrogen-Sulfur [N1S1]"},
			{"G-NNS-N-H","Neutral Nitrogen-Sulfur [N1S1]"},
			{"G-NNO-C","Neutral Nitrogen-Oxygen [N1O1]"},
			{"G-NNO-A-2","Neutral Nitrogen-Oxygen [N1O1]"},
			{"G-NNO-N-H","Neutral Nitrogen-Oxygen [N1O1]"},
			{"G-BNS-C","Basic Nitrogen-Sulfur [N1S1]"},
			{"G-BNS-A-2","Basic Nitrogen-Sulfur [N1S1]"},
			{"G-BNS-N-H","Basic Nitrogen-Sulfur [N1S1]"}
		};

		/// <summary>
		/// The lowest number of aromatic ring seperated by total DBE.
		/// </summary>
		public Dictionary<string, int> DBEofFirstAromaticDictionary = new Dictionary<string, int>
		{
			{"G-P-CH2",50},
			{"G-N-N6-2",50},
			{"G-N-C",50},
			{"G-A-A6-2",4},
			{"G-A-N6-H",4},
			{"G-A-C",4},
			{"G-S-CH2",3},
			{"G-SN-N6-2",3},
			{"G-SN-C",3},
			{"G-T-A6-2",3},
			{"G-T-N6-H",3},
			{"G-T-C",3},
			{"G-NN-A6-2",3},
			{"G-NN-N6-H",3},
			{"G-NN-C",3},
			{"G-PH-C",5},
			{"G-PH-A-2",5},
			{"G-PH-N5",5},
			{"G-PA-CH2",1},
			{"G-NA-N6-2",5},
			{"G-NA-C",5},
			{"G-AA-A6-2",5},
			{"G-AA-N6-H",5},
			{"G-AA-C",5},
			{"G-BN-A6-2",4},
			{"G-BN-N6-H",4},
			{"G-BN-C",4},
			{"G-NO-C",4},
			{"G-NO-A-2",4},
			{"G-NO-N-H",4},
			{"G-N2-C",7},
			{"G-N2-A-2",7},
			{"G-N2-N-H",7},
			{"G-SO-C",4},
			{"G-SO-A-2",4},
			{"G-SO-N-H",4},
			{"G-M-CH2",4},
			{"G-M-A6-2",4},
			{"G-M-N6-H",4},
			{"G-S2-C",3},
			{"G-S2-A-2",3},
			{"G-S2-N-H",3},
			{"G-SA-C",5},
			{"G-SA-A-2",5},
			{"G-SA-N-H",5},
			{"G-NN2-C",5},
			{"G-NN2-A-2",5},
			{"G-NN2-N-H",5},
			{"G-NNS-C",4},
			{"G-NNS-A-2",4},
			{"G-NNS-N-H",4},
			{"G-NNO-C",4},
			{"G-NNO-A-2",4},
			{"G-NNO-N-H",4},
			{"G-BNS-C",4},
			{"G-BNS-A-2",4},
			{"G-BNS-N-H",4}
		};

		/// <summary>
		/// This dictionary holds the order of Segments to the type of raw data included in output reports.
		/// </summary>
		public Dictionary<string, string> SegmentToRawDataCNDBEMapping = new Dictionary<string, string>
		{
			{"Paraffins [HC]","Wt%"},
			{"G-P-CH2","TotalCarbonNumber"},
			{"Naphthenes [HC]","Wt%"},
			{"G-N-N6-2","NaphthenicSideRing"},
			{"G-N-C","TotalCarbonNumber"},
			{"Aromatics [HC]","Wt%"},
			{"G-A-A6-2","AromaticSideRing"},
			{"G-A-N6-H","NaphthenicSideRing"},
			{"G-A-C","TotalCarbonNumber"},
			{"Thiophene/Sulfide [S1]","Wt%"},
			{"G-S-CH2","TotalCarbonNumber"},
			{"G-SN-N6-2","NaphthenicSideRing"},
			{"G-SN-C","TotalCarbonNumber"},
			{"G-T-A6-2","AromaticSideRing"},
			{"G-T-N6-H","NaphthenicSideRing"},
			{"G-T-C","TotalCarbonNumber"},
			{"Neutral Nitrogen [N1]","Wt%"},
			{"G-NN-A6-2","AromaticSideRing"},
			{"G-NN-N6-H","NaphthenicSideRing"},
			{"G-NN-C","TotalCarbonNumber"},
			{"Basic Nitrogen [N1]","Wt%"},
			{"G-BN-A6-2","AromaticSideRing"},
			{"G-BN-N6-H","NaphthenicSideRing"},
			{"G-BN-C","TotalCarbonNumber"},
			{"Phenols [O1]","Wt%"},
			{"G-PH-C","TotalCarbonNumber"},
			{"G-PH-A-2","AromaticSideRing"},
			{"G-PH-N5","NaphthenicSideRing"},
			{"Carboxylic Acids [O2]","Wt%"},
			{"Paraffinic Acids [O2]","Wt%"},
			{"Aromatic Acids [O2]","Wt%"},
			{"G-PA-CH2","TotalCarbonNumber"},
			{"G-NA-N6-2","NaphthenicSideRing"},
			{"G-NA-C","TotalCarbonNumber"},
			{"G-AA-A6-2","AromaticSideRing"},
			{"G-AA-N6-H","NaphthenicSideRing"},
			{"G-AA-C","TotalCarbonNumber"},
			{"Basic Nitrogen-Oxygen [N1O1]","Wt%"},
			{"G-NO-C","TotalCarbonNumber"},
			{"G-NO-A-2","AromaticSideRing"},
			{"G-NO-N-H","NaphthenicSideRing"},
			{"Neutral Nitrogen [N2]","Wt%"},
			{"G-N2-C","TotalCarbonNumber"},
			{"G-N2-A-2","AromaticSideRing"},
			{"G-N2-N-H","NaphthenicSideRing"},
			{"Sulfoxides [S1O1]","Wt%"},
			{"G-SO-C","TotalCarbonNumber"},
			{"G-SO-A-2","AromaticSideRing"},
			{"G-SO-N-H","NaphthenicSideRing"},
			{"Mercaptans [S1]","Wt%"},
			{"G-M-CH2","TotalCarbonNumber"},
			{"G-M-A6-2","AromaticSideRing"},
			{"G-M-N6-H","NaphthenicSideRing"},
			{"Thiophene/Sulfide [S2]","Wt%"},
			{"G-S2-C","TotalCarbonNumber"},
			{"G-S2-A-2","AromaticSideRing"},
			{"G-S2-N-H","NaphthenicSideRing"},
			{"Sulfur-Oxygen [S1O1]","Wt%"},
			{"G-SA-C","TotalCarbonNumber"},
			{"G-SA-A-2","AromaticSideRing"},
			{"G-SA-N-H","NaphthenicSideRing"},
			{"Basic Nitrogen [N2]","Wt%"},
			{"G-NN2-C","TotalCarbonNumber"},
			{"G-NN2-A-2","AromaticSideRing"},
			{"G-NN2-N-H","NaphthenicSideRing"},
			{"Neutral Nitrogen-Sulfur [N1S1]","Wt%"},
			{"G-NNS-C","TotalCarbonNumber"},
			{"G-NNS-A-2","AromaticSideRing"},
			{"G-NNS-N-H","NaphthenicSideRing"},
			{"Neutral Nitrogen-Oxygen [N1O1]","Wt%"},
			{"G-NNO-C","TotalCarbonNumber"},
			{"G-NNO-A-2","AromaticSideRing"},
			{"G-NNO-N-H","NaphthenicSideRing"},
			{"Basic Nitrogen-Sulfur [N1S1]","Wt%"},
			{"G-BNS-C","TotalCarbonNumber"},
			{"G-BNS-A-2","AromaticSideRing"},
			{"G-BNS-N-H","NaphthenicSideRing"}
		};

		/// <summary>
		/// Dictionary holds the mapping between MolType and DataClass value.
		/// </summary>
		public Dictionary<int, string> MolTypeToRawDataClassMapping = new Dictionary<int, string>
		{
			{0,"Paraffins [HC]"},
			{1,"Naphthenes [HC]"},
			{2,"Aromatics [HC]"},
			{3,"Mercaptans [S1]"},
			{4,"Thiophene/Sulfide [S1]"},
			{5,"Thiophene/Sulfide [S2]"},
			{6,"Sulfoxides [S1O1]"},
			{7,"Sulfur-Oxygen [S1O1]"},
			{8,"Neutral Nitrogen [N1]"},
			{9,"Neutral Nitrogen [N2]"},
			{10,"Neutral Nitrogen-Sulfur [N1S1]"},
			{11,"Neutral Nitrogen-Oxygen [N1O1]"},
			{12,"Basic Nitrogen [N1]"},
			{13,"Basic Nitrogen [N2]"},
			{14,"Basic Nitrogen-Sulfur [N1S1]"},
			{15,"Basic Nitrogen-Oxygen [N1O1]"},
			{16,"Phenols [O1]"},
			{17,"Paraffinic Acids [O2]"},
			{18,"Aromatic Acids [O2]"},
			{19,"Olefins [HC]"},
			{20,"Nickel porphyrins [Ni]"},
			{21,"Vanadium porphyrins [VO]"}
		};

		/// <summary>
		/// Starts false, and neither constructor sets it.
		/// </summary>
		bool _printTime = false;

		/// <summary>
		/// Keyed by an int and string pair and mapping to a string pair; it stays null until
		/// assigned, so it cannot be read as an empty dictionary before then.
		/// </summary>
		Dictionary<KeyValuePair<int, string>, KeyValuePair<string, string>> _refSYSprops = null;

		/// <summary>
		/// Property instances indexed by integer id, paired with _refsysNames, which indexes the
		/// same instance type by name; both start as null.
		/// </summary>
		Dictionary<int, IAfamPropertyInstance> _refsysIDs = null;
		Dictionary<string, IAfamPropertyInstance> _refsysNames = null;

		/// <summary>
		/// Constructor for the <see cref="PropCalculatorWrapper"/> class.
		/// </summary>
		/// <param name="manager">AFAM Case Management Interface.</param>
		public PropCalculatorWrapper(IAfamCaseManager manager)
		{
			// The property and unit tables are fetched first because ConvertFromC and
			// CovertValueBetweenUnit read _unitTable and _propTable; the true argument goes to
			// both of these calls, while ComponentTable takes none.
			_propTable = manager.PropertyTable(true);
			_unitTable = manager.UnitTable(true);
			_compTable = manager.ComponentTable();
			// Both constructors set this to -1, so either way of building the wrapper starts from
			// the same handler value.
			this.ViscosityHandler = -1;

			Assembly a = Assembly.GetCallingAssembly();

            // The search starts at the folder holding this class's assembly, not the calling one,
            // and climbs toward the root until it finds a folder with a RefAssembly subfolder.
            string dir = System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location);
            // The null check ends the climb: when no level has RefAssembly, dir becomes null at
            // the root and the loop stops.
            while (dir != null && !System.IO.Directory.Exists(dir + @"\RefAssembly"))
            {
                // Directory.GetParent returns null at a root, which is how the walk terminates.
                DirectoryInfo p = System.IO.Directory.GetParent(dir);
                if (p == null)
                    dir = null;
                else
                    dir = p.FullName;
            }
            // Only a RefAssembly folder that was actually found is passed to SetDllDirectory;
            // otherwise the call is skipped and the constructor continues.
            if (dir != null)
                SetDllDirectory(dir + @"\RefAssembly");
			// Runs whether or not a RefAssembly folder was found.
			AddAosPath();

            // Both helpers are created last, so ABMLWrapper receives this instance with its tables
            // already populated.
            myAbmr = new AfamBlendMixingRules();
			myABML = new ABMLWrapper(this);
		}

        /// <summary>
        /// This is a helper load the path for MolecularBased zip file.
        /// </summary>
        public static string GetMolecularBased()
        {
            // The search starts from the folder of the executing assembly. For an assembly in a\b,
            // the checks are a\b\MolecularBased.zip, then a\b\RefAssembly\MolecularBased.zip, then
            // the same two under a, and so on upward.
            string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            while (dir != null)
            {
                // At each level the direct file wins over the RefAssembly copy, and a nearer level
                // wins over any parent.
                if (System.IO.File.Exists(dir + @"\MolecularBased.zip"))
                {
                    // dir is reused to carry the found file path out of the loop.
                    dir = dir + @"\MolecularBased.zip";
                    break;
                }
                else if (System.IO.File.Exists(dir + @"\RefAssembly\MolecularBased.zip"))
                {
                    dir = dir + @"\RefAssembly\MolecularBased.zip";
                    break;
                }
                // At the root GetParent returns null, so dir becomes null, the loop ends and null
                // is returned to show that no file was found.
                DirectoryInfo p = System.IO.Directory.GetParent(dir);
                if (p == null)
                    dir = null;
                else
                    dir = p.FullName;
            }
            // Returns either the full zip path or null, and callers must handle null.
            return dir;
        }

        /// <summary>
        /// This is a helper load the path for MolecularBased zip file.
        /// </summary>
        public static string GetMolecularBased(string version)
        {
            // This is the same upward search as the parameterless overload, but for a file named
            // with the version, so version "2" looks for MolecularBased-2.zip. A null version
            // concatenates as an empty string and gives MolecularBased-.zip.
            string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            while (dir != null)
            {
                // The direct file at a level is again preferred to the RefAssembly copy, and the
                // search moves to the parent only when neither exists.
                if (System.IO.File.Exists(dir + @"\MolecularBased-" + version + ".zip"))
                {
                    dir = dir + @"\MolecularBased-" + version + ".zip";
                    break;
                }
                else if (System.IO.File.Exists(dir + @"\RefAssembly\MolecularBased-" + version + ".zip"))
                {
                    dir = dir + @"\RefAssembly\MolecularBased-" + version + ".zip";
                    break;
                }
                // Null at the root ends the loop with dir null, which is what the method returns
                // when nothing matched.
                DirectoryInfo p = System.IO.Directory.GetParent(dir);
                if (p == null)
                    dir = null;
                else
                    dir = p.FullName;
            }
            return dir;
        }

		/// <summary>
		/// Constructor of class PropCalculatorWrapper.
		/// </summary>
		public PropCalculatorWrapper()
		{
			// Unlike the manager constructor, this one assigns none of the tables, the DLL
			// directory or the helpers; it sets only ViscosityHandler.
			this.ViscosityHandler = -1;
		}

        /// <summary>
        /// Do not use.
        /// </summary>
		public void ABMLCalculator(int nPoint, double[] InputPropValue, double[] OutputPropValue, string ABMLCorr)
		{
			// Records whether this call ran ABML initialization itself, so that it undoes only
			// what it started.
			bool ABML_HasInitialized = false;
			// Becomes true only when the library is ready, either because it was already
			// initialized or because initialization here succeeded.
			bool ABML_ActivelyInitialized = false;
			// With no wrapper the method returns at once, and OutputPropValue is left as the
			// caller passed it.
			if (this.myABML == null)
				return;

			// A library that is already initialized is used as it is and stays initialized
			// afterwards.
			if (this.myABML.ABML_IsInitialized())
			{
				ABML_ActivelyInitialized = true;
			}
			else
			{
				// The result of initialization decides whether any correlation runs. The flag on
				// the next line is set even if initialization fails, so uninitialization still
				// follows.
				ABML_ActivelyInitialized = this.myABML.ABML_Initialization();
				ABML_HasInitialized = true;
			}

			// When initialization fails, no correlation runs and OutputPropValue is left
			// untouched.
			if (ABML_ActivelyInitialized)
			{
				// ABMLCorr is matched exactly against fixed names, in order, and a name that
				// matches none runs nothing and raises no error. A null ABMLCorr throws at this
				// call.
				if (ABMLCorr.CompareTo("ABML_ViscosityIndex1") == 0)
				{
					// Each branch forwards nPoint and both arrays unchanged; this method itself
					// writes nothing into OutputPropValue.
					this.myABML.ABML_ViscosityIndex1(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_ViscosityIndex2") == 0)
				{
					this.myABML.ABML_ViscosityIndex2(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_ViscosityIndex3") == 0)
				{
					this.myABML.ABML_ViscosityIndex3(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_RVPIndex") == 0)
				{
					this.myABML.ABML_RVPIndex(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_CloudPointndex1") == 0)
				{
					this.myABML.ABML_CloudPointIndex1(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_CloudPointndex2") == 0)
				{
					this.myABML.ABML_CloudPointIndex2(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_PourPointIndex") == 0)
				{
					this.myABML.ABML_PourPointIndex(nPoint, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_FlashPointIndex") == 0)
				{
					this.myABML.ABML_FlashPointIndex(nPoint, InputPropValue, OutputPropValue);
				}
			}
			// Uninitializes only when this call ran initialization, which leaves an earlier
			// initialization in place for whoever made it.
			if (ABML_HasInitialized)
			{
				this.myABML.ABML_Uninitialization();
			}
		}

        /// <summary>
        /// Do not use.
        /// </summary>
		public void ABMLCalculator(int nPoint, int nInput, double[][] InputPropValue, double[] OutputPropValue, string ABMLCorr)
		{
			// Uses the same initialize, dispatch and uninitialize bracket as the other overload,
			// but forwards nInput and a jagged input array.
			bool ABML_HasInitialized = false;
			bool ABML_ActivelyInitialized = false;
			// With no wrapper the method returns and OutputPropValue is untouched.
			if (this.myABML == null)
				return;

			if (this.myABML.ABML_IsInitialized())
			{
				ABML_ActivelyInitialized = true;
			}
			else
			{
				// The flag on the next line is set whether or not initialization succeeds.
				ABML_ActivelyInitialized = this.myABML.ABML_Initialization();
				ABML_HasInitialized = true;
			}

			if (ABML_ActivelyInitialized)
			{
				// Only three names are recognized here; any other name, including those handled by
				// the other overload, runs nothing.
				if (ABMLCorr.CompareTo("ABML_D976-80") == 0)
				{
					this.myABML.ABML_CetaneIndexD976_80(nPoint, nInput, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_D4737") == 0)
				{
					this.myABML.ABML_CetaneIndexD4737(nPoint, nInput, InputPropValue, OutputPropValue);
				}
				else if (ABMLCorr.CompareTo("ABML_D4737-96a") == 0)
				{
					this.myABML.ABML_CetaneIndexD4737_96a(nPoint, nInput, InputPropValue, OutputPropValue);
				}
			}
			// As in the other overload, the library is uninitialized only when this call
			// initialized it, whether or not that initialization succeeded.
			if (ABML_HasInitialized)
			{
				this.myABML.ABML_Uninitialization();
			}
		}

        /// <summary>
        /// Convert a value from C to another unit in the given IAfamUnitValue.
        /// </summary>
        /// <param name="value">The value to covert.</param>
        /// <param name="uvf">The unit the value should go to.</param>
        /// <returns></returns>
		public double ConvertFromC(double value, IAfamUnitValue uvf)
		{
			// A null target unit returns 0, not FEMPTY.
			if (uvf == null)
				return 0;
			// The Celsius unit is looked up by name in the Temperature dimension on every call,
			// and the lookup depends on _unitTable, which the manager constructor sets.
			IAfamUnitValue sc = this._unitTable.FindDimension("Temperature").FindValue("C");
			// For example, 100 converted to a Fahrenheit unit that the unit table defines in the
			// usual way gives 212.
			return CovertValueBetweenUnit(sc, uvf, value);
		}

        /// <summary>
        /// Convert a value from unit to the other.
        /// </summary>
        /// <param name="originunit">The original unit stored in a IAfamUnitValue.</param>
        /// <param name="desunit">The destination unit stored in a IAfamUnitValue.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns></returns>
        public double CovertValueBetweenUnit(IAfamUnitValue originunit, IAfamUnitValue desunit, double value)
        {
            // The FEMPTY marker passes through unconverted, so an empty value stays recognizable
            // as empty in any unit instead of turning into a converted number.
            if (value == FEMPTY)
                return FEMPTY;

            // A new property value from _propTable does the conversion: it is set in the origin
            // unit and read back in the destination unit, which leaves the conversion math to that
            // value.
            IAfamPropertyValue newHysysVal = this._propTable.newValue();

            // Populate the new value using value and its unit
            newHysysVal.SetValueInUnits(value, originunit);

            // The result is the same quantity expressed in desunit, and the temporary value is not
            // kept.
            return newHysysVal.GetValueInUnits(desunit);
        }



	}

}

/*
 * Fills an assay's micro-cut property table from a molecular-model assay, one row per
 * boiling-range cut. The cut upper boundaries come from the boiling-temperature list; the first
 * cut starts at IBP and the last ends at FBP. The method first looks up the column index of every
 * property it may write, and a negative index means that column is skipped. It then computes
 * yields, normalises them to percentages and walks the cuts again to write density, molecular
 * weight, critical properties, composition and structural fractions. When asked, it finishes with
 * one kinematic-viscosity column per temperature, stored in a double-log form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper
        : IAfamCalculateAssay
    {
        /// <summary>
        /// Writes model results into assay.MicroCuts for each cut described by bt, where bt[i] is
        /// the upper boiling temperature of cut i. Rows are addressed by the same index as bt, so
        /// assay.MicroCuts.Cuts must have at least bt.Count entries. The method also sets the
        /// assay's initial and final boiling points. The uvc argument is used only to get each
        /// cut's mid boiling temperature. The useMolVisc flag is read, never changed, and decides
        /// whether the viscosity pass at the end runs.
        /// </summary>
        protected unsafe void PopulateMicroCutFromMolAssay(IAfamAssay assay, IAfamUnitValue uvc, List<double> bt, MolModelAssay molAssay, ref bool useMolVisc)
        {
            // With no boundaries there are no cuts to fill, so the method returns before touching
            // anything, and the assay's boiling points keep their previous values.
            if (bt.Count == 0)
                return;
            // The assay's overall boiling points are taken from the molecular model at the yields
            // named by MCIBPYIELD and MCFBPYIELD, independently of the per-cut loops below.
            assay.InitialBoilingPoint.ValueSI = molAssay.ComputeBpt(MCIBPYIELD);
            assay.FinalBoilingPoint.ValueSI = molAssay.ComputeBpt(MCFBPYIELD);

            // Each lookup returns the column of a named micro-cut property, or -1 when there is
            // none; every write below is guarded by "index > -1", so a -1 simply leaves that
            // property out. This first group of lookups passes true as the last argument.
            int microDensityIndex = GetMicrocutPropIndex(assay, "StdLiquidDensity", true);
            int microWtYieldIndex = GetMicrocutPropIndex(assay, "CutYieldByWt", true);
            int microVolYieldIndex = GetMicrocutPropIndex(assay, "CutYieldByVol", true);
            int microMWIndex = GetMicrocutPropIndex(assay, "MolecularWeight", true); //molecular weight
            int microCBTemperatureIndex = GetMicrocutPropIndex(assay, "CentroidBoilTemp", true);
            int microCriticalTemperatureIndex = GetMicrocutPropIndex(assay, "CriticalTemperature", true);
            int microCriticalPressureIndex = GetMicrocutPropIndex(assay, "CriticalPressure", true);
            int microCriticalVolumeIndex = GetMicrocutPropIndex(assay, "CriticalVolume", true);
            int microOmegaIndex = GetMicrocutPropIndex(assay, "OmegaSRK", true);
            int microAccentricityIndex = GetMicrocutPropIndex(assay, "Accentricity", true);
            int microPIndex = GetMicrocutPropIndex(assay, "ParaffinsByVol", true);
            int microNIndex = GetMicrocutPropIndex(assay, "NaphthenesByVol", true);
            int microAIndex = GetMicrocutPropIndex(assay, "AromByVol", true);
            int microPWIndex = GetMicrocutPropIndex(assay, "ParaffinsByWt", true);
            int microNWIndex = GetMicrocutPropIndex(assay, "NaphthenesByWt", true);
            int microAWIndex = GetMicrocutPropIndex(assay, "AromByWt", true);
            int microSulfWIndex = GetMicrocutPropIndex(assay, "SulfurByWt", true);
            // For the properties looked up only when IsInputDataExist is false, the index stays -1
            // whenever the assay already has input data of that name. Those columns are then never
            // written by this method, and the model never replaces them.
            int microCarbonWIndex = -1;
            if (!IsInputDataExist(assay, "CarbonByWt"))
            {
                microCarbonWIndex = GetMicrocutPropIndex(assay, "CarbonByWt", true);
            }
            int microHydroWIndex = -1;
            if (!IsInputDataExist(assay, "HydrogenByWt"))
            {
                microHydroWIndex = GetMicrocutPropIndex(assay, "HydrogenByWt", true);
            }
            int microC2HWIndex = -1;
            if (!IsInputDataExist(assay, "CtoHRatioByWt"))
            {
                microC2HWIndex = GetMicrocutPropIndex(assay, "CtoHRatioByWt", true);
            }
            int microThioWIndex = GetMicrocutPropIndex(assay, "ThiophenesByWt", true);
            int microThioVIndex = GetMicrocutPropIndex(assay, "ThiophenesByVol", true);
            int microReidVPIndex = -1;
            if (!IsInputDataExist(assay, "RVP"))
            {
                microReidVPIndex = GetMicrocutPropIndex(assay, "RVP", true);
            }
            int microTrueVPIndex = -1;
            if (!IsInputDataExist(assay, "TVP"))
            {
                microTrueVPIndex = GetMicrocutPropIndex(assay, "TVP", true);
            }
            int microAsphWIndex = -1;
            if (!IsInputDataExist(assay, "AsphalteneByWt"))
            {
                microAsphWIndex = GetMicrocutPropIndex(assay, "AsphalteneByWt", true);
            }
            int microTBNIndex = GetMicrocutPropIndex(assay, "TotalAcidNumber", true);
            int microC5WIndex = GetMicrocutPropIndex(assay, "C5Mass", true);
            int microC5VIndex = GetMicrocutPropIndex(assay, "C5Vol", true);
            int microN2AIndex = GetMicrocutPropIndex(assay, "N+2A", true);
            int microNAIndex = GetMicrocutPropIndex(assay, "N+A", true);
            int microBNWIndex = -1;
            if (!IsInputDataExist(assay, "BasicNitrogenByWt"))
            {
                microBNWIndex = GetMicrocutPropIndex(assay, "BasicNitrogenByWt", true);
            }
            int microCCRWIndex = -1;
            if (!IsInputDataExist(assay, "ConradsonCarbonByWt"))
            {
                microCCRWIndex = GetMicrocutPropIndex(assay, "ConradsonCarbonByWt", true);
            }
            int microMCRWIndex = -1;
            if (!IsInputDataExist(assay, "MicroCarbonResidueByWt"))
            {
                microMCRWIndex = GetMicrocutPropIndex(assay, "MicroCarbonResidueByWt", true);
            }
            int microRCRWIndex = -1;
            if (!IsInputDataExist(assay, "RamsCarbonResidueByWt"))
            {
                microRCRWIndex = GetMicrocutPropIndex(assay, "RamsCarbonResidueByWt", true);
            }
            int microWaxIndex = -1;
            if (!IsInputDataExist(assay, "WaxContent"))
            {
                microWaxIndex = GetMicrocutPropIndex(assay, "WaxContent", true);
            }
            int microNitroWIndex = -1;
            if (!IsInputDataExist(assay, "NitrogenByWt"))
            {
                microNitroWIndex = GetMicrocutPropIndex(assay, "NitrogenByWt", true);
            }
            int microMerSulfWIndex = -1;
            if (!IsInputDataExist(assay, "MercaptanSulfurByWt"))
            {
                microMerSulfWIndex = GetMicrocutPropIndex(assay, "MercaptanSulfurByWt", true);
            }
            int microSulfideWIndex = GetMicrocutPropIndex(assay, "SulfideByWt", true);
            // The index variable's name differs from the property it looks up ("nC7ByWt"); further
            // down it is filled with ComputenC7WtPercent, so the name of the variable and the
            // property it holds do not match.
            int microH2SWIndex = GetMicrocutPropIndex(assay, "nC7ByWt", true);
            int microNaphthenicAcidWIndex = GetMicrocutPropIndex(assay, "NaphthenicAcidByWt", true);
            int microNaphthenicAcidVIndex = GetMicrocutPropIndex(assay, "NaphthenicAcidByVol", true);
            int microSatVolIndex = GetMicrocutPropIndex(assay, "SaturatesByVol", true);
            int microSatWtIndex = GetMicrocutPropIndex(assay, "SaturatesByWt", true);
            int microRefIndex = GetMicrocutPropIndex(assay, "RefractIdx", true);
            int microNapVolIndex = GetMicrocutPropIndex(assay, "NaphthalenesByVol", true);
            int microNapWtIndex = GetMicrocutPropIndex(assay, "NaphthalenesByWt", true);
            int microNparVolIndex = GetMicrocutPropIndex(assay, "nParaffinsByVol", true);
            int microNparWtIndex = GetMicrocutPropIndex(assay, "nParaffinsByWt", true);
            int microIparVolIndex = GetMicrocutPropIndex(assay, "isoParaffinsByVol", true);
            int microIparWtIndex = GetMicrocutPropIndex(assay, "isoParaffinsByWt", true);
            int microWatsonKIndex = GetMicrocutPropIndex(assay, "Watson K", true);
            int microHHVIndex = GetMicrocutPropIndex(assay, "GrossHeatingValue", true);
            int microLHVIndex = GetMicrocutPropIndex(assay, "NetHeatingValue", true);
            int microAromFactorIndex = GetMicrocutPropIndex(assay, "AromaticityFactor", true);
            int microMONIndex = GetMicrocutPropIndex(assay, "MONClear", true);
            int microRONIndex = GetMicrocutPropIndex(assay, "RONClear", true);
            int microDONIndex = GetMicrocutPropIndex(assay, "DONClear", true);
            //Add on calculated properties
            int microAnilineIndex = -1;
            // AnilinePoint follows the same rule as the guarded lookups above: it is filled from
            // the model only when the assay has no input data for it.
            if (!IsInputDataExist(assay, "AnilinePoint"))
            {
                microAnilineIndex = GetMicrocutPropIndex(assay, "AnilinePoint", true);
            }
            int microAPIndex = GetMicrocutPropIndex(assay, "AnilineGravityProduct", true);
            int microDIIndex = GetMicrocutPropIndex(assay, "DieselIndex", true);
            int microCetaneIndex = GetMicrocutPropIndex(assay, "CetaneNumber", true);
            //Add on calculated properties for molecular model
            int microMolFractionIndex = GetMicrocutPropIndex(assay, "CutYieldByMol", true);
            // molFracExist is true when the assay has MolecularWeight input data. In that case the
            // molecular weight written per cut comes from the PC_mw correlation instead of the
            // model's ComputeMW, and the correlation is chosen from the input's estimation method
            // below.
            bool molFracExist = false;
            if (IsInputDataExist(assay, "MolecularWeight"))
                molFracExist = true;
            //Add on calculated properties for structural analysis
            int MonoAromByWtIndex = GetMicrocutPropIndex(assay, "MonoAromByWt", false);
            int DiAromByWtIndex = GetMicrocutPropIndex(assay, "DiAromByWt", false);
            int PolyAromByWtIndex = GetMicrocutPropIndex(assay, "PolyAromByWt", false);
            int Arom1RingByWtIndex = GetMicrocutPropIndex(assay, "Arom-1RingByWt", false);
            int Arom2RingByWtIndex = GetMicrocutPropIndex(assay, "Arom-2RingByWt", false);
            int Arom3RingByWtIndex = GetMicrocutPropIndex(assay, "Arom-3RingByWt", false);
            int Arom4RingByWtIndex = GetMicrocutPropIndex(assay, "Arom-4RingByWt", false);
            int AromOver4RingByWtIndex = GetMicrocutPropIndex(assay, "Arom-4+RingByWt", false);
            int Naphthenes1RingByWtIndex = GetMicrocutPropIndex(assay, "Naphthenes-1RingByWt", false);
            int Naphthenes2RingByWtIndex = GetMicrocutPropIndex(assay, "Naphthenes-2RingByWt", false);
            int Naphthenes3RingByWtIndex = GetMicrocutPropIndex(assay, "Naphthenes-3RingByWt", false);
            int Naphthenes4RingByWtIndex = GetMicrocutPropIndex(assay, "Naphthenes-4RingByWt", false);
            int NaphthenesOver4RingByWtIndex = GetMicrocutPropIndex(assay, "Naphthenes-4+RingByWt", false);
            int HydroArom1A1NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-1A1NByWt", false);
            int HydroArom1A2NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-1A2NByWt", false);
            int HydroArom1A3NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-1A3NByWt", false);
            int HydroAromNaphthalene1NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-Naphthalene1NByWt", false);
            int HydroAromFluoreneByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-FluoreneByWt", false);
            int HydroArom2A2NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-2A2NByWt", false);
            int HydroArom3A1NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-3A1NByWt", false);
            int HydroArom1AOver3NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-1A3+NByWt", false);
            int HydroArom2AOver2NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-2A2+NByWt", false);
            int HydroArom3AOver1NByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-3A1+NByWt", false);
            int HydroAromOver3AByWtIndex = GetMicrocutPropIndex(assay, "HydroArom-3+AByWt", false);
            int NeutralNitrogenOnlyByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-0A0NByWt", false);
            int NeutralNitrogen1AByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-1AByWt", false);
            int NeutralNitrogen2AByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-2AByWt", false);
            int NeutralNitrogen3AByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-3AByWt", false);
            int NeutralNitrogen1NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-1NByWt", false);
            int NeutralNitrogen2NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-2NByWt", false);
            int NeutralNitrogen3NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-3NByWt", false);
            int NeutralNitrogen1A1NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-1A1NByWt", false);
            int NeutralNitrogen2A1NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-2A1NByWt", false);
            int NeutralNitrogen1A2NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-1A2NByWt", false);
            int NeutralNitrogen2AOver1NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-2A1+NByWt", false);
            int NeutralNitrogen1AOver2NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-1A2+NByWt", false);
            int NeutralNitrogenOver3AByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-3+AByWt", false);
            int NeutralNitrogen0AOver3NByWtIndex = GetMicrocutPropIndex(assay, "NeutralNitrogen-0A3+NByWt", false);
            int BasicNitrogenRingOnlyByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-0A0NByWt", false);
            int BasicNitrogenRing1NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-1NByWt", false);
            int BasicNitrogenRing1AByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-1AByWt", false);
            int BasicNitrogenRing1A1NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-1A1NByWt", false);
            int BasicNitrogenRing2AByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-2AByWt", false);
            int BasicNitrogenRing2NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-2NByWt", false);
            int BasicNitrogenRing2A1NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-2A1NByWt", false);
            int BasicNitrogenRing1A2NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-1A2NByWt", false);
            int BasicNitrogenRing3AByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-3AByWt", false);
            int BasicNitrogenRing3NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-3NByWt", false);
            int BasicNitrogenRing2AOver1NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-2A1+NByWt", false);
            int BasicNitrogenRing1AOver2NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-1A2+NByWt", false);
            int BasicNitrogenRingOver3AByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-3+AByWt", false);
            int BasicNitrogenRing0AOver3NByWtIndex = GetMicrocutPropIndex(assay, "BasicNitrogenRing-0A3+NByWt", false);
            int ThiophenesOnlyByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-0A0NByWt", false);
            int Thiophenes1AByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-1AByWt", false);
            int Thiophenes1NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-1NByWt", false);
            int Thiophenes1A1NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-1A1NByWt", false);
            int Thiophenes2AByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-2AByWt", false);
            int Thiophenes2NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-2NByWt", false);
            int Thiophenes2A1NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-2A1NByWt", false);
            int Thiophenes1A2NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-1A2NByWt", false);
            int Thiophenes3AByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-3AByWt", false);
            int Thiophenes3NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-3NByWt", false);
            int Thiophenes1AOver2NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-1A2+NByWt", false);
            int Thiophenes2AOver1NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-2A1+NByWt", false);
            int ThiophenesOver3AByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-3+AByWt", false);
            int Thiophenes0AOver3NByWtIndex = GetMicrocutPropIndex(assay, "Thiophenes-0A3+NByWt", false);
            int AromaticCarbon_CaIndex = GetMicrocutPropIndex(assay, "AromaticCarbon_Ca", false);
            int NaphthenicCarbon_CnIndex = GetMicrocutPropIndex(assay, "NaphthenicCarbon_Cn", false);
            int C13NMRTotalParaffinicCarbon_Cpt = GetMicrocutPropIndex(assay, "C13-NMR-ParaffinicCarbon_Ctp", false);
            int C13NMRNParaffinicCarbon_Cnp = GetMicrocutPropIndex(assay, "C13-NMR-NparaffinicCarbon_Cnp", false);
            int C13NMRIsoparaffinicCarbon_Cip = GetMicrocutPropIndex(assay, "C13-NMR-IsoparaffinicCarbon_Cip", false);
            int C13NMRNaphthenicCarbon_Cn = GetMicrocutPropIndex(assay, "C13-NMR-NaphthenicCarbon_Cn", false);
            int C13NMRAromaticCarbon_Ca = GetMicrocutPropIndex(assay, "C13-NMR-AromaticCarbon_Ca", false);
            //Bureau of Mines Correlation Index
            int BMCorrelationIndex = GetMicrocutPropIndex(assay, "BureauMinesCorrelationIndex", false);
            // The TotalAcidNumberByVol column is written only inside the NaphthenicCarbonNumber
            // gate further down, not alongside the other basic properties.
            int microTBNByVolIndex = GetMicrocutPropIndex(assay, "TotalAcidNumberByVol", true);
            // The correlation selector passed to PC_mw defaults to 0. It becomes 1 only when the
            // MolecularWeight property's estimation method is exactly "RefSYS_Twu"; any other
            // non-empty method, "RefSYS_Default" included, leaves it at 0.
            int pCorrelation = 0;
            //if user input MW, pick the correlation from its estimation method
            if (molFracExist)
            {
                // This reads the MolecularWeight column through microMWIndex, so that column is
                // expected to be present whenever MolecularWeight input data exists.
                var mwProperty = assay.MicroCuts.Properties[microMWIndex];
                if (mwProperty != null && !string.IsNullOrEmpty(mwProperty.Property.EstimationMethod))
                {
                    if (mwProperty.Property.EstimationMethod == "RefSYS_Default")
                        pCorrelation = 0;
                    else if (mwProperty.Property.EstimationMethod == "RefSYS_Twu")
                        pCorrelation = 1;
                }
            }

            //calculating micro pure cut data
            int nmccount = bt.Count;
            // Raw per-cut fractions are kept in these arrays because every cut must be known
            // before the totals used for normalisation are complete.
            double[] mcMassFraction = new double[nmccount];
            double[] mcVolFraction = new double[nmccount];
            double[] mcMolFraction = new double[nmccount];

            // old_bp carries the lower boundary from one cut to the next. Cut i spans [old_bp,
            // new_bp], so the cuts tile IBP..FBP without gaps or overlaps.
            double old_bp = IBP, new_bp;
            double totalMassFrac = 0, totalVolFrac = 0, totalMolFrac = 0;
            // Example with bt = {100, 200, 300}: the cuts are [IBP, 100], [100, 200] and [200,
            // FBP]. The last value in bt is never used as a boundary because FBP replaces it. The
            // same boundary walk is repeated in the property loop and the viscosity loop, and all
            // three must stay identical so that row i means the same cut everywhere.
            for (int i = 0; i < nmccount; i++)
            {
                new_bp = bt[i];
                if (i == nmccount - 1)
                    new_bp = FBP;
                //calculate yield
                mcMassFraction[i] = molAssay.ComputeMassFrac(old_bp, new_bp);
                // Mass, volume and mole fractions for the same interval come from the model
                // separately. Their totals do not have to reach 1 because they are rescaled
                // afterwards.
                mcVolFraction[i] = molAssay.ComputeVolFrac(old_bp, new_bp);
                mcMolFraction[i] = molAssay.ComputeMoleFrac(old_bp, new_bp);
                totalMassFrac += mcMassFraction[i];
                totalVolFrac += mcVolFraction[i];
                totalMolFrac += mcMolFraction[i];
                // Advancing the lower boundary only after all three fractions are computed keeps
                // each fraction on the same interval.
                old_bp = new_bp;
            }
            //normalize yields
            totalMassFrac = 100.0 / totalMassFrac;
            // Each total has just been turned into a scale factor, so multiplying a raw fraction
            // by it gives a percentage and the yields of all cuts add up to 100. For example, raw
            // mass fractions 0.2, 0.3 and 0.5 (sum 1.0) give a factor of 100 and yields of 20, 30
            // and 50. Raw fractions 0.1, 0.15 and 0.25 (sum 0.5) give a factor of 200 and the same
            // yields.
            totalVolFrac = 100.0 / totalVolFrac;
            // The mole total is rescaled only when it is positive. With a zero total the factor
            // stays 0, and every mole yield written below is 0.
            if (totalMolFrac > 0)
                totalMolFrac = 100.0 / totalMolFrac;

            //calculate mcMidBoilingTemp, molecular weight, density and critical properties
            old_bp = IBP;

            // The second pass revisits the same cuts in the same order and writes every per-cut
            // property. old_bp was reset to IBP just above so that the boundaries match the yield
            // pass.
            for (int mwi = 0; mwi < nmccount; mwi++)
            {
                new_bp = bt[mwi];
                if (mwi == nmccount - 1)
                    new_bp = FBP;
                // The mid boiling temperature comes from the assay's own cut object through
                // GetMidBoilingTemp, not from the bt boundaries. Density and molecular weight come
                // from the model over the [old_bp, new_bp] interval.
                var cut = assay.MicroCuts.Cuts[mwi];
                double mcMidBoilingTemp = GetMidBoilingTemp(uvc, cut, assay);
                double myDensity = molAssay.ComputeStdDen(old_bp, new_bp);
                double myWeight = molAssay.ComputeMW(old_bp, new_bp);
                //critical properties
                double myCriticalT = PC_tc_twu(mcMidBoilingTemp + 273.15, myDensity) - 273.15;
                // The PC_*_twu correlations are called with the mid boiling temperature in kelvin
                // (Celsius plus 273.15). The critical temperature is converted back by subtracting
                // 273.15, while critical pressure and volume are stored as returned.
                double myCriticalP = PC_pc_twu(mcMidBoilingTemp + 273.15, myDensity);
                double myCriticalV = PC_vc_twu(mcMidBoilingTemp + 273.15, myDensity);
                // When the mid boiling temperature is 300 K or below (26.85 °C or below), the
                // accentric factor keeps this fixed default. Above that it is computed from the
                // critical pressure and the critical temperature, which is converted back to
                // kelvin for the call.
                double myAccentric = 0.2010000050067900; //default value
                if (mcMidBoilingTemp + 273.15 > 300)
                    myAccentric = PC_w_twu(mcMidBoilingTemp + 273.15, myCriticalP, myCriticalT + 273.15, myDensity);

                if (microWtYieldIndex > -1)
                {
                    // Yields are written as scaled percentages using the factors from the
                    // normalisation step. The raw fractions are not stored.
                    assay.MicroCuts[mwi, microWtYieldIndex].ValueSI = totalMassFrac * mcMassFraction[mwi];
                }

                if (microVolYieldIndex > -1)
                {
                    assay.MicroCuts[mwi, microVolYieldIndex].ValueSI = totalVolFrac * mcVolFraction[mwi];
                }

                if (microMolFractionIndex > -1)
                {
                    assay.MicroCuts[mwi, microMolFractionIndex].ValueSI = totalMolFrac * mcMolFraction[mwi];
                }

                if (microDensityIndex > -1)
                {
                    assay.MicroCuts[mwi, microDensityIndex].ValueSI = myDensity;
                }

                // The model molecular weight computed above is written unless MolecularWeight
                // input data exists. In that case PC_mw, using the mid boiling temperature in
                // kelvin, density and the selected correlation, replaces it.
                if (microMWIndex > -1)
                {
                    if (molFracExist)
                        myWeight = PC_mw(mcMidBoilingTemp + 273.15, myDensity, pCorrelation);
                    assay.MicroCuts[mwi, microMWIndex].ValueSI = myWeight;
                }

                if (microCBTemperatureIndex > -1)
                {
                    // CentroidBoilTemp receives the mid boiling temperature as returned by
                    // GetMidBoilingTemp, without the kelvin conversion used for the correlations.
                    assay.MicroCuts[mwi, microCBTemperatureIndex].ValueSI = mcMidBoilingTemp;
                }

                if (microCriticalTemperatureIndex > -1)
                {
                    assay.MicroCuts[mwi, microCriticalTemperatureIndex].ValueSI = myCriticalT;
                }

                if (microCriticalPressureIndex > -1)
                {
                    assay.MicroCuts[mwi, microCriticalPressureIndex].ValueSI = myCriticalP;
                }

                if (microCriticalVolumeIndex > -1)
                {
                    assay.MicroCuts[mwi, microCriticalVolumeIndex].ValueSI = myCriticalV;
                }

                // OmegaSRK and Accentricity both receive the same value, either the default or the
                // PC_w_twu result.
                if (microOmegaIndex > -1)
                {
                    assay.MicroCuts[mwi, microOmegaIndex].ValueSI = myAccentric;
                }

                if (microAccentricityIndex > -1)
                {
                    assay.MicroCuts[mwi, microAccentricityIndex].ValueSI = myAccentric;
                }

                //composition
                double[] PNAvol = new double[3];
                //PNA Ratio
                molAssay.ComputeVolPNAPercents(old_bp, new_bp, ref PNAvol);
                // The volume PNA array is filled by the model in the order paraffins, naphthenes,
                // aromatics, which is why index 0 goes to ParaffinsByVol, 1 to NaphthenesByVol and
                // 2 to AromByVol. A fresh array is allocated for every cut.
                if (microPIndex > -1)
                {
                    assay.MicroCuts[mwi, microPIndex].ValueSI = PNAvol[0];
                }

                if (microNIndex > -1)
                {
                    assay.MicroCuts[mwi, microNIndex].ValueSI = PNAvol[1];
                }

                if (microAIndex > -1)
                {
                    assay.MicroCuts[mwi, microAIndex].ValueSI = PNAvol[2];
                }

                // The weight-based PNA array uses the same 0/1/2 order as the volume array. Its
                // values feed both the per-class weight columns and SaturatesByWt below.
                double[] PNAWt = new double[3];
                //PNA Wt Pecent
                molAssay.ComputeMassPNAPercents(old_bp, new_bp, ref PNAWt);
                if (microPWIndex > -1)
                {
                    assay.MicroCuts[mwi, microPWIndex].ValueSI = PNAWt[0];
                }

                if (microNWIndex > -1)
                {
                    assay.MicroCuts[mwi, microNWIndex].ValueSI = PNAWt[1];
                }

                if (microAWIndex > -1)
                {
                    assay.MicroCuts[mwi, microAWIndex].ValueSI = PNAWt[2];
                }

                // From here on, each remaining simple property is taken directly from a model
                // method over the current cut's interval and written only if its column was found.
                if (microSulfWIndex > -1)
                {
                    assay.MicroCuts[mwi, microSulfWIndex].ValueSI = molAssay.ComputeSulfWtPercent(old_bp, new_bp);
                }

                if (microCarbonWIndex > -1)
                {
                    assay.MicroCuts[mwi, microCarbonWIndex].ValueSI = molAssay.ComputeCarbWtPercent(old_bp, new_bp);
                }

                if (microHydroWIndex > -1)
                {
                    assay.MicroCuts[mwi, microHydroWIndex].ValueSI = molAssay.ComputeHydrWtPercent(old_bp, new_bp);
                }

                if (microC2HWIndex > -1)
                {
                    assay.MicroCuts[mwi, microC2HWIndex].ValueSI = molAssay.ComputeCtoHRatio(old_bp, new_bp);
                }

                if (microThioWIndex > -1)
                {
                    assay.MicroCuts[mwi, microThioWIndex].ValueSI = molAssay.ComputeThiopheWtPercent(old_bp, new_bp);
                }

                if (microThioVIndex > -1)
                {
                    assay.MicroCuts[mwi, microThioVIndex].ValueSI = molAssay.ComputeThiopheVolPercent(old_bp, new_bp);
                }

                if (microReidVPIndex > -1)
                {
                    assay.MicroCuts[mwi, microReidVPIndex].ValueSI = molAssay.ComputeReidVP(old_bp, new_bp);
                }

                if (microTrueVPIndex > -1)
                {
                    assay.MicroCuts[mwi, microTrueVPIndex].ValueSI = molAssay.ComputeTrueVP(old_bp, new_bp);
                }

                if (microAsphWIndex > -1)
                {
                    assay.MicroCuts[mwi, microAsphWIndex].ValueSI = molAssay.ComputeAsphaltWtPercent(old_bp, new_bp);
                }

                if (microTBNIndex > -1)
                {
                    assay.MicroCuts[mwi, microTBNIndex].ValueSI = molAssay.ComputeTotalAcid(old_bp, new_bp);
                }

                if (microC5WIndex > -1)
                {
                    assay.MicroCuts[mwi, microC5WIndex].ValueSI = molAssay.ComputeC5WtPercent(old_bp, new_bp);
                }

                if (microC5VIndex > -1)
                {
                    assay.MicroCuts[mwi, microC5VIndex].ValueSI = molAssay.ComputeC5VolPercent(old_bp, new_bp);
                }

                // N+2A is derived from the volume PNA array rather than asked of the model. With P
                // = 60, N = 25, A = 15 it gives 25 + 2 × 15 = 55.
                if (microN2AIndex > -1)
                {
                    assay.MicroCuts[mwi, microN2AIndex].ValueSI = PNAvol[1] + 2.0 * PNAvol[2];
                }

                // N+A uses the same volume array. With N = 25 and A = 15 it gives 40.
                if (microNAIndex > -1)
                {
                    assay.MicroCuts[mwi, microNAIndex].ValueSI = PNAvol[1] + PNAvol[2];
                }

                if (microBNWIndex > -1)
                {
                    assay.MicroCuts[mwi, microBNWIndex].ValueSI = molAssay.ComputeBasicNitrogenWtPercent(old_bp, new_bp);
                }

                // The ConradsonCarbonByWt and MicroCarbonResidueByWt columns are both filled from
                // ComputeConradsonCarbonModifiedByWt over the same interval, so they receive equal
                // values.
                if (microCCRWIndex > -1)
                {
                    assay.MicroCuts[mwi, microCCRWIndex].ValueSI = molAssay.ComputeConradsonCarbonModifiedByWt(old_bp, new_bp);
                }

                if (microMCRWIndex > -1)
                {
                    assay.MicroCuts[mwi, microMCRWIndex].ValueSI = molAssay.ComputeConradsonCarbonModifiedByWt(old_bp, new_bp);
                }

                if (microRCRWIndex > -1)
                {
                    assay.MicroCuts[mwi, microRCRWIndex].ValueSI = molAssay.ComputeRamsCarbonResidueByWt(old_bp, new_bp);
                }

                if (microWaxIndex > -1)
                {
                    assay.MicroCuts[mwi, microWaxIndex].ValueSI = molAssay.ComputeWaxWtPercent(old_bp, new_bp);
                }

                if (microNitroWIndex > -1)
                {
                    assay.MicroCuts[mwi, microNitroWIndex].ValueSI = molAssay.ComputeNitrogenWtPercent(old_bp, new_bp);
                }

                if (microMerSulfWIndex > -1)
                {
                    assay.MicroCuts[mwi, microMerSulfWIndex].ValueSI = molAssay.ComputeMercapSulfWtPercent(old_bp, new_bp);
                }

                if (microSulfideWIndex > -1)
                {
                    assay.MicroCuts[mwi, microSulfideWIndex].ValueSI = molAssay.ComputeSulfideWtPercent(old_bp, new_bp);
                }

                if (microH2SWIndex > -1)
                {
                    assay.MicroCuts[mwi, microH2SWIndex].ValueSI = molAssay.ComputenC7WtPercent(old_bp, new_bp);
                }

                if (microNaphthenicAcidWIndex > -1)
                {
                    assay.MicroCuts[mwi, microNaphthenicAcidWIndex].ValueSI = molAssay.ComputeNaphAcidWtPercent(old_bp, new_bp);
                }

                if (microNaphthenicAcidVIndex > -1)
                {
                    assay.MicroCuts[mwi, microNaphthenicAcidVIndex].ValueSI = molAssay.ComputeNaphAcidVolPercent(old_bp, new_bp);
                }

                // Saturates by volume is paraffins plus naphthenes from the volume array. With P =
                // 60 and N = 25 it gives 85.
                if (microSatVolIndex > -1)
                {
                    assay.MicroCuts[mwi, microSatVolIndex].ValueSI = PNAvol[0] + PNAvol[1];
                }

                // Saturates by weight uses the same sum on the weight PNA array, so it can differ
                // from the volume result.
                if (microSatWtIndex > -1)
                {
                    assay.MicroCuts[mwi, microSatWtIndex].ValueSI = PNAWt[0] + PNAWt[1];
                }

                if (microRefIndex > -1)
                {
                    // The refractive index is the only model call here that also takes the cut's
                    // mid boiling temperature in addition to the interval.
                    assay.MicroCuts[mwi, microRefIndex].ValueSI = molAssay.ComputeRefracIdx(old_bp, new_bp, mcMidBoilingTemp);
                }

                if (microNapVolIndex > -1)
                {
                    assay.MicroCuts[mwi, microNapVolIndex].ValueSI = molAssay.ComputeNaphthalVolPercent(old_bp, new_bp);
                }

                if (microNapWtIndex > -1)
                {
                    assay.MicroCuts[mwi, microNapWtIndex].ValueSI = molAssay.ComputeNaphthalWtPercent(old_bp, new_bp);
                }

                if (microNparVolIndex > -1)
                {
                    assay.MicroCuts[mwi, microNparVolIndex].ValueSI = molAssay.ComputeNParaffVolPercent(old_bp, new_bp);
                }

                if (microNparWtIndex > -1)
                {
                    assay.MicroCuts[mwi, microNparWtIndex].ValueSI = molAssay.ComputeNParaffWtPercent(old_bp, new_bp);
                }

                if (microIparVolIndex > -1)
                {
                    assay.MicroCuts[mwi, microIparVolIndex].ValueSI = molAssay.ComputeiParaffVolPercent(old_bp, new_bp);
                }

                if (microIparWtIndex > -1)
                {
                    assay.MicroCuts[mwi, microIparWtIndex].ValueSI = molAssay.ComputeiParaffWtPercent(old_bp, new_bp);
                }

                if (microWatsonKIndex > -1)
                {
                    // The Watson K column is filled from the model's ComputeUopK.
                    assay.MicroCuts[mwi, microWatsonKIndex].ValueSI = molAssay.ComputeUopK(old_bp, new_bp);
                }

                if (microHHVIndex > -1)
                {
                    assay.MicroCuts[mwi, microHHVIndex].ValueSI = molAssay.ComputeGrossHeatingValue(old_bp, new_bp);
                }

                if (microLHVIndex > -1)
                {
                    assay.MicroCuts[mwi, microLHVIndex].ValueSI = molAssay.ComputeNetHeatingValue(old_bp, new_bp);
                }

                if (microAromFactorIndex > -1)
                {
                    assay.MicroCuts[mwi, microAromFactorIndex].ValueSI = molAssay.ComputeAromaticityFactor(old_bp, new_bp);
                }

                // AromaticCarbon_Ca uses a false-flag lookup but is written outside the
                // AromaticRings gate below, so it is filled even when that list is empty.
                if (AromaticCarbon_CaIndex > -1)
                {
                    assay.MicroCuts[mwi, AromaticCarbon_CaIndex].ValueSI = molAssay.ComputeAromaticCarbon_Ca(old_bp, new_bp);
                }

                // microAnilineIndex is -1 when AnilinePoint input exists, so in that case the
                // model value is not written.
                if (microAnilineIndex > -1)
                {
                    assay.MicroCuts[mwi, microAnilineIndex].ValueSI = molAssay.ComputeAnilinePoint(old_bp, new_bp);
                }

                if (microAPIndex > -1)
                {
                    assay.MicroCuts[mwi, microAPIndex].ValueSI = molAssay.ComputeAnilineGravityProduct(old_bp, new_bp);
                }

                if (microDIIndex > -1)
                {
                    assay.MicroCuts[mwi, microDIIndex].ValueSI = molAssay.ComputeDieselIndex(old_bp, new_bp);
                }

                // Both lists are fetched again on every cut, and only whether they are empty
                // matters here: AromaticRings gates the whole structural block, and
                // NaphthenicCarbonNumber gates a smaller block nested inside it.
                int[] AromaticRings = MolModelSignal.AromaticRings();
                int[] NaphthenicCarbonNumber = MolModelSignal.NaphthenicCarbonNumber();
                if (AromaticRings.Any())
                {
                    if (MonoAromByWtIndex > -1)
                    {
                        // The mono-, di- and poly-aromatic totals are the only structural calls
                        // that pass true as a third argument. The ring-count and class breakdowns
                        // below take only the interval.
                        assay.MicroCuts[mwi, MonoAromByWtIndex].ValueSI = molAssay.ComputeMonoAromByWt(old_bp, new_bp, true);
                    }

                    if (DiAromByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, DiAromByWtIndex].ValueSI = molAssay.ComputeDiAromByWt(old_bp, new_bp, true);
                    }

                    if (PolyAromByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, PolyAromByWtIndex].ValueSI = molAssay.ComputePolyAromByWt(old_bp, new_bp, true);
                    }

                    // The aromatic ring-count fractions by weight follow, split into 1, 2, 3, 4
                    // and over-4 rings, each written only if its column exists.
                    if (Arom1RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Arom1RingByWtIndex].ValueSI = molAssay.ComputeArom1RingByWt(old_bp, new_bp);
                    }

                    if (Arom2RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Arom2RingByWtIndex].ValueSI = molAssay.ComputeArom2RingByWt(old_bp, new_bp);
                    }

                    if (Arom3RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Arom3RingByWtIndex].ValueSI = molAssay.ComputeArom3RingByWt(old_bp, new_bp);
                    }

                    if (Arom4RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Arom4RingByWtIndex].ValueSI = molAssay.ComputeArom4RingByWt(old_bp, new_bp);
                    }

                    if (AromOver4RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, AromOver4RingByWtIndex].ValueSI = molAssay.ComputeAromOver4RingByWt(old_bp, new_bp);
                    }

                    // The naphthene ring-count fractions use the same 1 to over-4 split as the
                    // aromatic ones.
                    if (Naphthenes1RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Naphthenes1RingByWtIndex].ValueSI = molAssay.ComputeNaphthenes1RingByWt(old_bp, new_bp);
                    }

                    if (Naphthenes2RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Naphthenes2RingByWtIndex].ValueSI = molAssay.ComputeNaphthenes2RingByWt(old_bp, new_bp);
                    }

                    if (Naphthenes3RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Naphthenes3RingByWtIndex].ValueSI = molAssay.ComputeNaphthenes3RingByWt(old_bp, new_bp);
                    }

                    if (Naphthenes4RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Naphthenes4RingByWtIndex].ValueSI = molAssay.ComputeNaphthenes4RingByWt(old_bp, new_bp);
                    }

                    if (NaphthenesOver4RingByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NaphthenesOver4RingByWtIndex].ValueSI = molAssay.ComputeNaphthenesOver4RingByWt(old_bp, new_bp);
                    }

                    // The hydroaromatic classes combine aromatic (A) and naphthenic (N) ring
                    // counts as their property names show. Each class maps one-to-one to a
                    // same-named model method.
                    if (HydroArom1A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom1A1NByWtIndex].ValueSI = molAssay.ComputeHydroArom1A1NByWt(old_bp, new_bp);
                    }

                    if (HydroArom1A2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom1A2NByWtIndex].ValueSI = molAssay.ComputeHydroArom1A2NByWt(old_bp, new_bp);
                    }

                    if (HydroArom1A3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom1A3NByWtIndex].ValueSI = molAssay.ComputeHydroArom1A3NByWt(old_bp, new_bp);
                    }

                    if (HydroAromNaphthalene1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroAromNaphthalene1NByWtIndex].ValueSI = molAssay.ComputeHydroAromNaphthalene1NByWt(old_bp, new_bp);
                    }

                    if (HydroAromFluoreneByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroAromFluoreneByWtIndex].ValueSI = molAssay.ComputeHydroAromFluoreneByWt(old_bp, new_bp);
                    }

                    if (HydroArom2A2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom2A2NByWtIndex].ValueSI = molAssay.ComputeHydroArom2A2NByWt(old_bp, new_bp);
                    }

                    if (HydroArom3A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom3A1NByWtIndex].ValueSI = molAssay.ComputeHydroArom3A1NByWt(old_bp, new_bp);
                    }

                    if (HydroArom1AOver3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom1AOver3NByWtIndex].ValueSI = molAssay.ComputeHydroArom1AOver3NByWt(old_bp, new_bp);
                    }

                    if (HydroArom2AOver2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom2AOver2NByWtIndex].ValueSI = molAssay.ComputeHydroArom2AOver2NByWt(old_bp, new_bp);
                    }

                    if (HydroArom3AOver1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroArom3AOver1NByWtIndex].ValueSI = molAssay.ComputeHydroArom3AOver1NByWt(old_bp, new_bp);
                    }

                    if (HydroAromOver3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, HydroAromOver3AByWtIndex].ValueSI = molAssay.ComputeHydroAromOver3AByWt(old_bp, new_bp);
                    }

                    // The neutral-nitrogen classes follow the same one-property-to-one-method
                    // pattern, keyed by the A/N ring combinations in their names.
                    if (NeutralNitrogenOnlyByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogenOnlyByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogenOnlyByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen1AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen1AByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen1AByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen2AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen2AByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen2AByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen3AByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen3AByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen1NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen1NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen2NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen2NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen3NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen3NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen1A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen1A1NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen1A1NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen2A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen2A1NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen2A1NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen1A2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen1A2NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen1A2NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen2AOver1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen2AOver1NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen2AOver1NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen1AOver2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen1AOver2NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen1AOver2NByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogenOver3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogenOver3AByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogenOver3AByWt(old_bp, new_bp);
                    }

                    if (NeutralNitrogen0AOver3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, NeutralNitrogen0AOver3NByWtIndex].ValueSI = molAssay.ComputeNeutralNitrogen0AOver3NByWt(old_bp, new_bp);
                    }

                    // The basic-nitrogen ring classes use the same pattern as the neutral-nitrogen
                    // ones above.
                    if (BasicNitrogenRingOnlyByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRingOnlyByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRingOnlyByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing1NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing1NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing1AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing1AByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing1AByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing1A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing1A1NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing1A1NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing2AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing2AByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing2AByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing2NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing2NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing2A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing2A1NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing2A1NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing1A2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing1A2NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing1A2NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing3AByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing3AByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing3NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing3NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing2AOver1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing2AOver1NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing2AOver1NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing1AOver2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing1AOver2NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing1AOver2NByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRingOver3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRingOver3AByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRingOver3AByWt(old_bp, new_bp);
                    }

                    if (BasicNitrogenRing0AOver3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, BasicNitrogenRing0AOver3NByWtIndex].ValueSI = molAssay.ComputeBasicNitrogenRing0AOver3NByWt(old_bp, new_bp);
                    }

                    // The thiophene classes complete the structural breakdown, again one column
                    // per model method.
                    if (ThiophenesOnlyByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, ThiophenesOnlyByWtIndex].ValueSI = molAssay.ComputeThiophenesOnlyByWt(old_bp, new_bp);
                    }

                    if (Thiophenes1AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes1AByWtIndex].ValueSI = molAssay.ComputeThiophenes1AByWt(old_bp, new_bp);
                    }

                    if (Thiophenes1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes1NByWtIndex].ValueSI = molAssay.ComputeThiophenes1NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes1A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes1A1NByWtIndex].ValueSI = molAssay.ComputeThiophenes1A1NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes2AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes2AByWtIndex].ValueSI = molAssay.ComputeThiophenes2AByWt(old_bp, new_bp);
                    }

                    if (Thiophenes2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes2NByWtIndex].ValueSI = molAssay.ComputeThiophenes2NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes2A1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes2A1NByWtIndex].ValueSI = molAssay.ComputeThiophenes2A1NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes1A2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes1A2NByWtIndex].ValueSI = molAssay.ComputeThiophenes1A2NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes3AByWtIndex].ValueSI = molAssay.ComputeThiophenes3AByWt(old_bp, new_bp);
                    }

                    if (Thiophenes3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes3NByWtIndex].ValueSI = molAssay.ComputeThiophenes3NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes1AOver2NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes1AOver2NByWtIndex].ValueSI = molAssay.ComputeThiophenes1AOver2NByWt(old_bp, new_bp);
                    }

                    if (Thiophenes2AOver1NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes2AOver1NByWtIndex].ValueSI = molAssay.ComputeThiophenes2AOver1NByWt(old_bp, new_bp);
                    }

                    if (ThiophenesOver3AByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, ThiophenesOver3AByWtIndex].ValueSI = molAssay.ComputeThiophenesOver3AByWt(old_bp, new_bp);
                    }

                    if (Thiophenes0AOver3NByWtIndex > -1)
                    {
                        assay.MicroCuts[mwi, Thiophenes0AOver3NByWtIndex].ValueSI = molAssay.ComputeThiophenes0AOver3NByWt(old_bp, new_bp);
                    }

                    // Naphthenic carbon, the Bureau of Mines correlation index and
                    // TotalAcidNumberByVol are written only when both lists are non-empty, because
                    // this block is nested inside the AromaticRings gate.
                    if (NaphthenicCarbonNumber.Any())
                    {
                        if (NaphthenicCarbon_CnIndex > -1)
                        {
                            assay.MicroCuts[mwi, NaphthenicCarbon_CnIndex].ValueSI = molAssay.ComputeNaphthenicCarbon_Cn(old_bp, new_bp);
                        }

                        if (BMCorrelationIndex > -1)
                        {
                            assay.MicroCuts[mwi, BMCorrelationIndex].ValueSI = molAssay.ComputeBureauMinesCorrelationIndex(old_bp, new_bp);
                        }

                        if (microTBNByVolIndex > -1)
                        {
                            assay.MicroCuts[mwi, microTBNByVolIndex].ValueSI = molAssay.ComputeTotalAcidNumberByVol(old_bp, new_bp);
                        }
                    }

                    //get/calculate a value for NMR properties
                    if (C13NMRTotalParaffinicCarbon_Cpt > -1)
                    {
                        // The C13 NMR carbon-type values are gated only by AromaticRings, not by
                        // NaphthenicCarbonNumber.
                        assay.MicroCuts[mwi, C13NMRTotalParaffinicCarbon_Cpt].ValueSI = molAssay.ComputeC13NMRTotalParaffinicCarbon_Ctp(old_bp, new_bp);
                    }

                    if (C13NMRNParaffinicCarbon_Cnp > -1)
                    {
                        assay.MicroCuts[mwi, C13NMRNParaffinicCarbon_Cnp].ValueSI = molAssay.ComputeC13NMRNParaffinicCarbon_Cnp(old_bp, new_bp);
                    }

                    if (C13NMRIsoparaffinicCarbon_Cip > -1)
                    {
                        assay.MicroCuts[mwi, C13NMRIsoparaffinicCarbon_Cip].ValueSI = molAssay.ComputeC13NMRIsoparaffinicCarbon_Cip(old_bp, new_bp);
                    }

                    if (C13NMRNaphthenicCarbon_Cn > -1)
                    {
                        assay.MicroCuts[mwi, C13NMRNaphthenicCarbon_Cn].ValueSI = molAssay.ComputeC13NMRNaphthenicCarbon_Cn(old_bp, new_bp);
                    }

                    if (C13NMRAromaticCarbon_Ca > -1)
                    {
                        assay.MicroCuts[mwi, C13NMRAromaticCarbon_Ca].ValueSI = molAssay.ComputeC13NMRAromaticCarbon_Ca(old_bp, new_bp);
                    }
                }

                // Moving the lower boundary here, after all writes for the cut, keeps every
                // property of row mwi on the same interval.
                old_bp = new_bp;
            }

            // The viscosity pass runs after all other properties. It reuses the boundary walk and
            // writes one micro-cut column per temperature.
            if (useMolVisc)
            {
                //determine which viscosity temperature need to be calculated
                List<double> MolViscTempList = new List<double>();
                // Temperatures are gathered from the merged raw data. Only KinematicViscosity
                // instances whose parameter is a plain value are used, and their parameter holds
                // the temperature.
                var mvProperties = assay.MergedRawData.Properties.PropertyInstancesForProperty("KinematicViscosity");
                foreach (var mv in mvProperties)
                {
                    if (mv.Parameter.VType != AfamValueType.Value)
                        continue;
                    double curTemp = mv.Parameter.ValueSI;
                    bool IsTempExist = false;
                    // Duplicates are removed by exact equality, so temperatures that differ by any
                    // amount are each kept.
                    for (int i = 0; i < MolViscTempList.Count; i++)
                        if (MolViscTempList[i] == curTemp)
                            IsTempExist = true;
                    if (!IsTempExist)
                        MolViscTempList.Add(curTemp);
                }
                // At least two temperatures are always used. With no input viscosity, both default
                // temperatures are calculated.
                if (MolViscTempList.Count == 0) //no viscosity
                {
                    MolViscTempList.Add(37.77777777777778); //default temperatures to calculate, 100F and 210F
                    MolViscTempList.Add(98.88888888888889);
                }
                else if (MolViscTempList.Count == 1)
                {
                    // With exactly one input temperature, the default farther from it is added.
                    // The threshold is halfway between the two defaults. For example, an input at
                    // 50 °C is at or below the threshold and gets 98.89 °C added, while one at 80
                    // °C gets 37.78 °C. With two or more input temperatures, nothing is added.
                    if (MolViscTempList[0] > 68.33333333333333)
                        MolViscTempList.Add(37.77777777777778);
                    else
                        MolViscTempList.Add(98.88888888888889);
                }

                foreach (var curTemp in MolViscTempList)
                {
                    // The existing micro-cut viscosity columns are searched for one whose
                    // temperature matches within AFAMPreDefineValue.Tol. If several match, the
                    // last one checked is used.
                    var properties = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                    IAfamPropertyInstance visc = null;
                    if (properties.Any())
                    {
                        foreach (var prop in properties)
                        {
                            if (Math.Abs(prop.Parameter.ValueSI - curTemp) < AFAMPreDefineValue.Tol)
                                visc = prop;
                        }
                    }
                    // A new viscosity column is created only when none matches. Its temperature is
                    // then set to the exact requested value either way.
                    if (visc == null)
                        visc = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                    visc.Parameter.ValueSI = curTemp;
                    // The column index is looked up after a possible creation so that the new
                    // column is found too.
                    int viscIndex = assay.MicroCuts.Properties.IndexOf(visc);

                    // The boundary walk restarts at IBP for every temperature and must match the
                    // earlier passes so that each row refers to the same cut.
                    old_bp = IBP;
                    for (int ic = 0; ic < nmccount; ic++)
                    {
                        new_bp = bt[ic];
                        if (ic == nmccount - 1)
                            new_bp = FBP;
                        double cutKVisc;
                        // MolModelOption.ViscosityIndexCalculation chooses the mixing-based
                        // kinematic viscosity over the plain model calculation. Both get the cut
                        // interval and the current temperature.
                        if (MolModelOption.ViscosityIndexCalculation)
                            cutKVisc = molAssay.ComputeKinMixVisc(old_bp, new_bp, curTemp, null);
                        else
                            cutKVisc = molAssay.ComputeKinVisc(old_bp, new_bp, curTemp, null);
                        // The stored value is ln(ln(v + 0.8)), not the viscosity itself. For v =
                        // 10 this gives ln(10.8) ≈ 2.380, then ln(2.380) ≈ 0.867.
                        double cutlnlnKVisc = Math.Log(cutKVisc + 0.8);
                        // The inner result is clamped to at least COMPTOL before the outer
                        // logarithm is taken. A small or negative inner value, such as when v +
                        // 0.8 is 1 or less, therefore never reaches Math.Log.
                        cutlnlnKVisc = Math.Log(Math.Max(cutlnlnKVisc, COMPTOL));
                        // A newly created column may have no cell yet for this cut. In that case
                        // the cell is created and marked as a plain value before the number is
                        // stored; otherwise the existing cell is overwritten.
                        if (assay.MicroCuts[ic, viscIndex] == null)
                        {
                            var prop = assay.MicroCuts.CreateAt(ic, viscIndex);
                            prop.VType = AfamValueType.Value;
                            prop.ValueSI = cutlnlnKVisc;
                        }
                        else
                            assay.MicroCuts[ic, viscIndex].ValueSI = cutlnlnKVisc;
                        // The boundary advances only after the cell is written, keeping each
                        // viscosity value on the interval used for the other properties in that
                        // row.
                        old_bp = new_bp;
                    }
                }
            }
        }
    }
}

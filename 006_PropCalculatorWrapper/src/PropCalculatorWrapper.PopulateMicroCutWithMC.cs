/*
 * These PropCalculatorWrapper methods fill assay data in four ways: they add a mass-balance
 * "virtual" cut, gather light-end components by boiling point or by name, read a GC density, and
 * fill micro-cut sub-class and elemental properties. Several methods read components from the
 * shared _compTable, and missing values are marked with FEMPTY. PopulateMicroCutWithMC first
 * resolves a property index for each target name through CreateMicroCutPropIdx. It then steps
 * through the micro-cut temperature windows, writing each computed value at the cut and property
 * index given.
 */
using System;
using BelneLia.TorroRex.Infrastructure;
using System.Linq;
using System.Collections.Generic;



namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Builds a residual cut from the gap between the whole-crude composition and the summed
        /// compositions of the typed cuts. The dictionaries and lists passed in are changed in
        /// place: a new cut, its yields and a rebuilt sortList are added. Returns true when any
        /// component has a weight residual above 1e-9, even if no virtual cut ends up being added.
        /// </summary>
        private bool addCutforMassBal(IAfamAssay assay, IAfamUnitTable unitTable, int wholecrudeindex, Dictionary<int, int> cutType,
             Dictionary<int, double[]> Cut_CompositionValue, Dictionary<int, double[]> Cut_CompositionValueVol,
                               Dictionary<int, double[]> Cut_CompositionValueMol,
             Dictionary<int, double> Cut_LowTemp, Dictionary<int, double> Cut_UpperTemp, List<double> yieldcuti_wt, List<double> yieldcuti_vol, List<double> yieldcuti_mol, List<string> InputCompNameList, List<double> pure_BP, List<int> sortList)
        {
            // Only the weight residual decides this flag; the volume and mole residuals just ride
            // along.
            bool bmassBal_update = false;
            // numComps sets the width of every composition row. Each loop indexes Cut_* by j from
            // 0 to numCuts-1, so the keys are taken to be that dense range.
            int numComps = InputCompNameList.Count;
            int numCuts = Cut_CompositionValue.Count;

            double[] composition_diff_wt = new double[numComps];
            double[] composition_diff_vol = new double[numComps];
            double[] composition_diff_mol = new double[numComps];

            double[] composition_virtual_wt = new double[numComps];
            double[] composition_virtual_vol = new double[numComps];
            double[] composition_virtual_mol = new double[numComps];

            // Sums each component over the typed cuts, skipping FEMPTY entries. A component with
            // no usable entry in any cut stays FEMPTY rather than 0, so the residual step can tell
            // "no data" from "zero".
            for (int i = 0; i < numComps; i++)
            {
                bool bhaveValue = false;
                composition_diff_wt[i] = 0;
                composition_diff_vol[i] = 0;
                composition_diff_mol[i] = 0;
                for (int j = 0; j < numCuts; j++)
                {
                    // Cuts with type 0 are excluded from the sum, from the temperature span and
                    // from the sort below.
                    if (cutType[j] == 0)
                        continue;

                    // Only the weight value is checked for FEMPTY; the matching volume and mole
                    // values are added without a check.
                    if (Cut_CompositionValue[j][i] == FEMPTY)
                        continue;

                    bhaveValue = true;
                    composition_diff_wt[i] += Cut_CompositionValue[j][i];
                    composition_diff_vol[i] += Cut_CompositionValueVol[j][i];
                    composition_diff_mol[i] += Cut_CompositionValueMol[j][i];

                }
                if (bhaveValue == false)
                {
                    composition_diff_wt[i] = FEMPTY;
                    composition_diff_vol[i] = FEMPTY;
                    composition_diff_mol[i] = FEMPTY;
                }
            }

            // Residual = whole crude minus the sum over the typed cuts. For example, whole crude
            // 10 wt with cuts holding 3 and 5 gives 2, which is above 1e-9, so the flag is set. If
            // either side is FEMPTY the weight residual stays FEMPTY, and the volume and mole
            // entries keep the array default of 0.
            for (int i = 0; i < numComps; i++)
            {
                composition_virtual_wt[i] = FEMPTY;
                if (Cut_CompositionValue[wholecrudeindex][i] != FEMPTY && composition_diff_wt[i] != FEMPTY)
                {
                    composition_virtual_wt[i] = Cut_CompositionValue[wholecrudeindex][i] - composition_diff_wt[i];
                    composition_virtual_vol[i] = Cut_CompositionValueVol[wholecrudeindex][i] - composition_diff_vol[i];
                    composition_virtual_mol[i] = Cut_CompositionValueMol[wholecrudeindex][i] - composition_diff_mol[i];
                    // The 1e-9 threshold ignores rounding noise and negative residuals, so
                    // over-accounted components never trigger a virtual cut.
                    if (composition_virtual_wt[i] > 1e-9)
                        bmassBal_update = true;
                }

            }

            // Finds the lowest lower temperature over the typed cuts. The virtual cut fills the
            // span from absolute zero up to that point.
            if (bmassBal_update)
            {
                //calculate lowest TBP lower cut and higher TBP upper cut
                double lowerstart = FEMPTY;
                double higherend = FEMPTY;
                for (int j = 0; j < numCuts; j++)
                {
                    if (cutType[j] == 0)
                        continue;

                    // The first typed cut seeds both bounds; after that, Math.Min and Math.Max
                    // widen them.
                    if (lowerstart == FEMPTY)
                    {
                        lowerstart = Cut_LowTemp[j];
                        higherend = Cut_UpperTemp[j];
                    }
                    else
                    {
                        lowerstart = Math.Min(lowerstart, Cut_LowTemp[j]);
                        higherend = Math.Max(higherend, Cut_UpperTemp[j]);
                    }
                }

                // -273.15 °C is absolute zero. A virtual cut is added only when the typed cuts
                // start above it, so an existing cut down to absolute zero stops a second one.
                if (lowerstart > -273.15)  //add a virtual cut
                {

                    double lowerVirtual = -273.15;
                    double upperVirtual = (lowerstart);
                    // The new cut takes key numCuts, the next free index. Dictionary.Add throws if
                    // that key is already present, so the keys must be exactly 0..numCuts-1 on
                    // entry. cutType 1 makes the later loops treat it as a real cut.
                    Cut_LowTemp.Add(numCuts, lowerVirtual);
                    Cut_UpperTemp.Add(numCuts, upperVirtual);
                    Cut_CompositionValue.Add(numCuts, composition_virtual_wt);
                    Cut_CompositionValueVol.Add(numCuts, composition_virtual_vol);
                    Cut_CompositionValueMol.Add(numCuts, composition_virtual_mol);
                    cutType.Add(numCuts, 1);

                    // A cut description with the same temperature bounds is created on the assay
                    // so its yields can be recomputed from the assay's own curves. The null unit
                    // argument is passed through to SetValueInUnits.
                    IAfamCutDescription cutvirtual = assay.CreateCut();
                    cutvirtual.Name = "virtual";
                    cutvirtual.LowerTemperature.SetValueInUnits(lowerVirtual, null);
                    cutvirtual.UpperTemperature.SetValueInUnits(upperVirtual, null);

                    // Each yield basis (weight, volume, mole) is recut separately over the same
                    // virtual cut, each with its own property instance.
                    IAfamPropertyInstance x = assay.CreatePropertyInstance("CutYieldByWt");
                    double yieldVirtual_wt = ReCutProperty(assay, x, cutvirtual);
                    
                    x = assay.CreatePropertyInstance("CutYieldByVol");
                    double yieldVirtual_vol = ReCutProperty(assay, x, cutvirtual);

                    x = assay.CreatePropertyInstance("CutYieldByMol");
                    double yieldVirtual_mol = ReCutProperty(assay, x, cutvirtual);

                    // The yields are appended, so the yield lists must already be in the same
                    // index order as the cut keys for the new entry to line up with key numCuts.
                    yieldcuti_wt.Add(yieldVirtual_wt);
                    yieldcuti_vol.Add(yieldVirtual_vol);
                    yieldcuti_mol.Add(yieldVirtual_mol);

                    // sortList is cleared and rebuilt as typed cut indices in ascending order of
                    // lower temperature. The call to sortList.Contains below needs a non-null
                    // list.
                    if (sortList!=null) sortList.Clear();
                    // Selection sort: each pass over a typed cut takes the smallest lower
                    // temperature not yet in sortList. For example, lower temperatures {0:50,
                    // 1:20, 2:-273.15} give 2, 1, 0.
                    for (int i=0;i< Cut_LowTemp.Count;i++)
                    {
                        if (cutType[i] == 0)
                            continue;

                        double findMIN = FEMPTY;
                        int locMin = -1;
                        for (int j = 0; j < Cut_LowTemp.Count; j++)
                        {
                            if (cutType[j] == 0)
                                continue;

                            if (sortList.Contains(j))
                                continue;

                            if(findMIN == FEMPTY)
                            {
                                findMIN = Cut_LowTemp[j];
                                locMin = j;
                            }
                            else
                            {
                                // The strict < keeps the lower index when two cuts share a lower
                                // temperature.
                                if(Cut_LowTemp[j]<findMIN)
                                {
                                    findMIN = Cut_LowTemp[j];
                                    locMin = j;
                                }
                            }
                        }
                        sortList.Add(locMin);
                    }
                    // The whole-crude index, when given, is placed after all sorted cuts.
                    if(wholecrudeindex!=-1) sortList.Add(wholecrudeindex);
                }
            }

            return bmassBal_update;
        }
        /// <summary>
        /// Collects the non-null components whose boiling point is set and lies strictly between
        /// Tb_LLimit and Tb_ULimit. Names and boiling points are put in matching positions of the
        /// two cleared lists, and the return value is their count.
        /// </summary>
        public int SortlightEndCompByTb(List<String> lendComp, List<double> lendbp, double Tb_ULimit, double Tb_LLimit)
        {
            int compCount = Enumerable.Count(_compTable.Components);
            lendComp.Clear();
            lendbp.Clear();
            int cut = 0;
            var array = _compTable.Components.ToArray();

            for (int i = 0; i < compCount; i++)
            {
                IAfamComponent comp = array[i];
                if (comp == null)
                    continue;

                double TBPEFinal = FEMPTY;

                // A VType of 0 marks an unset boiling point; such components are skipped instead
                // of being compared as FEMPTY.
                if (comp.BoilingPoint.VType != 0)
                {
                    TBPEFinal = comp.BoilingPoint.ValueSI;
                    // Both bounds are exclusive: a component exactly at either limit is left out.
                    if ((TBPEFinal > Tb_LLimit && TBPEFinal < Tb_ULimit))
                    {
                        lendComp.Add(comp.Name);
                        lendbp.Add(TBPEFinal);
                        cut++;
                    }
                    else
                        continue;
                }
                else
                    continue;

            }
            return cut;
        }

        /// <summary>
        /// Fills the caller's native arrays at position i with data for the component named
        /// lendComp[i]. Each pointer must address at least numlend elements, and lendComp must hold
        /// at least numlend names. A name with no matching component leaves its slot i unwritten in
        /// every array.
        /// </summary>
        public unsafe void SortlightEndCompByName(List<String> lendComp, double* std, double* bp,
            double* mw, double* tc, double* pc, double* vc, double* w, double* wsrk, double* ThetaA, double* ThetaB, double* vchar, int* idx, int numlend)
        {
            int compCount = Enumerable.Count(_compTable.Components);
            IAfamComponent[] array = Enumerable.ToArray(_compTable.Components);
            for (int i = 0; i < numlend; i++)
            {
                // Every name gets a linear scan over all components, so the cost grows with
                // numlend times the component count.
                for (int j = 0; j < compCount; j++)
                {
                    IAfamComponent comp = array[j];
                    if (comp == null)
                        continue;

                    // The name match uses string.Equals, which is ordinal and case-sensitive. The
                    // break at the end stops at the first match, so a duplicate name later in the
                    // table is never used.
                    if (comp.Name.Equals(lendComp[i]))
                    {
                        double compbptemp = comp.BoilingPoint.ValueSI;
                        // The boiling point has no VType check, and 273.15 is added to turn the
                        // Celsius value into Kelvin.
                        bp[i] = compbptemp + 273.15;
                        idx[i] = comp.HysysID;
                        IAfamPropertyValue prop = comp.GetPropertyByName("StdLiquidDensity");
                        // Each property follows one pattern: its SI value when VType is non-zero,
                        // else FEMPTY, so the caller can tell absent data per component.
                        if (prop.VType != 0)
                        {
                            std[i] = prop.ValueSI;
                        }
                        else
                        {
                            std[i] = FEMPTY;
                        }
                        prop = comp.GetPropertyByName("MolecularWeight");
                        if (prop.VType != 0)
                            mw[i] = prop.ValueSI;
                        else
                            mw[i] = FEMPTY;
                        prop = comp.GetPropertyByName("CriticalTemperature");
                        // The critical temperature is shifted to Kelvin like the boiling point.
                        // The other properties are copied as read.
                        if (prop.VType != 0)
                            tc[i] = prop.ValueSI + 273.15;
                        else
                            tc[i] = FEMPTY;
                        prop = comp.GetPropertyByName("CriticalPressure");
                        if (prop.VType != 0)
                            pc[i] = prop.ValueSI;
                        else
                            pc[i] = FEMPTY;
                        prop = comp.GetPropertyByName("CriticalVolume");
                        if (prop.VType != 0)
                        {
                            vc[i] = prop.ValueSI;
                        }
                        else
                        {
                            vc[i] = FEMPTY;
                        }
                        prop = comp.GetPropertyByName("Accentricity");
                        if (prop.VType != 0)
                            w[i] = prop.ValueSI;
                        else
                            w[i] = FEMPTY;
                        prop = comp.GetPropertyByName("OmegaSRK");
                        if (prop.VType != 0)
                        {
                            wsrk[i] = prop.ValueSI;
                        }
                        else
                        {
                            wsrk[i] = FEMPTY;
                        }

                        prop = comp.GetPropertyByName("CharacteristicVolume");
                        if (prop.VType != 0)
                        {
                            vchar[i] = prop.ValueSI;
                        }
                        else
                        {
                            vchar[i] = FEMPTY;
                        }

                        prop = comp.GetPropertyByName("ThetaA");
                        if (prop.VType != 0)
                            ThetaA[i] = prop.ValueSI;
                        else
                            ThetaA[i] = FEMPTY;
                        prop = comp.GetPropertyByName("ThetaB");
                        if (prop.VType != 0)
                            ThetaB[i] = prop.ValueSI;
                        else
                            ThetaB[i] = FEMPTY;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every component with a set boiling point strictly below Tb_ULimit and fills
        /// thirteen parallel lists. All lists get one entry per selected component, so index k
        /// refers to the same component in each, and the return value equals their common length.
        /// Unlike the pointer version, temperatures here are kept as read, with no 273.15 shift.
        /// </summary>
        private int SortlightEndCompByTb(List<String> lendComp, List<double> lendstd,
                                      List<double> lendbp, List<double> lendmw,
                                      List<double> lendtc, List<double> lendpc,
                                      List<double> lendvc, List<double> lendw,
                                      List<double> lendwsrk, List<double> lendThetaA,
                                      List<double> lendThetaB, List<double> lendvchar,
                                      List<int> lendidx, double Tb_ULimit)
        {
            //overloaded one with Tb limit
            int compCount = Enumerable.Count(_compTable.Components);
            // All output lists are cleared first, so they start empty and stay aligned even when
            // the caller reuses them.
            lendComp.Clear();
            lendstd.Clear();
            lendbp.Clear();
            lendmw.Clear();
            lendtc.Clear();
            lendpc.Clear();
            lendvc.Clear();
            lendw.Clear();
            lendwsrk.Clear();
            lendThetaA.Clear();
            lendThetaB.Clear();
            lendvchar.Clear();
            lendidx.Clear();
            int cut = 0;

            var array = _compTable.Components.ToArray();

            for (int i = 0; i < compCount; i++)
            {
                IAfamComponent comp = array[i];
                if (comp == null)
                    continue;

                double TBPEFinal = FEMPTY;

                // Components with an unset boiling point or one at or above Tb_ULimit add nothing
                // to any list.
                if (comp.BoilingPoint.VType != 0)
                {
                    TBPEFinal = comp.BoilingPoint.ValueSI;
                    if ((TBPEFinal < Tb_ULimit))
                    {
                        lendComp.Add(comp.Name);
                        lendbp.Add(TBPEFinal);
                        lendidx.Add(comp.HysysID);
                        // Each missing property is stored as FEMPTY instead of being skipped;
                        // skipping would shift later entries out of line with lendComp.
                        IAfamPropertyValue prop = comp.GetPropertyByName("StdLiquidDensity");
                        if (prop.VType != 0)
                        {
                            lendstd.Add(prop.ValueSI);
                        }
                        else
                        {
                            lendstd.Add(FEMPTY);
                        }
                        prop = comp.GetPropertyByName("MolecularWeight");
                        if (prop.VType != 0)
                            lendmw.Add(prop.ValueSI);
                        else
                            lendmw.Add(FEMPTY);
                        prop = comp.GetPropertyByName("CriticalTemperature");
                        if (prop.VType != 0)
                            lendtc.Add(prop.ValueSI);
                        else
                            lendtc.Add(FEMPTY);
                        prop = comp.GetPropertyByName("CriticalPressure");
                        if (prop.VType != 0)
                            lendpc.Add(prop.ValueSI);
                        else
                            lendpc.Add(FEMPTY);
                        prop = comp.GetPropertyByName("CriticalVolume");
                        if (prop.VType != 0)
                        {
                            lendvc.Add(prop.ValueSI);
                        }
                        else
                        {
                            lendvc.Add(FEMPTY);
                        }
                        prop = comp.GetPropertyByName("Accentricity");
                        if (prop.VType != 0)
                            lendw.Add(prop.ValueSI);
                        else
                            lendw.Add(FEMPTY);
                        prop = comp.GetPropertyByName("OmegaSRK");
                        if (prop.VType != 0)
                        {
                            lendwsrk.Add(prop.ValueSI);
                        }
                        else
                        {
                            lendwsrk.Add(FEMPTY);
                        }

                        prop = comp.GetPropertyByName("CharacteristicVolume");
                        if (prop.VType != 0)
                        {
                            lendvchar.Add(prop.ValueSI);
                        }
                        else
                        {
                            lendvchar.Add(FEMPTY);
                        }

                        prop = comp.GetPropertyByName("ThetaA");
                        if (prop.VType != 0)
                            lendThetaA.Add(prop.ValueSI);
                        else
                            lendThetaA.Add(FEMPTY);
                        prop = comp.GetPropertyByName("ThetaB");
                        if (prop.VType != 0)
                            lendThetaB.Add(prop.ValueSI);
                        else
                            lendThetaB.Add(FEMPTY);


                        // cut counts the selected components and so matches the length of every
                        // list.
                        cut++;
                    }
                    else
                        continue;
                }
                else
                    continue;

            }
            return cut;
        }

        private bool SortlightEndComp(IAfamAssay assay, List<String> lendComp,
                                      List<double> lendx, List<double> lendbp)
        {
            //hard coded to 36C
            double TBPSUL = 36;
            // Fills lendComp and lendbp with the non-null components whose set boiling point is
            // strictly below 36. It returns true in every case.
            int compCount = Enumerable.Count(_compTable.Components);
            lendComp.Clear();
            lendx.Clear();
            lendbp.Clear();
            IAfamComponent[] array = Enumerable.ToArray(_compTable.Components);
            for (int i = 0; i < compCount; i++)
            {
                IAfamComponent comp = array[i];
                if (comp == null)
                    continue;

                double TBPEFinal = FEMPTY;

                if (comp.BoilingPoint.VType != 0)
                {
                    TBPEFinal = comp.BoilingPoint.ValueSI;
                    if ((TBPEFinal < TBPSUL))
                    {
                        lendComp.Add(comp.Name);
                        lendbp.Add(TBPEFinal);
                    }
                    else
                        continue;
                }
                else
                    continue;

            }
            return true;
        }

        /// <summary>
        /// Reads the density from the user input on the assay. Returns false, with outdensity1st
        /// left at -1, when the assay has no component data or when GetUserInput gives a negative
        /// or NaN density.
        /// </summary>
        private bool getGCdensity(IAfamAssay assay, out double outdensity1st)
        {
            outdensity1st = -1;
            IAfamPropertiesForCutsTable compdata = assay.ComponentData;
            // This check runs before GetUserInput, so an assay without component data never
            // reaches it.
            if (compdata == null)
                return false;
            // These dictionaries and the list only receive GetUserInput's outputs; the density is
            // the only result used.
            Dictionary<string, double> _cutYield = new Dictionary<string, double>();
            Dictionary<string, double> _LV40 = new Dictionary<string, double>();
            Dictionary<string, double> _HV40 = new Dictionary<string, double>();
            List<string> _compNameList = new List<string>();

            double outdensity;
            GetUserInput(assay, _compTable, _cutYield, _LV40, _HV40, _unitTable, _compNameList, out outdensity
                         , null, null, null);
            // A negative value or NaN counts as "no density", so only a usable value is copied
            // into outdensity1st.
            if (outdensity < 0 || double.IsNaN(outdensity))
            {
                return false;
            }
            else
                outdensity1st = outdensity;

            return true;

        }


        /// <summary>
        /// Writes computed sub-class and elemental property values into every micro cut of the
        /// assay. Returns false without writing anything while the assay is still on its initial
        /// profile. In every other case it returns true.
        /// </summary>
        private bool PopulateMicroCutWithMC(IAfamAssay assay)
        {
            bool bRes = true;
            // The profile is looked up before the MolModelAssay is built, and the new object is
            // checked for an "Initial profile" name just after.
            FindProfforAssay(assay);
            var assayDesc = assay.Description;

            var myAssay = new MolModelAssay(assay, this, assayDesc.Region, assayDesc.Country, assayDesc.Well, assay.Name);
            if (myAssay.profName.Contains("Initial profile"))
                return false; //not saved to any profile yet
            // Kept in _myMolModelAssay only after the profile check passes, so an assay still on
            // its initial profile does not replace the stored model.
            _myMolModelAssay = myAssay;

            #region CreateMicroCutProperty
            // Each entry is a micro-cut property index, or -1 when CreateMicroCutPropIdx found
            // input data for that property.
            int[] idx = new int[MCRefSYSProp.Count()]; //refinery streamnet props
            for (int i = 0; i < MCRefSYSProp.Count(); i++)
            {
                idx[i] = CreateMicroCutPropIdx(assay, MCRefSYSProp[i], true);
            }
            int[] ele = new int[MCElementalProp.Count()]; //elemental props
            for (int i = 0; i < MCElementalProp.Count(); i++)
            {
                ele[i] = CreateMicroCutPropIdx(assay, MCElementalProp[i], true);
            }

            // Micro-cut upper temperatures are read in °C, so the windows below use Celsius
            // bounds.
            IAfamUnitValue uTEMP = _unitTable.FindDimension("Temperature").FindValue("C");
            List<double> MCcutTempList = new List<double>();

            foreach (IAfamCutDescription c in assay.MicroCuts.Cuts.Cuts)
                MCcutTempList.Add(c.UpperTemperature.GetValueInUnits(uTEMP));

            //PIANO properties
            string[] PropNameSplitByM0N = new string[] { "nParaffinsByWt", "isoParaffinsByWt"};
            // Each group pairs a parent class, named later in GetSubClassPropertyValuesWithMC,
            // with the sub-class property names it is split into. The matching Idx array keeps the
            // target index of each name, in the same order.
            int[] PropNameSplitByM0NIdx = new int[PropNameSplitByM0N.Count()];
            for (int j = 0; j < PropNameSplitByM0N.Count(); j++)
            {
                PropNameSplitByM0NIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByM0N[j], true);
            }

            string[] PropNameSplitByM0NVol = new string[] { "nParaffinsByVol", "isoParaffinsByVol"};
            int[] PropNameSplitByM0NIdxVol = new int[PropNameSplitByM0NVol.Count()];
            for (int j = 0; j < PropNameSplitByM0NVol.Count(); j++)
            {
                PropNameSplitByM0NIdxVol[j] = CreateMicroCutPropIdx(assay, PropNameSplitByM0NVol[j], true);
            }

            string[] PropNameSplitByN_naphthene = new string[] { "Naphthenes-1RingByWt", "Naphthenes-2RingByWt",
                "Naphthenes-3RingByWt", "Naphthenes-4RingByWt", "Naphthenes-4+RingByWt"};
            int[] PropNameSplitByN_naphtheneIdx = new int[PropNameSplitByN_naphthene.Count()];
            for (int j = 0; j < PropNameSplitByN_naphthene.Count(); j++)
            {
                PropNameSplitByN_naphtheneIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_naphthene[j], true);
            }

            //aromatic ring analysis
            string[] PropNameSplitByN_arom = new string[] { "MonoAromByWt", "DiAromByWt", "TriAromByWt", "PolyAromByWt" };
            int[] PropNameSplitByN_aromIdx = new int[PropNameSplitByN_arom.Count()];
            for (int j = 0; j < PropNameSplitByN_arom.Count(); j++)
            {
                PropNameSplitByN_aromIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_arom[j], true);
            }

            string[] PropNameSplitByN_aromVol = new string[] { "MonoAromByVol", "DiAromByVol", "TriAromByVol", "PolyAromByVol" };
            int[] PropNameSplitByN_aromIdxVol = new int[PropNameSplitByN_aromVol.Count()];
            for (int j = 0; j < PropNameSplitByN_aromVol.Count(); j++)
            {
                PropNameSplitByN_aromIdxVol[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_aromVol[j], true);
            }

            string[] PropNameSplitByN_mono = new string[] {"Arom-1RingByWt", "HydroArom-FluoreneByWt", "HydroArom-1A1NByWt",
                                                                            "HydroArom-1A2NByWt", "HydroArom-1A3NByWt", "HydroArom-1A3+NByWt",
                                                                            "NeutralNitrogen-0A0NByWt", "NeutralNitrogen-1NByWt", "NeutralNitrogen-2NByWt", "NeutralNitrogen-3NByWt",
                                                                            "NeutralNitrogen-0A3+NByWt",
                                                                            "BasicNitrogenRing-0A0NByWt", "BasicNitrogenRing-1NByWt", "BasicNitrogenRing-2NByWt", "BasicNitrogenRing-3NByWt",
                                                                            "BasicNitrogenRing-0A3+NByWt",

                                                                               "Thiophenes-0A0NByWt", "Thiophenes-1NByWt",
                                                                            "Thiophenes-2NByWt", "Thiophenes-3NByWt", "Thiophenes-0A3+NByWt"};
            int[] PropNameSplitByN_monoIdx = new int[PropNameSplitByN_mono.Count()];
            for (int j = 0; j < PropNameSplitByN_mono.Count(); j++)
            {
                PropNameSplitByN_monoIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_mono[j], true);
            }

            string[] PropNameSplitByN_di = new string[] {"Arom-2RingByWt", "HydroArom-Naphthalene1NByWt", "HydroArom-2A2NByWt", "HydroArom-2A2+NByWt",
                                                          "NeutralNitrogen-1AByWt", "NeutralNitrogen-1A1NByWt", "NeutralNitrogen-1A2NByWt", "NeutralNitrogen-1A2+NByWt",
                                                          "BasicNitrogenRing-1AByWt", "BasicNitrogenRing-1A1NByWt", "BasicNitrogenRing-1A2NByWt", "BasicNitrogenRing-1A2+NByWt",
                                                             "Thiophenes-1AByWt", "Thiophenes-1A1NByWt", "Thiophenes-1A2NByWt", "Thiophenes-1A2+NByWt"};
            int[] PropNameSplitByN_diIdx = new int[PropNameSplitByN_di.Count()];
            for (int j = 0; j < PropNameSplitByN_di.Count(); j++)
            {
                PropNameSplitByN_diIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_di[j], true);
            }

            string[] PropNameSplitByN_tri = new string[] { "Arom-3RingByWt",  "HydroArom-3A1NByWt", "HydroArom-3A1+NByWt",
                                                             "NeutralNitrogen-2AByWt", "NeutralNitrogen-2A1NByWt", "NeutralNitrogen-2A1+NByWt",
                                                             "BasicNitrogenRing-2AByWt", "BasicNitrogenRing-2A1NByWt", "BasicNitrogenRing-2A1+NByWt",
                                                                "Thiophenes-2AByWt", "Thiophenes-2A1NByWt", "Thiophenes-2A1+NByWt"};
            int[] PropNameSplitByN_triIdx = new int[PropNameSplitByN_tri.Count()];
            for (int j = 0; j < PropNameSplitByN_tri.Count(); j++)
            {
                PropNameSplitByN_triIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_tri[j], true);
            }

            string[] PropNameSplitByN_poly = new string[] { "Arom-4RingByWt",  "Arom-4+RingByWt","HydroArom-3+AByWt",
                                                             "NeutralNitrogen-3AByWt", "NeutralNitrogen-3+AByWt",
                                                             "BasicNitrogenRing-3AByWt", "BasicNitrogenRing-3+AByWt",
                                                                "Thiophenes-3AByWt", "Thiophenes-3+AByWt"};
            int[] PropNameSplitByN_polyIdx = new int[PropNameSplitByN_poly.Count()];
            for (int j = 0; j < PropNameSplitByN_poly.Count(); j++)
            {
                PropNameSplitByN_polyIdx[j] = CreateMicroCutPropIdx(assay, PropNameSplitByN_poly[j], true);
            }
            #endregion

            #region DistributeMicroCutPropValue
            // Each micro cut covers a window that begins at the previous cut's upper temperature.
            // The first begins at IBP and the last ends at FBP, whatever its own upper
            // temperature. For example, uppers 50, 100, 150 give windows IBP–50, 50–100 and
            // 100–FBP.
            int numMCpts = MCcutTempList.Count;
            double UL = IBP;
            for (int iMC = 0; iMC < numMCpts; iMC++)
            {
                double LL = MCcutTempList[iMC];
                // The last cut is forced to end at FBP so the windows span the full boiling range.
                if (iMC == numMCpts - 1)
                    LL = FBP;

                #region calculate sub-class props using M0N
                //each class to write down equation in GetSubClassPropertyValuesWithMC
                double[] PropValPIANO_M0N = GetSubClassPropertyValuesWithMC(assay, "ParaffinsByWt", iMC, UL, LL, PropNameSplitByM0N, PropNameSplitByM0NIdx);
                for (int i = 0; i < PropValPIANO_M0N.Count(); i++)
                {
                    // A negative index means the property already has input data or could not be
                    // resolved, so the measured value is left alone.
                    if (PropNameSplitByM0NIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByM0NIdx[i]].SetValueSI(PropValPIANO_M0N[i], false);
                }

                double[] PropValPIANO_M0NVol = GetSubClassPropertyValuesWithMC(assay, "ParaffinsByVol", iMC, UL, LL, PropNameSplitByM0NVol, PropNameSplitByM0NIdxVol);
                for (int i = 0; i < PropValPIANO_M0NVol.Count(); i++)
                {
                    if (PropNameSplitByM0NIdxVol[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByM0NIdxVol[i]].SetValueSI(PropValPIANO_M0NVol[i], false);
                }

                double[] PropValNaphthene = GetSubClassPropertyValuesWithMC(assay, "NaphthenesByWt", iMC, UL, LL, PropNameSplitByN_naphthene, PropNameSplitByN_naphtheneIdx);
                for (int i = 0; i < PropValNaphthene.Count(); i++)
                {
                    if (PropNameSplitByN_naphtheneIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_naphtheneIdx[i]].SetValueSI(PropValNaphthene[i], false);
                }

                double[] PropValArom = GetSubClassPropertyValuesWithMC(assay, "AromByWt", iMC, UL, LL, PropNameSplitByN_arom, PropNameSplitByN_aromIdx);
                for (int i = 0; i < PropValArom.Count(); i++)
                {
                    if (PropNameSplitByN_aromIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_aromIdx[i]].SetValueSI(PropValArom[i], false);
                }

                double[] PropValAromVol = GetSubClassPropertyValuesWithMC(assay, "AromByVol", iMC, UL, LL, PropNameSplitByN_aromVol, PropNameSplitByN_aromIdxVol);
                for (int i = 0; i < PropValAromVol.Count(); i++)
                {
                    if (PropNameSplitByN_aromIdxVol[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_aromIdxVol[i]].SetValueSI(PropValAromVol[i], false);
                }

                double[] PropValAromMono = GetSubClassPropertyValuesWithMC(assay, "MonoAromByWt", iMC, UL, LL, PropNameSplitByN_mono, PropNameSplitByN_monoIdx);
                for (int i = 0; i < PropValAromMono.Count(); i++)
                {
                    if (PropNameSplitByN_monoIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_monoIdx[i]].SetValueSI(PropValAromMono[i], false);
                }

                double[] PropValAromDi = GetSubClassPropertyValuesWithMC(assay, "DiAromByWt", iMC, UL, LL, PropNameSplitByN_di, PropNameSplitByN_diIdx);
                for (int i = 0; i < PropValAromDi.Count(); i++)
                {
                    if (PropNameSplitByN_diIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_diIdx[i]].SetValueSI(PropValAromDi[i], false);
                }

                double[] PropValAromTri = GetSubClassPropertyValuesWithMC(assay, "TriAromByWt", iMC, UL, LL, PropNameSplitByN_tri, PropNameSplitByN_triIdx);
                for (int i = 0; i < PropValAromTri.Count(); i++)
                {
                    if (PropNameSplitByN_triIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_triIdx[i]].SetValueSI(PropValAromTri[i], false);
                }

                double[] PropValAromPoly = GetSubClassPropertyValuesWithMC(assay, "PolyAromByWt", iMC, UL, LL, PropNameSplitByN_poly, PropNameSplitByN_polyIdx);
                for (int i = 0; i < PropValAromPoly.Count(); i++)
                {
                    if (PropNameSplitByN_polyIdx[i] < 0)
                        continue;
                    assay.MicroCuts[iMC, PropNameSplitByN_polyIdx[i]].SetValueSI(PropValAromPoly[i], false);
                }
                #endregion

                // Elemental properties are evaluated straight over the UL–LL window, not split
                // from a parent class.
                for (int i = 0; i < ele.Count(); i++)
                {
                    if (ele[i] < 0)
                        continue;
                    // ElementAt walks the property-instance sequence by position, so ele[i] must
                    // be a position in PropertyInstances.
                    var localProp = assay.MicroCuts.Properties.PropertyInstances.ElementAt(ele[i]);
                    double val = EvaluatePropMC(localProp, UL, LL);
                    // An FEMPTY result is not written, so the cut keeps whatever value it already
                    // had.
                    if (val != FEMPTY)
                        assay.MicroCuts[iMC, ele[i]].SetValueSI(val, false);
                }

                // The current upper bound becomes the next window's start, so neighbouring windows
                // share an edge without a gap.
                UL = LL;
            }

            #endregion

            return bRes;
        }

        /// <summary>
        /// Returns -1 when the assay already has input data for PropName. In that case
        /// GetMicrocutPropIndex is never called, and the callers' &lt; 0 checks keep that data from
        /// being overwritten. Otherwise it returns GetMicrocutPropIndex's index, which may be
        /// created when isCreate is true.
        /// </summary>
        public int CreateMicroCutPropIdx(IAfamAssay assay, string PropName, bool isCreate)
        {
            int propIdx = -1;
            if (!IsInputDataExist(assay, PropName))
                propIdx = GetMicrocutPropIndex(assay, PropName, isCreate);
            return propIdx;
        }
    }
}

/*
 * Holds a feed as parallel arrays of initial and final boiling points, standard liquid density and
 * yield: one set for pure components and one for micro-cuts, filled from an assay.
 * ConvertAssayToSCDFeed reads pure-component data from the component table and the assay's
 * bulk-cut composition, and micro-cut data from the assay's cut table. ConvertProductToSCDFeed
 * then replaces the tag, name and yields with product values. It reuses the stored assay,
 * component table, yield basis and micro-cut arrays, so it must follow a ConvertAssayToSCDFeed
 * call. Indexed getters and setters expose each slot, with absent values marked by FEMPTY.
 */
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class SCDFeed
    {
        private IAfamAssay _assay;
        private IAfamComponentList _compTable;

        private string _PIMSTag;
        private string _Name;
        private int _num_PureComp;
        private int _num_MicroCut;
        /// <summary>
        /// 1 selects mass basis, 2 volume basis and any other value mole basis, both for the bulk
        /// composition property and for the micro-cut yield property.
        /// </summary>
        private int _YieldBasis;

        /// <summary>
        /// Parallel arrays indexed by a component's position in pureCompList; all four are
        /// allocated with length _num_PureComp.
        /// </summary>
        private double[] _PureCompIBP;
        private double[] _PureCompFBP;
        private double[] _PureCompSTD;
        private double[] _PureCompYield;

        /// <summary>
        /// Parallel arrays indexed by a cut's position in the assay's micro-cut list.
        /// </summary>
        private double[] _MicroCutIBP;
        private double[] _MicroCutFBP;
        private double[] _MicroCutSTD;
        private double[] _MicroCutYield;

        /// <summary>
        /// Marks an absent boiling point or density; each such slot starts with it, and the getters
        /// return it for an index at or beyond the count. Yields use 0 instead.
        /// </summary>
        private const double FEMPTY = -32767.0;

        /// <summary>
        /// Only the component table is kept. Both counts are zero, so the indexed getters return
        /// their empty markers, and GetMicroCutYield() returns null until a conversion runs.
        /// </summary>
        public SCDFeed(IAfamComponentList compTable)
        {
            _assay = null;
            _compTable = compTable;

            _PIMSTag = string.Empty;
            _Name = string.Empty;
            _num_PureComp = 0;
            _num_MicroCut = 0;
            _YieldBasis = 1;    // default YieldBasis marks by Wt

            _PureCompIBP = null;
            _PureCompFBP = null;
            _PureCompSTD = null;
            _PureCompYield = null;

            _MicroCutIBP = null;
            _MicroCutFBP = null;
            _MicroCutSTD = null;
            _MicroCutYield = null;
        }

        /// <summary>
        /// Returns true on every path; failures surface only as exceptions from the assay or
        /// component table. pureCompList must hold at least PureComp names, because the first
        /// PureComp entries are looked up.
        /// </summary>
        public bool ConvertAssayToSCDFeed(IAfamAssay assay, int PureComp, string[] pureCompList, string[] pureCompTag, int yieldBasis)
        {
            bool nRetVal = true;

            _assay = assay;

            _num_PureComp = PureComp;
            // The micro-cut count comes from the assay's cut list, not from a parameter, and sizes
            // the four micro-cut arrays below.
            _num_MicroCut = assay.MicroCuts.Cuts.Length;

            _PIMSTag = assay.Description.PIMSTag;
            // Falls back to the assay name when the description has no tag, so PIMSTag() is
            // non-empty whenever the name is.
            if (string.IsNullOrEmpty(_PIMSTag)) _PIMSTag = assay.Name;
            _Name = assay.Name;

            _YieldBasis = yieldBasis;

            double val;

            // With a PureComp of zero or less, the pure-component arrays are not reallocated and
            // keep whatever an earlier call left, while the getters treat every non-negative index
            // as out of range.
            if (_num_PureComp > 0)
            {
                _PureCompIBP = new double[_num_PureComp];
                _PureCompFBP = new double[_num_PureComp];
                _PureCompSTD = new double[_num_PureComp];
                _PureCompYield = new double[_num_PureComp];
                for (int i = 0; i < _num_PureComp; i++)
                {
                    _PureCompIBP[i] = FEMPTY;
                    _PureCompFBP[i] = FEMPTY;
                    _PureCompSTD[i] = FEMPTY;
                    // Yields default to 0 rather than FEMPTY, so a component with no composition
                    // in the assay reads as zero yield.
                    _PureCompYield[i] = 0;
                }

                // pure component BP from ComponentList by name, cut yield by named cut
                IAfamComponent pureComp = null;

                // bulk cut
                IAfamCutDescription selectCut = assay.CreateCut();
                // A cut from the predefined IBP to FBP spans the whole assay, so the composition
                // read from it is the component's share of the whole assay.
                selectCut.Name = @"Bulk";
                selectCut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                selectCut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;

                // property name
                IAfamPropertyInstance yieldPropertyInstance = null;
                // The basis picks which composition property is read. The one instance is reused
                // for every component by changing its parameter.
                if (_YieldBasis == 1)
                {
                    yieldPropertyInstance = assay.CreatePropertyInstance(@"MassComposition");
                }
                else if (_YieldBasis == 2)
                {
                    yieldPropertyInstance = assay.CreatePropertyInstance(@"VolumeComposition");
                }
                else
                {
                    yieldPropertyInstance = assay.CreatePropertyInstance(@"MoleComposition");
                }
                IAfamPropertyValue yieldPropertyValue = yieldPropertyInstance.CreatePropertyValue();
                IAfamPropertyValue tempPropertyValue;

                for (int pi = 0; pi < _num_PureComp; pi++)
                {
                    pureComp = _compTable.FindComponent(pureCompList[pi]);
                    // A pure component is treated as a zero-width cut: its boiling point, in SI
                    // units, becomes both IBP and FBP. For example, a boiling point of 353.2 gives
                    // IBP = FBP = 353.2. With no boiling point, both stay FEMPTY.
                    if (pureComp.BoilingPoint.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = pureComp.BoilingPoint.ValueSI;
                        SetPureIBP(pi, val);
                        SetPureFBP(pi, val);
                    }

                    // Density is optional; a missing property or an empty value leaves FEMPTY in
                    // the slot.
                    tempPropertyValue = pureComp.GetPropertyByName(@"StdLiquidDensity");
                    if (tempPropertyValue != null && tempPropertyValue.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = tempPropertyValue.ValueSI;
                        SetPureSTD(pi, val);
                    }

                    // Points the shared composition property at this component's name before it is
                    // evaluated on the bulk cut.
                    yieldPropertyInstance.Parameter.StringValue = pureCompList[pi];
                    yieldPropertyValue = assay.CutProperty(yieldPropertyInstance, selectCut);
                    if (yieldPropertyValue != null && yieldPropertyValue.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = yieldPropertyValue.ValueSI;
                        SetPureYield(pi, val);
                    }
                }
            }

                // These arrays are allocated on every call, so zero cuts give empty arrays rather
                // than null.
                _MicroCutIBP = new double[_num_MicroCut];
                _MicroCutFBP = new double[_num_MicroCut];
                _MicroCutSTD = new double[_num_MicroCut];
                _MicroCutYield = new double[_num_MicroCut];

            IEnumerable<IAfamPropertyInstance> sdInstances;
            IEnumerable<IAfamPropertyInstance> instances;
            // get standard liquid density
            sdInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty(@"StdLiquidDensity");
            // get yield
            if (_YieldBasis == 1)
            {
                instances = assay.MicroCuts.Properties.PropertyInstancesForProperty(@"CutYieldByWt");
            }
            else if (_YieldBasis == 2)
            {
                instances = assay.MicroCuts.Properties.PropertyInstancesForProperty(@"CutYieldByVol");
            }
            else
            {
                instances = assay.MicroCuts.Properties.PropertyInstancesForProperty(@"CutYieldByMol");
            }
            // A yield property and a density property must both exist for the cut table to be
            // read. Otherwise every slot keeps the 0 that a new double array holds, not FEMPTY,
            // including the bounds and densities.
            if (instances != null && instances.Count() > 0 && sdInstances != null && sdInstances.Count() > 0)
            {
                IAfamPropertyValue yieldVal;
                for (int i = 0; i < _num_MicroCut; i++)
                {
                    _MicroCutYield[i] = 0.0;
                    _MicroCutIBP[i] = FEMPTY;
                    _MicroCutFBP[i] = FEMPTY;
                    _MicroCutSTD[i] = FEMPTY;

                    // Only the first matching property instance of each kind is used. A cut
                    // missing either value is skipped and keeps yield 0 with FEMPTY bounds and
                    // density.
                    yieldVal = assay.MicroCuts[assay.MicroCuts.Cuts[i], instances.First()];
                    IAfamPropertyValue sdVal = assay.MicroCuts[assay.MicroCuts.Cuts[i], sdInstances.First()];
                    if (yieldVal == null || sdVal == null) continue;

                    _MicroCutYield[i] = yieldVal.ValueSI;
                    // Cut bounds come from the cut definition itself. For example, a cut spanning
                    // 400 to 410 gets IBP 400 and FBP 410 from its lower and upper temperatures.
                    _MicroCutFBP[i] = assay.MicroCuts.Cuts[i].UpperTemperature.ValueSI;
                    _MicroCutIBP[i] = assay.MicroCuts.Cuts[i].LowerTemperature.ValueSI;

                    _MicroCutSTD[i] = sdVal.ValueSI;
                }
            }

            return nRetVal;
        }

        public string PIMSTag()
        {
            return _PIMSTag;
        }

        public string Name()
        {
            return _Name;
        }

        public int GetMicroCutNumber()
        {
            return _num_MicroCut;
        }

        public int GetPureCompNumber()
        {
            return _num_PureComp;
        }

        public IAfamAssay GetAssay()
        {
            return _assay;
        }

        public void SetPureIBP(int index, double IBP)
        {
            // Only the upper bound is checked. An index at or beyond the count is ignored, while a
            // negative index reaches the array and throws IndexOutOfRangeException; the other
            // setters behave the same way.
            if (index < _num_PureComp)
            {
                _PureCompIBP[index] = IBP;
            }
        }

        public double GetPureIBP(int index)
        {
            double pureIBP;

            // Returns FEMPTY for an index at or beyond the pure-component count, which is the same
            // value an unfilled slot holds.
            if (index < _num_PureComp)
            {
                pureIBP = _PureCompIBP[index];
            }
            else
            {
                pureIBP = FEMPTY;
            }

            return pureIBP;
        }

        public void SetPureFBP(int index, double FBP)
        {
            if (index < _num_PureComp)
            {
                _PureCompFBP[index] = FBP;
            }
        }

        public double GetPureFBP(int index)
        {
            double pureFBP;

            if (index < _num_PureComp)
            {
                pureFBP = _PureCompFBP[index];
            }
            else
            {
                pureFBP = FEMPTY;
            }

            return pureFBP;
        }

        public void SetPureSTD(int index, double STD)
        {
            if (index < _num_PureComp)
            {
                _PureCompSTD[index] = STD;
            }
        }

        public double GetPureSTD(int index)
        {
            double pureSTD;

            if (index < _num_PureComp)
            {
                pureSTD = _PureCompSTD[index];
            }
            else
            {
                pureSTD = FEMPTY;
            }

            return pureSTD;
        }

        public void SetPureYield(int index, double Yield)
        {
            if (index < _num_PureComp)
            {
                _PureCompYield[index] = Yield;
            }
        }

        public double GetPureYield(int index)
        {
            double pureYield;

            // An out-of-range index gives FEMPTY here, whereas an in-range slot with no
            // composition holds 0, so the two cases read differently.
            if (index < _num_PureComp)
            {
                pureYield = _PureCompYield[index];
            }
            else
            {
                pureYield = FEMPTY;
            }

            return pureYield;
        }

        public void SetMicroCutYield(int index, double yield)
        {
            if (index < _num_MicroCut)
            {
                _MicroCutYield[index] = yield;
            }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, so writes through it change this feed.
        /// Before any conversion, it is null.
        /// </summary>
        public double[] GetMicroCutYield()
        {
            double[] micCutYield;

            { 
                micCutYield = _MicroCutYield;
            }
            

            return micCutYield;
        }
        public double GetMicroCutYield(int index)
        {
            double micCutYield;

            if (index < _num_MicroCut)
            {
                micCutYield = _MicroCutYield[index];
            }
            else
            {
                // Out-of-range yields read as 0, which matches an unfilled cut, unlike the other
                // micro-cut getters, which return FEMPTY.
                micCutYield = 0;
            }

            return micCutYield;
        }

        public void SetMicroCutIBP(int index, double IBP)
        {
            if (index < _num_MicroCut)
            {
                _MicroCutIBP[index] = IBP;
            }
        }

        public double GetMicroCutIBP(int index)
        {
            double micCutIBP;

            if (index < _num_MicroCut)
            {
                micCutIBP = _MicroCutIBP[index];
            }
            else
            {
                micCutIBP = FEMPTY;
            }

            return micCutIBP;
        }

        public void SetMicroCutFBP(int index, double FBP)
        {
            if (index < _num_MicroCut)
            {
                _MicroCutFBP[index] = FBP;
            }
        }

        public double GetMicroCutFBP(int index)
        {
            double micCutFBP;

            if (index < _num_MicroCut)
            {
                micCutFBP = _MicroCutFBP[index];
            }
            else
            {
                micCutFBP = FEMPTY;
            }

            return micCutFBP;
        }

        public void SetMicroCutSTD(int index, double STD)
        {
            if (index < _num_MicroCut)
            {
                _MicroCutSTD[index] = STD;
            }
        }

        public double GetMicroCutSTD(int index)
        {
            double micCutSTD;

            if (index < _num_MicroCut)
            {
                micCutSTD = _MicroCutSTD[index];
            }
            else
            {
                micCutSTD = FEMPTY;
            }

            return micCutSTD;
        }

        /// <summary>
        /// Rebuilds the pure-component arrays for a product while reusing the assay, component
        /// table and yield basis stored by ConvertAssayToSCDFeed; _assay is read directly, so that
        /// call must come first. The micro-cut count, bounds and densities are kept from the assay,
        /// and only the cut yields are replaced, from MicroCutYield, which needs at least
        /// GetMicroCutNumber() entries. Returns true on every path.
        /// </summary>
        public bool ConvertProductToSCDFeed(string ProdTag, string ProdName, double[] MicroCutYield, int PureComp, string[] pureCompTag, string[] pureCompList, double[] PureCompYield)
        {
            bool nRetVal = true;

            // Unlike the assay path, an empty tag does not fall back to the name.
            _PIMSTag = ProdTag;
            _Name = ProdName;

            _num_PureComp = PureComp;

            double val;
            if (_num_PureComp > 0)
            {
                _PureCompIBP = new double[_num_PureComp];
                _PureCompFBP = new double[_num_PureComp];
                _PureCompSTD = new double[_num_PureComp];
                _PureCompYield = new double[_num_PureComp];
                for (int i = 0; i < _num_PureComp; i++)
                {
                    _PureCompIBP[i] = FEMPTY;
                    _PureCompFBP[i] = FEMPTY;
                    _PureCompSTD[i] = FEMPTY;
                    _PureCompYield[i] = 0;
                }

                // pure component BP from ComponentList by name, cut yield by named cut
                IAfamComponent pureComp = null;

                // bulk cut
                IAfamCutDescription selectCut = _assay.CreateCut();
                // The bulk cut and composition lookup repeat the assay path, here only to test
                // whether the assay holds each component.
                selectCut.Name = @"Bulk";
                selectCut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
                selectCut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;

                // property name
                IAfamPropertyInstance yieldPropertyInstance = null;
                if (_YieldBasis == 1)
                {
                    yieldPropertyInstance = _assay.CreatePropertyInstance(@"MassComposition");
                }
                else if (_YieldBasis == 2)
                {
                    yieldPropertyInstance = _assay.CreatePropertyInstance(@"VolumeComposition");
                }
                else
                {
                    yieldPropertyInstance = _assay.CreatePropertyInstance(@"MoleComposition");
                }
                IAfamPropertyValue yieldPropertyValue = yieldPropertyInstance.CreatePropertyValue();
                IAfamPropertyValue tempPropertyValue;

                for (int pi = 0; pi < _num_PureComp; pi++)
                {
                    pureComp = _compTable.FindComponent(pureCompList[pi]);
                    if (pureComp.BoilingPoint.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = pureComp.BoilingPoint.ValueSI;
                        SetPureIBP(pi, val);
                        SetPureFBP(pi, val);
                    }

                    tempPropertyValue = pureComp.GetPropertyByName(@"StdLiquidDensity");
                    if (tempPropertyValue != null && tempPropertyValue.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = tempPropertyValue.ValueSI;
                        SetPureSTD(pi, val);
                    }

                    yieldPropertyInstance.Parameter.StringValue = pureCompList[pi];
                    yieldPropertyValue = _assay.CutProperty(yieldPropertyInstance, selectCut);
                    // The caller's PureCompYield[pi] is stored only when the assay has a non-empty
                    // bulk composition for that component; otherwise the yield stays 0 whatever
                    // was passed. For example, PureCompYield = {0.02, 0.05} with only the first
                    // component present in the assay gives yields 0.02 and 0.
                    if (yieldPropertyValue != null && yieldPropertyValue.VType != EAfamValueType.VTP_EMPTYVALUE)
                    {
                        val = PureCompYield[pi];
                        SetPureYield(pi, val);
                        
                    }
                }
            }

            // Copies cut yields by index into the array allocated by ConvertAssayToSCDFeed,
            // leaving the bounds and densities read from the assay unchanged.
            for (int i = 0; i < _num_MicroCut; i++)
            {
                _MicroCutYield[i] = MicroCutYield[i];
            }
            
            return nRetVal;
        }
    }
}

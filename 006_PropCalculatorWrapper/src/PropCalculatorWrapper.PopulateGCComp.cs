/*
 * Writes the composition of each component type into the assay's micro-cut table as three property
 * columns: MassComposition, VolumeComposition and MoleComposition. Each column is tagged with the
 * component's name in upper case. Comp_RConc feeds the mass column, Comp_Curve the volume column
 * and Comp_MCurve the mole column, each indexed [type][micro-cut]. totCompNameList names the types
 * in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        //Method to populate assay properties with composition data for totcomp
        public void PopulateGCComp(IAfamAssay assay, List<string> totCompNameList, double[][] Comp_RConc, double[][] Comp_Curve, double[][] Comp_MCurve)
        {
            // The number of types comes from Comp_RConc alone. totCompNameList, Comp_Curve and
            // Comp_MCurve must have at least as many entries, and each inner array needs at least
            // one value per micro-cut.
            int numtypes = Comp_RConc.Length;
            // The existing instances of each composition property are looked up once, before the
            // loop creates any.
            var massComps = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
            var volumeComps = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
            var moleComps = assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition");
            for (int i = 0; i < numtypes; i++)
            {
                // A type whose mass values sum to 0.0 over all micro-cuts is skipped whole: no
                // column is found or created for it, and none of its volume or mole values are
                // written.
                double t = 0.0;
                for (int j = 0; j < assay.MicroCuts.Cuts.Length; j++)
                {
                    t = t + Comp_RConc[i][j];
                }
                if (t == 0.0)
                {
                    continue;
                }

                IAfamPropertyInstance Comp_Prop_Instance = null;
                // An existing MassComposition instance is reused when its parameter equals the
                // upper-case name exactly (ordinal, case-sensitive); otherwise a new instance is
                // added. For example, "Benzene" matches an instance tagged "BENZENE" but not one
                // tagged "benzene".
                if (massComps.Any())
                {
                    var foundInstance = false;
                    foreach (var propertyInstance in massComps)
                    {
                        var compName = totCompNameList[i].ToUpperInvariant();
                        if (propertyInstance.Parameter.StringValue.Equals(compName))
                        {
                            foundInstance = true;
                            Comp_Prop_Instance = propertyInstance;
                            break;
                        }
                    }

                    if (!foundInstance)
                    {
                        Comp_Prop_Instance = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");
                    }
                }
                else
                {
                    Comp_Prop_Instance = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");
                }

                // This tags a new instance with the name; for a found instance it writes back the
                // same value. The column index is the instance's position in the micro-cut
                // property list.
                Comp_Prop_Instance.Parameter.StringValue = totCompNameList[i].ToUpperInvariant();
                var Comp_Prop_Col_Index = assay.MicroCuts.Properties.IndexOf(Comp_Prop_Instance);

                // The volume and mole columns are found or created the same way, each on its own.
                // A type can therefore reuse an existing mass column and still get a new volume
                // column.
                IAfamPropertyInstance Comp_Prop_Instance_CV = null;
                if (volumeComps.Any())
                {
                    var foundInstance = false;
                    foreach (var propertyInstance in volumeComps)
                    {
                        var compName = totCompNameList[i].ToUpperInvariant();
                        if (propertyInstance.Parameter.StringValue.Equals(compName))
                        {
                            foundInstance = true;
                            Comp_Prop_Instance_CV = propertyInstance;
                            break;
                        }
                    }

                    if (!foundInstance)
                    {
                        Comp_Prop_Instance_CV = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                    }
                }
                else                
                {
                    Comp_Prop_Instance_CV = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                }
                Comp_Prop_Instance_CV.Parameter.StringValue = totCompNameList[i].ToUpperInvariant();
                var Comp_Prop_Col_Index_CV = assay.MicroCuts.Properties.IndexOf(Comp_Prop_Instance_CV);
                
                IAfamPropertyInstance Comp_Prop_Instance_MV = null;
                if (moleComps.Any())
                {
                    var foundInstance = false;
                    foreach (var propertyInstance in moleComps)
                    {
                        var compName = totCompNameList[i].ToUpperInvariant();
                        if (propertyInstance.Parameter.StringValue.Equals(compName))
                        {
                            foundInstance = true;
                            Comp_Prop_Instance_MV = propertyInstance;
                            break;
                        }
                    }

                    if (!foundInstance)
                    {
                        Comp_Prop_Instance_MV = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                    }
                }
                else
                {
                    Comp_Prop_Instance_MV = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                }

                Comp_Prop_Instance_MV.Parameter.StringValue = totCompNameList[i].ToUpperInvariant();
                var Comp_Prop_Col_Index_MV = assay.MicroCuts.Properties.IndexOf(Comp_Prop_Instance_MV);

                for (int ii = 0; ii < assay.MicroCuts.Cuts.Length; ii++) //Loop through every microcut
                {
                    // A micro-cut with a zero mass value for this type is passed over in all three
                    // columns, even when its volume or mole value is non-zero, and those cells
                    // keep what they held. For example, Comp_RConc[i] = {0, 0.2, 0} writes
                    // micro-cut 1 only.
                    if (Comp_RConc[i][ii] == 0.0)
                    {
                        continue;
                    }

                    // A missing cell is created and marked NonDefault before its value is set. An
                    // existing cell only gets the new value and keeps its VType.
                    if (assay.MicroCuts[ii, Comp_Prop_Col_Index] == null) //Matrix element has not been created
                    {
                        IAfamPropertyValue AProp = assay.MicroCuts.CreateAt(ii, Comp_Prop_Col_Index);
                        AProp.VType = AfamValueType.NonDefault;
                        AProp.SetValueSI(Comp_RConc[i][ii], false);
                    }
                    else
                    {
                        assay.MicroCuts[ii, Comp_Prop_Col_Index].SetValueSI(Comp_RConc[i][ii], false);
                    }

                    if (assay.MicroCuts[ii, Comp_Prop_Col_Index_CV] == null) //Matrix element has not been created
                    {
                        IAfamPropertyValue AProp = assay.MicroCuts.CreateAt(ii, Comp_Prop_Col_Index_CV);
                        AProp.VType = AfamValueType.NonDefault;
                        AProp.SetValueSI(Comp_Curve[i][ii], false);
                    }
                    else
                    {
                        assay.MicroCuts[ii, Comp_Prop_Col_Index_CV].SetValueSI(Comp_Curve[i][ii], false);
                    }

                    if (assay.MicroCuts[ii, Comp_Prop_Col_Index_MV] == null) //Matrix element has not been created
                    {
                        IAfamPropertyValue AProp = assay.MicroCuts.CreateAt(ii, Comp_Prop_Col_Index_MV);
                        AProp.VType = AfamValueType.NonDefault;
                        AProp.SetValueSI(Comp_MCurve[i][ii], false);
                    }
                    else
                    {
                        assay.MicroCuts[ii, Comp_Prop_Col_Index_MV].SetValueSI(Comp_MCurve[i][ii], false);
                    }
                }
            } //types
        }

    }
}

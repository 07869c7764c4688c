// A made-up crude built through the model's API with its own cuts; AfamHost characterizes it after the sample assay,
// and the engine tests (tests/PropCalculatorWrapper.Tests, which link this file) take their input from it.
using BelneLia.TorroRex;
using BelneLia.TorroRex.Infrastructure;

namespace AfamHost
{
    /// <summary>
    /// A made-up crude: TBP points, cuts with yields, densities, sulfur and viscosities at 40 and 100 C, whole crude.
    /// Values are SI of the model: temperatures in C, yields and contents in %, densities in kg/m3, viscosities in cSt.
    /// </summary>
    public static class SampleCrude
    {
        /// <summary>TBP of the whole crude by mass: percent distilled and temperature (C), through the cut points below.</summary>
        public static readonly double[] TbpPercents = { 5, 10, 20, 30, 50, 70, 78, 90, 95 };
        public static readonly double[] TbpTemperatures = { 70, 115, 180, 235, 350, 490, 550, 650, 720 };

        /// <summary>Cuts of the crude: bounds (C, IBP/FBP markers at the ends), yields by mass (%), sum 100.</summary>
        public static readonly double[] CutLower = { AFAMPreDefineValue.IBP, 70, 180, 350, 550 };
        public static readonly double[] CutUpper = { 70, 180, 350, 550, AFAMPreDefineValue.FBP };
        public static readonly double[] CutYields = { 5, 15, 30, 28, 22 };
        public static readonly double[] CutDensities = { 660, 750, 850, 930, 1010 };
        public static readonly double[] CutSulfur = { 0.01, 0.05, 0.9, 2.0, 3.5 };
        /// <summary>Kinematic viscosity (cSt) at 40 and 100 C; none for the lightest cut.</summary>
        public static readonly double[] CutVisc40 = { FEMPTY, 0.8, 3.5, 60, 5000 };
        public static readonly double[] CutVisc100 = { FEMPTY, 0.5, 1.5, 9, 150 };
        public const double CrudeDensity = 871, CrudeSulfur = 1.6;

        public const double FEMPTY = -32767;

        /// <summary>
        /// The made-up crude in the case: its TBP in DistillationData (whole crude), its cuts with yields, densities,
        /// sulfur and viscosities at 40 and 100 C in the raw data table "Cuts", with a whole-crude row.
        /// </summary>
        public static IAfamAssay CrudeAssay(IAfamCase afamCase)
        {
            IAfamAssay assay = afamCase.CreateAssay("Made-up crude");

            IAfamPropertiesForCutsTable distillation = assay.DistillationData;
            IAfamCutDescription crude = WholeCrude(distillation);
            for (int i = 0; i < TbpPercents.Length; i++)
            {
                IAfamPropertyInstance tbp = distillation.Properties.CreatePropertyInstance("Distillation Mass @ X Pct");
                tbp.Parameter.ValueSI = TbpPercents[i];
                tbp.Method = "TBP";
                distillation.CreateAt(crude, tbp).ValueSI = TbpTemperatures[i];
            }

            IAfamPropertiesForCutsTable table = assay.CreateRawDataTable("Cuts");
            IAfamPropertyInstance yield = table.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = table.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance sulfur = table.Properties.CreatePropertyInstance("SulfurByWt");
            IAfamPropertyInstance visc40 = table.Properties.CreatePropertyInstance("KinematicViscosity");
            visc40.Parameter.ValueSI = 40;
            IAfamPropertyInstance visc100 = table.Properties.CreatePropertyInstance("KinematicViscosity");
            visc100.Parameter.ValueSI = 100;
            crude = WholeCrude(table);
            table.CreateAt(crude, density).ValueSI = CrudeDensity;
            table.CreateAt(crude, sulfur).ValueSI = CrudeSulfur;
            for (int i = 0; i < CutYields.Length; i++)
            {
                IAfamCutDescription cut = table.Cuts.CreateCut();
                cut.Name = "cut" + i;
                cut.LowerTemperature.ValueSI = CutLower[i];
                cut.UpperTemperature.ValueSI = CutUpper[i];
                table.CreateAt(cut, yield).ValueSI = CutYields[i];
                table.CreateAt(cut, density).ValueSI = CutDensities[i];
                table.CreateAt(cut, sulfur).ValueSI = CutSulfur[i];
                if (CutVisc40[i] != FEMPTY)
                {
                    table.CreateAt(cut, visc40).ValueSI = CutVisc40[i];
                    table.CreateAt(cut, visc100).ValueSI = CutVisc100[i];
                }
            }
            return assay;
        }

        /// <summary>
        /// A whole-crude cut (IBP to FBP) in the table.
        /// </summary>
        public static IAfamCutDescription WholeCrude(IAfamPropertiesForCutsTable table)
        {
            IAfamCutDescription cut = table.Cuts.CreateCut();
            cut.Name = "Whole crude";
            cut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            cut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
            return cut;
        }
    }
}

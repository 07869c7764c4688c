/*
 * Holds one varied parameter: its VaryType, an index, optional row and column positions, and a
 * lower and upper bound, all set through one of two constructors.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class VaryData
    {
        public VaryType type;
        public int molProfIndex;
        public int onRow;
        public int onColumn;
        public double lowerBound;
        public double upperBound;

        /// <summary>
        /// Leaves onRow and onColumn at their default of 0, so a reader of those fields cannot tell
        /// this form from an explicit row 0, column 0.
        /// </summary>
        public VaryData(VaryType ParameterType, int MolProfIndex, double LowerBound, double UpperBound)
        {
            type = ParameterType;
            molProfIndex = MolProfIndex;
            lowerBound = LowerBound;
            upperBound = UpperBound;
        }

        public VaryData(VaryType ParameterType, int MolProfIndex, int ONRow, int ONColumn, double LowerBound,
            double UpperBound)
        {
            type = ParameterType;
            molProfIndex = MolProfIndex;
            onRow = ONRow;
            onColumn = ONColumn;
            lowerBound = LowerBound;
            upperBound = UpperBound;
        }
    }
}

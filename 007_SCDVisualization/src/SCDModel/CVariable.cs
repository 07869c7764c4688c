/*
 * A named numeric model variable that renders itself as a two-level tree node, with the name on
 * top and the value as its only child.
 */
using System.Windows.Forms;

namespace SCDVisualization.SCDModel {
    /// <summary>
    /// This class represents an SCD Variable object
    /// </summary>
    public class CVariable : CSCDBase {
        #region members
        private double varValue;
        #endregion

        #region constructor
        public CVariable() { }

        #endregion

        #region properties
        public double VarValue {
            get { return varValue; }
            set { varValue = value; }
        }
        #endregion

        #region public methods
        public TreeNode CreateVariableTreeNode() {
            // create tree node for this variable
            TreeNode variableNode = new TreeNode(this.Name);
            TreeNode valueNode;

            // Equals, unlike ==, treats NaN as equal to NaN, so this branch catches a value that
            // was never set; the child node below still shows the text NaN.
            if (VarValue.Equals(double.NaN))
                variableNode.Tag = "No value defined";
            else
                variableNode.Tag = VarValue.ToString();

            valueNode = new TreeNode(VarValue.ToString());
            variableNode.Nodes.Add(valueNode);

            return variableNode;
        }
        #endregion
    }
}

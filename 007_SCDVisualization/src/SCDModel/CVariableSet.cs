/*
 * A group of CVariable objects with a handle, a size and an input flag, which builds its own tree
 * branch. The set node is labelled with the variable count and holds one child branch for each
 * variable, in list order.
 */
using System.Windows.Forms;
using System.Collections;

namespace SCDVisualization.SCDModel {
    /// <summary>
    /// This class represents an SCD Variable Set object
    /// </summary>
    public class CVariableSet : CSCDBase {
        #region constants
        public const string VariableInputSetsTreeLabel = "Input Sets";
        public const string VariableOutputSetsTreeLabel = "Output Sets";
        #endregion
        #region members
        private int setHandle;
        /// <summary>
        /// Kept apart from Variables.Count; nothing here keeps the two in step.
        /// </summary>
        private int setSize;
        private ArrayList variables;
        private bool isInputSet;
        #endregion

        #region constructor
        public CVariableSet() {
            variables = new ArrayList();
            // A new set is not an input set until IsInputSet is assigned.
            this.isInputSet = false;
        }
        #endregion

        #region properties
        public int SetHandle {
            get { return setHandle; }
            set { setHandle = value; }
        }
        public int SetSize {
            get { return setSize; }
            set { setSize = value; }
        }
        public ArrayList Variables {
            get { return variables; }
        }
        public bool IsInputSet {
            get { return isInputSet; }
            set { isInputSet = value; }
        }
        #endregion

        #region public methods
        public override TreeNode CreateTreeNode() {
            // create tree node for this variable set
            TreeNode variableSetNode = new TreeNode(this.Name + " (" + Variables.Count.ToString() + ")");
            // The node carries the set object itself, where a variable node carries only a string,
            // so code that holds the node can get back to the model object.
            variableSetNode.Tag = this;

            // loop through all variables in a given variable set 
            foreach (CVariable scdVariable in Variables) {
                // add variables to the Variable Set
                variableSetNode.Nodes.Add(scdVariable.CreateVariableTreeNode());
            }
            return variableSetNode;
        }
        #endregion
    }
}

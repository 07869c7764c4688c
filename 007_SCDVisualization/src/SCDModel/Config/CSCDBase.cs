using System.Windows.Forms;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// Base class of every object of the SCD configuration tree.
    /// </summary>
    public class CSCDBase : ISCDBase
    {
        private string name;
        private string tag;
        private int configState;

        public CSCDBase()
        {
            this.name = null;
            this.tag = null;
            // New objects start included. Only excluded ones (0) get the warning icon.
            this.configState = CSCDComponentConfigState.COMP_CONFIGSTATE_INCLUDED;
        }

        public string Name { get => this.name; set => this.name = value; }
        public string Tag { get => this.tag; set => this.tag = value; }
        public int ConfigState { get => this.configState; set => this.configState = value; }

        public virtual TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            // UNMODIFIABLE equals EXCLUDED, so this test is true exactly for excluded objects. The
            // tree's image list must have an image at index 1.
            if (this.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_UNMODIFIABLE)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }
            return node;
        }
    }

    /// <summary>
    /// Configuration states of the SCD model objects, as the SCD model keeps them.
    /// An excluded object stays in the case but is left out of the active model.
    /// </summary>
    public class CSCDComponentConfigState
    {
        public const int COMP_CONFIGSTATE_EXCLUDED = 0;
        public const int COMP_CONFIGSTATE_INCLUDED = 1;
        // excluded objects are shown read-only (warning icon) in the tree
        public const int COMP_CONFIGSTATE_UNMODIFIABLE = COMP_CONFIGSTATE_EXCLUDED;
    }

    /// <summary>
    /// Configuration state names used by the tree views.
    /// </summary>
    public class ConfigurationState
    {
        /// <summary>
        /// Offline has the same value as excluded (0), so the two can be compared directly.
        /// </summary>
        public const int Offline = CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED;
    }

    /// <summary>
    /// Colour of a feed node in the tree.
    /// </summary>
    public enum ColorState
    {
        Normal
    }
}

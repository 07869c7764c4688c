/*
 * Holds a splitter's feed and its list of product streams, and turns them into a tree of
 * TreeNodes. CreateTreeNode builds a root node for the splitter and adds two child groups, in the
 * order set by the label-order constants: the feed source and then the product streams. Each
 * node's Tag refers back to the model object it shows.
 */
using System.Collections;
using System.Windows.Forms;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for Simulation.
	/// </summary>
	public class CSplitter : CSCDBase
    {
        #region Private Members
        private const string FeedSourceTreeLabel = "Feed Source";
        private const string ProductStreamsTreeLabel = "Product Streams";

        /// <summary>
        /// These are the switch cases in CreateTreeNode; the loop visits 0 up to NumTreeLabels - 1,
        /// so these values set the order of the child groups.
        /// </summary>
        private const int LabelOrderFeedSource = 0;
        private const int LabelOrderProductStream = 1;

        /// <summary>
        /// If this is larger than the number of cases, the extra passes leave node null and add
        /// nothing.
        /// </summary>
        private const int NumTreeLabels = 2;

		private CFeed		     feed;
        private ArrayList        productStreams;
        #endregion Private Members

        #region Constructors
        /// <summary>
		/// DefaultConstructor
		/// </summary>
		public CSplitter()
		{
			// Creating an empty feed and an empty list here lets CreateTreeNode run without null
			// checks.
			feed = new CFeed();
            productStreams = new ArrayList();
        }
        #endregion Constructors 

        #region Public Properties   
        /// <summary>
        /// The feed name and values.
        /// </summary>
        public CFeed Feed
		{
			get{ return feed; }
			set{ feed = value; }
		}

        public ArrayList ProductStreams
        {
            // There is no setter; callers add streams to the list this returns.
            get { return productStreams; }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Create a tree node that represents this data as a hierarchy
        /// of nodes.
        /// </summary>
        /// <returns>the tree that represents the data in this object.</returns>
        public override TreeNode CreateTreeNode()
        {
            TreeNode treeNode = new TreeNode(Name);
            // The Tag lets a selected node be mapped back to this splitter.
            treeNode.Tag = this;

            // when offline, set an icon that shows a warning
            if (ConfigState == ConfigurationState.Offline)
            {
                treeNode.ImageIndex = 1;
                // The selected image is set as well, so the warning icon stays when the node is
                // selected.
                treeNode.SelectedImageIndex = 1;
            }
            for (int i = 0; i < NumTreeLabels; ++i)
            {
                TreeNode node = null;

                switch (i)
                {
                    case LabelOrderFeedSource:
                        {
                            node = new TreeNode(FeedSourceTreeLabel);
                            node.Tag = Feed;
                            node.Nodes.Add(Feed.CreateFeedTreeNode(ColorState.Normal));
                            break;
                        }
                    case LabelOrderProductStream:
                        {
                            // The label includes the stream count; three streams give "Product
                            // Streams (3)".
                            node = new TreeNode("Product Streams (" + ProductStreams.Count.ToString() + ")");
                            node.Tag = ProductStreams;
                            foreach (CProductStream data in ProductStreams)
                            {
                                node.Nodes.Add(data.CreateTreeNode());
                            }
                            break;
                        }
                }
                if (node != null)
                {
                    treeNode.Nodes.Add(node);
                }
            }
            
            return treeNode;
        }
        #endregion Public Methods 
    }
}

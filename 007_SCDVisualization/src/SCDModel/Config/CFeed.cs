/*
 * Feed sources build WinForms tree nodes that show their name, feed type and details.
 * CFeed.CreateFeedTreeNode makes the labelled node with the feed object attached, and each
 * subclass's CreateTreeNode adds its own child nodes. CChargeFeed fixes its type in its
 * constructor. CCrudeFeed leaves the type unset and nests one node for each feed in MixerFeeds.
 */
using System.Collections;
using System.Windows.Forms;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// A feed source: a charge feed, a crude mixer, a column cut or a splitter product.
    /// </summary>
    public class CFeed : CSCDBase
    {
        // feed source types of the SCD model
        private const int FeedType_Unknown = -1;
        private const int FeedType_CrudeMixer = 0;
        private const int FeedType_ColumnCut = 1;
        private const int FeedType_CrudeFeed = 2;
        private const int FeedType_CrudeSplitter = 3;

        /// <summary>
        /// Starts at -1, so a feed whose type is never set is labelled "Unknown Type".
        /// </summary>
        private int feedTypeID;

        public CFeed()
            : base()
        {
            this.feedTypeID = FeedType_Unknown;
        }

        public int FeedTypeID { get => this.feedTypeID; set => this.feedTypeID = value; }

        /// <summary>
        /// Valid named types run from 0 up to this value, 3; any other ID falls to the default
        /// label.
        /// </summary>
        public int FeedTypeMaxID
        {
            get
            {
                return FeedType_CrudeSplitter;
            }
        }

        public string FeedTypeID2String // Convert the feed type to a string and return it to caller
        {
            get
            {
                // For example, a feed named "A" with ID 1 gets the label "A (Column Cut)" in
                // CreateFeedTreeNode.
                switch (this.FeedTypeID)
                {
                    case FeedType_CrudeMixer:
                        return "Crude Mixer";
                    case FeedType_ColumnCut:
                        return "Column Cut";
                    case FeedType_CrudeFeed:
                        return "Crude Feed";
                    case FeedType_CrudeSplitter:
                        return "Crude Splitter";
                    default:
                        return "Unknown Type";
                }
            }
        }

        public TreeNode CreateFeedTreeNode(ColorState colorState)
        {
            TreeNode node = new TreeNode(this.Name + " (" + this.FeedTypeID2String + ")");
            // Tag holds the feed itself, so code handling the tree can recover the object from a
            // selected node.
            node.Tag = this;
            // Only offline feeds get image 1; any other state keeps the tree's default image.
            if (this.ConfigState == ConfigurationState.Offline)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }
            return node;
        }

        public override TreeNode CreateTreeNode()
        {
            return CreateFeedTreeNode(ColorState.Normal);
        }
    }

    /// <summary>
    /// A charge feed: a crude type fed at an estimated rate.
    /// </summary>
    public class CChargeFeed : CFeed
    {
        private string crudeType;
        private double estFeedFlow;
        private double flowLoBnd;
        private double flowUpBnd;

        public CChargeFeed()
            : base()
        {
            // The value 2 is the crude-feed type, so the node label reads "Crude Feed".
            this.FeedTypeID = 2;
        }

        public string CrudeType { get => this.crudeType; set => this.crudeType = value; }
        public double EstFeedFlow { get => this.estFeedFlow; set => this.estFeedFlow = value; }
        public double FlowLoBnd { get => this.flowLoBnd; set => this.flowLoBnd = value; }
        public double FlowUpBnd { get => this.flowUpBnd; set => this.flowUpBnd = value; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = CreateFeedTreeNode(ColorState.Normal);
            node.Nodes.Add(new TreeNode("Crude Type: " + this.CrudeType));
            // The three numbers appear in this order: estimated flow, lower bound, upper bound.
            node.Nodes.Add(new TreeNode("Feed Flow: (" + this.EstFeedFlow + ", " + this.FlowLoBnd + ", " + this.FlowUpBnd + ")"));
            return node;
        }
    }

    /// <summary>
    /// The feed source of a crude column; when the source is a crude mixer
    /// MixerFeeds holds the feeds it mixes.
    /// </summary>
    public class CCrudeFeed : CFeed
    {
        private double estFeedFlow;
        private ArrayList mixerFeeds;

        public CCrudeFeed()
            : base()
        {
            // The list is created here and the property has no setter, so MixerFeeds is never
            // null.
            this.mixerFeeds = new ArrayList();
        }

        public double EstFeedFlow { get => this.estFeedFlow; set => this.estFeedFlow = value; }
        public ArrayList MixerFeeds { get => this.mixerFeeds; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = CreateFeedTreeNode(ColorState.Normal);
            // Every element must be a CFeed, or the foreach cast throws InvalidCastException.
            foreach (CFeed feed in this.MixerFeeds)
            {
                // Children are built with CreateFeedTreeNode rather than CreateTreeNode, so mixed
                // feeds show only their label and not their own detail nodes.
                node.Nodes.Add(feed.CreateFeedTreeNode(ColorState.Normal));
            }
            return node;
        }
    }
}

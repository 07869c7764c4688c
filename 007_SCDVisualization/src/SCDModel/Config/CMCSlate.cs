/*
 * Model classes of the SCD configuration (micro-cut slates, micro-cuts, assays, blenders and crude
 * columns) that each turn themselves into a WinForms tree branch. Each override starts from the
 * base node, which holds the object itself as its Tag and shows image 1 when the object is
 * excluded. It then adds group nodes labelled with an item count and tagged with the live
 * ArrayList. Each group holds one child per element, built by that element's own node method.
 */
using System.Collections;
using System.Windows.Forms;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// A micro-cut slate: the micro-cuts (boiling ranges) every assay on the slate is given on.
    /// </summary>
    public class CMCSlate : CSCDBase
    {
        private int slateID;
        /// <summary>
        /// Untyped list: CreateTreeNode casts each element to CMicroCut, so an element of any other
        /// type throws InvalidCastException when the tree is built.
        /// </summary>
        private ArrayList microCuts; // instances of CMicroCut

        public CMCSlate()
            : base()
        {
            this.slateID = 0;
            this.microCuts = new ArrayList();
        }

        public int SlateID { get => this.slateID; set => this.slateID = value; }
        /// <summary>
        /// Getter only, so callers fill the list in place; the tree's group node holds this same
        /// list as its Tag.
        /// </summary>
        public ArrayList MicroCuts { get => this.microCuts; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = base.CreateTreeNode();
            // The count is read once when the node is built, e.g. 70 micro-cuts give "Micro Cuts
            // (70)"; the label does not follow later changes to the list.
            TreeNode cutsNode = new TreeNode("Micro Cuts (" + this.MicroCuts.Count + ")");
            cutsNode.Tag = this.MicroCuts;
            foreach (CMicroCut mc in this.MicroCuts)
            {
                cutsNode.Nodes.Add(mc.CreateTreeNode());
            }
            node.Nodes.Add(cutsNode);
            return node;
        }
    }

    /// <summary>
    /// A micro-cut: mid boiling point and final vapour temperature on its slate, or, in an
    /// assay property, the property value of the micro-cut.
    /// </summary>
    public class CMicroCut : CSCDBase
    {
        /// <summary>
        /// Null until set; the tree node does not use it.
        /// </summary>
        private string slateName;
        private double midBP;
        private double fvt;
        private bool isPure;
        private double propValue;

        public CMicroCut()
            : base()
        {
            this.slateName = null;
            this.midBP = 0.0;
            this.fvt = 0.0;
            this.isPure = false;
            this.propValue = 0.0;
        }

        public string SlateName { get => this.slateName; set => this.slateName = value; }
        public double MidBP { get => this.midBP; set => this.midBP = value; }
        public double FVT { get => this.fvt; set => this.fvt = value; }
        public bool IsPure { get => this.isPure; set => this.isPure = value; }
        public double PropValue { get => this.propValue; set => this.propValue = value; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = base.CreateTreeNode();
            // One child shows the pair with current-culture number formatting, e.g. MidBP 45.5 and
            // FVT 60 give "(45.5, 60)"; IsPure and PropValue are not shown.
            node.Nodes.Add(new TreeNode("(" + this.MidBP + ", " + this.FVT + ")"));
            return node;
        }
    }

    /// <summary>
    /// A crude assay (crude type): property values for every micro-cut of its slate.
    /// </summary>
    public class CAssay : CSCDBase
    {
        private int slateID;
        private ArrayList properties; // instances of CMicroCutProperty

        public CAssay()
            : base()
        {
            this.slateID = 0;
            this.properties = new ArrayList();
        }

        public int SlateID { get => this.slateID; set => this.slateID = value; }
        public ArrayList Properties { get => this.properties; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = base.CreateTreeNode();
            TreeNode propsNode = new TreeNode("Properties (" + this.Properties.Count + ")");
            propsNode.Tag = this.Properties;
            // Each element must be a CMicroCutProperty, or the cast throws while the tree is
            // built.
            foreach (CMicroCutProperty prop in this.Properties)
            {
                propsNode.Nodes.Add(prop.CreateTreeNode());
            }
            node.Nodes.Add(propsNode);
            return node;
        }
    }

    /// <summary>
    /// A crude blender (mixer): mixes its feeds into one stream.
    /// </summary>
    public class CBlender : CSCDBase
    {
        private ArrayList feeds; // instances of CFeed

        public CBlender()
            : base()
        {
            this.feeds = new ArrayList();
        }

        public ArrayList Feeds { get => this.feeds; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = base.CreateTreeNode();
            TreeNode feedsNode = new TreeNode("Feeds (" + this.Feeds.Count + ")");
            feedsNode.Tag = this.Feeds;
            foreach (CFeed feed in this.Feeds)
            {
                // Feeds are built through their own node method with the Normal colour rather than
                // through CreateTreeNode.
                feedsNode.Nodes.Add(feed.CreateFeedTreeNode(ColorState.Normal));
            }
            node.Nodes.Add(feedsNode);
            return node;
        }
    }

    /// <summary>
    /// A crude column: its feed source, its product cuts and its pure component products.
    /// </summary>
    public class CCrudeColumn : CSCDBase
    {
        /// <summary>
        /// Stored only; the tree node does not show it.
        /// </summary>
        private int physTowerID;
        private ArrayList crudeFeeds; // instances of CCrudeFeed
        private ArrayList productCuts; // instances of CProductCut
        private ArrayList pureProducts; // instances of CPureProduct

        public CCrudeColumn()
            : base()
        {
            this.physTowerID = 0;
            this.crudeFeeds = new ArrayList();
            this.productCuts = new ArrayList();
            this.pureProducts = new ArrayList();
        }

        public int PhysTowerID { get => this.physTowerID; set => this.physTowerID = value; }
        public ArrayList CrudeFeeds { get => this.crudeFeeds; }
        public ArrayList ProductCuts { get => this.productCuts; }
        public ArrayList PureProducts { get => this.pureProducts; }
        /// <summary>
        /// Both counts come from the lists themselves, so they have no setters and need no separate
        /// bookkeeping.
        /// </summary>
        public int NumProdDraw { get => this.productCuts.Count; }
        public int NumPureComp { get => this.pureProducts.Count; }

        public override TreeNode CreateTreeNode()
        {
            TreeNode node = base.CreateTreeNode();
            // Unlike the other groups, the feed source node has no count in its label and no Tag.
            TreeNode feedNode = new TreeNode("Feed Source");
            foreach (CCrudeFeed feed in this.CrudeFeeds)
            {
                feedNode.Nodes.Add(feed.CreateTreeNode());
            }
            node.Nodes.Add(feedNode);
            TreeNode cutsNode = new TreeNode("Product Cuts (" + this.NumProdDraw + ")");
            cutsNode.Tag = this.ProductCuts;
            foreach (CProductCut cut in this.ProductCuts)
            {
                cutsNode.Nodes.Add(cut.CreateTreeNode());
            }
            node.Nodes.Add(cutsNode);
            TreeNode pureNode = new TreeNode("Pure Products (" + this.NumPureComp + ")");
            pureNode.Tag = this.PureProducts;
            foreach (CPureProduct pure in this.PureProducts)
            {
                pureNode.Nodes.Add(pure.CreateTreeNode());
            }
            node.Nodes.Add(pureNode);
            return node;
        }
    }
}

/*
 * Defines model classes that turn configuration data into WinForms TreeNode hierarchies for
 * display. CProperty maps numeric property IDs and blend-rule codes to display text and builds a
 * four-branch subtree, which UpdateTreeNode can later refresh in place. The product classes
 * (CProduct, CProductCut, CPureProduct), CProductStream, COption and CMicroCutProperty each
 * override CreateTreeNode the same way. Each root node's Tag holds the model object itself, and
 * each labelled child holds its value as a string Tag that is repeated as the Text of a single
 * grandchild. CProductCut nests one CMicroCutProperty subtree per entry in its Properties list.
 * CSCDComponent is the container that keeps every section as an ArrayList and reads the flow basis
 * out of its option list.
 */
using System.Windows.Forms;
using System.Collections;
namespace SCDVisualization.SCDModel
{
	// CProperty
    // derived from CSCDBase
    #region CProperty
    public class CProperty : CSCDBase
	{
        // Enumerated values representing various property blend rule types
        #region EnumPropertyBlendRules
        private const int PropertyBlendRule_DoNotBlend = 0;
        /// <summary>
        /// Codes 0 to 5 are named rules, and 6 to 104 are the numbered rules T01 to T99. The
        /// numbered codes are contiguous, so BlendRuleString can get the T number as code minus 5
        /// instead of mapping each constant. Inserting or renumbering a value here would shift
        /// every T label.
        /// </summary>
        private const int PropertyBlendRule_Weight = 1;
        private const int PropertyBlendRule_Volume = 2;
        private const int PropertyBlendRule_Index = 3;
        private const int PropertyBlendRule_Special = 4;
        private const int PropertyBlendRule_Inverse = 5;
        private const int PropertyBlendRule_T01 = 6;
        private const int PropertyBlendRule_T02 = 7;
        private const int PropertyBlendRule_T03 = 8;
        private const int PropertyBlendRule_T04 = 9;
        private const int PropertyBlendRule_T05 = 10;
        private const int PropertyBlendRule_T06 = 11;
        private const int PropertyBlendRule_T07 = 12;
        private const int PropertyBlendRule_T08 = 13;
        private const int PropertyBlendRule_T09 = 14;
        private const int PropertyBlendRule_T10 = 15;
        private const int PropertyBlendRule_T11 = 16;
        private const int PropertyBlendRule_T12 = 17;
        private const int PropertyBlendRule_T13 = 18;
        private const int PropertyBlendRule_T14 = 19;
        private const int PropertyBlendRule_T15 = 20;
        private const int PropertyBlendRule_T16 = 21;
        private const int PropertyBlendRule_T17 = 22;
        private const int PropertyBlendRule_T18 = 23;
        private const int PropertyBlendRule_T19 = 24;
        private const int PropertyBlendRule_T20 = 25;
        private const int PropertyBlendRule_T21 = 26;
        private const int PropertyBlendRule_T22 = 27;
        private const int PropertyBlendRule_T23 = 28;
        private const int PropertyBlendRule_T24 = 29;
        private const int PropertyBlendRule_T25 = 30;
        private const int PropertyBlendRule_T26 = 31;
        private const int PropertyBlendRule_T27 = 32;
        private const int PropertyBlendRule_T28 = 33;
        private const int PropertyBlendRule_T29 = 34;
        private const int PropertyBlendRule_T30 = 35;
        private const int PropertyBlendRule_T31 = 36;
        private const int PropertyBlendRule_T32 = 37;
        private const int PropertyBlendRule_T33 = 38;
        private const int PropertyBlendRule_T34 = 39;
        private const int PropertyBlendRule_T35 = 40;
        private const int PropertyBlendRule_T36 = 41;
        private const int PropertyBlendRule_T37 = 42;
        private const int PropertyBlendRule_T38 = 43;
        private const int PropertyBlendRule_T39 = 44;
        private const int PropertyBlendRule_T40 = 45;
        private const int PropertyBlendRule_T41 = 46;
        private const int PropertyBlendRule_T42 = 47;
        private const int PropertyBlendRule_T43 = 48;
        private const int PropertyBlendRule_T44 = 49;
        private const int PropertyBlendRule_T45 = 50;
        private const int PropertyBlendRule_T46 = 51;
        private const int PropertyBlendRule_T47 = 52;
        private const int PropertyBlendRule_T48 = 53;
        private const int PropertyBlendRule_T49 = 54;
        private const int PropertyBlendRule_T50 = 55;
        private const int PropertyBlendRule_T51 = 56;
        private const int PropertyBlendRule_T52 = 57;
        private const int PropertyBlendRule_T53 = 58;
        private const int PropertyBlendRule_T54 = 59;
        private const int PropertyBlendRule_T55 = 60;
        private const int PropertyBlendRule_T56 = 61;
        private const int PropertyBlendRule_T57 = 62;
        private const int PropertyBlendRule_T58 = 63;
        private const int PropertyBlendRule_T59 = 64;
        private const int PropertyBlendRule_T60 = 65;
        private const int PropertyBlendRule_T61 = 66;
        private const int PropertyBlendRule_T62 = 67;
        private const int PropertyBlendRule_T63 = 68;
        private const int PropertyBlendRule_T64 = 69;
        private const int PropertyBlendRule_T65 = 70;
        private const int PropertyBlendRule_T66 = 71;
        private const int PropertyBlendRule_T67 = 72;
        private const int PropertyBlendRule_T68 = 73;
        private const int PropertyBlendRule_T69 = 74;
        private const int PropertyBlendRule_T70 = 75;
        private const int PropertyBlendRule_T71 = 76;
        private const int PropertyBlendRule_T72 = 77;
        private const int PropertyBlendRule_T73 = 78;
        private const int PropertyBlendRule_T74 = 79;
        private const int PropertyBlendRule_T75 = 80;
        private const int PropertyBlendRule_T76 = 81;
        private const int PropertyBlendRule_T77 = 82;
        private const int PropertyBlendRule_T78 = 83;
        private const int PropertyBlendRule_T79 = 84;
        private const int PropertyBlendRule_T80 = 85;
        private const int PropertyBlendRule_T81 = 86;
        private const int PropertyBlendRule_T82 = 87;
        private const int PropertyBlendRule_T83 = 88;
        private const int PropertyBlendRule_T84 = 89;
        private const int PropertyBlendRule_T85 = 90;
        private const int PropertyBlendRule_T86 = 91;
        private const int PropertyBlendRule_T87 = 92;
        private const int PropertyBlendRule_T88 = 93;
        private const int PropertyBlendRule_T89 = 94;
        private const int PropertyBlendRule_T90 = 95;
        private const int PropertyBlendRule_T91 = 96;
        private const int PropertyBlendRule_T92 = 97;
        private const int PropertyBlendRule_T93 = 98;
        private const int PropertyBlendRule_T94 = 99;
        private const int PropertyBlendRule_T95 = 100;
        private const int PropertyBlendRule_T96 = 101;
        private const int PropertyBlendRule_T97 = 102;
        private const int PropertyBlendRule_T98 = 103;
        private const int PropertyBlendRule_T99 = 104;
        #endregion
        // Enumerated values representing various property types
        #region EnumPropertyIDs
        private const int PropertyID_WeightPct = 201;
        /// <summary>
        /// The IDs run from 201 to 206, which keeps them clear of the blend-rule range 0 to 104.
        /// Only these six IDs have names in PropIDString; any other PropID, including the default
        /// 0, shows as "Unknown Type".
        /// </summary>
        private const int PropertyID_VolumePct = 202;
        private const int PropertyID_SPGR = 203;
        private const int PropertyID_SulwPct = 204;
        private const int PropertyID_SpVol = 205;
        private const int PropertyID_Viscosity = 206;
        #endregion
        // Tree node labels and indices
        #region TreeViewStrings
        private const string PropertyIDTreeLabel = "Property ID";
        private const string MinimumValueTreeLabel = "Minimum Value";
        private const string MaximumValueTreeLabel = "Maximum Value";
        private const string BlendRuleTreeLabel = "BlendRule/Index";
        private const string AnalysisTypeTreeLabel = "Analysis Type";
        /// <summary>
        /// Each LabelOrder value is used twice: as the loop index in CreateTreeNode, which decides
        /// the child order, and as the fixed child position that UpdateTreeNode reads with Nodes[0]
        /// to Nodes[3]. Reordering or adding a label means changing both methods and NumTreeLabels
        /// together.
        /// </summary>
        private const int LabelOrderMinimumValue = 0;
        private const int LabelOrderMaximumValue = 1;
        private const int LabelOrderBlendRule = 2;
        private const int LabelOrderAnalysisType = 3;
        private const int NumTreeLabels = 4;
        #endregion
        /// <summary>
        /// The two string fields are not stored state. The PropIDString and BlendRuleString getters
        /// overwrite them from propID and blendRule on every read, so assigning them has no lasting
        /// effect.
        /// </summary>
        private string propIDString;
        private string blendRuleString;
        private int propID;
        private int blendRule;
        private double minVal;
        private double maxVal;
        private bool canBeNeg;
        private bool isAnalysisType;

        /// <summary>
        /// A new property starts as rule 0 (Do Not Blend) with ID 0, which PropIDString reports as
        /// "Unknown Type". Both limits start at 0.0.
        /// </summary>
        public CProperty() :
            base()
        {
            this.propIDString = null;
            this.blendRuleString = null;
            this.propID = 0;
            this.blendRule = 0;
            this.minVal = 0.0;
            this.maxVal = 0.0;
            this.canBeNeg = false;
            this.isAnalysisType = false;
        }

        /// <summary>
        /// The setters store values as given; nothing checks that a code is in range or that MinVal
        /// is not above MaxVal. Out-of-range codes only show up as "Unknown ..." text when the
        /// strings are built.
        /// </summary>
        public int BlendRule { get => this.blendRule; set => this.blendRule = value; }
        public int PropID { get => this.propID; set => this.propID = value; }
        public double MinVal { get => this.minVal; set => this.minVal = value; }
        public double MaxVal { get => this.maxVal; set => this.maxVal = value; }
        public bool CanBeNeg { get => this.canBeNeg; set => this.canBeNeg = value; }
        public bool IsAnalysisType { get => this.isAnalysisType; set => this.isAnalysisType = value; }

        /// <summary>
        /// Recomputed from PropID on every read. For example, PropID 203 gives "Specific Gravity",
        /// and 0 or 207 falls to the default branch and gives "Unknown Type".
        /// </summary>
        public string PropIDString // Convert the Property ID to a string and return it to caller
        {
            get
            {
                switch (this.PropID)
                {
                    case PropertyID_WeightPct:
                        this.propIDString = "Weight Percentage";
                        break;
                    case PropertyID_VolumePct:
                        this.propIDString = "Volume Percentage";
                        break;
                    case PropertyID_SPGR:
                        this.propIDString = "Specific Gravity";
                        break;
                    case PropertyID_SulwPct:
                        this.propIDString = "SULW Percentage";
                        break;
                    case PropertyID_SpVol:
                        this.propIDString = "Specific Volume";
                        break;
                    case PropertyID_Viscosity:
                        this.propIDString = "Viscosity";
                        break;
                    default:
                        this.propIDString = "Unknown Type";
                        break;
                }
                return this.propIDString;
            }
        }

        /// <summary>
        /// Recomputed from BlendRule on every read. Codes 0 to 5 map to fixed names, codes 6 to 104
        /// become T labels, and anything else, negative values included, becomes "Unknown Rule".
        /// </summary>
        public string BlendRuleString // Convert the Blend rule to a string and return it to caller
        {
            get
            {
                switch (this.BlendRule)
                {
                    case PropertyBlendRule_DoNotBlend:
                        this.blendRuleString = "Do Not Blend";
                        break;
                    case PropertyBlendRule_Weight:
                        this.blendRuleString = "Weight";
                        break;
                    case PropertyBlendRule_Volume:
                        this.blendRuleString = "Volume";
                        break;
                    case PropertyBlendRule_Index:
                        this.blendRuleString = "Index";
                        break;
                    case PropertyBlendRule_Special:
                        this.blendRuleString = "Special";
                        break;
                    case PropertyBlendRule_Inverse:
                        this.blendRuleString = "Inverse";
                        break;
                    default:
                        if ((this.BlendRule >= PropertyBlendRule_T01) &&
                            (this.BlendRule <= PropertyBlendRule_T99))
                        {
                            // Subtracting 5 turns the code into its T number. Code 6 gives 1,
                            // which is padded to "T01"; code 15 gives 10, which is "T10"; code 104
                            // gives 99, which is "T99".
                            int tRule = this.BlendRule - (PropertyBlendRule_T01 - 1);
                            if (tRule < 10) // pad single-digit rules with a leading zero
                                this.blendRuleString = "T0" + tRule;
                            else
                                this.blendRuleString = "T" + tRule;
                        }
                        else
                        {
                            this.blendRuleString = "Unknown Rule";
                        }
                        break;
                }
                return this.blendRuleString;
            }
        }
        /// <summary>
        /// Returns 104, the highest code that BlendRuleString turns into a rule name rather than
        /// "Unknown Rule".
        /// </summary>
        public int BlendRuleMaxID
        {
            get
            {
                return PropertyBlendRule_T99;
            }
        }

        /// <summary>
        /// Builds a root labelled with Name and tagged with this object. Under it go four children
        /// in LabelOrder order: minimum, maximum, blend rule text and analysis flag. Each child's
        /// Tag is the value as a string, and that same string is the Text of its one grandchild.
        /// This shape is what UpdateTreeNode expects when it refreshes the node by position.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode propertyChildNode = null;
                TreeNode tn = null;

                switch (labelIndex)
                {
                    // Doubles are turned into text by ToString with the current culture, so the
                    // decimal separator shown in the tree depends on the machine's regional
                    // settings.
                    case LabelOrderMinimumValue:
                        propertyChildNode = new TreeNode(MinimumValueTreeLabel);
                        propertyChildNode.Tag = this.MinVal.ToString();
                        tn = new TreeNode(propertyChildNode.Tag.ToString());
                        break;
                    case LabelOrderMaximumValue:
                        propertyChildNode = new TreeNode(MaximumValueTreeLabel);
                        propertyChildNode.Tag = this.MaxVal.ToString();
                        tn = new TreeNode(propertyChildNode.Tag.ToString());
                        break;
                    case LabelOrderBlendRule:
                        propertyChildNode = new TreeNode(BlendRuleTreeLabel);
                        // BlendRuleString is already a string, so ToString returns that same text.
                        // The child therefore shows the rule name, such as "T03", and not the
                        // numeric code.
                        propertyChildNode.Tag = this.BlendRuleString.ToString();
                        tn = new TreeNode(propertyChildNode.Tag.ToString());
                        break;
                    case LabelOrderAnalysisType:
                        propertyChildNode = new TreeNode(AnalysisTypeTreeLabel);
                        propertyChildNode.Tag = this.IsAnalysisType.ToString();
                        tn = new TreeNode(propertyChildNode.Tag.ToString());
                        break;
                    default:
                        break;
                }
                // Each of the four cases sets tn, so every child gets exactly one grandchild.
                // UpdateTreeNode relies on finding that grandchild at Nodes[0].
                if (tn != null)
                {
                    propertyChildNode.Nodes.Add(tn);
                }
                node.Nodes.Add(propertyChildNode);
            }
            return node;
        }


        /// <summary>
        /// Refreshes a node that CreateTreeNode built earlier, in place, without rebuilding it. It
        /// rewrites each child's Tag and its grandchild's Text from the current field values. The
        /// node must have at least four children, each with a grandchild, in LabelOrder order;
        /// otherwise the collection indexers throw. The root's Text is not touched, so a changed
        /// Name does not appear, and the ref parameter is never reassigned.
        /// </summary>
        public void UpdateTreeNode(ref TreeNode tnXX)
        {
            tnXX.Tag = this; // set the node tag to this component instance
            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode propertyChildNode = null;

                switch (labelIndex)
                {
                    case LabelOrderMinimumValue:
                        // The child positions are written out as 0 to 3 here, matching the
                        // LabelOrder constants. They are not looked up by label text, so a
                        // reordered node would receive the wrong values.
                        propertyChildNode = tnXX.Nodes[0];
                        propertyChildNode.Tag = this.minVal.ToString();
                        propertyChildNode.Nodes[0].Text = propertyChildNode.Tag.ToString();
                        break;
                    case LabelOrderMaximumValue:
                        propertyChildNode = tnXX.Nodes[1];
                        propertyChildNode.Tag = this.MaxVal.ToString();
                        propertyChildNode.Nodes[0].Text = propertyChildNode.Tag.ToString();
                        break;
                    case LabelOrderBlendRule:
                        propertyChildNode = tnXX.Nodes[2];
                        // Reading BlendRuleString recomputes the text, so a BlendRule changed
                        // since the node was built is shown under its new name.
                        propertyChildNode.Tag = this.BlendRuleString;
                        propertyChildNode.Nodes[0].Text = propertyChildNode.Tag.ToString();
                        break;
                    case LabelOrderAnalysisType:
                        propertyChildNode = tnXX.Nodes[3];
                        propertyChildNode.Tag = this.IsAnalysisType.ToString();
                        propertyChildNode.Nodes[0].Text = propertyChildNode.Tag.ToString();
                        break;
                    default:
                        break;
                }
            }
        }
    }
    #endregion

    // CMicroCutProperty
    // derived from CProperty
    #region CMicroCutProperty
    public class CMicroCutProperty : CProperty
    {
        /// <summary>
        /// Holds CMicroCut objects. CreateTreeNode casts each element to CMicroCut in its foreach,
        /// so any other type in the list throws InvalidCastException when the tree is built.
        /// </summary>
        private ArrayList propValues; // instances of CMicroCut

        public CMicroCutProperty() :
            base()
        {
            // The list is created once and exposed only through a getter. Callers fill it through
            // the returned reference rather than by replacing it.
            propValues = new ArrayList();
        }

        public ArrayList PropValues { get => this.propValues; }

        /// <summary>
        /// Replaces the base tree entirely: the min, max, blend-rule and analysis branches are not
        /// shown. Instead there is one child per micro cut, labelled with the cut's Name, holding
        /// its formatted value as Tag and again as a grandchild.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            // "G6" keeps at most six significant digits. For example, 0.123456789 shows as
            // "0.123457", and 1234567 switches to exponent form as "1.23457E+06".
            string stringFormat = "G6";

            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            // Components in the unmodifiable state get image 1 for both the normal and selected
            // icon. All other components leave these indices unset, so the TreeView's own defaults
            // apply.
            if (this.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_UNMODIFIABLE)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }
            foreach (CMicroCut mc in this.PropValues)
            {
                TreeNode microCutNode = new TreeNode(mc.Name);
                microCutNode.Tag = mc.PropValue.ToString(stringFormat);
                TreeNode tn = new TreeNode(microCutNode.Tag.ToString());
                // tn has just been constructed, so this test always passes and every micro-cut
                // node gets its value grandchild.
                if (tn != null)
                {
                    microCutNode.Nodes.Add(tn);
                }
                node.Nodes.Add(microCutNode);
            }
            return node;
        }
    }
    #endregion

    // COption
    // derived from CSCDBase
    #region COption
    public class COption : CSCDBase
    {
        /// <summary>
        /// Holds the option's text value. CSCDComponent.FlowBasis reads it from the option whose
        /// Name is "FLOWBASIS".
        /// </summary>
        private string optionValue;

        public COption() : base() { }

        public string OptionValue { get => this.optionValue; set => this.optionValue = value; }

        /// <summary>
        /// Builds a two-level node: the option's Name with one child showing OptionValue. There is
        /// no config-state icon and no Tag on the child.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            TreeNode optionNode = new TreeNode(this.OptionValue);
            node.Nodes.Add(optionNode);
            return node;
        }
    }
    #endregion

    // CProduct
    // derived from CSCDBase
    #region CProduct
    public class CProduct : CSCDBase
    {

        // Tree node labels and indices and total number of tree label strings
        #region TreeViewStrings
        private const string PublicNameTreeLabel = "Public Name";
        /// <summary>
        /// These constants are private to CProduct, so CProductCut declares its own set instead of
        /// inheriting them.
        /// </summary>
        private const string MinimumValueTreeLabel = "Minimum Value";
        private const string MaximumValueTreeLabel = "Maximum Value";
        private const string PropertiesTreeLabel = "Properties";
        /// <summary>
        /// The LabelOrder values give the child order produced by the loop in CreateTreeNode, and
        /// NumTreeLabels bounds that loop.
        /// </summary>
        private const int LabelOrderPublicName = 0;
        private const int LabelOrderMinimumValue = 1;
        private const int LabelOrderMaximumValue = 2;
        private const int LabelOrderProperties = 3;
        private const int NumTreeLabels = 4;
        #endregion

        private double minVal;
        private double maxVal;
        /// <summary>
        /// Holds CProperty objects. CProductCut.CreateTreeNode iterates the same list as
        /// CMicroCutProperty, so entries for a product cut must be of that subtype.
        /// </summary>
        private ArrayList properties; // instances of CProperty

        public CProduct()
            : base()
        {
            this.minVal = 0.0;
            this.maxVal = 0.0;
            this.properties = new ArrayList();
        }

        public double MinVal { get => this.minVal; set => this.minVal = value; }
        public double MaxVal { get => this.maxVal; set => this.maxVal = value; }
        public ArrayList Properties { get => this.properties; }

        /// <summary>
        /// Builds four children: public name, minimum, maximum and properties. The properties
        /// branch only shows a count and does not expand the individual properties.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode productChildNode = null;
                TreeNode tn = null;

                switch (labelIndex)
                {
                    case LabelOrderPublicName:
                        productChildNode = new TreeNode(PublicNameTreeLabel);
                        // The public-name child is always added, but it gets a Tag and a
                        // grandchild only when the base Tag is set. With a null Tag the child
                        // appears empty.
                        if (this.Tag != null)
                        {
                            productChildNode.Tag = this.Tag;
                            tn = new TreeNode(productChildNode.Tag.ToString());
                        }
                        break;
                    case LabelOrderMinimumValue:
                        productChildNode = new TreeNode(MinimumValueTreeLabel);
                        productChildNode.Tag = this.MinVal.ToString();
                        tn = new TreeNode(productChildNode.Tag.ToString());
                        break;
                    case LabelOrderMaximumValue:
                        productChildNode = new TreeNode(MaximumValueTreeLabel);
                        productChildNode.Tag = this.MaxVal.ToString();
                        tn = new TreeNode(productChildNode.Tag.ToString());
                        break;
                    case LabelOrderProperties:
                        // The label carries the live count; for example, three entries give
                        // "Properties (3)". The Tag holds the list object itself, not a copy or a
                        // string, so the node sees later changes to the list.
                        productChildNode = new TreeNode(PropertiesTreeLabel + " (" + this.Properties.Count.ToString() + ")");
                        productChildNode.Tag = this.Properties;
                        break;
                    default:
                        break;
                }
                if (tn != null)
                {
                    productChildNode.Nodes.Add(tn);
                }
                node.Nodes.Add(productChildNode);
            }
            return node;
        }
    }
    #endregion

    // CProductCut
    // derived from CProduct
    #region CProductCut
    public class CProductCut : CProduct
    {
        // Tree node labels and indices and total number of tree label strings
        #region TreeViewStrings
        private const string TagTreeLabel = "Tag";
        /// <summary>
        /// These are the labels for the top-level children and for the rows inside "Cut
        /// Parameters".
        /// </summary>
        private const string CutParametersTreeLabel = "Cut Parameters";
        private const string PropertiesTreeLabel = "Properties";
        private const string ECPTreeLabel = "Effective Cut Point";
        private const string TopSepIndexTreeLabel = "Top Separation Index";
        private const string BottomSepIndexTreeLabel = "Bottom Separation Index";
        private const string ECPOffsetTreeLabel = "ECP Offset";
        /// <summary>
        /// Top-level order: Tag, then Cut Parameters, then Properties. NumTreeLabels, which is 3,
        /// bounds the outer loop.
        /// </summary>
        private const int LabelOrderTag = 0;
        private const int LabelOrderCutParameters = 1;
        private const int LabelOrderProperties = 2;
        private const int NumTreeLabels = 3;
        /// <summary>
        /// This second ordering indexes the four rows inside "Cut Parameters". It reuses the values
        /// 0 to 3 independently of the top-level order, and NumTreeLabels2 bounds the inner loop.
        /// </summary>
        private const int LabelOrderECP = 0;
        private const int LabelOrderTopSepIndex = 1;
        private const int LabelOrderBottomSepIndex = 2;
        private const int LabelOrderECPOffset = 3;
        private const int NumTreeLabels2 = 4;
        #endregion

        // The following variables report product cut results - all can be varied

        // this is a variable used to control the creation of the
        // TreeView structure and not actual cut results
        private int numProdQualities;

        private bool isTopProduct;
        /// <summary>
        /// Each cut parameter is kept as a value with a lower and an upper bound (Lo and Up).
        /// CreateTreeNode shows each triple as "(value, lo, up)". isTopProduct does not appear in
        /// the tree.
        /// </summary>
        private double ecpValue;
        private double ecpValueLo;
        private double ecpValueUp;
        private double ecpOffset;
        private double ecpOffsetLo;
        private double ecpOffsetUp;
        private double siTop;
        private double siTopLo;
        private double siTopUp;
        private double siBottom;
        private double siBottomLo;
        private double siBottomUp;

        /// <summary>
        /// Every triple starts at 0.0, so a fresh cut shows "(0, 0, 0)" in each Cut Parameters row.
        /// </summary>
        public CProductCut()
            : base()
        {
            this.numProdQualities = 0;
            this.isTopProduct = false;
            this.ecpValue = 0.0;
            this.ecpValueLo = 0.0;
            this.ecpValueUp = 0.0;
            this.ecpOffset = 0.0;
            this.ecpOffsetLo = 0.0;
            this.ecpOffsetUp = 0.0;
            this.siTop = 0.0;
            this.siTopLo = 0.0;
            this.siTopUp = 0.0;
            this.siBottom = 0.0;
            this.siBottomLo = 0.0;
            this.siBottomUp = 0.0;
        }

        /// <summary>
        /// The Properties label shows this number, not Properties.Count. Callers must keep it in
        /// step with the list if the label is to match the number of child nodes.
        /// </summary>
        public int NumProdQualities { get => this.numProdQualities; set => this.numProdQualities = value; }
        public bool IsTopProduct { get => this.isTopProduct; set => this.isTopProduct = value; }
        public double EcpValue { get => this.ecpValue; set => this.ecpValue = value; }
        public double EcpValueLo { get => this.ecpValueLo; set => this.ecpValueLo = value; }
        public double EcpValueUp { get => this.ecpValueUp; set => this.ecpValueUp = value; }
        public double EcpOffset { get => this.ecpOffset; set => this.ecpOffset = value; }
        public double EcpOffsetLo { get => this.ecpOffsetLo; set => this.ecpOffsetLo = value; }
        public double EcpOffsetUp { get => this.ecpOffsetUp; set => this.ecpOffsetUp = value; }
        public double SiTop { get => this.siTop; set => this.siTop = value; }
        public double SiTopLo { get => this.siTopLo; set => this.siTopLo = value; }
        public double SiTopUp { get => this.siTopUp; set => this.siTopUp = value; }
        public double SiBottom { get => this.siBottom; set => this.siBottom = value; }
        public double SiBottomLo { get => this.siBottomLo; set => this.siBottomLo = value; }
        public double SiBottomUp { get => this.siBottomUp; set => this.siBottomUp = value; }

        /// <summary>
        /// Builds its own layout instead of calling the base: an optional Tag branch, a Cut
        /// Parameters branch with four triple rows, and a Properties branch holding one
        /// CMicroCutProperty subtree per entry. MinVal and MaxVal from CProduct are not shown.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            if (this.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_UNMODIFIABLE)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }
            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode productCutChildNode = null;
                TreeNode tnInner = null;
                TreeNode tnInner2 = null;

                switch (labelIndex)
                {
                    case LabelOrderTag:
                        productCutChildNode = new TreeNode(TagTreeLabel);
                        if (this.Tag != null)
                        {
                            productCutChildNode.Tag = this.Tag;
                            tnInner = new TreeNode(productCutChildNode.Tag.ToString());
                        }
                        break;
                    case LabelOrderCutParameters:
                        productCutChildNode = new TreeNode(CutParametersTreeLabel);
                        // Each pass builds one row node with its triple string as Tag and adds
                        // that string as the row's grandchild. For example, EcpValue 350, Lo 340
                        // and Up 360 give "(350, 340, 360)".
                        for (int cpIndex = 0; cpIndex < NumTreeLabels2; cpIndex++)
                        {
                            switch (cpIndex)
                            {
                                case LabelOrderECP:
                                    tnInner = new TreeNode(ECPTreeLabel);
                                    tnInner.Tag = "(" + this.EcpValue.ToString() + ", " + this.EcpValueLo.ToString() + ", " + this.EcpValueUp.ToString() + ")";
                                    break;
                                case LabelOrderTopSepIndex:
                                    tnInner = new TreeNode(TopSepIndexTreeLabel);
                                    tnInner.Tag = "(" + this.SiTop.ToString() + ", " + this.SiTopLo.ToString() + ", " + this.SiTopUp.ToString() + ")";
                                    break;
                                case LabelOrderBottomSepIndex:
                                    tnInner = new TreeNode(BottomSepIndexTreeLabel);
                                    tnInner.Tag = "(" + this.SiBottom.ToString() + ", " + this.SiBottomLo.ToString() + ", " + this.SiBottomUp.ToString() + ")";
                                    break;
                                case LabelOrderECPOffset:
                                    tnInner = new TreeNode(ECPOffsetTreeLabel);
                                    tnInner.Tag = "(" + this.EcpOffset.ToString() + ", " + this.EcpOffsetLo.ToString() + ", " + this.EcpOffsetUp.ToString() + ")";
                                    break;
                                default:
                                    break;
                            }
                            // Each of the four inner cases sets tnInner and its Tag, so this
                            // dereference has a value for every cpIndex from 0 to NumTreeLabels2 -
                            // 1.
                            tnInner2 = new TreeNode(tnInner.Tag.ToString());
                            tnInner.Nodes.Add(tnInner2);
                            productCutChildNode.Nodes.Add(tnInner);
                        }
                        // Clearing tnInner here is needed because the shared check after the
                        // switch would otherwise add the last row (ECP Offset) to Cut Parameters a
                        // second time.
                        tnInner = null;
                        break;
                    case LabelOrderProperties:
                        // The count in the label comes from NumProdQualities, while the children
                        // come from the list. For example, NumProdQualities 2 with three entries
                        // shows "Properties (2)" above three nodes.
                        productCutChildNode = new TreeNode(PropertiesTreeLabel + " (" + this.NumProdQualities + ")");
                        productCutChildNode.Tag = this.Properties;
                        // Each element is cast to CMicroCutProperty, so a plain CProperty in the
                        // list throws InvalidCastException while the tree is built.
                        foreach (CMicroCutProperty prop in this.Properties)
                        {
                            productCutChildNode.Nodes.Add(prop.CreateTreeNode());
                        }
                        break;
                    default:
                        break;
                }
                // Only the Tag case leaves tnInner set, and only when Tag is non-null. That value
                // becomes the single grandchild of the Tag branch.
                if (tnInner != null)
                {
                    productCutChildNode.Nodes.Add(tnInner);
                }
                if (productCutChildNode != null)
                {
                    node.Nodes.Add(productCutChildNode);
                }
            }
            return node;
        }
    }
    #endregion

    // CProductStream
    // derived from CSCDBase
    #region CProductStream
    public class CProductStream : CSCDBase
    {
        // Tree node labels and indices and total number of tree label strings
        #region TreeViewStrings
        private const string SplitFracTreeLabel = "Split Frac";
        private const int LabelOrderSplitFrac = 0;
        private const int NumTreeLabels = 1;
        #endregion

        /// <summary>
        /// Only SplitFrac appears in the tree. The stream number, bounds and vary flag are held
        /// here for other code to read.
        /// </summary>
        private int prodStreamNumber;
        private double splitFrac;
        private double lowerBound;
        private double upperBound;
        private bool vary;

        public CProductStream()
            : base()
        {
            this.prodStreamNumber = 0;
            this.splitFrac = 0.0;
            this.lowerBound = 0.0;
            this.upperBound = 0.0;
            this.vary = false;
        }

        public int ProdStreamNumber { get => this.prodStreamNumber; set => this.prodStreamNumber = value; }
        public double SplitFrac { get => this.splitFrac; set => this.splitFrac = value; }
        public double LowerBound { get => this.lowerBound; set => this.lowerBound = value; }
        public double UpperBound { get => this.upperBound; set => this.upperBound = value; }
        public bool Vary { get => this.vary; set => this.vary = value; }

        /// <summary>
        /// Builds the root with the unmodifiable icon rule and one "Split Frac" child, whose value
        /// string is both its Tag and the Text of its grandchild.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            if (this.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_UNMODIFIABLE)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }
            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode productStreamChildNode = null;
                TreeNode tn = null;

                switch (labelIndex)
                {
                    case LabelOrderSplitFrac:
                        productStreamChildNode = new TreeNode(SplitFracTreeLabel);
                        productStreamChildNode.Tag = this.SplitFrac.ToString();
                        tn = new TreeNode(productStreamChildNode.Tag.ToString());
                        break;
                    default:
                        break;
                }
                if (tn != null)
                {
                    productStreamChildNode.Nodes.Add(tn);
                }
                if (productStreamChildNode != null)
                {
                    node.Nodes.Add(productStreamChildNode);
                }
            }
            return node;
        }
    }
    #endregion

    // CPureProduct
    // derived from CSCDBase
    #region CPureProduct
    public class CPureProduct : CSCDBase
    {
        // Tree node labels and indices and total number of tree label strings
        #region TreeViewStrings
        private const string TagTreeLabel = "Tag";
        /// <summary>
        /// The Tag branch comes first and the Component Stream branch second, and NumTreeLabels
        /// bounds the loop over them.
        /// </summary>
        private const string CompStreamTreeLabel = "Component Stream";
        private const int LabelOrderTag = 0;
        private const int LabelOrderCompStream = 1;
        private const int NumTreeLabels = 2;
        #endregion

        private string compStreamName;

        public CPureProduct()
            : base()
        {
            this.compStreamName = null;
        }

        public string CompStreamName { get => this.compStreamName; set => this.compStreamName = value; }

        /// <summary>
        /// Builds the root with the unmodifiable icon rule and two children. Each child gets a
        /// value grandchild only when its source value, Tag or CompStreamName, is non-null;
        /// otherwise it appears as an empty label.
        /// </summary>
        public override TreeNode CreateTreeNode()
        {
            TreeNode node = new TreeNode(this.Name);
            node.Tag = this; // set the node tag to this component instance
            if (this.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_UNMODIFIABLE)
            {
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
            }

            for (int labelIndex = 0; labelIndex < NumTreeLabels; labelIndex++)
            {
                TreeNode pureProductChildNode = null;
                TreeNode tn = null;

                switch (labelIndex)
                {
                    case LabelOrderTag:
                        pureProductChildNode = new TreeNode(TagTreeLabel);
                        if (this.Tag != null)
                        {
                            pureProductChildNode.Tag = this.Tag;
                            tn = new TreeNode(pureProductChildNode.Tag.ToString());
                        }
                        break;
                    case LabelOrderCompStream:
                        pureProductChildNode = new TreeNode(CompStreamTreeLabel);
                        if (this.CompStreamName != null)
                        {
                            pureProductChildNode.Tag = this.CompStreamName;
                            tn = new TreeNode(pureProductChildNode.Tag.ToString());
                        }
                        break;
                    default:
                        break;
                }
                if (tn != null)
                {
                    pureProductChildNode.Nodes.Add(tn);
                }
                if (pureProductChildNode != null)
                {
                    node.Nodes.Add(pureProductChildNode);
                }
            }
            return node;
        }
    }
    #endregion

    // CSCDComponent
    #region CSCDComponent
    public class CSCDComponent
    {
        /// <summary>
        /// Caches the last FlowBasis result. When no option named "FLOWBASIS" is present, the
        /// getter returns whatever value this field already holds, which is null until one is
        /// found.
        /// </summary>
        private string _flowBasis;
        private ArrayList _options; // array list of COption class
        private ArrayList _properties; // array list of CMCProp class
        private ArrayList _microCutSlates; // array list of MicroCut Slate objects
        private ArrayList _assays; // array list of CMCAssay class
        private ArrayList _feeds; // array list of CMCFeed class
        private ArrayList _blenders; // array list of CMCBlend class
        private ArrayList _crudeColumns; // array list of CMCCrude class
        private ArrayList _splitters; // array list of CMCSplitter class
        private ArrayList _inputSets; // array list of CInputStream instances
        private ArrayList _outputSets; // array list of COutputSet instances

        /// <summary>
        /// Every list is created here and exposed only through getters, so callers can rely on
        /// non-null lists and fill them in place. The lists can start empty, and loops over them
        /// then simply do nothing.
        /// </summary>
        public CSCDComponent()
        {
            this._options = new ArrayList();
            this._properties = new ArrayList();
            this._microCutSlates = new ArrayList();
            this._assays = new ArrayList();
            this._feeds = new ArrayList();
            this._blenders = new ArrayList();
            this._crudeColumns = new ArrayList();
            this._splitters = new ArrayList();
            this._inputSets = new ArrayList();
            this._outputSets = new ArrayList();
        }

        /// <summary>
        /// Scans Options in order and takes the first COption whose Name equals "FLOWBASIS"
        /// exactly, with a case-sensitive match. Each element is cast to COption, so another type
        /// in the list throws. If there are duplicates, the first one wins.
        /// </summary>
        public string FlowBasis // Get the flow basis option value from the options array list
        {
            get
            {
                foreach (COption op in this._options)
                {
                    if (op.Name.Equals("FLOWBASIS"))
                    {
                        this._flowBasis = op.OptionValue;
                        break;
                    }
                }
                return this._flowBasis;
            }
        }
        /// <summary>
        /// Each getter returns the live list, not a copy, so adding to or removing from a returned
        /// list changes this component directly.
        /// </summary>
        public ArrayList Properties { get => this._properties; }
        public ArrayList MicroCutSlates { get => this._microCutSlates; }
        public ArrayList Assays { get => this._assays; }
        public ArrayList Feeds { get => this._feeds; }
        public ArrayList Blenders { get => this._blenders; }
        public ArrayList CrudeColumns { get => this._crudeColumns; }
        public ArrayList Splitters { get => this._splitters; }
        public ArrayList Options { get => this._options; }
        public ArrayList InputSets { get => this._inputSets; }
        public ArrayList OutputSets { get => this._outputSets; }
    }
    #endregion
}

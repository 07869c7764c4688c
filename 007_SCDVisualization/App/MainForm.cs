/*
 * The main window and ISCDView. On the left, a tree shows the case's configuration. On the right,
 * a simulation grid lists the products of the checked crude columns with the checked properties,
 * and a second grid holds chart data. Menu and context-menu items go to the CSCDControl given
 * through SetControl, while EO solve, reset, matrix, sync, selections and grid edits call the
 * CSCDModel directly. The model reference is set in BuildTree when a case opens. Edits of ECP, SI
 * and offset cells go back to the model by product name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SCDVisualization.SCDModel;

namespace SCDVisualization
{
    /// <summary>
    /// The main window of SCD Visualization (ISCDView): the configuration tree, the
    /// simulation grid of the selected crude columns with the chosen properties, the
    /// chart data of the selected product and the status line; the File menu holds the
    /// case and simulation commands.
    /// </summary>
    public class MainForm : Form, ISCDView
    {
        /// <summary>
        /// These names are shared by InitializeGrid and by the switch in OnCellEndEdit, so the two
        /// always agree.
        /// </summary>
        private const string YieldColumn = "Yield";
        private const string EcpColumn = "ECP";

        /// <summary>
        /// Null until SetControl runs, and every menu handler uses it, so SetControl must come
        /// before any item is clicked.
        /// </summary>
        private CSCDControl _scdControl;
        /// <summary>
        /// Set by BuildTree and null before the first case is opened. UpdateSelection and
        /// OnProductSelected test for null, and the other direct model calls sit on items disabled
        /// in the closed state.
        /// </summary>
        private CSCDModel _scdModel;
        /// <summary>
        /// The crude columns last put in the grid. Selecting a product row searches these for its
        /// cut.
        /// </summary>
        private ArrayList _gridColumns = new ArrayList();
        /// <summary>
        /// The properties whose columns follow the eight fixed grid columns. AddPropertyCells fills
        /// cells in this same order, so rows line up with the columns.
        /// </summary>
        private string[] _gridProperties = new string[0];

        private MenuStrip menu = new MenuStrip();
        /// <summary>
        /// The '&amp;' marks the access-key letter of each item.
        /// </summary>
        private ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
        private ToolStripMenuItem openItem = new ToolStripMenuItem("&Open...");
        private ToolStripMenuItem saveItem = new ToolStripMenuItem("&Save");
        private ToolStripMenuItem saveAsItem = new ToolStripMenuItem("Save &As...");
        private ToolStripMenuItem savePrunedItem = new ToolStripMenuItem("Save &Pruned...");
        private ToolStripMenuItem saveXlpItem = new ToolStripMenuItem("Save &XLP...");
        private ToolStripMenuItem saveMicrocutItem = new ToolStripMenuItem("Save &Micro-cuts");
        private ToolStripMenuItem solveItem = new ToolStripMenuItem("Sol&ve");
        private ToolStripMenuItem eoSolveItem = new ToolStripMenuItem("&EO Solve");
        private ToolStripMenuItem resetItem = new ToolStripMenuItem("&Reset Values");
        private ToolStripMenuItem matrixItem = new ToolStripMenuItem("&Generate Matrix");
        private ToolStripMenuItem syncItem = new ToolStripMenuItem("S&ync Simulation to Model");
        private ToolStripMenuItem closeItem = new ToolStripMenuItem("&Close");
        private ToolStripMenuItem recentItem = new ToolStripMenuItem("Recent &Files");
        private ToolStripMenuItem exitItem = new ToolStripMenuItem("E&xit");

        private TreeView configTree = new TreeView();
        private ContextMenuStrip treeMenu = new ContextMenuStrip();
        private ToolStripMenuItem excludeItem = new ToolStripMenuItem("Exclude");
        private ToolStripMenuItem editItem = new ToolStripMenuItem("Edit");
        private ToolStripMenuItem addItem = new ToolStripMenuItem("Add");
        private ToolStripMenuItem removeItem = new ToolStripMenuItem("Remove");

        private TabControl tabs = new TabControl();
        private CheckedListBox crudeColumnList = new CheckedListBox();
        private CheckedListBox propertyList = new CheckedListBox();
        private DataGridView simulationGrid = new DataGridView();
        private DataGridView chartGrid = new DataGridView();
        private ComboBox assayCrudes = new ComboBox();
        private ComboBox assayProperties = new ComboBox();
        private StatusStrip statusStrip = new StatusStrip();
        private ToolStripStatusLabel statusLabel = new ToolStripStatusLabel("Ready");

        public MainForm()
        {
            Text = "SCD Visualization";
            Size = new Size(1000, 700);

            fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                openItem, saveItem, saveAsItem, savePrunedItem, saveXlpItem, saveMicrocutItem,
                new ToolStripSeparator(), solveItem, eoSolveItem, resetItem, matrixItem, syncItem,
                new ToolStripSeparator(), closeItem, recentItem, exitItem });
            menu.Items.Add(fileMenu);
            openItem.Click += delegate { _scdControl.OpenFile(); };
            saveItem.Click += delegate { _scdControl.SaveFile(); };
            saveAsItem.Click += delegate { _scdControl.SaveAsFile(); };
            savePrunedItem.Click += delegate { _scdControl.SavePrunedFile(); };
            saveXlpItem.Click += delegate { _scdControl.SaveXLP(); };
            // The checked crude column names become a string array, in the order of the check
            // list.
            saveMicrocutItem.Click += delegate { _scdControl.SaveMicrocutFile((string[])CheckedItems(crudeColumnList).ToArray(typeof(string))); };
            // Each checked column is solved separately, in list order, and each reports its own
            // status, so only the last column's message stays visible.
            solveItem.Click += delegate { foreach (string col in CheckedItems(crudeColumnList)) _scdControl.Solve(col); };
            // EO solve, reset, matrix and sync bypass the control and call the model directly.
            // Reset reports nothing.
            eoSolveItem.Click += delegate { foreach (string col in CheckedItems(crudeColumnList)) Report(_scdModel.EOSolve(col), "EO solved " + col); };
            resetItem.Click += delegate { foreach (string col in CheckedItems(crudeColumnList)) _scdModel.ResetValues(col); };
            matrixItem.Click += delegate { Report(_scdModel.GenerateMatrix(), "Matrix generated"); };
            syncItem.Click += delegate { Report(_scdModel.SyncSimulationToModel(), "Simulation synchronized to the model"); };
            closeItem.Click += delegate { _scdControl.Close(); };
            exitItem.Click += delegate { Close(); };

            treeMenu.Items.AddRange(new ToolStripItem[] { addItem, editItem, excludeItem, removeItem });
            // With CheckOnClick, the menu item flips its check before raising Click, so OnExclude
            // reads the newly chosen state.
            excludeItem.CheckOnClick = true;
            excludeItem.Click += new EventHandler(OnExclude);
            addItem.Click += new EventHandler(OnAdd);
            editItem.Click += new EventHandler(OnEdit);
            // Remove passes the selected node's object, which is null for a category node, and
            // does not touch the tree itself.
            removeItem.Click += delegate { if (configTree.SelectedNode != null) _scdControl.Remove(configTree.SelectedNode.Tag as CSCDBase); };
            configTree.ContextMenuStrip = treeMenu;
            configTree.Dock = DockStyle.Fill;
            configTree.NodeMouseClick += delegate(object s, TreeNodeMouseClickEventArgs e)
            {
                // Any mouse click, the right button included, selects the node first, so the
                // context menu and its handlers act on the clicked node and not on the one
                // selected before.
                configTree.SelectedNode = e.Node;
                _scdControl.BuildContextMenu(e.Node);
            };

            crudeColumnList.CheckOnClick = true;
            crudeColumnList.Dock = DockStyle.Left;
            // ItemCheck fires before the checked state changes, so UpdateSelection is posted to
            // run afterwards and reads the new CheckedItems.
            crudeColumnList.ItemCheck += delegate { BeginInvokeIfShown(new MethodInvoker(UpdateSelection)); };
            propertyList.CheckOnClick = true;
            propertyList.Dock = DockStyle.Left;
            propertyList.ItemCheck += delegate { BeginInvokeIfShown(new MethodInvoker(UpdateSelection)); };
            simulationGrid.Dock = DockStyle.Fill;
            simulationGrid.AllowUserToAddRows = false;
            simulationGrid.CellEndEdit += new DataGridViewCellEventHandler(OnCellEndEdit);
            simulationGrid.SelectionChanged += new EventHandler(OnProductSelected);
            chartGrid.Dock = DockStyle.Fill;
            chartGrid.ReadOnly = true;
            chartGrid.AllowUserToAddRows = false;
            assayCrudes.DropDownStyle = ComboBoxStyle.DropDownList;
            assayProperties.DropDownStyle = ComboBoxStyle.DropDownList;
            assayCrudes.SelectedIndexChanged += new EventHandler(OnAssaySelected);
            assayProperties.SelectedIndexChanged += new EventHandler(OnAssaySelected);

            TabPage simulationPage = new TabPage("Simulation");
            // Docking is laid out from the last added control back to the first. The crude column
            // list takes the far left, the property list comes next to it, and the grid fills the
            // rest.
            simulationPage.Controls.Add(simulationGrid);
            simulationPage.Controls.Add(propertyList);
            simulationPage.Controls.Add(crudeColumnList);
            TabPage chartPage = new TabPage("Chart Data");
            FlowLayoutPanel assayPanel = new FlowLayoutPanel();
            assayPanel.Dock = DockStyle.Top;
            assayPanel.Height = 30;
            assayPanel.Controls.Add(assayCrudes);
            assayPanel.Controls.Add(assayProperties);
            // The assay panel is added after the grid, so it docks to the top first and the grid
            // fills the space below.
            chartPage.Controls.Add(chartGrid);
            chartPage.Controls.Add(assayPanel);
            tabs.TabPages.Add(simulationPage);
            tabs.TabPages.Add(chartPage);
            tabs.Dock = DockStyle.Fill;

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Size = ClientSize;                 // the tree's width is kept against the window's size, not the default one
            // Panel1, which holds the tree, keeps its 280-pixel width when the window is resized,
            // and the tabs take any change.
            split.FixedPanel = FixedPanel.Panel1;
            split.SplitterDistance = 280;
            split.Panel1.Controls.Add(configTree);
            split.Panel2.Controls.Add(tabs);

            statusStrip.Items.Add(statusLabel);
            // The menu is added last, so it docks first at the top, the status strip takes the
            // bottom, and the split fills what is left.
            Controls.Add(split);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public void SetControl(CSCDControl scdControl)
        {
            _scdControl = scdControl;
        }

        /// <summary>The status line (read by the tests too).</summary>
        public string StatusText
        {
            get { return statusLabel.Text; }
        }

        /// <summary>The simulation grid (read by the tests too).</summary>
        public DataGridView SimulationGrid
        {
            get { return simulationGrid; }
        }

        /// <summary>The configuration tree (read by the tests too).</summary>
        public TreeView ConfigTree
        {
            get { return configTree; }
        }

        #region ISCDView

        public void EnableTab() { tabs.Enabled = true; }
        public void DisableTab() { tabs.Enabled = false; }

        /// <summary>
        /// Stores the model for the handlers, then rebuilds one root node per category. Each root
        /// is labelled with its item count and tagged with the list itself. BeginUpdate and
        /// EndUpdate hold back repainting while the nodes are added.
        /// </summary>
        public void BuildTree(CSCDModel scdModel)
        {
            _scdModel = scdModel;
            CSCDComponent component = scdModel.ScdComponent;
            configTree.BeginUpdate();
            configTree.Nodes.Clear();
            AddCategory("Options", component.Options);
            AddCategory("Properties", component.Properties);
            AddCategory("Micro Cut Slates", component.MicroCutSlates);
            AddCategory("Assays", component.Assays);
            AddCategory("Feeds", component.Feeds);
            AddCategory("Blenders", component.Blenders);
            AddCategory("Crude Columns", component.CrudeColumns);
            AddCategory("Splitters", component.Splitters);
            AddCategory(CVariableSet.VariableInputSetsTreeLabel, component.InputSets);
            AddCategory(CVariableSet.VariableOutputSetsTreeLabel, component.OutputSets);
            configTree.EndUpdate();
        }

        /// <summary>
        /// Does not clear _scdModel, so handlers still have the last model after a close.
        /// </summary>
        public void ClearTree() { configTree.Nodes.Clear(); }

        public void EnableFileOpen() { openItem.Enabled = true; }
        public void DisableFileOpen() { openItem.Enabled = false; }
        public void EnableClose() { closeItem.Enabled = true; }
        public void DisableClose() { closeItem.Enabled = false; }
        public void EnableSave() { saveItem.Enabled = true; }
        public void DisableSave() { saveItem.Enabled = false; }
        public void EnableSaveAs() { saveAsItem.Enabled = true; }
        public void DisableSaveAs() { saveAsItem.Enabled = false; }
        public void EnableSavePruned() { savePrunedItem.Enabled = true; }
        public void DisableSavePruned() { savePrunedItem.Enabled = false; }
        /// <summary>
        /// Saving XLP and generating the matrix are enabled and disabled together.
        /// </summary>
        public void EnableSaveXLP() { saveXlpItem.Enabled = true; matrixItem.Enabled = true; }
        public void DisableSaveXLP() { saveXlpItem.Enabled = false; matrixItem.Enabled = false; }
        /// <summary>
        /// One switch covers Solve, EO Solve, Reset Values and Sync together.
        /// </summary>
        public void EnableRunSolve() { solveItem.Enabled = eoSolveItem.Enabled = resetItem.Enabled = syncItem.Enabled = true; }
        public void DisableRunSolve() { solveItem.Enabled = eoSolveItem.Enabled = resetItem.Enabled = syncItem.Enabled = false; }
        public void EnableSaveMicrocut() { saveMicrocutItem.Enabled = true; }
        public void DisableSaveMicrocut() { saveMicrocutItem.Enabled = false; }

        public void EnableAdd() { addItem.Enabled = true; }
        public void DisableAdd() { addItem.Enabled = false; }
        public void EnableEdit() { editItem.Enabled = true; }
        public void DisableEdit() { editItem.Enabled = false; }
        public void EnableExclude() { excludeItem.Enabled = true; }
        public void DisableExclude() { excludeItem.Enabled = false; }
        public void EnableRemove() { removeItem.Enabled = true; }
        public void DisableRemove() { removeItem.Enabled = false; }
        public void CheckExclude() { excludeItem.Checked = true; }
        public void UnCheckExclude() { excludeItem.Checked = false; }

        public void UpdateViewStatus(string statusMsg)
        {
            statusLabel.Text = statusMsg;
        }

        /// <summary>
        /// Replacing the items drops their check marks, so the crude column selection starts empty.
        /// </summary>
        public void LoadSimulationCrudeColumns(string[] crudeColumns)
        {
            crudeColumnList.Items.Clear();
            crudeColumnList.Items.AddRange(crudeColumns);
        }

        public void LoadSimulationProperties(string[] properties)
        {
            propertyList.Items.Clear();
            propertyList.Items.AddRange(properties);
        }

        public void LoadAssaysCrudes(string[] assays)
        {
            assayCrudes.Items.Clear();
            assayCrudes.Items.AddRange(assays);
        }

        public void LoadAssaysProperties(string[] properties)
        {
            assayProperties.Items.Clear();
            assayProperties.Items.AddRange(properties);
        }

        /// <summary>
        /// Rebuilds the grid with eight fixed columns, and the yield header shows the basis it is
        /// given. Any earlier property columns and chart rows go with ClearGrid.
        /// </summary>
        public void InitializeGrid(string yieldBasis)
        {
            ClearGrid();
            simulationGrid.Columns.Add("Column", "Column");
            simulationGrid.Columns.Add("Product", "Product");
            simulationGrid.Columns.Add(YieldColumn, "Yield (" + yieldBasis + ")");
            simulationGrid.Columns.Add("SPG", "SPG");
            simulationGrid.Columns.Add(EcpColumn, "ECP");
            simulationGrid.Columns.Add("SITOP", "SI Top");
            simulationGrid.Columns.Add("SIBOT", "SI Bottom");
            simulationGrid.Columns.Add("ECPOFFSET", "ECP Offset");
            foreach (DataGridViewColumn column in simulationGrid.Columns)
            {
                // Only ECP, SI top, SI bottom and ECP offset are editable; these are the four
                // names OnCellEndEdit sends back to the model.
                column.ReadOnly = !(column.Name == EcpColumn || column.Name == "SITOP" || column.Name == "SIBOT" || column.Name == "ECPOFFSET");
            }
        }

        public void ClearGrid()
        {
            simulationGrid.Rows.Clear();
            simulationGrid.Columns.Clear();
            chartGrid.Rows.Clear();
            chartGrid.Columns.Clear();
            _gridProperties = new string[0];
        }

        public void UpdateGridListView(ISimulationCrudeColumn crudeColumn)
        {
            UpdateViewStatus(crudeColumn.Name + ": feed " + crudeColumn.FeedSource);
        }

        public void UpdatePropertiesInGrid(string[] properties)
        {
            // Every column from index 8 on is a property column, so removing index 8 repeatedly
            // drops all of them; for example, eleven columns take three removals. Rows already in
            // the grid get empty cells in the new columns until UpdateGridData refills them.
            while (simulationGrid.Columns.Count > 8)
            {
                simulationGrid.Columns.RemoveAt(8);
            }
            // Null is treated as no properties.
            _gridProperties = (properties == null) ? new string[0] : properties;
            foreach (string property in _gridProperties)
            {
                // The "P_" prefix keeps a property named like a fixed column, such as ECP, from
                // clashing with it.
                simulationGrid.Columns.Add("P_" + property, property);
                simulationGrid.Columns["P_" + property].ReadOnly = true;
            }
        }

        public void UpdateGridDataTable(ArrayList crudeColumns)
        {
            UpdateGridData(crudeColumns);
        }

        /// <summary>
        /// For each crude column, pure products are listed first and then product cuts. Cells are
        /// placed by position: eight fixed cells, then one per entry of _gridProperties. The
        /// columns match only when UpdatePropertiesInGrid was given the same list.
        /// </summary>
        public void UpdateGridData(ArrayList crudeColumns)
        {
            _gridColumns = crudeColumns;
            simulationGrid.Rows.Clear();
            foreach (CSimulationCrudeColumn crudeColumn in crudeColumns)
            {
                foreach (CSimulationPureProduct product in crudeColumn.PureProducts)
                {
                    // The four nulls keep the places of ECP, SI top, SI bottom and ECP offset,
                    // which pure products lack.
                    ArrayList row = new ArrayList(new object[] { crudeColumn.Name, product.Name, product.YieldValue, product.SpgValue, null, null, null, null });
                    AddPropertyCells(row, product.PropertyValues);
                    simulationGrid.Rows.Add(row.ToArray());
                }
                foreach (CSimulationProductCut cut in crudeColumn.ProductCuts)
                {
                    ArrayList row = new ArrayList(new object[] { crudeColumn.Name, cut.Name, cut.YieldValue, cut.SpgValue, cut.EcpValue, cut.SitopValue, cut.SibotValue, cut.EcpOffsetValue });
                    AddPropertyCells(row, cut.PropertyValues);
                    simulationGrid.Rows.Add(row.ToArray());
                }
            }
        }

        public void AddRecentFile(string fileName)
        {
            // A name already in the list is not added again. The comparison is on exact text, so
            // the same path in other casing counts as new.
            foreach (ToolStripItem item in recentItem.DropDownItems)
            {
                if (item.Text == fileName)
                {
                    return;
                }
            }
            ToolStripMenuItem fileItem = new ToolStripMenuItem(fileName);
            // The handler captures this item's fileName and reopens it through the control.
            fileItem.Click += delegate { _scdControl.OpenFile(fileName); };
            recentItem.DropDownItems.Add(fileItem);
        }

        #endregion

        #region event handlers

        private void AddCategory(string label, ArrayList items)
        {
            // For example, three feeds give "Feeds (3)". OnAdd later rewrites the number after the
            // last '('.
            TreeNode node = new TreeNode(label + " (" + items.Count + ")");
            // The tag is the category list itself. NewObject finds the category by matching this
            // reference against the component's lists.
            node.Tag = items;
            foreach (CSCDBase item in items)
            {
                node.Nodes.Add(item.CreateTreeNode());
            }
            configTree.Nodes.Add(node);
        }

        private void AddPropertyCells(ArrayList row, Hashtable propertyValues)
        {
            foreach (string property in _gridProperties)
            {
                // A property that is missing from the product's table, or that holds something
                // other than CSimulationData, gives an empty cell.
                CSimulationData data = (propertyValues == null) ? null : propertyValues[property] as CSimulationData;
                row.Add(data == null ? null : (object)data.DataValue);
            }
        }

        private ArrayList CheckedItems(CheckedListBox list)
        {
            // A copy is taken, so callers walk a snapshot of the checked items.
            return new ArrayList(list.CheckedItems);
        }

        private void BeginInvokeIfShown(MethodInvoker method)
        {
            // BeginInvoke needs a window handle. Before the form has one, the method runs at once
            // instead.
            if (IsHandleCreated)
            {
                BeginInvoke(method);
            }
            else
            {
                method();
            }
        }

        private void UpdateSelection()
        {
            // Checks made before a case is open are ignored.
            if (_scdModel == null || !_scdModel.IsFileOpen)
            {
                return;
            }
            Report(0, "Ready");
            _scdModel.ProcessProperty(CheckedItems(propertyList), CheckedItems(crudeColumnList));
        }

        private void OnExclude(object sender, EventArgs e)
        {
            TreeNode node = configTree.SelectedNode;
            if (node != null)
            {
                // A checked Exclude item sets the excluded state, and an unchecked one sets
                // included. The control may replace the node through the ref.
                _scdControl.SetConfigState(excludeItem.Checked ? CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED
                                                               : CSCDComponentConfigState.COMP_CONFIGSTATE_INCLUDED, ref node);
            }
        }

        /// <summary>
        /// Add on a category (or on a blender, or its feed list, for a blender feed; on a slate's micro-cut list for a
        /// micro-cut): a new object of the category's type, its fields edited, then added through the control.
        /// </summary>
        private void OnAdd(object sender, EventArgs e)
        {
            // parent starts as the selected node. NewObject changes it only for a blender feed.
            TreeNode node = configTree.SelectedNode;
            TreeNode parent = node;
            CSCDBase scdObject = (node == null) ? null : NewObject(node, ref parent);
            if (scdObject == null)
            {
                UpdateViewStatus("Select a category to add to");
                return;
            }
            if (EditFields(scdObject, "Add"))
            {
                // the new node goes into its list (a blender's feeds, not beside them), whose label counts it
                TreeNode added = _scdControl.Add(scdObject.CreateTreeNode(), parent);
                // For a blender node, its first child is taken as its feed list; otherwise the
                // selected node is the list.
                TreeNode list = (node.Tag is CBlender) ? node.Nodes[0] : node;
                if (added != null)
                {
                    // The control attaches the new node under parent. When that is the blender
                    // node itself, the node is moved into the feed list.
                    if (added.Parent != list)
                    {
                        added.Remove();
                        list.Nodes.Add(added);
                    }
                    // Keeps the label up to its last '(' and puts in the new count; for example,
                    // "Feeds (3)" with a fourth node becomes "Feeds (4)".
                    list.Text = list.Text.Substring(0, list.Text.LastIndexOf('(')) + "(" + list.Nodes.Count + ")";
                }
            }
        }

        /// <summary>
        /// Edit: the selected object's fields, applied through the control; cancelled or refused, the object gets
        /// back the values the model has.
        /// </summary>
        private void OnEdit(object sender, EventArgs e)
        {
            TreeNode node = configTree.SelectedNode;
            CSCDBase scdObject = (node == null) ? null : node.Tag as CSCDBase;
            if (scdObject == null)
            {
                return;
            }
            // Takes a snapshot of every property value through TypeDescriptor, the same properties
            // the PropertyGrid edits, so they can be put back.
            PropertyDescriptorCollection fields = TypeDescriptor.GetProperties(scdObject);
            object[] values = new object[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                values[i] = fields[i].GetValue(scdObject);
            }
            TreeNode parent = node.Parent;
            // Walks up past category nodes, whose tags are lists, to the nearest object node.
            // Objects directly under a root category get null.
            while (parent != null && !(parent.Tag is CSCDBase))
            {
                parent = parent.Parent;
            }
            // Because of the ||, the model's Edit runs only after OK. A cancel or a nonzero code
            // restores the snapshot.
            if (!EditFields(scdObject, "Edit " + scdObject.Name) || _scdControl.Edit(ref node, parent) != 0)
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    // Only writable properties are set back from the snapshot.
                    if (!fields[i].IsReadOnly)
                    {
                        fields[i].SetValue(scdObject, values[i]);
                    }
                }
                return;
            }
            // node now refers to the rebuilt node, through the ref, and it becomes selected again.
            configTree.SelectedNode = node;
        }

        /// <summary>
        /// A new object for the category node; parent becomes the node the model adds it under.
        /// </summary>
        private CSCDBase NewObject(TreeNode node, ref TreeNode parent)
        {
            CSCDComponent component = _scdModel.ScdComponent;
            // The two arrays are parallel: entry i of one matches entry i of the other, so Feeds
            // gives a CChargeFeed. Options and the variable sets have no entry, so Add on them
            // falls through.
            object[] categories = { component.Properties, component.MicroCutSlates, component.Assays, component.Feeds,
                component.Blenders, component.CrudeColumns, component.Splitters };
            Type[] types = { typeof(CProperty), typeof(CMCSlate), typeof(CAssay), typeof(CChargeFeed),
                typeof(CBlender), typeof(CCrudeColumn), typeof(CSplitter) };
            int index = Array.IndexOf(categories, node.Tag);
            if (index >= 0)
            {
                // The chosen type is built through its public parameterless constructor.
                return (CSCDBase)Activator.CreateInstance(types[index]);
            }
            // A blender node, or a list node directly under a blender, gets a new CFeed. In both
            // cases parent becomes the blender node.
            if (node.Tag is CBlender || (node.Parent != null && node.Parent.Tag is CBlender && node.Tag is ArrayList))
            {
                parent = (node.Tag is CBlender) ? node : node.Parent;
                return new CFeed();
            }
            // A slate's micro-cut list is a node whose Tag is that slate's MicroCuts list and
            // whose parent's Tag is the slate. The new micro-cut takes the slate's name.
            CMCSlate slate = (node.Parent == null) ? null : node.Parent.Tag as CMCSlate;
            if (slate != null && node.Tag == slate.MicroCuts)
            {
                CMicroCut microCut = new CMicroCut();
                microCut.SlateName = slate.Name;
                return microCut;
            }
            return null;
        }

        /// <summary>
        /// The object's fields in a property grid; true when the user says OK.
        /// </summary>
        private bool EditFields(CSCDBase scdObject, string title)
        {
            // The using block disposes the dialog, and with it the grid and buttons, once
            // ShowDialog returns.
            using (Form dialog = new Form())
            {
                PropertyGrid grid = new PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.SelectedObject = scdObject;
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Height = 35;
                // With RightToLeft flow, the first control added, Cancel, sits rightmost and OK
                // sits to its left.
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                dialog.Text = title;
                dialog.Size = new Size(400, 450);
                dialog.StartPosition = FormStartPosition.CenterParent;
                // Enter acts as OK and Esc acts as Cancel.
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.Add(grid);
                dialog.Controls.Add(buttons);
                // Passing this as owner makes the dialog modal over the main window and centers it
                // there.
                return dialog.ShowDialog(this) == DialogResult.OK;
            }
        }

        private void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = simulationGrid.Rows[e.RowIndex];
            // Only the product name identifies the row to the model; the crude column name is not
            // sent.
            string product = (string)row.Cells["Product"].Value;
            double value;
            // Text that does not parse as a double in the current culture is ignored, and the cell
            // keeps what was typed.
            if (!double.TryParse(Convert.ToString(row.Cells[e.ColumnIndex].Value), out value))
            {
                return;
            }
            // Only the four editable columns reach the model; any other column falls through the
            // switch.
            switch (simulationGrid.Columns[e.ColumnIndex].Name)
            {
                case EcpColumn:
                    _scdModel.UpdateProductECPValue(product, value);
                    break;
                case "SITOP":
                    _scdModel.UpdateProductSITOPValue(product, value);
                    break;
                case "SIBOT":
                    _scdModel.UpdateProductSIBOTValue(product, value);
                    break;
                case "ECPOFFSET":
                    _scdModel.UpdateProductECPOFFSETValue(product, value);
                    break;
            }
        }

        private void OnProductSelected(object sender, EventArgs e)
        {
            if (simulationGrid.CurrentRow == null || _scdModel == null)
            {
                return;
            }
            string columnName = (string)simulationGrid.CurrentRow.Cells["Column"].Value;
            string productName = (string)simulationGrid.CurrentRow.Cells["Product"].Value;
            // A row matches a cut when both its column name and product name agree. Pure product
            // rows find no cut, so the chart stays as it was.
            foreach (CSimulationCrudeColumn crudeColumn in _gridColumns)
            {
                CSimulationProductCut cut = crudeColumn.GetProductCut(productName);
                if (crudeColumn.Name == columnName && cut != null)
                {
                    ShowChart("TBP", productName + " flow/dT", _scdModel.GetProductCutChartData(crudeColumn, cut));
                }
            }
        }

        private void OnAssaySelected(object sender, EventArgs e)
        {
            if (assayCrudes.SelectedItem != null && assayProperties.SelectedItem != null)
            {
                // The chart is drawn only when both a crude and a property are chosen; choosing
                // the first one alone changes nothing.
                ShowChart("Mid BP", (string)assayProperties.SelectedItem,
                    _scdModel.GetMicroCutChartData((string)assayCrudes.SelectedItem, (string)assayProperties.SelectedItem));
            }
        }

        private void ShowChart(string xLabel, string yLabel, double[,] chartData)
        {
            chartGrid.Rows.Clear();
            chartGrid.Columns.Clear();
            chartGrid.Columns.Add("X", xLabel);
            chartGrid.Columns.Add("Y", yLabel);
            // Row i takes x from [i,0] and y from [i,1]. Null data leaves an empty chart with only
            // its headers.
            for (int i = 0; chartData != null && i < chartData.GetLength(0); i++)
            {
                chartGrid.Rows.Add(chartData[i, 0], chartData[i, 1]);
            }
        }

        private void Report(int retVal, string message)
        {
            // Gives the same messages as the control's Report, for model calls the form makes
            // directly.
            UpdateViewStatus(retVal == 0 ? message : "Failed (error " + retVal + ")");
        }

        #endregion
    }
}

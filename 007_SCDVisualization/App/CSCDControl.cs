/*
 * Carries commands between an ISCDView and a CSCDModel. File commands first ask for a path through
 * a file dialog, then call the model, whose int result is 0 on success and decides the status line
 * message. The constructor registers the view with the model, subscribes to the model's status
 * event and puts the view in the closed state. Opening a case builds the tree and switches to the
 * open state, and closing reverses this. Adding or editing a feed or product cut resets the values
 * of crude columns that have had a first pass.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SCDVisualization.SCDModel;

namespace SCDVisualization
{
    /// <summary>
    /// The SCD control: carries the commands of the view to the model (asking the user for
    /// file names) and brings the view up to date with the result.
    /// </summary>
    public class CSCDControl : ISCDControl
    {
        /// <summary>
        /// Each filter is a FileDialog "description|pattern" pair list, and each one offers an All
        /// files choice as well.
        /// </summary>
        private const string ScdFileFilter = "SCD case (*.scd)|*.scd|All files (*.*)|*.*";
        private const string XlpFileFilter = "XLP matrix (*.xlp)|*.xlp|All files (*.*)|*.*";

        private CSCDModel _scdModel;
        private ISCDView _scdView;

        public CSCDControl(CSCDModel scdModel, ISCDView scdView)
        {
            _scdModel = scdModel;
            _scdView = scdView;
            _scdModel.AddSCDView(scdView);
            // The model raises this event with a CSCDStatus as sender, which UpdateStatus casts to
            // read the message.
            _scdModel.UpdateModelStatus += new EventHandler(this.UpdateStatus);
            // With no file open yet, the view starts with Open enabled and every case command
            // disabled.
            SetClosedState();
        }

        #region file commands

        public void OpenFile()
        {
            // A cancelled dialog gives null, and nothing happens.
            string fileName = AskFileName(new OpenFileDialog(), ScdFileFilter);
            if (fileName != null)
            {
                OpenFile(fileName);
            }
        }

        /// <summary>
        /// Opens the case; the model takes Windows paths (it splits them at '\').
        /// </summary>
        public void OpenFile(string fileName)
        {
            // GetFullPath resolves a relative name against the current directory, and slashes
            // become backslashes for the model. For example, "cases/a.scd" with current directory
            // C:\work becomes C:\work\cases\a.scd.
            string scdFile = Path.GetFullPath(fileName).Replace('/', '\\');
            int retVal = _scdModel.OpenFile(scdFile);
            // On a nonzero code, the tree, the recent list and the menu state stay as they were.
            if (retVal != 0)
            {
                _scdView.UpdateViewStatus("Cannot open " + fileName + " (error " + retVal + ")");
                return;
            }
            _scdView.BuildTree(_scdModel);
            // The normalized full path goes into the recent list, so a later pick from that list
            // passes the same path back through OpenFile(string).
            _scdView.AddRecentFile(scdFile);
            SetOpenState();
            _scdView.UpdateViewStatus("Opened " + fileName);
        }

        public void SaveFile()
        {
            // Saves under the model's current file name, with no dialog.
            Report(_scdModel.SaveFile(), "Saved " + _scdModel.FileName);
        }

        public void SaveAsFile()
        {
            string fileName = AskFileName(new SaveFileDialog(), ScdFileFilter);
            if (fileName != null)
            {
                // Unlike OpenFile, this only replaces slashes and does not make the path absolute.
                Report(_scdModel.SaveAsFile(fileName.Replace('/', '\\')), "Saved " + fileName);
            }
        }

        public void SavePrunedFile()
        {
            string fileName = AskFileName(new SaveFileDialog(), ScdFileFilter);
            if (fileName != null)
            {
                Report(_scdModel.SavePrunedFile(fileName.Replace('/', '\\')), "Saved active configuration to " + fileName);
            }
        }

        public void SaveXLP()
        {
            string fileName = AskFileName(new SaveFileDialog(), XlpFileFilter);
            if (fileName != null)
            {
                Report(_scdModel.SaveXLP(fileName.Replace('/', '\\')), "Saved XLP matrix to " + fileName);
            }
        }

        public void SaveMicrocutFile(string[] crudeColumns)
        {
            // The crude column names are passed as the view gives them, and no dialog is shown.
            Report(_scdModel.SaveMicrocutFile(crudeColumns), "Saved micro-cut files");
        }

        public void Close()
        {
            // The && skips the model's Close when no file is open. The view is cleared only when
            // the model returns 0, so a refused close leaves everything on screen with no message.
            if (_scdModel.IsFileOpen && _scdModel.Close() == 0)
            {
                _scdView.ClearTree();
                _scdView.ClearGrid();
                SetClosedState();
                _scdView.UpdateViewStatus("Ready");
            }
        }

        #endregion

        #region modeling commands

        public TreeNode Add(TreeNode tnObject, TreeNode tnParent)
        {
            // The object to add travels in the node's Tag. A node without a CSCDBase tag is
            // refused before the model is called, and a null parent node gives the model a null
            // parent.
            CSCDBase scdObject = tnObject.Tag as CSCDBase;
            CSCDBase scdParent = (tnParent == null) ? null : tnParent.Tag as CSCDBase;
            if (scdObject == null || _scdModel.Add(scdObject, scdParent) != 0)
            {
                _scdView.UpdateViewStatus("Cannot add " + tnObject.Text);
                return null;
            }
            // The reset runs only after the model has accepted the object.
            RefreshSimulation(scdObject);
            // A new node is built from the object instead of reusing tnObject. It is attached
            // under tnParent here, but the caller gets it back and may move it.
            TreeNode node = scdObject.CreateTreeNode();
            if (tnParent != null)
            {
                tnParent.Nodes.Add(node);
            }
            return node;
        }

        /// <summary>
        /// Because tnObject is passed by ref, the caller's reference follows the rebuilt node that
        /// ReplaceNode puts in the old one's place. The model's code is returned, 0 on success.
        /// </summary>
        public int Edit(ref TreeNode tnObject, TreeNode tnParent)
        {
            CSCDBase scdObject = tnObject.Tag as CSCDBase;
            CSCDBase scdParent = (tnParent == null) ? null : tnParent.Tag as CSCDBase;
            int retVal = _scdModel.Edit(scdObject, scdParent);
            if (retVal == 0)
            {
                tnObject = ReplaceNode(tnObject, scdObject.CreateTreeNode());
                RefreshSimulation(scdObject);
            }
            else
            {
                _scdView.UpdateViewStatus("Cannot edit " + tnObject.Text);
            }
            return retVal;
        }

        public void Exclude(CSCDBase scdObject)
        {
            _scdModel.Exclude(scdObject);
        }

        public void Remove(CSCDBase scdObject)
        {
            _scdModel.Remove(scdObject);
        }

        public void BuildContextMenu(TreeNode tnObject)
        {
            // A null node, or a category node whose Tag is a list and not a CSCDBase, disables
            // both Exclude and Edit.
            CSCDBase scdObject = (tnObject == null) ? null : tnObject.Tag as CSCDBase;
            if (scdObject == null)
            {
                _scdView.DisableExclude();
                _scdView.DisableEdit();
                return;
            }
            _scdView.EnableExclude();
            _scdView.EnableEdit();
            // The Exclude check mark mirrors the object's current state, so a click on it asks for
            // the opposite state.
            if (scdObject.ConfigState == CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED)
            {
                _scdView.CheckExclude();
            }
            else
            {
                _scdView.UnCheckExclude();
            }
        }

        public void SetConfigState(int configState, ref TreeNode tnObject)
        {
            CSCDBase scdObject = tnObject.Tag as CSCDBase;
            // The model gets the node's FullPath, which is the labels from the root joined by the
            // tree's PathSeparator. On success the node is rebuilt so its look follows the new
            // state; on failure nothing changes and no message is shown.
            if (scdObject != null && _scdModel.SetSCDObjectConfigState(scdObject, tnObject.FullPath, configState) == 0)
            {
                tnObject = ReplaceNode(tnObject, scdObject.CreateTreeNode());
            }
        }

        public string[] GetBlendRules()
        {
            return _scdModel.GetBlendRules();
        }

        public void Solve(string selectedCrudeColumn)
        {
            Report(_scdModel.Solve(selectedCrudeColumn), "Solved " + selectedCrudeColumn);
        }

        #endregion

        #region private methods

        private string AskFileName(FileDialog dialog, string filter)
        {
            dialog.Filter = filter;
            // Only OK returns a file name. Cancel or closing the dialog gives null, which every
            // caller treats as doing nothing.
            return (dialog.ShowDialog() == DialogResult.OK) ? dialog.FileName : null;
        }

        private TreeNode ReplaceNode(TreeNode oldNode, TreeNode newNode)
        {
            // A child node is replaced inside its parent's collection, and a root node inside the
            // TreeView's. For a node in neither, nothing is placed in the tree, yet newNode is
            // still returned.
            TreeNodeCollection nodes = (oldNode.Parent != null) ? oldNode.Parent.Nodes
                : (oldNode.TreeView != null ? oldNode.TreeView.Nodes : null);
            if (nodes != null)
            {
                int index = oldNode.Index;
                // Removing and then inserting at the same index keeps the sibling order; for
                // example, the third of five children stays third.
                nodes.RemoveAt(index);
                nodes.Insert(index, newNode);
            }
            return newNode;
        }

        /// <summary>
        /// After a feed or a product cut changed in the model, the columns solved so far take the model's feed rates
        /// and cut points again (the model's ResetValues, which solves them), so that a Solve uses them.
        /// </summary>
        private void RefreshSimulation(CSCDBase scdObject)
        {
            // Objects of other types leave the simulation values alone.
            if (scdObject is CFeed || scdObject is CProductCut)
            {
                foreach (CSimulationComponent component in _scdModel.ScdSimulationComponents)
                {
                    // Only columns with a first pass are reset; the others are skipped.
                    if (component.HasFirstPass)
                    {
                        _scdModel.ResetValues(component.CrudeColumn.Name);
                    }
                }
            }
        }

        private void Report(int retVal, string message)
        {
            // Code 0 shows the given message, and any other code shows the number; for example, 3
            // gives "Failed (error 3)".
            _scdView.UpdateViewStatus(retVal == 0 ? message : "Failed (error " + retVal + ")");
        }

        private void UpdateStatus(object sender, EventArgs e)
        {
            // The message is carried by the sender, not by the EventArgs.
            _scdView.UpdateViewStatus(((CSCDStatus)sender).StatusMessage);
        }

        private void SetOpenState()
        {
            // Mirrors SetClosedState but leaves Edit, Exclude and Remove alone. BuildContextMenu
            // enables Edit and Exclude per clicked node, and no call in this class enables Remove.
            _scdView.DisableFileOpen();
            _scdView.EnableClose();
            _scdView.EnableSave();
            _scdView.EnableSaveAs();
            _scdView.EnableSavePruned();
            _scdView.EnableSaveXLP();
            _scdView.EnableRunSolve();
            _scdView.EnableSaveMicrocut();
            _scdView.EnableAdd();
            _scdView.EnableTab();
        }

        private void SetClosedState()
        {
            _scdView.EnableFileOpen();
            _scdView.DisableClose();
            _scdView.DisableSave();
            _scdView.DisableSaveAs();
            _scdView.DisableSavePruned();
            _scdView.DisableSaveXLP();
            _scdView.DisableRunSolve();
            _scdView.DisableSaveMicrocut();
            _scdView.DisableAdd();
            _scdView.DisableEdit();
            _scdView.DisableExclude();
            _scdView.DisableRemove();
            _scdView.DisableTab();
        }

        #endregion
    }
}

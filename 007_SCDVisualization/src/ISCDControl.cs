/*
 * Commands a UI controller offers over an open model: opening, the save variants and closing a
 * file, adding or editing tree nodes, excluding or removing model objects, changing config state,
 * reading blend rules and solving a chosen crude column. Edit and SetConfigState take the node by
 * ref, so an implementation can hand back a different node.
 */
using System.Windows.Forms;
using SCDVisualization.SCDModel;

namespace SCDVisualization {
    /// <summary>
    /// This class defines the interface for an SCD Control
    /// </summary>
    public interface ISCDControl {

        #region public methods
        void OpenFile();
        
        TreeNode Add(TreeNode tnObject, TreeNode tnParent);
        int Edit(ref TreeNode tnObject, TreeNode tnParent);
        void Exclude(CSCDBase scdObject);
        void Remove(CSCDBase scdObject);
        void SaveFile();
        void SaveAsFile();
        void SavePrunedFile();
        void SaveXLP();
        void SaveMicrocutFile(string[] crudeColumns);
        void Close();

        void BuildContextMenu(TreeNode tnObject);
        void SetConfigState(int configState, ref TreeNode tnObject);
        string[] GetBlendRules();
        void Solve(string selectedCrudeColumn);
        #endregion
    }
}

/*
 * Contract for the model behind the views. It tracks the open file and its root component, and
 * carries out the file, editing and solving operations, most of which return an int status.
 * Objects are added, edited, excluded or removed, some of them together with a parent, and saves
 * come in full, save-as, pruned and XLP forms. Solving runs for a named crude column in standard
 * or EO form, or first-pass on a simulation component. Views are attached through AddSCDView.
 */
using System.Collections;


namespace SCDVisualization.SCDModel {
    /// <summary>
    /// This class defines the interface for an SCD Model
    /// </summary>
    public interface ISCDModel {
        #region Member Properties
        string FileName {
            get;
            set;
        }
        bool IsFileOpen {
            get;
        }
        CSCDComponent ScdComponent {
            get;
            set;
        }
        #endregion

        #region public methods

        #region file operations
        int OpenFile(string fileName);
        #endregion

        #region modeling operations
        int Add(CSCDBase scdObject, CSCDBase scdParent);
        int Edit(CSCDBase scdObject, CSCDBase scdParent);
        int Exclude(CSCDBase scdObject);
        int Remove(CSCDBase scdObject);

        int SaveFile();
        int SaveAsFile(string fileName);
        int SavePrunedFile(string fileName);
        int SaveXLP(string fileName);
        int Close();

        /// <summary>
        /// The state is applied to the object together with the path of its tree node.
        /// </summary>
        int SetSCDObjectConfigState(CSCDBase scdObject, string treeNodePath, int configState);
        string[] GetBlendRules();
        string[] GetCrudeTypes();
        int Solve(string selectedCrudeColumn);
        int EOSolve(string selectedCrudeColumn);
        int FirstPassSolve(CSimulationComponent selectedCrudeColumn);

        int SyncSimulationToModel();
        int UpdateGrid(ArrayList crudeColumns);
        #endregion

        #region view set methods
        void AddSCDView(ISCDView scdView);
        #endregion

        #endregion
    }
}

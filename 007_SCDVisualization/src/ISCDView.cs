/*
 * Operations a view offers to the code that drives it. Each command is switched on or off through
 * its own Enable/Disable pair, and Exclude also has a check mark set through CheckExclude and
 * UnCheckExclude. The tree is rebuilt from a whole CSCDModel or cleared, and a status message can
 * be shown. The grid is fed with string lists of crude columns, properties and assays, set up for
 * a yield basis by InitializeGrid, and refreshed from crude column data through the Update
 * methods.
 */
using System.Collections;
using SCDVisualization.SCDModel;

namespace SCDVisualization {
    /// <summary>
    /// This class defines the interface for an SCD View
    /// </summary>
    public interface ISCDView {

        void EnableTab();
        void DisableTab();

        void BuildTree(CSCDModel scdModel);
        void ClearTree();

        void EnableFileOpen();
        void DisableFileOpen();
        void EnableClose();
        void DisableClose();
        void EnableSave();
        void DisableSave();
        void EnableSaveAs();
        void DisableSaveAs();
        void EnableSavePruned();
        void DisableSavePruned();
        void EnableSaveXLP();
        void DisableSaveXLP();
        void EnableRunSolve();
        void DisableRunSolve();
        void EnableSaveMicrocut();
        void DisableSaveMicrocut();

        void EnableAdd();
        void DisableAdd();
        void EnableEdit();
        void DisableEdit();
        void EnableExclude();
        void DisableExclude();
        void EnableRemove();
        void DisableRemove();
        void CheckExclude();
        void UnCheckExclude();

        void UpdateViewStatus(string statusMsg);

        void LoadSimulationCrudeColumns(string[] crudeColumns);
        void LoadSimulationProperties(string[] properties);
        void LoadAssaysCrudes(string[] assays);
        void LoadAssaysProperties(string[] properties);
        void InitializeGrid(string yieldBasis);
        void ClearGrid();
        void UpdateGridListView(ISimulationCrudeColumn crudeColumn);
        void UpdatePropertiesInGrid(string[] properties);
        void UpdateGridDataTable(ArrayList crudeColumns);
        void UpdateGridData(ArrayList crudeColumns);
        void AddRecentFile(string fileName);
    }
}

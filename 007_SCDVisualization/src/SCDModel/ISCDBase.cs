namespace SCDVisualization.SCDModel {
    /// <summary>
    /// This class defines the interface for an SCDBase object
    /// </summary>
    public interface ISCDBase {
        /// <summary>
        /// Read-only view of the object; CSCDBase adds the setters.
        /// </summary>
        string Name {
            get;
        }
        string Tag {
            get;
        }
        int ConfigState {
            get;
        }
    }
}

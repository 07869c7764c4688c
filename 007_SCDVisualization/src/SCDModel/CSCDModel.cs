using System;
using System.Collections;

using SCDVisualization.SCDAccess;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// Model class implementing ISCDModel.  It holds the case model data plus the simulation
    /// (solution) data after a case is simulated.
    /// The CSCDModel holds a reference to the COM access object, that is the data structure used to
    /// support the GUI TreeView data and the second data structure is used to support the datagrid CSCDView.
    /// </summary>
    public class CSCDModel : ISCDModel
    {
        #region Member Variables

        /// <summary>
        /// Overwritten by every constructor call, so it refers to the most recently constructed
        /// model.
        /// </summary>
        private static CSCDModel _single;
        /// <summary>
        /// Guards GenerateMatrix so the matrix is built once per open file; starts false by default
        /// and Close clears it again.
        /// </summary>
        private bool _isMatrixGenerated;

        /// <summary>
        /// Full path of the case file; InitializeModel sets it before the COM object is created,
        /// and SaveAsFile or SavePrunedFile replace it after a save to a different path, so
        /// SaveFile writes to the latest path.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Becomes true only after RestoreSCDFile succeeds in OpenFile and false again in Close;
        /// every save method returns 0 without writing while it is false.
        /// </summary>
        private bool _isFileOpen;

        /// <summary>
        /// Directory and base name of the open file, split at the last backslash; SaveAsFile and
        /// SavePrunedFile join them with a backslash to decide whether the target path differs from
        /// the current one.
        /// </summary>
        private string _scdDir;
        private string _scdFile;

        /// <summary>
        /// One wrapper shared by both process objects so they operate on the same COM object; Close
        /// replaces it with a fresh wrapper for the next open.
        /// </summary>
        protected CSCDWrapper _scdAccess;

        /// <summary>
        /// Input data loaded from the file for the tree view; Add appends objects to its lists only
        /// after the component process accepts them.
        /// </summary>
        private CSCDComponent _scdComponent;
        private CSCDComponentProcess _scdComponentProcess;
        private CSCDSimulationProcess _scdSimulationProcess;
        /// <summary>
        /// One CSimulationComponent per crude column, built by LoadSCDSimulation; the solver
        /// methods search it linearly by CrudeColumn.Name. It is null before OpenFile and after
        /// Close.
        /// </summary>
        private ArrayList _scdSimulationComponents;

        /// <summary>
        /// Holds the CrudeColumn objects of the components currently shown in the grid, not the
        /// components themselves; UpdateGrid rebuilds it and every solve passes the whole list to
        /// the view.
        /// </summary>
        private ArrayList _selectedCrudeColumns;

        /// <summary>
        /// Set only through AddSCDView; it stays null until then, and Close leaves it attached so
        /// the same view serves the next file.
        /// </summary>
        private ISCDView _scdView;

        #endregion Member Variables

        #region Events

        /// <summary>
        /// Raised by UpdateStatus whenever the status object of either process reports a change.
        /// </summary>
        public event EventHandler UpdateModelStatus;

        #endregion Events

        #region Properties

        /// <summary>
        /// Plain full-path accessor; setting it changes the path SaveFile writes to without
        /// touching ScdDir or ScdFile.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Read-only to callers; only OpenFile and Close change the backing flag.
        /// </summary>
        public bool IsFileOpen
        {
            get
            {
                return _isFileOpen;
            }
        }

        public string ScdDir
        {
            get
            {
                return _scdDir;
            }
            set
            {
                _scdDir = value;
            }
        }

        public string ScdFile
        {
            get
            {
                return _scdFile;
            }
            set
            {
                _scdFile = value;
            }
        }

        public CSCDComponent ScdComponent
        {
            get
            {
                return _scdComponent;
            }
            set
            {
                _scdComponent = value;
            }
        }

        /// <summary>
        /// Read-only view of the list built by OpenFile; callers get the live list, which is
        /// replaced on each open and nulled on Close.
        /// </summary>
        public ArrayList ScdSimulationComponents
        {
            get
            {
                return _scdSimulationComponents;
            }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// Creates the model, stores the instance reference and creates
        /// the COM access object.
        /// </summary>
        public CSCDModel()
        {
            // Records this instance in the static field before any other setup.
            _single = this;

            _fileName = null;
            _isFileOpen = false;

            _scdDir = null;
            _scdFile = null;

            // Only the wrapper is created here; no COM object exists until InitializeModel calls
            // XSCDcreate.
            _scdAccess = new CSCDWrapper();

            _scdComponent = null;
            _scdComponentProcess = null;
            _scdSimulationProcess = null;
            _scdSimulationComponents = null;

            _selectedCrudeColumns = null;

            _scdView = null;

            // Clears any subscribers of the event field; at construction the list is empty, so
            // UpdateStatus finds it null until the GUI subscribes.
            UpdateModelStatus = null;
        }

        #endregion Construction

        #region File Public Methods for APG Data from COM Object Model

        /// <summary>
        /// Vertically Integrated to create a SCD Component Process
        /// and a SCD Simulation Process along with the CScomponent process
        /// object.
        /// </summary>
        /// <param name="scdFile"></param>
        /// <returns></returns>
        private int InitializeModel(string scdFile)
        {
            int retVal = 0;

            // Stored before XSCDcreate, so FileName holds the new path even when creation fails
            // and the method returns early.
            _fileName = scdFile;

            // LastIndexOf starting at the last character searches the whole string from the end.
            // For C:\cases\a.scd the position is 8, giving base name a.scd and directory C:\cases.
            // A path with no backslash gives position -1, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            int position = scdFile.LastIndexOf("\\", scdFile.Length - 1);
            string baseFile = scdFile.Substring(position + 1, scdFile.Length - (position + 1));
            string directory = scdFile.Substring(0, position);

            // A nonzero code returns before any process object, component or list is created,
            // leaving those fields as they were before this call.
            retVal = _scdAccess.XSCDcreate(0, directory, directory, null);
            if (retVal != 0)
            {
                return retVal;
            }

            // Both processes receive the same wrapper, so component edits and simulation passes
            // act on one COM object.
            _scdComponentProcess = new CSCDComponentProcess(_scdAccess);
            _scdSimulationProcess = new CSCDSimulationProcess(_scdAccess);

            // Fresh containers on every initialization, so reopening discards the component data
            // and selection built for the previous file.
            _scdComponent = new CSCDComponent();
            _scdSimulationComponents = new System.Collections.ArrayList();

            _selectedCrudeColumns = new System.Collections.ArrayList();

            // Both status sources funnel into UpdateStatus; the process objects are new on each
            // call, so the handler is attached once per object.
            _scdComponentProcess.ScdStatus.UpdateSCDStatus += new EventHandler(this.UpdateStatus);
            _scdSimulationProcess.ScdStatus.UpdateSCDStatus += new EventHandler(this.UpdateStatus);

            return retVal;
        }

        /// <summary>
        /// Public method to open an SCD file.  Creates the basic XSCD
        /// COM object and reads in the SCD file. The SCDComponentProcess
        /// object will create the CSCDComponent object that holds the 
        /// associated input data that is listed in the GUI TreeView.
        /// </summary>
        /// <param name="scdFile"></param>
        /// <returns></returns>
        public int OpenFile(string scdFile)
        {
            int retVal = 0;

            // Runs on every call, even with a file already open, recreating the COM object and
            // both processes before anything is read.
            retVal = InitializeModel(scdFile);
            if (retVal != 0)
            {
                return retVal;
            }

            // Same split as in InitializeModel; for C:\cases\a.scd this yields a.scd and C:\cases.
            int position = scdFile.LastIndexOf("\\", scdFile.Length - 1);
            string baseFile = scdFile.Substring(position + 1, scdFile.Length - (position + 1));
            string directory = scdFile.Substring(0, position);

            // The file is restored only when no file is marked open; if the flag is still set from
            // an earlier open without Close, the restore is skipped and ScdDir and ScdFile keep
            // their earlier values while FileName holds the new path.
            if (false == _isFileOpen)
            {
                retVal = _scdComponentProcess.RestoreSCDFile(scdFile);
                if (retVal != 0)
                {
                    return retVal;
                }

                ScdDir = directory;
                ScdFile = baseFile;
                _isFileOpen = true;
            }

            // This load code is not checked here; simulation loading and both view updates run
            // regardless, and this code is what the caller finally receives.
            retVal = _scdComponentProcess.LoadSCDComponent(_scdComponent);
          
            // Replaces the empty list created in InitializeModel with one simulation component per
            // crude column of the loaded data.
            _scdSimulationComponents = _scdSimulationProcess.LoadSCDSimulation(_scdComponent);
            // Requires a view attached through AddSCDView, since UpdateSimulationView calls it
            // immediately and a null view throws NullReferenceException.
            UpdateSimulationView(_scdSimulationComponents, this.ScdComponent.Properties);
            UpdateAssaysView(this.ScdComponent.Assays, this.ScdComponent.Properties);

            return retVal;
        }

        /// <summary>
        /// Generic method to add scd objects to the component object.
        /// </summary>
        /// <param name="scdObject"></param>
        /// <param name="scdParent"></param>
        /// <returns></returns>
        public int Add(CSCDBase scdObject, CSCDBase scdParent)
        {
            int retVal = 0;

            // The type tests run in order and the first match wins, so an object matching several
            // of these types is handled by the earliest branch. A type matching none returns 0
            // with nothing done.
            if (scdObject is CChargeFeed)
            {
                // The in-memory list is extended only when the process returns 0, keeping the tree
                // data in step with the COM object; a nonzero code leaves the list unchanged and
                // is returned.
                retVal = _scdComponentProcess.AddFeed((CChargeFeed)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.Feeds.Add((CChargeFeed)scdObject);
                }
            }
            else if (scdObject is CProperty)
            {
                retVal = _scdComponentProcess.AddProperty((CProperty)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.Properties.Add((CProperty)scdObject);
                }
            }
            else if (scdObject is CMCSlate)
            {
                retVal = _scdComponentProcess.AddMCSlate((CMCSlate)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.MicroCutSlates.Add((CMCSlate)scdObject);
                }
            }
            else if (scdObject is CMicroCut)
            {
                // A successful micro cut addition is not recorded in any CSCDComponent list.
                retVal = _scdComponentProcess.AddMicroCut((CMicroCut)scdObject);
                if (retVal == 0)
                {
                }
            }
            else if (scdObject is CAssay)
            {
                retVal = _scdComponentProcess.AddAssay((CAssay)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.Assays.Add((CAssay)scdObject);
                }
            }
            else if (scdObject is CBlender)
            {
                retVal = _scdComponentProcess.AddBlender((CBlender)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.Blenders.Add((CBlender)scdObject);
                }
            }
            else if (scdObject is CCrudeColumn)
            {
                retVal = _scdComponentProcess.AddCrudeColumn((CCrudeColumn)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.CrudeColumns.Add((CCrudeColumn)scdObject);
                }
            }
            else if (scdObject is CSplitter)
            {
                retVal = _scdComponentProcess.AddSplitter((CSplitter)scdObject);
                if (retVal == 0)
                {
                    _scdComponent.Splitters.Add((CSplitter)scdObject);
                }
            }
            else if (scdObject is CFeed)
            {
                // The feed is attached to its parent blender through the process only. scdParent
                // is cast to CBlender, so a non-null parent of another type throws
                // InvalidCastException; nothing is added to the local collections.
                retVal = _scdComponentProcess.AddBlenderFeed((CBlender)scdParent, (CFeed)scdObject);
            }
            return retVal;
        }

        /// <summary>
        /// Generic method used to edit SCD object properties
        /// </summary>
        /// <param name="scdObject"></param>
        /// <param name="scdParent"></param>
        /// <returns></returns>
        public int Edit(CSCDBase scdObject, CSCDBase scdParent)
        {
            int retVal = 0;

            // Only charge feeds, product cuts and product streams are edited; any other object
            // returns 0 unchanged.
            if (scdObject is CChargeFeed)
            {
                retVal = _scdComponentProcess.EditFeed((CChargeFeed)scdObject);
            }
            else if (scdObject is CProductCut)
            {
                retVal = _scdComponentProcess.EditProductCut((CProductCut)scdObject);
            }
            else if (scdObject is CProductStream)
            {
                // A product stream is edited through its parent, which is cast to CSplitter, so
                // the parent has to be a splitter or null.
                retVal = _scdComponentProcess.EditSplitter((CSplitter)scdParent, (CProductStream)scdObject);
            }
            return retVal;
        }

        /// <summary>
        /// Generic method used to exclude SCD object
        /// </summary>
        /// <param name="scdObject"></param>
        /// <returns></returns>
        public int Exclude(CSCDBase scdObject)
        {
            return 0;
        }

        /// <summary>
        /// Generic method used to remove SCD object
        /// </summary>
        /// <param name="scdObject"></param>
        /// <returns></returns>
        public int Remove(CSCDBase scdObject)
        {
            return 0;
        }

        /// <summary>
        /// Saves the SCD object by appending changes into
        /// original file.
        /// </summary>
        /// <returns></returns>
        public int SaveFile()
        {
            int retVal = 0;
            // With no file open this returns 0 without writing anything.
            if (IsFileOpen)
            {
                retVal = _scdComponentProcess.SaveSCDFile(FileName);
            }
            return retVal;
        }

        /// <summary>
        /// Performs a SaveFile operation and creates a new file
        /// name to save the associated data.
        /// </summary>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public int SaveAsFile(string newFileName)
        {
            int retVal = 0;
            if (IsFileOpen)
            {
                retVal = _scdComponentProcess.SaveSCDFile(newFileName);
                // The model is repointed only when the save succeeds and the target differs from
                // ScdDir plus backslash plus ScdFile; string.Equals is ordinal, so a path
                // differing only in letter case counts as different and is split and stored again.
                if ((retVal == 0) && (false == newFileName.Equals(ScdDir + "\\" + ScdFile)))
                {
                    // Example: D:\out\b.scd gives position 6, ScdFile b.scd and ScdDir D:\out;
                    // FileName then takes the full path, so later SaveFile calls write there. The
                    // path needs at least one backslash.
                    int position = newFileName.LastIndexOf("\\", newFileName.Length - 1);
                    this.ScdFile = newFileName.Substring(position + 1, newFileName.Length - (position + 1));
                    this.ScdDir = newFileName.Substring(0, position);
                    this.FileName = newFileName;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Saves a pruned version of the file by stripping off the
        /// SIMEXECUTIVE tag.
        /// </summary>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public int SavePrunedFile(string newFileName)
        {
            int retVal = 0;
            if (IsFileOpen)
            {
                // Same repointing as SaveAsFile, so after a successful pruned save to another path
                // the model treats the pruned file as its current file.
                retVal = _scdComponentProcess.SavePrunedSCDFile(newFileName);
                if ((retVal == 0) && (false == newFileName.Equals(ScdDir + "\\" + ScdFile)))
                {
                    int position = newFileName.LastIndexOf("\\", newFileName.Length - 1);
                    this.ScdFile = newFileName.Substring(position + 1, newFileName.Length - (position + 1));
                    this.ScdDir = newFileName.Substring(0, position);
                    this.FileName = newFileName;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to support saving an XLP file.
        /// </summary>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public int SaveXLP(string newFileName)
        {
            int retVal = 0;
            if (IsFileOpen)
            {
                // Writes the XLP output without changing FileName, ScdDir or ScdFile.
                retVal = _scdComponentProcess.SaveXLPFile(newFileName);
            }
            return retVal;
        }

        /// <summary>
        /// Method to support saving microcut files for the given
        /// crude columns.
        /// </summary>
        /// <param name="crudeColumns"></param>
        /// <returns></returns>
        public int SaveMicrocutFile(string[] crudeColumns)
        {
            int retVal = 0;
            if (IsFileOpen)
            {
                // The crude column names are passed straight to the component process; the model's
                // file paths are not changed.
                retVal = _scdComponentProcess.SaveMicrocutFile(crudeColumns);
            }
            return retVal;
        }

        /// <summary>
        /// Closes the CSCDModel and fee up any associated resources.
        /// </summary>
        /// <returns></returns>
        public int Close()
        {
            int retVal = 0;

            // Requires an opened model, since the component process is dereferenced here and is
            // null before OpenFile or after a previous Close. A nonzero code leaves all state
            // untouched and is returned.
            retVal = _scdComponentProcess.CloseSCDFile();
            if (retVal == 0)
            {
                // Resetting the flag lets GenerateMatrix build a new matrix for the next file.
                _isMatrixGenerated = false;

                _fileName = null;
                _isFileOpen = false;

                _scdDir = null;
                _scdFile = null;

                // A fresh wrapper replaces the closed one so the next InitializeModel starts from
                // a new COM access object; the view and event subscribers are kept.
                _scdAccess = new CSCDWrapper();

                _scdComponent      = null;
                _scdComponentProcess = null;
                _scdSimulationProcess = null;
                _scdSimulationComponents = null;

                _selectedCrudeColumns = null;
            }

            return retVal;
        }

        #endregion File Public Methods

        #region Configuration State Update Methods from GUI

        /// <summary>
        /// Sets the configuration status on every model SCD COM object
        /// for use in the simulation serialization and deserialization.
        /// This gets called when the file is saved and opened repetedly.
        /// </summary>
        /// <param name="scdObject"></param>
        /// <param name="treeNodePath"></param>
        /// <param name="configState"></param>
        /// <returns></returns>
        public int SetSCDObjectConfigState(CSCDBase scdObject, string treeNodePath, int configState)
        {
            // Delegates to the component process and needs an opened model, because the process is
            // null before OpenFile and after Close.
            return _scdComponentProcess.SetConfigState(scdObject, treeNodePath, configState);
        }

        #endregion Configuration State Updates

        #region Component Static ComboBox Data Methods inside the Data Grid

        /// <summary>
        /// Method to return a list of blend rules for the GUI properties
        /// that are rendered as comboboxes.
        /// </summary>
        /// <returns></returns>
        public string[] GetBlendRules()
        {
            string[] blendRuleList = null;
            CProperty property = new CProperty();
            // A throwaway CProperty supplies the highest blend rule ID and the text for each ID.
            int blendCount = property.BlendRuleMaxID;
            // A maximum of zero or less returns null; otherwise IDs 0 through the maximum are
            // listed, so a maximum of 3 gives four entries.
            if (blendCount > 0)
            {
                blendRuleList = new string[blendCount + 1];
                for (int blendIndex = 0; blendIndex < blendCount + 1; blendIndex++)
                {
                    // Setting the ID first makes BlendRuleString return the text for that ID,
                    // which is stored at the same index.
                    property.BlendRule = blendIndex;
                    blendRuleList[blendIndex] = property.BlendRuleString;
                }
            }
            property = null;
            return blendRuleList;
        }

        /// <summary>
        /// Method to return a list of feedstock types to populate
        /// the combobox inside the relative datagrid column.
        /// </summary>
        /// <returns></returns>
        public string[] GetCrudeTypes()
        {
            string[] feedTypeList = null;
            CFeed feed = new CFeed();
            // The count includes ID -1 as an extra entry. Example: FeedTypeMaxID 2 gives a count
            // of 3, an array of 4, and IDs -1, 0, 1 and 2 written to indices 0 through 3.
            int feedTypeCount = feed.FeedTypeMaxID + 1;
            // A maximum ID below 0 makes the count zero or less, and null is returned.
            if (feedTypeCount > 0)
            {
                feedTypeList = new string[feedTypeCount + 1];
                for (int feedIndex = -1; feedIndex < (feedTypeCount); feedIndex++)
                {
                    // The ID is shifted by one to index the array, so the text for ID -1 always
                    // sits at index 0.
                    feed.FeedTypeID = feedIndex;
                    feedTypeList[(feedIndex + 1)] = feed.FeedTypeID2String;
                }
            }
            feed = null;
            return feedTypeList;
        }

        #endregion Component ComboBox Data Methods

        #region Simulation Solver Methods to Support the GUI

        /// <summary>
        /// Vertically integrated call to the model from the GUI to GenerateMatrix
        /// need for the performing any simulation runs.  This can be called multiple
        /// times, but is only performed once until the model is closed.
        /// </summary>
        public int GenerateMatrix()
        {
            int retVal = 0;

            // Skipped, returning 0, when the matrix already exists or no file has been opened,
            // since the simulation process is null then.
            if ((false == _isMatrixGenerated) && (null != _scdSimulationProcess))
            {
                retVal = _scdSimulationProcess.GenerateMatrix();
                if (0 != retVal)
                {
                    return retVal;
                }
                // The flag is set only after a zero code, so a failed generation is attempted
                // again on the next call.
                _isMatrixGenerated = true;
            }

            return retVal;
        }

        /// <summary>
        /// Performs a solution on a selected CSimulationComponent object.
        /// </summary>
        /// <param name="selectedCrudeColumn"></param>
        /// <returns></returns>
        public int Solve(string selectedCrudeColumn)
        {
            int rslt = 0;
            // An unknown name yields null and the method returns 0 without solving or refreshing
            // the grid.
            CSimulationComponent simulationComponent = GetSelectedCrudeColumn(selectedCrudeColumn);
            if (simulationComponent != null)
            {
                // A nonzero pass code returns before the grid refresh, so the view keeps its
                // previous values.
                rslt = _scdSimulationProcess.SubsequentPass(simulationComponent);
                if (0 != rslt)
                {
                    return rslt;
                }
                // Refreshes all selected columns, not only the solved one, and needs an attached
                // view.
                _scdView.UpdateGridData(_selectedCrudeColumns);
            }
            return rslt;
        }

        /// <summary>
        /// Performs a solution on an EO CSimulationComponent object mapped by the 
        /// ECP value selected.
        /// </summary>
        /// <param name="selectedCrudeColumn"></param>
        /// <returns></returns>
        public int EOSolve(string selectedCrudeColumn)
        {
            int rslt = 0;
            CSimulationComponent simulationComponent = GetSelectedCrudeColumn(selectedCrudeColumn);
            if (simulationComponent != null)
            {
                // Same flow as Solve, except the simulation process runs its EO pass on the
                // component.
                rslt = _scdSimulationProcess.EOPass(simulationComponent);
                if (0 != rslt)
                {
                    return rslt;
                }
                _scdView.UpdateGridData(_selectedCrudeColumns);
            }
            return rslt;
        }

        /// <summary>
        /// Method to reset all values to the ORIGINAL starting
        /// input values based on the .scd file loaded.
        /// </summary>
        /// <param name="selectedCrudeColumn"></param>
        /// <returns></returns>
        public void ResetValues(string selectedCrudeColumn)
        {
            CSimulationComponent simulationComponent = null;
            CCrudeColumn _crudeColumn = null;

            // Finds the simulation component and, below, the input CCrudeColumn carrying the same
            // name; ordinal, case-sensitive comparison picks the first match in each list.
            foreach (CSimulationComponent comp in _scdSimulationComponents)
            {
                if (comp.CrudeColumn.Name.Equals(selectedCrudeColumn))
                {
                    simulationComponent = comp;
                    break;
                }
            }

            foreach (CCrudeColumn col in _scdComponent.CrudeColumns)
            {
                if (col.Name.Equals(selectedCrudeColumn))
                {
                    _crudeColumn = col;
                    break;
                }
            }

            // Values are restored only when both lookups succeed; otherwise the method goes
            // straight to Solve, which returns 0 for an unknown name.
            if (_crudeColumn != null && simulationComponent != null)
            {
                // For each simulation cut, the ECP, ECP offset, SI top and SI bottom are copied
                // from the input cut of the same name and then pushed into the column's variable
                // sets; for a column named CDU1 these are CDU1ECP and CDU1SI. The push runs even
                // when no input cut matched.
                foreach (CSimulationProductCut cut in simulationComponent.CrudeColumn.ProductCuts)
                {
                    foreach (CProductCut _productCut in _crudeColumn.ProductCuts)
                    {
                        if (_productCut.Name.Equals(cut.Name))
                        {
                            cut.EcpValue = _productCut.EcpValue;
                            cut.EcpOffsetValue = _productCut.EcpOffset;
                            cut.SitopValue = _productCut.SiTop;
                            cut.SibotValue = _productCut.SiBottom;
                            break;
                        }
                    }
                    simulationComponent.UpdateVariableSetFromECPData(cut.Name, _crudeColumn.Name + "ECP");
                    simulationComponent.UpdateVariableSetFromSIData(cut.Name, _crudeColumn.Name + "SI");
                }

                // Only the first crude feed of the input column is consulted; its mixer feeds
                // decide whether feed flows are restored.
                CCrudeFeed cdFeed = (CCrudeFeed)_crudeColumn.CrudeFeeds[0];

                foreach (CSimulationData feed in simulationComponent.CrudeColumn.Feeds)
                {
                    // When the crude feed has mixer feeds, each simulation feed takes EstFeedFlow
                    // from the charge feed of the same name; otherwise its current value is kept
                    // and still pushed into the column's FeedFlows variable set.
                    if (cdFeed.MixerFeeds != null && cdFeed.MixerFeeds.Count > 0)
                    {
                        foreach (CChargeFeed chargeFeed in _scdComponent.Feeds)
                        {
                            if (chargeFeed.Name.Equals(feed.Name))
                            {
                                feed.DataValue = chargeFeed.EstFeedFlow;
                                break;
                            }
                        }
                    }
                    simulationComponent.UpdateVariableSetFromFeedFlowData(feed.Name, _crudeColumn.Name + "FeedFlows");
                }

                // The selected-column entry with this name is replaced by the component's
                // CrudeColumn, so the grid refresh in Solve shows the restored object.
                String crudeColName = simulationComponent.CrudeColumn.Name;
                for (int i = 0; i < this._selectedCrudeColumns.Count; i++)
                {
                    if (((CSimulationCrudeColumn)this._selectedCrudeColumns[i]).Name.Equals(crudeColName))
                    {
                        this._selectedCrudeColumns[i] = simulationComponent.CrudeColumn;
                        break;
                    }
                }
            }
            // The solve result is discarded; the method returns nothing.
            Solve(selectedCrudeColumn);
        }

    /// <summary>
    /// Method to synchronize the simulation data back to the model.
    /// </summary>
    public int SyncSimulationToModel()
        {
            // Passes the simulation state back into the model through the simulation process and
            // returns its code; needs an opened model.
            return _scdSimulationProcess.SyncSimualationToModel();
        }


        /// <summary>
        /// Method to perform the first pass update of the crude column
        /// selected within the CCrudeColumn collection.
        /// </summary>
        /// <param name="selectedCrudeColumn"></param>
        public int FirstPassSolve(CSimulationComponent selectedCrudeColumn)
        {
            int retVal = 0;
            // The flag is set before FirstPass runs, so a failed first pass is not retried here
            // and later UpdateGrid calls use SubsequentPass for this component.
            if (false == selectedCrudeColumn.HasFirstPass)
            {
                selectedCrudeColumn.HasFirstPass = true;
                retVal = _scdSimulationProcess.FirstPass(selectedCrudeColumn);
            }
            return retVal;
        }

        /// <summary>
        /// Method to update the grid displaced on the screen through the
        /// activation of checkboxes on the GUI.
        /// </summary>
        /// <param name="crudeColumns"></param>
        public int UpdateGrid(ArrayList crudeColumns)
        {
            int rslt = 0;
            bool isFirst = true;
            CSimulationComponent tempComponent = null;

            // The selection is cleared first, so a null or empty list leaves nothing selected and
            // makes no view call.
            _selectedCrudeColumns.Clear();
            if (crudeColumns != null && crudeColumns.Count > 0)
            {
                foreach (string crState in crudeColumns)
                {
                    // Each requested name is matched against every simulation component; a name
                    // with no match is skipped, and a name listed twice adds its column twice.
                    foreach (CSimulationComponent component in _scdSimulationComponents)
                    {
                        if (component.CrudeColumn.Name.Equals(crState))
                        {
                            tempComponent = component;
                            this._selectedCrudeColumns.Add(tempComponent.CrudeColumn);

                            // Only the first matching column sets up the grid's list view and its
                            // property names.
                            if (isFirst)
                            {
                                isFirst = false;
                                _scdView.UpdateGridListView((ISimulationCrudeColumn)this._selectedCrudeColumns[0]);
                                _scdView.UpdatePropertiesInGrid(tempComponent.GetPropertyNames());
                            }

                            // A component gets its first pass the first time it is shown and a
                            // subsequent pass on later calls.
                            if (!tempComponent.HasFirstPass)
                            {
                                rslt = FirstPassSolve(tempComponent);
                            }
                            else
                            {
                                rslt = _scdSimulationProcess.SubsequentPass(tempComponent);
                            }

                            // A nonzero pass code stops at once, leaving the selection partly
                            // filled and the grid data table not rebuilt.
                            if (0 != rslt)
                            {
                                return rslt;
                            }
                        }
                    }
                }
                // The data table is built once, after all selected columns have been solved.
                _scdView.UpdateGridDataTable(_selectedCrudeColumns);
            }

            return rslt;
        }

        /// <summary>
        /// Replaces the property list of every simulation component with the given names in their
        /// given order, then rebuilds and re-solves the grid for the given crude columns.
        /// </summary>
        public void ProcessProperty(System.Collections.ArrayList propertyNames, System.Collections.ArrayList crudeColumns)
        {
            foreach (CSimulationComponent component in _scdSimulationComponents)
            {
                component.ClearProperties();
                for (int propIndex = 0; propIndex < propertyNames.Count; propIndex++)
                {
                    component.AddProperty((string)propertyNames[propIndex]);
                }
            }
            UpdateGrid(crudeColumns);
        }

        public double[,] GetProductCutChartData(ISimulationCrudeColumn crudeColumn, ISimulationProductCut productCut)
        {
            // Each chart row holds an x value in column 0 and a y value in column 1.
            int chartColSize = 2;
            int propSize = 0;
            double[,] chartData = null;

            double[] tbpBoundries = null;
            double[] propBoundries = null;
            CMCSlate slate = null;

            CSimulationVariableSet varSet = null;

            // Interval boundaries come from the FVT of the micro cuts in the first slate only;
            // with no slate or no micro cuts propSize stays 0.
            if (this.ScdComponent.MicroCutSlates.Count > 0)
            {
                slate = (CMCSlate)this.ScdComponent.MicroCutSlates[0];
                if (slate != null && slate.MicroCuts != null && slate.MicroCuts.Count > 0)
                {
                    propSize = slate.MicroCuts.Count;
                    tbpBoundries = new double[propSize];
                    int cCtr = 0;
                    foreach (CMicroCut cut in slate.MicroCuts)
                    {
                        tbpBoundries[cCtr++] = cut.FVT;
                    }
                }
            }

            foreach (CSimulationComponent component in this._scdSimulationComponents)
            {
                if (component.CrudeColumn.Name.Equals(crudeColumn.Name))
                {
                    // The variable set key is the column name followed by the cut name, for
                    // example CDU1 and NAPHTHA give CDU1NAPHTHA; a missing set leaves
                    // propBoundries null and the method returns null.
                    varSet = component.GetVariableSet(crudeColumn.Name + productCut.Name);
                    if (varSet == null)
                    {
                        break;
                    }

                    propBoundries = new double[propSize];
                    // Copies SetValues[1] through SetValues[SetSize - 2] into propBoundries from
                    // index 0, dropping the first and last set entries; this expects SetSize to be
                    // at most propSize plus 2.
                    for (int i = 1; i < (varSet.SetSize) - 1; i++)
                    {
                        propBoundries[i - 1] = varSet.SetValues[i];
                    }
                    break;
                }
            }

            if (propBoundries != null && propSize == propBoundries.Length)
            {

                // One row per interval between neighbouring boundaries, so N boundaries give N - 1
                // rows.
                chartData = new double[propSize - 1, chartColSize];
                for (int i = 1; i < propSize; i++)
                {
                    // x is the interval midpoint and y the value divided by the interval width;
                    // boundaries 100 and 150 with a value of 10 give x 125 and y 0.2. Row i - 1
                    // uses propBoundries[i], so index 0 is not charted, and equal boundaries make
                    // the double division yield infinity or NaN rather than throw.
                    chartData[i - 1, 0] = (tbpBoundries[i] + tbpBoundries[i - 1]) / 2.00;
                    double diffPressureBoundry = tbpBoundries[i] - tbpBoundries[i - 1];
                    chartData[i - 1, 1] = propBoundries[i] / diffPressureBoundry;
                }
            }
            return chartData;
        }

        public double[,] GetChargeStreamChartData(ISimulationCrudeColumn crudeColumn)
        {
            int chartColSize = 2;
            int propSize = 0;
            double[,] chartData = null;

            double[] tbpBoundries = null;
            double[] propBoundries = null;
            CMCSlate slate = null;

            CSimulationVariableSet varSet = null;

            // Boundaries come from the FVT values of the first slate's micro cuts, as in
            // GetProductCutChartData.
            if (this.ScdComponent.MicroCutSlates.Count > 0)
            {
                slate = (CMCSlate)this.ScdComponent.MicroCutSlates[0];
                if (slate != null && slate.MicroCuts != null && slate.MicroCuts.Count > 0)
                {
                    propSize = slate.MicroCuts.Count;
                    tbpBoundries = new double[propSize];
                    int cCtr = 0;
                    foreach (CMicroCut cut in slate.MicroCuts)
                    {
                        tbpBoundries[cCtr++] = cut.FVT;
                    }
                }
            }

            foreach (CSimulationComponent component in this._scdSimulationComponents)
            {
                if (component.CrudeColumn.Name.Equals(crudeColumn.Name))
                {
                    // Uses the column's charge stream variable set, keyed by the column name
                    // followed by ChargeStream; a missing set returns null.
                    varSet = component.GetVariableSet(crudeColumn.Name + "ChargeStream");
                    if (varSet == null)
                    {
                        break;
                    }

                    propBoundries = new double[propSize];
                    // The first and last set values are dropped, as for a product cut.
                    for (int i = 1; i < (varSet.SetSize) - 1; i++)
                    {
                        propBoundries[i - 1] = varSet.SetValues[i];
                    }
                    break;
                }
            }

            if (propBoundries != null && propSize == propBoundries.Length)
            {

                chartData = new double[propSize - 1, chartColSize];
                for (int i = 1; i < propSize; i++)
                {
                    // Same midpoint and width-normalised value per interval as the product cut
                    // chart.
                    chartData[i - 1, 0] = (tbpBoundries[i] + tbpBoundries[i - 1]) / 2.00;
                    double diffPressureBoundry = tbpBoundries[i] - tbpBoundries[i - 1];
                    chartData[i - 1, 1] = propBoundries[i] / diffPressureBoundry;
                }
            }
            return chartData;
        }

        public double[,] GetMicroCutChartData(string currentCrude, string property)
        {
            int chartColSize = 2;
            int uOPSize = 0;
            int propSize = 0;
            double[,] chartData = null;

            double[] tbpBoundries = null;
            double[] propBoundries = null;
            double[] uopBoundries = null;
            CMCSlate slate = null;

            if (this.ScdComponent.MicroCutSlates.Count > 0)
            {
                slate = (CMCSlate)this.ScdComponent.MicroCutSlates[0];
                if (slate != null && slate.MicroCuts != null && slate.MicroCuts.Count > 0)
                {
                    // MidBP supplies the x values and FVT the interval boundaries used to
                    // normalise VBAL and WBAL values.
                    uOPSize = slate.MicroCuts.Count;
                    tbpBoundries = new double[uOPSize];
                    uopBoundries = new double[uOPSize];

                    int cCtr = 0;
                    foreach (CMicroCut cut in slate.MicroCuts)
                    {
                        tbpBoundries[cCtr] = cut.MidBP;
                        uopBoundries[cCtr++] = cut.FVT;
                    }
                }
            }

            // Looks up the assay by crude name and, within it, the property by name; propSize
            // becomes the property's value count, and it stays 0 when either is missing.
            foreach (CAssay assay in this.ScdComponent.Assays)
            {
                if (assay.Name.Equals(currentCrude))
                {
                    foreach (CMicroCutProperty cProp in assay.Properties)
                    {
                        if (cProp.Name.Equals(property))
                        {
                            propSize = cProp.PropValues.Count;
                            propBoundries = new double[propSize];
                            // VBAL and WBAL, in any letter case, are divided by the FVT width: the
                            // first cut uses the interval to the next cut and the others the
                            // interval to the previous one. FVT 100, 150, 220 with values 5, 10,
                            // 14 give 0.1, 0.2 and 0.2. This needs at least two micro cuts.
                            if (true == (property.ToUpper().Equals("VBAL") || property.ToUpper().Equals("WBAL")))
                            {
                                int cCtr = 0;
                                double cDiff = 0;
                                foreach (CMicroCut mcCut in cProp.PropValues)
                                {
                                    if (cCtr == 0)
                                    {
                                        cDiff = uopBoundries[cCtr + 1] - uopBoundries[cCtr];
                                    }
                                    else
                                    {
                                        cDiff = uopBoundries[cCtr] - uopBoundries[cCtr - 1];
                                    }
                                    propBoundries[cCtr++] = mcCut.PropValue / cDiff;
                                }
                            }
                            else
                            {
                                int cCtr = 0;
                                foreach (CMicroCut mcCut in cProp.PropValues)
                                {
                                    propBoundries[cCtr++] = mcCut.PropValue;

                                }
                            }
                            // Stops at the first matching property; the assay loop continues, so a
                            // later assay with the same name overwrites the values.
                            break;
                        }
                    }
                }
            }

            // Chart data exists only when the value count equals the micro cut count; when both
            // are 0 an empty array with zero rows is returned rather than null.
            if (uOPSize == propSize)
            {
                chartData = new double[uOPSize, chartColSize];
                for (int i = 0; i < uOPSize; i++)
                {
                    chartData[i, 0] = tbpBoundries[i];
                    chartData[i, 1] = propBoundries[i];
                }
            }

            return chartData;
        }

        /// <summary>
        /// Method to update the product cut ECP attribute against
        /// the simulator data structure.
        /// </summary>
        /// <param name="productCutName"></param>
        /// <param name="productCutValue"></param>
        public int UpdateProductECPValue(string productCutName, double productCutValue)
        {
            int retVal = 0;
            // NaN input is ignored and 0 returned.
            if (false == Double.IsNaN(productCutValue))
            {
                // Every component owning a cut with this name is updated and re-solved, so the
                // same cut name in several columns changes all of them; retVal keeps only the last
                // Solve result.
                foreach (CSimulationComponent component in this._scdSimulationComponents)
                {
                    foreach (CSimulationProductCut cut in component.CrudeColumn.ProductCuts)
                    {
                        if (cut.Name.Equals(productCutName))
                        {
                            component.UpdateProductECPValue(productCutName, productCutValue);
                            retVal = Solve(component.CrudeColumn.Name);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to update the product cut ECP Offset attribute against the simulator
        /// data structure.
        /// </summary>
        /// <param name="productCutName"></param>
        /// <param name="productCutValue"></param>
        public int UpdateProductECPOFFSETValue(string productCutName, double productCutValue)
        {
            int retVal = 0;
            if (false == Double.IsNaN(productCutValue))
            {
                foreach (CSimulationComponent component in this._scdSimulationComponents)
                {
                    foreach (CSimulationProductCut cut in component.CrudeColumn.ProductCuts)
                    {
                        if (cut.Name.Equals(productCutName))
                        {
                            // Same search and re-solve as the ECP update, routed to the
                            // component's ECP offset update.
                            component.UpdateProductECPOFFSETValue(productCutName, productCutValue);
                            retVal = Solve(component.CrudeColumn.Name);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to update the product cut SITOP attribute against the
        /// simulator data structure.
        /// </summary>
        /// <param name="productCutName"></param>
        /// <param name="productCutValue"></param>
        public int UpdateProductSITOPValue(string productCutName, double productCutValue)
        {
            int retVal = 0;
            if (false == Double.IsNaN(productCutValue))
            {
                foreach (CSimulationComponent component in this._scdSimulationComponents)
                {
                    foreach (CSimulationProductCut cut in component.CrudeColumn.ProductCuts)
                    {
                        if (cut.Name.Equals(productCutName))
                        {
                            // Same search and re-solve as the ECP update, routed to the
                            // component's SI top update.
                            component.UpdateProductSITOPValue(productCutName, productCutValue);
                            retVal = Solve(component.CrudeColumn.Name);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to update the product cut SIBOT attribute against the
        /// simulator data structure.
        /// </summary>
        /// <param name="productCutName"></param>
        /// <param name="productCutValue"></param>
        public int UpdateProductSIBOTValue(string productCutName, double productCutValue)
        {
            int retVal = 0;
            if (false == Double.IsNaN(productCutValue))
            {
                foreach (CSimulationComponent component in this._scdSimulationComponents)
                {
                    foreach (CSimulationProductCut cut in component.CrudeColumn.ProductCuts)
                    {
                        if (cut.Name.Equals(productCutName))
                        {
                            // Same search and re-solve as the ECP update, routed to the
                            // component's SI bottom update.
                            component.UpdateProductSIBOTValue(productCutName, productCutValue);
                            retVal = Solve(component.CrudeColumn.Name);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to update the flow value of a feed within the selected
        /// crude column and solve the column again.
        /// </summary>
        /// <param name="crudeColumn"></param>
        /// <param name="feedName"></param>
        /// <param name="tempValue"></param>
        /// <returns></returns>
        public void UpdateFeedValue(string crudeColumn, string feedName, double tempValue)
        {
            CSimulationComponent simulationComponent = GetSelectedCrudeColumn(crudeColumn);
            // NaN input or an unknown column name leaves everything unchanged.
            if (false == Double.IsNaN(tempValue) && simulationComponent != null)
            {
                foreach (CSimulationData cut in simulationComponent.CrudeColumn.Feeds)
                {
                    if (cut.Name.Equals(feedName))
                    {
                        // Only the first feed with this name is changed; the value goes into the
                        // column's FeedFlows variable set before the solve, whose result is
                        // discarded.
                        cut.DataValue = tempValue;
                        simulationComponent.UpdateVariableSetFromFeedFlowData(feedName, simulationComponent.CrudeColumn.Name + "FeedFlows");
                        Solve(simulationComponent.CrudeColumn.Name);
                        break;
                    }
                }
            }
        }

        #endregion Simulation Solver Methods

        #region Private Methods

        /// <summary>
        /// Private method to support the selection of the crude column from a 
        /// unique CSimulationComponent mapping.
        /// </summary>
        /// <param name="selectedCrudeColumn"></param>
        /// <returns></returns>
        private CSimulationComponent GetSelectedCrudeColumn(string selectedCrudeColumn)
        {
            CSimulationComponent simulationComponent = null;
            // First match by ordinal, case-sensitive name, or null when none matches; the list has
            // to exist, so this is valid only between OpenFile and Close.
            foreach (CSimulationComponent component in _scdSimulationComponents)
            {
                if (component.CrudeColumn.Name.Equals(selectedCrudeColumn))
                {
                    simulationComponent = component;
                    break;
                }
            }
            return simulationComponent;
        }

        #endregion Private Methods

        #region Data Grid Methods

        /// <summary>
        /// Adds the reference to the view which holds the main data grid
        /// work horse of the SCD.
        /// </summary>
        /// <param name="scdView"></param>
        public void AddSCDView(ISCDView scdView)
        {
            // A null view is ignored, keeping any view attached earlier.
            if (null != scdView)
            {
                _scdView = scdView;
            }
        }

        /// <summary>
        /// Updates the Simulation user interface and pushes the initial
        /// population of the crude components and grid handling by vertically
        /// integratint with the db backed grid.
        /// </summary>
        /// <param name="simulationComponents"></param>
        /// <param name="properties"></param>
        private void UpdateSimulationView(ArrayList simulationComponents, ArrayList properties)
        {
            // This is a special case that SPG is used in the calorific value calculation
            // and should not be displayed on the gui
            bool IsSpgFound = false;

            // The grid is initialised with the component's flow basis before any names are loaded.
            _scdView.InitializeGrid(this._scdComponent.FlowBasis);

            string[] cNames;
            if (simulationComponents != null && simulationComponents.Count > 0)
            {
                int cCtr = 0;
                // Crude column names are passed in the order of the simulation component list.
                string[] comPNames = new string[simulationComponents.Count];
                foreach (CSimulationComponent component in simulationComponents)
                {
                    comPNames[cCtr++] = component.CrudeColumn.Name;
                }
                _scdView.LoadSimulationCrudeColumns(comPNames);
            }
            if (properties != null && properties.Count > 0)
            {
                int pCtr = 0;
                for (int tempIndex = 0; tempIndex < properties.Count; tempIndex++)
                {
                    // The array is one entry shorter when the special property is present,
                    // matching the filter below; properties A, the special name and B give A and
                    // B.
                    if (((CProperty)properties[tempIndex]).Name.Equals(_scdSimulationProcess.SpgPropertyName))
                    {
                        IsSpgFound = true;
                    }
                }
                if (IsSpgFound)
                {
                    cNames = new string[properties.Count - 1];
                }
                else
                {
                    cNames = new string[properties.Count];
                }

                foreach (CProperty property in properties)
                {
                    if (!property.Name.Equals(_scdSimulationProcess.SpgPropertyName))
                    {
                        cNames[pCtr++] = property.Name;
                    }
                }
                _scdView.LoadSimulationProperties(cNames);
            }
        }

        /// <summary>
        /// Updates the Assay user interface and pushes the initial population of
        /// crude names and properties being driven by vertical integration to the
        /// data grid control.
        /// </summary>
        /// <param name="assays"></param>
        /// <param name="properties"></param>
        private void UpdateAssaysView(ArrayList assays, ArrayList properties)
        {
            // Counts properties whose names are exactly three characters beginning with T so the
            // array can be sized without them; T10 is hidden, TB and TAN1 are shown.
            bool IsTbpFound = false;
            int tbpFoundOffset = 0;

            string[] cNames;
            if (assays != null && assays.Count > 0)
            {
                int cCtr = 0;
                string[] comPNames = new string[assays.Count];
                foreach (CAssay assay in assays)
                {
                    comPNames[cCtr++] = assay.Name;
                }
                // Crude names come from the assays in list order.
                _scdView.LoadAssaysCrudes(comPNames);
            }
            if (properties != null && properties.Count > 0)
            {
                int pCtr = 0;
                for (int tempIndex = 0; tempIndex < properties.Count; tempIndex++)
                {
                    CProperty tempProperty = (CProperty)properties[tempIndex];
                    if (tempProperty.Name.StartsWith("T") && tempProperty.Name.Length == 3)
                    {
                        IsTbpFound = true;
                        tbpFoundOffset++;
                    }
                }
                if (IsTbpFound)
                {
                    cNames = new string[properties.Count - tbpFoundOffset];
                }
                else
                {
                    cNames = new string[properties.Count];
                }
                foreach (CProperty property in properties)
                {
                    // Uses the same test as the count above, so the number of names written equals
                    // the array length.
                    if (!(property.Name.StartsWith("T") &&  property.Name.Length == 3))
                    {
                        cNames[pCtr++] = property.Name;
                    }
                }
                _scdView.LoadAssaysProperties(cNames);
            }
        }

        private void UpdateStatus(object sender, EventArgs e)
        {
            // The check skips raising the event when nothing is subscribed; the process's sender
            // and arguments are passed on unchanged.
            if (null != UpdateModelStatus)
            {
                UpdateModelStatus(sender, e);
            }
        }

        #endregion Data Grid Methods
    }
}

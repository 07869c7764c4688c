/*
 * Carries an SCD case configuration between the SCD model, reached only through the CSCDWrapper
 * given to the constructor, and the CSCDComponent object tree. Every model call returns an int
 * status where 0 means success, and the public methods pass that status back. The file operations
 * show a progress message on the shared CSCDStatus and then "Ready", except that SaveMicrocutFile
 * leaves its message when it returns early. Loading copies the model into the component's lists,
 * the add and edit methods push component objects back, and SetConfigState changes one object's
 * state in the model and, on success, in the component.
 */
using System;
using System.Collections;
using System.IO;
using SCDVisualization.SCDModel;

namespace SCDVisualization.SCDAccess
{
    /// <summary>
    /// Moves the SCD case configuration between the SCD model (through CSCDWrapper)
    /// and the CSCDComponent shown in the configuration tree: restore, load, add,
    /// edit, configuration state, save and close.
    /// </summary>
    public class CSCDComponentProcess
    {
        #region "Private Definitions"

        /// <summary>
        /// Feed source type code compared in LoadCrudeColumns. Only a column feed source of this
        /// type is treated as a crude mixer and has its own feeds listed under the column's crude
        /// feed.
        /// </summary>
        private const int FeedSourceType_CrudeMixer = 0;
        /// <summary>
        /// Appended to the crude column name to make the CSV file name; for example, column CDU1
        /// gives CDU1_MicroCut.csv.
        /// </summary>
        private const string MicroCutFileSuffix = "_MicroCut.csv";

        #endregion

        #region "Constructors / Destructors / Finalizers"

        /// <summary>
        /// Every model call of this class goes through scdAccess. The status object is created here
        /// and lives as long as this instance.
        /// </summary>
        public CSCDComponentProcess(CSCDWrapper scdAccess)
        {
            _scdAccess = scdAccess;

            _scdStatus = new CSCDStatus();
        }

        #endregion;

        #region "Attributes"

        /// <summary>
        /// The status object that each file and load operation updates with its progress messages.
        /// </summary>
        public CSCDStatus ScdStatus
        {
            get
            {
                return _scdStatus;
            }
        }

        #endregion;

        #region "Data"

        CSCDWrapper _scdAccess = null;
        CSCDStatus _scdStatus = null;

        #endregion;

        #region "File Functions"

        /// <summary>
        /// The restored configuration is processed only when the restore returned 0. The result is
        /// the restore's status if it failed, otherwise the processing status; "Ready" is shown in
        /// both cases.
        /// </summary>
        public int RestoreSCDFile(string scdFile)
        {
            _scdStatus.UpdateStatus("Restoring " + scdFile + "...");

            int status = _scdAccess.RestoreConfiguration(scdFile);
            if (status == 0)
            {
                status = _scdAccess.ProcessConfiguration();
            }

            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        /// <summary>
        /// The three save methods differ only in the wrapper call: full configuration, active
        /// configuration only, or XLP matrix. Each returns that call's status unchanged.
        /// </summary>
        public int SaveSCDFile(string scdFile)
        {
            _scdStatus.UpdateStatus("Saving " + scdFile + "...");
            int status = _scdAccess.PersistFullConfiguration(scdFile);
            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        public int SavePrunedSCDFile(string scdFile)
        {
            _scdStatus.UpdateStatus("Saving active configuration to " + scdFile + "...");
            int status = _scdAccess.PersistActiveConfiguration(scdFile);
            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        public int SaveXLPFile(string xlpFile)
        {
            _scdStatus.UpdateStatus("Saving XLP matrix to " + xlpFile + "...");
            int status = _scdAccess.GeneratePersistAsXLPFile(xlpFile);
            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        /// <summary>
        /// Writes the micro-cut assay of every stream of each given crude column
        /// into [case directory]\[column]_MicroCut.csv.
        /// </summary>
        public int SaveMicrocutFile(string[] crudeColumns)
        {
            // Starts at 0, so an empty crudeColumns array writes no file and returns success.
            // After the loop it holds the last wrapper status, which is 0.
            int status = 0;
            foreach (string crudeColumn in crudeColumns)
            {
                _scdStatus.UpdateStatus("Saving micro-cuts of " + crudeColumn + "...");

                int nStrmData;
                int nTableRows;
                string[] strmTags;
                string[] rowNameTags;

                // Stream tags become the CSV columns and row name tags the CSV rows. A non-zero
                // status returns at once, before this column's file is opened. Files of columns
                // handled earlier stay written, and the progress message is not set back to
                // "Ready".
                status = _scdAccess.GetMicroCutAssayStrmTags(crudeColumn, out nStrmData, out strmTags);
                if (status != 0)
                {
                    return status;
                }
                status = _scdAccess.GetMicroCutAssayRowNameTags(crudeColumn, out nTableRows, out rowNameTags);
                if (status != 0)
                {
                    return status;
                }

                // One value array per stream, filled by the wrapper through the out argument. The
                // writer reads nTableRows values from each, so every stream array must hold at
                // least that many.
                double[][] columnValues = new double[nStrmData][];
                for (int strmIndex = 0; strmIndex < nStrmData; strmIndex++)
                {
                    int nRowCount;
                    status = _scdAccess.GetMicroCutAssayStreamValues(crudeColumn, strmTags[strmIndex],
                        out nRowCount, out columnValues[strmIndex]);
                    if (status != 0)
                    {
                        return status;
                    }
                }

                // The file goes into the wrapper's case directory and is created or overwritten.
                // The using block closes it even if a write throws.
                using (StreamWriter writer = new StreamWriter(_scdAccess.ScdDirectory + "\\" + crudeColumn + MicroCutFileSuffix))
                {
                    // The header row is the word MicroCut followed by the stream tags. Each data
                    // row holds the micro-cut's row name, then one value per stream in tag order;
                    // the "R" format writes each double so that parsing it back gives the same
                    // value.
                    writer.WriteLine("MicroCut," + String.Join(",", strmTags));
                    for (int row = 0; row < nTableRows; row++)
                    {
                        writer.Write(rowNameTags[row]);
                        for (int strmIndex = 0; strmIndex < nStrmData; strmIndex++)
                        {
                            writer.Write("," + columnValues[strmIndex][row].ToString("R"));
                        }
                        writer.WriteLine();
                    }
                }
            }
            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        public int CloseSCDFile()
        {
            _scdStatus.UpdateStatus("Closing...");
            // Returns the status of XSCDdestroy; "Ready" is shown whatever it returned.
            int status = _scdAccess.XSCDdestroy();
            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        #endregion

        #region "Load Functions"

        /// <summary>
        /// Reads the whole configuration of the SCD model into the component.
        /// </summary>
        public int LoadSCDComponent(CSCDComponent scdComponent)
        {
            // Always returns 0, because each load helper skips what the wrapper fails to supply
            // instead of reporting it. The helpers only add to the component's lists and never
            // clear them. Slates load before assays because LoadAssays looks up each assay's slate
            // in scdComponent.MicroCutSlates to name its values.
            int status = 0;
            _scdStatus.UpdateStatus("Loading SCD component...");

            LoadOptions(scdComponent);
            LoadProperties(scdComponent);
            LoadMicroCutSlates(scdComponent);
            LoadAssays(scdComponent);
            LoadFeeds(scdComponent);
            LoadBlenders(scdComponent);
            LoadCrudeColumns(scdComponent);
            LoadSplitters(scdComponent);
            LoadVariableSets(scdComponent.InputSets, true);
            LoadVariableSets(scdComponent.OutputSets, false);

            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        private void LoadOptions(CSCDComponent scdComponent)
        {
            string[] optNames;
            string[] optValues;
            // Names and values are parallel arrays, so optValues must be at least as long as
            // optNames. A failed call or null names leaves the option list as it was.
            if (_scdAccess.GetOptionTableEntries(out optNames, out optValues) == 0 && optNames != null)
            {
                for (int i = 0; i < optNames.Length; i++)
                {
                    COption option = new COption();
                    option.Name = optNames[i];
                    option.OptionValue = optValues[i];
                    scdComponent.Options.Add(option);
                }
            }
        }

        private void LoadProperties(CSCDComponent scdComponent)
        {
            string[] propNames;
            if (_scdAccess.GetPropertyTypeNames(out propNames) == 0 && propNames != null)
            {
                foreach (string propName in propNames)
                {
                    int propID, blendRule;
                    double minVal, maxVal;
                    bool canBeNeg, isAnalysisType;
                    // A property whose info call fails is left out; the remaining properties are
                    // still loaded.
                    if (_scdAccess.GetPropertyTypeInfo(propName, out propID, out blendRule, out minVal,
                        out maxVal, out canBeNeg, out isAnalysisType) == 0)
                    {
                        CProperty property = new CProperty();
                        property.Name = propName;
                        property.PropID = propID;
                        property.BlendRule = blendRule;
                        property.MinVal = minVal;
                        property.MaxVal = maxVal;
                        property.CanBeNeg = canBeNeg;
                        property.IsAnalysisType = isAnalysisType;
                        scdComponent.Properties.Add(property);
                    }
                }
            }
        }

        private void LoadMicroCutSlates(CSCDComponent scdComponent)
        {
            string[] slateNames;
            if (_scdAccess.GetMicroCutSlateNames(out slateNames) == 0 && slateNames != null)
            {
                foreach (string slateName in slateNames)
                {
                    int slateID, mcCount;
                    string[] mcNames;
                    double[] mcMidBP, mcFVT;
                    bool[] pureComp;
                    // A slate whose info call fails is skipped. One whose micro-cut call fails is
                    // still added, with no micro-cuts. The name, mid boiling point, FVT and purity
                    // arrays are parallel, indexed by micro-cut.
                    if (_scdAccess.GetMicroCutSlateInfo(slateName, out slateID, out mcCount) != 0)
                    {
                        continue;
                    }
                    CMCSlate slate = new CMCSlate();
                    slate.Name = slateName;
                    slate.SlateID = slateID;
                    if (_scdAccess.GetMicroCutInfoInSlate(slateName, out mcNames, out mcMidBP, out mcFVT, out pureComp) == 0
                        && mcNames != null)
                    {
                        for (int i = 0; i < mcNames.Length; i++)
                        {
                            CMicroCut microCut = new CMicroCut();
                            microCut.Name = mcNames[i];
                            microCut.SlateName = slateName;
                            microCut.MidBP = mcMidBP[i];
                            microCut.FVT = mcFVT[i];
                            microCut.IsPure = pureComp[i];
                            slate.MicroCuts.Add(microCut);
                        }
                    }
                    scdComponent.MicroCutSlates.Add(slate);
                }
            }
        }

        private void LoadAssays(CSCDComponent scdComponent)
        {
            string[] crudeTypeNames;
            // Each crude type becomes a CAssay holding one CMicroCutProperty per property, and
            // each property holds one CMicroCut per value of its array.
            if (_scdAccess.GetCrudeTypeNames(out crudeTypeNames) != 0 || crudeTypeNames == null)
            {
                return;
            }
            foreach (string crudeTypeName in crudeTypeNames)
            {
                int slateID, propCount, configState;
                string[] propNames;
                int[] propIDs;
                if (_scdAccess.GetCrudeTypeInfo(crudeTypeName, out slateID, out propCount) != 0)
                {
                    continue;
                }
                CAssay assay = new CAssay();
                assay.Name = crudeTypeName;
                assay.SlateID = slateID;
                // When a config call fails, ConfigState keeps the value the new object was built
                // with.
                if (_scdAccess.GetCrudeDefinitionConfig(crudeTypeName, out configState) == 0)
                {
                    assay.ConfigState = configState;
                }
                // This is null when no loaded slate has this ID; the value entries then get no
                // names.
                CMCSlate slate = FindSlate(scdComponent, slateID);
                if (_scdAccess.GetCrudeTypePropertySet(crudeTypeName, out propNames, out propIDs) == 0 && propNames != null)
                {
                    for (int p = 0; p < propNames.Length; p++)
                    {
                        double[] propValues;
                        CMicroCutProperty property = new CMicroCutProperty();
                        property.Name = propNames[p];
                        property.PropID = propIDs[p];
                        if (_scdAccess.GetCrudeAssayPropertyConfig(crudeTypeName, propNames[p], out configState) == 0)
                        {
                            property.ConfigState = configState;
                        }
                        if (_scdAccess.GetCrudeTypePropertyArray(crudeTypeName, propNames[p], out propValues) == 0
                            && propValues != null)
                        {
                            for (int i = 0; i < propValues.Length; i++)
                            {
                                CMicroCut microCut = new CMicroCut();
                                // Values are named by position: value i takes the name of the
                                // slate's micro-cut i. For example, a slate of three micro-cuts
                                // and an array of four values leave the fourth entry unnamed.
                                if (slate != null && i < slate.MicroCuts.Count)
                                {
                                    microCut.Name = ((CMicroCut)slate.MicroCuts[i]).Name;
                                }
                                microCut.PropValue = propValues[i];
                                property.PropValues.Add(microCut);
                            }
                        }
                        assay.Properties.Add(property);
                    }
                }
                scdComponent.Assays.Add(assay);
            }
        }

        private void LoadFeeds(CSCDComponent scdComponent)
        {
            string[] feedNames;
            if (_scdAccess.GetCrudeFeedNames(out feedNames) != 0 || feedNames == null)
            {
                return;
            }
            foreach (string feedName in feedNames)
            {
                string crudeTypeName;
                double estFlow, flowLoBnd, flowUpBnd;
                int configState;
                // A feed is added only when its info call succeeds; reading its config state is
                // optional.
                if (_scdAccess.GetCrudeFeedInfo(feedName, out crudeTypeName, out estFlow, out flowLoBnd, out flowUpBnd) == 0)
                {
                    CChargeFeed feed = new CChargeFeed();
                    feed.Name = feedName;
                    feed.CrudeType = crudeTypeName;
                    feed.EstFeedFlow = estFlow;
                    feed.FlowLoBnd = flowLoBnd;
                    feed.FlowUpBnd = flowUpBnd;
                    if (_scdAccess.GetCrudeFeedDefinitionConfig(feedName, out configState) == 0)
                    {
                        feed.ConfigState = configState;
                    }
                    scdComponent.Feeds.Add(feed);
                }
            }
        }

        private void LoadBlenders(CSCDComponent scdComponent)
        {
            string[] mixerNames;
            if (_scdAccess.GetCrudeMixerNames(out mixerNames) != 0 || mixerNames == null)
            {
                return;
            }
            foreach (string mixerName in mixerNames)
            {
                CBlender blender = new CBlender();
                blender.Name = mixerName;
                int configState;
                if (_scdAccess.GetCrudeMixerConfig(mixerName, out configState) == 0)
                {
                    blender.ConfigState = configState;
                }
                // GetMixerFeeds supplies the mixer's sources here; LoadCrudeColumns also uses it
                // for a column fed by a mixer.
                foreach (CFeed feed in GetMixerFeeds(mixerName))
                {
                    blender.Feeds.Add(feed);
                }
                scdComponent.Blenders.Add(blender);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the wrapper call fails or gives no names. Source
        /// names and type codes are parallel arrays.
        /// </summary>
        private ArrayList GetMixerFeeds(string mixerName)
        {
            ArrayList feeds = new ArrayList();
            string[] srcNames;
            int[] srcTypes;
            if (_scdAccess.GetCrudeMixerFeedSourceInfo(mixerName, out srcNames, out srcTypes) == 0 && srcNames != null)
            {
                for (int i = 0; i < srcNames.Length; i++)
                {
                    CFeed feed = new CFeed();
                    feed.Name = srcNames[i];
                    feed.FeedTypeID = srcTypes[i];
                    feeds.Add(feed);
                }
            }
            return feeds;
        }

        private void LoadCrudeColumns(CSCDComponent scdComponent)
        {
            string[] colNames;
            string[] colDescs;
            if (_scdAccess.GetCrudeColumnNames(out colNames, out colDescs) != 0 || colNames == null)
            {
                return;
            }
            foreach (string colName in colNames)
            {
                string columnTag, colDesc;
                int physTowerID, prodDrawCount, pureCompCount, configState;
                bool hasTopProduct;
                // A column whose info call fails is skipped entirely.
                if (_scdAccess.GetCrudeColumnInfo(colName, out columnTag, out colDesc, out physTowerID,
                    out prodDrawCount, out pureCompCount, out hasTopProduct) != 0)
                {
                    continue;
                }
                CCrudeColumn column = new CCrudeColumn();
                column.Name = colName;
                column.Tag = columnTag;
                column.PhysTowerID = physTowerID;
                if (_scdAccess.GetCrudeColumnConfig(colName, out configState) == 0)
                {
                    column.ConfigState = configState;
                }

                string feedSrcName;
                int feedSrcType;
                double estFeedFlow, feedLoBound, feedUpBound;
                // The column gets at most one crude feed, the source returned here. When that
                // source has the crude mixer type, the mixer's feeds are copied under it.
                if (_scdAccess.GetCrudeColFeedSrcInfo(colName, out feedSrcName, out feedSrcType,
                    out estFeedFlow, out feedLoBound, out feedUpBound) == 0)
                {
                    CCrudeFeed crudeFeed = new CCrudeFeed();
                    crudeFeed.Name = feedSrcName;
                    crudeFeed.FeedTypeID = feedSrcType;
                    crudeFeed.EstFeedFlow = estFeedFlow;
                    if (feedSrcType == FeedSourceType_CrudeMixer)
                    {
                        foreach (CFeed feed in GetMixerFeeds(feedSrcName))
                        {
                            crudeFeed.MixerFeeds.Add(feed);
                        }
                    }
                    column.CrudeFeeds.Add(crudeFeed);
                }

                string[] prodCutNames;
                // The loops run to the counts from the info call, not to the lengths of the name
                // arrays, so those arrays must hold at least prodDrawCount and pureCompCount
                // entries. A count of zero skips the name call.
                if (prodDrawCount > 0 && _scdAccess.GetCrudeColProductNames(colName, out prodCutNames) == 0)
                {
                    for (int i = 0; i < prodDrawCount; i++)
                    {
                        column.ProductCuts.Add(LoadProductCut(colName, prodCutNames[i]));
                    }
                }

                string[] pureStrmNames, pureCompNames;
                if (pureCompCount > 0 && _scdAccess.GetCrudeColPureCompNames(colName, out pureStrmNames, out pureCompNames) == 0)
                {
                    for (int i = 0; i < pureCompCount; i++)
                    {
                        CPureProduct pureProduct = new CPureProduct();
                        pureProduct.Name = pureStrmNames[i];
                        pureProduct.Tag = pureCompNames[i];
                        // Tag and CompStreamName both come from the component name; Name holds the
                        // stream name.
                        pureProduct.CompStreamName = pureCompNames[i];
                        if (_scdAccess.GetCrudeColumnPureCompConfig(colName, pureStrmNames[i], out configState) == 0)
                        {
                            pureProduct.ConfigState = configState;
                        }
                        column.PureProducts.Add(pureProduct);
                    }
                }
                scdComponent.CrudeColumns.Add(column);
            }
        }

        /// <summary>
        /// Builds one product cut from three independent queries: info, parameters and properties.
        /// A failing query leaves its fields at their defaults, and the cut is always returned.
        /// </summary>
        private CProductCut LoadProductCut(string colName, string prodCutName)
        {
            CProductCut productCut = new CProductCut();
            productCut.Name = prodCutName;

            string prodCutTag;
            bool isTopProduct;
            int prodQualityCount, configState;
            if (_scdAccess.GetCrudeColProductCutInfo(colName, prodCutName, out prodCutTag, out isTopProduct,
                out prodQualityCount) == 0)
            {
                productCut.Tag = prodCutTag;
                productCut.IsTopProduct = isTopProduct;
                productCut.NumProdQualities = prodQualityCount;
            }
            if (_scdAccess.GetCrudeColumnProdCutConfig(colName, prodCutName, out configState) == 0)
            {
                productCut.ConfigState = configState;
            }

            double ecpVal, ecpLo, ecpUp, ecpOffset, ecpOffsetLo, ecpOffsetUp;
            double siTop, siTopLo, siTopUp, siBot, siBotLo, siBotUp;
            // Twelve values come back: the ECP value, the ECP offset, the top Si and the bottom
            // Si, each followed by its lower and upper bound.
            if (_scdAccess.GetCrudeColProductCutParameters(colName, prodCutName, out ecpVal, out ecpLo, out ecpUp,
                out ecpOffset, out ecpOffsetLo, out ecpOffsetUp, out siTop, out siTopLo, out siTopUp,
                out siBot, out siBotLo, out siBotUp) == 0)
            {
                productCut.EcpValue = ecpVal;
                productCut.EcpValueLo = ecpLo;
                productCut.EcpValueUp = ecpUp;
                productCut.EcpOffset = ecpOffset;
                productCut.EcpOffsetLo = ecpOffsetLo;
                productCut.EcpOffsetUp = ecpOffsetUp;
                productCut.SiTop = siTop;
                productCut.SiTopLo = siTopLo;
                productCut.SiTopUp = siTopUp;
                productCut.SiBottom = siBot;
                productCut.SiBottomLo = siBotLo;
                productCut.SiBottomUp = siBotUp;
            }

            // Each cut property carries its tag, and its lower and upper bounds become MinVal and
            // MaxVal.
            string[] propNames, cutPropTags;
            int[] propIDs;
            double[] propLoBnds, propUpBnds;
            if (_scdAccess.GetCrudeColProductCutPropertyNames(colName, prodCutName, out propNames, out propIDs,
                out cutPropTags, out propLoBnds, out propUpBnds) == 0 && propNames != null)
            {
                for (int i = 0; i < propNames.Length; i++)
                {
                    CMicroCutProperty property = new CMicroCutProperty();
                    property.Name = propNames[i];
                    property.Tag = cutPropTags[i];
                    property.PropID = propIDs[i];
                    property.MinVal = propLoBnds[i];
                    property.MaxVal = propUpBnds[i];
                    productCut.Properties.Add(property);
                }
            }
            return productCut;
        }

        private void LoadSplitters(CSCDComponent scdComponent)
        {
            string[] splitterNames;
            if (_scdAccess.GetCrudeSplitterNames(out splitterNames) != 0 || splitterNames == null)
            {
                return;
            }
            foreach (string splitterName in splitterNames)
            {
                CSplitter splitter = new CSplitter();
                splitter.Name = splitterName;
                int configState, feedSrcType;
                string feedSrcName;
                if (_scdAccess.GetCrudeSplitterConfig(splitterName, out configState) == 0)
                {
                    splitter.ConfigState = configState;
                }
                // splitter.Feed is filled in place, so the CSplitter constructor must provide a
                // Feed object.
                if (_scdAccess.GetCrudeSplitterFeedSourceInfo(splitterName, out feedSrcName, out feedSrcType) == 0)
                {
                    splitter.Feed.Name = feedSrcName;
                    splitter.Feed.FeedTypeID = feedSrcType;
                }
                string[] prodNames;
                if (_scdAccess.GetCrudeSplitterProdStreamNames(splitterName, out prodNames) == 0 && prodNames != null)
                {
                    foreach (string prodName in prodNames)
                    {
                        string internalName;
                        int prodNumber;
                        double splitFrac, splitFracLo, splitFracUp, flowVal, flowLo, flowUp;
                        bool vary;
                        // A product stream is added only when its info call succeeds. Its split
                        // fraction bounds become LowerBound and UpperBound.
                        if (_scdAccess.GetCrudeSplitterProdStreamInfo(splitterName, prodName, out internalName,
                            out prodNumber, out splitFrac, out splitFracLo, out splitFracUp, out flowVal,
                            out flowLo, out flowUp, out vary) == 0)
                        {
                            CProductStream stream = new CProductStream();
                            stream.Name = prodName;
                            stream.Tag = internalName;
                            stream.ProdStreamNumber = prodNumber;
                            stream.SplitFrac = splitFrac;
                            stream.LowerBound = splitFracLo;
                            stream.UpperBound = splitFracUp;
                            stream.Vary = vary;
                            splitter.ProductStreams.Add(stream);
                        }
                    }
                }
                scdComponent.Splitters.Add(splitter);
            }
        }

        /// <summary>
        /// isInputSet chooses the input or output wrapper calls and is stored on each set. The
        /// statuses of the info and variable calls are not checked, so the set keeps whatever the
        /// out parameters hold. A null name array gives a set with no variables.
        /// </summary>
        private void LoadVariableSets(ArrayList variableSets, bool isInputSet)
        {
            string[] setNames;
            int status = isInputSet ? _scdAccess.GetNamedInputSetNames(out setNames)
                                    : _scdAccess.GetNamedOutputSetNames(out setNames);
            if (status != 0 || setNames == null)
            {
                return;
            }
            foreach (string setName in setNames)
            {
                int setHandle, setCount;
                string[] varNames;
                double[] varValues;
                CVariableSet variableSet = new CVariableSet();
                variableSet.Name = setName;
                variableSet.IsInputSet = isInputSet;
                if (isInputSet)
                {
                    _scdAccess.GetNamedInputSetInfo(setName, out setHandle, out setCount);
                    _scdAccess.GetNamedInputSetVars(setName, out varNames, out varValues);
                }
                else
                {
                    _scdAccess.GetNamedOutputSetInfo(setName, out setHandle, out setCount);
                    _scdAccess.GetNamedOutputSetVars(setName, out varNames, out varValues);
                }
                variableSet.SetHandle = setHandle;
                variableSet.SetSize = setCount;
                if (varNames != null)
                {
                    for (int i = 0; i < varNames.Length; i++)
                    {
                        CVariable variable = new CVariable();
                        variable.Name = varNames[i];
                        variable.VarValue = varValues[i];
                        variableSet.Variables.Add(variable);
                    }
                }
                variableSets.Add(variableSet);
            }
        }

        /// <summary>
        /// Linear search that returns the first slate with this ID, or null when none matches.
        /// </summary>
        private CMCSlate FindSlate(CSCDComponent scdComponent, int slateID)
        {
            foreach (CMCSlate slate in scdComponent.MicroCutSlates)
            {
                if (slate.SlateID == slateID)
                {
                    return slate;
                }
            }
            return null;
        }

        #endregion

        #region "Add / Edit Functions"

        /// <summary>
        /// Only the name, blend rule and bounds are passed to the model; the other CProperty fields
        /// are not sent.
        /// </summary>
        public int AddProperty(CProperty property)
        {
            int status = _scdAccess.AddPropertyTypeDefinition2(property.Name, property.BlendRule,
                property.MinVal, property.MaxVal);
            return status;
        }

        /// <summary>
        /// The status is checked before each micro-cut, so a failed slate definition adds none and
        /// the first failed micro-cut stops the rest. SlateName is set on each micro-cut so that
        /// AddMicroCut adds it to this slate.
        /// </summary>
        public int AddMCSlate(CMCSlate slate)
        {
            int status = _scdAccess.AddMicroCutSlateDefinition(slate.Name, slate.SlateID);
            foreach (CMicroCut microCut in slate.MicroCuts)
            {
                if (status != 0)
                {
                    break;
                }
                microCut.SlateName = slate.Name;
                status = AddMicroCut(microCut);
            }
            return status;
        }

        public int AddMicroCut(CMicroCut microCut)
        {
            return _scdAccess.AddMicroCutDefToSlate(microCut.SlateName, microCut.Name,
                microCut.MidBP, microCut.FVT, microCut.IsPure);
        }

        /// <summary>
        /// Each property's values are sent as an array in list order, one per CMicroCut, by
        /// position only; micro-cut names are not sent. For example, PropValues holding 1.2, 3.4
        /// and 5.6 are sent as {1.2, 3.4, 5.6}. The first failure stops the remaining properties.
        /// </summary>
        public int AddAssay(CAssay assay)
        {
            int status = _scdAccess.AddCrudeDefinition(assay.Name, assay.SlateID);
            foreach (CMicroCutProperty property in assay.Properties)
            {
                if (status != 0)
                {
                    break;
                }
                double[] values = new double[property.PropValues.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = ((CMicroCut)property.PropValues[i]).PropValue;
                }
                status = _scdAccess.AddCrudeAssayProperty(assay.Name, property.Name, values);
            }
            return status;
        }

        /// <summary>
        /// The rate estimate and its bounds are set only when the feed definition succeeded;
        /// EditFeed repeats just that second call.
        /// </summary>
        public int AddFeed(CChargeFeed feed)
        {
            int status = _scdAccess.AddCrudeFeedDefinition(feed.Name, feed.CrudeType);
            if (status == 0)
            {
                status = _scdAccess.SetCrudeFeedRateEstimate(feed.Name, feed.EstFeedFlow, feed.FlowLoBnd, feed.FlowUpBnd);
            }
            return status;
        }

        public int EditFeed(CChargeFeed feed)
        {
            return _scdAccess.SetCrudeFeedRateEstimate(feed.Name, feed.EstFeedFlow, feed.FlowLoBnd, feed.FlowUpBnd);
        }

        /// <summary>
        /// Sources are added in list order until the first failure, whose status is returned.
        /// </summary>
        public int AddBlender(CBlender blender)
        {
            int status = _scdAccess.AddCrudeMixDefinition(blender.Name);
            foreach (CFeed feed in blender.Feeds)
            {
                if (status != 0)
                {
                    break;
                }
                status = _scdAccess.AddCrudeMixSource(blender.Name, feed.Name, feed.FeedTypeID);
            }
            return status;
        }

        /// <summary>
        /// The feed joins blender.Feeds only after the model accepted it, which keeps the
        /// component's list in step with the model.
        /// </summary>
        public int AddBlenderFeed(CBlender blender, CFeed feed)
        {
            int status = _scdAccess.AddCrudeMixSource(blender.Name, feed.Name, feed.FeedTypeID);
            if (status == 0)
            {
                blender.Feeds.Add(feed);
            }
            return status;
        }

        /// <summary>
        /// Calls run in this order: column definition, bottom feed sources, pure component cuts,
        /// then each product cut followed by its properties. The first non-zero status is returned
        /// at once, and anything added before it stays in the model. Only EcpValue, EcpOffset,
        /// SiTop and SiBottom of a cut are sent, not their bounds.
        /// </summary>
        public int AddCrudeColumn(CCrudeColumn column)
        {
            int status = _scdAccess.AddColumnDefinition(column.Name, column.Tag, column.PhysTowerID);
            foreach (CCrudeFeed crudeFeed in column.CrudeFeeds)
            {
                if (status != 0)
                {
                    return status;
                }
                status = _scdAccess.AddColumnBottomFeedSource(column.Name, crudeFeed.Name, crudeFeed.FeedTypeID);
            }
            foreach (CPureProduct pureProduct in column.PureProducts)
            {
                if (status != 0)
                {
                    return status;
                }
                status = _scdAccess.AddColumnPureCompCut(column.Name, pureProduct.CompStreamName, pureProduct.Name);
            }
            foreach (CProductCut productCut in column.ProductCuts)
            {
                if (status != 0)
                {
                    return status;
                }
                status = _scdAccess.AddColumnProductCut2(column.Name, productCut.Name, productCut.Tag,
                    productCut.EcpValue, productCut.EcpOffset, productCut.SiTop, productCut.SiBottom);
                foreach (CProperty property in productCut.Properties)
                {
                    if (status != 0)
                    {
                        return status;
                    }
                    // The property is added under the product cut name only; the column name is
                    // not passed.
                    status = _scdAccess.AddProductCutProperty(productCut.Name, property.Name, property.Tag,
                        property.MinVal, property.MaxVal);
                }
            }
            return status;
        }

        /// <summary>
        /// Sets the separation factors first, then the ECP bounds only if that succeeded. The third
        /// bounds argument is the width of the range: EcpValueLo 150 and EcpValueUp 180 send 150,
        /// 180 and 30.
        /// </summary>
        public int EditProductCut(CProductCut productCut)
        {
            int status = _scdAccess.SetPropertyCutSeparationFactors(productCut.Name, productCut.EcpValue,
                productCut.EcpOffset, productCut.SiTop, productCut.SiBottom);
            if (status == 0)
            {
                status = _scdAccess.SetPropertyCutECPBounds(productCut.Name, productCut.EcpValueLo,
                    productCut.EcpValueUp, productCut.EcpValueUp - productCut.EcpValueLo);
            }
            return status;
        }

        /// <summary>
        /// The split is declared with the number of product streams. Each stream is then named by
        /// its ProdStreamNumber and given its fraction estimates through EditSplitter, stopping at
        /// the first failure.
        /// </summary>
        public int AddSplitter(CSplitter splitter)
        {
            int status = _scdAccess.AddStreamSplit(splitter.Name, splitter.ProductStreams.Count,
                splitter.Feed.Name, splitter.Feed.FeedTypeID);
            foreach (CProductStream stream in splitter.ProductStreams)
            {
                if (status != 0)
                {
                    break;
                }
                status = _scdAccess.SetStreamSplitProdName(splitter.Name, stream.ProdStreamNumber, stream.Name, stream.Tag);
                if (status == 0)
                {
                    status = EditSplitter(splitter, stream);
                }
            }
            return status;
        }

        public int EditSplitter(CSplitter splitter, CProductStream stream)
        {
            return _scdAccess.SetStreamSplitFractionEstimates2(splitter.Name, stream.ProdStreamNumber,
                stream.SplitFrac, stream.LowerBound, stream.UpperBound, stream.Vary);
        }

        #endregion

        #region "Configuration State"

        /// <summary>
        /// Sets the configuration state of an object in the SCD model. Objects that belong
        /// to a parent (a product of a column, a property of an assay, a stream of a splitter)
        /// find their parent as the second element of the tree node path
        /// (e.g. "Crude Columns\CDU1\Product Cuts (3)\NAPHTHA").
        /// </summary>
        public int SetConfigState(CSCDBase scdObject, string treeNodePath, int configState)
        {
            // Starts at 1, so an object of an unhandled type, or a child object whose path has no
            // second part, returns non-zero and keeps its ConfigState.
            int status = 1;
            // A null path gives no parts. A path of one part such as "Splitters" gives no parent,
            // while "Splitters\SPL1\..." gives SPL1.
            string[] pathParts = (treeNodePath == null) ? new string[0] : treeNodePath.Split('\\');
            string parentName = (pathParts.Length > 1) ? pathParts[1] : null;

            if (scdObject is CAssay)
            {
                status = _scdAccess.SetCrudeDefinitionConfig(scdObject.Name, configState);
            }
            else if (scdObject is CMicroCutProperty && parentName != null)
            {
                status = _scdAccess.SetCrudeAssayPropertyConfig(parentName, scdObject.Name, configState);
            }
            else if (scdObject is CChargeFeed)
            {
                status = _scdAccess.SetCrudeFeedDefinitionConfig(scdObject.Name, configState);
            }
            else if (scdObject is CBlender)
            {
                status = _scdAccess.SetCrudeMixerConfig(scdObject.Name, configState);
            }
            else if (scdObject is CCrudeColumn)
            {
                status = _scdAccess.SetCrudeColumnConfig(scdObject.Name, configState);
            }
            else if (scdObject is CProductCut && parentName != null)
            {
                status = _scdAccess.SetCrudeColumnProdCutConfig(parentName, scdObject.Name, configState);
            }
            else if (scdObject is CPureProduct && parentName != null)
            {
                status = _scdAccess.SetCrudeColumnPureCompConfig(parentName, scdObject.Name, configState);
            }
            else if (scdObject is CSplitter)
            {
                status = _scdAccess.SetCrudeSplitterConfig(scdObject.Name, configState);
            }
            else if (scdObject is CProductStream && parentName != null)
            {
                status = _scdAccess.SetCrudeSplitterProdConfig(parentName, scdObject.Name, configState);
            }

            // The component object changes only after the model accepted the new state.
            if (status == 0)
            {
                scdObject.ConfigState = configState;
            }
            return status;
        }

        #endregion
    }
}

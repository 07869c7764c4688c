using System;
using System.Collections;
using SCDVisualization.SCDModel;

namespace SCDVisualization.SCDAccess
{
	/// <summary>
	/// Drives the simulator through CSCDWrapper for each crude column. It loads the column layout
	/// from a CSCDComponent, creates named variable sets, pushes inputs, solves and reads the
	/// results back. Every variable set is keyed by the crude column name followed by a fixed
	/// suffix, a property name or a product cut name. The name used to create a set and the name
	/// later passed to GetVariableSet must therefore stay identical. Progress is reported through
	/// ScdStatus. The passes return the wrapper's status, where 0 means success.
	/// </summary>
	public class CSCDSimulationProcess
	{
        #region "Public Definitions"
	    
		// Variable set name definitions
        public const string VariableSetName_Yield          = "Yield";
        /// <summary>
        /// Each suffix is appended to the crude column name to form a set name, so column "C1"
        /// gives "C1ECP". Changing a suffix changes the key used both to create and to look up that
        /// set.
        /// </summary>
        public const string VariableSetName_ProdCutStreams = "ProdCutStreams";
        public const string VariableSetName_ECP            = "ECP";
        public const string VariableSetName_FeedFlows      = "FeedFlows";
        public const string VariableSetName_ChargeStream   = "ChargeStream";
        public const string VariableSetName_SI             = "SI";

        /// <summary>
        /// Private definition of the SI factor option name.
        /// </summary>
        private const string SPGROptionName = "SPGRPROPID";

        /// <summary>
        /// Private definition of the exposed SI factor option name.
        /// </summary>
        private const string EXPOSESIOptionName = "EXPOSESEPINDXPARAMS";

        #endregion

        #region "Private Definitions"

        /// <summary>
        /// Private definitions of the ECP temperature range and rounding.
        /// </summary>
        private const int EcpValueRange = 200;
        /// <summary>
        /// The ECP value is rounded to a multiple of this before EcpValueRange is added or
        /// subtracted. GetTemperatureData also divides by it to turn 1 to 100 into the fractions
        /// 0.01 to 1.00.
        /// </summary>
        private const double EcpValueRound = 100;

        #endregion

        #region "Private Data"

        /// <summary>
        /// The flag indicating if the SI factors are exposed.
        /// </summary>
        private bool _isSIExposed;

        #endregion;


        #region "Constructors / Destructors / Finalizers"

        /// <summary>
        /// Every simulator call in this class goes through the given wrapper. Each instance creates
        /// its own status reporter, exposed through ScdStatus.
        /// </summary>
        public CSCDSimulationProcess(CSCDWrapper scdAccess)
		{
			_scdAccess = scdAccess;

			_scdStatus = new CSCDStatus();
		}

		#endregion;


		#region "Attributes"

		public CSCDStatus ScdStatus
		{
			get
			{
				return _scdStatus;
			}
		}

        /// <summary>
        /// Returns the value for _spgPropertyName.
        /// </summary>
	    public string SpgPropertyName
	    {
	        // Holds the name read from the SPGRPROPID option, or "SPGR" until a load sets it.
	        get { return _spgPropertyName; }
	    }

	    #endregion;


		#region "Data"

        /// <summary>
        /// Property for the SPGR property name.
        /// </summary>
	    private string _spgPropertyName = "SPGR";
	    
		CSCDWrapper _scdAccess = null;
		CSCDStatus _scdStatus = null;

		#endregion;


		#region "public Functions"

		/// <summary>
		/// Builds one CSimulationComponent per crude column, in the order of
		/// scdComponent.CrudeColumns, and loads each column's variable sets into it. Reading the
		/// options also sets _spgPropertyName and _isSIExposed, which every later pass depends on,
		/// so this must run before FirstPass. An empty column list gives an empty result list.
		/// </summary>
		public ArrayList LoadSCDSimulation(CSCDComponent scdComponent)
		{
			ArrayList simulationItems = null;
            _scdStatus.UpdateStatus("Loading simulation data from SCD component");

            // Get the SPGR property name
            int optionsUpdated = 0;
		    // The loop stops at the second option that matches either name, so at most two matches
		    // are read and anything after them is ignored. If SPGRPROPID is absent,
		    // _spgPropertyName keeps its current value. That is "SPGR" on a new instance, or
		    // whatever an earlier load on this instance set.
		    foreach(COption option in scdComponent.Options)
		    {
                if (option.Name.Equals(SPGROptionName))
                {
                    _spgPropertyName = option.OptionValue;
                    optionsUpdated++;
                    if (optionsUpdated == 2)
                    {
                        break;
                    }
                }
                else if (option.Name.Equals(EXPOSESIOptionName))
                {
                    // The value is upper-cased before the comparison, so "yes" and "Yes" also turn
                    // exposure on. Any other value leaves _isSIExposed as it was. Nothing in this
                    // class sets it back to false, so once set it applies to every later load and
                    // pass on this instance.
                    if (option.OptionValue.ToUpper().Equals("YES"))
                    {
                        _isSIExposed = true;
                    }
                    optionsUpdated++;
                    if (optionsUpdated == 2)
                    {
                        break;
                    }
                }
		    }

            // Create and load all the CrudeColumn data
            if (scdComponent != null)
            {
                simulationItems = new ArrayList();


                CSimulationCrudeColumn simulationCrudeColumn = null;
                CSimulationData simulationData = null;
                CSimulationProductCut simulationProductCut = null;
                CSimulationPureProduct simulationPureProduct = null;

                foreach (CCrudeColumn crudeColumn in scdComponent.CrudeColumns)
                {
                    simulationCrudeColumn = new CSimulationCrudeColumn(crudeColumn.Name);
                    simulationCrudeColumn.NumPureProds    = crudeColumn.NumPureComp;
                    simulationCrudeColumn.NumProdCuts     = crudeColumn.NumProdDraw;

                    foreach (CCrudeFeed crudeFeed in crudeColumn.CrudeFeeds)
                    {
                        // FeedSource is overwritten for each crude feed, so a column with several
                        // feeds keeps the last feed's name. CreateFeedFlowVariableSet later passes
                        // this name to the wrapper to find the mixer.
                        simulationCrudeColumn.FeedSource = crudeFeed.Name;
                        // Need to build up a list of all the charge names, it could be
                        // a list if the crude column is mixing charge streams together
                        if ((crudeFeed.MixerFeeds == null) || (crudeFeed.MixerFeeds.Count == 0))
                        {
                            // Without mixer feeds, the crude feed itself is the only charge
                            // stream, and its estimated flow is used directly.
                            simulationData = new CSimulationData();
                            simulationData.Name = crudeFeed.Name;
                            simulationData.DataValue = crudeFeed.EstFeedFlow;

                            if (simulationData != null)
                            {
                                simulationCrudeColumn.AddFeed(simulationData);
                            }

                        }
                        else
                        {
                            foreach (CFeed feed in crudeFeed.MixerFeeds)
                            {
                                simulationData = new CSimulationData();
                                simulationData.Name = feed.Name;
                                // A mixer feed takes its flow from the first charge feed with the
                                // same name. If no charge feed matches, DataValue keeps whatever a
                                // new CSimulationData starts with.
                                foreach (CChargeFeed charge in scdComponent.Feeds)
                                {
                                    if (charge.Name.Equals(simulationData.Name))
                                    {
                                        simulationData.DataValue = charge.EstFeedFlow;
                                        break;
                                    }
                                }

                                if (simulationData != null)
                                {
                                    simulationCrudeColumn.AddFeed(simulationData);
                                }
                            }
                        }

                    }

                    foreach (CProductCut productCut in crudeColumn.ProductCuts)
                    {
                        simulationProductCut = new CSimulationProductCut();

                        simulationProductCut.Name           = productCut.Name;

                        simulationProductCut.EcpValue       = productCut.EcpValue;
                        // The two limits bracket the rounded ECP by EcpValueRange on each side;
                        // GetEcpLowerLimit shows a worked example.
                        simulationProductCut.EcpValueLo     = GetEcpLowerLimit(productCut.EcpValue);
                        simulationProductCut.EcpValueUp     = GetEcpUpperLimit(productCut.EcpValue);

                        simulationProductCut.SitopValue     = productCut.SiTop;
                        simulationProductCut.SibotValue     = productCut.SiBottom;

                        simulationProductCut.EcpOffsetValue   = productCut.EcpOffset;
                        simulationProductCut.EcpOffsetValueLo = productCut.EcpOffsetLo;
                        simulationProductCut.EcpOffsetValueUp = productCut.EcpOffsetUp;

                        if (simulationProductCut != null)
                        {
                            simulationCrudeColumn.AddProductCut(simulationProductCut);
                        }
                    }

                    foreach (CPureProduct pureProduct in crudeColumn.PureProducts)
                    {
                        simulationPureProduct = new CSimulationPureProduct();

                        simulationPureProduct.Name = pureProduct.Name;

                        if (simulationPureProduct != null)
                        {
                            simulationCrudeColumn.AddPureProduct(simulationPureProduct);
                        }
                    }
                    if (simulationCrudeColumn != null)
                    {
                        CSimulationComponent comp = new CSimulationComponent();
                        comp.CrudeColumn = simulationCrudeColumn;

                        // This must come after CrudeColumn is assigned, because sets are matched
                        // against its name.
                        LoadVariableSets(scdComponent, comp);

                        simulationItems.Add(comp);
                    }
                }
            }


            _scdStatus.UpdateStatus("Ready");
			return simulationItems;
		}

        /// <summary>
        /// Method to load all the crude column variable sets.
        /// </summary>
        /// <param name="scdComponent"></param>
        /// <param name="simulationItem"></param>
        private void LoadVariableSets(CSCDComponent scdComponent, CSimulationComponent simulationItem)
        {
            foreach (CVariableSet variableSet in scdComponent.InputSets)
            {
                // Sets are matched by name prefix, not by equality, because their names are the
                // column name followed by a suffix, a property name or a product cut name. Any set
                // whose name merely begins with this column's name is added as well. That includes
                // the sets of another column whose name starts the same way.
                if (variableSet.Name.StartsWith(simulationItem.CrudeColumn.Name))
                {
                    simulationItem.AddVariableSet(CreateVariableSet(variableSet));
                }
            }

            foreach (CVariableSet variableSet in scdComponent.OutputSets)
            {
                if (variableSet.Name.StartsWith(simulationItem.CrudeColumn.Name))
                {
                    simulationItem.AddVariableSet(CreateVariableSet(variableSet));
                }
            }
        }

        /// <summary>
        /// Method to create and populate a new simulation variable set.
        /// </summary>
        /// <param name="currentVariableSet">The variable set to use to populate the simulation 
        /// variable set.</param>
        /// <returns>The newly created simulation variable set filled with data.</returns>
        private CSimulationVariableSet CreateVariableSet(CVariableSet currentVariableSet)
        {
            var simulationVariableSet = new CSimulationVariableSet();
            simulationVariableSet.Name = currentVariableSet.Name;
            simulationVariableSet.SetHandle = currentVariableSet.SetHandle;
            simulationVariableSet.SetSize = currentVariableSet.SetSize;
            return simulationVariableSet;
        }

        /// <summary>
        /// Method to calculate a product cut's lower ECP temperature limit based off
        /// the ECP value.
        /// </summary>
        /// <param name="ecpValue">The ECP temperature value to use in calculating the lower limit.</param>
        /// <returns>The lower limit of the ECP temperature limit.</returns>
        private int GetEcpLowerLimit(double ecpValue)
        {
            int ecpValueLowerLimit = 0;
            int ecpRoundedLowerLimit = 0;

            // The ECP value is first rounded to the nearest multiple of EcpValueRound, so the
            // limits always fall on whole hundreds. Math.Round sends midpoints to the even
            // neighbour. For example, 357 / 100 = 3.57 rounds to 4, giving 400 and a lower limit
            // of 200. A value of 250 gives 2.5, which rounds down to 2, so the centre is 200 and
            // the lower limit 0. A value of 350 gives 3.5, which rounds up to 4.
            ecpRoundedLowerLimit = (int) (Math.Round(ecpValue/EcpValueRound)*EcpValueRound);
            ecpValueLowerLimit = ecpRoundedLowerLimit - EcpValueRange;
            
            return ecpValueLowerLimit;
        }

        /// <summary>
        /// Method to calculate a product cut's upper ECP temperature limit based off
        /// the ECP value.
        /// </summary>
        /// <param name="ecpValue">The ECP temperature value to use in calculating the upper limit.</param>
        /// <returns>The upper limit of the ECP temperature limit.</returns>
        private int GetEcpUpperLimit(double ecpValue)
        {
            int ecpValueUpperLimit = 0;
            int ecpRoundedUpperLimit = 0;

            // This uses the same rounding as GetEcpLowerLimit, so the two limits share one centre
            // and are always 2 * EcpValueRange = 400 apart. For an ECP of 357 the centre is 400
            // and the upper limit is 600. The cast to int comes after rounding, so it drops no
            // fraction.
            ecpRoundedUpperLimit = (int)(Math.Round(ecpValue / EcpValueRound) * EcpValueRound);
            ecpValueUpperLimit = ecpRoundedUpperLimit + EcpValueRange;

            return ecpValueUpperLimit;
        }

        /// <summary>
        /// Method to run the first pass of the simulation.
        /// </summary>
        /// <param name="scdSimulationItem">The simulation item to run through the model.</param>
        /// <returns>Success or fail.</returns>
        public int FirstPass(CSimulationComponent scdSimulationItem)
        {
            // The steps run in a fixed order, and the first nonzero status is returned at once.
            // Later steps are then left undone, and the status text stays at the last step reached
            // instead of "Ready". All sets are created before synchronizing. The input sets are
            // then read from the model, so each one holds the model's current values before it is
            // pushed back.
            try
            {
                int status = 0;
                
                // Create the input and output variable sets

                // Create the feed flow variable set
                status = CreateFeedFlowVariableSet(scdSimulationItem);
                if (status != 0)
                {
                    return status;
                }

                // Create the yield variable set
                status = CreateYieldVariableSet(scdSimulationItem);
                if (status != 0)
                {
                    return status;
                }

                // Create the ECP Input set
                status = CreateECPVariableSet(scdSimulationItem);
                if (status != 0)
                {
                    return status;
                }

                // Create the exposed SI factors if necessary
                if (_isSIExposed)
                {
                    status = CreateSIVariableSet(scdSimulationItem);
                    if (status != 0)
                    {
                        return status;
                    }
                }
                else
                {
                    scdSimulationItem.CreateSIFactors();
                }

                // Charge stream variable set
                status = CreateChargeStreamVariableSet(scdSimulationItem);
                if (status != 0)
                {
                    return status;
                }

                // SPGR variable set
                status = CreatePropertyVariableSet(_spgPropertyName, scdSimulationItem);
                if (status != 0)
                {
                    return status;
                }

                // Create the property sets
                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = CreatePropertyVariableSet(propertyName, scdSimulationItem);
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                // Create the ProdCutStream sets
                if (scdSimulationItem.CrudeColumn.ProductCuts.Count > 0)
                {
                    foreach (CSimulationProductCut productCut in scdSimulationItem.CrudeColumn.ProductCuts)
                    {
                        status = CreateProdCutStreamVariableSet(scdSimulationItem, productCut);
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                // Synchronize the variables
                status = SynchronizeVariables();
                if (status != 0)
                {
                    return status;
                }

                // Retrieve the input variable sets
                status = RetrieveInputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveInputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows));
                if (status != 0)
                {
                    return status;
                }

                // Retrieve the SI factors if they are exposed
                if (_isSIExposed)
                {
                    status = RetrieveInputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI));
                    if (status != 0)
                    {
                        return status;
                    }
                }

                // Push input Variable Set Values
                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP));
                if (status != 0)
                {
                    return status;
                }

                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows));
                if (status != 0)
                {
                    return status;
                }

                // If the SI factors are exposed update from there otherwise
                // update them internally
                if (_isSIExposed)
                {
                    status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI));
                    if (status != 0)
                    {
                        return status;
                    }
                }
                else
                {
                    // Update the internal SI factors
                    scdSimulationItem.UpdateSIFactorData();
                    // UpdateSIFactors sends SiFactors.SetSize and SetValues as they stand after
                    // UpdateSIFactorData, so that call must come first.
                    status = UpdateSIFactors(scdSimulationItem);
                    if (status != 0)
                    {
                        return status;
                    }
                }

                // Solve the simulation
                status = Solve();
                if (status != 0)
                {
                    return status;
                }
                
                // Retrieve the output variable sets                    
                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ChargeStream));
                if (status != 0)
                {
                    return status;
                }

                // This name must still equal the one the set was created with. _spgPropertyName
                // only changes when LoadSCDSimulation runs again.
                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName));
                if (status != 0)
                {
                    return status;
                }

                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(
                            scdSimulationItem.CrudeColumn.Name + propertyName));
                        if (status != 0)
                        {
                            return status;
                        }
                        // Each property's data is updated right after its own set is read. The
                        // fixed sets, by contrast, are all updated together at the end.
                        scdSimulationItem.UpdatePropertyDataFromVariableSet(propertyName);
                    }
                }

                if (scdSimulationItem.CrudeColumn.ProductCuts.Count > 0)
                {
                    foreach (CSimulationProductCut productCut in scdSimulationItem.CrudeColumn.ProductCuts)
                    {
                        status = RetrieveOutputVarSet(
                            scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + productCut.Name));
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                // These updates use the values the retrieve steps above copied into the sets. They
                // run only after every retrieval has returned 0.
                _scdStatus.UpdateStatus("Updating data...");
                scdSimulationItem.UpdateECPDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP);
                scdSimulationItem.UpdateFeedFlowDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows);
                scdSimulationItem.UpdateYieldDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield);
                scdSimulationItem.UpdateSPGDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName);

                if (_isSIExposed)
                {
                    scdSimulationItem.UpdateSIDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI);
                }

                _scdStatus.UpdateStatus("Ready");
                return status;
            }
            catch(Exception ex)
            {
                // throw; rethrows the same exception with its original stack trace. The status
                // text stays as it was when the exception occurred.
                throw;
            }
        }

        /// <summary>
        /// Method to run sequential passes of the simulation.
        /// </summary>
        /// <param name="scdSimulationItem"></param>
        /// <returns></returns>
        public int SubsequentPass(CSimulationComponent scdSimulationItem)
        {
            // Unlike FirstPass, this pass creates only property sets and reads no input sets, so
            // the fixed sets must already exist from FirstPass. When a lookup finds no set, the
            // push and retrieve helpers return 0 without doing anything. The pass can therefore
            // report success while those values stay untouched.
            int status;

            try
            {

                // Create the property sets
                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = CreatePropertyVariableSet(propertyName, scdSimulationItem);
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                // Synchronize the variables
                status = SynchronizeVariables();
                if (status != 0)
                {
                    return status;
                }

                // Push input Variable Set Values
                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP));
                if (status != 0)
                {
                    return status;
                }

                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows));
                if (status != 0)
                {
                    return status;
                }

                // If the SI factors are exposed update from there otherwise
                // update them internally
                if (_isSIExposed)
                {
                    status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI));
                    if (status != 0)
                    {
                        return status;
                    }
                }
                else
                {
                    // Update the internal SI factors
                    scdSimulationItem.UpdateSIFactorData();
                    status = UpdateSIFactors(scdSimulationItem);
                    if (status != 0)
                    {
                        return status;
                    }
                }

                // Solve the simulation
                status = Solve();
                if (status != 0)
                {
                    return status;
                }

                // Retrieve the output variable sets                    
                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ChargeStream));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName));
                if (status != 0)
                {
                    return status;
                }

                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(
                            scdSimulationItem.CrudeColumn.Name + propertyName));
                        if (status != 0)
                        {
                            return status;
                        }
                        scdSimulationItem.UpdatePropertyDataFromVariableSet(propertyName);
                    }
                }

                if (scdSimulationItem.CrudeColumn.ProductCuts.Count > 0)
                {
                    foreach (CSimulationProductCut productCut in scdSimulationItem.CrudeColumn.ProductCuts)
                    {
                        status = RetrieveOutputVarSet(
                            scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + productCut.Name));
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                _scdStatus.UpdateStatus("Updating data...");
                scdSimulationItem.UpdateECPDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP);
                scdSimulationItem.UpdateFeedFlowDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows);
                scdSimulationItem.UpdateYieldDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield);
                scdSimulationItem.UpdateSPGDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName);

                if (_isSIExposed)
                {
                    scdSimulationItem.UpdateSIDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI);
                }

                _scdStatus.UpdateStatus("Ready");
                return status;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to run sequential passes of the simulation.
        /// </summary>
        /// <param name="scdSimulationItem"></param>
        /// <returns></returns>
        public int EOPass(CSimulationComponent scdSimulationItem)
        {
            // The steps are the same as in SubsequentPass, except that the model is solved with
            // SolveModelOpenEquation instead of SolveModelDirect. A change to the step order in
            // one pass needs the same change in the other.
            int status;

            try
            {

                // Create the property sets
                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = CreatePropertyVariableSet(propertyName, scdSimulationItem);
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                // Synchronize the variables
                status = SynchronizeVariables();
                if (status != 0)
                {
                    return status;
                }

                // Push input Variable Set Values
                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP));
                if (status != 0)
                {
                    return status;
                }

                status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows));
                if (status != 0)
                {
                    return status;
                }

                // If the SI factors are exposed update from there otherwise
                // update them internally
                if (_isSIExposed)
                {
                    status = PushVariableSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI));
                    if (status != 0)
                    {
                        return status;
                    }
                }
                else
                {
                    // Update the internal SI factors
                    scdSimulationItem.UpdateSIFactorData();
                    status = UpdateSIFactors(scdSimulationItem);
                    if (status != 0)
                    {
                        return status;
                    }
                }

                // Solve the simulation
                status = EOSolve();
                if (status != 0)
                {
                    return status;
                }

                // Retrieve the output variable sets                    
                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ChargeStream));
                if (status != 0)
                {
                    return status;
                }

                status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName));
                if (status != 0)
                {
                    return status;
                }

                if (scdSimulationItem.Properties.Count > 0)
                {
                    foreach (string propertyName in scdSimulationItem.Properties)
                    {
                        status = RetrieveOutputVarSet(scdSimulationItem.GetVariableSet(
                            scdSimulationItem.CrudeColumn.Name + propertyName));
                        if (status != 0)
                        {
                            return status;
                        }
                        scdSimulationItem.UpdatePropertyDataFromVariableSet(propertyName);
                    }
                }

                if (scdSimulationItem.CrudeColumn.ProductCuts.Count > 0)
                {
                    foreach (CSimulationProductCut productCut in scdSimulationItem.CrudeColumn.ProductCuts)
                    {
                        status = RetrieveOutputVarSet(
                            scdSimulationItem.GetVariableSet(scdSimulationItem.CrudeColumn.Name + productCut.Name));
                        if (status != 0)
                        {
                            return status;
                        }
                    }
                }

                _scdStatus.UpdateStatus("Updating data...");
                scdSimulationItem.UpdateECPDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP);
                scdSimulationItem.UpdateFeedFlowDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows);
                scdSimulationItem.UpdateYieldDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield);
                scdSimulationItem.UpdateSPGDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + _spgPropertyName);

                if (_isSIExposed)
                {
                    scdSimulationItem.UpdateSIDataFromVariableSet(scdSimulationItem.CrudeColumn.Name + VariableSetName_SI);
                }

                _scdStatus.UpdateStatus("Ready");
                return status;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

		#region "Private Functions"

        #region "Variable Set Creation"

        /// <summary>
        /// Method to create the feed flow variable set using the passed in simulation
        /// data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the feed flow variable set.</param>
        /// <returns>Success or fail.</returns>
        private int CreateFeedFlowVariableSet(CSimulationComponent scdSimulationItem)
        {
            // If a set of this name already exists, this returns 0 without calling the wrapper.
            // Otherwise it first tries an embedded mixer set for FeedSource, whose size comes from
            // the wrapper. If that fails, it falls back to a one-variable set built from the
            // column's feed variable name.
            int status = 0;
            int inputVarSetHandle = 0;
            int inputVarSetSize = 0;

            string inputVarName = null;
            string inputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Variable Set - Feed Flows...");

            // Get the variable set name
            inputVarSetName = scdSimulationItem.CrudeColumn.Name + VariableSetName_FeedFlows;

            // If there is no input variable set, create one
            if (scdSimulationItem.GetVariableSet(inputVarSetName) == null)
            {
                // Create the embedded mixer feed could be multiple variables        
                status = _scdAccess.CreateMixerFeedInputVarSet(inputVarSetName,
                    scdSimulationItem.CrudeColumn.FeedSource, out inputVarSetHandle, out inputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(inputVarSetName, inputVarSetHandle, inputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    // Reached only when the mixer set could not be created; the status of that
                    // attempt is discarded. If no feed variable name is found, the method returns
                    // 1. If the fallback set cannot be created, the wrapper's status is returned.
                    status = _scdAccess.GetCrudeColFeedVarName(scdSimulationItem.CrudeColumn.Name, out inputVarName);
                    if (status == 0)
                    {
                        // Its a standard mixer (Mixer1_in1)
                        string [] varNames = new String[1];
                        varNames[0] = inputVarName;
                        status = _scdAccess.CreateInputVariableSet(inputVarSetName, 1, varNames, ref inputVarSetHandle);
                        if (status == 0)
                        {
                            // Create a new variable set and add it to the list
                            var variableSet = new CSimulationVariableSet(inputVarSetName, inputVarSetHandle, 1);
                            scdSimulationItem.AddVariableSet(variableSet);
                        }
                    }
                    else
                    {
                        status = 1;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Method to create the ECP variable set using the passed in simulation data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the ECP variable set.</param>
        /// <returns>Success or fail.</returns>
        private int CreateECPVariableSet(CSimulationComponent scdSimulationItem)
        {
            int status = 0;
            int inputVarSetHandle = 0;
            int inputVarSetSize = 0;

            string inputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Variable Set - ECP...");

            // Get the variable set name
            inputVarSetName = scdSimulationItem.CrudeColumn.Name + VariableSetName_ECP;

            // If there is no input variable set, create one
            if (scdSimulationItem.GetVariableSet(inputVarSetName) == null)
            {
                status = _scdAccess.CreateColumnECPInputVarSet(inputVarSetName,
                    scdSimulationItem.CrudeColumn.Name, out inputVarSetHandle, out inputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(inputVarSetName,
                        inputVarSetHandle, inputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    // Any nonzero wrapper status becomes 1, so callers see only 0 or 1 from this
                    // method and the wrapper's own code is lost. The yield, charge stream, product
                    // cut and SI creators follow the same rule.
                    status = 1;
                }
            }

            return status;
        }

        /// <summary>
        /// Method to create the yield variable set using the passed in simulation data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the yield variable set.</param>
        /// <returns>Success or fail.</returns>
        private int CreateYieldVariableSet(CSimulationComponent scdSimulationItem)
        {
            int status = 0;
            int outputVarSetHandle = 0;
            int outputVarSetSize = 0;

            string outputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Variable Set - Yields...");

            // Get the variable set name
            outputVarSetName = scdSimulationItem.CrudeColumn.Name + VariableSetName_Yield;

            // If there is no output variable set, create one
            if (scdSimulationItem.GetVariableSet(outputVarSetName) == null)
            {
                status = _scdAccess.CreateColumnFlowsOutputVarSet(outputVarSetName,
                    scdSimulationItem.CrudeColumn.Name, out outputVarSetHandle, out outputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(outputVarSetName,
                        outputVarSetHandle, outputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    status = 1;
                }
            }

            return status;
        }

        /// <summary>
        /// Method to create the charge stream variable set using the passed in simulation data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the charge stream variable set.</param>
        /// <returns>Success or fail.</returns>
        private int CreateChargeStreamVariableSet(CSimulationComponent scdSimulationItem)
        {
            int status = 0;
            int outputVarSetHandle = 0;
            int outputVarSetSize = 0;

            string outputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Variable Set - Yields...");

            // Get the variable set name
            outputVarSetName = scdSimulationItem.CrudeColumn.Name + VariableSetName_ChargeStream;

            // If there is no output variable set, create one
            if (scdSimulationItem.GetVariableSet(outputVarSetName) == null)
            {
                status = _scdAccess.CreateColumnChargeStreamOutputVarSet(outputVarSetName,
                    scdSimulationItem.CrudeColumn.Name, out outputVarSetHandle, out outputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(outputVarSetName,
                        outputVarSetHandle, outputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    status = 1;
                }
            }

            return status;
        }

        /// <summary>
        /// Method to create the product cut streams variable set using the passed in simulation data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the product cut streams variable set.</param>
        /// <param name="productCut">The current product cut reference.</param>
        /// <returns>Success or fail.</returns>
        private int CreateProdCutStreamVariableSet(CSimulationComponent scdSimulationItem, CSimulationProductCut productCut)
        {
            int status = 0;
            int outputVarSetHandle = 0;
            int outputVarSetSize = 0;

            string outputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Output Variable Set...");

            // Get the variable set name
            outputVarSetName = scdSimulationItem.CrudeColumn.Name + productCut.Name;

            // If there is no output variable set, create one
            if (scdSimulationItem.GetVariableSet(outputVarSetName) == null)
            {
                // The set is named with the column name plus the cut name, but the wrapper is
                // given only the cut name to find the stream.
                status = _scdAccess.CreateProdCutStreamOutputVarSet(outputVarSetName,
                    productCut.Name, out outputVarSetHandle, out outputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(outputVarSetName,
                        outputVarSetHandle, outputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    status = 1;
                }
            }

            return status;
        }

        /// <summary>
        /// A method to create the property variable set data.
        /// </summary>
        /// <param name="propertyName">The property item to create the variable set for.</param>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the property variable set.</param>
        /// <returns>Success or fail</returns>
        private int CreatePropertyVariableSet(string propertyName, CSimulationComponent scdSimulationItem) 
        {
            // Create all variable sets
            int status = 1;
            int index = 0;
            int outputVarSetID = 0;

            // Use the exposed property variable of each product if found,
            // otherwise the standard one.

            string outputVarSetName = null;
            // When the wrapper finds an exposed variable, its name comes back here. Otherwise the
            // standard name is the product name followed by the property name, so "CUT1" with
            // "SPGR" gives "CUT1SPGR".
            string variableName = null;
            string crudeColumnName = null;
            string[] outputVarNames = null;

            _scdStatus.UpdateStatus("Creating Variable Set - " + propertyName + "...");
            crudeColumnName = scdSimulationItem.CrudeColumn.Name;
            outputVarSetName = crudeColumnName + propertyName;

            // If there is no output variable set, create one
            if (scdSimulationItem.GetVariableSet(outputVarSetName) == null)
            {
                // The set holds one variable per pure product and per product cut. The index walks
                // the pure products first and then the cuts, each in list order. With no products
                // at all, totalSize is 0 and an empty name array is passed to the wrapper.
                int totalSize = scdSimulationItem.CrudeColumn.ProductCuts.Count +
                    scdSimulationItem.CrudeColumn.PureProducts.Count;
                outputVarNames = new string[totalSize];
                
                // First process pure products
                foreach (CSimulationPureProduct pureProduct in scdSimulationItem.CrudeColumn.PureProducts)
                {
                    // Look for exposed variable
                    if (_scdAccess.GetCrudeColProdCutPropVarName(crudeColumnName, pureProduct.Name, propertyName,
                        out variableName) == 0)
                    {
                        // Add the variable name to the collection
                        outputVarNames[index] = variableName;
                    }
                    else
                    {
                        // Add the standard variable name to the collection
                        outputVarNames[index] = pureProduct.Name + propertyName;
                    }

                    index++;
                }

                foreach (CSimulationProductCut productCut in scdSimulationItem.CrudeColumn.ProductCuts)
                {
                    // Look for exposed variable
                    if( _scdAccess.GetCrudeColProdCutPropVarName(crudeColumnName, productCut.Name, propertyName,
                        out variableName) == 0)
                    {
                        // Add the variable name to the collection
                        outputVarNames[index] = variableName;
                    }
                    else
                    {
                        // Add the standard variable name to the collection
                        outputVarNames[index] = productCut.Name + propertyName;
                    }

                    index++;
                }

                // Create the variable set
                status = _scdAccess.CreateOutputVariableSet(outputVarSetName, totalSize,
                    outputVarNames, ref outputVarSetID);
                // If creation fails, the wrapper's own status is returned unchanged. The other
                // Create methods map any failure to 1 instead.
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(outputVarSetName,
                        outputVarSetID, totalSize);
                    scdSimulationItem.RemoveVariableSet(outputVarSetName);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
            }
            else
            {
                // Just return success if the property is already there
                status = 0;
            }

            return status;
        }

        /// <summary>
        /// Method to create the SI factors variable set using the passed in simulation data.
        /// </summary>
        /// <param name="scdSimulationItem">The container object containing the name and
        /// handle references for the SI factor variable set.</param>
        /// <returns>Success or fail.</returns>
        private int CreateSIVariableSet(CSimulationComponent scdSimulationItem)
        {
            int status = 0;
            int inputVarSetHandle = 0;
            int inputVarSetSize = 0;

            string inputVarSetName = null;

            _scdStatus.UpdateStatus("Creating Variable Set - SI Factors...");

            // Get the variable set name
            inputVarSetName = scdSimulationItem.CrudeColumn.Name + VariableSetName_SI;

            // If there is no input variable set, create one
            if (scdSimulationItem.GetVariableSet(inputVarSetName) == null)
            {
                status = _scdAccess.CreateColumnSIFactorInputVarSet(inputVarSetName,
                    scdSimulationItem.CrudeColumn.Name, out inputVarSetHandle, out inputVarSetSize);
                if (status == 0)
                {
                    // Create a new variable set and add it to the list
                    var variableSet = new CSimulationVariableSet(inputVarSetName,
                        inputVarSetHandle, inputVarSetSize);
                    scdSimulationItem.AddVariableSet(variableSet);
                }
                else
                {
                    status = 1;
                }
            }

            return status;
        }
#endregion

        /// <summary>
        /// Method to update the SI factors using the internal set object.
        /// </summary>
        /// <param name="scdSimulationItem">The SI factor set.</param>
        /// <returns>Success or fail</returns>
        private int UpdateSIFactors(CSimulationComponent scdSimulationItem)
        {
            // Sends the item's internal SI factors under the column name. This is used only when
            // the factors are not exposed as a variable set.
            var status = _scdAccess.UpdateColumnSIFactorsSet(scdSimulationItem.CrudeColumn.Name,
                scdSimulationItem.SiFactors.SetSize, scdSimulationItem.SiFactors.SetValues);

            return status;
        }

        /// <summary>
        /// Method to generate the XLP matrix.
        /// </summary>
        /// <returns>Success or fail</returns>
        public int GenerateMatrix()
        {
            int status = 0;

            _scdStatus.UpdateStatus("Generating Matrix...");

            // The status text returns to "Ready" even if matrix generation fails, so callers must
            // check the returned status.
            status = _scdAccess.GenerateXLPMatrix();

            _scdStatus.UpdateStatus("Ready");
            return status;
        }

        /// <summary>
        /// Method to synchronize the variable sets.
        /// </summary>
        /// <returns>Success or fail</returns>
        private int SynchronizeVariables()
        {
            int status = 0;

            _scdStatus.UpdateStatus("Synchronizing Variable Sets...");

            // Bring the inputs and outputs Variable sets in sync.
            status = _scdAccess.SynchronizeVariableSets();

            return status;
        }

        /// <summary>
        /// Method to solve the model.
        /// </summary>
        /// <returns>Success or fail</returns>
        private int Solve()
        {
            int status = 0;

            _scdStatus.UpdateStatus("Solving...");

            //Solve the case with default details
            status = _scdAccess.SolveModelDirect();

            return status;
        }

        /// <summary>
        /// Method to solve a "Equation Oriented" model.
        /// </summary>
        /// <returns>Success or fail</returns>
        private int EOSolve()
        {
            int status = 0;

            _scdStatus.UpdateStatus("Solving...");

            //Solve the case with default details
            status = _scdAccess.SolveModelOpenEquation();

            return status;
        }

        #region "Variable Set Retrieval"

        /// <summary>
        /// Method to retrieve the Input Variable Set data for the passed in object. 
        /// Once retrieved, the data will be updated for the present object.
        /// </summary>
        /// <param name="variableSet">The current variable set object to retrieve 
        /// the data for.</param>
        /// <returns>Success or fail</returns>
        private int RetrieveInputVarSet(CSimulationVariableSet variableSet)
        {
            int status = 0;

            _scdStatus.UpdateStatus("Retrieving Input Variable Set...");

            // A null set is skipped and 0 is returned. SetValues is replaced only on success, so
            // after a failure the set keeps its previous values.
            if (variableSet != null)
            {
                double [] variableSetValues = null;

                status = _scdAccess.RetrieveInputVariableSetValues(variableSet.Name,
                    out variableSetValues);
                if (status == 0)
                {
                    variableSet.SetValues = variableSetValues;
                }
            }

            return status;
        }

        /// <summary>
        /// Method to retrieve the Output Variable Set data for the passed in object. 
        /// Once retrieved, the data will be updated for the present object.
        /// </summary>
        /// <param name="variableSet">The current variable set object to retrieve 
        /// the data for.</param>
        /// <returns>Success or fail</returns>
        private int RetrieveOutputVarSet(CSimulationVariableSet variableSet)
        {
            int status = 0;

            _scdStatus.UpdateStatus("Retrieving Output Variable Set...");

            // Same rule as for input sets: a null set is skipped, and values are replaced only on
            // success.
            if (variableSet != null)
            {
                double[] variableSetValues = null;

                status = _scdAccess.RetrieveOutputVariableSetValues(variableSet.Name,
                    out variableSetValues);
                if (status == 0)
                {
                    variableSet.SetValues = variableSetValues;
                }
            }

            return status;
        }

        /// <summary>
        /// Method to push the Variable Set data into SCD.
        /// </summary>
        /// <param name="variableSet">The variable set object containing 
        /// the data to push.</param>
        /// <returns>Success or fail</returns>
        private int PushVariableSet(CSimulationVariableSet variableSet)
        {
            int status = 0;

            _scdStatus.UpdateStatus("Pushing Input Variable Sets...");

            // Update the input variable sets data
            if (variableSet != null)
            {
                // Values are pushed by handle, whereas retrieval works by set name.
                status = _scdAccess.PushVariableSetValues(variableSet.SetHandle, variableSet.SetValues);
                if (status != 0)
                {
                    return status;
                }
            }

            return status;
        }
        #endregion
        /// <summary>
        /// Public method to get the temperature data.
        /// </summary>
        /// <param name="productCutName">The product cut name to get the data for.</param>
        /// <param name="tempData">The temperature data.</param>
        /// <returns>Success or fail</returns>
        public int GetTemperatureData(string productCutName, ref double [] tempData)
        {
            // Builds 100 sample points along the cumulative curve. (i + 1) / EcpValueRound gives
            // 0.01, 0.02 and so on up to 1.00. tempData is passed on as given together with a
            // count of 100; this method neither allocates nor resizes it.
            double[] cumPercent = new double[100];
            double index = 0;
            int status = 0;

            // Gather the cum percent data
            _scdStatus.UpdateStatus("Getting Chart Data...");
            for (var i = 0; i < 100; i++)
            {
                index = i;
                cumPercent[i] = (index + 1.0)/EcpValueRound;
            }

            status = _scdAccess.GetTempCurveByCutName(productCutName, 100, cumPercent, tempData);

            // The status text returns to "Ready" only on success. After a failure it stays at
            // "Getting Chart Data...".
            if (status == 0)
            {
                _scdStatus.UpdateStatus("Ready");
            }

            return status;
        }

        /// <summary>
        /// Method to synchronize the data between the model and the simulator.
        /// </summary>
        /// <returns>Success or fail</returns>
        public int SyncSimualationToModel()
        {
            // Delegates straight to the wrapper and does not update the status text.
            return _scdAccess.XUpdateConfigInitialData();
        }

        #endregion
	}
}

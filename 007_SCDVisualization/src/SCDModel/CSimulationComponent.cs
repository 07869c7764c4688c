using System;
using System.Collections;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CSimulationComponent.
	/// </summary>
	public class CSimulationComponent
	{
        #region Private Members

        string _name;
        CSimulationCrudeColumn _crudeColumn;
        // This is a list of property names only.  That is, for a specific
        // component this is a list of all the properties associated with
        // that component.
        ArrayList _properties;
        // This is a list of all the named property sets associated with
        // this component.
        Hashtable _variableSets;
        // S factor set.
        CSimulationVariableSet _siFactors;

        // Flag to see if the first pass solver has already been run.
        bool _hasFirstPass;

        #endregion Private Members

        #region Constructor
		/// <summary>
		/// Every member that dereferences _crudeColumn needs CrudeColumn to be assigned after
		/// construction, since it starts as null.
		/// </summary>
		public CSimulationComponent()
		{
			_name = null;
			_crudeColumn = null;
            _properties = new ArrayList();
            _variableSets = new Hashtable();
            // The SI factor set starts without values. CreateSIFactors allocates them, and the SI
            // update methods switch behaviour on whether that has happened.
            _siFactors = new CSimulationVariableSet();
            _hasFirstPass = false;
		}
        #endregion CSimulationComponent(Constructor)

        #region Public Properties

        /// <summary>
        /// Name of the simulation component
        /// </summary>
        public string Name
		{
			get
			{
                // Reads the name from the crude column rather than _name, so CrudeColumn must be
                // assigned before Name is read.
                return _crudeColumn.Name;
			}
		}

        /// <summary>
        /// All the actual simulation data related to the column that was
        /// collected from SIMPLEX.
        /// </summary>
		public CSimulationCrudeColumn CrudeColumn
		{
			get
			{
				return _crudeColumn;
			}
			set
			{
				_crudeColumn = value;
                // value must not be null, because its Name is read here.
                _name = value.Name;
			}
		}

        /// <summary>
        /// List of all the property names used by the component.
        /// These are string names only and do not refer to the
        /// actual data or properties collected from SIMPLEX.
        /// </summary>
		public ArrayList Properties
		{
			get
			{
                return _properties;
			}
		}

        /// <summary>
        /// Hashtable of all the named ArrayLists.  Each ArrayList contains
        /// pure variables specific to the column such as:
        /// <itemref name="name">Yield</itemref>
        /// <itemref name="name">SPG</itemref>.
        /// Each ArrayList element is a CSimulationData object.
        /// </summary>
        public Hashtable VariableSets
        {
            get
            {
                return _variableSets;
            }
        }

        /// <summary>
        /// The S factor set.
        /// </summary>
        public CSimulationVariableSet SiFactors
        {
            get
            {
                return _siFactors;
            }
        }

        /// <summary>
        /// Flag that tells whether the first pass has been run.
        /// </summary>
        public bool HasFirstPass
        {
            get
            {
                return _hasFirstPass;
            }
            set
            {
                _hasFirstPass = value;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Clear the property list.
        /// </summary>
        public void ClearProperties()
        {
            // _properties is created in the constructor and never reassigned in this class, so
            // this check only guards against that changing.
            if ( _properties != null )
                _properties.Clear();
        }

        /// <summary>
        /// Add a property to the properties list.  Eliminate duplicates
        /// by checking to see if the property is already in the list.
        /// </summary>
        /// <param name="propertyName">the name of the property, NOT the value.</param>
        public void AddProperty( string propertyName )
        {
            // ArrayList.Contains compares with Equals, so string names match by value and a
            // repeated name is ignored.
            if ( !_properties.Contains( propertyName ) )
                _properties.Add( propertyName );
        }

        /// <summary>
        /// Remove the property from the properties list.
        /// Check to see if the property exists before removing it.
        /// </summary>
        /// <param name="propertyName">the name of the property, NOT the value.</param>
        public void RemoveProperty( string propertyName )
        {
            if ( _properties.Contains( propertyName ) )
                _properties.Remove( propertyName );
        }

        /// <summary>
        /// Return an array of the property names.
        /// </summary>
        /// <returns>array of strings.</returns>
        public string[] GetPropertyNames()
        {
            // Returns null rather than an empty array when no property names are held.
            string[] names = null;

            if ( _properties.Count > 0 )
            {
                names = new string[ _properties.Count ];
                for ( int i = 0; i < _properties.Count; i++ )
                    names[ i ] = (string)_properties[ i ];
            }

            return names;
        }

        /// <summary>
        /// Add a new CSimulationVariableSet to the VariableSets Hashtabel.
        /// CSimulationVariableSets hold pure variables that are specific
        /// to this component, eg:
        /// <itemref name="name">Yield</itemref>
        /// <itemref name="name">SPG</itemref>
        /// </summary>
        /// <param name="variableSetName">The unique name of the named
        /// variable set that will be added to the VariableSets hashtable.</param>
        public void AddVariableSet( string variableSetName )
        {            
            // The first set registered under a name is kept. Adding the same name again is
            // silently ignored. A null name makes Hashtable.Contains throw.
            if ( !_variableSets.Contains( variableSetName ) )
            {
                CSimulationVariableSet set = new CSimulationVariableSet( variableSetName );
                _variableSets.Add( variableSetName, set );
            }
        }

        /// <summary>
        /// Add a new CSimulationVariableSet object to the VariableSets
        /// Hashtable.  A VariableSet holds property specific values such
        /// as those that are added through the Component Data Editor facilities,
        /// eg:
        /// <itemref name="name">101.4F_Yield</itemref>
        /// <itemref name="name">650F+_SPG</itemref>
        /// </summary>
        /// <param name="variableSet">The variable set that is to be added to
        /// the VariableSets hashtable.</param>
        public void AddVariableSet(CSimulationVariableSet variableSet)
        {
            // An incoming set whose name is already registered is dropped, not merged or replaced.
            if (!_variableSets.Contains(variableSet.Name))
            {
                _variableSets.Add(variableSet.Name, variableSet);
            }
        }

        /// <summary>
        /// Remove the named variable set from the VariableSets Hashtable.
        /// </summary>
        /// <param name="variableSetName">The named variable set to be
        /// removed from the VariableSets hashtable.
        /// eg:
        /// <itemref name="name">101.4F_Yield</itemref>
        /// <itemref name="name">650F+_SPG</itemref>
        /// </param>
        public void RemoveVariableSet( string variableSetName )
        {
            if ( _variableSets.Contains( variableSetName ) )
                _variableSets.Remove( variableSetName );
        }

        /// <summary>
        /// Get the named variable set from the VariableSets hashtable.
        /// </summary>
        /// <param name="variableSetName">Name of the variable set to retrieve.</param>
        /// <returns>The named CSimulationVariableSet or null.</returns>
        public CSimulationVariableSet GetVariableSet( string variableSetName )
        {
            CSimulationVariableSet set = null;

            // Returns null when the name is absent. The Update methods read the Hashtable indexer
            // directly, which also yields null for a missing key.
            if ( _variableSets.Contains( variableSetName ) )
                set = (CSimulationVariableSet)_variableSets[ variableSetName ];

            return set;
        }

        /// <summary>
        /// Find the named variabletest and update the pure yield data
        /// with it's values.
        /// </summary>
        /// <param name="variableSetName">Name of the variable set to retrieve.</param>
        public void UpdateYieldDataFromVariableSet( string variableSetName )
        {
            CSimulationVariableSet set = null;

            set = (CSimulationVariableSet)_variableSets[ variableSetName ];
            if ( set != null )
            {
                // Index 0 holds the total yield volume, so product yields start at index 1 and the
                // set must hold one more value than there are pure products and cuts. Pure
                // products take values first, then cuts. For example, a total of 200 and a value
                // of 50 give a yield of 0.25. When the total is zero, every yield becomes NaN and
                // the index does not advance.
                int i = 1;   // value 0 is not a yield value. It is the total yield volume
                if ( ( set.SetValues != null ) && ( _crudeColumn.NumProdCuts + _crudeColumn.NumPureProds == set.SetSize - 1 ) )
                {
                    foreach ( CSimulationPureProduct product in _crudeColumn.PureProducts)
                    {
                        if ( set.SetValues[ 0 ] == 0 )
                            product.YieldValue = Double.NaN;
                        else
                            product.YieldValue = set.SetValues[ i++ ] / set.SetValues[ 0 ]; 
                    }

                    foreach ( CSimulationProductCut cut in _crudeColumn.ProductCuts )
                    {
                        if ( set.SetValues[ 0 ] == 0 )
                            cut.YieldValue = Double.NaN;
                        else
                            cut.YieldValue = set.SetValues[ i++ ] / set.SetValues[ 0 ];                        
                    }
                }
            }
        }



        /// <summary>
        /// Find the named variabletest and update the product ECP data
        /// with it's values.
        /// </summary>
        /// <param name="variableSetName">Name of the variable set to retrieve.</param>
        public void UpdateECPDataFromVariableSet( string variableSetName )
        {
            CSimulationVariableSet set = null;
            ArrayList cuts = _crudeColumn.ProductCuts;

            set = (CSimulationVariableSet)_variableSets[ variableSetName ];
            if ( set != null && set.SetValues != null)
            {
                if ( _crudeColumn.ProductCuts.Count > 0 )
                {
                    int i = _crudeColumn.ProductCuts.Count - 1;
                    // Walks both lists from the end, so the last set value goes to the last cut.
                    // With 5 cuts and SetSize 4, values 0..3 land on cuts 1..4 and cut 0 is left
                    // unchanged. SetSize must not exceed the cut count, or the cut index drops
                    // below zero.
                    for ( int j = set.SetSize; j > 0; j-- )
                        ((CSimulationProductCut)cuts[ i-- ]).EcpValue = set.SetValues[ j - 1 ];
                }
            }
        }

        /// <summary>
        /// Update the value in the SimulationData objects in the 
        /// ArrayList _feeds.  This set is specific to the Feed Flow
        /// property set collected per simulation.
        /// </summary>
        /// <param name="variableSetName"></param>
        public void UpdateFeedFlowDataFromVariableSet( string variableSetName )
        {
            CSimulationVariableSet set = null;


            set = (CSimulationVariableSet)_variableSets[ variableSetName ];
            //eg: if set is FeedFlowData, set.SetSize = 1
            if ((set != null ) && ( set.SetValues != null ) && (_crudeColumn.GetFeedCount() == set.SetSize ))
            {
                int i = 0;
                foreach ( CSimulationData data in _crudeColumn.Feeds )
                    data.DataValue = set.SetValues[ i++ ];
            }
        }

        /// <summary>
        /// Update the value in the SimulationData objects in the 
        /// ProductCuts and PureProducts property sets.
        /// This set is specific to the Specific Gravity property set
        /// collected per simulation.
        /// </summary>
        /// <param name="variableSetName"></param>
        /// 
        public void UpdateSPGDataFromVariableSet( string variableSetName )
        {
            CSimulationVariableSet set = null;
          
            set = (CSimulationVariableSet)_variableSets[ variableSetName ];
            // Sizes must match exactly, otherwise nothing changes. Pure products take the first
            // values and cuts the rest, the same order the property update uses.
            if (( set != null) && (set.SetValues != null) && 
                (_crudeColumn.ProductCuts.Count + _crudeColumn.PureProducts.Count  == set.SetSize))
            {
                
                    int i = 0;
                    foreach ( CSimulationPureProduct product in _crudeColumn.PureProducts )
                        product.SpgValue = set.SetValues[ i++ ];

                    foreach ( CSimulationProductCut cut in _crudeColumn.ProductCuts )
                        cut.SpgValue = set.SetValues[ i++ ];
                
            }
        }

        /// <summary>
        /// Update the value in the SimulationData objects in the 
        /// ProductCuts and the PureProducts.  The property is given
        /// and the set is specific to the given property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// 
        public void UpdatePropertyDataFromVariableSet( string propertyName )
        {
            CSimulationVariableSet set = null;
            // The set is keyed by the column name followed by the property name, with no
            // separator.
            string setName = _crudeColumn.Name + propertyName;

            set = GetVariableSet( setName );
            if ( set != null )
            {
                int i = 0;
                if ((set.SetValues != null) && ( _crudeColumn.ProductCuts.Count + _crudeColumn.PureProducts.Count == set.SetSize ) )
                {
                    
                    foreach ( CSimulationPureProduct product in _crudeColumn.PureProducts )
                    {
                        // The index advances on both branches. A product missing the property gets
                        // it added, so every product ends up with one value per set entry.
                        if ( product.GetProperty( propertyName ) != null )
                            product.UpdatePropertyValue( propertyName, set.SetValues[ i++ ] );
                        else
                            product.AddPropertyValue( propertyName, set.SetValues[ i++ ] );
                    }
                    
                    foreach ( CSimulationProductCut cut in _crudeColumn.ProductCuts )
                    {
                        if ( cut.GetProperty( propertyName ) != null )
                            cut.UpdatePropertyValue( propertyName, set.SetValues[ i++ ] );
                        else
                            cut.AddPropertyValue( propertyName, set.SetValues[ i++ ] );
                    }
                    
                }
            }
        }
        #endregion Public Methods

        #region ADD Public Methods

        // Update the SI data of the product cuts from the named variable set.
        public void UpdateSIDataFromVariableSet(string variableSetName)
        {
            CSimulationVariableSet set = null;
            ArrayList cuts = _crudeColumn.ProductCuts;
            set = (CSimulationVariableSet)_variableSets[variableSetName];
            if (set != null && set.SetValues != null)
            {
                if (cuts.Count > 0)
                {
                    int i = _crudeColumn.ProductCuts.Count - 1;
                    // Each cut takes three consecutive values (SITOP, SIBOT, ECP offset), aligned
                    // from the end of both lists. With 4 cuts and SetSize 6, values 3..5 go to cut
                    // 3, values 0..2 go to cut 2, and cuts 0 and 1 are left unchanged. SetSize is
                    // expected to be a multiple of 3.
                    for (int j = set.SetSize; j > 0; j -= 3)
                    {
                        ((CSimulationProductCut)cuts[i]).EcpOffsetValue = set.SetValues[j - 1];
                        ((CSimulationProductCut)cuts[i]).SibotValue = set.SetValues[j - 2];
                        ((CSimulationProductCut)cuts[i--]).SitopValue = set.SetValues[j - 3];
                    }
                }
            }
        }

        // Create the SI factor set.
        public void CreateSIFactors( )
        {
            int count = _crudeColumn.ProductCuts.Count;
            // Only when the PureProducts is set to zero the the last CutPoint should be discard.
            // If PureProducts is not zero. The last CutPoint is the estimated FBP or T95.
            if (_crudeColumn.NumPureProds == 0)
                count--;
            // Three values per cut. For example, 5 cuts and no pure products give 4 * 3 = 12
            // values.
            _siFactors.SetSize = count * 3;
            _siFactors.SetValues = new double[_siFactors.SetSize];
        }
        // Update the SI factor set from the product cuts.
        public void UpdateSIFactorData()
        {
            ArrayList cuts = _crudeColumn.ProductCuts;
            if (_siFactors.SetValues != null && cuts.Count > 0)
            {
                int i = _crudeColumn.ProductCuts.Count - 1;
                // Writes the same triplet layout that UpdateSIDataFromVariableSet reads, again
                // aligned from the last cut, so the two stay interchangeable.
                for (int j = _siFactors.SetSize; j > 0; j -= 3)
                {
                    _siFactors.SetValues[j - 1] = ((CSimulationProductCut)cuts[i]).EcpOffsetValue;
                    _siFactors.SetValues[j - 2] = ((CSimulationProductCut)cuts[i]).SibotValue;
                    _siFactors.SetValues[j - 3] = ((CSimulationProductCut)cuts[i--]).SitopValue;
                }
            }
        }
        #endregion ADD Public Methods

        #region Public Update Methods
        public void UpdateVariableSetFromECPData(string productCutName, string variableSetName)
        {
            CSimulationVariableSet set = null;
            ArrayList cuts = null;
            CSimulationProductCut cut = null;
            if (_crudeColumn.ProductCuts != null && _crudeColumn.ProductCuts.Count > 0)
            {
                cuts = _crudeColumn.ProductCuts;
                set = (CSimulationVariableSet)_variableSets[variableSetName];
                if (set != null)
                {
                    int i = cuts.Count - 1;
                    // Slot j - 1 pairs with cut i counting back from the last cut, the same
                    // alignment UpdateECPDataFromVariableSet uses. Only the first cut with a
                    // matching name is written.
                    for (int j = set.SetSize; j > 0; j--)
                    {
                        cut = (CSimulationProductCut)cuts[i];
                        if (cut.Name.Equals(productCutName))
                        {
                            set.SetValues[j - 1] = cut.EcpValue;
                            return;
                        }
                        i--;
                    }
                }
            }
        }

        public void UpdateVariableSetFromFeedFlowData( string feedName, string variableSetName )
        {
            CSimulationVariableSet set = null;

            set = (CSimulationVariableSet)_variableSets[ variableSetName ];
            if (set != null )
            {
                int i = 0;
                // The set slot index equals the feed's position in Feeds. If no feed has that
                // name, nothing is written.
                foreach ( CSimulationData data in _crudeColumn.Feeds )
                {
                    if (data.Name.Equals( feedName ) )
                    {
                        set.SetValues[ i ] =  data.DataValue;
                        break;
                    }
                    i ++;
                }
            }
        }

        public void UpdateVariableSetFromSIData( string productCutName, string variableSetName )
        {
            CSimulationVariableSet set = null;
            ArrayList cuts = null;
            CSimulationProductCut cut = null;
            if ( ( _crudeColumn.ProductCuts != null ) && ( _crudeColumn.ProductCuts.Count > 0 ) )
            {
                cuts = _crudeColumn.ProductCuts;
                set = (CSimulationVariableSet)_variableSets[ variableSetName ];
                if ( set != null )
                {
                    int i = cuts.Count - 1;
                    // Steps back one cut per triplet. Stops when either the set or the cut list
                    // runs out, and returns after the first name match.
                    for ( int j = set.SetSize; j > 0 && i >= 0; j -= 3 )
                    {
                        cut = (CSimulationProductCut)cuts[ i-- ];
                        if ( cut.Name.Equals( productCutName ) == true )
                        {                            
                            set.SetValues[ j - 1 ] = cut.EcpOffsetValue;
                            set.SetValues[ j - 2 ] = cut.SibotValue;
                            set.SetValues[ j - 3 ] = cut.SitopValue;
                            return;
                        }
                    }
                }
            }
        }

        public void UpdateProductECPValue( string productCutName, double productCutValue )
        {
            CSimulationProductCut cut = _crudeColumn.GetProductCut( productCutName );
            if ( cut != null )
            {
                cut.EcpValue = productCutValue;
                // The ECP set is looked up under the column name followed by "ECP".
                UpdateVariableSetFromECPData( productCutName, _crudeColumn.Name + "ECP" );
            }
        }
        public void UpdateProductECPOFFSETValue( string productCutName, double productCutValue )
        {
            CSimulationProductCut cut = _crudeColumn.GetProductCut( productCutName );
            if ( cut != null )
            {
                cut.EcpOffsetValue = productCutValue;
                // Until CreateSIFactors has allocated the factor set, only this cut's triplet is
                // written into the column's "SI" named set. After that, the whole factor set is
                // rebuilt from every cut.
                if (_siFactors.SetValues == null)
                     UpdateVariableSetFromSIData( productCutName, _crudeColumn.Name + "SI" );
                else
                    UpdateSIFactorData();
            }
        }

        public void UpdateProductSITOPValue( string productCutName, double productCutValue )
        {

            CSimulationProductCut cut = _crudeColumn.GetProductCut( productCutName );
            if ( cut != null )
            {
                cut.SitopValue = productCutValue;
                if (_siFactors.SetValues == null)
                    UpdateVariableSetFromSIData(productCutName, _crudeColumn.Name + "SI");
                else
                    UpdateSIFactorData();
            }
        }

        public void UpdateProductSIBOTValue( string productCutName, double productCutValue )
        {

            CSimulationProductCut cut = _crudeColumn.GetProductCut( productCutName );
            if ( cut != null )
            {
                cut.SibotValue = productCutValue;
                if (_siFactors.SetValues == null)
                    UpdateVariableSetFromSIData(productCutName, _crudeColumn.Name + "SI");
                else
                    UpdateSIFactorData();
            }
        }
        #endregion Public Update Methods
    }
}

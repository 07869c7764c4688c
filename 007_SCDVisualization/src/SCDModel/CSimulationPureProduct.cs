using System;
using System.Collections;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CPureProduct.
	/// </summary>
    public class CSimulationPureProduct : ISimulationPureProduct
	{
        #region Private Members

		string _name;
		double _yieldValue;
		double _spgValue;
        /// <summary>
        /// Keys are property names; each value is a CSimulationData whose Name equals its key.
        /// </summary>
        Hashtable _propertyValues;

        #endregion Private Members

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the CSimulationPureProduct class.
		/// </summary>
		public CSimulationPureProduct()
		{
            // Yield and SPG start at 0.0 and the property table starts empty; this constructor
            // leaves the name null.
            _name = null;
            _propertyValues = new Hashtable(); 
            _yieldValue = 0.0;
            _spgValue = 0.0;
        }

        public CSimulationPureProduct( string name )
        {
            _name = name;
            _propertyValues = new Hashtable();
            _yieldValue = 0.0;
            _spgValue = 0.0;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the CSimulationPureProduct.
        /// </summary>
        public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

        /// <summary>
        /// Gets or sets the yield value of the CSimulationPureProduct.
        /// </summary>
        public double YieldValue
		{
			get
			{
				return _yieldValue;
			}
			set
			{
				_yieldValue = value;
			}
		}

        /// <summary>
        /// Gets or sets the specific gravity (SPG) value of the 
        /// CSimulationPureProduct.
        /// </summary>
        public double SpgValue
		{
			get
			{
				return _spgValue;
			}
			set
			{
				_spgValue = value;
			}
		}

        /// <summary>
        /// Gets the property list of the simulation pure product.
        /// </summary>
        /// <returns>Returns the property list hash table</returns>
        public Hashtable PropertyValues
        {
            get
            {
                // This is the live table; entries added directly skip the duplicate check, and
                // non-CSimulationData values break the casts below.
                return _propertyValues;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Add a new property (simulation data object) to the 
        /// PropertyValues hash if it doesn't already exist.
        /// </summary>
        /// <param name="propertyName">The name of the property to add</param>
        /// <param name="propertyValue">The value of the property to add</param>
        public void AddPropertyValue( string propertyName, double propertyValue )
        {
            // Without this check Hashtable.Add would throw on a repeated name; instead the first
            // value is kept. A null name throws from Contains.
            if ( !_propertyValues.Contains( propertyName ) )
            {
                CSimulationData data = new CSimulationData( propertyName, propertyValue );
                _propertyValues.Add( propertyName, data );

            }
        }

        /// <summary>
        /// Removes a property value from the PropertyValues hash if it 
        /// already exists.  Removes using the property name.
        /// </summary>
        /// <param name="propertyName">The name of the property to remove</param>
        public void RemovePropertyValue( string propertyName )
        {
            if ( _propertyValues.Contains( propertyName ) )
                _propertyValues.Remove( propertyName );
        }

        /// <summary>
        /// Updates an existing property (simulation data object) value 
        /// in the PropertyValues hash if it already exists.  Updates 
        /// using the proerty name and new value protected in the method
        /// call.
        /// </summary>
        /// <param name="propertyName">The name of the property to update</param>
        /// <param name="propertyValue">The new value of the property to update</param>
        public void UpdatePropertyValue( string propertyName, double propertyValue )
        {
            // Changes the shared stored object in place; an absent name is ignored, never added.
            if ( _propertyValues.Contains( propertyName ) )
            {
                CSimulationData data = (CSimulationData)_propertyValues[ propertyName ];
                data.DataValue = propertyValue;
            }
        }

        /// <summary>
        /// Returns the value of a property (simulation data object)
        /// in the PropertyValues hash if it already exists.  Queries
        /// using the proerty name.
        /// </summary>
        /// <param name="propertyName">The name of the property to get the value of</param>
        /// <returns>the value of the simulation data in question</returns>
        public double GetPropertyValue( string propertyName )
        {
            // NaN means the name is absent; test with double.IsNaN, since NaN is never equal to
            // itself.
            double val = Double.NaN;

            if ( _propertyValues.Contains( propertyName ) )
            {
                CSimulationData data = (CSimulationData)_propertyValues[ propertyName ];
                val = data.DataValue;
            }

            return val;
        }

        /// <summary>
        /// Returns the property (simulation data object)
        /// in the PropertyValues hash if it already exists.  Queries
        /// using the proerty name.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve</param>
        /// <returns>the simulation data in question</returns>
        public CSimulationData GetProperty( string propertyName )
        {
            // Null for an absent name; otherwise the stored instance, not a copy.
            CSimulationData simData = null;

            if ( _propertyValues.Contains( propertyName ) )
            {
                simData = (CSimulationData)_propertyValues[ propertyName ];
            }

            return simData;
        }
        #endregion Public Methods
    }
}

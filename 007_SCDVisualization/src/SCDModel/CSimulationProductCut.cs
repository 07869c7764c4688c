using System;
using System.Collections;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CProductCut.
	/// </summary>
    public class CSimulationProductCut : ISimulationProductCut
	{
        #region Private Members

		string _name;
		double _yieldValue;
		double _spgValue;
		double _ecpValue;
        double _ecpValueLo;
        double _ecpValueUp;
		double _sitopValue;
		double _sibotValue;
		double _ecpOffsetValue;
        double _ecpOffsetValueLo;
        double _ecpOffsetValueUp;
        /// <summary>
        /// Keys are property names; each value is a CSimulationData whose Name equals its key.
        /// </summary>
        Hashtable _propertyValues;

        #endregion Private Members

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the CProductCut class.
		/// </summary>
		public CSimulationProductCut()
		{
            // Every numeric field starts at 0.0 and the property table starts empty; only the name
            // differs from the other constructor, staying null here.
            _name = null;
            _propertyValues = new Hashtable();
            _yieldValue = 0.0;
            _spgValue = 0.0;
            _ecpValue = 0.0;
            _ecpValueLo = 0.0;
            _ecpValueUp = 0.0;
            _sitopValue = 0.0;
            _sibotValue = 0.0;
            _ecpOffsetValue = 0.0;
            _ecpOffsetValueLo = 0.0;
            _ecpOffsetValueUp = 0.0;
        }

        public CSimulationProductCut( string name )
        {
            _name = name;
            _propertyValues = new Hashtable();
            _yieldValue = 0.0;
            _spgValue = 0.0;
            _ecpValue = 0.0;
            _ecpValueLo = 0.0;
            _ecpValueUp = 0.0;
            _sitopValue = 0.0;
            _sibotValue = 0.0;
            _ecpOffsetValue = 0.0;
            _ecpOffsetValueLo = 0.0;
            _ecpOffsetValueUp = 0.0;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The name of the product cut.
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
        /// The yield value.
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
        /// The specific gravity value.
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
        /// The ECP value.
        /// </summary>
        public double EcpValue
		{
			get
			{
				return _ecpValue;
			}
			set
			{
				_ecpValue = value;
			}
		}

        /// <summary>
        /// The lower limit of the ECP value.
        /// </summary>
        public double EcpValueLo
        {
            get
            {
                return _ecpValueLo;
            }
            set
            {
                _ecpValueLo = value;
            }
        }

        /// <summary>
        /// The upper limit of the ECP value.
        /// </summary>
        public double EcpValueUp
        {
            get
            {
                return _ecpValueUp;
            }
            set
            {
                _ecpValueUp = value;
            }
        }

        /// <summary>
        /// The SI top value.
        /// </summary>
        public double SitopValue
		{
			get
			{
				return _sitopValue;
			}
			set
			{
				_sitopValue = value;
			}
		}

        /// <summary>
        /// The SI bottom value.
        /// </summary>
        public double SibotValue
		{
			get
			{
				return _sibotValue;
			}
			set
			{
				_sibotValue = value;
			}
		}

        /// <summary>
        /// The ECP offset value.
        /// </summary>
        public double EcpOffsetValue
		{
			get
			{
				return _ecpOffsetValue;
			}
			set
			{
				_ecpOffsetValue = value;
			}
		}

        /// <summary>
        /// The lower limit of the ECP offset value.
        /// </summary>
        public double EcpOffsetValueLo
        {
            get
            {
                return _ecpOffsetValueLo;
            }
            set
            {
                _ecpOffsetValueLo = value;
            }
        }

        /// <summary>
        /// The upper limit of the ECP offset value.
        /// </summary>
        public double EcpOffsetValueUp
        {
            get
            {
                return _ecpOffsetValueUp;
            }
            set
            {
                _ecpOffsetValueUp = value;
            }
        }

        /// <summary>
        /// Collection of all the property values.
        /// </summary>
        public Hashtable PropertyValues
        {
            // This is the live table, not a copy; entries added directly bypass the duplicate
            // check, and a value that is not a CSimulationData makes the casts in the update and
            // get methods throw.
            get
            {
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
            // Hashtable.Add throws on a duplicate key, so this check makes a repeated add a no-op
            // that keeps the first value instead of overwriting it. A null name throws
            // ArgumentNullException from Contains.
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
            // Removing an absent name does nothing.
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
            // The stored object is changed in place, so a reference obtained earlier from
            // GetProperty sees the new value. An absent name is ignored rather than added.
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
            // NaN marks an absent name; callers must test with double.IsNaN because NaN never
            // compares equal, and a stored NaN cannot be told apart from a missing entry.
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
            // Returns null for an absent name; otherwise the stored instance itself, so changing
            // it changes the table.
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

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CSimulationVariableSet.
	/// </summary>
	public class CSimulationVariableSet
	{
        #region Private Members
        /// <summary>
        /// SetSize and SetValues are kept apart. Changing SetSize does not resize SetValues, and
        /// assigning SetValues does not update SetSize.
        /// </summary>
        string _name;
        int _setHandle;
        int _setSize;
		double[] _setValues;
        #endregion Private Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CSimulationVariable class.
        /// </summary>
        public CSimulationVariableSet()
		{
            // No values array exists until one is assigned, so SetValues starts as null.
            _name = null;
            _setHandle = 0;
            _setSize = 0;
            _setValues = null;
        }

        /// <summary>
        /// Creates a new instance of CSimulationVariableSet object with
        /// all necessary data.
        /// </summary>
        /// <param name="name">the name of the data set</param>
        /// <param name="setHandle">handle for the data set</param>
        /// <param name="setSize">number of data in the set</param>
        public CSimulationVariableSet( string name, int setHandle, int setSize )
        {
            _name = name;
            _setHandle = setHandle;
            _setSize = setSize;
            // The array starts as setSize zeros. A negative setSize throws OverflowException, and
            // zero gives an empty array.
            _setValues = new double[ setSize ];
        }

        /// <summary>
        /// Creates a new instance of CSimulationVariableSet object with
        /// the name this object.
        /// </summary>
        /// <param name="name">the name of the data set</param>
        public CSimulationVariableSet( string name )
        {
            _name = name;
            _setHandle = 0;
            _setSize = 0;
            // As with the default constructor, the handle and size stay zero and SetValues stays
            // null.
            _setValues = null;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Gets or sets the name of the variable set which is a collection of data.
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
        /// Gets or sets the variable set handle, this is the ID usually set in SIMPLEX.
        /// </summary>
        public int SetHandle
        {
            get
            {
                return _setHandle;
            }
            set
            {
                _setHandle = value;
            }
        }

        /// <summary>
        /// Gets or sets the variable set size, the number of data values in the set.
        /// </summary>
        public int SetSize
        {
            get
            {
                return _setSize;
            }
            set
            {
                _setSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the data set values.
        /// </summary>
        public double[] SetValues
        {
            get
            {
                return _setValues;
            }
            set
            {
                _setValues = value;
            }
        }
        #endregion Public Properties
    }
}

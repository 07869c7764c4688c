/*
 * Holds one named double value and lets a property grid show a CSimulationDataCollection one
 * element at a time. CSimulationData is a plain name/value pair.
 * CSimulationDataCollectionPropertyDescriptor stands for the element at a fixed index: it reads
 * that element for the grid's label, description, type and value, and writes edits back into the
 * element's DataValue. The descriptor keeps only the collection and the index, so the index must
 * still point at a valid element whenever the grid calls it.
 */
using System;
using System.ComponentModel;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CSimulationData.
	/// </summary>
    [TypeConverter(typeof(CSimulationDataConverter))]
    public class CSimulationData : ISimulationData
	{
        #region Private Members

		string _name;
		double _dataValue;

        #endregion Private Members

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the CSimulationData class.
		/// </summary>
		public CSimulationData()
		{
            _name = null;
            _dataValue = 0.0;
        }

        /// <summary>
        /// Initializes a new instance of the CSimulationData class
        /// </summary>
        /// <param name="name">Data name</param>
        /// <param name="dataValue">Data value</param>
        public CSimulationData( string name, double dataValue )
        {
            _name = name;
            _dataValue = dataValue;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Name of the simulation data point.
        /// </summary>
        [Browsable( false )]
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
        /// Simulation data value.
        /// </summary>
        [Browsable( false )]
        public double DataValue
		{
			get
			{
				return _dataValue;
			}
			set
			{
				_dataValue = value;
			}
		}
        #endregion Public Properties
    }

    public class CSimulationDataCollectionPropertyDescriptor : PropertyDescriptor
    {
        private CSimulationDataCollection collection;
        /// <summary>
        /// Set in the constructor; every member that reads collection[index] depends on this
        /// position staying valid.
        /// </summary>
        private int index = -1;

        /// <summary>
        /// The property name is the index with a "#" prefix, so index 2 gives "#2"; no attributes
        /// are passed to the base.
        /// </summary>
        public CSimulationDataCollectionPropertyDescriptor( CSimulationDataCollection coll, int idx ) :
            base( "#" + idx.ToString(), null )
        {
            collection = coll;
            index = idx;
        }

        public override AttributeCollection Attributes
        {
            get
            {
                // Returns an empty set, so no Browsable, Category or Description attributes apply
                // to these generated entries.
                return new AttributeCollection( null );
            }
        }

        public override bool CanResetValue( object component )
        {
            return true;
        }

        public override Type ComponentType
        {
            get
            {
                return collection.GetType( );
            }
        }

        public override string DisplayName
        {
            get
            {
                // The grid shows the element's own name rather than the "#index" property name.
                CSimulationData v = ( ( CSimulationData )collection[ index ] );
                return v.Name;
            }
        }

        public override string Description
        {
            get
            {
                CSimulationData v = ( ( CSimulationData )collection[ index ] );
                System.Text.StringBuilder bldr = new System.Text.StringBuilder( );
                bldr.Append( v.Name );
                bldr.Append( "," );
                // The description joins the name and the value with four decimals, so a value of
                // 0.25 becomes "name,0.2500" (separators follow the current culture).
                bldr.Append( v.DataValue.ToString("N4") );
                return bldr.ToString( );
            }
        }

        public override object GetValue( object component )
        {
            return collection[ index ];
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "#" + index.ToString( );
            }
        }

        public override Type PropertyType
        {
            get
            {
                // Uses the runtime type of the element at this index, not a fixed type.
                return collection[ index ].GetType( );
            }
        }

        public override void ResetValue( object component )
        {
        }

        public override bool ShouldSerializeValue( object component )
        {
            return true;
        }

        public override void SetValue( object component, object value )
        {
            // The component argument is ignored and the boxed value is cast to double, which
            // throws for any other boxed type. AddFeed in CSimulationCrudeColumn puts the same
            // object into both Feeds and MixerFeeds, so an edit made here also changes the
            // matching entry in Feeds.
            collection[ index ].DataValue = ( double )value;
        }
    }
}

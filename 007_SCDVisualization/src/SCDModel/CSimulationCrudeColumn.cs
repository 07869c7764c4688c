using System;
using System.Collections;
using System.ComponentModel;

namespace SCDVisualization.SCDModel
{
	/// <summary>
	/// Summary description for CSimulationCrudeColumn.
	/// </summary>
    public class CSimulationCrudeColumn : ISimulationCrudeColumn
	{
        #region Private Members
		string _name;
		string _feedSource;
		ArrayList _feeds;
		ArrayList _productCuts;
        ArrayList _pureProducts;

        int _numPureProds;
        int _numProdCuts;
        CSimulationDataCollection _mixerFeeds;
        #endregion Private Members

        #region Constructors
        /// <summary>
		/// Initializes a new instance of the CSimulationCrudeColumn class.
		/// </summary>
		public CSimulationCrudeColumn()
		{
            _name = null;
            _feeds = new ArrayList();
            _productCuts = new ArrayList();
            _pureProducts = new ArrayList();
            _mixerFeeds = new CSimulationDataCollection();
		}

        public CSimulationCrudeColumn( string name )
        {
            _name = name;
            _feeds = new ArrayList();
            _productCuts = new ArrayList();
            _pureProducts = new ArrayList();
            _mixerFeeds = new CSimulationDataCollection();
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Name of the Crude Column (ie. North Atlantic Crude)
        /// </summary>
        [ReadOnly(true)]
        [Description("Name of the crude column.")]
        [Category("Crude Column")]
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
        /// Name of the feed source (ie. North Atlantic CN)
        /// </summary>
        [ReadOnly(true)]
        [Category("Feed Info")]
        [Description("Name of the feed source.")]
		public string FeedSource
		{
			get
			{
				return _feedSource;
			}
			set
			{
				_feedSource = value;
			}
		}

        /// <summary>
        /// List of feed blends (ie. Khafij, Liverpool, Heavy Gasoil)
        /// </summary>
        [Browsable( false )]
		public ArrayList Feeds
		{
			get
			{
				return _feeds;
			}
			set
			{
				_feeds = value;
			}
		}

        /// <summary>
        /// List of feeds and values that compose the feed source (ie. 
        /// when mixing Khafiji, Liverpool and Heavy Gasoil a percent
        /// value must be known for each.  The total should add up
        /// to 1.0 (as in 100%)).
        /// </summary>
        [Category("Feed Info")]
        [Description("List of feeds that compose the feed source.")]
        public CSimulationDataCollection MixerFeeds
        {
            get
            {
                return _mixerFeeds;
            }
        }

        /// <summary>
        /// List of product cuts (ie. Naptha, LSR Gasoline, kero, diesel, etc.)
        /// </summary>
        [Browsable( false )]
		public ArrayList ProductCuts
		{
			get
			{
				return _productCuts;
			}
			set
			{
				_productCuts = value;
			}
		}

        /// <summary>
        /// List of pure product cuts (ie. LPG...)
        /// </summary>
        [Browsable( false )]
        public ArrayList PureProducts
        {
            get
            {
                return _pureProducts;
            }
            set
            {
                _pureProducts = value;
            }
        }

        /// <summary>
        /// Number of pure products
        /// </summary>
        [Browsable( false )]
        public int NumPureProds
        {
            get
            {
                return _numPureProds;
            }
            set
            {
                _numPureProds = value;
            }
        }

        /// <summary>
        /// Number of product cuts.
        /// </summary>
        [Browsable( false )]
        public int NumProdCuts
        {
            get
            {
                return _numProdCuts;
            }
            set
            {
                _numProdCuts = value;
            }
        }

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Get the number of feed blends for this column (ie. Khafij, Liverpool...)
        /// </summary>
        /// <returns></returns>
        public int GetFeedCount()
        {
            int count = 0;

            if ( _feeds != null )
                count = _feeds.Count;

            return count;
        }
        public string[] GetFeedNames()
        {
            string[] names = null;

            if ( _feeds.Count > 0 )
            {
                names = new string[ _feeds.Count ];
                int i = 0;
                foreach ( CSimulationData data in _feeds )
                   names[i++] = data.Name;
            }

            return names;
        }

        /// <summary>
        /// Add a feed to the Feeds ArrayList.
        /// Check first to see if it is already in the list and don't 
        /// add duplicates.  Only add using the name, the value is initialized 
        /// to zero.
        /// </summary>
        /// <param name="feedName">the name of the feed </param>
        public void AddFeed( string feedName )
        {

            if ( !_feeds.Contains( feedName ) )
            {
                CSimulationData data = new CSimulationData( feedName, 0.0 );
                _feeds.Add( data );
                _mixerFeeds.Add( data );
            }
        }

        public void AddFeed(CSimulationData feedData)
        {

            if (!_feeds.Contains(feedData.Name))
            {
                _feeds.Add(feedData);
                _mixerFeeds.Add(feedData);
            }
        }

        /// <summary>
        /// Remove a feed from the Feeds ArrayList.
        /// Check first to see if it is in the list and then remove.
        /// Only remove using the name.
        /// </summary>
        /// <param name="feedName">the name of the feed</param>
        public void RemoveFeed( string feedName )
        {
            foreach ( CSimulationData data in _feeds )
            {
                if ( data.Name.Equals( feedName ) )
                {
                    _feeds.Remove( data );
                    ((IList)_mixerFeeds).Remove( data );
                    break;
                }
            }
        }

        /// <summary>
        /// Update the feed value.
        /// </summary>
        /// <param name="feedName">the name of the feed</param>
        /// <param name="feedValue">the new feed value</param>
        public void UpdateFeedValue( string feedName, double feedValue )
        {
            foreach ( CSimulationData data in _feeds )
            {
                if ( data.Name.Equals( feedName ) )
                {
                    data.DataValue = feedValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Get the feed value.
        /// </summary>
        /// <param name="feedName">the name of the feed</param>
        /// <returns>the feed value</returns>
        public double GetFeedValue( string feedName )
        {
            double val = Double.NaN;

            foreach ( CSimulationData data in _feeds )
            {
                if ( data.Name.Equals( feedName ) )
                {
                    val = data.DataValue;
                    break;
                }
            }

            return val;
        }

        /// <summary>
        /// Add a product cut to the ProductCuts ArrayList.
        /// Check first to see if it is already in the list and don't 
        /// add duplicates.  Only add using the name, the values are 
        /// initialized to zero.
        /// </summary>
        /// <param name="productCutName">the name of the product cut.</param>
        public void AddProductCut( string productCutName )
        {
            if ( !_productCuts.Contains( productCutName ) )
            {
                CSimulationProductCut cut = new CSimulationProductCut( productCutName );
                _productCuts.Add( cut );
            }
        }

        public void AddProductCut(CSimulationProductCut productCutData)
        {

            if (!_productCuts.Contains(productCutData))
            {
                _productCuts.Add(productCutData);
            }
        }

        /// <summary>
        /// Remove a product cut from the ProductCuts ArrayList.
        /// Check first to see if it is in the list and then remove.
        /// Only remove using the name.
        /// </summary>
        /// <param name="productCutName">the name of the product cut</param>
        public void RemoveProductCut( string productCutName )
        {
            foreach ( CSimulationProductCut cut in _productCuts )
            {
                if ( cut.Name.Equals( productCutName ) )
                {
                    _productCuts.Remove( cut );
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the CSimulationProductCut object with the name 
        /// specified by productCutName.
        /// </summary>
        /// <param name="productCutName">the name of the product cut</param>
        /// <returns></returns>
        public CSimulationProductCut GetProductCut( string productCutName )
        {
            CSimulationProductCut cut = null;

            foreach ( CSimulationProductCut temp in _productCuts )
            {
                if ( temp.Name.Equals( productCutName ) )
                {
                    cut = temp;
                    break;
                }
            }

            return cut;
        }

        /// <summary>
        /// Add a pure product cut to the PureProducts ArrayList.
        /// Check first to see if it is already in the list and don't 
        /// add duplicates.  Only add using the name, the values are 
        /// initialized to zero.
        /// </summary>
        /// <param name="pureProductName">the name of the pure product cut.</param>
        public void AddPureProduct( string pureProductName )
        {
            if ( !_pureProducts.Contains( pureProductName ) )
            {
                CSimulationPureProduct cut = new CSimulationPureProduct( pureProductName );
                _pureProducts.Add( cut );
            }
        }

        public void AddPureProduct(CSimulationPureProduct pureProductData)
        {

            if (!_pureProducts.Contains(pureProductData))
            {
                _pureProducts.Add(pureProductData);
            }
        }

        /// <summary>
        /// Remove a pure product cut from the PureProducts ArrayList.
        /// Check first to see if it is in the list and then remove.
        /// Only remove using the name.
        /// </summary>
        /// <param name="pureProductName">the name of the pure product cut</param>
        public void RemovePureProduct( string pureProductName )
        {
            foreach ( CSimulationPureProduct cut in _pureProducts )
            {
                if ( cut.Name.Equals( pureProductName ) )
                {
                    _pureProducts.Remove( cut );
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the CSimulationPureProduct object with the name 
        /// specified by pureProductName.
        /// </summary>
        /// <param name="pureProductName">the name of the pure product cut</param>
        /// <returns></returns>
        public CSimulationPureProduct GetPureProduct( string pureProductName )
        {
            CSimulationPureProduct cut = null;

            foreach ( CSimulationPureProduct temp in _pureProducts )
            {
                if ( temp.Name.Equals( pureProductName ) )
                {
                    cut = temp;
                    break;
                }
            }

            return cut;
        }
        #endregion Public Methods
    }
}

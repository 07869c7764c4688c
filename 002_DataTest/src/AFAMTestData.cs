/*
 * Builds in-memory assay test data and, separately, drives a CSCDWrapper model with one column
 * built from an assay's microcuts. The Assay and AfamCase getters call BuildTestAssay on first
 * read. That method takes the current case from the container-resolved document and adds one named
 * assay with a custom unit set and a raw-data table of seven overlapping cuts. It then stores the
 * case and unit table in fields. BuildTestSCD does not use those fields: it configures a wrapper,
 * copies per-microcut properties of the first assay into arrays, defines feed and cuts, runs the
 * wrapper's processing calls, then queries product compositions and a curve.
 */
using System;
using System.Linq;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

using SCDVisualization.SCDAccess;

namespace BelneLia.TorroRex.DataTest
{
    /// <summary>
    /// Holds the case and unit table that BuildTestAssay fills; both start null, and the
    /// constructor only stores its two dependencies, so nothing touches the document until a getter
    /// or BuildTestSCD runs.
    /// </summary>
    public class AFAMTestData : IAfamTestData
    {
	    /// <summary>
	    /// Flow-basis codes, volume 0 and weight 1; BuildTestSCD sets the flow basis as the string
	    /// "WEIGHT" through SetCrudeMdlPreference instead of through these.
	    /// </summary>
	    private const short FLOWBASIS_VOL = 0;
		private const short FLOWBASIS_WT = 1;
		


		/// <summary>
		/// Microcut slate methods; METHOD_REGULAR is the one passed to AddMicroCutSlateDefinition
		/// in BuildTestSCD.
		/// </summary>
		private const short METHOD_SCHUBERT = 1;
		private const short METHOD_REGULAR = 0;
		
		/// <summary>
		/// Blend-rule codes of the kind handed to AddPropertyTypeDefinition. They run contiguously
		/// from 0 to 104, and the numbered T codes are offset by five, so T01 is 6, T10 is 15 and
		/// T99 is 104.
		/// </summary>
		private const int PROP_BLENDRULE_DONOTBLEND	= 0;
		private const int PROP_BLENDRULE_WT			= 1;
		private const int PROP_BLENDRULE_VOL			= 2;
		private const int PROP_BLENDRULE_INDX		= 3;
		private const int PROP_BLENDRULE_SPECIAL		= 4;
		private const int PROP_BLENDRULE_INVERSE		= 5;
		private const int PROP_BLENDRULE_T01			= 6;
		private const int PROP_BLENDRULE_T02			= 7;
		private const int PROP_BLENDRULE_T03			= 8;
		private const int PROP_BLENDRULE_T04			= 9;
		private const int PROP_BLENDRULE_T05			= 10;
		private const int PROP_BLENDRULE_T06			= 11;
		private const int PROP_BLENDRULE_T07			= 12;
		private const int PROP_BLENDRULE_T08			= 13;
		private const int PROP_BLENDRULE_T09			= 14;
		private const int PROP_BLENDRULE_T10			= 15;
		private const int PROP_BLENDRULE_T11			= 16;
		private const int PROP_BLENDRULE_T12			= 17;
		private const int PROP_BLENDRULE_T13			= 18;
		private const int PROP_BLENDRULE_T14			= 19;
		private const int PROP_BLENDRULE_T15			= 20;
		private const int PROP_BLENDRULE_T16			= 21;
		private const int PROP_BLENDRULE_T17			= 22;
		private const int PROP_BLENDRULE_T18			= 23;
		private const int PROP_BLENDRULE_T19			= 24;
		private const int PROP_BLENDRULE_T20			= 25;
		private const int PROP_BLENDRULE_T21			= 26;
		private const int PROP_BLENDRULE_T22			= 27;
		private const int PROP_BLENDRULE_T23			= 28;
		private const int PROP_BLENDRULE_T24			= 29;
		private const int PROP_BLENDRULE_T25			= 30;
		private const int PROP_BLENDRULE_T26			= 31;
		private const int PROP_BLENDRULE_T27			= 32;
		private const int PROP_BLENDRULE_T28			= 33;
		private const int PROP_BLENDRULE_T29			= 34;
		private const int PROP_BLENDRULE_T30			= 35;
		private const int PROP_BLENDRULE_T31			= 36;
		private const int PROP_BLENDRULE_T32			= 37;
		private const int PROP_BLENDRULE_T33			= 38;
		private const int PROP_BLENDRULE_T34			= 39;
		private const int PROP_BLENDRULE_T35			= 40;
		private const int PROP_BLENDRULE_T36			= 41;
		private const int PROP_BLENDRULE_T37			= 42;
		private const int PROP_BLENDRULE_T38			= 43;
		private const int PROP_BLENDRULE_T39			= 44;
		private const int PROP_BLENDRULE_T40			= 45;
		private const int PROP_BLENDRULE_T41			= 46;
		private const int PROP_BLENDRULE_T42			= 47;
		private const int PROP_BLENDRULE_T43			= 48;
		private const int PROP_BLENDRULE_T44			= 49;
		private const int PROP_BLENDRULE_T45			= 50;
		private const int PROP_BLENDRULE_T46			= 51;
		private const int PROP_BLENDRULE_T47			= 52;
		private const int PROP_BLENDRULE_T48			= 53;
		private const int PROP_BLENDRULE_T49			= 54;
		private const int PROP_BLENDRULE_T50			= 55;
		private const int PROP_BLENDRULE_T51			= 56;
		private const int PROP_BLENDRULE_T52			= 57;
		private const int PROP_BLENDRULE_T53			= 58;
		private const int PROP_BLENDRULE_T54			= 59;
		private const int PROP_BLENDRULE_T55			= 60;
		private const int PROP_BLENDRULE_T56			= 61;
		private const int PROP_BLENDRULE_T57			= 62;
		private const int PROP_BLENDRULE_T58			= 63;
		private const int PROP_BLENDRULE_T59			= 64;
		private const int PROP_BLENDRULE_T60			= 65;
		private const int PROP_BLENDRULE_T61			= 66;
		private const int PROP_BLENDRULE_T62			= 67;
		private const int PROP_BLENDRULE_T63			= 68;
		private const int PROP_BLENDRULE_T64			= 69;
		private const int PROP_BLENDRULE_T65			= 70;
		private const int PROP_BLENDRULE_T66			= 71;
		private const int PROP_BLENDRULE_T67			= 72;
		private const int PROP_BLENDRULE_T68			= 73;
		private const int PROP_BLENDRULE_T69			= 74;
		private const int PROP_BLENDRULE_T70			= 75;
		private const int PROP_BLENDRULE_T71			= 76;
		private const int PROP_BLENDRULE_T72			= 77;
		private const int PROP_BLENDRULE_T73			= 78;
		private const int PROP_BLENDRULE_T74			= 79;
		private const int PROP_BLENDRULE_T75			= 80;
		private const int PROP_BLENDRULE_T76			= 81;
		private const int PROP_BLENDRULE_T77			= 82;
		private const int PROP_BLENDRULE_T78			= 83;
		private const int PROP_BLENDRULE_T79			= 84;
		private const int PROP_BLENDRULE_T80			= 85;
		private const int PROP_BLENDRULE_T81			= 86;
		private const int PROP_BLENDRULE_T82			= 87;
		private const int PROP_BLENDRULE_T83			= 88;
		private const int PROP_BLENDRULE_T84			= 89;
		private const int PROP_BLENDRULE_T85			= 90;
		private const int PROP_BLENDRULE_T86			= 91;
		private const int PROP_BLENDRULE_T87			= 92;
		private const int PROP_BLENDRULE_T88			= 93;
		private const int PROP_BLENDRULE_T89			= 94;
		private const int PROP_BLENDRULE_T90			= 95;
		private const int PROP_BLENDRULE_T91			= 96;
		private const int PROP_BLENDRULE_T92			= 97;
		private const int PROP_BLENDRULE_T93			= 98;
		private const int PROP_BLENDRULE_T94			= 99;
		private const int PROP_BLENDRULE_T95			= 100;
		private const int PROP_BLENDRULE_T96			= 101;
		private const int PROP_BLENDRULE_T97			= 102;
		private const int PROP_BLENDRULE_T98			= 103;
		private const int PROP_BLENDRULE_T99			= 104;

		/// <summary>
		/// Property id codes in the range 201 to 206, which keeps them apart from the blend-rule
		/// range 0 to 104.
		/// </summary>
		private const int PROPID_WTPCT				= 201;
		private const int PROPID_VOLPCT				= 202;
		private const int PROPID_SPGR				= 203;
		private const int PROPID_SULWPCT				= 204;
		private const int PROPID_SPVOL				= 205;
		private const int PROPID_VISC				= 206;
	
		private const short	MCPROP_INTERNAL = 0;
		private const short	MCPROP_OPENINDEP = 1;
		private const short	MCPROP_OPENDEP	= 2;

		/// <summary>
		/// Source-type codes for column feeds; BuildTestSCD uses CRDMIX when defining the crude and
		/// CRDFEED when attaching the feed to the column bottom. UNKNOWN is the only negative
		/// value.
		/// </summary>
		private const short COLFEED_SRCTYPE_UNKNOWN		= -1;
		private const short COLFEED_SRCTYPE_CRDMIX		= 0;
		private const short COLFEED_SRCTYPE_COLCUT		= 1;
		private const short COLFEED_SRCTYPE_CRDFEED		= 2;
		private const short COLFEED_SRCTYPE_CRDSPLT		= 3;

		/// <summary>
		/// Each name here has a type code with the same suffix in the next group, 91 to 94 in the
		/// same order.
		/// </summary>
		private const string NL_NAME_DIBIFUNC	= "DIBIFUNC";
		private const string NL_NAME_XDIBIFUNC	= "XDIBIFUNC";
		private const string NL_NAME_SIMDISTINTRP = "SIMDISTINTRP";
		private const string NL_NAME_SIMDISTINTRPFVT = "SIMDISTINTRPFVT";

		private const short NL_TYPE_DIBIFUNC	= 91;
		private const short NL_TYPE_XDIBIFUNC	= 92;
		private const short NL_TYPE_SIMDISTINTRP	= 93;
		private const short NL_TYPE_SIMDISTINTRPFVT	= 94;


		/// <summary>
		/// Configuration codes; XSCDcreate in BuildTestSCD is called with SCD_CONFIG_EXCLUDED,
		/// value 0.
		/// </summary>
		private const int SCD_CONFIG_UNKNOWN = -1;
		private const int SCD_CONFIG_EXCLUDED = 0;
    	private const int SCD_CONFIG_INCLUDED = 1;
	    private const int SCD_CONFIG_REMOVE	= 2;




		private const double SCD_BINARYFILE_VERSION_PREV = 1.3;
		private const double SCD_BINARYFILE_VERSION	= 2007.1;



        /// <summary>
        /// Only stores the two dependencies; the container is used later to resolve the document
        /// and unit table, so GetCurrentCase reads whatever document this container resolves.
        /// </summary>
        public AFAMTestData(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _container = container;
        }

        public IAfamAssay Assay
        {
            get
            {
                // Reading this before AfamCase triggers the build. The lookup name must stay
                // identical to the one passed to CreateAssay in BuildTestAssay, or FindAssay is
                // handed a name no created assay carries.
                if (_case == null)
                {
                    BuildTestAssay();
                }
                return _case.FindAssay("Sample Assay : 38.3 deg");
            }
        }

        /// <summary>
        /// Builds on first read; later reads return the same case without rebuilding, so the test
        /// assay is added once per instance.
        /// </summary>
        public IAfamCase AfamCase
        {
            get
            {
                if (_case == null)
                {
                    BuildTestAssay();
                }

                return _case;
            }
        }

        /// <summary>
        /// There is no lazy build here: _unitTable is assigned only in BuildTestAssay, so this
        /// returns null until Assay or AfamCase has been read at least once.
        /// </summary>
        public IAfamUnitTable AfamUnitTable
        {
            get
            {
                return _unitTable;
            }
        }
        

        /// <summary>
        /// Null until BuildTestAssay runs; both getters use this null check to decide whether the
        /// test data still has to be built.
        /// </summary>
        private IAfamCase _case;
        /// <summary>
        /// Set alongside _case in BuildTestAssay and exposed through AfamUnitTable.
        /// </summary>
        private IAfamUnitTable _unitTable;
        private IUnityContainer _container;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Adds the test assay to the document's current case. Order matters: the unit set is
        /// created and made current before any value is entered through ValueInCurrentUnits.
        /// Properties and cuts must exist before CreateAt pairs them into cells.
        /// </summary>
        private void BuildTestAssay()
        {
            var document = _container.Resolve<IAfamDocument>();
            _case = document.GetCurrentCase();
            // Resolved from the container on each build and kept so that AfamUnitTable can return
            // it.
            _unitTable = _container.Resolve<IAfamUnitTable>();

            // The name given here is the key the Assay getter later searches for.
            var assay = _case.CreateAssay("Sample Assay : 38.3 deg");
            var description = assay.Description;

            description.Name = "Naphthas";

            // Created with the SI set as its second argument and made the case's current set
            // before the six dimension units below are assigned.
            var mySet = _unitTable.CreateUnitSet("MySet", _unitTable.SISet);
            _case.CurrentUnits = mySet;

            // Unit codes such as "C" and "KG/CUM" and dimension names are plain strings, so a typo
            // in either is not caught at compile time.
            mySet.SetUnitValueForDimension("C", "Temperature");
            mySet.SetUnitValueForDimension("%", "Fraction");
            mySet.SetUnitValueForDimension("MM", "Length");
            mySet.SetUnitValueForDimension("KPA", "Pressure");
            mySet.SetUnitValueForDimension("CST", "KinematicViscosity");
            mySet.SetUnitValueForDimension("KG/CUM", "MassDensity");

            // A single raw-data table holds every property column and cut row created below.
            var propForCutsTable = assay.CreateRawDataTable("Table 7");

            // LiquidDensity gets a parameter value of 15.0; properties created without one, such
            // as Watson K, leave Parameter unset here.
            var ldens = propForCutsTable.Properties.CreatePropertyInstance("LiquidDensity");
            ldens.Parameter.ValueInCurrentUnits = 15.0;

            var watsonK = propForCutsTable.Properties.CreatePropertyInstance("Watson K");

            var sulfur = propForCutsTable.Properties.CreatePropertyInstance("Sulfur");

            var anilpt = propForCutsTable.Properties.CreatePropertyInstance("AnilinePoint");

            var refri = propForCutsTable.Properties.CreatePropertyInstance("RefractIdx");
            refri.Parameter.ValueInCurrentUnits = 20.0;

            // RefractIdx is created five times, and the instances differ only by parameter value
            // (20, 55, 67, 70, 80). Each needs its own variable because CreateAt addresses cells
            // by instance, not by property name.
            var refri55 = propForCutsTable.Properties.CreatePropertyInstance("RefractIdx");
            refri55.Parameter.ValueInCurrentUnits = 55.0;

            var refri67 = propForCutsTable.Properties.CreatePropertyInstance("RefractIdx");
            refri67.Parameter.ValueInCurrentUnits = 67.0;

            var refri70 = propForCutsTable.Properties.CreatePropertyInstance("RefractIdx");
            refri70.Parameter.ValueInCurrentUnits = 70.0;

            var refri80 = propForCutsTable.Properties.CreatePropertyInstance("RefractIdx");
            refri80.Parameter.ValueInCurrentUnits = 80.0;

            var smokpt = propForCutsTable.Properties.CreatePropertyInstance("SmokePt");

            var lmnum = propForCutsTable.Properties.CreatePropertyInstance("LuminometerNumber");

            var parfins = propForCutsTable.Properties.CreatePropertyInstance("ParaffinsByWt");

            var naph = propForCutsTable.Properties.CreatePropertyInstance("NapthenesByWt");

            var arom = propForCutsTable.Properties.CreatePropertyInstance("AromByWt");

            var conCar = propForCutsTable.Properties.CreatePropertyInstance("ConradsonCarbon");

            var hyd = propForCutsTable.Properties.CreatePropertyInstance("HydrogenByWt");

            var rvp = propForCutsTable.Properties.CreatePropertyInstance("RVP");

            var ron = propForCutsTable.Properties.CreatePropertyInstance("RONClear");

            var cindx = propForCutsTable.Properties.CreatePropertyInstance("CetaneIndex");

            var dindx = propForCutsTable.Properties.CreatePropertyInstance("DieselIndex");

            // Kinematic Viscosity has four instances at parameter values 40, 60, 82 and 100. Their
            // cell values fall as the parameter rises; cut0, for example, reads .33, .29, .25 and
            // .23.
            var vis = propForCutsTable.Properties.CreatePropertyInstance("Kinematic Viscosity");
            vis.Parameter.ValueInCurrentUnits = 40.0;

            var vis60 = propForCutsTable.Properties.CreatePropertyInstance("Kinematic Viscosity");
            vis60.Parameter.ValueInCurrentUnits = 60.0;

            var vis82 = propForCutsTable.Properties.CreatePropertyInstance("Kinematic Viscosity");
            vis82.Parameter.ValueInCurrentUnits = 82.0;

            var vis100 = propForCutsTable.Properties.CreatePropertyInstance("Kinematic Viscosity");
            vis100.Parameter.ValueInCurrentUnits = 100.0;

            

            // Seven cuts, cut0 to cut6, get lower and upper boundaries in the current temperature
            // unit. The ranges overlap instead of tiling. cut1 spans 0 to 150 and so covers cut0
            // (0 to 70), cut2 (70 to 100) and cut4 (100 to 150). cut5 (135 to 205) overlaps both
            // cut4 and cut6.
            var cut0 = propForCutsTable.Cuts.CreateCut();
            cut0.Name = "cut0";

            cut0.LowerTemperature.ValueInCurrentUnits = 0.0;
            cut0.UpperTemperature.ValueInCurrentUnits = 70.0;

            var cut1 = propForCutsTable.Cuts.CreateCut();
            cut1.Name = "cut1";

            cut1.LowerTemperature.ValueInCurrentUnits = 0.0;
            cut1.UpperTemperature.ValueInCurrentUnits = 150.0;

            var cut2 = propForCutsTable.Cuts.CreateCut();
            cut2.Name = "cut2";

            cut2.LowerTemperature.ValueInCurrentUnits = 70.0;
            cut2.UpperTemperature.ValueInCurrentUnits = 100.0;

            var cut3 = propForCutsTable.Cuts.CreateCut();
            cut3.Name = "cut3";

            cut3.LowerTemperature.ValueInCurrentUnits = 70.0;
            cut3.UpperTemperature.ValueInCurrentUnits = 150.0;

            var cut4 = propForCutsTable.Cuts.CreateCut();
            cut4.Name = "cut4";

            cut4.LowerTemperature.ValueInCurrentUnits = 100.0;
            cut4.UpperTemperature.ValueInCurrentUnits = 150.0;


            var cut5 = propForCutsTable.Cuts.CreateCut();
            cut5.Name = "cut5";

            cut5.LowerTemperature.ValueInCurrentUnits = 135.0;
            cut5.UpperTemperature.ValueInCurrentUnits = 205.0;

            var cut6 = propForCutsTable.Cuts.CreateCut();
            cut6.Name = "cut6";

            cut6.LowerTemperature.ValueInCurrentUnits = 150.0;
            cut6.UpperTemperature.ValueInCurrentUnits = 205.0;

            // Each CreateAt call makes the cell for one cut and property instance and returns it,
            // and the value is then set on that returned cell; val is reused for every cell. The
            // table is sparse: cut0 has no aniline point, smoke point or luminometer cells.
            var val  = propForCutsTable.CreateAt(cut0, ldens);
            val.ValueInCurrentUnits = .6606;
            val = propForCutsTable.CreateAt(cut0, watsonK);
            val.ValueInCurrentUnits = 12.61;
            val = propForCutsTable.CreateAt(cut0, sulfur);
            val.ValueInCurrentUnits = .0003;
            // The three composition columns add to about 100 per cut: for cut0, 84 + 13 + 3 = 100,
            // while cut3 gives 48.9 + 37.5 + 13.7 = 100.1.
            val = propForCutsTable.CreateAt(cut0, parfins);
            val.ValueInCurrentUnits = 84.0;
            val = propForCutsTable.CreateAt(cut0, naph);
            val.ValueInCurrentUnits = 13.0;
            val = propForCutsTable.CreateAt(cut0, arom);
            val.ValueInCurrentUnits = 3.0;
            val = propForCutsTable.CreateAt(cut0, rvp);
            val.ValueInCurrentUnits = 72.0;
            val = propForCutsTable.CreateAt(cut0, ron);
            val.ValueInCurrentUnits = 68.9;
            val = propForCutsTable.CreateAt(cut0, vis);
            val.ValueInCurrentUnits = .33;

            val = propForCutsTable.CreateAt(cut0, vis60);
            val.ValueInCurrentUnits = .29;

            val = propForCutsTable.CreateAt(cut0, vis82);
            val.ValueInCurrentUnits = .25;

            val = propForCutsTable.CreateAt(cut0, vis100);
            val.ValueInCurrentUnits = .23;

            val = propForCutsTable.CreateAt(cut1, ldens);
            val.ValueInCurrentUnits = .6961;
            val = propForCutsTable.CreateAt(cut1, watsonK);
            val.ValueInCurrentUnits = 12.25;
            val = propForCutsTable.CreateAt(cut1, sulfur);
            val.ValueInCurrentUnits = .0003;
            val = propForCutsTable.CreateAt(cut1, anilpt);
            val.ValueInCurrentUnits = 60.2;
            val = propForCutsTable.CreateAt(cut1, smokpt);
            val.ValueInCurrentUnits = 47.7;
            val = propForCutsTable.CreateAt(cut1, lmnum);
            val.ValueInCurrentUnits = 107.9;
            val = propForCutsTable.CreateAt(cut1, parfins);
            val.ValueInCurrentUnits = 70.3;
            val = propForCutsTable.CreateAt(cut1, naph);
            val.ValueInCurrentUnits = 23.9;
            val = propForCutsTable.CreateAt(cut1, arom);
            val.ValueInCurrentUnits = 5.8;
            val = propForCutsTable.CreateAt(cut1, rvp);
            val.ValueInCurrentUnits = 45.1;
            val = propForCutsTable.CreateAt(cut1, ron);
            val.ValueInCurrentUnits = 65.4;
            val = propForCutsTable.CreateAt(cut1, vis);
            val.ValueInCurrentUnits = .38;

            val = propForCutsTable.CreateAt(cut1, vis60);
            val.ValueInCurrentUnits = .33;

            val = propForCutsTable.CreateAt(cut1, vis82);
            val.ValueInCurrentUnits = .28;

            val = propForCutsTable.CreateAt(cut1, vis100);
            val.ValueInCurrentUnits = .26;

            val = propForCutsTable.CreateAt(cut2, ldens);
            val.ValueInCurrentUnits = .7285;
            val = propForCutsTable.CreateAt(cut2, watsonK);
            val.ValueInCurrentUnits = 11.87;
            val = propForCutsTable.CreateAt(cut2, sulfur);
            val.ValueInCurrentUnits = .0004;
            val = propForCutsTable.CreateAt(cut2, anilpt);
            val.ValueInCurrentUnits = 51.0;
            val = propForCutsTable.CreateAt(cut2, smokpt);
            val.ValueInCurrentUnits = 37.6;
            val = propForCutsTable.CreateAt(cut2, lmnum);
            val.ValueInCurrentUnits = 86.4;
            val = propForCutsTable.CreateAt(cut2, parfins);
            val.ValueInCurrentUnits = 57.7;
            val = propForCutsTable.CreateAt(cut2, naph);
            val.ValueInCurrentUnits = 33.9;
            val = propForCutsTable.CreateAt(cut2, arom);
            val.ValueInCurrentUnits = 8.4;
            val = propForCutsTable.CreateAt(cut2, rvp);
            val.ValueInCurrentUnits = 17.9;
            val = propForCutsTable.CreateAt(cut2, ron);
            val.ValueInCurrentUnits = 62.2;
            val = propForCutsTable.CreateAt(cut2, vis);
            val.ValueInCurrentUnits = .44;

            val = propForCutsTable.CreateAt(cut2, vis60);
            val.ValueInCurrentUnits = .37;

            val = propForCutsTable.CreateAt(cut2, vis82);
            val.ValueInCurrentUnits = .32;

            val = propForCutsTable.CreateAt(cut2, vis100);
            val.ValueInCurrentUnits = .29;

            val = propForCutsTable.CreateAt(cut3, ldens);
            val.ValueInCurrentUnits = .7495;
            val = propForCutsTable.CreateAt(cut3, watsonK);
            val.ValueInCurrentUnits = 11.79;
            val = propForCutsTable.CreateAt(cut3, sulfur);
            val.ValueInCurrentUnits = .001;
            val = propForCutsTable.CreateAt(cut3, anilpt);
            val.ValueInCurrentUnits = 50.2;
            val = propForCutsTable.CreateAt(cut3, smokpt);
            val.ValueInCurrentUnits = 32.8;
            val = propForCutsTable.CreateAt(cut3, lmnum);
            val.ValueInCurrentUnits = 75.5;
            val = propForCutsTable.CreateAt(cut3, parfins);
            val.ValueInCurrentUnits = 48.9;
            val = propForCutsTable.CreateAt(cut3, naph);
            val.ValueInCurrentUnits = 37.5;
            val = propForCutsTable.CreateAt(cut3, arom);
            val.ValueInCurrentUnits = 13.7;
            val = propForCutsTable.CreateAt(cut3, rvp);
            val.ValueInCurrentUnits = 12.8;
            val = propForCutsTable.CreateAt(cut3, ron);
            val.ValueInCurrentUnits = 60.9;
            val = propForCutsTable.CreateAt(cut3, vis);
            val.ValueInCurrentUnits = .54;

            val = propForCutsTable.CreateAt(cut3, vis60);
            val.ValueInCurrentUnits = .46;

            val = propForCutsTable.CreateAt(cut3, vis82);
            val.ValueInCurrentUnits = .39;

            val = propForCutsTable.CreateAt(cut3, vis100);
            val.ValueInCurrentUnits = .35;

            val = propForCutsTable.CreateAt(cut4, ldens);
            val.ValueInCurrentUnits = .7611;
            val = propForCutsTable.CreateAt(cut4, watsonK);
            val.ValueInCurrentUnits = 11.75;
            val = propForCutsTable.CreateAt(cut4, sulfur);
            val.ValueInCurrentUnits = .001;
            val = propForCutsTable.CreateAt(cut4, anilpt);
            val.ValueInCurrentUnits = 50.2;
            // cut4 is the first cut with refractive-index cells; all five instances are filled,
            // and the values fall as the instance parameter rises, from 1.4268 at 20 to 1.3995 at
            // 80.
            val = propForCutsTable.CreateAt(cut4, refri);
            val.ValueInCurrentUnits = 1.4268;
            val = propForCutsTable.CreateAt(cut4, refri55);
            val.ValueInCurrentUnits = 1.4109;
            val = propForCutsTable.CreateAt(cut4, refri67);
            val.ValueInCurrentUnits = 1.4054;
            val = propForCutsTable.CreateAt(cut4, refri70);
            val.ValueInCurrentUnits = 1.404;
            val = propForCutsTable.CreateAt(cut4, refri80);
            val.ValueInCurrentUnits = 1.3995;
            val = propForCutsTable.CreateAt(cut4, smokpt);
            val.ValueInCurrentUnits = 27.5;
            val = propForCutsTable.CreateAt(cut4, lmnum);
            val.ValueInCurrentUnits = 62.8;
            val = propForCutsTable.CreateAt(cut4, parfins);
            val.ValueInCurrentUnits = 44.0;
            val = propForCutsTable.CreateAt(cut4, naph);
            val.ValueInCurrentUnits = 39.4;
            val = propForCutsTable.CreateAt(cut4, arom);
            val.ValueInCurrentUnits = 16.6;
            val = propForCutsTable.CreateAt(cut4, rvp);
            val.ValueInCurrentUnits = 9.8;
            val = propForCutsTable.CreateAt(cut4, ron);
            val.ValueInCurrentUnits = 60.2;
            val = propForCutsTable.CreateAt(cut4, vis);
            val.ValueInCurrentUnits = .62;

            val = propForCutsTable.CreateAt(cut4, vis60);
            val.ValueInCurrentUnits = .52;

            val = propForCutsTable.CreateAt(cut4, vis82);
            val.ValueInCurrentUnits = .44;

            val = propForCutsTable.CreateAt(cut4, vis100);
            val.ValueInCurrentUnits = .39;

            val = propForCutsTable.CreateAt(cut5, ldens);
            val.ValueInCurrentUnits = .7875;

            val = propForCutsTable.CreateAt(cut5, watsonK);
            val.ValueInCurrentUnits = 11.76;

            val = propForCutsTable.CreateAt(cut5, sulfur);
            val.ValueInCurrentUnits = .007;

            val = propForCutsTable.CreateAt(cut5, anilpt);
            val.ValueInCurrentUnits = 52.0;

            val = propForCutsTable.CreateAt(cut5, refri);
            val.ValueInCurrentUnits = 1.4358;

            val = propForCutsTable.CreateAt(cut5, refri55);
            val.ValueInCurrentUnits = 1.4203;

            val = propForCutsTable.CreateAt(cut5, refri67);
            val.ValueInCurrentUnits = 1.415;

            val = propForCutsTable.CreateAt(cut5, refri70);
            val.ValueInCurrentUnits = 1.4136;

            val = propForCutsTable.CreateAt(cut5, refri80);
            val.ValueInCurrentUnits = 1.4092;

            val = propForCutsTable.CreateAt(cut5, smokpt);
            val.ValueInCurrentUnits = 25.5;

            val = propForCutsTable.CreateAt(cut5, lmnum);
            val.ValueInCurrentUnits = 58.0;

            val = propForCutsTable.CreateAt(cut5, parfins);
            val.ValueInCurrentUnits = 41.1;

            val = propForCutsTable.CreateAt(cut5, naph);
            val.ValueInCurrentUnits = 40.8;

            val = propForCutsTable.CreateAt(cut5, arom);
            val.ValueInCurrentUnits = 18.1;

            val = propForCutsTable.CreateAt(cut5, rvp);
            val.ValueInCurrentUnits = 5.0;

            val = propForCutsTable.CreateAt(cut5, ron);
            val.ValueInCurrentUnits = 46.4;

            // Diesel index cells exist only for cut5 and cut6, and the cetane index cell only for
            // cut6.
            val = propForCutsTable.CreateAt(cut5, dindx);
            val.ValueInCurrentUnits = 60.4;

            val = propForCutsTable.CreateAt(cut5, vis);
            val.ValueInCurrentUnits = .92;

            val = propForCutsTable.CreateAt(cut5, vis60);
            val.ValueInCurrentUnits = .75;

            val = propForCutsTable.CreateAt(cut5, vis82);
            val.ValueInCurrentUnits = .61;

            val = propForCutsTable.CreateAt(cut5, vis100);
            val.ValueInCurrentUnits = .53;

            val = propForCutsTable.CreateAt(cut6, ldens);
            val.ValueInCurrentUnits = .7922;

            val = propForCutsTable.CreateAt(cut6, watsonK);
            val.ValueInCurrentUnits = 11.76;

            val = propForCutsTable.CreateAt(cut6, sulfur);
            val.ValueInCurrentUnits = .008;

            val = propForCutsTable.CreateAt(cut6, anilpt);
            val.ValueInCurrentUnits = 53.5;

            val = propForCutsTable.CreateAt(cut6, refri);
            val.ValueInCurrentUnits = 1.4377;

            val = propForCutsTable.CreateAt(cut6, refri55);
            val.ValueInCurrentUnits = 1.4222;

            val = propForCutsTable.CreateAt(cut6, refri67);
            val.ValueInCurrentUnits = 1.4169;

            val = propForCutsTable.CreateAt(cut6, refri70);
            val.ValueInCurrentUnits = 1.4156;

            val = propForCutsTable.CreateAt(cut6, refri80);
            val.ValueInCurrentUnits = 1.4112;

            val = propForCutsTable.CreateAt(cut6, smokpt);
            val.ValueInCurrentUnits = 25.1;

            val = propForCutsTable.CreateAt(cut6, lmnum);
            val.ValueInCurrentUnits = 57.0;

            val = propForCutsTable.CreateAt(cut6, parfins);
            val.ValueInCurrentUnits = 41.2;

            val = propForCutsTable.CreateAt(cut6, naph);
            val.ValueInCurrentUnits = 41.1;

            val = propForCutsTable.CreateAt(cut6, arom);
            val.ValueInCurrentUnits = 17.6;

            val = propForCutsTable.CreateAt(cut6, rvp);
            val.ValueInCurrentUnits = 4.1;

            val = propForCutsTable.CreateAt(cut6, ron);
            val.ValueInCurrentUnits = 42.5;

            val = propForCutsTable.CreateAt(cut6, cindx);
            val.ValueInCurrentUnits = 35.6;

            val = propForCutsTable.CreateAt(cut6, dindx);
            val.ValueInCurrentUnits = 60.3;

            val = propForCutsTable.CreateAt(cut6, vis);
            val.ValueInCurrentUnits = 1.0;

            val = propForCutsTable.CreateAt(cut6, vis60);
            val.ValueInCurrentUnits = .8;

            val = propForCutsTable.CreateAt(cut6, vis82);
            val.ValueInCurrentUnits = .65;

            val = propForCutsTable.CreateAt(cut6, vis100);
            val.ValueInCurrentUnits = .56;



        }

        /// <summary>
        /// Builds and runs a CSCDWrapper model from the first assay of the current case; it never
        /// calls BuildTestAssay or reads _case. The calls follow a fixed order: first preferences
        /// and definitions, then the microcut slate and crude assay arrays, then column, feed and
        /// cuts. ProcessConfiguration, GenerateXLPMatrix and ReInitializeModelVariables come next,
        /// and the result queries only after those.
        /// </summary>
        public void BuildTestSCD()
        {
            // A new wrapper is created on every call and held only in this local.
            CSCDWrapper	pSCD = new CSCDWrapper();
		    pSCD.XSCDcreate(SCD_CONFIG_EXCLUDED, "", "", "");
            // Preferences are string name and value pairs, so numeric bounds such as 0.0 and
            // 10000.0 are passed as text.
            pSCD.SetCrudeMdlPreference("TRACELEVEL"			,"HIGH");
            pSCD.SetCrudeMdlPreference("FLOWBASIS"			,"WEIGHT");
            pSCD.SetCrudeMdlPreference("WTCOMPPROPID"		,"WTPCT");
            pSCD.SetCrudeMdlPreference("VOLCOMPPROPID"		,"VOLPCT");
            pSCD.SetCrudeMdlPreference("SPGRPROPID"			,"SPGR");
            pSCD.SetCrudeMdlPreference("SPVOLPROPID"			,"SPV");
            pSCD.SetCrudeMdlPreference("ASSAYCOMPBASIS"		,"PERCENT");
            pSCD.SetCrudeMdlPreference("MODELCOMPBASIS"		,"PERCENT");
            pSCD.SetCrudeMdlPreference("DEFLTFLOWLOBND"		,"0.0");
            pSCD.SetCrudeMdlPreference("DEFLTFLOWUPBND"		,"10000.0");
            pSCD.SetCrudeMdlPreference("VARYSEPINDXPARAMS"	,"NO");
            pSCD.SetCrudeMdlPreference("EXPOSESEPINDXPARAMS"	,"YES");
            pSCD.SetCrudeMdlPreference("GENPIMSCONSTRAINTS"	,"YES");
            pSCD.SetCrudeMdlPreference("VARYCRUDERATES"		,"NO");
            pSCD.SetCrudeMdlPreference("BNDPRODFLOWS"		,"NO");
            pSCD.SetCrudeMdlPreference("GENOBJFUNC"			,"NO");
            pSCD.SetCrudeMdlPreference("PORTCREATELEVEL"		,"FULLMATERIALPORTS");

            // These property names match the preferences above: VOLPCT, WTPCT, SPGR and SPV are
            // the values given to VOLCOMPPROPID, WTCOMPPROPID, SPGRPROPID and SPVOLPROPID. WTPCT,
            // SPGR and SPV are also the names the crude assay arrays are registered under below.
            pSCD.AddPropertyTypeDefinition("VOLPCT", PROP_BLENDRULE_VOL, false);
            pSCD.AddPropertyTypeDefinition("WTPCT", PROP_BLENDRULE_WT, false);
            pSCD.AddPropertyTypeDefinition("SPGR", PROP_BLENDRULE_INVERSE, false);
            pSCD.AddPropertyTypeDefinition("SPV", PROP_BLENDRULE_WT, false);
            pSCD.AddPropertyTypeDefinition("API", COLFEED_SRCTYPE_COLCUT, false);

            // The slate name "test" is the key every AddMicroCutDefToSlate call below repeats.
            pSCD.AddMicroCutSlateDefinition("test", METHOD_REGULAR);

            // The case and assay checks run after the wrapper is already configured, so an early
            // return drops a partly set-up wrapper and shows a message box instead of throwing.
            var document = _container.Resolve<IAfamDocument>();
            var theFile = document.GetCurrentCase();

            if (theFile == null)
            {
                MessageBox.Show("No case");
                return;
            }

            if (theFile.Assays.Count() <= 0)
            {
                MessageBox.Show("No assay");
                return;
            }

            // Only the first assay is used, whatever its name; if the case holds several, the one
            // added by BuildTestAssay need not be this one.
            var assay = theFile.Assays.First();

            // Six pure-component slots come first in every per-cut array, and assay microcut i
            // maps to slot i + numDef. With 40 microcuts, for example, each array has 46 slots and
            // microcut 0 lands in slot 6.
            var numDef = 6;

            // The pure-component cuts pass the same value for both boundaries and are added before
            // the assay microcuts, matching the six leading slots that the arrays below fill with
            // fixed values.
            pSCD.AddMicroCutDefToSlate("test", "NC1",	-161.5	,-161.5	, true);
            pSCD.AddMicroCutDefToSlate("test", "NC2",	-88.6	,-88.6	, true);
            pSCD.AddMicroCutDefToSlate("test", "NC3",	-42.1	,-42.1	, true);
            pSCD.AddMicroCutDefToSlate("test", "IC4",	-11.73	,-11.73	, true);
            pSCD.AddMicroCutDefToSlate("test", "NC4",	-0.5	,-0.5	, true);
            pSCD.AddMicroCutDefToSlate("test", "NC5",	36.05	,36.05	, true);

            var numCut = assay.MicroCuts.Cuts.Length;
            for 	(var index = 0; index < numCut; index++)
            {
                // The cast to int truncates toward zero, so an upper boundary of 104.7 names the
                // cut "NBP-104"; two microcuts whose upper boundaries truncate to the same integer
                // get the same name.
                var axby = (int)assay.MicroCuts.Cuts[index].UpperTemperature.ValueInCurrentUnits;
                // Here the upper boundary is passed before the lower one.
                pSCD.AddMicroCutDefToSlate("test", "NBP-" + axby.ToString(), assay.MicroCuts.Cuts[index].UpperTemperature.ValueInCurrentUnits, assay.MicroCuts.Cuts[index].LowerTemperature.ValueInCurrentUnits, true);
            }

            // The name "AtmCrudeBase" must match the later AddCrudeAssayProperty and
            // AddCrudeFeedDefinition calls.
            pSCD.AddCrudeDefinition("AtmCrudeBase", COLFEED_SRCTYPE_CRDMIX);

            // Weight-percent yield per slot; the six pure-component slots stay at 0.0.
            var pPropQwtPct = new double[numCut + numDef];
            for (var ptf = 0; ptf < numDef; ptf++)
            {
                pPropQwtPct[ptf] = 0.0;
            }
		
            // Only the first CutYieldByWt instance is read. If the property is absent, or a cell
            // is null, the matching slot keeps its default 0.0 and nothing fails.
            var propertyInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            if (propertyInstances != null && propertyInstances.Count() > 0)
            {
                for (var index = 0; index < numCut; index++)
                {
                    var val = assay.MicroCuts[assay.MicroCuts.Cuts[index], propertyInstances.First()];
                    if (val != null)
                        pPropQwtPct[index + numDef] = val.ValueInCurrentUnits;
                }
            }

            pSCD.AddCrudeAssayProperty("AtmCrudeBase", "WTPCT", pPropQwtPct);


            // pPropVaDensQLvol keeps the raw StdLiquidDensity values read below, while pPropVaSpGr
            // receives them scaled by a fixed factor.
            var pPropVaSpGr = new double[(numCut + numDef)];
            var pPropVaDensQLvol = new double[(numCut + numDef)];

            propertyInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");

            // The six pure-component slots take fixed values, not anything read from the assay.
            pPropVaSpGr[0] = 0.299394012;
            pPropVaSpGr[1] = 0.355683014;
            pPropVaSpGr[2] = 0.506678009;
            pPropVaSpGr[3] = 0.561966003;
            pPropVaSpGr[4] = 0.583223022;
            pPropVaSpGr[5] = 0.629729004;

            if (propertyInstances != null && propertyInstances.Count() > 0)
            {
                for (var index = 0; index < numCut; index++)
                {
                    var val = assay.MicroCuts[assay.MicroCuts.Cuts[index], propertyInstances.First()];
                    if (val != null)
                    {
                        pPropVaDensQLvol[index + numDef] = val.ValueInCurrentUnits;
                        // Each density is multiplied by 0.00100201615670891, so a density of 750
                        // gives about 0.7515. A slot whose cell is null stays 0.0, and so does
                        // every microcut slot when StdLiquidDensity is missing.
                        pPropVaSpGr[index + numDef] = pPropVaDensQLvol[index + numDef] * 0.00100201615670891;
                    }
                }
            }

            pSCD.AddCrudeAssayProperty("AtmCrudeBase", "SPGR", pPropVaSpGr);


            var pPropVaSpVol = new double[numCut + numDef];

            // Fixed values again fill the six pure-component slots.
            pPropVaSpVol[0] = 3.340080157;
            pPropVaSpVol[1] = 2.811;
            pPropVaSpVol[2] = 1.9736;
            pPropVaSpVol[3] = 1.7794;
            pPropVaSpVol[4] = 1.71461;
            pPropVaSpVol[5] = 1.5879;

		
            for (var index = 0; index < numCut; index++)
            {
                // SPV is the reciprocal of the SPGR slot, so 0.75 gives about 1.3333. A slot left
                // at 0.0 above yields positive infinity here, since double division by zero does
                // not throw.
                pPropVaSpVol[index + numDef] = (1.0/pPropVaSpGr[index + numDef]);
            }
            pSCD.AddCrudeAssayProperty("AtmCrudeBase", "SPV", pPropVaSpVol);


            // Column T_100 is the target of the feed, pure-component and product cut calls below.
            pSCD.AddColumnDefinition("T_100", "T_100", 1);

            var feedName = "FEED1";
		    // Predicted, lower and upper feed rates are all 100.
		    double feedRatePred = 100;
		    double feedRateLowB = 100;
		    double feedRateUpB = 100;
            pSCD.AddCrudeFeedDefinition(feedName, "AtmCrudeBase");
            pSCD.SetCrudeFeedRateEstimate(feedName, feedRatePred, feedRateLowB, feedRateUpB);
            // FEED1 enters T_100 at the bottom with the crude-feed source type.
            pSCD.AddColumnBottomFeedSource("T_100", feedName, COLFEED_SRCTYPE_CRDFEED);

		
            // Five parallel arrays describe the four product cuts P1 to P4; index k refers to the
            // same cut in each, and every array must hold at least four entries for the loop
            // below.
            string[] pszCutNames = { "P1",
		                       "P2",
                               "P3",
                               "P4"};

            string[] pszECPNames = { "P1ECP",
                                "P2ECP",
                                "P3ECP",
                                "P4ECP"};
		    double[] pdSepIndxSlope = { 40.0,
                                   100.0,
                                   250.0,
                                   300.0 };
		    double[] pdSepIndxIntercept = { 0.0,
                                       0.0,
                                       0.0,
                                       0.0 };
            double[] pdCutTempLowB = { 10,
                                   10,
                                   10,
                                   10 };
            double[] pdCutTempUpB = { 20,
                                   20,
                                   20,
                                   20 };

            // Each pure-component cut on the column passes the same name twice, matching the names
            // added to the slate above.
            pSCD.AddColumnPureCompCut("T_100", "NC1", "NC1");
            pSCD.AddColumnPureCompCut("T_100", "NC2", "NC2");
            pSCD.AddColumnPureCompCut("T_100", "NC3", "NC3");
            pSCD.AddColumnPureCompCut("T_100", "IC4", "IC4");
            pSCD.AddColumnPureCompCut("T_100", "NC4", "NC4");
            pSCD.AddColumnPureCompCut("T_100", "NC5", "NC5");

            // Each product cut is added and given its separation slope, intercept and temperature
            // bounds from slot k. It then gets ECP bounds of -1E20, 1E20 and 1E30, the same for
            // all four.
            for (var k = 0; k < 4; k++)
            {
                pSCD.AddColumnProductCut("T_100", pszCutNames[k], pszECPNames[k]);
                pSCD.SetPropertyCutSeparationFactors(pszCutNames[k], pdSepIndxSlope[k], pdSepIndxIntercept[k], pdCutTempLowB[k], pdCutTempUpB[k]);
                pSCD.SetPropertyCutECPBounds(pszCutNames[k], -1E20, 1E20, 1E30);
            }

            // These three calls come after every definition call and before the first result
            // query.
            pSCD.ProcessConfiguration();
            pSCD.GenerateXLPMatrix();
            pSCD.ReInitializeModelVariables();


            // Each flow-rate array has one slot for the cut's rate. Each composition array has
            // numCut + numDef slots, and that same length is passed explicitly to
            // GetCrudeColProdCutComp.
            var pdVaFlowRate_P1 = new double[1];
            var pdVaFlowRate_P2 = new double[1];
            var pdVaFlowRate_P3 = new double[1];
            var pdVaFlowRate_P4 = new double[1];
		    var pdVaFlowRate_NC1 = new double[1];
            var pdVaFlowRate_NC2 = new double[1];
            var pdVaFlowRate_NC3 = new double[1];
            var pdVaFlowRate_NC4 = new double[1];
            var pdVaFlowRate_IC4 = new double[1];
            var pdVaFlowRate_NC5 = new double[1];
            var pdVaDevScreen_P1 = new double[numCut + numDef];
            var pdVaDevScreen_P2 = new double[numCut + numDef];
            var pdVaDevScreen_P3 = new double[numCut + numDef];
            var pdVaDevScreen_P4 = new double[numCut + numDef];
            var pdVaDevScreen_NC1 = new double[numCut + numDef];
            var pdVaDevScreen_NC2 = new double[numCut + numDef];
            var pdVaDevScreen_NC3 = new double[numCut + numDef];
            var pdVaDevScreen_NC4 = new double[numCut + numDef];
            var pdVaDevScreen_IC4 = new double[numCut + numDef];
            var pdVaDevScreen_NC5 = new double[numCut + numDef];

            // Pure-component cuts are queried first, then the product cuts, each into its own pair
            // of arrays; the results stay in these locals.
            pSCD.GetCrudeColProdCutComp("NC1", pdVaDevScreen_NC1, pdVaFlowRate_NC1, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("NC2", pdVaDevScreen_NC2, pdVaFlowRate_NC2, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("NC3", pdVaDevScreen_NC3, pdVaFlowRate_NC3, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("NC4", pdVaDevScreen_NC4, pdVaFlowRate_NC4, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("IC4", pdVaDevScreen_IC4, pdVaFlowRate_IC4, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("NC5", pdVaDevScreen_NC5, pdVaFlowRate_NC5, (numCut + numDef));

            pSCD.GetCrudeColProdCutComp("P1", pdVaDevScreen_P1, pdVaFlowRate_P1, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("P2", pdVaDevScreen_P2, pdVaFlowRate_P2, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("P3", pdVaDevScreen_P3, pdVaFlowRate_P3, (numCut + numDef));
            pSCD.GetCrudeColProdCutComp("P4", pdVaDevScreen_P4, pdVaFlowRate_P4, (numCut + numDef));

            // logRatios holds nine fractions from 0.01 to 0.99 and cutPointD is a same-length
            // output array; the count 9 passed below must match both lengths.
            double[] logRatios = new double[9];
            double[] cutPointD = new double[9];
            logRatios[0] = 0.01;
            logRatios[1] = 0.05;
            logRatios[2] = 0.10;
            logRatios[3] = 0.30;
            logRatios[4] = 0.50;
            logRatios[5] = 0.70;
            logRatios[6] = 0.90;
            logRatios[7] = 0.95;
            logRatios[8] = 0.99;

            // Queries the curve for product P4 only, with 1 as its second argument.
            pSCD.GetColumnProductDistCurve("P4", 1, logRatios, cutPointD, 9);
        }
    }
	
}

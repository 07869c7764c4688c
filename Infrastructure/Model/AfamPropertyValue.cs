using System.Globalization;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A value of a property (or a parameter, or a cut temperature). The number is kept in SI; other units convert
    /// through the unit of its dimension in the case's current unit set or in the property instance.
    /// A new value is empty (VType Empty, ValueSI FEMPTY); setting a number makes it Double, setting a text String.
    /// </summary>
    public class AfamPropertyValue : IAfamParameterizedPropertyValue
    {
        private readonly AfamCase _case;
        private readonly string _dimensionName;
        private readonly IAfamPropertyInstance _instance;
        private double _valueSI = VALVARIAPreDefineValue.FEMPTY;
        private string _stringValue;

        public AfamPropertyValue(AfamCase afamCase, string dimensionName, IAfamPropertyInstance instance)
        {
            _case = afamCase;
            _dimensionName = dimensionName;
            _instance = instance;
        }

        public AfamValueType VType { get; set; }

        /// <summary>
        /// A cut bound holding the IBP or FBP marker relates to the assay's IBP or FBP.
        /// </summary>
        public AfamRelative Relationship
        {
            get
            {
                if (VType == AfamValueType.Double && System.Math.Abs(_valueSI - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                {
                    return AfamRelative.rlInitialBoilingPoint;
                }
                if (VType == AfamValueType.Double && System.Math.Abs(_valueSI - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                {
                    return AfamRelative.rlFinalBoilingPoint;
                }
                return 0;
            }
        }

        public double ValueSI
        {
            get { return _valueSI; }
            set
            {
                _valueSI = value;
                VType = AfamValueType.Double;
            }
        }

        public double ValueInCurrentUnits
        {
            get { return GetValueInUnits(CurrentUnit); }
            set { SetValueInUnits(value, CurrentUnit); }
        }

        public double ValueInDefaultUnits
        {
            get { return GetValueInUnits(DefaultUnit); }
            set { SetValueInUnits(value, DefaultUnit); }
        }

        public string ValueStringSI
        {
            get { return VType == AfamValueType.String ? _stringValue : _valueSI.ToString(CultureInfo.InvariantCulture); }
        }

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                _stringValue = value;
                VType = AfamValueType.String;
            }
        }

        public void SetValueSI(double value, bool entered = true)
        {
            ValueSI = value;
        }

        public void SetStringValue(string value, bool entered)
        {
            StringValue = value;
        }

        /// <summary>
        /// The value in the given unit; without a unit, in SI.
        /// </summary>
        public double GetValueInUnits(IAfamUnitValue unit)
        {
            return unit == null ? _valueSI : unit.ConvertSIToThis(_valueSI);
        }

        public void SetValueInUnits(double value, IAfamUnitValue unit)
        {
            ValueSI = unit == null ? value : unit.ConvertToSI(value);
        }

        private IAfamUnitValue CurrentUnit
        {
            get
            {
                if (_case == null || _case.CurrentUnits == null)
                {
                    return null;
                }
                return _case.CurrentUnits.GetUnitValueForDimension(_dimensionName);
            }
        }

        private IAfamUnitValue DefaultUnit
        {
            get { return _instance == null ? null : _instance.UnitValue; }
        }

        /// <summary>
        /// A copy of the value, in the same case and dimension, for the given property instance.
        /// </summary>
        internal AfamPropertyValue CopyFor(IAfamPropertyInstance instance)
        {
            AfamPropertyValue copy = new AfamPropertyValue(_case, _dimensionName, instance);
            copy._valueSI = _valueSI;
            copy._stringValue = _stringValue;
            copy.VType = VType;
            return copy;
        }
    }
}

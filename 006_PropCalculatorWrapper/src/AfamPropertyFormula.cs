namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Collections.Generic;

    using System.Linq;
    using BelneLia.TorroRex.Infrastructure;
    using System.Text.RegularExpressions;

    public class AfamPropertyFormula : IAfamPropertyFormula
    {
        private IAfamCaseManager _manager;
        /// <summary>
        /// PIMS adapter object
        /// </summary>
        public Belnelia.SupplyChain.PIMS.ManagedLIB.ConnectToLib PLib
        {
            // Created on first access and reused for the life of this object.
            get
            {
                if (_pLib == null)
                {
                    _pLib = new Belnelia.SupplyChain.PIMS.ManagedLIB.ConnectToLib();
                }
                return _pLib;
            }
        }
        private Belnelia.SupplyChain.PIMS.ManagedLIB.ConnectToLib _pLib = null;

        public AfamPropertyFormula()
        {
        }

        /// <summary>
        /// Returns true when IndepPropName is sPropertyName or depends, directly or through other
        /// properties' instance lists, on sPropertyName.
        /// </summary>
        public bool CheckCrossReference(IAfamPropertyList propList, string IndepPropName, string sPropertyName)
        {
            if (IndepPropName == sPropertyName) return true;

            IAfamProperty property = propList.Find(IndepPropName);
            if (property != null && property.IndepPropInstList.Count() > 0)
            {
                foreach (string propInst in property.IndepPropInstList)
                {
                    // The property name is the first field of an instance string built by
                    // GetStringFromProperty.
                    string[] s = propInst.Split(':');
                    if (s[0] == sPropertyName) return true;

                    // Follows references transitively, so a formula that depends on itself through
                    // a chain of other properties is also reported.
                    if (CheckCrossReference(propList, s[0], sPropertyName)) return true;

                }
            }
            return false;

        }

        /// <summary>
        /// Wrapper around Check Property formula
        /// </summary>
        /// <param name="sPropertyName">Property name</param>
        /// <param name="sExpression">property expression</param>
        /// <returns>integer; 0=Success; 1=General Error; 2=Recursion found</returns>
        public int CheckFormula(IAfamPropertyList propList, string sPropertyName, string sExpression, Dictionary<string, IAfamPropertyInstance> indepProperties, List<double> startRanges, List<double> endRanges, ref Array data, ref double startRange, ref double endRange)
        {

            // An empty independent-property set is reported as a general error, not as success.
            if (!(indepProperties.Count() > 0)) return 1;

            //Check within this Formula itself
            foreach (IAfamPropertyInstance propInst in indepProperties.Values.ToList())
            {
                // Recursion check runs before any engine call, so a self-referencing formula never
                // reaches PLib.
                if (propInst.Property.Name == sPropertyName) return 2;

                if (propInst.Property.IndepPropInstList.Count() > 0)
                {
                    foreach (string propInstName in propInst.Property.IndepPropInstList)
                    {
                        string[] s = propInstName.Split(':');
                        if (s[0] == sPropertyName) return 2;

                        if (CheckCrossReference(propList, s[0], sPropertyName)) return 2;

                    }
                }
            }

            string sExp = sExpression;

            //We need to convert the dependent property names to simple char codes since the 
            //engine chokes on the long property names
            Dictionary<string, string> DependInfo = new Dictionary<string, string>();

            int PropIndx = 1;

            foreach (string pi in indepProperties.Keys.ToList())
            {
                // When the key is absent, the expression is rewritten by replacing every key with
                // its full instance string before the simple code is substituted.
                if (!(sExp.Contains(pi)))
                    sExp = GetFormulaForEngine(sExp, indepProperties);

                // Codes are handed out in key enumeration order, and DependInfo records the
                // mapping so the engine's result can be translated back.
                string sPropSimpleName = GetSimpleCode(PropIndx);
                DependInfo.Add(sPropSimpleName, pi);

                sExp = sExp.Replace(pi, sPropSimpleName);
                ++PropIndx;

            }
            bool bret = PLib.GetPropertyArgs(sPropertyName, sExp, startRanges.ToArray(), endRanges.ToArray(), ref data, ref startRange, ref endRange);
            // A null data array counts as failure even when the engine call returned true.
            if (data == null) return 1;

            //Restore back the real property name
            for (int i = 0; i < data.Length; i++)
            {
                string sIndepVar = data.GetValue(0, i).ToString();
                if (DependInfo.ContainsKey(sIndepVar))
                    data.SetValue(DependInfo[sIndepVar], 0, i);
            }

            if (bret)
                return 0;
            else
                return 1;
        }

        /// <summary>
        /// Maps a 1-based index to a bijective base-26 letter code, so engine variable names stay
        /// short: 1 gives "A", 26 gives "Z", 27 gives "AA", 28 gives "AB". An index of zero or
        /// below gives an empty string.
        /// </summary>
        private string GetSimpleCode(int PropIndx)
        {
            int dividend = PropIndx;
            string val = String.Empty;

            while (dividend > 0)
            {
                // Subtracting 1 before the modulo is what makes 26 map to "Z" rather than carrying
                // to "BA"; the next line removes that digit before dividing.
                int modulo = (dividend - 1) % 26;
                val = Convert.ToChar(65 + modulo).ToString() + val;
                dividend = (dividend - modulo) / 26;
            }
            return val;
        }

        /// <summary>
        /// Wrapper around Add Formuls Property
        /// </summary>
        /// <param name="sPropertyName">Property name</param>
        /// <param name="sPropertyGroup">Property Group</param>
        /// <param name="sExpression">Expression</param>
        /// <param name="startRange">Start Range</param>
        /// <param name="endRange">End Range</param>
        /// <param name="independentProperties">Independent Properties list</param>
        /// <returns>IAfamProperty object</returns>
        public IAfamProperty CreateFormulaProperty(IAfamPropertyList propList, string sPropertyName, string sPropertyGroup, string sExpression, double startRange, double endRange, Dictionary<string, IAfamPropertyInstance> independentProperties, AfamValueType ParameterType, string ParameterName, object parameterValue)
        {
            IAfamProperty propertyInst = null;
            IAfamProperty formulaProperty = propList.Find(sPropertyName);
            if (formulaProperty != null)
            {
                //Remove the old one first.
                propList.RemoveProperty(formulaProperty);
                
            }

            List<string> IndepPropInstList = new List<string>();

            String sExp = sExpression;
            
            foreach (var item in independentProperties)
            {
                string key = item.Key;
                IAfamPropertyInstance propertyInstance = item.Value;
                // Instances without a property name are skipped; their key stays unexpanded in the
                // stored expression and is absent from the instance list.
                if (String.IsNullOrEmpty(propertyInstance.Property.Name))
                    continue;

                String propStr = GetStringFromProperty(key, propertyInstance);
                IndepPropInstList.Add(propStr);
                sExp = sExp.Replace(key, propStr);


            }//End of for loop:

            // Both the user-facing expression and the expanded one are stored.
            propertyInst = propList.CreateFormulaProperty(sPropertyName, sPropertyGroup, sExpression, sExp, IndepPropInstList);
            return propertyInst;
        }// End of CreateFormulaProperty(IndepProps):

        private string GetFormulaForEngine(string sExpression, Dictionary<string, IAfamPropertyInstance> independentProperties)
        {
            String sExp = sExpression;

            foreach (var item in independentProperties)
            {
                string key = item.Key;
                IAfamPropertyInstance propertyInstance = item.Value;
                if (String.IsNullOrEmpty(propertyInstance.Property.Name))
                    continue;

                String propStr = GetStringFromProperty(key, propertyInstance);

                sExp = sExp.Replace(key, propStr);


            }//End of for loop:

            return sExp;
        }
        /// <summary>
        /// Wrapper to update property formula
        /// </summary>
        /// <param name="sPropertyName">Property Name</param>
        /// <param name="sExpression">Property Expression</param>
        /// <param name="startRange">Start Range</param>
        /// <param name="endRange">End Range</param>
        /// <param name="independentProperties">Independent Properties</param>
        public void UpdatePropertyFormula(string sPropertyName, string sExpression, List<double> startRanges, List<double> endRanges,
            List<IAfamProperty> independentProperties, AfamValueType ParameterType, string ParameterName, object parameterValue)
        {


        }

        /// <summary>
        /// Creates a Property Method Object.
        /// </summary>
        /// <param name="sPropertyName">Property Name</param>
        /// <param name="sMethodName">Method Name</param>
        /// <param name="sExpression">Expression</param>
        /// <param name="independentProperties">Independent Properties</param>
        /// <returns>Success [True] / Failure [False]</returns>
        public bool AddPropertyMethod(IAfamPropertyList propList, string sPropertyName, string sMethodName, string sExpression, double startRange, double endRange, Dictionary<string, IAfamPropertyInstance> independentProperties, AfamValueType ParameterType, string ParameterName, object parameterValue)
        {
            bool retVal = false;
            IAfamProperty property = propList.Find(sPropertyName);
            if (property == null)
                return false;
            // Formula methods are only added to properties in the "Index" group.
            if (property.GroupName != "Index")
                return false;


        List<string> IndepPropInstList = new List<string>();

            String sExp = sExpression;
            
            foreach (var item in independentProperties)
            {
                string key = item.Key;
                IAfamPropertyInstance propertyInstance = item.Value;
                if (String.IsNullOrEmpty(propertyInstance.Property.Name))
                    continue;

                String propStr = GetStringFromProperty(key, propertyInstance);
                IndepPropInstList.Add(propStr);
                sExp = sExp.Replace(key, propStr);

            }//End of for loop:

            // Saving is re-enabled only for this change, and the caller's SuspendSave setting is
            // restored afterwards.
            bool bHold = propList.SuspendSave;
            propList.SuspendSave = false;
            retVal = property.AddFormulaMethod(sMethodName, sExpression, sExp, IndepPropInstList);
            propList.SuspendSave = bHold;

            return retVal;
        }

        /// <summary>
        /// Removes specified property method from the property specified.
        /// </summary>
        /// <param name="sPropertyName">Property Name</param>
        /// <param name="sMethodName">Method Name</param>
        /// <returns>Success [True] / Failure [False]</returns>
        public bool RemovePropertyMethod(IAfamPropertyList propList, string sPropertyName, string sMethodName)
        {
            bool retVal = false;
            IAfamProperty property = propList.Find(sPropertyName);
            if (property == null)
                return false;

            // As with adding, only "Index" group properties can have methods removed.
            if (property.GroupName != "Index")
                return false;

            bool bHold = propList.SuspendSave;
            propList.SuspendSave = false;
            retVal = property.RemoveFormulaMethod(sMethodName);
            propList.SuspendSave = bHold;

            return retVal;
        }//End of fn RemovePropertyMethod(sPropName, sMethodName):

        /// <summary>
        /// Calculating property value, based on the dependent properties.
        /// </summary>
        /// <param name="sPropertyName">Calculation Property Name</param>
        /// <param name="sExpression">Property Expression</param>
        /// <param name="IndepPropVals">Depedent properties and their values</param>
        /// <returns>Calculated Property value</returns>
        public void GetFormulaPropertyValue(string sPropertyName, string sExpression, Dictionary<string, double> IndepPropVals, ref double retVals)
        {

            // With no independent values, retVals is left unchanged.
            if (!(IndepPropVals.Count() > 0)) return;

            //We need to convert the dependent property names to simple char codes since the 
            //engine chokes on the long property names
            string sExp = sExpression;

            int PropIndx = 1;
            // Codes follow key enumeration order, and vals below is taken in the same order, so
            // code "A" pairs with the first value.
            foreach (string sPropName in IndepPropVals.Keys)
            {
                string sPropSimpleName = GetSimpleCode(PropIndx);
                sExp = sExp.Replace(sPropName, sPropSimpleName);
                ++PropIndx;
            }

            double[] vals = IndepPropVals.Values.ToArray();
            PLib.GetPropertyValue(sPropertyName, sExp, vals, ref retVals);

        }

        /// <summary>
        /// Method is for constructing the property instance string used for dependent props.
        /// </summary>
        /// <param name="propertyInstance">IAfamPropertyInstance instance object</param>
        /// <returns>String of "Property name:Unit:Value Type:Value:Method:Method Parameters:Cut string"</returns>
        private string GetStringFromProperty(string propKey, IAfamPropertyInstance propertyInstance)
        {
            string sprop = propertyInstance.Property.Name;
            // Empty fields are a single space rather than an empty string, which keeps each
            // colon-separated slot non-empty.
            String sUnit = " ";
            if (propertyInstance.UnitValue != null)
                sUnit = propertyInstance.UnitValue.Name;
            String sParamType = " ";
            String sParamValue = " ";
            if (propertyInstance.Parameter != null)
            {
                // Numeric and Other parameters are written in SI form; parameter types other than
                // Double, Other and String leave type and value blank.
                if (propertyInstance.Parameter.VType == AfamValueType.Double ||
                    propertyInstance.Parameter.VType == AfamValueType.Other)
                {
                    sParamType = propertyInstance.Parameter.VType.ToString();
                    sParamValue = propertyInstance.Parameter.ValueStringSI;
                }
                else if (propertyInstance.Parameter.VType == AfamValueType.String)
                {
                    sParamType = propertyInstance.Parameter.VType.ToString();
                    sParamValue = propertyInstance.Parameter.StringValue;
                }
            }

            String sMethod = " ";
            if (propertyInstance.Method != null)
                sMethod = propertyInstance.Method;

            // The default keeps the cut part at three colon-separated fields, so every instance
            // string has the same field count whether or not the key carries a cut.
            string sMethodP = " : : ";
            // Matches a cut string of start (number or IBP), end (number or FBP) and one word
            // character, e.g. key "Density 10.5:FBP:C" yields "10.5:FBP:C". Only the first match
            // is used.
            const string sPatttern = @"(-?[0-9]+\.?[0-9]*|IBP):(-?[0-9]+\.?[0-9]*|FBP):\w";
            Match m = Regex.Match(propKey, sPatttern);
            if (m.Success)
                sMethodP = m.Value;

            return ConstructFormulaString(sprop, sUnit, sParamType, sParamValue, sMethod, sMethodP);
        }

        /// <summary>
        /// Constructs formula property string for the independent property.
        /// </summary>
        /// <param name="propName">Formula Property Name</param>
        /// <param name="unit">Unit of property</param>
        /// <param name="paramType">Parameter Type</param>
        /// <param name="paramValue">Parameter Value</param>
        /// <param name="method">Method Name</param>
        /// <param name="cutInfo">Cut Point Info</param>
        /// <returns>Constructed String in Format of "Property name:Unit:Value Type:Value:Method:Method Parameters:Cut string"</returns>
        private string ConstructFormulaString(string propName, string unit, string paramType, string paramValue, string method, string cutInfo)
        {
            string propStr = propName + ":" + unit + ":" + paramType + ":" + paramValue + ":" + method + ":" + cutInfo;
            return propStr;
        }
    }//End of class AfamPropertyFormula
}//End of file

/*
 * Bridges an external host simulator and the assay case model. Public methods take fluid package
 * XML, assay XML or CSV text, and maps of display units. They apply these to the current case,
 * which is resolved from the Unity container on each call, and report results by publishing events
 * through the event aggregator. Package creation and update parse the XML with HYSYSComoponentMap
 * and add each listed component, either as a hypothetical boiling-range cut or as a pure component
 * matched by label, CAS number or name. They then set the package's IsValid flag and the case
 * default package. Assay creation paths parse the input, attach a fluid package, characterize, add
 * a view model to the case tree and publish a Create change, while the unit methods reuse the
 * current or an existing unit set, or build a customized one, before announcing the switch.
 */
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure.DataType;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.Utility;
using System.Windows.Input;
using System.Windows;
using System.Xml;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// Holds no state besides the two injected services. Every operation resolves the document,
    /// case, component list, property list, unit table or view models from the container at call
    /// time, so it always works on whichever case is current at that moment.
    /// </summary>
    public class HysysPropertyTableHelper : IHysysPropertyTableHelper
    {
        #region constructor and destructor
        /// <summary>
        /// Carries results, errors and change notices back to the host and the UI. Several methods
        /// read fields such as IsValid, HYSYSComponentName or ToSICoefficient from the args after
        /// Publish returns, so they depend on subscribers filling those fields during the Publish
        /// call.
        /// </summary>
        public IEventAggregator _eventAggregator;
        /// <summary>
        /// Used as a service locator on every call rather than caching resolved services, so
        /// registrations that change between calls are picked up.
        /// </summary>
        public IUnityContainer _unityContainer;
        #region constructor
        /// <summary>
        /// Only stores the two services. Nothing is resolved here, so the document, lists and unit
        /// table need not be registered yet when this object is built.
        /// </summary>
        public HysysPropertyTableHelper(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _unityContainer = container;
            _eventAggregator = eventAggregator;
        }
        #endregion
        #endregion
        //Here is the api the HYSYS-Host-Wrapper summarized from HYSYS-Adaptor
        #region fluid package operations
        #region Create Fluid Package
        /// <summary>
        /// Create a fluid package XML data existed in VALVARIA. 
        /// If there is a fluid package existed with the same name in VALVARIA, 
        /// it will not change the FP, just return its UUID; otherwise, VALVARIA will call 
        /// related other dll to get the REFSYS(kinetic) information, and make a FP from the
        /// REFSYS information. After that, Create library and build copy target library
        /// </summary>
        /// <param name="name">the fluid package name</param>
        /// <param name="xmldata">the data in XML format that can be accepted by HYSYS-Host-Wrapper</param>
        /// <returns>For invalid xml data, return Guid.Empty; otherwise, 
        /// a guid that is the fluid package uuid.</returns>
        public Guid CreateFluidPackage(string name, string xmldata)
        {
            var opt = _unityContainer.Resolve<IValvariaOptions>();//can not delete
            // The document is resolved first, but the current case is fetched only after the XML
            // has passed the structural check below.
            var curdoc = _unityContainer.Resolve<IValvariaDocument>();
            // Parsing fills map.HYSYSRequest. A missing request or FluidTransfer means the text
            // held no fluid package, and Guid.Empty is returned before the case is touched.
            HYSYSComoponentMap map = new HYSYSComoponentMap();
            map.InitializeFluidPackageComponent(xmldata);
            if (null == map.HYSYSRequest || null == map.HYSYSRequest.FluidTransfer)
            {
                return Guid.Empty;
            }
            string tempmessage = string.Empty;
            // Without a current case there is nowhere to put the package, so Guid.Empty also
            // covers the no-case situation.
            var curcase = curdoc.GetCurrentCase();
            if(null == curcase)
            {
                return Guid.Empty;
            }
            //make sure name is not same as other fp name.
            IValvariaAssayRefsys existedFP = curcase.FluidPackages.FirstOrDefault(f => string.Equals(f.FluidPackageName, name));
            // Names are compared ordinally and case-sensitively. On a hit the existing package's
            // uuid is returned and the new XML is ignored entirely, so calling create again with
            // an existing name cannot change that package's components.
            if(null != existedFP)
            {
                return existedFP.uuid;
            }
            // The package is created on the case before any component is known. From here on, even
            // a package that later fails mapping stays in the case.
            IValvariaAssayRefsys fp = curcase.CreateFluidPackage(name);
            // If the case had no default, the first package in the list (which may be the one just
            // created) becomes the default at once. The validity checks further down may replace
            // it.
            if (String.IsNullOrEmpty(curcase.DefaultRefsysFP) &&
                curcase.FluidPackages.Count > 0)
            {
                curcase.DefaultRefsysFP = curcase.FluidPackages[0].FluidPackageName;
            }
            if (null == fp)
            {
                return Guid.Empty;
            }
            //add components to this fluid package
            if (null != map.HYSYSRequest.FluidTransfer.Components && map.HYSYSRequest.FluidTransfer.Components.Count() > 0)
            {
                // index counts only components that carry a label. On this create path bUpdate is
                // false, so the components are appended and index is only passed along.
                int index = 0;
                foreach (var cp in map.HYSYSRequest.FluidTransfer.Components)
                {
                    // Components without a label are skipped and do not advance index.
                    if (null != cp.Lable)
                    {
                        // A non-empty return is the label of a pure component that could not be
                        // mapped or created. Hypothetical cuts always return empty, even when they
                        // are dropped.
                        string message = AddHYSYSComponentToEngine(cp, fp, index, false);
                        if (!String.IsNullOrEmpty(message))
                        {
                            // Failed labels are collected one per line, so one error message lists
                            // every unmapped label. For example, failures for X and Y give the
                            // text "X\nY\n".
                            tempmessage += message + "\n";
                        }
                        index++;
                    }
                }
            }
            //if the input fluid package xml data is not valid, we create a invalid fp
            if (!string.IsNullOrEmpty(tempmessage))
            {
                // The error text is the localized invalid-package header, formatted with the
                // package name, followed by the collected labels. The package stays in the case
                // flagged invalid, and its uuid is still returned so the host can refer to it
                // later.
                VALVARIAPublishMessageToHYSYSEventArgs e = new VALVARIAPublishMessageToHYSYSEventArgs(curcase.uuid, "" + string.Format(VALVARIABasicScreensResource.MessageInvalidFP, fp.FluidPackageName) + "\n" + tempmessage, 1, AMToHYSYSMessageType.Error_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e);
                fp.IsValid = false;
                return fp.uuid;
            }
            else//use the result data to validate this fp
            {
                //make sure whether this fp can be used.
               VALVARIAConfirmFluidPackageIsValidEventArgs evargs = new VALVARIAConfirmFluidPackageIsValidEventArgs(fp.uuid, fp.FluidPackageName);
               // Validity is decided by whichever subscriber handles the confirm event. IsValid is
               // read back from the args after Publish, so the package flag reflects what a
               // handler set, or the args' initial value if no handler set it.
               _eventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Publish(evargs);
               fp.IsValid = evargs.IsValid;
               //if needed, change the default fp in this case.
               if (fp.IsValid)
               {
                   // An empty default is filled with this package as soon as the package is
                   // confirmed valid.
                   if (string.IsNullOrEmpty(curcase.DefaultRefsysFP))
                   {
                       curcase.DefaultRefsysFP = fp.FluidPackageName;
                   }
                   else
                   {
                       // When a default already exists, it is looked up by name, and the new
                       // package replaces it only when that default is flagged invalid. A valid
                       // default is kept.
                       var defaultfp = curcase.FindFluidPackage(curcase.DefaultRefsysFP);
                       if (!defaultfp.IsValid)
                       {
                           curcase.DefaultRefsysFP = fp.FluidPackageName;
                       }
                   }
               }

               // The AddPackage notice goes out only for valid packages. A package created without
               // errors but not confirmed valid is added without any notice.
               if(fp.IsValid)
               {
                  AFAMHYSYSFluidPackageEventArgs e = new AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType.AddPackage, fp.uuid, this, string.Empty, fp.FluidPackageName);
                  // Tags the notice with the owning case so subscribers can ignore events from
                  // other cases.
                  e.CaseId = curcase == null ? Guid.Empty : curcase.uuid;
                  _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Publish(e);
               }
                return fp.uuid;
            }
        }
        #region help function
        /// <summary>
        /// Treats a package as usable only when its component list holds at least three
        /// hypothetical components. For example, two hypos plus any number of pure components gives
        /// false. UpdateFluidPackage uses this instead of the confirm event to set IsValid.
        /// </summary>
        private bool FPWithSufficientHypos(IValvariaAssayRefsys fp)
        {
            List<IRefsysComponent> hypos = fp.Complist.FindAll(p => p.IsHypo);
            if (null == hypos)
            {
                return false;
            }
            return (hypos.Count >= 3);
        }
        #endregion
        #region help function about converting hysys to CC fluid package
        /// <summary>
        /// Sometimes, the HYSYS component can not be found in VALVARIA, because the REFSYS doesn't cover the much
        /// information about this component. There are 2 solutions;
        /// 1. publish an event, and send the component information back to HYSYS.
        /// 2. change the mapping table saved in VALVARIA. Very troublesome.
        /// We use the 1st solution.
        /// </summary>
        /// <param name="HYSYSCompData"></param>
        /// <param name="fpName"></param>
        /// <returns></returns>
        private IValvariaComponent FindMappedAMComponent(VALVARIAComponentFormat HYSYSCompData, string fpName)
        {
            // Lookup order is exact label against HysysDisplayName, then CAS number, then the name
            // and alias search, then a user-defined component supplied through an event. The first
            // hit wins.
            var compList = _unityContainer.Resolve<IValvariaComponentList>();
            if (null == compList)
            {
                return null;
            }
            //FIRST SHOT
            var comp = compList.Components.FirstOrDefault(p => string.Equals(HYSYSCompData.Lable, p.HysysDisplayName));
            //SECOND SHOT BY CAS number
            if (null == comp && !string.IsNullOrEmpty(HYSYSCompData.CASN))
            {
                comp = FindAMPureComponentByCASN(HYSYSCompData.CASN);
                // When the CAS number finds a component that has no host name recorded yet, the
                // label is stored on it, so the next call finds it in the first lookup.
                if (null != comp && string.IsNullOrEmpty(comp.HysysDisplayName))
                {
                    comp.HysysDisplayName = HYSYSCompData.Lable;
                }
            }
            //THIRD SHOT BY name
            if (null == comp)
            {
                // The name search compares against Name, DisplayName and aliases. Only an existing
                // HysysDisplayName is left unchanged afterwards.
                comp = GetVALVARIAComponentByCompDisplayName(HYSYSCompData.Lable);
                if (null != comp && string.IsNullOrEmpty(comp.HysysDisplayName))
                {
                    comp.HysysDisplayName = HYSYSCompData.Lable;
                }
            }
            if (null == comp)//User defined component
            {
                try
                {
                    // Subscribers fill the component name, CAS number, formula and a properties
                    // XML string on the args. Those values then create a new component with the
                    // "User" tag in the global list.
                    VALVARIACustomizeComponentEventArgs e = new VALVARIACustomizeComponentEventArgs(HYSYSCompData.CASN, fpName, HYSYSCompData.Lable);
                    _eventAggregator.GetEvent<VALVARIACustomizeComponentEvent>().Publish(e);
                    var curcase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();
                    comp = compList.AddComponent(e.HYSYSComponentName,e.CASNumber,e.Formula,"User");
                    // Applies the returned property XML. StdDeviation is then fixed at 0.5 for
                    // every user-defined component created here.
                    SetCustomizedComponentPropertyValues(comp, e.PropertiesXMLString);
                    comp.StdDeviation = 0.5;
                }
                catch(Exception)
                {
                }
                // comp is non-null only if AddComponent returned before an exception. A failure
                // later, while applying properties, leaves the new component in the list, and it
                // still gets the host label here.
                if (null != comp)
                {
                    comp.HysysDisplayName = HYSYSCompData.Lable;
                }
            }
            return comp;
        }
        /// <summary>
        /// Reads XML shaped as a Component root with Property children carrying Label and Value
        /// attributes, and writes each recognized value into the component. Unrecognized labels are
        /// ignored.
        /// </summary>
        private void SetCustomizedComponentPropertyValues(IValvariaComponent Component, string propertiesData)
        {
            if (null == Component)
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            // A null XmlResolver keeps external references in the text from being resolved while
            // loading.
            document.XmlResolver = null;
            // LoadXml throws on malformed text. The only caller runs this inside a try block, so a
            // throw ends property setting for this component.
            document.LoadXml(propertiesData);
            // A relative path from the document node: only Property elements directly under a root
            // named Component are returned, and any other root gives an empty list.
            XmlNodeList propertyNodeList = document.SelectNodes("Component/Property");
            if (null == propertyNodeList)
            {
                return;
            }
            // Numbers are parsed with en-US rules, so a dot decimal separator works on any machine
            // locale. For example, "350.5" reads as 350.5 even where the system uses comma
            // decimals.
            var CultureENUS = new CultureInfo("en-US");
            foreach (XmlNode propertyNode in propertyNodeList)
            {
                // Each Property element must carry Label and Value attributes. A missing attribute
                // makes the indexer return null and throws, which stops processing of the
                // remaining properties.
                string propName = propertyNode.Attributes["Label"].Value;
                if (!string.IsNullOrEmpty(propName))
                {
                    double value;
                    // Formula is taken as text, not parsed as a number. An empty Value leaves the
                    // component's existing formula.
                    if (string.Equals(propName, "Formula"))
                    {
                        string formula = propertyNode.Attributes["Value"].Value;
                        if (!string.IsNullOrEmpty(formula))
                        {
                            Component.Formula = formula;
                        }
                    }
                    else
                    {
                        value = double.NaN;
                        //temperature property is different.
                        if (double.TryParse(propertyNode.Attributes["Value"].Value, NumberStyles.Float, CultureENUS, out value) && Math.Abs(value - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL)
                        {
                            // The centroid boiling temperature arrives in kelvin and is shifted by
                            // 273.15 before being stored. For example, 373.15 is stored as 100.
                            if (string.Equals("CentroidBoilTemp", propName))
                            {
                                Component.BoilingPoint.ValueSI = value - 273.15;
                            }
                            else//except temperature property
                            {
                                // Labels that GetAMProperty does not know return null and are
                                // skipped without any message.
                                IValvariaProperty amProp = GetAMProperty(propName);
                                if (null != amProp)
                                {
                                    IValvariaPropertyValue propValue = Component.GetProperty(amProp);
                                    // Dimensionless properties take the number as given. The
                                    // Temperature dimension gets the same 273.15 shift. Any other
                                    // dimension is read in the unit that GetHYSYSInternalUnitValue
                                    // reports for that dimension and property name.
                                    if (string.IsNullOrEmpty(amProp.UnitDimensionName))
                                    {
                                        propValue.ValueSI = value;
                                    }
                                    else if (amProp.UnitDimensionName == "Temperature")
                                    {
                                        propValue.ValueSI = value - 273.15;
                                    }
                                    else
                                    {
                                        propValue.SetValueInUnits(value, GetHYSYSInternalUnitValue(amProp.UnitDimensionName, amProp.Name));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps an incoming property label to a property-list name. Almost every label maps to
        /// itself, with three renames: "Molecular Weight" to MolecularWeight, "Standard Liquid
        /// Density" to StdLiquidDensity and "Acidity" to TotalAcidNumber.
        /// </summary>
        private IValvariaProperty GetAMProperty(string propName)
        {
            // Resolved on every call. The switch only picks the name handed to Find, and its
            // result is returned as is.
            var propertyTable = _unityContainer.Resolve<IValvariaPropertyList>();
            IValvariaProperty amProp = null;
            switch (propName)
            {
                case "Molecular Weight":
                    amProp = propertyTable.Find("MolecularWeight");
                    break;
                case "Standard Liquid Density":
                    amProp = propertyTable.Find("StdLiquidDensity");
                    break;
                case "MONClear":
                    amProp = propertyTable.Find("MONClear");
                    break;
                case "RONClear":
                    amProp = propertyTable.Find("RONClear");
                    break;
                case "MONLeaded":
                    amProp = propertyTable.Find("MONLeaded");
                    break;
                case "RONLeaded":
                    amProp = propertyTable.Find("RONLeaded");
                    break;
                case "CetaneNumber":
                    amProp = propertyTable.Find("CetaneNumber");
                    break;
                case "SmokePt":
                    amProp = propertyTable.Find("SmokePt");
                    break;
                case "LuminometerNumber":
                    amProp = propertyTable.Find("LuminometerNumber");
                    break;
                // Acidity is the one short label whose lookup name differs: it is found as
                // TotalAcidNumber.
                case "Acidity":
                    amProp = propertyTable.Find("TotalAcidNumber");
                    break;
                case "AnilinePoint":
                    amProp = propertyTable.Find("AnilinePoint");
                    break;
                case "WaxContent":
                    amProp = propertyTable.Find("WaxContent");
                    break;
                case "C5Mass":
                    amProp = propertyTable.Find("C5Mass");
                    break;
                case "C5Vol":
                    amProp = propertyTable.Find("C5Vol");
                    break;
                case "AsphalteneByWt":
                    amProp = propertyTable.Find("AsphalteneByWt");
                    break;
                case "BasicNitrogenByWt":
                    amProp = propertyTable.Find("BasicNitrogenByWt");
                    break;
                case "ConradsonCarbonByWt":
                    amProp = propertyTable.Find("ConradsonCarbonByWt");
                    break;
                case "CopperByWt":
                    amProp = propertyTable.Find("CopperByWt");
                    break;
                case "NickelByWt":
                    amProp = propertyTable.Find("NickelByWt");
                    break;
                case "NitrogenByWt":
                    amProp = propertyTable.Find("NitrogenByWt");
                    break;
                case "SulfurByWt":
                    amProp = propertyTable.Find("SulfurByWt");
                    break;
                case "MercaptanSulfurByWt":
                    amProp = propertyTable.Find("MercaptanSulfurByWt");
                    break;
                case "SodiumByWt":
                    amProp = propertyTable.Find("SodiumByWt");
                    break;
                case "VanadiumByWt":
                    amProp = propertyTable.Find("VanadiumByWt");
                    break;
                case "IronByWt":
                    amProp = propertyTable.Find("IronByWt");
                    break;
                case "nC7ByWt":
                    amProp = propertyTable.Find("nC7ByWt");
                    break;
                case "FreezePoint":
                    amProp = propertyTable.Find("FreezePoint");
                    break;
                case "CloudPoint":
                    amProp = propertyTable.Find("CloudPoint");
                    break;
                case "FlashPoint":
                    amProp = propertyTable.Find("FlashPoint");
                    break;
                case "RVP":
                    amProp = propertyTable.Find("RVP");
                    break;
                case "TVP":
                    amProp = propertyTable.Find("TVP");
                    break;
                case "AromByVol":
                    amProp = propertyTable.Find("AromByVol");
                    break;
                case "AromByWt":
                    amProp = propertyTable.Find("AromByWt");
                    break;
                case "NaphthenesByVol":
                    amProp = propertyTable.Find("NaphthenesByVol");
                    break;
                case "NaphthenesByWt":
                    amProp = propertyTable.Find("NaphthenesByWt");
                    break;
                case "ParaffinsByVol":
                    amProp = propertyTable.Find("ParaffinsByVol");
                    break;
                case "ParaffinsByWt":
                    amProp = propertyTable.Find("ParaffinsByWt");
                    break;
                case "nParaffinsByVol":
                    amProp = propertyTable.Find("nParaffinsByVol");
                    break;
                case "nParaffinsByWt":
                    amProp = propertyTable.Find("nParaffinsByWt");
                    break;
                case "isoParaffinsByVol":
                    amProp = propertyTable.Find("isoParaffinsByVol");
                    break;
                case "isoParaffinsByWt":
                    amProp = propertyTable.Find("isoParaffinsByWt");
                    break;
                case "OlefinsByVol":
                    amProp = propertyTable.Find("OlefinsByVol");
                    break;
                case "OlefinsByWt":
                    amProp = propertyTable.Find("OlefinsByWt");
                    break;
                case "HydrogenByWt":
                    amProp = propertyTable.Find("HydrogenByWt");
                    break;
                case "CtoHRatioByWt":
                    amProp = propertyTable.Find("CtoHRatioByWt");
                    break;
                case "ThetaA":
                    amProp = propertyTable.Find("ThetaA");
                    break;
                case "ThetaB":
                    amProp = propertyTable.Find("ThetaB");
                    break;
                case "CriticalTemperature":
                    amProp = propertyTable.Find("CriticalTemperature");
                    break;
                case "CriticalPressure":
                    amProp = propertyTable.Find("CriticalPressure");
                    break;
                case "CriticalVolume":
                    amProp = propertyTable.Find("CriticalVolume");
                    break;
                case "CharacteristicVolume":
                    amProp = propertyTable.Find("CharacteristicVolume");
                    break;
                case "OmegaSRK":
                    amProp = propertyTable.Find("OmegaSRK");
                    break;
                case "Accentricity":
                    amProp = propertyTable.Find("Accentricity");
                    break;
                case "RefractIdx":
                    amProp = propertyTable.Find("RefractIdx");
                    break;
                case "CetaneIndex":
                    amProp = propertyTable.Find("CetaneIndex");
                    break;
                // Any label not listed yields null, including Formula and CentroidBoilTemp, which
                // the caller handles before reaching here.
                default:
                    amProp = null;
                    break;
            }
            return amProp;
        }
        /// <summary>
        /// Asks HYSYSPropertyTableData for the unit name the host uses internally for this
        /// dimension and property, then resolves that name in the unit table. An empty name gives
        /// null.
        /// </summary>
        private IValvariaUnitValue GetHYSYSInternalUnitValue(string dimensionName, string propName)
        {
            string strSIUnits = HYSYSPropertyTableData.GetHYSYSInternalUnitValue(dimensionName, propName);
            if (string.IsNullOrEmpty(strSIUnits))
            {
                return null;
            }
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            // FindDimension is dereferenced directly, so dimensionName must be a dimension present
            // in the unit table.
            return unitTable.FindDimension(dimensionName).FindValue(strSIUnits);
        }
        /// <summary>
        /// Get the user set NBP in C unit
        /// </summary>
        private double getPureComponentNBPInCUnit(IValvariaComponent valvariaComp)
        {
            // Converts the component's boiling point to degrees C, which is the value both add and
            // update paths store as IBP and FBP of a pure component.
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue uv = unitTable.FindDimension("Temperature").FindValue("C");
            double nbp = valvariaComp.BoilingPoint.GetValueInUnits(uv);
            return nbp;
        }
        /// <summary>
        /// Get the component which is already existed in VALVARIA component list.
        /// </summary>
        /// <param name="CompDisplayName"></param>
        /// <returns></returns>
        public IValvariaComponent GetVALVARIAComponentByCompDisplayName(string CompDisplayName)
        {
            // Linear scan of the global component list. For each component it tries Name, then
            // DisplayName, then each alias, and returns the first component that matches any of
            // them.
            var componentList = _unityContainer.Resolve<IValvariaComponentList>();
            if (null == componentList)
            {
                return null;
            }
            // A null or empty name matches nothing.
            if (string.IsNullOrEmpty(CompDisplayName))
            {
                return null;
            }
            foreach (IValvariaComponent component in componentList.Components)
            {
                // Only the input is upper-cased and trimmed, so this test succeeds only when the
                // stored Name is already in that form. For example, input " benzene " matches Name
                // "BENZENE" but not "Benzene"; the DisplayName and alias tests below still catch
                // the latter.
                if (string.Equals(component.Name, CompDisplayName.ToUpperInvariant().Trim()))
                {
                    return component;
                }
                // DisplayName and aliases are normalized on both sides, so these comparisons
                // ignore case and surrounding whitespace.
                if (!string.IsNullOrEmpty(component.DisplayName) && string.Equals(component.DisplayName.ToUpperInvariant().Trim(), CompDisplayName.ToUpperInvariant().Trim()))
                {
                    return component;
                }
                // An exception while reading one component's aliases is swallowed, and the scan
                // moves on to the next component instead of failing the lookup.
                try
                {
                    if (null != component.Aliases && component.Aliases.Count() > 0)
                    {
                        foreach (var alianame in component.Aliases)
                        {
                            if (!string.IsNullOrEmpty(alianame) && string.Equals(alianame.ToUpperInvariant().Trim(), CompDisplayName.ToUpperInvariant().Trim()))
                            {
                                return component;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        private IValvariaComponent FindAMPureComponentByCASN(string CASN)
        {
            // Exact, ordinal comparison of CAS number strings. The first match in list order wins,
            // and null is returned if none matches.
            var compList = _unityContainer.Resolve<IValvariaComponentList>();
            if (null == compList)
            {
                return null;
            }
            return compList.Components.FirstOrDefault(p => string.Equals(p.CASNumber, CASN));
        }
        /// <summary>
        /// FPComp: 1. ibp - fbp <=0 return error equals to no ibp/fbp input
        ///         2. ibp >-273.15 meaning in hysys we still can have ibp, just not show in the hypo manager, so set it to 0-273.15
        ///         3. fbp <-273.15 the component is skipped
        ///         4. Most of times, user input TBP as IBP - FBP, for 0/-12345 when constructing inside, will take
        ///            cumvalue as the wt%, not this property, should be fine.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="fp"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private string AddHYSYSComponentToEngine(VALVARIAComponentFormat format, IValvariaAssayRefsys fp, int index, bool bUpdate)
        {
            // The Hypo tag decides the path. Hypothetical cuts are stored by boiling range with an
            // empty engine name, and everything else goes through AddPureComponent and the library
            // mapping.
            bool IsHypoComp = isHypoComponent(format.Hypo);
            string message = string.Empty;
            if (IsHypoComp)
            {
                double ibp, fbp;
                    // Both Start and End must parse, either as a number or as one of the IBP, C5
                    // or FBP keywords. If either fails, the cut is not added and no message is
                    // returned.
                    if (getPropertyValueFromsValue(format.Start, out ibp) &&
                        getPropertyValueFromsValue(format.End, out fbp))
                    {
                        // A start value below -273.15 is not a usable temperature, so it is
                        // replaced with the predefined IBP value before the cut is added.
                        if(ibp < -273.15)
                        {
                            ibp = VALVARIAPreDefineValue.IBP;//CC hysys will take cumvalue
                        }
                        if(fbp< -273.15)
                        {
                            // An empty return means the caller does not count this as a failure,
                            // even though no component was added.
                            return string.Empty;
                        }
                        // On create the cut is appended. On update it is inserted at index, so the
                        // package order follows the incoming list.
                        if (!bUpdate)
                        {
                            var comp = fp.AddComponent(string.Empty, ibp, fbp, format.Lable, IsHypoComp);
                        }
                        else
                        {
                            fp.AddComponentAt(index,string.Empty, ibp, fbp, format.Lable, IsHypoComp);
                        }
                    }
            }
            else
            {
                // Pure components return their label when no mapping exists, and callers collect
                // that label as an error.
                message = AddPureComponent(format, fp, index, bUpdate);
            }
            return message;
        }

        /// <summary>
        /// Only the tag "Y" marks a hypothetical, ignoring case and surrounding whitespace. For
        /// example, " y " counts as a hypothetical, while null, empty or "N" means pure.
        /// </summary>
        private bool isHypoComponent(string hypoTag)
        {
            if(!string.IsNullOrEmpty(hypoTag) && string.Equals(hypoTag.ToUpperInvariant().Trim(),"Y"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps the label to a library component, then stores it with its normal boiling point in C
        /// as both start and end. For example, a component boiling at 80.1 C gets IBP = FBP = 80.1.
        /// </summary>
        private string AddPureComponent(VALVARIAComponentFormat format, IValvariaAssayRefsys fp, int index, bool bUpdate)
        {
            IValvariaComponent comp = FindMappedAMComponent(format, fp.FluidPackageName);
            if (null == comp)
            {
                // Returning the label signals a mapping failure to the callers, which add it to
                // the invalid-package message.
                return format.Lable;
            }
            double nbp = getPureComponentNBPInCUnit(comp);
            if (!bUpdate)
            {
                // The engine name is the library component's Name, while the package label stays
                // as the host sent it.
                var refcomp = fp.AddComponent(comp.Name, nbp, nbp, format.Lable, false);
            }
            else
            {
                fp.AddComponentAt(index, comp.Name, nbp, nbp, format.Lable, false);
            }
            return string.Empty;
        }
        #endregion
        #region help function which convert hysys fp to CC fp
        /// <summary>
        /// Parse a boiling point text; IBP, C5 and FBP map to their predefined values.
        /// </summary>
        /// <returns></returns>
        public static bool getPropertyValueFromsValue(string sValue, out double d)
        {
            // Returns false, with d left at its initial -99999, for null, empty or unparseable
            // text. Keywords are matched after upper-casing and trimming, so "ibp" and " FBP "
            // both work.
            bool bCanUse = false;
            d = -99999;
            if (string.IsNullOrEmpty(sValue))
            {
                return false;
            }
            string oriStr = sValue.ToUpperInvariant().Trim();
            switch (oriStr)
            {
                case "IBP":
                    d = VALVARIAPreDefineValue.IBP;
                    bCanUse = true;
                    break;
                case "C5":
                    d = VALVARIAPreDefineValue.C5;
                    bCanUse = true;
                    break;
                case "FBP":
                    d = VALVARIAPreDefineValue.FBP;
                    bCanUse = true;
                    break;
                default:
                    double tempD;
                    var CultureENUS = new CultureInfo("en-US");
                    // Parses the original text rather than the upper-cased copy.
                    // NumberStyles.Float allows surrounding whitespace, a sign and an exponent,
                    // but no thousands separators, so " 1.5e2 " gives 150 and "1,000" fails.
                    if (double.TryParse(sValue, NumberStyles.Float, CultureENUS, out tempD))
                    {
                        d = tempD;
                        bCanUse = true;
                    }
                    break;
            }
            return bCanUse;
        }
        #endregion
        #endregion

        #region fluid package methods
        #region Remove Fluid Package
        /// <summary>
        /// Removes the package with the given uuid, clears or reassigns the case default, recuts
        /// dependent assays and tells the host the package was deleted. An unknown id returns
        /// without doing anything.
        /// </summary>
        public void RemoveFluidPackage(Guid id, string name)
        {
            var curdoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curCase = curdoc.GetCurrentCase();
            IValvariaAssayRefsys fp = curCase.FluidPackages.FirstOrDefault(f => object.Equals(f.uuid, id));
            if (null == fp)
            {
                return;
            }
            //If the removed fp is a default fp, we should change the 
            if (string.Equals(fp.FluidPackageName, curCase.DefaultRefsysFP))
            {
                // Cleared first so the loop after removal can choose a replacement among the
                // remaining packages.
                curCase.DefaultRefsysFP = string.Empty;
            }
            #region recalculate assay if needed.
            // Dependent assays are collected by package name before removal, because after removal
            // the package no longer appears in the case list.
            List<IValvariaAssay> assayList = new List<IValvariaAssay>();
            foreach (var assay in curCase.Assays)
            {
                if (string.Equals(assay.FluidPackageName, fp.FluidPackageName))
                {
                    assayList.Add(assay);
                }
            }
            #endregion
            //1.Notify this case to remove associated units
            curCase.FluidPackages.Remove(fp);
            // The first valid remaining package becomes the default. Once a default is set the
            // condition fails, and break ends the scan.
            foreach (var refsys in curCase.FluidPackages)
            {
                if (refsys.IsValid && string.IsNullOrEmpty(curCase.DefaultRefsysFP))
                {
                    curCase.DefaultRefsysFP = refsys.FluidPackageName;
                    break;
                }
            }
            // When no valid package is left to serve as default, the host gets the
            // no-valid-package message.
            if (string.IsNullOrEmpty(curCase.DefaultRefsysFP))
            {
                VALVARIAPublishMessageToHYSYSEventArgs e = new VALVARIAPublishMessageToHYSYSEventArgs(curCase.uuid, "" + VALVARIABasicScreensResource.MessageNoValidFPExists, 2, AMToHYSYSMessageType.Message_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e);
            }
            //2. re-calculate assays.
            if (assayList.Count > 0)
            {
                // The wait cursor covers the recut, and the previous override is put back
                // afterwards. The per-assay catch keeps exceptions inside the loop, so the restore
                // is reached.
                Cursor cs = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (IValvariaAssay assay in assayList)
                {
                    try
                    {
                        // Assays with status BulkCharacterized or Characterized are skipped.
                        // Others are recut against the property table, and a failure on one assay
                        // does not stop the rest.
                        if (assay.Description.Status != ValvariaAssayStatus.BulkCharacterized && assay.Description.Status != ValvariaAssayStatus.Characterized)
                        {
                            assay.ReCutRefSYSPropertyTable();
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
                Mouse.OverrideCursor = cs;
            }
            //3. notify hysys
            AFAMHYSYSFluidPackageEventArgs eve = new AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType.DeletePackage, fp.uuid, this, fp.FluidPackageName, fp.FluidPackageName);
            eve.CaseId = curCase == null ? Guid.Empty : curCase.uuid;
            _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Publish(eve);
        }
        #endregion

        #region Update Fluid Package name in HYSYS
        /// <summary>
        /// Renames a package in place, keeps the case default pointing at it if it was the default,
        /// and publishes UpdateName with both names. An unknown id does nothing.
        /// </summary>
        public void UpdateFluidPackageName(Guid fpid, string newName)
        {
            var curdoc = _unityContainer.Resolve<IValvariaDocument>();
            var curCase = curdoc.GetCurrentCase();
            IValvariaAssayRefsys fp = curCase.FluidPackages.FirstOrDefault(f => object.Equals(f.uuid, fpid));
            if (null == fp)
            {
                return;
            }
            // The old name is kept so the default can be matched against it and so the event can
            // report it.
            string tempname = fp.FluidPackageName;
            fp.FluidPackageName = newName;
            if (string.Equals(tempname, curCase.DefaultRefsysFP))
            {
                curCase.DefaultRefsysFP = newName;
            }
            AFAMHYSYSFluidPackageEventArgs eve = new AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType.UpdateName, fp.uuid, this, tempname, fp.FluidPackageName);
            eve.CaseId = curCase == null ? Guid.Empty : curCase.uuid;
            _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Publish(eve);
        }
        #endregion

        #region Update Fluid Package
        /// <summary>
        /// Applies updated XML to an existing package. The steps are: validate, drop components no
        /// longer listed, rename, update or insert each listed component at its position, reorder,
        /// set validity and default, then refresh dependent assays and notify.
        /// </summary>
        public void UpdateFluidPackage(Guid id, string xmldata)
        {
            var curdoc = _unityContainer.Resolve<IValvariaDocument>();
            var curCase = curdoc.GetCurrentCase();
            IValvariaAssayRefsys fp = curCase.FluidPackages.FirstOrDefault(f => object.Equals(f.uuid, id));
            if (null == fp)
            {
                return;
            }
            string tempname = fp.FluidPackageName;
            HYSYSComoponentMap map = new HYSYSComoponentMap();
            map.InitializeFluidPackageComponent(xmldata);
            // Remembered because the validation helper sets IsValid to false on failure. A change
            // notice is sent only when the package was valid before, so the host learns that it
            // has just become invalid.
            bool oldValid = fp.IsValid;
            if (!isUpdateFluidPackageDataValid(fp, map, curCase.uuid))
            {
                if (oldValid)
                {
                    AFAMHYSYSFluidPackageEventArgs e = new AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType.UpdatePackage, fp.uuid, this, tempname, fp.FluidPackageName);
                    e.CaseId = curCase == null ? Guid.Empty : curCase.uuid;
                    _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Publish(e);
                }
                return;
            }
            //remove removed compoennts from the existed fp object.
            removeComponentsInFluidPackage(fp, map);
            // The package takes its name from the XML, which validation has required to be
            // non-empty. The case default follows the rename so it stays attached to this package.
            fp.FluidPackageName = map.HYSYSRequest.FluidTransfer.Name;
            if (string.Equals(tempname, curCase.DefaultRefsysFP))
            {
                curCase.DefaultRefsysFP = fp.FluidPackageName;
            }
            string tempmessage = string.Empty;
            // index is the position in the incoming component list and advances for every entry,
            // so inserts land at the position the host gave.
            int index = 0;
            foreach (var cp in map.HYSYSRequest.FluidTransfer.Components)
            {
                string message = string.Empty;
                // A package emptied by the removal step has nothing to match against, so every
                // listed component is inserted.
                if (fp.Complist == null || fp.Complist.Count == 0)
                {
                    message = AddHYSYSComponentToEngine(cp, fp, index, true);
                }
                else
                {
                    // Existing components are matched by label against RefsysName,
                    // case-sensitively. A match is updated in place; otherwise a new component is
                    // inserted at index.
                    IRefsysComponent comp = fp.Complist.FirstOrDefault(p => string.Equals(cp.Lable, p.RefsysName));
                    if (null == comp)//add component.
                    {
                        message = AddHYSYSComponentToEngine(cp, fp, index, true);
                    }
                    else
                    {
                        message = UpdateComponentStoredInFluidPackage(cp, comp, index, fp.FluidPackageName);
                    }
                }
                index++;
                if (!string.IsNullOrEmpty(message))
                {
                    tempmessage += message + "\n";
                }
            }
            //Make sure component order in fp object is identical with HYSYS user set.
            MatchComponentOrder(fp, map.HYSYSRequest.FluidTransfer.Components);
            //if the input fluid package xml data is not valid, we create a invalid fp
            if (!string.IsNullOrEmpty(tempmessage))
            {
                // Any unmapped label makes the package invalid and sends the host the package name
                // plus the failed labels. If this package was the default, the first valid package
                // in the case list takes over.
                VALVARIAPublishMessageToHYSYSEventArgs e = new VALVARIAPublishMessageToHYSYSEventArgs(curCase.uuid, "" + string.Format(VALVARIABasicScreensResource.MessageInvalidFP, fp.FluidPackageName) + "\n" + tempmessage, 1, AMToHYSYSMessageType.Error_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e);
                if (string.Equals(fp.FluidPackageName, curCase.DefaultRefsysFP))
                {
                    curCase.DefaultRefsysFP = string.Empty;
                    foreach (IValvariaAssayRefsys otherFp in curCase.FluidPackages)
                    {
                        if (otherFp.IsValid)
                        {
                            curCase.DefaultRefsysFP = otherFp.FluidPackageName;
                            break;
                        }
                    }
                }
                fp.IsValid = false;
            }
            else
            {
                // With no errors, validity here comes from the hypo count rather than the confirm
                // event used at creation. Fewer than three hypos leaves the package invalid
                // without an error message of its own.
                if (FPWithSufficientHypos(fp))
                {
                    //no problem
                    fp.IsValid = true;
                    if (string.IsNullOrEmpty(curCase.DefaultRefsysFP))
                    {
                        curCase.DefaultRefsysFP = fp.FluidPackageName;
                    }
                }
                else//no valid fp, message user
                {
                    fp.IsValid = false;
                }
            }
            // Checked after either branch, so the host hears whenever the case is left without a
            // default.
            if (string.IsNullOrEmpty(curCase.DefaultRefsysFP))
            {
                VALVARIAPublishMessageToHYSYSEventArgs e = new VALVARIAPublishMessageToHYSYSEventArgs(curCase.uuid, "" + VALVARIABasicScreensResource.MessageNoValidFPExists, 2, AMToHYSYSMessageType.Message_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e);
            }
            // Wait cursor while assays using this package receive the updated object and, when
            // eligible, recut. The per-assay catch keeps the cursor restore reachable.
            Cursor cs = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (IValvariaAssay assay in curCase.Assays)
            {
                //We must update RefsysFluidPackage for this assay
                if (string.Equals(assay.FluidPackageName, fp.FluidPackageName))
                {
                    //Update the reference.
                    assay.RefsysFluidPkg = fp;
                    try
                    {
                        if (assay.Description.Status != ValvariaAssayStatus.BulkCharacterized && assay.Description.Status != ValvariaAssayStatus.Characterized && assay.OverWriteType == -1)//-1meaning no result data imported, we auto calculate; other ways, after hitting run hysys, we need to recalculate.
                        {
                            assay.ReCutRefSYSPropertyTable();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            Mouse.OverrideCursor = cs;
            // UpdatePackage is published with the old and new names whether the package ended
            // valid or invalid.
            AFAMHYSYSFluidPackageEventArgs eve = new AFAMHYSYSFluidPackageEventArgs(HYSYSFluidPackageChangeType.UpdatePackage, fp.uuid, this, tempname, fp.FluidPackageName);
            eve.CaseId = curCase == null ? Guid.Empty : curCase.uuid;
            _eventAggregator.GetEvent<AFAMHYSYSFluidPackageEvent>().Publish(eve);
        }
        #region help function
        /// <summary>
        /// Rebuilds Complist in the incoming label order by joining labels to components on
        /// RefsysName. For example, labels [A,B,C] with components [C,A,B] become [A,B,C]. If the
        /// join count differs from the label count, as with a missing or repeated name, the list is
        /// left as it was and false is returned.
        /// </summary>
        private bool MatchComponentOrder(IValvariaAssayRefsys valvariaPackage, VALVARIAComponentFormat[] hysysMap)
        {
            var hysysLabels = new List<String>();
            for (var i = 0; i < hysysMap.Count(); i++)
                hysysLabels.Add(hysysMap[i].Lable);
            var resultSet = from hysysName in hysysLabels
                            join valvariaComp in valvariaPackage.Complist
                                on hysysName equals valvariaComp.RefsysName
                            select valvariaComp;
            var resultList = resultSet.ToList();
            if (hysysLabels.Count == resultSet.ToList().Count)
            {
                valvariaPackage.Complist = resultList;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Brings one stored component in line with its incoming description. Hypos take their
        /// range from Start and End, while pure components take it from the mapped library
        /// component's boiling point. The label is returned only when a pure component cannot be
        /// mapped.
        /// </summary>
        private string UpdateComponentStoredInFluidPackage(VALVARIAComponentFormat format, IRefsysComponent component, int index, string fpName)
        {
            bool isHypoComp = isHypoComponent(format.Hypo);
            if (isHypoComp)
            {
                // IsHypo, the boiling bounds and RefsysName are written only when they differ,
                // with bounds compared against TOL, so unchanged fields are not reassigned.
                if (isHypoComp != component.IsHypo)
                {
                    component.IsHypo = isHypoComp;
                }
                double ibp = double.NaN;
                double fbp = double.NaN;
                // An unparseable Start or End leaves that bound unchanged instead of failing the
                // component.
                if (getPropertyValueFromsValue(format.Start, out ibp) && Math.Abs(ibp - component.IBP) > VALVARIAPreDefineValue.TOL)
                {
                    component.IBP = ibp;
                }
                if (getPropertyValueFromsValue(format.End, out fbp) && Math.Abs(fbp - component.FBP) > VALVARIAPreDefineValue.TOL)
                {
                    component.FBP = fbp;
                }
                if (!string.Equals(component.RefsysName, format.Lable))
                {
                    component.RefsysName = format.Lable;
                }
                // AfamName is cleared for hypos, matching how new cuts are added with an empty
                // engine name.
                component.AfamName = string.Empty;
            }
            else
            {
                // A failed mapping returns the label before any field is touched, so the stored
                // component stays as it was.
                IValvariaComponent comp = FindMappedAMComponent(format, fpName);
                if (null == comp)
                {
                    return format.Lable;
                }
                if (isHypoComp != component.IsHypo)
                {
                    component.IsHypo = isHypoComp;
                }
                if (!string.Equals(component.RefsysName, format.Lable))
                {
                    component.RefsysName = format.Lable;
                }
                // Both bounds get the normal boiling point in C, so a pure component is kept as a
                // zero-width range.
                double nbp = this.getPureComponentNBPInCUnit(comp);
                if (Math.Abs(nbp - component.IBP) > VALVARIAPreDefineValue.TOL)
                {
                    component.IBP = nbp;
                }
                if (Math.Abs(nbp - component.FBP) > VALVARIAPreDefineValue.TOL)
                {
                    component.FBP = nbp;
                }
            }
            return string.Empty;
        }
        #region isUpdateFluidPackageDataValid
        /// <summary>
        /// Two checks, each with its own message: the XML must give at least one component, and it
        /// must carry a package name. Either failure marks the package invalid and sends the host a
        /// fixed English text.
        /// </summary>
        private bool isUpdateFluidPackageDataValid(IValvariaAssayRefsys fp, HYSYSComoponentMap map, Guid caseID)
        {
            if (null == map.HYSYSRequest || null == map.HYSYSRequest.FluidTransfer || null == map.HYSYSRequest.FluidTransfer.Components || map.HYSYSRequest.FluidTransfer.Components.Count() == 0)
            {
                fp.IsValid = false;
                VALVARIAPublishMessageToHYSYSEventArgs e1 = new VALVARIAPublishMessageToHYSYSEventArgs(caseID, "Updated fluid package xml data is invalid.", 0, AMToHYSYSMessageType.Message_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e1);
                return false;
            }
            if (string.IsNullOrEmpty(map.HYSYSRequest.FluidTransfer.Name))
            {
                fp.IsValid = false;
                VALVARIAPublishMessageToHYSYSEventArgs e1 = new VALVARIAPublishMessageToHYSYSEventArgs(caseID, "Updated fluid package xml data does not have a fluid package name.", 0, AMToHYSYSMessageType.Message_To_HYSYS);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(e1);
                return false;
            }
            return true;
        }
        #endregion
        #region remove hysys removed comps from fluid pkg
        /// <summary>
        /// WARNING REMOVE COMPONENTS IN FLUID PACKAGE
        /// ONLY WORK ON THE ENTIRE COMPONENT WHICH INSIDE THE FLUID PACAKGE IS 
        /// NOT INCLUDE IN FLUID PACKAGE WHICH PASSED BY HYSYS NOW
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="map"></param>
        private void removeComponentsInFluidPackage(IValvariaAssayRefsys fp,HYSYSComoponentMap map)
        {
            // Components to drop are gathered first and removed afterwards, because removing from
            // a List while enumerating it makes the enumerator throw.
            if (null != fp.Complist && fp.Complist.Count > 0)//count > 0 leads crashes
            {
                var compNeedRemoveList = new List<IRefsysComponent>();
                foreach (var comp in fp.Complist)
                {
                    // A component is kept only if some incoming component has a label equal to its
                    // RefsysName, compared case-sensitively.
                    var mapSeq = map.HYSYSRequest.FluidTransfer.Components.FirstOrDefault(p => string.Equals(comp.RefsysName, p.Lable));
                    if (null == mapSeq)
                    {
                        compNeedRemoveList.Add(comp);
                    }
                }
                foreach (var removed in compNeedRemoveList)
                {
                    fp.Complist.Remove(removed);
                }
            }
        }
        #endregion

        #endregion
        #region Characterization
        /// <summary>
        /// Produces the property-table text the host needs for an assay. The assay must have a
        /// valid fluid package; it is recharacterized when its status and auto flag call for it,
        /// then serialized by HYSYSPropertyTableData. Returns null for a missing assay or a missing
        /// or invalid package, and empty text when auto-characterization is off or serialization
        /// yields nothing.
        /// </summary>
        public string GetCharacterizeData(Guid assayId)
        {
            IValvariaDocument cd = _unityContainer.Resolve<IValvariaDocument>();
            // The assay is reached through its view model, and the data object must be an
            // IValvariaAssay.
            IValvariaViewModel vm = cd.GetAssayViewModelByUUID(assayId);
            if (null == vm)
            {
                return null;
            }
            IValvariaAssay assay = vm.GetDataObject() as IValvariaAssay;
            if (null == assay)
            {
                return null;
            }
            if (null == assay.RefsysFluidPkg)
            {
                VALVARIAPublishMessageToHYSYSEventArgs eArgs = new VALVARIAPublishMessageToHYSYSEventArgs(cd.GetCurrentCase().uuid, "" + string.Format(VALVARIABasicScreensResource.MessageAssayWithoutFP, assay.Name), 1, AMToHYSYSMessageType.Assay_Text);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(eArgs);
                return null;
            }
            else if (!assay.RefsysFluidPkg.IsValid)
            {
                VALVARIAPublishMessageToHYSYSEventArgs eArgs = new VALVARIAPublishMessageToHYSYSEventArgs(cd.GetCurrentCase().uuid, "" + string.Format(VALVARIABasicScreensResource.MessageAssayWithInvalidFP, assay.RefsysFluidPkg.FluidPackageName, assay.Name), 1, AMToHYSYSMessageType.Assay_Text);
                _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(eArgs);
                return null;
            }
            string assayData = string.Empty;
            try
            {
                bool bCharacterizedOK = true;
                // Recharacterization applies only to assays already Characterized or
                // BulkCharacterized. Other statuses go straight to serialization, with
                // bCharacterizedOK still true.
                if (assay.Description.Status == ValvariaAssayStatus.BulkCharacterized || assay.Description.Status == ValvariaAssayStatus.Characterized)
                {
                    if (assay.IsAutoCharacterize)
                    {
                        // The Characterize result decides whether data is produced, but the
                        // property table is recalculated whatever that result is.
                        bCharacterizedOK = assay.Characterize();
                        HYSYSUtility.CalculatePropertyTable(_unityContainer, assay);
                    }
                    else
                    {
                        // With auto-characterization off, a characterized assay produces no data,
                        // and the host gets the without-results message.
                        bCharacterizedOK = false;
                        VALVARIAPublishMessageToHYSYSEventArgs eArgs = new VALVARIAPublishMessageToHYSYSEventArgs(cd.GetCurrentCase().uuid, "" + string.Format(VALVARIABasicScreensResource.MessageAssayWithoutResults, assay.Name), 1, AMToHYSYSMessageType.Assay_Text);
                        _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(eArgs);
                    }
                }
                if (bCharacterizedOK)
                {
                    HYSYSPropertyTableData data = new HYSYSPropertyTableData(_unityContainer, _eventAggregator);
                    assayData = data.GetPropertyTableDataFromAssay(assay);
                    // An empty serialization is reported as a recut failure, and the empty text is
                    // still returned.
                    if (string.IsNullOrEmpty(assayData))
                    {
                        VALVARIAPublishMessageToHYSYSEventArgs eArgs = new VALVARIAPublishMessageToHYSYSEventArgs(cd.GetCurrentCase().uuid, "" + string.Format(VALVARIABasicScreensResource.MessageAssayRecutPTFailed, assay.Name), 1, AMToHYSYSMessageType.Assay_Text);
                        _eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Publish(eArgs);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions above are swallowed, so this returns whatever assayData held when the
            // failure occurred.
            return assayData;
        }
        #endregion
        #endregion
        #endregion
        #region Hysys Assay methods
        /// <summary>
        /// This function will be called by HYSYS-Adaptor
        /// It will read the xml data, construct the assay, assign the fluid package
        /// and add the new assay to the case tree.
        /// </summary>
        /// <param name="FPName"></param>
        /// <param name="xmldata"></param>
        public Guid CreateAssayFromXml(string FPName, string xmldata)
        {
            // The parser builds the assay. It is then looked up in the current case by uuid, and a
            // miss returns Guid.Empty.
            ParseToAssayManager parser = new ParseToAssayManager(_unityContainer, _eventAggregator);
            Guid assayID = parser.CreateAssayFromXmlstring(xmldata);
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curCase = curDoc.GetCurrentCase();
            IValvariaAssay assay = curCase.Assays.FirstOrDefault(p => p.uuid == assayID);
            if (null == assay)
            {
                return Guid.Empty;
            }
            //assign fluid package to this assay object
            IValvariaAssayRefsys refsys = curCase.FindFluidPackage(FPName);
            // Falls back to the case default only when the named package is missing, the case has
            // packages and a default is set. Otherwise RefsysFluidPkg is not assigned here.
            if (null == refsys && null != curCase.FluidPackages && curCase.FluidPackages.Count > 0 && !string.IsNullOrEmpty(curCase.DefaultRefsysFP))
            {
                refsys = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
            }
            if (null != refsys)
            {
                assay.RefsysFluidPkg = refsys;
            }
            //Update FP
            assay.Description.FromSource = VALVARIABasicScreensResource.Text_AssaySource_ConvertedFromRefsys;
            //Now, characterize and recut.
            try
            {
                // Characterization and property-table errors are swallowed, so the assay is still
                // shown in the tree even when they fail.
                assay.Characterize();
                HYSYSUtility.CalculatePropertyTable(_unityContainer, assay);
            }
            catch (Exception)
            {
            }
            //show assays
            IValvariaViewModel amVM = _unityContainer.Resolve<IValvariaViewModel>("VALVARIAAssayViewModel");
            // A fresh assay view model, resolved by name, is bound to the assay and added under
            // Children[0] of the case model. The add-node event then asks the tree to refresh that
            // node.
            amVM.Name = assay.Name;
            amVM.SetDataObject(assay);

            IValvariaViewModel viewmodel = curDoc.GetCurrentCaseModel();
            viewmodel.Children[0].Children.Add(amVM);
            amVM.Parent = viewmodel.Children[0];
            //update tree
            _eventAggregator.GetEvent<VALVARIAAddNodeEvent>().Publish(new VALVARIAAddNodeEventArgs { Updatenode = viewmodel.Children[0], SubModels = new List<IValvariaViewModel> { amVM } });

            List<Guid> relatedAssayIDs = new List<Guid>();
            VALVARIAAssayChangedType changedType = VALVARIAAssayChangedType.Create;
            if (null != assay)
            {
                relatedAssayIDs.Add(assay.uuid);
            }

            if (relatedAssayIDs.Count > 0)
            {
                // Subscribers receive a Create change for the new assay, tagged with the case id.
                var evt = new VALVARIAAssayChangeEventArgs(changedType, relatedAssayIDs, true);
                evt.CaseId = curCase.uuid;
                _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(evt);
            }
            return assayID;
        }

        /// <summary>
        /// Characterize the assay by matching cut properties ("matchcut") or bulk properties ("matchwhole").
        /// </summary>
        /// <param name="assayId"></param>
        /// <param name="method"></param>
        public void CharacterizeAssay(Guid assayId, string method)
        {
            // Routes to the assay view model's characterize menu commands. The method text is
            // compared case-sensitively, and anything other than "matchcut" or "matchwhole" does
            // nothing.
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaViewModel vm = curDoc.GetAssayViewModelByUUID(assayId);
            if (null == vm)
            {
                return;
            }
            if (string.Equals(method, "matchcut"))
            {
                vm.RunCommand(VALVARIABasicScreensResource.MenuItem_CharacterizeAllAssaysCutProperties, null);
                return;
            }
            if (string.Equals(method, "matchwhole"))
            {
                vm.RunCommand(VALVARIABasicScreensResource.MenuItem_CharacterizeAllAssaysBulkProperties, null);
            }
        }
        #endregion

        #region Update fluid package used for characterizing
        /// <summary>
        /// Update display units without opening display unit dialog
        /// </summary>
        /// <param name="baseUnitSetName"></param>
        /// <param name="hysysDisplayUnitDic"></param>
        public void SetDisplayUnits(string baseUnitSetName, Dictionary<string, string> hysysDisplayUnitDic)
        {
            // Aligns the case display units with the host map of dimension name to unit name. It
            // keeps the current set if that already agrees, else switches to the first existing
            // set that agrees, else builds a customized set, and then publishes the old and new
            // set names.
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if(null == curDoc)
            {
                return;
            }
            var curcase = curDoc.GetCurrentCase();
            if(null == curcase)
            {
                return;
            }
            // Returns early, with no event, when the current set already agrees with the map.
            if(CurrentCaseUnitSetOK(curcase, hysysDisplayUnitDic))
            {
                return;
            }
            // The name is captured before either helper replaces CurrentUnits, so the event can
            // report the switch.
            string tempName = curcase.CurrentUnits.Name;
            if (!ExistingUnitSetCanBeMapped(curcase, unitTable, hysysDisplayUnitDic))
            {
                AddCustomizedUnitSet(baseUnitSetName, curcase, unitTable, hysysDisplayUnitDic);
            }
            var switchEvents = new VALVARIAGlobalUnitSetChangedEventArgs(tempName, curcase.CurrentUnits.Name, true, false);
            switchEvents.CaseId = curcase.uuid;
            _eventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Publish(switchEvents);
        }
        /// <summary>
        /// For each map entry whose dimension the set returns a unit for, the unit name must equal
        /// the map value, and dimensions giving null are ignored. For example, {Temperature: C,
        /// Foo: X} agrees with any set using C for Temperature and returning null for Foo. A null
        /// current set never agrees.
        /// </summary>
        private bool CurrentCaseUnitSetOK(IValvariaCase curcase, Dictionary<string,string> hysysDisplayUnitDic)
        {
            if(null == curcase.CurrentUnits)
            {
                return false;
            }
            bool OK = true;
            foreach (var pair in hysysDisplayUnitDic)
            {
                //First step: get dimension for input hysys display units pair.
                IValvariaUnitValue amValue = curcase.CurrentUnits.GetUnitValueForDimension(pair.Key);
                if(null != amValue)
                {
                    if(!string.Equals(pair.Value,amValue.Name))
                    {
                        OK = false;
                        break;
                    }
                }
            }
            return OK;
        }
        /// <summary>
        /// Applies the same agreement test to each unit set in table order. The first set that
        /// agrees becomes CurrentUnits, so a true return has already switched the case.
        /// </summary>
        private bool ExistingUnitSetCanBeMapped(IValvariaCase curcase, IValvariaUnitTable unitTable, Dictionary<string, string> hysysDisplayUnitDic)
        {
            foreach (var unit in unitTable.UnitSets)
            {
                bool mapped = true;
                foreach (var pair in hysysDisplayUnitDic)
                {
                    //First step: get dimension for input hysys display units pair.
                    IValvariaUnitValue amValue = unit.GetUnitValueForDimension(pair.Key);
                    if (null != amValue)
                    {
                        if (!string.Equals(pair.Value, amValue.Name))
                        {
                            mapped = false;
                            break;
                        }
                    }
                }
                if(mapped)
                {
                    curcase.CurrentUnits = unit;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tries CustomerUS0, CustomerUS1 and so on until a name is free in the table and differs,
        /// ignoring case, from the current set name. For example, with CustomerUS0 taken the result
        /// is CustomerUS1.
        /// </summary>
        private string GetUniqueCustomizedUnitSetName(IValvariaUnitTable unitTable, string CurrentUnitName)
        {
            string namehead = string.Empty;
            int index = 0;
            bool found = false;
            while (!found)
            {
                namehead = "CustomerUS" + index.ToString();
                if (null == unitTable.FindUnitSet(namehead) && !string.Equals(namehead.ToUpperInvariant(), CurrentUnitName.ToUpperInvariant()))
                {
                    found = true;
                }
                else
                {
                    index++;
                }
            }
            return namehead;
        }
        /// <summary>
        /// The base set is the named one, unless the name is empty, is "SI" in any case, or is not
        /// found, in which case SI is used. The new set is created from that base, and each mapped
        /// dimension is then pointed at the host's unit.
        /// </summary>
        private void AddCustomizedUnitSet(string baseUnitSetName, IValvariaCase curcase, IValvariaUnitTable unitTable, Dictionary<string, string> hysysDisplayUnitDic)
        {
            IValvariaUnitSet BaseSet = null;
            if (!string.IsNullOrEmpty(baseUnitSetName) && !string.Equals(baseUnitSetName.ToUpperInvariant(), "SI"))
            {
                BaseSet = unitTable.FindUnitSet(baseUnitSetName);
            }
            if (null == BaseSet)
            {
                BaseSet = unitTable.FindUnitSet("SI");
            }
            string tempCUName = this.GetUniqueCustomizedUnitSetName(unitTable, curcase.CurrentUnits.Name);
            var curCU = unitTable.CreateUnitSet(tempCUName, BaseSet);
            foreach (var keyPair in hysysDisplayUnitDic)
            {
                // Dimensions unknown to the unit table are skipped entirely.
                IValvariaUnitDimension dim = unitTable.FindDimension(keyPair.Key);
                if (null != dim)
                {
                    // For a unit name the dimension lacks, subscribers are asked for its
                    // conversion. The unit is created only if the coefficient is neither NaN nor
                    // within TOL of FEMPTY, and the offset is applied only under the same test.
                    if (null == dim.Values.FirstOrDefault(p => string.Equals(keyPair.Value, p.Name)))//not found here
                    {
                        var customUnitEvent = new VALVARIACustomizeUnitEventArgs(keyPair.Key, keyPair.Value);
                        _eventAggregator.GetEvent<VALVARIACustomizeUnitEvent>().Publish(customUnitEvent);
                        if (!double.IsNaN(customUnitEvent.ToSICoefficient) && Math.Abs(customUnitEvent.ToSICoefficient - (double)VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL)
                        {
                            IValvariaUnitValue customUnitValue = dim.CreateValue(keyPair.Value);
                            customUnitValue.ToSIA = customUnitEvent.ToSICoefficient;
                            if (!double.IsNaN(customUnitEvent.ToSIOffset) && Math.Abs(customUnitEvent.ToSIOffset - (double)VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL)
                            {
                                customUnitValue.ToSIB = customUnitEvent.ToSIOffset;
                            }
                        }
                    }
                    //2nd step: set this unit to dedicated dimension of customized unit.
                    curCU.SetUnitValueForDimension(keyPair.Value, keyPair.Key);
                }
            }
            // The new set becomes current only after all dimensions have been assigned.
            curcase.CurrentUnits = curCU;
        }
        /// <summary>
        /// Update display units and open display unit dialog
        /// </summary>
        /// <param name="baseUnitSetName"></param>
        /// <param name="hysysDisplayUnitDic"></param>
        public void UpdateDisplayUnits(string baseUnitSetName, Dictionary<string, string> hysysDisplayUnitDic)
        {
            // Follows the same flow as SetDisplayUnits, then runs a document command that marks
            // the global unit set as changed.
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if (null == curDoc)
            {
                return;
            }
            var curcase = curDoc.GetCurrentCase();
            if (null == curcase)
            {
                return;
            }
            if(CurrentCaseUnitSetOK(curcase,hysysDisplayUnitDic))
            {
                return;
            }
            string tempName = curcase.CurrentUnits.Name;
            if(!ExistingUnitSetCanBeMapped(curcase, unitTable, hysysDisplayUnitDic))
            {
                AddCustomizedUnitSet(baseUnitSetName, curcase, unitTable, hysysDisplayUnitDic);
            }
            var switchEvents = new VALVARIAGlobalUnitSetChangedEventArgs(tempName, curcase.CurrentUnits.Name, true, false);
            switchEvents.CaseId = curcase.uuid;
            _eventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Publish(switchEvents);

            // Reached only after a switch, because the early return skips it when units already
            // agree.
            curDoc.RunCommand("SetIsGlobalUnitSetChanged", true);
        }
        #endregion

        #region Create assay from local csv file
        /// <summary>
        /// CSV file's content
        /// Name: Sample1
        /// Crude Type,UOP K
        /// Min API,12
        /// Min Sulphur(%wt),0
        /// UOP K Min,8
        /// Max UOP K,15
        /// Min Viscosity @100F,0
        /// Preferred Viscosity Units,cSt
        /// TBP,
        /// %Vol,Temperature (C)
        /// </summary>
        /// <param name="FPName"></param>
        /// <param name="csvFileData"></param>
        public Guid CreateAssayFromCSVFile(string FPName, string csvFileData)
        {
            //1. convert original data to .NET format.
            Guid assayID = HYSYSUtility.CreateAssayFromCSVFile(FPName, csvFileData, _unityContainer, _eventAggregator);
            // Guid.Empty from the utility means the CSV produced no assay, and nothing further
            // happens.
            if (Guid.Empty == assayID)
            {
                return Guid.Empty;
            }
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curCase = curDoc.GetCurrentCase();
            IValvariaAssay assay = curCase.Assays.FirstOrDefault(p => p.uuid == assayID);
            if (null == assay)
            {
                return Guid.Empty;
            }
            //make refsys and overwritetype changes, since for CSV/Local is void.
            //if this code block fails, we recharacterize again.
            //Update FP
            assay.Description.FromSource = VALVARIABasicScreensResource.Text_AssaySource_ConvertedFromRefsys;
            // AdHoc is set before characterization, so Characterize and the property-table
            // calculation run under that overwrite option.
            assay.OverWriteType = (int)ValvariaOverwriteOptions.AdHoc;
            //Since in HYSYS we can not specify the blend method (bulk/cut) freely, for CSV/Local file, also set the overwrite to vol/cum vol volumetric data versus others
            //Now, characterize and recut.
            try
            {
                //CUT BLEND manager characterize assay includes recut part and characterize part. When characterize fail, cut blend manager will set status to calculated; 
                //otherwise, manager will set the status to Characterized
                assay.Characterize();
                // Errors here are swallowed so the assay still reaches the tree.
                HYSYSUtility.CalculatePropertyTable(_unityContainer, assay);
            }
            catch (Exception)
            {
            }
            //show assays
            IValvariaViewModel amVM = _unityContainer.Resolve<IValvariaViewModel>("VALVARIAAssayViewModel");
            // As in the XML path, a new view model is bound and placed under Children[0], then the
            // tree and assay-change subscribers are notified.
            amVM.Name = assay.Name;
            amVM.SetDataObject(assay);

            IValvariaViewModel viewmodel = curDoc.GetCurrentCaseModel();
            viewmodel.Children[0].Children.Add(amVM);
            amVM.Parent = viewmodel.Children[0];
            //update tree
            _eventAggregator.GetEvent<VALVARIAAddNodeEvent>().Publish(new VALVARIAAddNodeEventArgs { Updatenode = viewmodel.Children[0], SubModels = new List<IValvariaViewModel> { amVM } });

            List<Guid> relatedAssayIDs = new List<Guid>();
            VALVARIAAssayChangedType changedType = VALVARIAAssayChangedType.Create;
            if (null != assay)
            {
                relatedAssayIDs.Add(assay.uuid);
            }

            if (relatedAssayIDs.Count > 0)
            {
                var evt = new VALVARIAAssayChangeEventArgs(changedType, relatedAssayIDs, true);
                evt.CaseId = curCase.uuid;
                _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(evt);
            }
            return assayID;
        }
        #endregion

        #region Create Assay From Local Files in Sim Env
        /// <summary>
        /// According our design, it can not run in the main thread. Because in Hysys-Adaptor, we create a back window to
        /// load this assay.
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        public Guid CreateAssayFromFileInSimEnv(VALVARIANewAssaysOptions opt = null)
        {
            // Without options, a sim-environment option set with IsMultiAssaysRestricted is built.
            // Given options are forced to IsSimEnv = true but keep their other flags.
            if(null == opt)
            {
                opt = new VALVARIANewAssaysOptions
                {
                    IsSimEnv = true,
                    IsMultiAssaysRestricted = true
                };
            }
            else
            {
                opt.IsSimEnv = true;
            }
            // Options go to the document's ImportAssayFromExcel command inside a list. A second
            // element, if present after the command, is read as the new assay id and must be a
            // Guid; a list still of length one gives Guid.Empty.
            List<object> parameters = new List<object>();
            parameters.Add(opt);
            var docMgr = _unityContainer.Resolve<IValvariaDocument>();
            docMgr.RunCommand("ImportAssayFromExcel", parameters);
            if(parameters.Count > 1)
            {
                return (Guid)parameters[1];
            }
            return Guid.Empty;
        }
        #endregion
        #region Create Assay From Library Assay In Sim Env
        public Guid CreateAssayFromLibraryInSimEnv(VALVARIANewAssaysOptions opt = null)
        {
            // Without options, only IsSimEnv is set. Given options keep their flags, with IsSimEnv
            // forced on.
            if (null == opt)
            {
                opt = new VALVARIANewAssaysOptions
                {
                    IsSimEnv = true
                };
            }
            else
            {
                opt.IsSimEnv = true;
            }
            // Same list protocol as the file import, with the ImportLibraryAssay command.
            List<object> parameters = new List<object>();
            parameters.Add(opt);
            var docMgr = _unityContainer.Resolve<IValvariaDocument>();
            docMgr.RunCommand("ImportLibraryAssay", parameters);
            if (parameters.Count > 1)
            {
                return (Guid)parameters[1];
            }
            return Guid.Empty;
        }
        #endregion
        #region Create Assay From manual Input in SIM environment
        /// <summary>
        /// NewAssayWindow_HandleAddAssay
        /// </summary>
        /// <returns></returns>
        public Guid CreateAssayManuallyInSimEnv(VALVARIANewAssaysOptions opt = null)
        {
            if (null == opt)
            {
                opt = new VALVARIANewAssaysOptions
                {
                    IsSimEnv = true
                };
            }
            else
            {
                opt.IsSimEnv = true;
            }
            // The window's view model is seeded from the options, filled by the container and
            // reinitialized before the window is built around it.
            NewAssayWindowViewModel vm = new NewAssayWindowViewModel
            {
                IsSimEnv = opt.IsSimEnv,
                AssayOwnerStreamHandler = opt.AssayOwnerStreamHandler,
                SelectedFluidPackage = opt.AssociatedFluidPackageName
            };
            HysysGlobalHelper.UnityContainer.BuildUp<NewAssayWindowViewModel>(vm);
            vm.ReInitDatas();
            var win = new NewAssayWindow(HysysGlobalHelper.UnityContainer);
            HysysGlobalHelper.UnityContainer.BuildUp<NewAssayWindow>(win);
            win.ViewModel = vm;
            // ShowDialog blocks until the window closes, and only an explicit true result returns
            // the new id.
            var result = win.ShowDialog();
            if (result.HasValue && result == true)
            {
                //Need to change tab of assay input.
                win.Dispatcher.BeginInvoke((Action)delegate ()
                {
                     var curViewModel = _unityContainer.Resolve<IValvariaDocument>();
                     IValvariaViewModel assayMvm = curViewModel.GetAssayViewModelByUUID(vm.AssayID);
                     if (null != assayMvm && vm.RadioSelection == 1)
                     {
                         _eventAggregator.GetEvent<VALVARIAFocusTabEvent>().Publish(new VALVARIAFocusTabEventArgs()
                         {
                             AllAssayNameList = new List<Guid>() { vm.AssayID },
                             TabName = "Distillation Data",
                             ViewModel = assayMvm.GetChildByType("VALVARIAInputViewModel")
                         });
                     }
                }, System.Windows.Threading.DispatcherPriority.Normal);

                return vm.AssayID;
            }
            return Guid.Empty;
        }
        #endregion
        #region Edit assay watcher window environment
        public void EditSelectedAssayInSimEnv(Guid assayId)
        {
        }
        #endregion
        #region Edit assay watcher window in sim Env
        public void EditSelectedAssayInSimEnv(Guid assayId, string streamname)
        {
            // Hands the assay id and stream name to the assay watcher, which builds its data from
            // them.
            var docMgr = _unityContainer.Resolve<IValvariaAssayWatcher>();
            docMgr.GenerateAssayWatcherData(assayId, streamname);
        }
        #endregion
        #region Sync data downloaded from hysys
        #region RestoreHYSYSAssay
        /// <summary>
        /// Rebuilds an assay from stored input XML and, when present, result CSV. With results
        /// OverWriteType becomes RefSYS, and without them None; the rest mirrors
        /// CreateAssayFromXml.
        /// </summary>
        public Guid RestoreHYSYSAssay(string FPName, string assayInputData, string assayResultData)
        {
            //1 build up assay object
            ParseToAssayManager parser = new ParseToAssayManager(_unityContainer, _eventAggregator);
            Guid assayID = parser.CreateAssayFromXmlstring(assayInputData);
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curCase = curDoc.GetCurrentCase();
            IValvariaAssay assay = curCase.Assays.FirstOrDefault(p => p.uuid == assayID);
            if (null == assay)
            {
                return Guid.Empty;
            }
            //2 assign fluid package to this assay object
            IValvariaAssayRefsys refsys = curCase.FindFluidPackage(FPName);
            if (null == refsys && null != curCase.FluidPackages && curCase.FluidPackages.Count > 0 && !string.IsNullOrEmpty(curCase.DefaultRefsysFP))
            {
                refsys = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
            }
            if (null != refsys)
            {
                assay.RefsysFluidPkg = refsys;
            }
            // 3 Update FP
            assay.Description.FromSource = VALVARIABasicScreensResource.Text_AssaySource_ConvertedFromRefsys;
            if (!string.IsNullOrEmpty(assayResultData))
            {
                // The result CSV goes to the same utility as the CSV import path, with this assay
                // passed as the last argument.
                HYSYSUtility.CreateAssayFromCSVFile(FPName, assayResultData, _unityContainer, _eventAggregator, assay);
                assay.OverWriteType = (int)ValvariaOverwriteOptions.RefSYS;
            }
            else
            {
                assay.OverWriteType = (int)ValvariaOverwriteOptions.None;
            }
            //Now, characterize and recut.
            try
            {
                assay.Characterize();
                HYSYSUtility.CalculatePropertyTable(_unityContainer, assay);
            }
            catch (Exception)
            {
            }
            //show assays
            IValvariaViewModel amVM = _unityContainer.Resolve<IValvariaViewModel>("VALVARIAAssayViewModel");
            amVM.Name = assay.Name;
            amVM.SetDataObject(assay);

            IValvariaViewModel viewmodel = curDoc.GetCurrentCaseModel();
            viewmodel.Children[0].Children.Add(amVM);
            amVM.Parent = viewmodel.Children[0];

            //update tree
            _eventAggregator.GetEvent<VALVARIAAddNodeEvent>().Publish(new VALVARIAAddNodeEventArgs { Updatenode = viewmodel.Children[0], SubModels = new List<IValvariaViewModel> { amVM } });

            List<Guid> relatedAssayIDs = new List<Guid>();
            VALVARIAAssayChangedType changedType = VALVARIAAssayChangedType.Create;
            if (null != assay)
            {
                relatedAssayIDs.Add(assay.uuid);
            }
            if (relatedAssayIDs.Count > 0)
            {
                var evt = new VALVARIAAssayChangeEventArgs(changedType, relatedAssayIDs, true);
                evt.CaseId = curCase.uuid;
                _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(evt);
            }
            return assayID;
        }

        /// <summary>
        /// Only invoked by unpack at the moment.
        /// </summary>
        /// <param name="FPName"></param>
        /// <param name="assayInputData"></param>
        /// <param name="assayResultData"></param>
        /// <param name="bCharacterizedOK"></param>
        /// <param name="isSimEnv"></param>
        /// <returns></returns>
        public Guid RestoreRefsysAssay(string FPName, string assayInputData, string assayResultData, ref bool bCharacterizedOK, bool isSimEnv = false)
        {
            //1 build up assay object
            ParseToAssayManager parser = new ParseToAssayManager(_unityContainer, _eventAggregator);
            // Like RestoreHYSYSAssay, except it records isSimEnv on the assay, reports
            // Characterize's result through the ref flag, and does not recalculate the property
            // table.
            Guid assayID = parser.CreateAssayFromXmlstring(assayInputData);
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curCase = curDoc.GetCurrentCase();
            IValvariaAssay assay = curCase.Assays.FirstOrDefault(p => p.uuid == assayID);
            if (null == assay)
            {
                return Guid.Empty;
            }
            // Set before characterization, so the flag is already in place when Characterize runs.
            assay.IsRefSYSSimEnv = isSimEnv;
            //2 assign fluid package to this assay object
            IValvariaAssayRefsys refsys = curCase.FindFluidPackage(FPName);
            if (null == refsys && null != curCase.FluidPackages && curCase.FluidPackages.Count > 0 && !string.IsNullOrEmpty(curCase.DefaultRefsysFP))
            {
                refsys = curCase.FindFluidPackage(curCase.DefaultRefsysFP);
            }
            if (null != refsys)
            {
                assay.RefsysFluidPkg = refsys;
            }
            // 3 Update FP
            assay.Description.FromSource = VALVARIABasicScreensResource.Text_AssaySource_ConvertedFromRefsys;
            if (!string.IsNullOrEmpty(assayResultData))
            {
                HYSYSUtility.CreateAssayFromCSVFile(FPName, assayResultData, _unityContainer, _eventAggregator, assay);
                assay.OverWriteType = (int)ValvariaOverwriteOptions.RefSYS;
            }
            else
            {
                assay.OverWriteType = (int)ValvariaOverwriteOptions.None;
            }
            //Now, characterize and recut.
            try
            {
                //Only handle by this host
                bCharacterizedOK = assay.Characterize();
            }
            catch (Exception)
            {
                // An exception counts as a failed characterization, but the assay is still added
                // to the tree below.
                bCharacterizedOK = false;
            }
            //show assays
            IValvariaViewModel amVM = _unityContainer.Resolve<IValvariaViewModel>("VALVARIAAssayViewModel");
            amVM.Name = assay.Name;
            amVM.SetDataObject(assay);

            IValvariaViewModel viewmodel = curDoc.GetCurrentCaseModel();
            viewmodel.Children[0].Children.Add(amVM);
            amVM.Parent = viewmodel.Children[0];

            //update tree
            _eventAggregator.GetEvent<VALVARIAAddNodeEvent>().Publish(new VALVARIAAddNodeEventArgs { Updatenode = viewmodel.Children[0], SubModels = new List<IValvariaViewModel> { amVM } });

            List<Guid> relatedAssayIDs = new List<Guid>();
            VALVARIAAssayChangedType changedType = VALVARIAAssayChangedType.Create;
            if (null != assay)
            {
                relatedAssayIDs.Add(assay.uuid);
            }

            if (relatedAssayIDs.Count > 0)
            {
                var evt = new VALVARIAAssayChangeEventArgs(changedType, relatedAssayIDs, true);
                evt.CaseId = curCase.uuid;
                _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(evt);
            }
            return assayID;
        }
        #endregion
        /// <summary>
        /// Copies the assay with id existedID under nameTo, making the name unique first. Returns
        /// the copy's uuid, or Guid.Empty if the id is unknown or the copy fails.
        /// </summary>
        public Guid CloneAssayInSimEnv(Guid existedID, string nameTo)
        {
            Guid uuid = Guid.Empty;
            var curDoc = HysysGlobalHelper.UnityContainer.Resolve<IValvariaDocument>();
            IValvariaCase curcase = curDoc.GetCurrentCase();
            foreach (var assay in curcase.Assays)
            {
                if (assay.uuid == existedID)
                {
                    //check duplicated.
                    if (null != curcase.FindAssay(nameTo))
                    {
                        // If nameTo contains " - " followed by an integer, the part before the
                        // first " - " becomes the base, and numbering starts at 1. For example, a
                        // taken "Crude - 2" tries "Crude - 1", then "Crude - 2", and so on, while
                        // "A - B - 3" keeps the whole text as the base.
                        string assaynamebase = nameTo;
                        int index = 1;
                        if (assaynamebase.Contains(" - "))
                        {
                            string tempnamebase = assaynamebase.Substring(assaynamebase.IndexOf(" - ") + 2).Trim();
                            int indexTemp = 0;
                            if (int.TryParse(tempnamebase, out indexTemp))
                            {
                                assaynamebase = assaynamebase.Substring(0, assaynamebase.IndexOf(" - ")).Trim();
                            }
                        }
                        while (null != curcase.FindAssay(nameTo))
                        {
                            nameTo = assaynamebase + " - " + index.ToString();
                            index++;
                        }
                    }
                    var copiedassay = curcase.CopyAssay(assay, nameTo);
                    if (null != copiedassay)
                    {
                        uuid = copiedassay.uuid;
                    }
                    // Tree children are refreshed even when the copy failed, but the Create event
                    // is published only for a real copy.
                    curDoc.GetCurrentCaseModel().UpdateChildren();
                    if (object.Equals(Guid.Empty, uuid))
                    {
                        break;
                    }
                    var relatedAssayIDs = new List<Guid> { uuid };
                    var evt = _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>();
                    var evtargs = new VALVARIAAssayChangeEventArgs(VALVARIAAssayChangedType.Create, relatedAssayIDs);
                    evtargs.CaseId = curcase.uuid;
                    evt.Publish(evtargs);
                    // Only the first assay with the matching id is handled.
                    break;
                }
            }
            return uuid;
        }
        /// <summary>
        /// Closes the assay's watcher screen first, then removes the assay from the case and
        /// publishes a deletion event. The event is sent whatever RemoveAssay returned, and break
        /// leaves the loop so the changed collection is not enumerated further.
        /// </summary>
        public bool RemoveAssayInSimEnv(Guid existedID)
        {
            bool bSucceeded = false;
            var curDoc = HysysGlobalHelper.UnityContainer.Resolve<IValvariaDocument>();
            var curCase = curDoc.GetCurrentCase();
            foreach (var assay in curCase.Assays)
            {
                if (assay.uuid == existedID)
                {
                    VALVARIAAssayWatcherScreenCloseEventArgs assayWatcherWindowCloseEvent = new VALVARIAAssayWatcherScreenCloseEventArgs();
                    assayWatcherWindowCloseEvent.AssayID = existedID;
                    _eventAggregator.GetEvent<VALVARIAAssayWatcherScreenCloseEvent>().Publish(assayWatcherWindowCloseEvent);
                    bSucceeded = curCase.RemoveAssay(assay);
                    VALVARIAAssayDeletedEventArgs e = new VALVARIAAssayDeletedEventArgs(new List<Guid> { assay.uuid },curCase.uuid);
                    _eventAggregator.GetEvent<VALVARIAAssayDeletedEvent>().Publish(e);
                    break;
                }
            }
            return bSucceeded;
        }
        #endregion
        #region Switch Assay Fluid Package In Sim Env
        public void SwitchAssayFluidPackageInSimEnv(Guid assayID, Guid newFPID)
        {
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if(null == curDoc)
            {
                return;
            }
            var curCase = curDoc.GetCurrentCase();
            if(null == curCase)
            {
                return;
            }
            IValvariaAssay assay = curCase.Assays.FirstOrDefault<IValvariaAssay>(p => p.uuid == assayID);
            if(null == assay)
            {
                return;
            }
            // Whatever FindFluidPackage returns for the id is assigned to the assay without a
            // check, and a FluidPackage change event follows.
            IValvariaAssayRefsys fp = curCase.FindFluidPackage(newFPID);
            List<Guid> relatedAssays = new List<Guid>();
            assay.RefsysFluidPkg = fp;
            relatedAssays.Add(assay.uuid);
            VALVARIAAssayChangeEventArgs eventArgs = new VALVARIAAssayChangeEventArgs(VALVARIAAssayChangedType.FluidPackage, relatedAssays, curCase.uuid);
            _eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(eventArgs);
        }
        #endregion

        #region Set auto characterization flag.
        /// <summary>
        /// Sets the flag on every assay of the current case, but collects only the ones whose value
        /// actually changed, so the event lists exactly those.
        /// </summary>
        public void SetAutocharacterizationForAllAssays(bool bAutocharacaterize)
        {
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if (null == curDoc)
            {
                return;
            }
            var curCase = curDoc.GetCurrentCase();
            if (null == curCase)
            {
                return;
            }
            List<Guid> relatedIds = new List<Guid>();
            foreach (IValvariaAssay assay in curCase.Assays)
            {
                if (assay.IsAutoCharacterize != bAutocharacaterize)
                {
                    assay.IsAutoCharacterize = bAutocharacaterize;
                    relatedIds.Add(assay.uuid);
                }
            }
            publishUpdateAutoCharacterizeFlagEvent(relatedIds);
        }
        /// <summary>
        /// Same as the all-assays version, limited to assays with IsRefSYSSimEnv set.
        /// </summary>
        public void SetAutocharacterizationForAssaysInSimEnv(bool bAutocharacaterize)
        {
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if (null == curDoc)
            {
                return;
            }
            var curCase = curDoc.GetCurrentCase();
            if (null == curCase)
            {
                return;
            }
            List<Guid> relatedIds = new List<Guid>();
            foreach (IValvariaAssay assay in curCase.Assays)
            {
                if (assay.IsRefSYSSimEnv && assay.IsAutoCharacterize != bAutocharacaterize)
                {
                    assay.IsAutoCharacterize = bAutocharacaterize;
                    relatedIds.Add(assay.uuid);
                }
            }
            publishUpdateAutoCharacterizeFlagEvent(relatedIds);
        }
        /// <summary>
        /// Unknown ids are skipped. A repeated id is changed and listed once, because the second
        /// pass finds the flag already set.
        /// </summary>
        public void SetAutocharacterizationForAssays(List<Guid> AssayList, bool bAutocharacaterize)
        {
            var curDoc = _unityContainer.Resolve<IValvariaDocument>();
            if (null == curDoc)
            {
                return;
            }
            var curCase = curDoc.GetCurrentCase();
            if (null == curCase)
            {
                return;
            }
            List<Guid> relatedIds = new List<Guid>();
            foreach (var assayID in AssayList)
            {
                IValvariaAssay assay = curCase.Assays.FirstOrDefault(p => p.uuid == assayID);
                if (null == assay)
                {
                    continue;
                }
                if (assay.IsAutoCharacterize != bAutocharacaterize)
                {
                    assay.IsAutoCharacterize = bAutocharacaterize;
                    relatedIds.Add(assayID);
                }
            }
            publishUpdateAutoCharacterizeFlagEvent(relatedIds);
        }
        /// <summary>
        /// An empty list publishes nothing, so callers can call this unconditionally.
        /// </summary>
        private void publishUpdateAutoCharacterizeFlagEvent(List<Guid> AssayList)
        {
           if(AssayList.Count == 0)//no even need to publish
           {
               return;
           }
           VALVARIASetAssayAutoCharacterizeFlagEventArgs e = new VALVARIASetAssayAutoCharacterizeFlagEventArgs(AssayList);
          _eventAggregator.GetEvent<VALVARIASetAssayAutoCharacterizeFlagEvent>().Publish(e);
        }
        #endregion
        #region Add User property
        public void EditUserProperty(IValvariaProperty userprop)
        {
            // Forwards the property to the property manager view model's EditUserPropertyInHysys
            // command; nothing else is changed here.
            var curDoc = _unityContainer.Resolve<IValvariaViewModel>("VALVARIAPropertyManagerViewModel");
            curDoc.RunCommand("EditUserPropertyInHysys", userprop);
        }
        #endregion
        #region Publish event for hysys window
        public void PublishEventForAddingProperty(Guid propertyid)
        {
            // Publishes an adding-property customization event carrying the id, with no other
            // change to state.
            var evt = new VALVARIAPropertyCustomizationEventArgs(propertyid,VALVARIAPropertyCustomerizationType.CustomerAddingProperty);
            _eventAggregator.GetEvent<VALVARIAPropertyCustomizationEvent>().Publish(evt);
        }

        public void PublishEventForRemovingProperty(Guid propertyid)
        {
            // The removing counterpart: it publishes the same event type with the removing kind
            // and the property id.
            var evt = new VALVARIAPropertyCustomizationEventArgs(propertyid, VALVARIAPropertyCustomerizationType.CustomerRemovingProperty);
            _eventAggregator.GetEvent<VALVARIAPropertyCustomizationEvent>().Publish(evt);
        }
        #endregion
        #endregion
    }
}

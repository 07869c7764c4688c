/*
 * Builds an assay in the current case from HYSYS assay XML, using HYSYSUtility's shared helpers.
 * The XML is parsed, and the root Assay node, its Name and the current case are all checked before
 * an assay is created. Distillation points then go through AddDistillationPoint. Cuts go through
 * GetCutTable, FindOrCreateCut and SetCutValue into the input table.
 */
using System;
using System.Globalization;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// Builds an assay of the current case from the assay XML HYSYS sends (temperatures in C; IBP, C5 and FBP allowed):
    /// &lt;Assay Name="Sample1"&gt;
    ///   &lt;Distillation Curve="TBP" Basis="Vol"&gt;&lt;Point Yield="10" Temperature="95" /&gt;&lt;/Distillation&gt;
    ///   &lt;Cut Name="Naphtha" IBP="IBP" FBP="180"&gt;&lt;Property Name="StdLiquidDensity" Value="745" Unit="kg/m3" /&gt;&lt;/Cut&gt;
    /// &lt;/Assay&gt;
    /// Distillation points go to the distillation table, cuts to the input table.
    /// </summary>
    public class ParseToAssayManager
    {
        /// <summary>
        /// Used to resolve the document, to find the current case, and the unit table.
        /// </summary>
        private IUnityContainer _unityContainer;
        private IEventAggregator _eventAggregator;

        public ParseToAssayManager(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _unityContainer = container;
            _eventAggregator = eventAggregator;
        }

        /// <returns>the new assay's uuid; Guid.Empty for invalid XML, an assay without name or no current case</returns>
        public Guid CreateAssayFromXmlstring(string xmldata)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            document.XmlResolver = null;
            try
            {
                document.LoadXml(xmldata);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
            XmlNode assayNode = document.SelectSingleNode("Assay");
            if (null == assayNode || string.IsNullOrEmpty(GetAttribute(assayNode, "Name")))
            {
                return Guid.Empty;
            }
            var curcase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();
            if (null == curcase)
            {
                return Guid.Empty;
            }
            // Only from here on does an assay exist; every earlier exit leaves the case unchanged.
            IValvariaAssay assay = curcase.CreateAssay(GetAttribute(assayNode, "Name"));
            if (null == assay)
            {
                return Guid.Empty;
            }
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            var CultureENUS = new CultureInfo("en-US");
            foreach (XmlNode curveNode in assayNode.SelectNodes("Distillation"))
            {
                string curve = GetAttribute(curveNode, "Curve") ?? "TBP";
                // A missing Basis selects the mass-based distillation property, since "Wt"
                // contains neither "VOL" nor "MOL".
                string basis = GetAttribute(curveNode, "Basis") ?? "Wt";
                foreach (XmlNode pointNode in curveNode.SelectNodes("Point"))
                {
                    double yield, temperature;
                    // A missing attribute gives null, which TryParse rejects, so incomplete points
                    // are skipped. The temperature is taken as C without conversion.
                    if (double.TryParse(GetAttribute(pointNode, "Yield"), NumberStyles.Float, CultureENUS, out yield) &&
                        double.TryParse(GetAttribute(pointNode, "Temperature"), NumberStyles.Float, CultureENUS, out temperature))
                    {
                        HYSYSUtility.AddDistillationPoint(unitTable, assay.DistillationData, curve, basis, yield, temperature);
                    }
                }
            }
            // The input table is fetched or created only when a cut has readable bounds, so an
            // assay with no valid cut gets no input table.
            IValvariaPropertiesForCutsTable input = null;
            foreach (XmlNode cutNode in assayNode.SelectNodes("Cut"))
            {
                double ibp, fbp;
                if (!HysysPropertyTableHelper.getPropertyValueFromsValue(GetAttribute(cutNode, "IBP"), out ibp) ||
                    !HysysPropertyTableHelper.getPropertyValueFromsValue(GetAttribute(cutNode, "FBP"), out fbp))
                {
                    continue;
                }
                if (null == input)
                {
                    input = HYSYSUtility.GetCutTable(assay, HYSYSUtility.InputSection);
                }
                // Cuts whose bounds match an existing cut within 0.01 C reuse it. A second Cut
                // node with the same bounds adds to the first, and its own Name is ignored.
                IValvariaCutDescription cut = HYSYSUtility.FindOrCreateCut(unitTable, input, GetAttribute(cutNode, "Name"), ibp, fbp);
                foreach (XmlNode propNode in cutNode.SelectNodes("Property"))
                {
                    double value;
                    if (double.TryParse(GetAttribute(propNode, "Value"), NumberStyles.Float, CultureENUS, out value))
                    {
                        // A missing Parameter makes FindOrCreateInstance take the property's first
                        // instance; a missing or unknown Unit stores the value as SI.
                        HYSYSUtility.SetCutValue(unitTable, input, cut, GetAttribute(propNode, "Name"), GetAttribute(propNode, "Parameter"), value, GetAttribute(propNode, "Unit"));
                    }
                }
            }
            return assay.uuid;
        }

        /// <summary>
        /// Returns null for an absent attribute; callers default it or let TryParse fail.
        /// </summary>
        private static string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return null == attribute ? null : attribute.Value;
        }
    }
}

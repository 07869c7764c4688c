using System;
using System.Collections.Generic;
using System.Xml;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// One component of a HYSYS fluid package: its HYSYS label and CAS number, whether it is a
    /// hypothetical component, and for a hypo its boiling range (C, or IBP/C5/FBP).
    /// </summary>
    public class VALVARIAComponentFormat
    {
        /// <summary>
        /// Read from the "Label" attribute. Like the other members, it is null when the attribute
        /// is absent.
        /// </summary>
        public string Lable { get; set; }
        public string CASN { get; set; }
        public string Hypo { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }

    /// <summary>
    /// The fluid package HYSYS transfers: its name and its components in HYSYS order.
    /// </summary>
    public class HYSYSFluidTransfer
    {
        public string Name { get; set; }
        public VALVARIAComponentFormat[] Components { get; set; }
    }

    /// <summary>
    /// A request from HYSYS.
    /// </summary>
    public class HYSYSRequest
    {
        public HYSYSFluidTransfer FluidTransfer { get; set; }
    }

    /// <summary>
    /// Reads the fluid package XML HYSYS sends:
    /// &lt;HYSYSRequest&gt;
    ///   &lt;FluidTransfer Name="FP1"&gt;
    ///     &lt;Component Label="Methane" CASN="74-82-8" Hypo="N" /&gt;
    ///     &lt;Component Label="NBP[0]150*" Hypo="Y" Start="140" End="160" /&gt;
    ///   &lt;/FluidTransfer&gt;
    /// &lt;/HYSYSRequest&gt;
    /// For invalid XML HYSYSRequest stays null; without a FluidTransfer node FluidTransfer is null.
    /// </summary>
    public class HYSYSComoponentMap
    {
        public HYSYSRequest HYSYSRequest { get; private set; }

        public void InitializeFluidPackageComponent(string xmldata)
        {
            // Reset first, so unreadable XML or a missing root leaves null rather than the
            // previous request.
            HYSYSRequest = null;
            XmlDocument document = new XmlDocument();
            // No DTDs or external entities are fetched while the XML loads.
            document.XmlResolver = null;
            try
            {
                document.LoadXml(xmldata);
            }
            catch (Exception)
            {
                return;
            }
            // Matches only a root element named HYSYSRequest, with no namespace.
            XmlNode root = document.SelectSingleNode("HYSYSRequest");
            if (null == root)
            {
                return;
            }
            // Created before the FluidTransfer check, so a request without one is non-null with
            // FluidTransfer null.
            HYSYSRequest = new HYSYSRequest();
            XmlNode fluidNode = root.SelectSingleNode("FluidTransfer");
            if (null == fluidNode)
            {
                return;
            }
            List<VALVARIAComponentFormat> components = new List<VALVARIAComponentFormat>();
            // Only direct Component children, kept in document order. None gives an empty array,
            // not null.
            foreach (XmlNode compNode in fluidNode.SelectNodes("Component"))
            {
                components.Add(new VALVARIAComponentFormat
                {
                    Lable = GetAttribute(compNode, "Label"),
                    CASN = GetAttribute(compNode, "CASN"),
                    Hypo = GetAttribute(compNode, "Hypo"),
                    Start = GetAttribute(compNode, "Start"),
                    End = GetAttribute(compNode, "End")
                });
            }
            HYSYSRequest.FluidTransfer = new HYSYSFluidTransfer
            {
                Name = GetAttribute(fluidNode, "Name"),
                Components = components.ToArray()
            };
        }

        private static string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return null == attribute ? null : attribute.Value;
        }
    }
}

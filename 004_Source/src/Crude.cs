/*
 * Plain data model for crude assay data, nested as a tree: a CrudeAssayMode holds crudes, each
 * crude holds cuts and named properties, and each cut holds assay values. The list fields start as
 * empty lists, so new objects can be filled without creating them first.
 */
namespace Belnelia.Integration.Pims.Integrator
{
    using System.Collections.Generic;

    public class CrudeAssayMode
    {
        public string Name { get; set; }
        /// <summary>
        /// Unlike the list fields, this property is not initialized and stays null until assigned.
        /// </summary>
        public List<string> References { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
        public List<Crude> Crudes = new List<Crude>();
    }
    public class Crude
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<CrudeCut> CrudeCuts = new List<CrudeCut>();
        public List<Property> Properties = new List<Property>();
    }
    public class CrudeCut
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<CrudeAssay> CrudeAssays = new List<CrudeAssay>();
    }
    public class Property
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Each value has a numeric and a text form, so non-numeric results can be kept in
        /// StringValue.
        /// </summary>
        public double Value { get; set; }
        public string StringValue { get; set; }
    }
    public class CrudeAssay
    {
        public string PropertyName { get; set; }
        public string Description { get; set; }
        public double Value { get; set; }
        public string StringValue { get; set; }
    }
}

/*
 * Plain data holder for one KPI, with Target and Type taken from the enums nested in
 * AtIntegratorKpi. When a Sale KPI becomes a demand item, GetDemandItem reads its tag, comment,
 * value, bounds, margin and units.
 */
namespace Belnelia.Integration.Pims.Integrator
{
    using System;

    internal class Kpi
    {
        public AtIntegratorKpi.TargetKpiType Target { get; set; }
        public string Tag { get; set; }
        public AtIntegratorKpi.TagType Type { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public double Value { get; set; }
        public string ValueUOM { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Margin { get; set; }
        public string MarginUOM { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}

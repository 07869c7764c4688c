/*
 * Maps a factory-level integration type to a concrete integrator. Assay and Microcut both produce
 * an AtIntegratorAssay, KPI produces an AtIntegratorKpi, and Undefined or any other value yields
 * null. testAssay builds an assay integrator with literal arguments and loads a file into its
 * assay contract. It then walks modes, crudes, cuts and properties and writes the contract back
 * out to four files.
 */
using PSCAssayContract;
using System;

namespace Belnelia.Integration.Pims.Integrator
{
    public class AtIntegratorFactory
    {
        public enum IntegrationType
        {
            Assay,
            KPI,
            Microcut,
            /// <summary>
            /// Assay, KPI and Microcut take the implicit values 0, 1 and 2. CreateIntegrator casts
            /// by number, so AtIntegrator.IntegrationType must use the same numbers for these
            /// members.
            /// </summary>
            Undefined = 999
        }
        public AtIntegratorFactory() : base()
        {}
        /// <summary>
        /// Callers must check for null, which is returned for Undefined and for any out-of-range
        /// value.
        /// </summary>
        public static AtIntegrator CreateIntegrator(IntegrationType Type, string localDirectory, AtIntegrator.MeasurementBasis basis, string EndpointUri)
        {
            switch (Type)
            {
                case IntegrationType.Assay:
                case IntegrationType.Microcut:
                    // The cast keeps the numeric value, so Microcut passes through as its own type
                    // even though it shares the assay integrator class.
                    return new AtIntegratorAssay(localDirectory, basis, EndpointUri, (AtIntegrator.IntegrationType)Type);
                case IntegrationType.KPI:
                    return new AtIntegratorKpi(localDirectory, basis, EndpointUri, (AtIntegrator.IntegrationType)Type);
                case IntegrationType.Undefined:
                default:
                    return null;
            }
        }
        // use this to create a basic xml file
        public void testAssay()
        {
            AtIntegratorAssay integratorassay = new AtIntegratorAssay("",
                AtIntegrator.MeasurementBasis.Volume,
                null,
                AtIntegrator.IntegrationType.Assay
                );
            Assays assays = new Assays();
            // If loading fails, assays stays the empty collection created above, so the loops
            // below do nothing.
            if (integratorassay.XmlToAssayContract("FILENAME"))
            {
                assays = integratorassay._assays;
            };
            foreach (Mode mode in assays)
            {
                string desc = mode.Description;
                string ModeName = mode.Name;
                foreach (var crude in mode.Crudes)
                {
                    string CrudeName = crude.Name;
                    string CrudeDesc = crude.Description;
                    foreach (Cut cut in crude.Cuts)
                    {
                        string CutDesc = cut.Description;
                        string CutName = cut.Name;
                        foreach (var property in cut.Properties)
                        {
                            string PropDesc = property.Description;
                        }
                    }
                }
            }
            // The contract is written back even when loading failed.
            integratorassay.ContractToXml("AssayFilename",
                "SuppliesFilename",
                "CrudeDistUnitsFilename", "AssayExcelFilename");
        }
    }
}

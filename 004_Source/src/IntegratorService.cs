namespace Belnelia.Integration.Pims.Integrator
{
    #region "Using Directives"

    using System.ServiceModel;
    using PSCAssayContract;
    using PSCCase;

    #endregion

    /// <summary>
    /// PSCSpotCrudeSvc: the service the integrator host opens so that Orion can hand PIMS
    /// a spot-crude evaluation and collect its results once PIMS has marked the evaluation complete.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    internal class IntegratorService : IPSCSpotCrudeSvc
    {
        #region "IPSCSpotCrudeSvc Implementation"

        /// <summary>
        /// Instances are per call, so the submission is kept in the shared static
        /// AtIntegratorAssay.Config rather than in this object.
        /// </summary>
        public bool SubmitSpotCrudeEvaluation(Supplies supplies, Cases cases)
        {
            OutputServiceLog("SubmitSpotCrudeEvaluation()");
            AtIntegratorAssay.Config.Supplies = supplies;
            AtIntegratorAssay.Config.Cases = cases;
            // Clearing Results makes GetSpotCrudeResults return null until results for this
            // submission are stored.
            AtIntegratorAssay.Config.Results = null;
            return true;
        }

        public Results GetSpotCrudeResults()
        {
            OutputServiceLog("GetSpotCrudeResults()");
            return AtIntegratorAssay.Config.Results;
        }

        #endregion

        private static void OutputServiceLog(string s)
        {
            // Nothing is logged while no AssayInt is set.
            if (AtIntegratorAssay.Config.AssayInt != null)
            {
                AtIntegratorAssay.Config.AssayInt.OutputServiceLog(s);
            }
        }
    }
}

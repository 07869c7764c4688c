namespace SCDVisualization.SCDAccess
{
    /// <summary>
    /// How the SCD model blends a property type: BULK properties by volume,
    /// VALUE properties by weight (the blend rule numbers of the model).
    /// </summary>
    public enum eSCDPropertyType
    {
        VALUE = 1,
        BULK = 2
    }

    /// <summary>
    /// Blend rule of an analysis (distillation) property: the temperature at a percent
    /// distilled; the first is T01, the following percents are the next numbers.
    /// </summary>
    public enum eSCDAnalysisBlendType
    {
        INTERBOILING_POINT_PERCENT = 6
    }

    /// <summary>
    /// Kind of micro-cut slate.
    /// </summary>
    public enum eSCDSCDMicroCutSlateType
    {
        /// <summary>
        /// Zero is declared here, so a default-initialized value of this enum is this slate kind.
        /// </summary>
        TBP_MICROCUT_SLATE = 0
    }

    /// <summary>
    /// Solve status of the simulation host (1: converged and locally optimal).
    /// </summary>
    public enum eSCDNaborSolveStatus
    {
        /// <summary>
        /// Zero is not declared, so a default-initialized status matches no named member.
        /// </summary>
        RI_CONVERGED = 1
    }
}

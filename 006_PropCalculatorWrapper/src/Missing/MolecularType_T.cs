namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Molecular types of the molecular model, in the order of MolModelSignal's class types.
    /// </summary>
    public enum MolecularType_T
    {
        Paraffin,
        CycloParaffin,
        Aromatic,
        Mercaptan,
        ThiopheneSulfide,
        ThiopheneSulfideS2,
        Sulfoxide,
        SulfurOxygen,
        Carbazole,
        CarbazoleN2,
        CarbazolePhenanthridine,
        CarbazoleNOx,
        Quinoline,
        QuinolineN2,
        QuinolineSulfur,
        QuinolineAcridine,
        Phenol,
        ParaffinAcid,
        AromaticAcid,
        Olefin,
        NiPorphyrin,
        VPorphyrin
    }
}

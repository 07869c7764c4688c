using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A case: its assays, fluid packages and current units.
    /// </summary>
    public interface IAfamCase
    {
        Guid uuid { get; }
        IEnumerable<IAfamAssay> Assays { get; }
        IAfamAssay CreateAssay(string name);
        IAfamAssay FindAssay(string name);
        IAfamAssay CopyAssay(IAfamAssay assay, string name);
        bool RemoveAssay(IAfamAssay assay);
        List<IAfamAssayRefsys> FluidPackages { get; }
        IAfamAssayRefsys CreateFluidPackage(string name);
        IAfamAssayRefsys FindFluidPackage(string name);
        IAfamAssayRefsys FindFluidPackage(Guid id);
        string DefaultRefsysFP { get; set; }
        IValvariaUnitSet CurrentUnits { get; set; }
    }

    /// <summary>
    /// Gives the global property, unit and component tables.
    /// </summary>
    public interface IAfamCaseManager
    {
        IAfamPropertyList PropertyTable(bool global);
        IAfamUnitTable UnitTable(bool global);
        IAfamComponentList ComponentTable();
        bool CheckSpiralLink();
    }

    public interface IAfamDocument
    {
        IAfamCase GetCurrentCase();
    }

    /// <summary>
    /// The calculation engine that characterizes and recuts assays.
    /// </summary>
    public interface IAfamCalculateAssay
    {
        bool CharacterizeAssay(IAfamAssay assay);
        bool CharacterizeAssayOverWrite(IAfamAssay assay);
        bool SolveBlend(IAfamAssay assay);
        void ReCut(IAfamAssay assay, IAfamPropertiesForCutsTable target);
        int ReCutRefSYSTable(IAfamAssay assay);
        bool CalculateProperty(IAfamAssay assay, IAfamCutDescription cut, IAfamPropertyInstance property, IAfamPropertyValue value);
        bool RefreshMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesUserSelectedList);
        bool IDMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesFoundList);
    }

    /// <summary>
    /// A property plotted against temperature over a cut.
    /// </summary>
    public interface IAfamPlot
    {
        int NumberOfPoints { get; }
        IAfamPropertyValue LowerTemperature { get; }
        IAfamPropertyValue UpperTemperature { get; }
        IAfamGuidePoint this[int i] { get; }
        IEnumerable<IAfamGuidePoint> Values { get; }
    }

    public interface IAfamPIMSSupport
    {
    }

    /// <summary>
    /// The PIMS tables of a case: their assays and property codes.
    /// </summary>
    public interface IAfamPIMSTables
    {
        List<IAfamPIMSTableAssay> PIMSTableAssays { get; }
        List<IAfamCutCrudesPropertyInfo> PropInfoList { get; }
    }

    public interface IAfamPIMSTableAssay
    {
        IAfamCutCrudes CutCrudes { get; }
    }

    /// <summary>
    /// Sample data: an assay built in the current case.
    /// </summary>
    public interface IAfamTestData
    {
        IAfamAssay Assay { get; }
        IAfamCase AfamCase { get; }
        IAfamUnitTable AfamUnitTable { get; }
    }
}

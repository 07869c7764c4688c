/*
 * Builds the case layer: a manager that loads the unit, property and component catalogues once and
 * returns the same instances to every caller, and cases that own lists of assays and fluid
 * packages. The catalogues are built in order, because the property list needs the unit table and
 * the component list needs the property list. A case takes its starting unit set from the manager
 * and creates assays and fluid packages through methods that also add them to its lists. Lookups
 * return the first match by name or id, or null. A fluid package keeps its components in an
 * ordered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// The program's case manager: the property, unit and component catalogues (read from the Data folder beside
    /// this assembly) and the container in which the host registers the engine (IAfamCalculateAssay).
    /// </summary>
    public class AfamCaseManager : IAfamCaseManager
    {
        private readonly AfamUnitTable _unitTable;
        private readonly AfamPropertyList _propertyList;
        private readonly AfamComponentList _componentList;

        /// <summary>
        /// Construction order is required: units, then properties built on the units, then
        /// components built on the properties. The container is only stored; nothing is resolved
        /// from it here.
        /// </summary>
        public AfamCaseManager(IUnityContainer container)
        {
            Container = container;
            _unitTable = new AfamUnitTable("Units.tsv");
            _propertyList = new AfamPropertyList("Properties.tsv", _unitTable);
            _componentList = new AfamComponentList("Components.tsv", _propertyList);
        }

        public IUnityContainer Container { get; private set; }

        /// <summary>Where the program runs (IAfamAssay.GetRunMode).</summary>
        public RunMode RunMode { get; set; }

        /// <summary>
        /// The property catalogue; cases share the global one.
        /// </summary>
        public IAfamPropertyList PropertyTable(bool global)
        {
            // The global argument is ignored; true and false return the same instance.
            return _propertyList;
        }

        /// <summary>
        /// The global argument is ignored here as well, which is why AfamCase can call it with
        /// true.
        /// </summary>
        public IAfamUnitTable UnitTable(bool global)
        {
            return _unitTable;
        }

        /// <summary>
        /// Whether a Spiral crude library is linked to this installation; none is here.
        /// </summary>
        public bool CheckSpiralLink()
        {
            return false;
        }

        /// <summary>
        /// Returns the instance built in the constructor on every call.
        /// </summary>
        public IAfamComponentList ComponentTable()
        {
            return _componentList;
        }
    }

    /// <summary>
    /// A case: its assays, fluid packages and current unit set (SI until set).
    /// </summary>
    public class AfamCase : IAfamCase
    {
        /// <summary>
        /// Exposed only as IEnumerable through Assays; entries are added by CreateAssay and
        /// CopyAssay and removed by RemoveAssay.
        /// </summary>
        private readonly List<IAfamAssay> _assays = new List<IAfamAssay>();

        public AfamCase(AfamCaseManager manager)
        {
            Manager = manager;
            // Every case gets a new Guid.
            uuid = Guid.NewGuid();
            FluidPackages = new List<IAfamAssayRefsys>();
            // Starts from the manager's SI set; the flag passed has no effect.
            CurrentUnits = manager.UnitTable(true).SISet;
        }

        public AfamCaseManager Manager { get; private set; }
        public Guid uuid { get; private set; }

        public IEnumerable<IAfamAssay> Assays
        {
            get { return _assays; }
        }

        public IAfamAssay CreateAssay(string name)
        {
            // The assay is built with this case as owner and added at once. Duplicate names are
            // allowed, and FindAssay then returns the earliest one.
            IAfamAssay assay = new AfamAssay(this, name);
            _assays.Add(assay);
            return assay;
        }

        public IAfamAssay FindAssay(string name)
        {
            // Compares names with ==, so ordinal and case-sensitive; returns null when no assay
            // matches.
            return _assays.FirstOrDefault(a => a.Name == name);
        }

        /// <summary>
        /// A new assay with copies of the assay's raw data, distillation and component tables, and its options.
        /// </summary>
        public IAfamAssay CopyAssay(IAfamAssay assay, string name)
        {
            // The copy is created and added to the case before any data is copied. The casts need
            // the concrete AfamPropertiesForCutsTable and throw InvalidCastException otherwise.
            // Each raw table is created in the copy under the same key.
            IAfamAssay copy = CreateAssay(name);
            foreach (KeyValuePair<string, IAfamPropertiesForCutsTable> table in assay.namedRawDataCuts)
            {
                ((AfamPropertiesForCutsTable)table.Value).CopyInto((AfamPropertiesForCutsTable)copy.CreateRawDataTable(table.Key));
            }
            ((AfamPropertiesForCutsTable)assay.DistillationData).CopyInto((AfamPropertiesForCutsTable)copy.DistillationData);
            ((AfamPropertiesForCutsTable)assay.ComponentData).CopyInto((AfamPropertiesForCutsTable)copy.ComponentData);
            copy.IsBackBlend = assay.IsBackBlend;
            // These four values are assigned directly, with no CopyInto as for the tables.
            copy.MolecularCharacterization = assay.MolecularCharacterization;
            copy.OverWriteType = assay.OverWriteType;
            copy.RefsysFluidPkg = assay.RefsysFluidPkg;
            return copy;
        }

        public bool RemoveAssay(IAfamAssay assay)
        {
            // Returns false when the assay is not in the list, and removes only its first
            // occurrence.
            return _assays.Remove(assay);
        }

        public List<IAfamAssayRefsys> FluidPackages { get; private set; }

        public IAfamAssayRefsys CreateFluidPackage(string name)
        {
            // Package names need not be unique; the name lookup returns the first one added.
            IAfamAssayRefsys fluidPackage = new AfamAssayRefsys(name);
            FluidPackages.Add(fluidPackage);
            return fluidPackage;
        }

        public IAfamAssayRefsys FindFluidPackage(string name)
        {
            return FluidPackages.FirstOrDefault(f => f.FluidPackageName == name);
        }

        public IAfamAssayRefsys FindFluidPackage(Guid id)
        {
            // Each package gets a new Guid in its constructor, so this lookup picks out one
            // package.
            return FluidPackages.FirstOrDefault(f => f.uuid == id);
        }

        /// <summary>
        /// A name only; nothing here checks it against FluidPackages.
        /// </summary>
        public string DefaultRefsysFP { get; set; }
        public IValvariaUnitSet CurrentUnits { get; set; }
    }

    /// <summary>
    /// A fluid package: its components, pure and hypothetical, with their boiling ranges.
    /// </summary>
    public class AfamAssayRefsys : IAfamAssayRefsys
    {
        public AfamAssayRefsys(string name)
        {
            uuid = Guid.NewGuid();
            FluidPackageName = name;
            // A new package starts valid, with an empty component list.
            IsValid = true;
            Complist = new List<IRefsysComponent>();
        }

        public Guid uuid { get; private set; }
        public string FluidPackageName { get; set; }
        public bool IsValid { get; set; }
        public List<IRefsysComponent> Complist { get; set; }

        public IRefsysComponent AddComponent(string name, double ibp, double fbp, string refsysName, bool isHypo)
        {
            // Appending is inserting at index Count, so both paths build the component the same
            // way.
            return AddComponentAt(Complist.Count, name, ibp, fbp, refsysName, isHypo);
        }

        public IRefsysComponent AddComponentAt(int index, string name, double ibp, double fbp, string refsysName, bool isHypo)
        {
            // IBP and FBP are stored as given; nothing checks that ibp is at most fbp.
            IRefsysComponent component = new RefsysComponent { AfamName = name, IBP = ibp, FBP = fbp, RefsysName = refsysName, IsHypo = isHypo };
            // Insert moves later entries up: with 3 components and index 1, the new one takes
            // position 1 and the old ones at 1 and 2 move to 2 and 3. An index below 0 or above
            // Count throws ArgumentOutOfRangeException.
            Complist.Insert(index, component);
            return component;
        }
    }

    public class RefsysComponent : IRefsysComponent
    {
        public string AfamName { get; set; }
        public string RefsysName { get; set; }
        public bool IsHypo { get; set; }
        public double IBP { get; set; }
        public double FBP { get; set; }
    }
}

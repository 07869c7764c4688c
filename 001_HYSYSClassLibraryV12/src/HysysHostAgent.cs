/*
 * Hooks the assay-analysis UI into a process-simulator host when it starts as a plug-in.
 * Initialize loads a library-migration module from the agent's own folder, sets host run-mode
 * options, swaps several document and navigator commands for host-specific ones, installs host
 * services, and subscribes to assay-change events. When assays are created, or when
 * ResetAllPropertyTable is called, each assay view model's characterization and back-blending
 * result children get a property-table view if they lack one. After that, the assay's node context
 * command is replaced. Every service is resolved from the Unity container at call time, so the
 * container must be set before any method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Microsoft.Practices.Composite.Events;
using System.Runtime.InteropServices;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysHostAgent : IHysysHostAgent, BelneLia.TorroRex.UI.Infrastructure.IValvariaPlugIn
    {
        /// <summary>
        /// Set by the constructor and also exposed for Unity property injection, so it may be
        /// assigned again after construction; every resolve in this class goes through it.
        /// </summary>
        protected IUnityContainer _container; [Dependency]
        public IUnityContainer UnityContainer
        {
            get { return _container; }
            set { _container = value; }
        }

        private IEventAggregator _eventAggregator;
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
            set { _eventAggregator = value; }
        }

        /// <summary>
        /// Initialize depends on EventAggregator being set here, because it subscribes to the
        /// assay-change event through it.
        /// </summary>
        public HysysHostAgent(IUnityContainer container, IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            UnityContainer = container;
        }

        /// <summary>
        /// Only AssayCreated changes are handled; every other change type is ignored, and the id
        /// list is passed on as is.
        /// </summary>
        private void OnAssayChange(VALVARIAAssayChangeEventArgs args)
        {
            if (args.ChangedType == VALVARIAAssayChangedType.AssayCreated)
            {
                List<Guid> assaysid = args.AssaysID;
                this.CustomizeHysysDataForNewAddViewModel(assaysid);
            }
        }

        /// <summary>
        /// Ids with no matching assay view model are skipped, so an id for an assay the document
        /// does not show has no effect.
        /// </summary>
        public void CustomizeHysysDataForNewAddViewModel(List<Guid> assaysid)
        {
            IValvariaDocument valvariaDocument = UnityContainer.Resolve<IValvariaDocument>();
            IHysysHostCommand hysysHostCommand = UnityContainer.Resolve<IHysysHostCommand>();

            foreach (var id in assaysid)
            {
                IValvariaViewModel parentViewModel = valvariaDocument.GetAssayViewModelByUUID(id);
                if (parentViewModel != null)
                {
                    foreach (IValvariaViewModel child in parentViewModel.Children)
                    {
                        // Children are matched by their type string, so only these two view-model
                        // types receive a property table.
                        if (String.Equals(child.Type, "ValvariaCharacterizationViewModel") || String.Equals(child.Type, "BackBlendingConventionalResultViewModel"))
                        {
                            IValvariaContentManager contentItem = child as IValvariaContentManager;
                            // The new table is resolved and bound to the parent's data object
                            // before the duplicate check, because the check compares against its
                            // assay uuid; if a match is found the table is simply dropped.
                            IValvariaViewModel tabELE = _container.Resolve<IValvariaViewModel>("VALVARIAPropertyTableViewModel");
                            tabELE.SetDataObject(parentViewModel.GetDataObject());
                            IValvariaUIContent existingContent = null;

                            // The scan does not stop at the first match. Only contents that are
                            // view models holding an assay with the same uuid count as an existing
                            // table.
                            foreach (IValvariaUIContent data in contentItem.AdditionalContents)
                            {
                                if (data is IValvariaViewModel)
                                {
                                    IValvariaAssay aS = tabELE.GetDataObject() as IValvariaAssay;
                                    IValvariaAssay aS2 = (data as IValvariaViewModel).GetDataObject() as IValvariaAssay;
                                    if (aS != null && aS2 != null && Object.Equals(aS.uuid, aS2.uuid))
                                        existingContent = data;
                                }
                            }

                            if (existingContent == null)
                            {
                                // Inserting only when nothing matched means repeated creation
                                // events for the same assay do not stack duplicate tables.
                                contentItem.InsertUIItem(tabELE as IValvariaUIContent);
                            }
                        }
                    }
                    // The node context command is replaced for every found parent, whether or not
                    // a table was inserted.
                    parentViewModel.ResetCommand("GenerateNodeContextCommand", hysysHostCommand.GetCommand("GenerateNodeContextCommand"));
                }
            }
        }

        /// <summary>
        /// Resolves the named back-blending view model, copies the assay name onto it and binds the
        /// assay as its data object.
        /// </summary>
        public IValvariaViewModel CreateBackBlendingAssayViewModel(IValvariaAssay assay)
        {
            IValvariaViewModel backBlendingViewModel = UnityContainer.Resolve<IValvariaViewModel>("HysysBackBlendingAssayViewModel");
            backBlendingViewModel.Name = assay.Name;
            backBlendingViewModel.SetDataObject(assay);
            return backBlendingViewModel;
        }

        /// Use to reset All Property Table View
        public void ResetAllPropertyTable()
        {

            // Same walk as CustomizeHysysDataForNewAddViewModel, but over every assay in the
            // current case instead of a given id list; with no current case it returns at once.
            IValvariaDocument valvariaDocument = UnityContainer.Resolve<IValvariaDocument>();
            IHysysHostCommand hysysHostCommand = UnityContainer.Resolve<IHysysHostCommand>();

            IValvariaCase valvariaCase = valvariaDocument.GetCurrentCase();

            if (valvariaCase == null) return;
            foreach (var assay in valvariaCase.Assays)
            {
                IValvariaViewModel parentViewModel = valvariaDocument.GetAssayViewModelByUUID(assay.uuid);

                if ((parentViewModel != null))
                {
                    foreach (IValvariaViewModel child in parentViewModel.Children)
                    {
                        if (String.Equals(child.Type, "ValvariaCharacterizationViewModel") || String.Equals(child.Type, "BackBlendingConventionalResultViewModel"))
                        {
                            IValvariaContentManager contentItem = child as IValvariaContentManager;
                            // Here the table is resolved only after the duplicate check finds no
                            // match, so no view model is created for assays that already have one.
                            if (contentItem != null)
                            {
                                IValvariaUIContent existingContent = null;
                                foreach (IValvariaUIContent data in contentItem.AdditionalContents)
                                {
                                    if (data is IValvariaViewModel)
                                    {
                                        IValvariaAssay aS2 = (data as IValvariaViewModel).GetDataObject() as IValvariaAssay;

                                        // Matches against the loop's own assay uuid directly,
                                        // rather than against a freshly bound table as the
                                        // id-based method does.
                                        if (assay != null && aS2 != null && Object.Equals(assay.uuid, aS2.uuid))
                                            existingContent = data;
                                    }
                                }

                                if (existingContent == null)
                                {
                                    IValvariaViewModel tabELE = _container.Resolve<IValvariaViewModel>("VALVARIAPropertyTableViewModel");
                                    tabELE.SetDataObject(parentViewModel.GetDataObject());
                                    contentItem.InsertUIItem(tabELE as IValvariaUIContent);
                                }
                            }
                        }
                    }
                    parentViewModel.ResetCommand("GenerateNodeContextCommand", hysysHostCommand.GetCommand("GenerateNodeContextCommand"));
                }
            }
        }

        /// <summary>
        /// The migration module is loaded before the document runs InitializeLibraryMigration, and
        /// the event subscription comes last, after all commands and services are in place. The
        /// method always returns true.
        /// </summary>
        public bool Initialize(object args)
        {
            LoadAdditionalModule();
            BelneLia.TorroRex.UI.Infrastructure.IValvariaDocument valvariaDocument = UnityContainer.Resolve<BelneLia.TorroRex.UI.Infrastructure.IValvariaDocument>();
            valvariaDocument.RunCommand("InitializeLibraryMigration", null);
            BelneLia.TorroRex.UI.Infrastructure.IValvariaOptions options = UnityContainer.Resolve<BelneLia.TorroRex.UI.Infrastructure.IValvariaOptions>();
            options.RunMode = BelneLia.TorroRex.UI.Infrastructure.VALVARIARunMode.Hysys;
            options.IsShowDialogOnTaskBar = true;
            options.IsDebugEnvironment = false;

            IValvariaCaseManager caseManager = UnityContainer.Resolve<IValvariaCaseManager>();
            // Stays false when no case manager resolves, and that value is what
            // SetImportCrudeSuiteVisible receives.
            bool executeResult = false;
            if (caseManager != null)
                executeResult = caseManager.CheckSpiralLink();

            valvariaDocument.RunCommand("InitializeValvariaIntegrator", null);
            valvariaDocument.RunCommand("SetImportCrudeSuiteVisible", executeResult);
            valvariaDocument.DisplayContextRibbon = true;
            valvariaDocument.SetupHelpEvent();

            BelneLia.TorroRex.Utility.VALVARIALicenseMessageService.SetMessageService(new HysysMessageSerivce());

            VALVARIAPropertyFilterService.SetPropertyFilterService(new HysysPropertyFilterService());

            BelneLia.TorroRex.UI.Infrastructure.IValvariaNavigatorTreeNode naviTree = UnityContainer.Resolve<BelneLia.TorroRex.UI.Infrastructure.IValvariaNavigatorTreeNode>();
            naviTree.SetRunMode(BelneLia.TorroRex.UI.Infrastructure.VALVARIARunMode.Hysys);

            IHysysHostCommand hysysHostCommand = UnityContainer.Resolve<IHysysHostCommand>();

            valvariaDocument.ResetCommand("NewAssay", hysysHostCommand.ManuallyEnterCommand);
            // DefaultCharacterizeCommand is pointed at the command the document holds under
            // CharacterMatchWholeCrude, so both names then run the same command object.
            var newCommand = valvariaDocument.GetCommand("CharacterMatchWholeCrude");
            valvariaDocument.ResetCommand("DefaultCharacterizeCommand", newCommand);
            // The navigator's popup hooks are replaced with the host command's versions before and
            // after a popup screen.
            naviTree.ResetCommand("BeforePopupScreenCommand", hysysHostCommand.GetCommand("BeforePopupScreenCommand"));
            naviTree.ResetCommand("AfterPopupScreenCommand", hysysHostCommand.GetCommand("AfterPopupScreenCommand"));

            BelneLia.TorroRex.UI.Infrastructure.VALVARIACreateAssayService.SetCreateAssayService(new BelneLia.TorroRex.UI.Infrastructure.HysysCreateAssayService());
            EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Subscribe(OnAssayChange);

            return true;
        }

        /// <summary>
        /// Stores whatever is assigned; nothing in this class assigns it.
        /// </summary>
        public object Error
        {
            get
            {
                return _error;
            }
            set {_error = value;}
        }

        public Guid ID{get;set;}

        private void InitializeCommands()
        {
        }

        /// <summary>
        /// Run command with arguments
        /// </summary>
        public void RunCommand(string commandname, object args)
        { }

        public void Exit()
        {
            
        }
        public void DoWork(object args)
        {
            
        }

        /// <summary>
        /// A new empty list is built on every call, as is the ModuleAssemblies list below, so
        /// callers cannot change any state held by the agent.
        /// </summary>
        public IEnumerable<IValvariaPlugInCommand> GetUICommandList()
        {
            return new List<IValvariaPlugInCommand>();
        }
        private object _error;

        public List<string> ModuleAssemblies
        {
            get
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Builds a one-entry dictionary keyed by mapping name that points at the migration DLL in
        /// the same folder as the executing assembly, then hands it to DynamicLoadAssembly.
        /// </summary>
        private void LoadAdditionalModule()
        {
            IModuleCatalog catelog = UnityContainer.Resolve<IModuleCatalog>();

            string mainpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Dictionary<string, PlugInInfo> reloadFiles = new Dictionary<string, PlugInInfo>();
            string destAssemblyName = System.IO.Path.Combine(mainpath, @"VALVARIA.LibraryMigration.dll");
            PlugInInfo destAssemblyInfo = new PlugInInfo() { DllName = "VALVARIA.LibraryMigration.dll", DllPath = destAssemblyName, MappingName = "VALVARIA.LibraryMigration", ModuleName = "VALVARIA.LibraryMigration" };
            reloadFiles.Add(destAssemblyInfo.MappingName, destAssemblyInfo);
             
            DynamicLoadAssembly(reloadFiles);
        }


        /// <summary>
        /// For each entry, loads the DLL file and selects its public, non-abstract types that
        /// implement IModule. The Select is lazy, so CreateModuleInfo runs while the modules are
        /// enumerated further down.
        /// </summary>
        public void DynamicLoadAssembly(Dictionary<string, PlugInInfo> dicFilesToLoad)
        {
            IModuleManager moduleManager = UnityContainer.Resolve<IModuleManager>();
            IModuleCatalog moduleCatalog = UnityContainer.Resolve<IModuleCatalog>();

            Type IModuleType = typeof(IModule);
            foreach (var module in dicFilesToLoad)
            {
                try
                {
                    var modules = System.Reflection.Assembly.LoadFile(module.Value.DllPath)
                              .GetExportedTypes()
                              .Where(IModuleType.IsAssignableFrom)
                              .Where(t => t != IModuleType)
                              .Where(t => !t.IsAbstract)
                              .Select(t => CreateModuleInfo(t));

                    // If the catalog already holds a module named as the entry's ModuleName, none
                    // of the assembly's modules are added. Calling this again for the same entry
                    // therefore does not register or load them twice. The check uses the entry's
                    // name, not each discovered type's name.
                    bool isLibraryMigrationLoad = false;
                    foreach (var item in (moduleCatalog as ModuleCatalog).Items)
                        if ((item as ModuleInfo).ModuleName == module.Value.ModuleName)
                            isLibraryMigrationLoad = true;
                    
                    foreach (var item in modules)
                    {
                        if (!isLibraryMigrationLoad)
                        {
                            (moduleCatalog as ModuleCatalog).AddModule(item);
                            // Needed because the modules are registered OnDemand, so adding them
                            // to the catalog alone does not load them.
                            moduleManager.LoadModule(item.ModuleName);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while loading the file, reflecting its types or loading a module
                    // is caught per entry and reported, and the loop continues with the next
                    // entry.
                    BelneLia.TorroRex.Utility.VALVARIAMessageService.HandleMessage("Fail to initialize " + module.Value.DllName + Environment.NewLine + "Please remove it from PlugIn Manager.");
                }
            }
        }

        /// <summary>
        /// The module name defaults to the type's simple name and is overridden by the ModuleName
        /// named argument of a ModuleAttribute. For example, a type MigrationModule with no
        /// attribute gets "MigrationModule", while [Module(ModuleName = "X")] gives "X". The
        /// attribute is found through CustomAttributeData by full type name, which reads the
        /// attribute's metadata without creating an instance of it.
        /// </summary>
        private ModuleInfo CreateModuleInfo(Type type)
        {
            string moduleName = type.Name;
            var moduleAttribute = System.Reflection.CustomAttributeData.GetCustomAttributes(type)
                .FirstOrDefault(cad => cad.Constructor.DeclaringType.FullName == typeof(ModuleAttribute).FullName);
            if (moduleAttribute != null)
            {
                foreach (System.Reflection.CustomAttributeNamedArgument argument in moduleAttribute.NamedArguments)
                {
                    string argumentName = argument.MemberInfo.Name;
                    if (argumentName == "ModuleName")
                    {
                        moduleName = (string)argument.TypedValue.Value;
                        break;
                    }
                }
            }

            // OnDemand keeps the module from loading when it is added to the catalog. Ref records
            // the code base of the type's assembly.
            return new ModuleInfo(moduleName, type.AssemblyQualifiedName) { InitializationMode = InitializationMode.OnDemand, Ref = type.Assembly.CodeBase };
        }
    }
}

// Stand-in for Prism 2 (Microsoft.Practices.Composite), modularity: a module catalog and a module manager
// that builds each module through the Unity container and calls its Initialize, as the shell does at start.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    public enum ModuleState
    {
        NotStarted,
        Initialized
    }

    public class ModuleInfo
    {
        public ModuleInfo()
        {
        }

        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string Ref { get; set; }
        public InitializationMode InitializationMode { get; set; }
        public ModuleState State { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _items = new List<ModuleInfo>();

        public IList<ModuleInfo> Items
        {
            get { return _items; }
        }

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _items; }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            _items.Add(moduleInfo);
        }

        public ModuleCatalog AddModule(Type moduleType)
        {
            ModuleAttribute attribute = (ModuleAttribute)Attribute.GetCustomAttribute(moduleType, typeof(ModuleAttribute));
            string name = attribute != null && attribute.ModuleName != null ? attribute.ModuleName : moduleType.Name;
            AddModule(new ModuleInfo(name, moduleType.AssemblyQualifiedName));
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
        void LoadModule(string moduleName);
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IUnityContainer _container;
        private readonly IModuleCatalog _catalog;

        public ModuleManager(IUnityContainer container, IModuleCatalog catalog)
        {
            _container = container;
            _catalog = catalog;
        }

        public void Run()
        {
            // Modules start in catalog order and the catalog is not validated; Prism validates it
            // (duplicate names, dependency cycles) and orders modules by their dependencies.
            foreach (ModuleInfo info in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
            {
                Initialize(info);
            }
        }

        public void LoadModule(string moduleName)
        {
            ModuleInfo info = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName);
            if (info == null)
            {
                // Prism throws ModuleNotFoundException here instead.
                throw new InvalidOperationException("Module " + moduleName + " is not in the module catalog.");
            }
            Initialize(info);
        }

        private void Initialize(ModuleInfo info)
        {
            if (info.State == ModuleState.Initialized)
            {
                return;
            }
            Type type = Type.GetType(info.ModuleType, true);
            // An exception from Resolve or Initialize escapes as it is and leaves the module
            // NotStarted, while Prism wraps it in ModuleInitializeException.
            IModule module = (IModule)_container.Resolve(type);
            module.Initialize();
            info.State = ModuleState.Initialized;
        }
    }
}

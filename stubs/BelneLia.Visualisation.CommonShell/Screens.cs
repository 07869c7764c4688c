// Stand-in for the CommonShell (BelneLia.Visualisation.CommonShell), screens: what a part asks of the shell to
// show, find, activate and close screens, and the registries the shell hands to each module.
using System;
using System.Collections.Generic;

namespace BelneLia.Visualisation.CommonShell
{
    public enum ShowScreenReuseOptions
    {
        CreateNew,
        ReuseExisting
    }

    public enum ScreenLocation
    {
        Document,
        Floating
    }

    public class ShowScreenOptions
    {
        public bool? CreateNewTab { get; set; }
        public ShowScreenReuseOptions? ReuseExisting { get; set; }
        public ScreenLocation? InitialLocation { get; set; }
    }

    public class ShowScreenEventArgs : EventArgs
    {
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
        public string PaneName { get; set; }
        public bool CreateNewTab { get; set; }
        public ShowScreenReuseOptions ReuseExisting { get; set; }
        public ScreenLocation InitialLocation { get; set; }

        public void ApplyShowScreenOptions(ShowScreenOptions options)
        {
            if (options.CreateNewTab.HasValue)
            {
                CreateNewTab = options.CreateNewTab.Value;
            }
            if (options.ReuseExisting.HasValue)
            {
                ReuseExisting = options.ReuseExisting.Value;
            }
            if (options.InitialLocation.HasValue)
            {
                InitialLocation = options.InitialLocation.Value;
            }
        }
    }

    public interface IScreen
    {
        object ScreenSubject { get; }
    }

    public interface IShellWindow
    {
        IScreen ActiveScreen { get; }
        IScreen FindScreen(Func<IScreen, bool> predicate);
        void ActivateScreen(IScreen screen);
        void CloseScreen(IScreen screen);
    }

    public interface IShellApplication
    {
        IShellWindow ActiveWindow { get; }
    }

    public interface IScreenFactoryCatalog
    {
        void RegisterScreenFactory(string factoryKey, Type screenType);
    }

    public interface ICommonShellViewRegistry
    {
    }

    /// <summary>The shell's catalog: screen types by factory key.</summary>
    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, Type> _factories = new Dictionary<string, Type>();

        public void RegisterScreenFactory(string factoryKey, Type screenType)
        {
            _factories[factoryKey] = screenType;
        }
    }

    /// <summary>The shell's view registry; the parts only keep it.</summary>
    public class CommonShellViewRegistry : ICommonShellViewRegistry
    {
    }
}

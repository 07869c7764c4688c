// Stand-in for the CommonShell (BelneLia.Visualisation.CommonShell), screens: what a part asks of the shell to
// show, find, activate and close screens, and the registries the shell hands to each module; a plain shell
// application whose one window shows a screen for each ShowScreenEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;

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

    /// <summary>A screen of the shell: what it shows.</summary>
    public class Screen : IScreen
    {
        public object ScreenSubject { get; set; }
    }

    /// <summary>A window of the shell: its screens, the last shown or activated one active.</summary>
    public class ShellWindow : IShellWindow
    {
        private readonly List<IScreen> _screens = new List<IScreen>();

        public IScreen ActiveScreen { get; private set; }

        public void ShowScreen(IScreen screen)
        {
            _screens.Add(screen);
            ActiveScreen = screen;
        }

        public IScreen FindScreen(Func<IScreen, bool> predicate)
        {
            return _screens.FirstOrDefault(predicate);
        }

        public void ActivateScreen(IScreen screen)
        {
            ActiveScreen = screen;
        }

        public void CloseScreen(IScreen screen)
        {
            _screens.Remove(screen);
            if (ActiveScreen == screen)
            {
                ActiveScreen = _screens.LastOrDefault();
            }
        }
    }

    /// <summary>The shell with one window, which shows a new screen for each ShowScreenEvent.</summary>
    public class ShellApplication : IShellApplication
    {
        private readonly ShellWindow _window = new ShellWindow();

        public ShellApplication(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ShowScreenEvent>().Subscribe(e => _window.ShowScreen(new Screen { ScreenSubject = e.ScreenSubject }));
        }

        public IShellWindow ActiveWindow
        {
            get { return _window; }
        }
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

/*
 * Creates the host-facing commands as delegate commands and hands some of them out by name. The
 * constructor writes the container and event aggregator into the static helper before building
 * commands, and every command body reads them from there, so a HysysHostCommands instance must
 * exist before any command runs. Most commands turn a navigator node or a view-model Guid into a
 * published event (show screen, focus tab, check and make FCC ready) or into work on the active
 * shell window. The new-assay command runs two document checks, shows a modal dialog, then queues
 * a tab focus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysHostCommands : IHysysHostCommand
    {
        /// <summary>
        /// Stores the services before InitializeCommands, since command bodies resolve everything
        /// through HysysGlobalHelper; building another instance overwrites both statics for all
        /// existing commands.
        /// </summary>
        public HysysHostCommands(IUnityContainer container, IEventAggregator eventAggregator)
        {
            HysysGlobalHelper.UnityContainer = container;
            HysysGlobalHelper.EventAggregator = eventAggregator;

            InitializeCommands();
        }

        public ICommand ManuallyEnterCommand { get; private set; }

        /// <summary>
        /// Runs two named document commands in order and stops unless each leaves Result true; the
        /// same result object is passed to both calls, so it already holds true when the second
        /// starts.
        /// </summary>
        private void ExecuteManuallyEnterCommand(object args)
        {
            var hostcmd = HysysGlobalHelper.UnityContainer.Resolve<IValvariaDocument>();
            var result = new VALVARIACommandGeneralResult();
            hostcmd.RunCommand("CreateFluidPackageWhenNoDefaultFP", result);
            // The pattern match stops on any value other than true, not only on false.
            if (result.Result is not true)
            {
                return;
            }

            hostcmd.RunCommand("CheckFluidPackageWhenAddAssays", result);
            if (result.Result is not true)
            {
                return;
            }

            NewAssayWindowViewModel vm = new NewAssayWindowViewModel();
            // Unity's BuildUp fills injectable members of an object that was created with new, so
            // this is done before the view model is reloaded and handed to the dialog.
            HysysGlobalHelper.UnityContainer.BuildUp(vm);
            vm.ReInitDatas();       // here we use the old way to re-load all assays, as we cannot detect whether there are new added assay or not in HySys

            NewAssayWindow dlg = new NewAssayWindow(HysysGlobalHelper.UnityContainer);
            HysysGlobalHelper.UnityContainer.BuildUp(dlg);
            dlg.ViewModel = vm;
            // ShowDialog blocks until the dialog closes, so the queued action below reads the
            // AssayID and RadioSelection the user left behind.
            dlg.ShowDialog();

            // focus the new spawned tab
            dlg.Dispatcher.BeginInvoke(
                new Action(() => 
                {
                    // This runs later on the dialog's dispatcher at Normal priority, after
                    // ShowDialog has returned, and looks up the document view model for the chosen
                    // assay id.
                    var docmodel = hostcmd.GetAssayViewModelByUUID(vm.AssayID);
                    // Any other selection, or an id with no view model, publishes nothing.
                    if (vm.RadioSelection == 1 && docmodel is not null)  // Only enter assay data manually, change tab and focus
                    {
                        var eventargs = new VALVARIAFocusTabEventArgs()
                        {
                            AllAssayNameList = new List<Guid>() { vm.AssayID },
                            TabName = "Distillation Data",
                            ViewModel = docmodel.GetChildByType("VALVARIAInputViewModel")
                        };

                        // Asks subscribers to focus the named tab for the single new assay,
                        // passing its input child view model.
                        HysysGlobalHelper.EventAggregator.GetEvent<VALVARIAFocusTabEvent>().Publish(eventargs);
                    }
                }),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Resolves the options on every query: the Excel run mode disables the command, and every
        /// other mode, including values not listed, enables it.
        /// </summary>
        private bool CanExecuteManuallyEnterCommand(object args)
        {
            var hostcmd = HysysGlobalHelper.UnityContainer.Resolve<BelneLia.TorroRex.UI.Infrastructure.IValvariaOptions>();
            return hostcmd.RunMode switch
            {
                VALVARIARunMode.Excel => false,
                VALVARIARunMode.HYSYS => true,
                VALVARIARunMode.PIMS => true,
                VALVARIARunMode.TestMode => true,
                _ => true,
            };
        }

        public ICommand GenerateNodeContextCommand { get; private set; }

        private void ExecuteGenerateNodeContextCommand(object args)
        {
            // Any argument other than the expected collection is ignored; calling this twice on
            // the same list adds the make-FCC-ready entry twice.
            if (args is not ObservableCollection<KeyValuePair<string, ICommand>> lst)
                return;

            lst.Add(new KeyValuePair<string, ICommand>(VALVARIABasicScreensResource.MenuItem_MakeFCCReady, this.MakeFCCReadyCommand));
        }

        private bool CanExecuteGenerateNodeContextCommand(object args)
        {
            return true;
        }

        public ICommand OpenCommand { get; private set; }

        /// <summary>
        /// Publishes a show-screen request with CreateNewTab false; arguments that are not
        /// navigator nodes do nothing.
        /// </summary>
        private void ExecuteOpenCommand(object args)
        {
            var node = args as SimpleNavigatorTreeNode;
            if (node is null)
                return;
            var eventArgs = new ShowScreenEventArgs
            {
                ScreenFactoryKey = node.ScreenFactoryKey,
                ScreenSubject = node.ScreenSubject,
                CreateNewTab = false
            };
            HysysGlobalHelper.EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
        }

        private bool CanExecuteOpenCommand(object args)
        {
            return true;
        }

        public ICommand OpenInNewTabCommand { get; private set; }

        /// <summary>
        /// Same as Open but asks for a new tab, with a pane name built from the node key by
        /// MakeLegalPaneName.
        /// </summary>
        private void ExecuteOpenInNewTabCommand(object args)
        {
            var node = args as SimpleNavigatorTreeNode;
            if (node is null)
                return;
            var eventArgs = new ShowScreenEventArgs
            {
                ScreenFactoryKey = node.ScreenFactoryKey,
                ScreenSubject = node.ScreenSubject,
                PaneName = VALVARIABasicViewModel.MakeLegalPaneName(node.Key),
                CreateNewTab = true
            };
            HysysGlobalHelper.EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
        }

        private bool CanExecuteOpenInNewTabCommand(object args)
        {
            return true;
        }

        public ICommand BeforePopupScreenCommand { get; private set; }

        /// <summary>
        /// Closes the active screen only when no screen in the active window has a VALVARIA subject
        /// whose ViewModelId equals the given Guid; if a match exists, nothing is closed.
        /// </summary>
        private void ExecuteBeforePopupScreenCommand(object args)
        {
            //double check the chosen view
            if (args is not Guid screenvmid)
                return;

            //enhance the popup progress
            var shell = HysysGlobalHelper.UnityContainer.Resolve<IShellApplication>();
            // A null shell, window or active screen at any step makes the command a no-op.
            if (shell is not null)
            {
                var win = shell.ActiveWindow;
                if (win is not null)
                {
                    var screen = win.ActiveScreen;
                    if (screen is not null)
                    {
                        if (win.FindScreen(s =>
                        {
                            // object.Equals compares the boxed Guids by value, so a subject with a
                            // null or different id does not match.
                            return s.ScreenSubject is VALVARIAScreenSubject subject
                            && (object.Equals(subject.ViewModelId, screenvmid));
                        }) is null)
                        {
                            win.CloseScreen(screen);
                        }
                    }
                }
            }
        }

        private bool CanExecuteBeforePopupScreenCommand(object args)
        {
            return true;
        }

        public ICommand AfterPopupScreenCommand { get; private set; }

        private void ExecuteAfterPopupScreenCommand(object args)
        {
            //double check the chosen view
            if (args is not Guid screenvmid)
                return;

            // Finds the screen whose subject carries the given Guid and, when found, queues its
            // activation.
            var app = HysysGlobalHelper.UnityContainer.Resolve<IShellApplication>();
            if (app is not null)
            {
                var win = app.ActiveWindow;
                if (win is not null)
                {
                    var screen = win.FindScreen(s =>
                    {
                        return s.ScreenSubject is VALVARIAScreenSubject subject
                        && (object.Equals(subject.ViewModelId, screenvmid));
                    });

                    // Activation is queued at Input priority only when the active window is also a
                    // WPF Window; the queued action reads app.ActiveWindow again when it runs.
                    if (screen is not null && win is Window win_)
                    {
                        //focus to the target tab
                        win_.Dispatcher.BeginInvoke(
                            new Action(() => { app.ActiveWindow.ActivateScreen(screen); }),
                            DispatcherPriority.Input);
                    }
                }
            }
        }

        private bool CanExecuteAfterPopupScreenCommand(object args)
        {
            return true;
        }

        public ICommand MakeFCCReadyCommand { get; private set; }

        /// <summary>
        /// Turns a navigator node into an assay: the node key must parse as a Guid, which is then
        /// matched against the DataId of items under the first child of the current case model.
        /// </summary>
        private void ExecuteMakeFCCReadyCommand(object args)
        {
            var node = args as SimpleNavigatorTreeNode;
            if (node is null)
                return;

            // A key such as a folder name that is not a Guid ends the command here.
            if (!Guid.TryParse(node.Key, out var uuid))
                return;

            var docmodel = HysysGlobalHelper.UnityContainer.Resolve<IValvariaDocument>();
            var imodel = docmodel.GetCurrentCaseModel();
            if (imodel is null)
                return;

            IValvariaViewModel selectnode = null;
            // With no children the search is skipped, selectnode stays null and the method
            // returns; otherwise the first matching item wins.
            if (imodel.Children.Count > 0)
            {
                //Get the Assays List
                foreach (var item in imodel.Children[0].Children)
                {
                    if (object.Equals(item.DataId, uuid))
                    {
                        selectnode = item;
                        break;
                    }
                }
            }

            if (selectnode is null)
                return;
            //check fps
            var checkevent = new HysysCheckFCCReadyEventArgs()
            {
                IsReady = false,
                RefsysFluidPkg = ((selectnode.GetDataObject()) as IValvariaAssay).RefsysFluidPkg
            };

            // The check relies on a handler setting IsReady on this same object before Publish
            // returns; if none does, IsReady stays false and the make-ready event is published.
            HysysGlobalHelper.EventAggregator.GetEvent<HysysCheckFCCReadyEvent>().Publish(checkevent);

            if (!checkevent.IsReady)
            {
                // Saves the current override cursor so the finally block puts it back after the
                // make-ready publish, whether it returns normally or throws; an exception is
                // caught and ignored.
                var cursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    var evCall = new HysysMakeFCCReadyEventArgs()
                    {
                        TargetAssay = (selectnode.GetDataObject()) as IValvariaAssay
                    };

                    HysysGlobalHelper.EventAggregator.GetEvent<HysysMakeFCCReadyEvent>().Publish(evCall);
                    return;
                }
                catch (Exception)
                {
                }
                finally
                {
                    Mouse.OverrideCursor = cursor;
                }
            }
        }

        private bool CanExecuteMakeFCCReadyCommand(object args)
        {
            return true;
        }

        /// <summary>
        /// Clears the static DataInMemory each time an instance is built, then wraps each
        /// execute/can-execute pair; MakeFCCReadyCommand is reached through the context-menu list
        /// rather than GetCommand.
        /// </summary>
        private void InitializeCommands()
        {
            NewAssayWindowViewModel.DataInMemory = null;
            ManuallyEnterCommand = new DelegateCommand<object>(ExecuteManuallyEnterCommand, CanExecuteManuallyEnterCommand);
            GenerateNodeContextCommand = new DelegateCommand<object>(ExecuteGenerateNodeContextCommand, CanExecuteGenerateNodeContextCommand);
            OpenCommand = new DelegateCommand<object>(ExecuteOpenCommand, CanExecuteOpenCommand);
            OpenInNewTabCommand = new DelegateCommand<object>(ExecuteOpenInNewTabCommand, CanExecuteOpenInNewTabCommand);
            MakeFCCReadyCommand = new DelegateCommand<object>(ExecuteMakeFCCReadyCommand, CanExecuteMakeFCCReadyCommand);
            BeforePopupScreenCommand = new DelegateCommand<object>(ExecuteBeforePopupScreenCommand, CanExecuteBeforePopupScreenCommand);
            AfterPopupScreenCommand = new DelegateCommand<object>(ExecuteAfterPopupScreenCommand, CanExecuteAfterPopupScreenCommand);
        }

        /// <summary>
        /// Case-sensitive ordinal match; "NewAssay" maps to ManuallyEnterCommand, and any other
        /// name, including null, returns null.
        /// </summary>
        public ICommand GetCommand(string cmdname)
        {
            if (string.Equals(cmdname, "GenerateNodeContextCommand"))
                return GenerateNodeContextCommand;
            else if (string.Equals(cmdname, "NewAssay"))
                return ManuallyEnterCommand;
            else if (string.Equals(cmdname, "BeforePopupScreenCommand"))
                return this.BeforePopupScreenCommand;
            else if (string.Equals(cmdname, "AfterPopupScreenCommand"))
                return this.AfterPopupScreenCommand;
            return null;
        }
    }
}

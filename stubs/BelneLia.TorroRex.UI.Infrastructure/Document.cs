// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), document and options:
// what the parts ask of the shell's document (current case, its view models, commands) and of its options.
using System;
using System.Windows.Input;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public enum VALVARIARunMode
    {
        Excel,
        HYSYS,
        Hysys = HYSYS,
        PIMS,
        TestMode
    }

    /// <summary>The shell's document: the domain document (current case) with its view models and commands.</summary>
    public interface IValvariaDocument : IAfamDocument
    {
        IValvariaViewModel GetCurrentCaseModel();
        IValvariaViewModel GetAssayViewModelByUUID(Guid assayId);
        void RunCommand(string commandName, object args);
        ICommand GetCommand(string commandName);
        void ResetCommand(string commandName, ICommand command);
        bool DisplayContextRibbon { get; set; }
        void SetupHelpEvent();
    }

    public interface IValvariaOptions
    {
        VALVARIARunMode RunMode { get; set; }
        bool IsShowDialogOnTaskBar { get; set; }
        bool IsDebugEnvironment { get; set; }
    }

    public interface IValvariaNavigatorTreeNode
    {
        void SetRunMode(VALVARIARunMode runMode);
        void ResetCommand(string commandName, ICommand command);
    }

    /// <summary>Carries the answer of a document command back to the caller.</summary>
    public class VALVARIACommandGeneralResult
    {
        public object Result { get; set; }
    }
}

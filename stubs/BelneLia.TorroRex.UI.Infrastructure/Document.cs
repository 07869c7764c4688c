// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), document and options:
// what the parts ask of the shell's document (current case, its view models, commands) and of its options; a plain
// document over one current case with its case tree (the case node, whose first child holds the assay nodes).
using System;
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>
    /// The shell's document over its current case: the case tree (the case node; its first child, "Assays", holds the
    /// assay nodes) and the commands by name, which hosts and plug-ins reset and run.
    /// </summary>
    public class ValvariaDocument : IValvariaDocument
    {
        private readonly IAfamCase _case;
        private readonly VALVARIACaseViewModel _caseModel = new VALVARIACaseViewModel { Name = "Case" };
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public ValvariaDocument(IAfamCase afamCase)
        {
            _case = afamCase;
            _caseModel.SetDataObject(afamCase);
            _caseModel.Children.Add(new AFAMBasicViewModel { Name = "Assays", Parent = _caseModel });
        }

        public IAfamCase GetCurrentCase()
        {
            return _case;
        }

        public IValvariaViewModel GetCurrentCaseModel()
        {
            return _caseModel;
        }

        /// <summary>The assay's node in the case tree; null when the tree holds none.</summary>
        public IValvariaViewModel GetAssayViewModelByUUID(Guid assayId)
        {
            return _caseModel.Children[0].Children.FirstOrDefault(vm => vm.GetDataObject() is IAfamAssay assay && assay.uuid == assayId);
        }

        public void RunCommand(string commandName, object args)
        {
            ICommand command = GetCommand(commandName);
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }

        public ICommand GetCommand(string commandName)
        {
            ICommand command;
            return _commands.TryGetValue(commandName, out command) ? command : null;
        }

        public void ResetCommand(string commandName, ICommand command)
        {
            _commands[commandName] = command;
        }

        public bool DisplayContextRibbon { get; set; }

        public void SetupHelpEvent()
        {
        }
    }

    public class ValvariaOptions : IValvariaOptions
    {
        public VALVARIARunMode RunMode { get; set; }
        public bool IsShowDialogOnTaskBar { get; set; }
        public bool IsDebugEnvironment { get; set; }
    }

    /// <summary>The shell's navigator tree; it has no screens here, so it keeps nothing.</summary>
    public class ValvariaNavigatorTreeNode : IValvariaNavigatorTreeNode
    {
        public void SetRunMode(VALVARIARunMode runMode)
        {
        }

        public void ResetCommand(string commandName, ICommand command)
        {
        }
    }

    /// <summary>Carries the answer of a document command back to the caller.</summary>
    public class VALVARIACommandGeneralResult
    {
        public object Result { get; set; }
    }
}

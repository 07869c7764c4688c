// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), view models: the view-model
// contract of the assay tree, a plain base view model keeping its data object, children and commands, and the
// view models, screen subjects and screens that 001 registers or opens; a plain case node that keeps a node for each assay
// of the case, a plain assay node with its characterization view and its characterize commands, a plain back-blending
// assay node, and a property manager that opens its screen on the property to edit.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaUIContent
    {
    }

    public interface IValvariaViewModel
    {
        string Name { get; set; }
        string Type { get; }
        Guid DataId { get; }
        IValvariaViewModel Parent { get; set; }
        ObservableCollection<IValvariaViewModel> Children { get; }
        object GetDataObject();
        void SetDataObject(object data);
        IValvariaViewModel GetChildByType(string type);
        void RunCommand(string commandName, object args);
        void ResetCommand(string commandName, ICommand command);
        void UpdateChildren();
    }

    public interface IValvariaContentManager
    {
        IEnumerable<IValvariaUIContent> AdditionalContents { get; }
        void InsertUIItem(IValvariaUIContent item);
    }

    public class AFAMBasicViewModel : IValvariaViewModel, IValvariaUIContent
    {
        private readonly ObservableCollection<IValvariaViewModel> _children = new ObservableCollection<IValvariaViewModel>();
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
        private object _data;

        public string Name { get; set; }

        public string Type
        {
            get { return GetType().Name; }
        }

        public Guid DataId { get; set; }

        public IValvariaViewModel Parent { get; set; }

        public ObservableCollection<IValvariaViewModel> Children
        {
            get { return _children; }
        }

        public object GetDataObject()
        {
            return _data;
        }

        public void SetDataObject(object data)
        {
            _data = data;
        }

        public IValvariaViewModel GetChildByType(string type)
        {
            return _children.FirstOrDefault(c => string.Equals(c.Type, type));
        }

        public void RunCommand(string commandName, object args)
        {
            ICommand command;
            if (_commands.TryGetValue(commandName, out command) && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }

        public void ResetCommand(string commandName, ICommand command)
        {
            _commands[commandName] = command;
        }

        public virtual void UpdateChildren()
        {
        }

        /// <summary>A pane name keeps letters, digits and '_' only and does not start with a digit.</summary>
        public static string MakeLegalPaneName(string name)
        {
            StringBuilder legal = new StringBuilder();
            foreach (char c in name)
            {
                legal.Append(char.IsLetterOrDigit(c) ? c : '_');
            }
            if (legal.Length == 0 || char.IsDigit(legal[0]))
            {
                legal.Insert(0, '_');
            }
            return legal.ToString();
        }
    }

    public class VALVARIAPropertyTableViewModel : AFAMBasicViewModel
    {
    }

    /// <summary>
    /// The case's node in the case tree (its data object the case); its first child, "Assays", holds the assay nodes.
    /// </summary>
    public class VALVARIACaseViewModel : AFAMBasicViewModel
    {
        /// <summary>Brings the assay nodes in line with the case's assays: a new assay gets its node, a removed one loses it.</summary>
        public override void UpdateChildren()
        {
            IAfamCase afamCase = (IAfamCase)GetDataObject();
            IValvariaViewModel assays = Children[0];
            foreach (IValvariaViewModel node in assays.Children.Where(n => n.GetDataObject() is IAfamAssay assay && !afamCase.Assays.Contains(assay)).ToList())
            {
                assays.Children.Remove(node);
            }
            foreach (IAfamAssay assay in afamCase.Assays.Where(a => !assays.Children.Any(n => n.GetDataObject() == a)))
            {
                VALVARIAAssayViewModel node = new VALVARIAAssayViewModel { Name = assay.Name, Parent = assays };
                node.SetDataObject(assay);
                assays.Children.Add(node);
            }
        }
    }

    /// <summary>
    /// The shell's property manager: editing a user property (HYSYS asks for it) opens the property manager's screen on it.
    /// </summary>
    public class VALVARIAPropertyManagerViewModel : AFAMBasicViewModel
    {
        public const string ScreenFactoryKey = "VALVARIAPropertyManagerScreen";

        public VALVARIAPropertyManagerViewModel(IEventAggregator eventAggregator)
        {
            ResetCommand("EditUserPropertyInHysys", new DelegateCommand<object>(property =>
                eventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs { ScreenFactoryKey = ScreenFactoryKey, ScreenSubject = property })));
        }
    }

    /// <summary>
    /// An assay's node in the case tree, with its characterization view. Its characterize commands (by cut and by bulk
    /// properties) characterize its assay; matching the bulk properties is the shell's, here the assay characterizes as it does.
    /// </summary>
    public class VALVARIAAssayViewModel : AFAMBasicViewModel
    {
        public VALVARIAAssayViewModel()
        {
            Children.Add(new ValvariaCharacterizationViewModel { Parent = this });
            ResetCommand(VALVARIABasicScreensResource.MenuItem_CharacterizeAllAssaysCutProperties, new DelegateCommand<object>(args => Characterize()));
            ResetCommand(VALVARIABasicScreensResource.MenuItem_CharacterizeAllAssaysBulkProperties, new DelegateCommand<object>(args => Characterize()));
        }

        private void Characterize()
        {
            ((IAfamAssay)GetDataObject()).Characterize();
        }
    }

    /// <summary>A back-blending assay's node in the case tree.</summary>
    public class HysysBackBlendingAssayViewModel : AFAMBasicViewModel
    {
    }

    /// <summary>The characterization view of an assay, holding the extra tabs a host adds.</summary>
    public class ValvariaCharacterizationViewModel : AFAMBasicViewModel, IValvariaContentManager
    {
        private readonly List<IValvariaUIContent> _contents = new List<IValvariaUIContent>();

        public IEnumerable<IValvariaUIContent> AdditionalContents
        {
            get { return _contents; }
        }

        public void InsertUIItem(IValvariaUIContent item)
        {
            _contents.Add(item);
        }
    }

    public class TreeNavigatorViewModel
    {
    }

    public class SimpleNavigatorTreeNode
    {
        public string Key { get; set; }
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
    }

    public class VALVARIAScreenSubject
    {
        public Guid ViewModelId { get; set; }
    }

    public class AFAMAssayWatcherScreenSubject
    {
        public IValvariaViewModel ViewModel { get; set; }
        public string StreamName { get; set; }
    }

    public class VALVARIAAssayWatcherScreen
    {
        public const string FactoryKey = "AFAMAssayWatcherScreenFactory";
    }

    public interface IAfamAssayWatcher
    {
        void GenerateAssayWatcherData(Guid assayid, string streamname);
    }

    public interface IAfamPlotGenerator
    {
        void InitPlotGraph(IValvariaViewModel plotViewModel);
    }

    public class AFAMAssayWatcherViewModel : AFAMBasicViewModel
    {
        public AFAMAssayWatcherViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            TreeNavigators = new ObservableCollection<TreeNavigatorViewModel>();
        }

        public IUnityContainer UnityContainer { get; private set; }
        public IEventAggregator EventAggregator { get; private set; }
        public IValvariaViewModel AssayViewModel { get; set; }

        public IAfamAssay Assay
        {
            get { return AssayViewModel == null ? null : AssayViewModel.GetDataObject() as IAfamAssay; }
        }

        public ObservableCollection<TreeNavigatorViewModel> TreeNavigators { get; private set; }
        public TreeNavigatorViewModel DefaultSltedNavTreeNode { get; set; }
        public TreeNavigatorViewModel ForMolecularMethodNavTreeNode { get; set; }
        public TreeNavigatorViewModel PlotTabitemDockableNavTreeNode { get; set; }
        public IAfamCommonControl DefaultSltedNavTreeNodeHostControl { get; set; }
        public IAfamCommonControl ForMolecularMethodHostControl { get; set; }
        public IAfamCommonControl PlotTabItemHostControl { get; set; }

        public void NavigateToNavTreeNode(TreeNavigatorViewModel node)
        {
        }

        public IAfamCommonControl GetContextControlByNavTreeNode(TreeNavigatorViewModel node)
        {
            if (node == ForMolecularMethodNavTreeNode)
            {
                return ForMolecularMethodHostControl;
            }
            if (node == PlotTabitemDockableNavTreeNode)
            {
                return PlotTabItemHostControl;
            }
            return DefaultSltedNavTreeNodeHostControl;
        }
    }

    public class NewAssayWindowViewModel
    {
        public static object DataInMemory { get; set; }

        public Guid AssayID { get; set; }
        public int RadioSelection { get; set; }
        public bool IsSimEnv { get; set; }
        public object AssayOwnerStreamHandler { get; set; }
        public string SelectedFluidPackage { get; set; }

        public void ReInitDatas()
        {
        }
    }
}

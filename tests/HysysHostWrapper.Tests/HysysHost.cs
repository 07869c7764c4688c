using System;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The plug-in joined to the shell and to HYSYS as examples/AfamHost joins them: the shell's start is the program's own
    /// (AfamHost.Program.Start: the container, event aggregator, the shell's stand-ins, the document over a current case,
    /// the engine, the shell's view models and import, the modules). HYSYS's side: a fluid package is usable with at least
    /// three hypothetical components; the adaptor creates the helper and the object link with new.
    /// </summary>
    public class HysysHost
    {
        /// <summary>
        /// The container comes from the program's own start, so the registrations are those the
        /// real shell gets.
        /// </summary>
        public readonly IUnityContainer Container = AfamHost.Program.Start();
        public readonly EventAggregator EventAggregator;
        public readonly ShellApplication Shell;
        public readonly ValvariaOptions Options;
        public readonly ValvariaDocument Document;
        public readonly AfamCase Case;

        public HysysHost()
        {
            EventAggregator = (EventAggregator)Container.Resolve<IEventAggregator>();
            Shell = (ShellApplication)Container.Resolve<IShellApplication>();
            Options = (ValvariaOptions)Container.Resolve<IValvariaOptions>();
            Document = (ValvariaDocument)Container.Resolve<IValvariaDocument>();
            Case = (AfamCase)Document.GetCurrentCase();

            // Stands in for HYSYS's answer. A package is valid only with at least three hypo
            // components, and FluidPackageHysysCannotUseIsInvalid depends on this count.
            EventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Subscribe(e =>
                e.IsValid = Case.FindFluidPackage(e.FluidPackageId).Complist.Count(c => c.IsHypo) >= 3);
        }

        public HysysPropertyTableHelper Helper()
        {
            // A new helper on every call, as the adaptor makes it; anything tests share lives in
            // the case, not in the helper.
            return new HysysPropertyTableHelper(Container, EventAggregator);
        }

        public HysysObjectLinkSupport ObjectLink()
        {
            return new HysysObjectLinkSupport(Container, EventAggregator);
        }

        /// <summary>The path of a file under data.</summary>
        public static string DataFile(string name)
        {
            // CodeBase is a URI; LocalPath turns it into a file path, so data is found beside the
            // test assembly whatever the working directory.
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(HysysHost).Assembly.CodeBase).LocalPath), "data", name);
        }

        public static string ReadData(string name)
        {
            return File.ReadAllText(DataFile(name));
        }
    }
}

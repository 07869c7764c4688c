// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure.DataType): the options of the
// new-assay commands.
namespace BelneLia.TorroRex.UI.Infrastructure.DataType
{
    public class VALVARIANewAssaysOptions
    {
        public bool IsSimEnv { get; set; }
        public bool IsMultiAssaysRestricted { get; set; }
        public object AssayOwnerStreamHandler { get; set; }
        public string AssociatedFluidPackageName { get; set; }
    }
}

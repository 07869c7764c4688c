/*
 * Exposes commands looked up by name, plus a separate manual-entry command.
 */
using System.Windows.Input;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public interface IHysysHostCommand
    {
        ICommand GetCommand(string cmdname);
        ICommand ManuallyEnterCommand { get; }
    }
}

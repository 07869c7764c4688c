// Stand-in for the shell's utilities (BelneLia.TorroRex.Utility): message services (the default one writes the
// message to standard error, since WPF does not run on Mono) and the grid context-menu builder.
using System;
using BelneLia.TorroRex.GridControls.EventArgs;

namespace BelneLia.TorroRex.Utility
{
    public class VALVARIADefalultMessageService
    {
        public virtual void HandleMessage(string message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class VALVARIAMessageService
    {
        private static VALVARIADefalultMessageService _service = new VALVARIADefalultMessageService();

        public static void HandleMessage(string message)
        {
            _service.HandleMessage(message);
        }
    }

    public static class VALVARIALicenseMessageService
    {
        private static VALVARIADefalultMessageService _service = new VALVARIADefalultMessageService();

        public static void SetMessageService(VALVARIADefalultMessageService service)
        {
            _service = service;
        }
    }

    public class GenericContextMenuBuilder
    {
        public void BuildMainGridDefaultContextMenu(object sender, DefaultContextMenuEventArgs e)
        {
        }
    }
}

// Stand-in for the shell's UI infrastructure (BelneLia.TorroRex.UI.Infrastructure), plug-ins and services: the
// plug-in contract the VALVARIA plug-in manager calls, and the places where a host installs its own services.
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaPlugIn
    {
        bool Initialize(object args);
    }

    public interface IValvariaPlugInCommand
    {
    }

    public interface IValvariaUIPrpertyFilter
    {
        bool IsFilterOut(IAfamProperty prop);
    }

    public static class VALVARIAPropertyFilterService
    {
        private static IValvariaUIPrpertyFilter _filter;

        public static void SetPropertyFilterService(IValvariaUIPrpertyFilter filter)
        {
            _filter = filter;
        }
    }

    public class VALVARIACreateAssayService
    {
        private static VALVARIACreateAssayService _service;

        public static void SetCreateAssayService(VALVARIACreateAssayService service)
        {
            _service = service;
        }
    }

    public class HysysCreateAssayService : VALVARIACreateAssayService
    {
    }
}

using Unity;

using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.AfamPIMSSupport
{
    /// <summary>
    /// The PIMS support service that AfamPIMSSupportModule registers in the container.
    /// </summary>
    public class AfamPIMSSupport : IAfamPIMSSupport
    {
        private IUnityContainer _container;

        /// <summary>
        /// Keeps the container it is given; the module passes in its own container.
        /// </summary>
        public AfamPIMSSupport(IUnityContainer container)
        {
            _container = container;
        }
    }
}

using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ZalreLin;

namespace ServiceModuleLibrary
{
    /// <summary>
    /// Hands out the helper of each handler. The service box helper is one per process; the
    /// Nucleus and Reveal helpers work over the device of the connected service box, one at a
    /// time, and are made again when it changes. With Settings.UseMockServiceLib on, the mock
    /// helpers stand in for the service module and the appliance.
    /// </summary>
    public static class ServiceModuleFactory
    {
        private static readonly object _lock = new object();
        private static ServiceBoxHelper _serviceBoxHelper;
        private static NucleusHelper _nucleusHelper;
        private static RevealHelper _revealHelper;
        private static IDevice _helpersDevice;
        private static MockServiceBoxHelper _mockServiceBoxHelper;
        private static MockNucleusHelper _mockNucleusHelper;
        private static MockRevealHelper _mockRevealHelper;

        public static IServiceModHelper GetInstance(HANDLER handler)
        {
            lock (_lock)
            {
                if (Settings.UseMockServiceLib)
                {
                    switch (handler)
                    {
                        case HANDLER.NUCLEUS_HANDLER:
                            if (_mockNucleusHelper == null) _mockNucleusHelper = new MockNucleusHelper();
                            return _mockNucleusHelper;
                        case HANDLER.REVEAL_HANDLER:
                            if (_mockRevealHelper == null) _mockRevealHelper = new MockRevealHelper();
                            return _mockRevealHelper;
                        default:
                            if (_mockServiceBoxHelper == null) _mockServiceBoxHelper = new MockServiceBoxHelper();
                            return _mockServiceBoxHelper;
                    }
                }

                if (_serviceBoxHelper == null) _serviceBoxHelper = new ServiceBoxHelper();
                if (handler == HANDLER.SERVICEBOX_HANDLER)
                {
                    return _serviceBoxHelper;
                }

                IDevice device = (IDevice)_serviceBoxHelper.GetDevice();
                if (device != _helpersDevice)
                {
                    _nucleusHelper?.Dispose();
                    _revealHelper?.Dispose();
                    _nucleusHelper = null;
                    _revealHelper = null;
                    _helpersDevice = device;
                }
                // Both helpers take the device's messages, and a message taken by one is lost to
                // the other: only the helper asked for is kept.
                if (handler == HANDLER.NUCLEUS_HANDLER)
                {
                    _revealHelper?.Dispose();
                    _revealHelper = null;
                    if (_nucleusHelper == null) _nucleusHelper = new NucleusHelper(device);
                    return _nucleusHelper;
                }
                _nucleusHelper?.Dispose();
                _nucleusHelper = null;
                if (_revealHelper == null) _revealHelper = new RevealHelper(device);
                return _revealHelper;
            }
        }
    }
}

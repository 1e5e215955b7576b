// Stand-in for the host framework's devices: the system device and its sub-devices, each with a
// parameters manager, an extra-data parameters manager, the drive's protocols manager and the
// synchronous and asynchronous services registered on it by id.
using System.Collections.Generic;
using System.Diagnostics;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ArchitectureLayer.Services.Exceptions;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IArchitectureElement
    {
        Dictionary<string, IDeviceBrick> SubDevices { get; }

        ParametersManagerBrick ParametersManager { get; }

        ParametersManagerBrick ExtraDataParametersManager { get; }

        IProtocolsManagerPort ProtocolsManager { get; }

        bool SynchronousServiceExists(string serviceId);

        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);

        void EndSynchronousDeviceService(string serviceId, object[] arguments);

        bool AsynchronousServiceExists(string serviceId);

        bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] arguments);

        bool StopAsynchronousDeviceService(string serviceId);
    }

    public class DeviceBrick : IDeviceBrick
    {
        public ParametersManagerBrick extraDataParametersManager;

        public DeviceBrick(string fullId, Kernel kernel, ParametersManagerBrick parametersManager)
        {
            FullId = fullId;
            Kernel = kernel;
            ParametersManager = parametersManager;
            extraDataParametersManager = new ParametersManagerBrick();
            ProtocolsManager = new ProtocolsManager(kernel.Drive);
        }

        public string FullId { get; }

        /// <summary>The last part of <see cref="FullId"/>.</summary>
        public string Id => FullId.Substring(FullId.LastIndexOf('/') + 1);

        public Kernel Kernel { get; }

        public Dictionary<string, IDeviceBrick> SubDevices { get; } = new Dictionary<string, IDeviceBrick>();

        public ParametersManagerBrick ParametersManager { get; }

        public ParametersManagerBrick ExtraDataParametersManager => extraDataParametersManager;

        public IProtocolsManagerPort ProtocolsManager { get; }

        public Dictionary<string, SynchronousService> SynchronousServices { get; } = new Dictionary<string, SynchronousService>();

        public Dictionary<string, AsynchronousService> AsynchronousServices { get; } = new Dictionary<string, AsynchronousService>();

        public bool SynchronousServiceExists(string serviceId) => SynchronousServices.ContainsKey(serviceId);

        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments) =>
            SynchronousServices.TryGetValue(serviceId, out SynchronousService service)
                ? service.Execute(arguments)
                : throw new ServiceNotFoundException(serviceId);

        public void EndSynchronousDeviceService(string serviceId, object[] arguments)
        {
            if (SynchronousServices.TryGetValue(serviceId, out SynchronousService service))
            {
                service.End(arguments);
            }
        }

        public bool AsynchronousServiceExists(string serviceId) => AsynchronousServices.ContainsKey(serviceId);

        public bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] arguments)
        {
            Trace.WriteLine($"start {FullId} {serviceId}");
            return AsynchronousServices.TryGetValue(serviceId, out AsynchronousService service)
                ? service.Start(arguments)
                : throw new ServiceNotFoundException(serviceId);
        }

        public bool StopAsynchronousDeviceService(string serviceId)
        {
            Trace.WriteLine($"stop {FullId} {serviceId}");
            return AsynchronousServices.TryGetValue(serviceId, out AsynchronousService service)
                ? service.Stop()
                : throw new ServiceNotFoundException(serviceId);
        }
    }

    public class SystemDeviceBrick : DeviceBrick
    {
        public SystemDeviceBrick(string fullId, Kernel kernel, ParametersManagerBrick parametersManager)
            : base(fullId, kernel, parametersManager)
        {
        }

        public IProtocolsManagerPort ProtocolManager => ProtocolsManager;
    }
}

// Stand-in for the host framework's system-device service bases and the data they exchange: the
// Modbus TCP channels service, the update of the topology from the physical drive, and the device
// structure that an export hands back.
using System.Collections.Generic;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.System
{
    public abstract class GetModbusTCPChannels : SynchronousService
    {
        protected GetModbusTCPChannels(IServiceOwner owner) : base("GetModbusTCPChannels", owner)
        {
        }
    }

    public abstract class UpdateTopologyFromPhysical : SynchronousService
    {
        protected readonly IDeviceBrick systemDevice;
        protected readonly ParametersManagerBrick parametersManager;

        protected UpdateTopologyFromPhysical(string id, IDeviceBrick owner) : base(id, owner)
        {
            systemDevice = owner;
            parametersManager = owner.ParametersManager;
        }

        /// <summary>Whether the project's topology matches the connected one; set by the host.</summary>
        public bool IsTopologyMatch { get; set; }

        public abstract bool UpdateTopologyData(object[] updateTopoArguments);

        protected override object[] DoExecute(params object[] arguments) => new object[] { UpdateTopologyData(arguments) };
    }

    public class LoaderConfigWrapper
    {
        public string ConfigName { get; set; }

        public Dictionary<string, string> ConfigFiles { get; set; } = new Dictionary<string, string>();
    }

    public class DeviceStructure
    {
        public List<LoaderConfigWrapper> Configuration { get; set; } = new List<LoaderConfigWrapper>();

        public string DeviceID { get; set; }

        public string Slot { get; set; }

        public string CompatibilityData { get; set; }
    }
}

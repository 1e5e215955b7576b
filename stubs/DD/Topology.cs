// Stand-in for the host framework's topology base: candidates (a module id, the attribute that
// receives it, and the conditions on the topology attributes) are registered once, and each run
// writes, for every module-to-load attribute, the first candidate whose conditions all hold.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.Bricks;
using ParametersManager.Architecture;
using ParametersManager.ParametersData.Models;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Valorizer;

namespace DD.SysDev.Architecture.Driving
{
    public abstract class GetDevicesModulesToLoad : SynchronousService
    {
        protected readonly IDeviceBrick systemDevice;
        protected readonly List<TopologyModule> topologyModulesList = new List<TopologyModule>();
        private bool registered;

        protected GetDevicesModulesToLoad(IDeviceBrick owner) : base("GetDevicesModulesToLoad", owner)
        {
            systemDevice = owner;
        }

        protected abstract void RegisterTopologyData();

        public virtual bool BeforeExecute() => true;

        protected override object[] DoExecute(params object[] arguments)
        {
            if (!registered)
            {
                RegisterTopologyData();
                registered = true;
            }
            BeforeExecute();
            List<object> chosen = new List<object>();
            foreach (string path in topologyModulesList.Select(module => module.ModuleToLoadPath).Distinct())
            {
                TopologyModule match = topologyModulesList.FirstOrDefault(module =>
                    module.ModuleToLoadPath == path && module.Configuration.Matches(systemDevice.ParametersManager));
                string id = match == null ? "" : match.Id;
                IAttribute attribute = systemDevice.ParametersManager.GetAttribute(path);
                if (attribute != null)
                {
                    attribute.ChangeFrom(this, id);
                }
                chosen.Add(id);
            }
            return chosen.ToArray();
        }
    }
}

namespace DD.SysDev.Bricks
{
    public class TopologyModule
    {
        public TopologyModule(string id, string moduleToLoadPath, TopologyConfiguration configuration)
        {
            Id = id;
            ModuleToLoadPath = moduleToLoadPath;
            Configuration = configuration;
        }

        public string Id { get; }

        public string ModuleToLoadPath { get; }

        public TopologyConfiguration Configuration { get; }
    }
}

namespace ParametersManager.Valorizations.Valorizer
{
    public class TopologyConfiguration
    {
        private readonly List<TopologyParameter> parameters;

        public TopologyConfiguration(IEnumerable parameters)
        {
            this.parameters = parameters.Cast<TopologyParameter>().ToList();
        }

        public bool Matches(ParametersManagerBrick manager) => parameters.All(parameter => parameter.Matches(manager));
    }
}

namespace ParametersManager.ParametersData.Models
{
    public class TopologyParameter
    {
        private readonly string path;
        private readonly List<string> accepted;

        public TopologyParameter(string path, List<string> accepted)
        {
            this.path = path;
            this.accepted = accepted;
        }

        /// <summary>The attribute's text equals an accepted value, '*' standing for any run of characters.</summary>
        public bool Matches(ParametersManagerBrick manager)
        {
            IAttribute attribute = manager.GetAttribute(path);
            return attribute != null && accepted.Any(value =>
                Regex.IsMatch(attribute.AsString(), "^" + Regex.Escape(value).Replace(@"\*", ".*") + "$"));
        }
    }
}

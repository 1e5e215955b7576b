// Stand-in for the host framework's kernel: domain, services manager, elements provider, files
// manager, data folder and the one physical drive the host talks to.
using System;
using System.Collections.Generic;
using System.IO;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using FilesManager.Files;

namespace ArchitectureLayer.Architecture
{
    public interface IArchitectureElement : IServiceOwner
    {
        string FullId { get; }
    }

    public class Kernel : IServiceOwner
    {
        public Kernel(string dataFolder)
        {
            DataFolder = dataFolder;
        }

        public string DomainId { get; set; }

        public string DataFolder { get; set; }

        public ServicesManager ServicesManager { get; } = new ServicesManager();

        public ElementsProvider ElementsProvider { get; } = new ElementsProvider();

        public FileManager FilesManager { get; } = new FileManager();

        public PhysicalDrive Drive { get; } = new PhysicalDrive();

        public SystemDeviceBrick SystemDevice { get; set; }

        Kernel IServiceOwner.Kernel => this;

        /// <summary>Full path of <paramref name="relativePath"/> under the data folder.</summary>
        public string GetFullAbsoluteDataPath(IDeviceBrick device, string relativePath) =>
            Path.GetFullPath(Path.Combine(DataFolder, relativePath));
    }

    /// <summary>Elements of the architecture, by id.</summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        public void Register(string id, object element) => elements[id] = element;

        public object GetElement(string id) => elements.TryGetValue(id, out object element) ? element : null;

        public T GetElement<T>(string id) where T : class => GetElement(id) as T;
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>Marks a service the host creates by default on its device.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DefaultServiceAttribute : Attribute
    {
        public DefaultServiceAttribute(bool isDefault)
        {
            IsDefault = isDefault;
        }

        public bool IsDefault { get; }
    }
}

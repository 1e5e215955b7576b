/*
 * Returns, as a one-element array, the absolute path of the default EDS file. The path comes from
 * the EDSFilePath attribute of the first EDSProviderServiceConfig element in
 * EDSProviderConfiguration.xml and is resolved against the owning device's data folder.
 */
using DD.SysDev.Architecture;
using ArchitectureLayer.Services;
using System.Xml;

namespace DefaultServiceCANopen
{
    /// <summary>
    /// This service is used to provide the implemented Default EDS file path.
    /// </summary>
    public class SystemDefaultEDSProvider : ArchitectureLayer.Services.SynchronousService
    {
        private const string EDS_PROVIDER = "SystemEDSFileProvider";

        private SystemDeviceBrick deviceOwner;

        public SystemDefaultEDSProvider(ArchitectureLayer.Services.IServiceOwner serviceOwner)
            : base(EDS_PROVIDER, serviceOwner)
        {

        }

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;
            // The owner must be a SystemDeviceBrick; any other owner makes this cast throw
            // InvalidCastException.
            deviceOwner = (SystemDeviceBrick)owner;
            // Config file path                    
            string configFilePath = kernel.GetFullAbsoluteDataPath(deviceOwner, @"./EDSProviderConfiguration.xml");
            using XmlReader reader = Tools.Xml.Reading.CreateXmlReaderFromFile(kernel.FilesManager, configFilePath, true, true);
            reader.ReadToFollowing("EDSProviderServiceConfig");
            string EDSFilePath = reader.GetAttribute("EDSFilePath");
            reader.Close();

            // The attribute value goes through the same path resolution as the config file, so it
            // can be relative.
            string EDSFilePath1 = kernel.GetFullAbsoluteDataPath(deviceOwner, EDSFilePath);
            result = new object[] { EDSFilePath1 };
            return result;
        }
    }
}

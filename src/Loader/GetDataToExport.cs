using System;
using DD.SysDev.Architecture;
using Ps2ParametersManager;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;

namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// Get device data that need to be save in C62 file
    /// </summary>
    class GetDataToExport : SynchronousService
    {
        private const string SERVICE_ID = "GetDataToExport";

        /// <summary>
        /// Configuration model id
        /// </summary>
        private const string _ConfigModelId = "DeviceParameters";

        /// <summary>
        /// Configuration files version
        /// </summary>
        private const string _ConfigFilesVersion = "V1";

        /// <summary>
        /// service which get compatibility data from subdevice
        /// </summary>
        private const string _GetCompatData = "GetCompatibilityData";
        /// <summary>
        /// Entry in the file list that is looked up under a per-configuration name but stored under
        /// this fixed key.
        /// </summary>
        protected const string _UmasDisplayName = "21.0.0.0";
        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";

        /// <summary>
        /// device id
        /// </summary>
        public const string _DeviceID = "30803";

        /// <summary>
        /// field of product catalog, all product in MOA, so slot is 0
        /// </summary>
        public const string _Slot = "0";

        private readonly IDeviceBrick systemDevice;
        private IDeviceBrick deviceBrick;

        /// <summary>
        /// file name in UMAS folder. Only get these files, no matter what language it is
        /// </summary>
        private readonly string[] filenames = {"19.8.0.5","19.8.0.6","19.8.0.7","19.8.0.12","19.8.0.13","19.8.0.15",
                                                      "19.48.0.0",_UmasDisplayName};

        public GetDataToExport(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        /// <summary>
        /// copy attribute value from parameter model to topology parameter model
        /// </summary>
        /// <param name="mnemo">parameter mnemonic</param>
        public void CopyAttributeFromParameterIntoTopologyModel(string mnemo)
        {
            //Topoloy attribute
            string topologyPath = string.Format("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}", mnemo);
            //parameter attribute
            string paraPath = string.Format("MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value", mnemo);
            IAttribute atr1 = systemDevice.ParametersManager.GetAttribute(topologyPath);
            IAttribute atr2 = deviceBrick.ParametersManager.GetAttribute(paraPath);
            if (atr1 != null && atr2 != null)
            {
                //in topology, TBHT is not double type, should be the step value, and in drive it's 0.1 step
                if (string.Equals(mnemo, "TBHT"))
                {
                    atr1.ChangeFrom(this, 1);
                }
                else
                {
                    atr1.ChangeFrom(this, atr2.AsObject());
                }
            }
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            //if there is one device on bus, get device brick
            foreach (IDeviceBrick brick in systemDevice.SubDevices.Values)
            {
                // Only the first sub-device is used; with no sub-devices deviceBrick stays null
                // and the model lookup below throws.
                deviceBrick = brick;
                break;
            }
            DeviceStructure std = new DeviceStructure();
            //get config model
            IModel model = deviceBrick.ParametersManager.GetModel(_ConfigModelId);
            //ps2 parameter manager need switch configuration then power suuply drive, normaly is RAM by default
            IPs2ParametersManagerPort port = ((DeviceBrick)deviceBrick).ParametersManager as IPs2ParametersManagerPort;
            Ps2ParametersManagerBrick.eConfId confId;
            //save storage data from E21,E12 and ROM
            for (confId = Ps2ParametersManagerBrick.eConfId.eConf_ROM;
                 confId <= Ps2ParametersManagerBrick.eConfId.eConf_RWPrivate; confId++)
            {
                LoaderConfigWrapper config = new LoaderConfigWrapper();
                config.ConfigName = ((int)confId).ToString();
                port.SetActiveConfiguration(confId);
                foreach (string file in filenames)
                {
                    string fileName = file;
                    //DM_11925
                    if (fileName == _UmasDisplayName)
                    {
                        // The file name in the model carries the configuration id, for example
                        // "21.0.0.0.{0}" formatted with the current enum value.
                        fileName = string.Format(_UmasDisplayNameForPM, confId);
                    }
                    if (model.FileExists(fileName, _ConfigFilesVersion))
                    {
                        byte[] rawByte = model.GetFileContent(fileName, _ConfigFilesVersion);
                        string hexString = HexaTool.ByteArrayToHexaString(rawByte);
                        // Keyed by the fixed list name, not the per-configuration name, so
                        // exported entries share keys across configurations.
                        config.ConfigFiles.Add(file, hexString);
                    }
                }
                std.Configuration.Add(config);
            }
            //copy value to topology model. These attributes are no need to copy from E12, E21 or ROM
            CopyAttributeFromParameterIntoTopologyModel("PRT");
            CopyAttributeFromParameterIntoTopologyModel("TBHT");
            CopyAttributeFromParameterIntoTopologyModel("VFD");
            CopyAttributeFromParameterIntoTopologyModel("C1CT");
            CopyAttributeFromParameterIntoTopologyModel("NCV");
            CopyAttributeFromParameterIntoTopologyModel("VCAL");
            std.DeviceID = _DeviceID;
            std.Slot = _Slot;
            //get compatibility data from sub drive
            std.CompatibilityData = (string)(((object[])systemDevice.ExecuteSynchronousDeviceService(_GetCompatData))[0]);
            //set back the first configuration
            port.SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId.eConf_ROM);
            return new object[] { std };
        }
    }
}

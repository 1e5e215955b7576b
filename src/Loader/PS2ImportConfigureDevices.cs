/*
 * Imports a configuration, passed as XML text in the first argument, into the first sub-device of
 * the owning system device. DoExecute reads the XML once and collects option-board modules,
 * numbered config sets with binary files keyed by four IDs, and parameter personalizations. In the
 * same pass it writes module parameters straight into a module's own configuration when a
 * ModuleConfiguration section names one of three listed references. It then activates each config
 * set in turn to store its files, fills the display personalization slots, returns to RAM,
 * re-enables consistency, updates parameters and copies four topology values. The result is a
 * one-element array holding a success flag.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ATV71SystemCommonServices.Common;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Dictionaries;
using ParametersManager.Valorizations.Model;
using Ps2ParametersManager;

namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// Runs as a synchronous service with id SERVICE_ID; DoExecute is the entry point the base
    /// class calls.
    /// </summary>
    class PS2ImportConfigureDevices : SynchronousService
    {
        public const string _C1CT = "C1CT";
        private const String _ConfigModelId = "DeviceParameters";
        public const string _NCV = "NCV";
        /// <summary>
        /// The {0} placeholder takes a parameter mnemonic, e.g. "PRT" gives
        /// MDL#DeviceParameters|CFG#RAM|PRM#PRT|ATB#Value, the RAM value of that parameter in the
        /// drive's model.
        /// </summary>
        public const string _Parameter_Path = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";
        public const string _PRT = "PRT";
        public const string _TBHT = "TBHT";
        /// <summary>
        /// Uses the same mnemonic as _Parameter_Path, e.g. "PRT" reads attribute Drive_PRT of
        /// Drive_Identification in the system device's Topology model.
        /// </summary>
        public const string _Topology_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}";
        private const string _UMAS_file = "UMAS_file";
        /// <summary>
        /// A file whose four-part key equals this string is stored under _UmasDisplayNameForPM
        /// instead, with the config id appended as the enum formats itself.
        /// </summary>
        protected const string _UmasDisplayName = "21.0.0.0";
        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";
        public const string _VCAL = "VCAL";
        public const string _VFD = "VFD";
        private const String SERVICE_ID = "PS2ImportConfigureDevices";

        /// <summary>
        /// The drive chosen in DoExecute. It is null until then, so
        /// CopyAttributeFromTopologyIntoParameterModel relies on DoExecute having run first.
        /// </summary>
        private IDeviceBrick deviceBrick;
        /// <summary>
        /// Built lazily in IsThisModuleUsesSpecifiParameterManager. It maps upper-case module
        /// references to the name of the configuration that holds that module's parameters.
        /// </summary>
        private Dictionary<string, string> dictionaryOfModulesWithSpecifiParameterManager;
        /// <summary>
        /// The service owner: its sub-devices supply the drive, and its Topology model is the
        /// source for CopyAttributeFromTopologyIntoParameterModel.
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// The owner is cast to IServiceOwner for the base class, so it must implement both
        /// interfaces; the drive itself is only picked when the service executes.
        /// </summary>
        public PS2ImportConfigureDevices(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            deviceBrick = null;
            dictionaryOfModulesWithSpecifiParameterManager = null;
            systemDevice = serviceOwner;
        }

        /// <summary>
        /// Copies one value as a string from the system device's topology into the drive's RAM
        /// parameter of the same mnemonic. If either attribute is not found, nothing changes.
        /// </summary>
        public void CopyAttributeFromTopologyIntoParameterModel(string mnemo)
        {
            string topoPath = string.Format(_Topology_Path, (object)mnemo);
            string parameterPath = string.Format(_Parameter_Path, (object)mnemo);
            IAttribute topoAttribute = systemDevice.ParametersManager.GetAttribute(topoPath);
            IAttribute paramAttribute = deviceBrick.ParametersManager.GetAttribute(parameterPath);
            if (topoAttribute != null && paramAttribute != null)
            {
                paramAttribute.ChangeFromString(this, topoAttribute.AsString());
            }
        }

        /// <summary>
        /// This method decides if any of the 3 "exceptional" modules are connected with this drive
        /// </summary>
        /// <param name="reference"></param>
        /// <returns></returns>
        private bool IsThisModuleUsesSpecifiParameterManager(string reference)
        {
            if (dictionaryOfModulesWithSpecifiParameterManager == null)
            {
                dictionaryOfModulesWithSpecifiParameterManager = new Dictionary<string, string>();
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3501", "Controller Inside");
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3310", "Ethernet");
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3316", "EthernetIP");
            }
            // Keys are stored in upper case and the reference is upper-cased here, so e.g.
            // "vw3a3310" also matches.
            return dictionaryOfModulesWithSpecifiParameterManager.ContainsKey(reference.ToUpper());
        }

        /// <summary>
        /// arguments[0] must be the XML text. An empty array or a non-string value throws inside
        /// the try block, so the call returns false.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool success = true;
            int configCounter;
            string umasPath;
            IModel deviceModel;
            IPs2ParametersManagerPort parametersManager = null;
            // Tells the catch block whether it must switch back to RAM and re-enable consistency;
            // it becomes true only after DisableConsistency returns.
            bool consistencyDisabled = false;

            try
            {
                // First try to get a device, which has a firmware included, i.e. a drive device. 
                // Later we need a device from the model "DeviceParameters", so here we just need any drive.
                foreach (IDeviceBrick currentDevice in systemDevice.SubDevices.Values)
                {
                    // Takes the first sub-device in the dictionary's enumeration order and leaves
                    // at once; the loop only reads one element.
                    deviceBrick = currentDevice;
                    break;
                }
                // With no sub-devices, false is returned before any parameters manager is touched.
                if (deviceBrick == null)
                {
                    success = false;
                    return new object[] { success };
                }

                deviceModel = deviceBrick.ParametersManager.GetModel(_ConfigModelId);

                deviceModel.GetConfiguration("RAM");
                // The cast to DeviceBrick needs that concrete type, and the as-cast yields null
                // when the manager lacks IPs2ParametersManagerPort. Either case throws before
                // consistency is disabled and ends in the catch block.
                parametersManager = ((DeviceBrick)deviceBrick).ParametersManager as IPs2ParametersManagerPort;
                // Consistency stays off while values are written one by one, and is turned on
                // again after all config sets and personalisations are stored, or on a failure.
                parametersManager.DisableConsistency();
                consistencyDisabled = true;

                string umasFile = arguments[0] as string;
                StringReader sr = new StringReader(umasFile);
                XmlReaderSettings settings = new XmlReaderSettings();
                // The reader ignores DTDs and, without a resolver, does not fetch external
                // documents or entities.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XmlReader reader = XmlReader.Create(sr, settings);

                List<LoaderConfigWrapperData> loaderConfigDataList = new List<LoaderConfigWrapperData>();
                List<ParameterPersonalization> parameterPersonalizationList = null;
                Dictionary<string, OptionBoardModule> moduleList = new Dictionary<string, OptionBoardModule>();

                // Starts at -1 so the first ConfigSet gets number 0, the next 1, and so on; that
                // number later becomes the eConfId to activate.
                configCounter = -1;
                // Holds the current ConfigSet. UMAS_file elements that appear before the first
                // ConfigSet are dropped while this is still null.
                LoaderConfigWrapperData loaderConfigData = null;
                // These three variables form a small state machine. ModuleConfiguration arms it, a
                // matching Identification resolves the module reference, and later Parameter
                // elements are written into modCfg.
                bool acceptNextModuleCfg = false;
                string ctlModuleFullReference = null;
                IConfiguration modCfg = null;
                while (reader.Read())
                {
                    // Only start tags are handled. End tags are skipped, so the module state
                    // persists until the next ModuleConfiguration resets it, even across ConfigSet
                    // boundaries.
                    if (reader.IsStartElement())
                    {
                        // Remember the composite keys defined in the <Module> tags, and the address of the module
                        if (reader.IsStartElement() && reader.LocalName == "Module")
                        {
                            // This xml node contains information about parameter modules, the drive connects to
                            // We save the modules for later, because we need to find the configuration, which was opened by the module
                            // at startup
                            OptionBoardModule moduleInfo = new OptionBoardModule();
                            moduleInfo.ModuleSubType = reader.GetAttribute("ModuleSubType");
                            moduleInfo.ConfSoftRelease = reader.GetAttribute("ConfSoftRelease");
                            moduleInfo.Reference = reader.GetAttribute("Reference");
                            moduleInfo.Name = reader.GetAttribute("Name");

                            if (!string.IsNullOrEmpty(moduleInfo.Reference))
                            {
                                // Modules are keyed by ModuleSubType so that a later
                                // Identification Family can find them. A second Module with the
                                // same subtype, or a null subtype, makes Add throw and fails the
                                // whole import.
                                moduleList.Add(moduleInfo.ModuleSubType, moduleInfo);
                            }
                        }
                        else if (reader.LocalName == "ConfigSet")
                        {
                            // A new config begins. Create a new storage and count the number
                            loaderConfigData = new LoaderConfigWrapperData();
                            configCounter++;
                            // The number is used to determine to which PS2 config the file should be stored later
                            loaderConfigData.ConfigName = configCounter.ToString();
                            loaderConfigDataList.Add(loaderConfigData);
                        }
                        else if (reader.LocalName == "p")
                        {
                            // This node is used for Parameter Personalization
                            if (parameterPersonalizationList == null)
                            {
                                parameterPersonalizationList = new List<ParameterPersonalization>();
                            }
                            ParameterPersonalization item = new ParameterPersonalization();
                            // Missing attributes stay null, and
                            // UpdateParameterPersonalizationDetails skips each null or empty
                            // field.
                            item.ShrotLabel = reader.GetAttribute("s");
                            item.Code = reader.GetAttribute("m");
                            item.Unit = reader.GetAttribute("u");
                            item.Numerator = reader.GetAttribute("n");
                            item.Denominator = reader.GetAttribute("d");
                            item.Offset = reader.GetAttribute("o");
                            parameterPersonalizationList.Add(item);
                        }

                        // This XML sub-node contains one single file, belonging to one module
                        if (reader.LocalName == _UMAS_file)
                        {
                            // This if is separate from the chain above, and the
                            // ModuleConfiguration branches below are its else-part, so a UMAS_file
                            // element never reaches the module-parameter logic.
                            string ID1 = reader.GetAttribute("ID1");
                            string ID2 = reader.GetAttribute("ID2");
                            string ID3 = reader.GetAttribute("ID3");
                            string ID4 = reader.GetAttribute("ID4");
                            // A file is ignored unless all four IDs are present and non-empty.
                            if (!string.IsNullOrEmpty(ID1) && !string.IsNullOrEmpty(ID2) && !string.IsNullOrEmpty(ID3) && !string.IsNullOrEmpty(ID4))
                            {
                                var fileContent = reader.GetAttribute("file_content");
                                // Bytes come as decimal numbers separated, and optionally ended,
                                // by '#'; e.g. "1#255#" trims to "1#255" and becomes {1, 255}. A
                                // value outside 0–255 or a non-number makes byte.Parse throw and
                                // fails the import.
                                var cleanedFileContent = fileContent.TrimEnd('#');
                                if (!string.IsNullOrEmpty(cleanedFileContent))
                                {
                                    string[] stringValues = cleanedFileContent.Split('#');
                                    byte[] fileContentByteArray = new byte[stringValues.Length];
                                    for (int i = 0; i < stringValues.Length; i++)
                                    {
                                        fileContentByteArray[i] = byte.Parse(stringValues[i]);
                                    }
                                    // Now we need the full reference string of the file, which looks sth. like this: "21.0.0.0"
                                    // This variable will be used to find out, which module is this file belonged to
                                    var fileKey = ID1 + "." + ID2 + "." + ID3 + "." + ID4;

                                    // Within one config set only the first file with a given key
                                    // is kept, and later duplicates are skipped without error.
                                    if (loaderConfigData != null && !loaderConfigData.ConfigFiles.ContainsKey(fileKey))
                                    {
                                        //  First save the configuration under this composite key and value, and leave it to the built in "Attribute Manager" to find out,
                                        // which configuration is related to the module. 
                                        loaderConfigData.ConfigFiles.Add(fileKey, fileContentByteArray);
                                    }
                                }
                            }
                        }
                        else if (reader.LocalName == "ModuleConfiguration")
                        {
                            // Parameters are ignored from here until an Identification names a
                            // stored module, because the resolved reference is cleared.
                            acceptNextModuleCfg = true;
                            ctlModuleFullReference = null;
                            modCfg = null;
                        }
                        else if (acceptNextModuleCfg)
                        {
                            // While armed, each start tag other than UMAS_file lands here. The
                            // state stays armed, and following Parameters are ignored, until an
                            // Identification's Family matches a stored Module subtype.
                            if (reader.LocalName == "Identification")
                            {
                                string moduleFamily = reader.GetAttribute("Family");
                                // This is a new configuration, which we need for the Module found in this sub-node.
                                if (!string.IsNullOrEmpty(moduleFamily) && moduleList.ContainsKey(moduleFamily))
                                {
                                    // The Module's Reference, e.g. "VW3A3310", later decides which
                                    // configuration receives the parameters.
                                    ctlModuleFullReference = moduleList[moduleFamily].Reference;
                                    acceptNextModuleCfg = false;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(ctlModuleFullReference))
                        {
                            if (reader.LocalName == "Parameter")
                            {
                                // The target configuration is searched on the first Parameter
                                // after an Identification and then reused until the next
                                // ModuleConfiguration. For a reference outside the three listed
                                // ones, modCfg stays null and that section's Parameters are
                                // ignored.
                                if (modCfg == null && IsThisModuleUsesSpecifiParameterManager(ctlModuleFullReference))
                                {
                                    // Determine, which device with its own parameter manager we have here
                                    foreach (KeyValuePair<string, IDeviceBrick> subDevice in deviceBrick.SubDevices)
                                    {
                                        if (subDevice.Value.ParametersManager != null)
                                        {
                                            // Sub-devices of the drive are tried in enumeration
                                            // order. The first whose DeviceParameters model has a
                                            // configuration with the mapped name is used, e.g.
                                            // reference VW3A3310 looks for the configuration named
                                            // "Ethernet".
                                            IModel model = subDevice.Value.ParametersManager.GetModel(_ConfigModelId);
                                            if (dictionaryOfModulesWithSpecifiParameterManager.ContainsKey(ctlModuleFullReference.ToUpper()))
                                            {
                                                // If the device found has a parameter manager, get the "runtime" configuration for this kind of parameter manager
                                                string confName = dictionaryOfModulesWithSpecifiParameterManager[ctlModuleFullReference.ToUpper()];
                                                modCfg = model.GetConfiguration(confName);
                                                // Stop the search.
                                                if (modCfg != null)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (modCfg != null)
                                {
                                    string parrameter = reader.GetAttribute("id");
                                    string parValue = reader.GetAttribute("v");
                                    // An empty v is still written; only an empty id or a missing v
                                    // attribute skips the parameter.
                                    if (!string.IsNullOrEmpty(parrameter) && parValue != null)
                                    {
                                        IParameter param = modCfg.GetParameter(parrameter);
                                        if (param != null)
                                        {
                                            IAttribute atb = param.GetAttribute("Value");
                                            if (atb != null)
                                            {
                                                // Parameters unknown to the configuration, or
                                                // without a Value attribute, are skipped.
                                                atb.ChangeFromString(this, parValue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Copy the files to the device. This is not so simple, because the service doesn't know
                // which file belongs to which module - unless we use the attribute manager of the parameter brick.
                // The current UMAS protocol can't write multiple config sets to a drive, so we need to switch between
                // the config sets individually
                foreach (LoaderConfigWrapperData configData in loaderConfigDataList)
                {
                    // ConfigName holds the ConfigSet's ordinal, so the first set maps to enum
                    // value 0, the second to 1, and so on.
                    Ps2ParametersManagerBrick.eConfId confId = (Ps2ParametersManagerBrick.eConfId)int.Parse(configData.ConfigName);
                    // The drive managed by parameterManager must be told the config id, unless the outcome is unpredictable
                    parametersManager.SetActiveConfiguration(confId);
                    foreach (KeyValuePair<string, byte[]> file in configData.ConfigFiles)
                    {
                        byte[] ba = file.Value;
                        // Keys other than _UmasDisplayName are used as the file path unchanged.
                        // That one key gets the config id appended, so each config set writes it
                        // to a distinct path.
                        umasPath = file.Key;
                        if (umasPath == _UmasDisplayName)
                        {
                            umasPath = string.Format(_UmasDisplayNameForPM, confId);
                        }
                        // Every file goes through the drive's DeviceParameters model, whatever
                        // config set is active; the path is the four-part key.
                        deviceModel.SetFileContent(umasPath, "V1", ba);
                    }
                }

                // If there are anz parameter personalization, try to feed them to the device
                if (parameterPersonalizationList != null && parameterPersonalizationList.Count > 0)
                {
                    // Runs after all config sets have been written, so the last set activated is
                    // still active here.
                    UpdateParameterPersonalizationDetails(parameterPersonalizationList, deviceModel);
                }

                // Switch to RAM config (the first one) and update parameters
                parametersManager.SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId.RAM);

                // Consistency is turned back on only after returning to RAM. The flag is cleared
                // before UpdateParameters, so a failure there does not run the restore in the
                // catch block again.
                parametersManager.EnableConsistency();
                consistencyDisabled = false;
                parametersManager.UpdateParameters();

                // Set some topological parameters that can't be configured by PowerSuite
                CopyAttributeFromTopologyIntoParameterModel(_PRT);
                CopyAttributeFromTopologyIntoParameterModel(_TBHT);
                CopyAttributeFromTopologyIntoParameterModel(_VFD);
                CopyAttributeFromTopologyIntoParameterModel(_C1CT);
            }

            catch (System.Exception)
            {
                // Any exception from parsing, conversion or device calls ends the import with
                // false. Writes done before the failure stay in place.
                success = false;
                if (consistencyDisabled)
                {
                    parametersManager.SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId.RAM);
                    parametersManager.EnableConsistency();
                }
            }

            return new object[] { success };
        }

        /// <summary>
        /// Fills three display configurations, UmasDisplay.Conf0 to Conf2, with the same data. The
        /// j-th list entry goes to slot j, e.g. the third entry sets CustomParam.ADL2,
        /// CustomParam.Offset2 and the other fields with suffix 2. A missing display configuration
        /// is skipped.
        /// </summary>
        private void UpdateParameterPersonalizationDetails(List<ParameterPersonalization> parameterPersonalizationList, IModel model)
        {
            if (parameterPersonalizationList != null && parameterPersonalizationList.Count > 0 && model != null)
            {
                IConfiguration configurationConf0 = model.GetConfiguration("UmasDisplay.Conf0");
                IConfiguration configurationConf1 = model.GetConfiguration("UmasDisplay.Conf1");
                IConfiguration configurationConf2 = model.GetConfiguration("UmasDisplay.Conf2");
                List<IConfiguration> configurations = new List<IConfiguration>() { configurationConf0, configurationConf1, configurationConf2 };
                for (int i = 0; i < configurations.Count; i++)
                {
                    // RAM is looked up again for each display configuration, and is where the
                    // Modbus address of each parameter code is read.
                    IConfiguration configurationConf = model.GetConfiguration("RAM");
                    if (configurations[i] != null && configurationConf != null)
                    {
                        // We have to define PARAM_ADL_INDEX in order to create a real CustomParam.ADLX PS2 variable
                        string attName_ADL = "CustomParam.ADL";
                        string attName_Offset = "CustomParam.Offset";
                        string attName_Multiplier = "CustomParam.Multiplier";
                        string attName_Divider = "CustomParam.Divider";
                        string attName_Label = "CustomParam.Label";
                        string attName_Unit = "CustomParam.Unit";
                        for (int j = 0; j < parameterPersonalizationList.Count; j++)
                        {
                            ParameterPersonalization currentParam = parameterPersonalizationList[j];
                            // An empty code skips only the address, while offset, multiplier,
                            // divider, unit and label are still written for this slot.
                            if (!string.IsNullOrEmpty(currentParam.Code))
                            {
                                IParameter param = configurationConf.GetParameter(currentParam.Code);
                                if (param != null)
                                {
                                    // The RAM parameter's mbAddress value is copied as a string
                                    // into ADLj; if the parameter or that attribute is missing,
                                    // ADLj is left unchanged.
                                    IExtendedAttribute storedParamRealAddress = param.GetAttribute("mbAddress") as IExtendedAttribute;
                                    if (storedParamRealAddress != null)
                                    {
                                        string s = storedParamRealAddress.AsString();

                                        if (s != null)
                                        {
                                            IExtendedAttribute attRealAddress = configurations[i].GetAttribute(attName_ADL + j);
                                            if (attRealAddress != null)
                                            {
                                                attRealAddress.ChangeFrom(this, s);
                                            }
                                        }
                                    }
                                }
                            }
                            IExtendedAttribute attOffset = configurations[i].GetAttribute(attName_Offset + j);
                            if (attOffset != null && !string.IsNullOrEmpty(currentParam.Offset))
                            {
                                // The offset is parsed with the current culture, scaled by 100 and
                                // truncated to short, e.g. "1.5" becomes 150 and "-1.257" becomes
                                // -125. Text that does not parse gives 0, and a scaled value
                                // beyond the short range gives an unspecified result.
                                double value = 0;
                                double.TryParse(currentParam.Offset, out value);
                                short shorVal = (short)(value * 100);
                                attOffset.ChangeFrom(this, shorVal);
                            }
                            IExtendedAttribute attMultiplier = configurations[i].GetAttribute(attName_Multiplier + j);
                            if (attMultiplier != null && !string.IsNullOrEmpty(currentParam.Numerator))
                            {
                                // Numerator, denominator, unit and label are passed as raw
                                // strings, leaving any conversion to the attribute's ChangeFrom.
                                attMultiplier.ChangeFrom(this, currentParam.Numerator);
                            }
                            IExtendedAttribute attDivider = configurations[i].GetAttribute(attName_Divider + j);
                            if (attDivider != null && !string.IsNullOrEmpty(currentParam.Denominator))
                            {
                                attDivider.ChangeFrom(this, currentParam.Denominator);
                            }
                            IExtendedAttribute attUnit = configurations[i].GetAttribute(attName_Unit + j);
                            if (attUnit != null && !string.IsNullOrEmpty(currentParam.Unit))
                            {
                                attUnit.ChangeFrom(this, currentParam.Unit);
                            }
                            IExtendedAttribute attLabel = configurations[i].GetAttribute(attName_Label + j);
                            if (attLabel != null && !string.IsNullOrEmpty(currentParam.ShrotLabel))
                            {
                                attLabel.ChangeFrom(this, currentParam.ShrotLabel);
                            }
                        }
                    }
                }
            }
        }
    }
}

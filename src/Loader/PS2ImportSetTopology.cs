/*
 * Imports a drive configuration, given as an XML string, into the drive's temporary topology
 * parameters and reports success as a one-element object array holding a bool. DoExecute first
 * forces the standard-mode attribute to "NO", then streams the XML: a Device element supplies the
 * version, reference and VGP, and the version must pass a whitelist; each Module element becomes
 * an OptionBoardModule. Exactly five modules are required and are applied by position as control
 * board, power board, first option board, second option board and encoder slot, with card types
 * and encoder references checked against lookup tables built on first use. When everything passes,
 * the reference attribute picked by version and the version attribute are copied to the displayed
 * reference and product version. OptionBoardModule, ParameterPersonalization and
 * LoaderConfigWrapperData are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ATV71SystemCommonServices.Properties;
using System.Text.RegularExpressions;
using System.Text;



namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// This class defines the services for importing the controller topology in the configuration
    /// </summary> 
    /// <remarks>
    /// </remarks> 
    public class PS2ImportSetTopology : SynchronousService
    {
        #region Data

        private const String _Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        private const String _OB1_Path = "MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_";
        private const String _OB2_Path = "MDL#Topology|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_";
        private const String _OB3_Path = "MDL#Topology|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_";
        /// <summary>
        /// Reference attribute used for the standard versions V1.1 to V2.1; GetDeviceReferencePath
        /// returns it, and DoExecute copies it to the displayed reference after a successful
        /// import.
        /// </summary>
        private const String _Reference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference";
        /// <summary>
        /// Destination of the final CopyAttribute in DoExecute, filled from whichever reference
        /// path the trimmed device version selects.
        /// </summary>
        private const String _DisplayedReference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_DisplayedReference";
        private const String _VGP_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP";
        /// <summary>
        /// UpdateDeviceInformationInProject writes the catalog version here, such as "V1.8IEXX",
        /// and DoExecute later copies it to DRIVE_PRODUCT_VERSION, which sits under a path that
        /// also includes CFG#System_Temp.
        /// </summary>
        private const String _Version_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";
        private const String DRIVE_SIZE5A_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";
        private const String DRIVE_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";
        private const String DRIVE_PRODUCT_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Product Version";
        /// <summary>
        /// Value written to the MODE_ATB_ATV71 attribute by SetExportModeForConversion before any
        /// XML is read.
        /// </summary>
        private const String EXPERT_MODE = "NO";
        private const String MODE_ATB_ATV71 = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

        /// <summary>
        /// Cast of the service owner; every attribute read and write in this class goes through its
        /// ParametersManager.
        /// </summary>
        private readonly IDeviceBrick systemDevice = null;

        /// <summary>
        /// Dictionary of all supported option cards.
        /// The integer value holds version type and the string value has the option card name
        /// </summary>
        private Dictionary<int, string> dictionaryOfSupportedOptionCardTypesAndNames = null;

        /// <summary>
        /// Dictionary of all supported encoder slot boards.
        /// The key value holds encoder board reference and the value its name
        /// </summary>
        private Dictionary<string, string> dictionaryOfSupportedEncoderTypesAndNames = null;

        /// <summary>
        /// List of supported versions.
        /// </summary>
        private List<string> listOfSupportedVersions = null;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        public PS2ImportSetTopology(IArchitectureElement serviceOwner)
            : base("PS2ImportSetTopology", serviceOwner)
        {
            //Init
            systemDevice = (IDeviceBrick)serviceOwner;
        }

        #endregion

        #region Services

        /// <summary>
        /// Check supported option card version
        /// </summary>
        /// <param name="cardType">Option card type</param>
        /// <returns>true if card type is supported, false otherwise</returns>
        private bool IsOptionBoardSupported(int cardType)
        {
            // Lookup is by key only; the names are used by the option board updates, which write
            // the table's name rather than the module's Name.
            bool cardTypeSupported = false;
            // The table is built on the first call and kept in the field, so later calls and the
            // name lookups in the option board updates reuse it.
            if (dictionaryOfSupportedOptionCardTypesAndNames == null)
            {
                dictionaryOfSupportedOptionCardTypesAndNames = new Dictionary<int, string>();
                // Type 0 stands for an empty slot, so a module whose subtype is "0" passes the
                // check and gets the name "None".
                dictionaryOfSupportedOptionCardTypesAndNames.Add(0, "None");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(5, "IO basic");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(21, "CC-Link");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(18, "Devicenet");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(16, "Ethernet");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(20, "Ethernet/IP");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(6, "IO extended");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(1010, "FIPIO 301");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(10, "FIPIO 311");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(14, "Interbus-S");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(12, "ModbusPlus");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(71, "Controller Inside");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(72, "ATV IMC");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(15, "Profibus DP");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(105, "Multi Pump");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(106, "Water Solution");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(11, "Uni-Telway/Modbus");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(33, "BACnet");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(31, "LonWorks");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(32, "Apogee FLN P1");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(24, "MetaSys N2");
            }
            // Example: cardType 15 finds "Profibus DP" and gives true; a type such as 99, not in
            // the table, gives false.
            cardTypeSupported = dictionaryOfSupportedOptionCardTypesAndNames.ContainsKey(cardType);
            return cardTypeSupported;
        }

        /// <summary>
        /// Check supported encoder slot version
        /// </summary>
        /// <param name="encoderType">Encoder board version</param>
        /// <returns>true if encoder version is supported, false otherwise</returns>
        private bool IsEncoderTypeSupported(string encoderType)
        {
            bool encoderTypeSupported = false;
            // Built once on first use, like the option card table, and reused for the encoder name
            // lookup in UpdateThirdOptionBoardBoardInformation.
            if (dictionaryOfSupportedEncoderTypesAndNames == null)
            {
                dictionaryOfSupportedEncoderTypesAndNames = new Dictionary<string, string>();
                dictionaryOfSupportedEncoderTypesAndNames.Add("", "None");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3403", "Open Collector 12 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3404", "Open Collector 15 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3405", "Push-pull 12 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3406", "Push-pull 15 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3407", "Push-pull 24 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3401", "RS422 5 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3411", "RS422 Esim");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3402", "RS422 15 Volts");
            }
            // Dictionary<string, string> uses the default ordinal comparer, so the reference must
            // match a key exactly, including case: "VW3A3401" passes, "vw3a3401" does not.
            encoderTypeSupported = dictionaryOfSupportedEncoderTypesAndNames.ContainsKey(encoderType);
            return encoderTypeSupported;
        }

        /// <summary>
        /// Check if supported version id version.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool IsVersionSupported(string version)
        {
            bool isVersionSupported = false;
            // The whitelist is built on the first call; each entry is reduced to its "Vn.n" prefix
            // before comparing.
            if (listOfSupportedVersions == null)
            {
                listOfSupportedVersions = new List<string>();
                listOfSupportedVersions.Add("V1.1IEXX");
                listOfSupportedVersions.Add("V1.2IEXX");
                listOfSupportedVersions.Add("V1.4IEXX");
                listOfSupportedVersions.Add("V1.5IEXX");
                listOfSupportedVersions.Add("V1.6IEXX");
                listOfSupportedVersions.Add("V1.8IEXX");
                listOfSupportedVersions.Add("V2.1IEXX");
                listOfSupportedVersions.Add("V1.9IEXX.VHP");
                listOfSupportedVersions.Add("V2.5IEXX.WC");
            }
            // Both sides are trimmed to "Vn.n" and compared ignoring case. Example: the caller
            // passes "V1.9IEXX.VHP", which trims to "V1.9" and matches the entry trimmed the same
            // way; an unknown version arrives as an empty catalog string, trims to "", matches no
            // entry and gives false.
            string trimmedVersion = GetTrimmedDeviceVersion(version);
            foreach (string supportedVersion in listOfSupportedVersions)
            {
                string trimmedSupportedVersion = GetTrimmedDeviceVersion(supportedVersion);
                if (string.Equals(trimmedVersion, trimmedSupportedVersion, StringComparison.InvariantCultureIgnoreCase))
                {
                    isVersionSupported = true;
                    break;
                }
            }
            return isVersionSupported;
        }

        /// <summary>
        /// Sets the standard-mode attribute to "NO"; nothing happens when there is no device or the
        /// attribute does not exist.
        /// </summary>
        private void SetExportModeForConversion()
        {
            if (systemDevice != null)
            {
                IAttribute attribute = systemDevice.ParametersManager.GetAttribute(MODE_ATB_ATV71);
                if (attribute != null)
                    attribute.ChangeFrom(this, EXPERT_MODE);

            }
        }

        /// <summary>
        /// Splits the text into four-character groups and parses each as hexadecimal. Example:
        /// "00FF1234" gives {0x00FF, 0x1234}; "00FF1" gives only {0x00FF}, because a trailing
        /// partial group is dropped by the integer division. A non-hex character makes ushort.Parse
        /// throw a FormatException.
        /// </summary>
        public static ushort[] _HexaStringToUInt16Array(String hexaString)
        {
            int hexaValuesCount = hexaString.Length / 4;
            ushort[] hexaValues = new ushort[hexaValuesCount];
            for (int i = 0; i < hexaValuesCount; i++)
            {
                hexaValues[i] = ushort.Parse(hexaString.Substring(i * 4, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return hexaValues;
        }

        /// <summary>
        /// Copies the attribute.
        /// </summary>
        /// <param name="srcPath">The src path.</param>
        /// <param name="dstPath">The DST path.</param>
        public void CopyAttribute(String srcPath, String dstPath)
        {
            // Copies the value only when both attributes are found; if either path is unknown the
            // destination keeps its value and no error is raised.
            IAttribute srcAttr = systemDevice.ParametersManager.GetAttribute(srcPath);
            IAttribute dstAttr = systemDevice.ParametersManager.GetAttribute(dstPath);

            if (srcAttr != null && dstAttr != null)
            {
                dstAttr.ChangeFrom(this, srcAttr.AsObject());
            }
        }

        /// <summary>
        /// Services execution
        /// </summary>
        /// <param name="arguments">The first argument holds the configuration data as an XML string</param>
        /// <returns>The import result</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Runs before parsing, so the mode attribute is set to "NO" even when the import later
            // fails.
            SetExportModeForConversion();
            bool importCorrect = true;
            // A first argument that is not a string becomes null; StringReader then throws inside
            // the try, and the result is false.
            string PS2ConfigData = arguments[0] as string;

            string deviceVersion = String.Empty;
            try
            {
                StringReader stringReader = new StringReader(PS2ConfigData);
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                // DTDs are accepted, and with a null resolver no external resources are fetched
                // while reading.
                xmlReaderSettings.ProhibitDtd = false;
                xmlReaderSettings.XmlResolver = null;
                XmlReader reader = XmlReader.Create(stringReader, xmlReaderSettings);

                List<OptionBoardModule> moduleList = new List<OptionBoardModule>();
                // Reads every node in document order: Device elements update identification at
                // once, Module elements are only collected, and their order decides their role
                // below.
                while (reader.Read())
                {
                   
                    if (reader.IsStartElement() && reader.LocalName == "Device")
                    {
                        // Kept so the displayed reference and version can be worked out after all
                        // modules are read; a missing version is kept as an empty one.
                        deviceVersion = reader.GetAttribute("ConfSoftRelease") ?? String.Empty;
                        // A failed Device update, such as an unsupported version, stops reading,
                        // so Module elements after it are not collected.
                        importCorrect = UpdateDeviceInformationInProject(reader);
                        if (!importCorrect)
                            break;
                      
                    }
                    else if (reader.IsStartElement() && reader.LocalName == "Module")
                    {
                        // GetAttribute returns null for an absent attribute; the update methods
                        // skip null or empty values instead of writing them.
                        OptionBoardModule module = new OptionBoardModule();
                        module.ModuleSubType = reader.GetAttribute("ModuleSubType");
                        module.ConfSoftRelease = reader.GetAttribute("ConfSoftRelease");
                        module.Reference = reader.GetAttribute("Reference");
                        module.Name = reader.GetAttribute("Name");
                        moduleList.Add(module);
                    }
                }
                // Exactly five modules are required; with any other count no module data is
                // written and the import fails. Each update that returns false ends the service at
                // once, and values already written by earlier steps remain in place.
                if (moduleList.Count == 5)
                {
                    UpdateControlBoardInformation(moduleList[0]);
                    UpdatePowerBoardInformation(moduleList[1]);
                    importCorrect = UpdateFirstOptionBoardBoardInformation(moduleList[2]);
                    if(!importCorrect)
                        return new Object[] { importCorrect };
                    importCorrect = UpdateSecondOptionBoardBoardInformation(moduleList[3]);
                    if (!importCorrect)
                        return new Object[] { importCorrect };
                    importCorrect = UpdateThirdOptionBoardBoardInformation(moduleList[4]);
                    if (!importCorrect)
                        return new Object[] { importCorrect };
                }
                else
                    importCorrect = false;
            }
            catch (Exception)
            {
                // Any exception, such as malformed XML or a failed cast of a supported-values
                // list, makes the import false, and the displayed values are not copied.
                importCorrect = false;
            }

            if (importCorrect)
            {
                // Recomputed from the Device element's ConfSoftRelease kept during reading; an
                // absent one stays empty and selects no reference path.
                String trimmedVersion = GetTrimmedDeviceVersion(deviceVersion);
                String catalogVersion = GetDeviceCatalogVersion(trimmedVersion);
                // Example: "V1.9IE12" trims to "V1.9" and selects the VHP reference attribute,
                // whose value is then copied to the displayed reference.
                String referencePath = GetDeviceReferencePath(trimmedVersion);

                // Displayed Product refrence is assigned here
                this.CopyAttribute(referencePath, _DisplayedReference_Path);

                //assign displayed product version
                this.CopyAttribute(_Version_Path, DRIVE_PRODUCT_VERSION);
            }
            return new Object[] { importCorrect };
        }

        /// <summary>
        /// Retrieves devices catalog version.
        /// </summary>
        /// <param name="productVersion"></param>
        /// <returns></returns>
        private string GetDeviceCatalogVersion(string productVersion)
        {
            // Maps a trimmed version to its whitelist name: "V1.4" gives "V1.4IEXX", "V1.9" gives
            // "V1.9IEXX.VHP", "V2.5" gives "V2.5IEXX.WC". Any other input, including "", gives an
            // empty string, which IsVersionSupported rejects.
            string catalogVersion = string.Empty;
            switch (productVersion)
            {
                case "V1.1":
                case "V1.2":
                case "V1.4":
                case "V1.5":
                case "V1.6":
                case "V1.8":
                case "V2.1":
                    catalogVersion = productVersion + "IEXX";
                    break;
                case "V1.9":
                    catalogVersion = productVersion + "IEXX.VHP";
                    break;
                case "V2.5":
                    catalogVersion = "V2.5IEXX.WC";
                    break;
            }
            return catalogVersion;
        }

        /// <summary>
        /// Retrieves devices reference path.
        /// </summary>
        /// <param name="productVersion"></param>
        /// <returns></returns>
        private string GetDeviceReferencePath(string productVersion)
        {
            // Runs parallel to GetDeviceCatalogVersion, but returns the attribute path holding the
            // reference for that version family; versions not listed give an empty path.
            string catalogVersion = string.Empty;
            switch (productVersion)
            {
                case "V1.1":
                case "V1.2":
                case "V1.4":
                case "V1.5":
                case "V1.6":
                case "V1.8":
                case "V2.1":
                    catalogVersion = _Reference_Path;
                    break;
                case "V1.9":
                    catalogVersion = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_VHP";
                    break;
                case "V2.5":
                    catalogVersion = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_WC";
                    break;

            }
            return catalogVersion;
        }

        /// <summary>
        /// Gets the trimmed device version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        private string GetTrimmedDeviceVersion(string version)
        {
            // Captures the first "V<digits>.<digits>" in the text. Example: "V1.8IE23" gives
            // "V1.8". Text without such a pattern, such as "1.8", gives "" because the group of a
            // failed match has an empty value. A null version makes Regex.Match throw.
            Regex regex = new Regex(@"(?<Version>V\d+\.\d+)", RegexOptions.Compiled);
            Match mtch = regex.Match(version);
            string trimmedVersion = mtch.Groups["Version"].Value;

            return trimmedVersion;
        }

        /// <summary>
        /// Updates the device information in project.
        /// </summary>
        /// <returns></returns>
        private bool UpdateDeviceInformationInProject(XmlReader reader)
        {
            // Stays true unless the version is rejected; a Device element without attributes
            // returns true and writes nothing.
            bool operationSuccesfull = true;
            if (reader != null)
            {
                if (reader.AttributeCount != 0)
                {
                    // An absent reference becomes empty, and an empty reference is never written
                    // below.
                    String productReference = reader.GetAttribute("Reference") ?? String.Empty;
                    String productVersion = reader.GetAttribute("ConfSoftRelease");
                    String productVGP = reader.GetAttribute("ConfVGP");
                    String displayedReference = string.Empty;

                    IAttribute versionAttr = systemDevice.ParametersManager.GetAttribute(_Version_Path); //for version
                    IAttribute VGPAttr = systemDevice.ParametersManager.GetAttribute(_VGP_Path); //for VGP
                    IAttribute displayReferenceAttribute = null;

                    // The version write and the reference lookup happen only when the version
                    // attribute exists and a version is given; otherwise displayReferenceAttribute
                    // stays null and no reference is written, though the VGP still can be.
                    if (versionAttr != null && !String.IsNullOrEmpty(productVersion))
                    {
                        string trimmedVersion = GetTrimmedDeviceVersion(productVersion);
                        string catalogVersion = GetDeviceCatalogVersion(trimmedVersion);
                        string referencePath = GetDeviceReferencePath(trimmedVersion);

                        // A rejected version raises a harmless error naming the raw version and
                        // returns false before the reference or VGP are written.
                        if (IsVersionSupported(catalogVersion))
                        {
                            versionAttr.ChangeFrom(this, catalogVersion);
                        }
                        else
                        {
                            string errorMessage = String.Format(Resources.DeviceVersionNotSupported, productVersion);
                            kernel.ServicesManager.NotifyError(ErrorLevel.HARMLESS, errorMessage);
                            operationSuccesfull = false;
                            return operationSuccesfull;
                        }
                        
                        // Retrieving the supported product referencing displaying on UI 
                        displayReferenceAttribute = systemDevice.ParametersManager.GetAttribute(referencePath);

                        //In case of unsupported Refernce of Version we are executing else part bcz we need to display same what we get the value
                        if (!String.IsNullOrEmpty(referencePath))
                        {
                            // The supported values must be a List<string>; a missing attribute or
                            // a different type throws, and DoExecute turns that into a failed
                            // import.
                            IAttribute supportedFrAttribute = systemDevice.ParametersManager.GetAttribute(referencePath + "|PPT#SupportedValues");
                            List<string> supportedFamilyReferences = (List<string>)supportedFrAttribute.AsObject();

                            // When no catalog entry matches, the raw reference from the XML is
                            // what gets written.
                            displayedReference = productReference;

                            foreach (string item in supportedFamilyReferences)
                            {
                                // The same "*" to ".*" wildcard rule as the connected-drive check,
                                // matching the whole reference. A match replaces the reference with
                                // its catalog entry, so the wildcard pattern itself is what gets
                                // displayed.
                                string replacedString = "^" + Regex.Escape(item).Replace(@"\*", ".*") + "$";
                                var regex = new System.Text.RegularExpressions.Regex(replacedString);
                                var result = regex.Match(productReference);

                                if (result.Success)
                                {
                                    displayedReference = item;
                                    // The first matching entry wins, so the order of the
                                    // supported-values list decides which pattern is written when
                                    // several match.
                                    break;
                                }
                            }
                        }

                    }

                    // Written only when a reference path was resolved and the XML gave a non-empty
                    // reference.
                    if (displayReferenceAttribute != null
                        && !String.IsNullOrEmpty(productReference))
                    {
                        displayReferenceAttribute.ChangeFrom(this, displayedReference);
                    }

                    // The VGP is written independently of the version check's reference handling,
                    // whenever the attribute exists and ConfVGP is non-empty.
                    if (VGPAttr != null
                        && !String.IsNullOrEmpty(productVGP))
                    {
                        VGPAttr.ChangeFrom(this, productVGP);
                    }
                }
            }
            return operationSuccesfull;
        }

        /// <summary>
        /// Updates the control board information.
        /// </summary>
        /// <returns></returns>
        private bool UpdateControlBoardInformation(OptionBoardModule optionBoardModule)
        {
            // Always returns true; only the module's Reference is stored, into Internal Card 1,
            // and its subtype, release and name are not used.
            bool operationSuccesfull = true;
            if (optionBoardModule != null)
            {

                IAttribute productReferenceAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Internal Card 1 Info.Reference");

                if (productReferenceAttr != null && !String.IsNullOrEmpty(optionBoardModule.Reference))
                {
                    productReferenceAttr.ChangeFrom(this, optionBoardModule.Reference);
                }
            }
            return operationSuccesfull;
        }

        /// <summary>
        /// Updates the power board information.
        /// </summary>
        /// <returns></returns>
        private bool UpdatePowerBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool operationSuccesfull = true;
            if (optionBoardModule != null)
            {

                // Same as the control board, but targets Internal Card 2; DoExecute ignores the
                // returned value.
                IAttribute productReferenceAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Internal Card 2 Info.Reference");

                if (productReferenceAttr != null
                    && !String.IsNullOrEmpty(optionBoardModule.Reference))
                {
                    productReferenceAttr.ChangeFrom(this, optionBoardModule.Reference);
                }
            }
            return operationSuccesfull;
        }


        /// <summary>
        /// Updates the option board information.
        /// </summary>
        /// <returns></returns>
        private bool UpdateFirstOptionBoardBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool operationSuccesfull = true;
            if (optionBoardModule != null)
            {

                // Everything below, including the reference and name, is written only when this
                // card type attribute exists and the module has a non-empty subtype.
                IAttribute productCardTypeAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType");
                if (productCardTypeAttr != null
                    && !String.IsNullOrEmpty(optionBoardModule.ModuleSubType))
                {
                    int cardType = 0;
                    // When the subtype is not a number, TryParse leaves cardType at 0, so the type
                    // is not written, yet the reference is still stored and, with a non-empty
                    // Name, the name becomes "None" because type 0 is in the table.
                    if (Int32.TryParse(optionBoardModule.ModuleSubType, out cardType))
                    {
                        if (IsOptionBoardSupported(cardType))
                        {
                            // Stores the subtype text as given, not the parsed number; "015"
                            // parses to 15, passes the check and is stored as "015".
                            productCardTypeAttr.ChangeFrom(this, optionBoardModule.ModuleSubType);
                        }
                        else
                        {
                            // A numeric but unknown type raises a harmless error naming the module
                            // and returns false before the reference and name are written.
                            string errorMessage = string.Format(Resources.OptionBoardVersionNotSupported, optionBoardModule.Name);
                            kernel.ServicesManager.NotifyError(ErrorLevel.HARMLESS, errorMessage);
                            operationSuccesfull = false;
                            return operationSuccesfull;
                        }
                    }

                    IAttribute productReferenceAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_Reference");
                    if (productReferenceAttr != null
                        && !String.IsNullOrEmpty(optionBoardModule.Reference))
                    {
                        productReferenceAttr.ChangeFrom(this, optionBoardModule.Reference);
                    }

                    IAttribute productNameAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_Name");
                    if (productNameAttr != null
                        && !String.IsNullOrEmpty(optionBoardModule.Name) && IsOptionBoardSupported(cardType))
                    {
                        // The written name comes from the table: subtype "15" gives "Profibus DP",
                        // whatever the XML's Name says; the XML Name only has to be non-empty.
                        productNameAttr.ChangeFrom(this, dictionaryOfSupportedOptionCardTypesAndNames[cardType]);
                    }
                }
            }
            return operationSuccesfull;
        }

        /// <summary>
        /// Updates the option board information.
        /// </summary>
        /// <returns></returns>
        private bool UpdateSecondOptionBoardBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool operationSuccesfull = true;
            if (optionBoardModule != null)
            {

                // Follows the same steps and rules as the first option board, applied to the
                // RsxOB2 attributes and to the fourth module in the list.
                IAttribute productCardTypeAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_CardType");
                if (productCardTypeAttr != null
                    && !String.IsNullOrEmpty(optionBoardModule.ModuleSubType))
                {
                    int cardType = 0;
                    if (Int32.TryParse(optionBoardModule.ModuleSubType, out cardType))
                    {
                        // Same table as the first board: a numeric type outside it stops the
                        // import, a non-numeric subtype leaves cardType at 0.
                        if (IsOptionBoardSupported(cardType))
                        {
                            productCardTypeAttr.ChangeFrom(this, optionBoardModule.ModuleSubType);
                        }
                        else
                        {
                            string errorMessage = string.Format(Resources.OptionBoardVersionNotSupported, optionBoardModule.Name);
                            kernel.ServicesManager.NotifyError(ErrorLevel.HARMLESS, errorMessage);
                            operationSuccesfull = false;
                            return operationSuccesfull;
                        }
                    }

                    IAttribute productReferenceAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_Reference");
                    if (productReferenceAttr != null
                        && !String.IsNullOrEmpty(optionBoardModule.Reference))
                    {
                        productReferenceAttr.ChangeFrom(this, optionBoardModule.Reference);
                    }

                    IAttribute productNameAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_Name");
                    if (productNameAttr != null
                        && !String.IsNullOrEmpty(optionBoardModule.Name) && IsOptionBoardSupported(cardType))
                    {
                        // The name comes from the table by card type, so subtype "16" stores
                        // "Ethernet".
                        productNameAttr.ChangeFrom(this, dictionaryOfSupportedOptionCardTypesAndNames[cardType]);
                    }
                }
            }
            return operationSuccesfull;
        }

        /// <summary>
        /// For third option board or encoder slot board, update module information
        /// </summary>
        /// <param name="optionBoardModule">Encoder board information</param>
        /// <returns>true if operation is succesfull, false otherwise</returns>
        private bool UpdateThirdOptionBoardBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool operationSuccesfull = true;
            if (optionBoardModule != null)
            {
                // The encoder slot is identified by its Reference rather than by a numeric
                // subtype; when the attribute is missing or the reference is empty, nothing is
                // checked or written.
                IAttribute productReferenceAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_Reference");
                if (productReferenceAttr != null
                    && !String.IsNullOrEmpty(optionBoardModule.Reference))
                {
                    // Example: "VW3A3405" passes; a reference outside the table raises a harmless
                    // error and returns false before the name is written.
                    if (IsEncoderTypeSupported(optionBoardModule.Reference))
                    {
                        productReferenceAttr.ChangeFrom(this, optionBoardModule.Reference);
                    }
                    else
                    {
                        string errorMessage = string.Format(Resources.EncoderSlotVersionNotSupported, optionBoardModule.Name);
                        kernel.ServicesManager.NotifyError(ErrorLevel.HARMLESS, errorMessage);
                        operationSuccesfull = false;
                        return operationSuccesfull;
                    }

                    IAttribute productNameAttr = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_Name");
                    if (productNameAttr != null
                        && !String.IsNullOrEmpty(optionBoardModule.Name))
                    {
                        // The key is known to exist because IsEncoderTypeSupported built the table
                        // and found it; "VW3A3405" stores "Push-pull 12 Volts".
                        productNameAttr.ChangeFrom(this, dictionaryOfSupportedEncoderTypesAndNames[optionBoardModule.Reference]);
                    }
                }
            }
            return operationSuccesfull;
        }

        #endregion

    }

    /// <summary>
    /// Option board module holds Sub type, conf soft release, reference and name of module.
    /// </summary>
    internal class OptionBoardModule
    {
        /// <summary>
        /// Module sub type
        /// </summary>
        public string ModuleSubType { get; set; }

        /// <summary>
        /// Conf soft release
        /// </summary>
        public string ConfSoftRelease { get; set; }

        /// <summary>
        /// Reference
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Stores paramter personalization information from ATV71 device.
    /// </summary>
    internal class ParameterPersonalization
    {
        #region Properties

        /// <summary>
        /// Short Abel of patameter
        /// </summary>
        public string ShrotLabel { get; set; }

        /// <summary>
        /// Code of parameter
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Unit of parameter
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Offset of parameter
        /// </summary>
        public string Offset { get; set; }

        /// <summary>
        /// Numerator of parameter
        /// </summary>
        public string Numerator { get; set; }

        /// <summary>
        /// Denominator of parameter
        /// </summary>
        public string Denominator { get; set; }

        #endregion
    }
    /// <summary>
    /// Class to hold loader data.
    /// Typically it's a list of configuration files extracted from loader archive.
    /// </summary>
    /// <remarks>
    /// </remarks>
    internal class LoaderConfigWrapperData
    {
        #region Public Properties

        /// <summary>
        /// Gets/Set  the name of the configuration.
        /// </summary>
        public String ConfigName { get; set; }

        /// <summary>
        /// Config Files
        /// </summary>
        public Dictionary<string, byte[]> ConfigFiles
        {
            get { return configFiles; }
            set { configFiles = value; }
        }
        #endregion

        #region private variables
        /// <summary>
        /// Starts as an empty dictionary, so ConfigFiles can be filled without setup; the setter
        /// replaces the whole instance and accepts any value, including null.
        /// </summary>
        private Dictionary<string, byte[]> configFiles = new Dictionary<string, byte[]>();
        #endregion
    }
}

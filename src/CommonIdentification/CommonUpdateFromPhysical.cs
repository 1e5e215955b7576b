/*
 * Identifies a connected drive and writes what it finds into the Topology parameter model.
 * UpdateTopologyData connects through CommunicationServiceTools and chooses the temp or the
 * current identification path from IsTopologyMatch. It then runs the UMAS file upload, the device
 * information reads and the option card type check, in that order. Derived classes supply the
 * identification table and single parameter reads through the two abstract methods, which
 * GetDeviceInformation and GetDeviceNameRelatedParameterValues call. The chosen path and filename
 * live in instance fields, so the write helpers depend on UpdateTopologyData having set them
 * first, and they skip any attribute the model does not hold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DD.SysDev.System;
using ArchitectureLayer.Architecture.Attributes;
using System.Globalization;

using ParametersManager.Valorizations.Attributes;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Model;
using DD.SysDev.Architecture;
using System.Diagnostics;
using System.Text.RegularExpressions;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using log4net;
using RsxDtm.OB.DeviceServices;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// ATV port of UpdateFromPhysical service.
    /// </summary>
    [DefaultService(true)]
    public abstract class CommonUpdateFromPhysical : UpdateTopologyFromPhysical
    {
        #region Constants.

        /// <summary>
        /// Service topology ID.
        /// </summary>
        private const string TOPOLOGY_MODEL = "Topology";

        /// <summary>
        /// The model path to get the current drive identification.
        /// </summary>
        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|";

        /// <summary>
        /// The model path to get the temporary drive identification.
        /// </summary>
        private const string PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|";

        /// <summary>
        /// Attribute Drive_Version.
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VERSION = "ATB#Drive_Version";

        /// <summary>
        /// Attribute Drive_SerialNumber.
        /// </summary>
        private const string ATTRIBUTE_DRIVE_CONTROLBOARD_SERIAL_NUMBER = "ATB#Drive_Internal Card 1 Info.SerialNumber";

        /// <summary>
        /// Attribute Drive_Reference.
        /// </summary>
        private const string ATTRIBUTE_DRIVE_REFERENCE = "ATB#Drive_Reference";

        /// <summary>
        /// Attribute Drive_DisplayedReference.
        /// </summary>
        private const string ATTRIBUTE_DRIVE_DISPLAYED_REFERENCE = "ATB#Drive_DisplayedReference";

        /// <summary>
        /// Attribute Drive_VendorName.
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VENDOR_NAME = "ATB#Drive_Vendor Name";
        #endregion Constants.

        #region Variables

        /// <summary>
        /// These four bytes name the UMAS file uploaded in GetUMASIdentification and also form the
        /// model filenames built in the static constructor.
        /// </summary>
        private const byte IDENTIFICATION_ID1 = 0x10;
        private const byte IDENTIFICATION_ID2 = 0x00;
        private const byte IDENTIFICATION_ID3 = 0x00;
        private const byte IDENTIFICATION_ID4 = 0x00;

        /// <summary>
        /// Built once by the static constructor; the temp and current names select where the
        /// uploaded file content is stored.
        /// </summary>
        private static string _IDENTIFICATION_FILENAME_BASE;
        private static string _IDENTIFICATION_FILENAME_TEMP;
        private static string _IDENTIFICATION_FILENAME_CURRENT;

        /// <summary>
        /// Set by UpdateTopologyData to the temp or current filename before GetUMASIdentification
        /// stores the uploaded bytes under it.
        /// </summary>
        private string UMASIdenficationFilename;
        /// <summary>
        /// Prefix that UpdateInformationToProject puts before each attribute name; it is only
        /// assigned in UpdateTopologyData, so the write helpers rely on that call having run first.
        /// </summary>
        private string pathOfDriveIdentification;

        /// <summary>
        /// Stays null when the system device has no ParametersManager at construction time;
        /// GetUMASIdentification stores the uploaded file through it.
        /// </summary>
        protected readonly IModel topologyModel;

        /// <summary>
        /// DTM common service tools.
        /// </summary>
        private ServiceTools communicationServiceTools;

        /// <summary>
        /// Looked up again on every UpdateDeviceNameInLocal call, so it only holds the last element
        /// found.
        /// </summary>
        private ParametersManager.Architecture.ParametersManagerBrick envPM;
        #endregion Variables

        #region Properties

        static CommonUpdateFromPhysical()
        {
            _IDENTIFICATION_FILENAME_BASE = IDENTIFICATION_ID1.ToString() + "." + IDENTIFICATION_ID2.ToString() + "." +
                IDENTIFICATION_ID3.ToString() + "." + IDENTIFICATION_ID4.ToString();
            _IDENTIFICATION_FILENAME_TEMP = _IDENTIFICATION_FILENAME_BASE + " Temp";
            _IDENTIFICATION_FILENAME_CURRENT = _IDENTIFICATION_FILENAME_BASE + " Current";
        }

        /// <summary>
        /// Relies on the base constructor having set systemDevice, since its ParametersManager is
        /// read here to fetch the Topology model once.
        /// </summary>
        public CommonUpdateFromPhysical(string SERVICE_ID, IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            if (systemDevice.ParametersManager != null)
            {
                topologyModel = systemDevice.ParametersManager.GetModel(TOPOLOGY_MODEL);
            }
        }

        /// <summary>
        /// Gets the common communication tools.
        /// </summary>
        protected ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
            set { communicationServiceTools = value; }
        }
        #endregion Properties

        #region Abstract Methods

        /// <summary>
        /// Reads the drive identification table.
        /// </summary>
        /// <returns>The identification items.</returns>
        protected abstract string[] ZallanexIdentification();

        /// <summary>
        /// Reads the parameter at the specified address.
        /// </summary>
        /// <param name="address">The parameter address.</param>
        /// <returns>The read value.</returns>
        protected abstract string ReadParameter(ushort address);
        #endregion

        #region service ‘GetIdentification’

        /// <summary>
        /// Returns true only when the device connects, the UMAS file is uploaded and accepted, and
        /// the identification table has the expected length. When Connect leaves the tools
        /// disconnected it returns false without touching the model. A derived class must assign
        /// CommunicationServiceTools before this runs, as Connect is called on it directly.
        /// </summary>
        public override bool UpdateTopologyData(object[] updateTopoArguments)
        {
            bool ret = false;
            

            CommunicationServiceTools.Connect();
            if (CommunicationServiceTools.IsConnected)
            {
                
                try
                {
                    // A topology that does not match the device sends every write to the
                    // Drive_Temp configuration and the Temp file; a matching one targets
                    // Drive_Current and the Current file.
                    bool refreshTopologyData = !IsTopologyMatch;

                    // We need to specify the global path of drive_identification.
                    if (refreshTopologyData)
                    {
                        pathOfDriveIdentification = PATH_TEMP_DRIVE_IDENTIFICATION;
                        UMASIdenficationFilename = _IDENTIFICATION_FILENAME_TEMP;
                    }
                    else
                    {
                        pathOfDriveIdentification = PATH_CURRENT_DRIVE_IDENTIFICATION;
                        UMASIdenficationFilename = _IDENTIFICATION_FILENAME_CURRENT;
                    }

                    // ret starts true and the && short-circuits, so a failed UMAS upload skips
                    // GetDeviceInformation entirely and the first step alone decides.
                    ret = true;

                    ret = ret && GetUMASIdentification(refreshTopologyData);
                    Trace.WriteLine("Identification GetUMASIdentification." + ret.ToString());
                    ret = ret && GetDeviceInformation(refreshTopologyData);
                    // SetAtvImcType below runs whatever ret holds, as long as neither
                    // identification step threw.
                    Trace.WriteLine("Identification GetDeviceInformation." + ret.ToString());

                    //update ATV IMC type
                    SetAtvImcType();
                }
                finally
                {
                    // Runs even when a step throws, including the exception SetAtvImcType
                    // rethrows; Disconnect is only called while the tools still report a
                    // connection.
                    if (CommunicationServiceTools.IsConnected)
                    {
                        CommunicationServiceTools.Disconnect();
                    }
                }
            }
            Trace.WriteLine("Identification ended." + ret.ToString());
            return ret;
        }

        /// <summary>
        /// Reads both option slot characteristics, always from the Drive_Temp identification
        /// regardless of pathOfDriveIdentification. When either equals "72" it reads one value over
        /// a separate OBServiceTools connection and stores it as a one-character string on the
        /// matching RsxOB identification. When both slots match, only the RsxOB1 attribute is
        /// written.
        /// </summary>
        private void SetAtvImcType()
        {
            //O1CT
            IAttribute oneCaracteristic = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT");
            //O2CT
            IAttribute TwoCaracteristic = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O2CT");
            // Stays null when neither slot matches, in which case no read is made.
            ushort[] AtvImcTypeValue=null;
         
            // A new local tools object that shadows the communicationServiceTools field inside
            // this method and has its own connection.
            RsxDtm.OB.DeviceServices.OBServiceTools communicationServiceTools = new RsxDtm.OB.DeviceServices.OBServiceTools(Owner);

            try
            {
                //if the O1CT or O2CT is IMC card,then we should check the atv imc type.
                if ((oneCaracteristic != null && oneCaracteristic.AsString().CompareTo("72") == 0) || (TwoCaracteristic != null && TwoCaracteristic.AsString().CompareTo("72") == 0))
                {

                    communicationServiceTools.ConnectForATVIMC();
                    
                    // Reads a single register at address 62206; only element 0 of the result is
                    // used.
                    AtvImcTypeValue=communicationServiceTools.ReadMultipleParameters((ushort)62206, (ushort)1);
                    if (oneCaracteristic != null && oneCaracteristic.AsString().CompareTo("72") == 0)
                    {
                        // char.ConvertFromUtf32 turns the 16-bit value into a one-character
                        // string, for example 0x41 into "A"; values in the UTF-16 surrogate range
                        // make it throw.
                        UpdateOBInformationToProject("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE", char.ConvertFromUtf32(AtvImcTypeValue[0]));
                    }
                    else
                    {
                        UpdateOBInformationToProject("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_ATVIMC_TYPE", char.ConvertFromUtf32(AtvImcTypeValue[0]));

                    }
 
                    
                }
            }
            catch (Exception)
            {
                // The exception reaches the caller unchanged, after the finally block below has
                // disconnected.
                throw;
                
            }

            finally
            {
                // Called even when ConnectForATVIMC never ran because no slot matched.
                communicationServiceTools.Disconnect();
            }
        }
        #endregion


        #region Private Methods
        
        /// <summary>
        /// Locks the device, reads its UMAS capabilities, uploads the identification file, then
        /// unlocks. The unlock runs whenever the lock succeeded, even if the capability read or
        /// upload failed. The result is the model's acceptance of the stored bytes, so a failed
        /// lock, capability read or upload returns false.
        /// </summary>
        private bool GetUMASIdentification(bool refreshTopologyData)
        {
            bool ret;
   
            byte[] rsp = null;
            bool accepted = false;
            CommonIdentificationServiceTools communicationServiceIdTools = new CommonIdentificationServiceTools(systemDevice, CommunicationServiceTools);
            ret = communicationServiceIdTools.LockDevice();
            Trace.WriteLine("Content of file  LockDevice " + ret);
            if (ret)
            {

                ret = communicationServiceIdTools.RetrieveUmasCapabilities();
                Trace.WriteLine("Content of file  RetrieveUmasCapabilities " + ret);
                if (ret)
                {
                
                    // rsp receives the uploaded file content; it is only stored when the upload
                    // reported success.
                    ret = communicationServiceIdTools.UploadUmasFile(IDENTIFICATION_ID1, IDENTIFICATION_ID2,
                         IDENTIFICATION_ID3, IDENTIFICATION_ID4, out rsp);
                }
                communicationServiceIdTools.UnlockDevice();

                if (ret)
                {
     
                    // Stores the bytes as version "V1" of UMASIdenficationFilename; topologyModel
                    // is dereferenced here, so it needs the Topology model found at construction.
                    accepted = topologyModel.SetFileContent(UMASIdenficationFilename, "V1", rsp);
                    if (accepted)
                    {
                        Trace.WriteLine("Content of file " + UMASIdenficationFilename + "/V1 accepted.");

                    }
                    else
                    {
                        Trace.WriteLine("Content of file " + UMASIdenficationFilename + " not accepted.");


                    }

                }
    
            }
            return accepted;
        }

        /// <summary>
        /// Expects ZallanexIdentification to return exactly the length the tools class defines.
        /// Index 0 is the rating, 1 the reference, 2 the firmware version as four digits, for
        /// example "0201". Any other length returns false and writes nothing.
        /// </summary>
        private bool GetDeviceInformation(bool refreshTopologyData)
        {
            bool ret = false;

            string[] resultTable = ZallanexIdentification();

            // A null table, or one of any other length, skips every read and write below and
            // returns false.
            if (resultTable != null && resultTable.Length == CommonIdentificationServiceTools._ZallanexIdentificationReturnTableLength)
            {

                string rating = resultTable[0];
                // Index 1 goes into cableVersion, which serves both as the displayed reference and
                // as the reference matched against the catalog below.
                string cableVersion = resultTable[1];
                string viewPortFirmwareVersion = resultTable[2];

                // - Need to update drive_displayed_reference attribute in case of modbus.
                // This field is not available in UMAS identification
                UpdateInformationToProject(ATTRIBUTE_DRIVE_DISPLAYED_REFERENCE, cableVersion);


                // Collects the first four characters of each S1Nx read in address order; the loop
                // stops at the first null or shorter-than-four result, so later addresses are not
                // read.
                StringBuilder serialNumberSb = new StringBuilder();
                for (UInt16 parameterAddressNo = 0; parameterAddressNo < PARAMETER_ADDRESS_S1Nx.Length; parameterAddressNo++)
                {
                    string resultItem = ReadParameter(PARAMETER_ADDRESS_S1Nx[parameterAddressNo]);
                    Trace.WriteLine("GHD::ReadParameter(" + PARAMETER_ADDRESS_S1Nx[parameterAddressNo] +
                                    ") =" + resultItem);

                    if (resultItem == null)
                    {
                        break;
                    }
                    else if (resultItem.Length < 4)
                    {
                        break;
                    }
                    else
                    {
                        serialNumberSb.Append(resultItem.Substring(0, 4));
                    }
                }

                // Only a full 16 characters, meaning all four reads returned at least four
                // characters, produce a serial number.
                if (serialNumberSb.Length >= 16)
                {
                    // Keeps characters 7 to 15 and drops 0 to 6; for "ABCDEFGHIJKLMNOP" the result
                    // is "XX XHIJ KLM NOP".
                    string serialNumber = string.Format(CultureInfo.InvariantCulture, "XX X{0}{1}{2} {3}{4}{5} {6}{7}{8}", serialNumberSb[7], serialNumberSb[8], serialNumberSb[9],
                        serialNumberSb[10], serialNumberSb[11], serialNumberSb[12],
                        serialNumberSb[13], serialNumberSb[14], serialNumberSb[15]
                    );
                    Trace.WriteLine("GHD::serialNumber=" + serialNumber);
                    UpdateInformationToProject(ATTRIBUTE_DRIVE_CONTROLBOARD_SERIAL_NUMBER, serialNumber);
                }

                // Try to read and update device name as well.
                GetDeviceNameRelatedParameterValues();

                // Version and reference are only recomputed for a mismatched topology, which is
                // also when the write prefix is Drive_Temp, so the hard-coded temp lookups below
                // agree with it.
                if (refreshTopologyData)
                {
                    // Set the Version from cataaloge
                    StringBuilder productVersion = new StringBuilder("V");
                    // Builds "V" plus the firmware digits, dropping a leading zero in each pair:
                    // "0201" becomes "V2.1IEXX" and "1205" becomes "V12.5IEXX". Four characters
                    // are indexed, so a shorter index 2 entry throws IndexOutOfRangeException.
                    if ('0' != viewPortFirmwareVersion[0])
                    {
                        productVersion.Append(viewPortFirmwareVersion[0]);
                    }

                    productVersion.Append(viewPortFirmwareVersion[1]).Append(".");
                    if ('0' != viewPortFirmwareVersion[2])
                    {
                        productVersion.Append(viewPortFirmwareVersion[2]);
                    }

                    productVersion.Append(viewPortFirmwareVersion[3]).Append("IEXX");
                    string attributePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|" + ATTRIBUTE_DRIVE_VERSION + "|PPT#SupportedValues";
                    IAttribute supportedValuesAttribute = systemDevice.ParametersManager.GetAttribute(attributePath);
                    // The SupportedValues property of Drive_Version is read as a List<string> of
                    // catalog versions.
                    List<string> cataLogVersion = (List<string>)supportedValuesAttribute.AsObject();
                    string localVersion = productVersion.ToString();
                    //find the supported version by the cataLogVersion
                    foreach (string item in cataLogVersion)
                    {
                        // Each catalog entry is used as an unanchored regular expression against
                        // the built string; the first match replaces localVersion, otherwise the
                        // built string is kept.
                        Regex reg = new Regex(item);
                        Match match = reg.Match(productVersion.ToString());
                        if (match.Success)
                        {
                            localVersion = item;
                            break;
                        }
                    }

                    // Adjusts the chosen version for hardware variants, keyed on the raw
                    // four-digit firmware and the reference, not on the built string.
                    UpdateCatalogVersion(viewPortFirmwareVersion, cableVersion, ref localVersion);
                    UpdateInformationToProject(ATTRIBUTE_DRIVE_VERSION, localVersion);

                    //get reference path
                    string referencePath = GetReferencePath(viewPortFirmwareVersion, cableVersion);

                    string productReferenceAttributePath = PATH_TEMP_DRIVE_IDENTIFICATION + referencePath + "|PPT#SupportedValues";
                    IAttribute referencesAttribute = systemDevice.ParametersManager.GetAttribute(productReferenceAttributePath);
                    List<string> references = (List<string>)referencesAttribute.AsObject();
                    string supReference = cableVersion;

                    foreach (string item in references)
                    {
                        // Turns "*" wildcards into ".*", so an entry "ABC*" matches any reference
                        // containing "ABC"; with no match the raw reference is written.
                        string temp = item.Replace("*", ".*");
                        Regex reg = new Regex(temp);
                        Match match = reg.Match(cableVersion);
                        if (match.Success)
                        {
                            supReference = item;
                            break;
                        }
                    }

                    // The chosen reference goes both to Drive_Reference and to the variant
                    // attribute from GetReferencePath, which may be Drive_Reference itself.
                    UpdateInformationToProject(ATTRIBUTE_DRIVE_REFERENCE, supReference);
                    UpdateInformationToProject(referencePath, supReference);
                }
                // True once the table has the right length, whatever the serial number or catalog
                // steps found.
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Reads the eight addresses 0x0D0C to 0x0D13 in order and joins the characters decoded
        /// from each. A null read stops the loop, and the partial text is still written.
        /// </summary>
        private void GetDeviceNameRelatedParameterValues()
        {
            StringBuilder deviceNameSb = new StringBuilder();

            for (UInt16 parameterAddressNo = 0x0d0C; parameterAddressNo <= 0x0d13; parameterAddressNo++)
            {
                string resultItem = ReadParameter(parameterAddressNo); ;
                Trace.WriteLine("GHD::ReadParameter(" + parameterAddressNo +
                                ") =" + resultItem);

                if (resultItem == null)
                {
                    break;
                }

                // Utils.GetUInt16 parses the first four characters as hexadecimal and gives 0 for
                // shorter text; text whose first four characters are not hex makes UInt32.Parse
                // throw.
                UInt32 parameterIntValue = Utils.GetUInt16(resultItem);
                string parameterValue = "";
                // Convert the 0x00xx value to ASCII character. 

                Byte[] parameterBytes = BitConverter.GetBytes(parameterIntValue);
                // BitConverter.GetBytes yields four bytes in platform order, low byte first on
                // little-endian machines, decoded as ASCII, where bytes above 0x7F become '?'.
                resultItem = Encoding.ASCII.GetString(parameterBytes);

                foreach (char character in resultItem)
                {
                    // Keeps letters, digits and keyCharacters, which drops the zero bytes;
                    // prepending reverses the order, so on little-endian "4142" gives bytes 42 41
                    // 00 00 and the text "AB".
                    if (Char.IsLetterOrDigit(character) || keyCharacters.Contains(character.ToString()))
                    {
                        parameterValue = character + parameterValue;
                    }
                }

                deviceNameSb.Append(parameterValue);
            }

            // Update this value in local
            UpdateDeviceNameInLocal(deviceNameSb.ToString());
        }


        /// <summary>
        /// Writes the joined text to DeviceName in the Environment model, found through the kernel
        /// by domain ID; a missing attribute leaves it unchanged.
        /// </summary>
        private void UpdateDeviceNameInLocal(string deviceNameField)
        {
            // Set the device name
            string environmentPMID = kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
            envPM = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(environmentPMID);
            string deviceNameAttributePath = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";
            IAttribute deviceNameAttribute = (IAttribute)envPM.GetElement(deviceNameAttributePath);
            if (deviceNameAttribute != null)
            {
                deviceNameAttribute.ChangeFromString(this, deviceNameField);
            }
        }

        /// <summary>
        /// Changes cataLogVersion in place. For references ending in "387" the four listed firmware
        /// codes get ".S387" appended. Otherwise codes 0202, 0109 and 0203 rewrite a version number
        /// and append a variant suffix, and every other code leaves the value as is.
        /// </summary>
        private void UpdateCatalogVersion(string productVersion, string productReference, ref string cataLogVersion)
        {
            string tempValue = string.Empty;

            if (productReference.EndsWith("387"))
            {
                switch (productVersion)
                {
                    case "0105":
                    case "0108":
                    case "0201":
                    case "0508":
                        cataLogVersion = cataLogVersion + ".S387";
                        break;
                }
            }
            else
            {
                switch (productVersion)
                {
                    case "0106":
                    case "0108":
                    case "0201":
                    case "0101":
                    case "0508":
                    case "0603":
                    case "0606":
                        break;
                    case "0202":
                        // "V2.2IEXX" becomes "V2.3IEXX.Size5A"; Replace changes every occurrence
                        // of "2.2", and a catalog entry without that text only gains the suffix.
                        cataLogVersion = cataLogVersion.Replace("2.2", "2.3");
                        cataLogVersion = cataLogVersion + ".Size5A";
                        break;
                    case "0109":
                        cataLogVersion = cataLogVersion.Replace("1.9", "1.7");
                        cataLogVersion = cataLogVersion + ".VHP";
                        break;
                    case "0203":
                        cataLogVersion = cataLogVersion.Replace("2.3", "2.5");
                        cataLogVersion = cataLogVersion + ".WC";
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// get the reference path
        /// </summary>
        /// <param name="productVersion"></param>
        /// <param name="productReference"></param>
        /// <returns></returns>
        private string GetReferencePath(string productVersion, string productReference)
        {
            // Stays empty for a reference ending in "387" with firmware other than the four
            // listed, so the caller then builds its paths with no attribute name.
            string tempValue = string.Empty;

            // Uses the same keys as UpdateCatalogVersion, so the version suffix and the reference
            // attribute describe the same variant.
            if (productReference.EndsWith("387"))
            {
                switch (productVersion)
                {
                    case "0105":
                    case "0108":
                    case "0201":
                    case "0508":
                        tempValue = "ATB#Drive_Reference_S387";
                        break;
                }
            }
            else
            {
                switch (productVersion)
                {
                    case "0106":
                    case "0108":
                    case "0201":
                    case "0101":
                        tempValue = ATTRIBUTE_DRIVE_REFERENCE;
                        break;
                    case "0202":
                        tempValue = "ATB#Drive_Reference_Size5A";
                        break;
                    case "0109":
                        tempValue = "ATB#Drive_Reference_VHP";
                        break;
                    case "0203":
                        tempValue = "ATB#Drive_Reference_WC";
                        break;
                    case "0508":
                        tempValue = "ATB#Drive_Reference_Fusion";
                        break;
                    case "0603":
                    case "0606":
                        tempValue = "ATB#Drive_Reference_RSX";
                        break;
                    default:
                        // Unknown firmware falls back to the general Drive_Reference list.
                        tempValue = ATTRIBUTE_DRIVE_REFERENCE;
                        break;
                }
            }
            return tempValue;
        }

        /// <summary>
        /// Updates the specified information to project.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The value.</param>
        private void UpdateInformationToProject(string attributeName, object value)
        {
            // The prefix chosen in UpdateTopologyData already ends with "|", so appending the
            // attribute name forms the full path, such as the temp identification path followed by
            // "ATB#Drive_Reference".
            StringBuilder path = new StringBuilder(pathOfDriveIdentification).Append(attributeName);
            IAttribute attribute = this.parametersManager.GetAttribute(path.ToString());

            // A missing attribute is skipped without error.
            if (attribute != null)
            {
                attribute.ChangeFrom(this, value);
            }
        }

        /// <summary>
        /// Updates the specified information to project.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="value">The value.</param>
        private void UpdateOBInformationToProject(string path, object value)
        {
            // Takes a complete path, so pathOfDriveIdentification plays no part here.
            IAttribute attribute = this.parametersManager.GetAttribute(path);

            if (attribute != null)
            {
                attribute.ChangeFrom(this, value);
            }
        }
        #endregion

        #region Parameters Indexed List
        /// <summary>
        /// Read in this order by GetDeviceInformation; four reads of four characters each give the
        /// 16 characters the serial number format needs.
        /// </summary>
        private readonly UInt16[] PARAMETER_ADDRESS_S1Nx = new UInt16[] { 0x06A7, 0x06A8, 0x06A9, 0x06AA };
        #endregion

        #region helper

        /// <summary>
        /// The key characters.
        /// </summary>
        public readonly List<string> keyCharacters = new List<string>() { " ", ".", ",", ":", ";", "!", "?", "%", "/", "=", "+", "-", "_", "(", ")", "#", "\"", "&", "*", "$", "@" };

        /// <summary>
        /// log4net returns the logger registered under this name, shared with other code using the
        /// same name.
        /// </summary>
        private readonly ILog communicationDebugLogger = LogManager.GetLogger("Dtm.Drive.Communication");

        /// <summary>
        /// Gets the communcation debug logger.
        /// </summary>
        public ILog CommunicationDebugLogger
        {
            get
            {
                return communicationDebugLogger;
            }
        }

        #endregion
    }
}

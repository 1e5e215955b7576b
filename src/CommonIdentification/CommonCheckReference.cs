using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using log4net;
using DD.SysDev.Architecture;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71SystemCommonServices.Properties;

using ParametersManager.Valorizations.Attributes;
using ATV71CommonMessageBox;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// This class allows to check and get the references of the device.
    /// </summary>
    [DefaultService(true)]
    public abstract class CommonCheckReference : SynchronousService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonCheckReference"/> class.
        /// </summary>
        /// <param name="SERVICE_ID">The SERVICE_ID.</param>
        /// <param name="serviceOwner">The serviceOwner.</param>
        public CommonCheckReference(string SERVICE_ID, DD.SysDev.Architecture.IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            //Init
            device = (DD.SysDev.Architecture.DeviceBrick)serviceOwner;
        }
        #region Data
        /// <summary>
        /// Gets the communication debug logger.
        /// </summary>
        /// <value>The communication debug logger.</value>
        public ILog CommunicationDebugLogger
        {
            get { return this.communicationDebugLogger; }
        }
        /// <summary>
        /// Gets or sets the communication service tools.
        /// </summary>
        /// <value>The communication service tools.</value>
        protected ServiceTools CommunicationServiceTools
        {
            get { return this.communicationServiceTools; }
            set { this.communicationServiceTools = value; }
        }
        #endregion
        /// <summary>
        /// Does the execute.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <returns>returns true or false</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // The CANopen check runs before any session is opened. It returns true when the
            // working protocol is not CANopen, so other protocols go straight on to the reference
            // check.
            bool isItCanOpen = CheckCanOpenCompatibility();
            if (isItCanOpen)
            {
                //added for removing Communication Loss Error
                //while connecting to product without connecting via communcation
                ServiceTools._ResetGlobalCommunicationLoss(kernel);

                CommunicationServiceTools.Connect();
                // Nothing is supported until a reference and version have been read: a failed
                // connection or a null identification gives false.
                isItCanOpen = false;
                if (CommunicationServiceTools.IsConnected)
                {
                    try
                    {
                        //Get the product reference and Product version.
                        String[] zallanexIdentification = ZallanexIdentification();

                        // Only an array of three entries is checked further.
                        if (zallanexIdentification != null)
                        {
                            // The three entries are, in order: VGP or vendor string, product
                            // reference, firmware version. Any other length means the drive is not
                            // supported.
                            if (zallanexIdentification.Length == 3)
                            {
                                string zallanexSoftwareVGP = zallanexIdentification[0];
                                string product_reference = zallanexIdentification[1];
                                string product_version = zallanexIdentification[2];

                                // A reference that does not begin with the domain id never goes
                                // through the pattern check. It is accepted only inside the SoMove
                                // container, and only if the derived class's ident check passes.
                                if (product_reference.StartsWith(kernel.DomainId))
                                {
                                    isItCanOpen = CheckReferenceCompatibility(product_reference, product_version);
                                    // Inside SoMove, a reference padded with NUL characters or
                                    // spaces, or one that failed the pattern check, gets a second
                                    // chance through the ident check. That result replaces the
                                    // pattern result.
                                    if (IsItSoMoveContainer() && (product_reference.Contains("\0") || product_reference.Contains(" ") || !isItCanOpen))
                                        isItCanOpen = CheckAndUpdateIdentificationParameters(zallanexSoftwareVGP, product_reference, product_version);
                                }
                                else
                                    isItCanOpen = CheckAndUpdateIdentificationParameters(zallanexSoftwareVGP, product_reference, product_version);
                                
                                // The firmware whitelist is checked last, after the reference is
                                // accepted. For example, "0107" is refused here with a harmless
                                // error even when the reference matched.
                                if (isItCanOpen && !firmwareVersionSupported.Contains(product_version))
                                {
                                    isItCanOpen = false;
                                    kernel.ServicesManager.NotifyError(ErrorLevel.HARMLESS, Resources.FIRMWARE_NOTSUPPORTED);
                                    return new object[] { isItCanOpen };
                                }
                            }
                            else
                                isItCanOpen = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception during identification, such as a null attribute or a bad
                        // cast, counts as not supported and is logged.
                        communicationDebugLogger.Error("Identification of the connected drive failed.", e);
                        isItCanOpen = false;

                    }
                    finally
                    {
                        // Runs on every path, including the early return for unsupported firmware,
                        // so the session opened by Connect is always closed.
                        CommunicationServiceTools.Disconnect();
                    }
                }
            }
            return new object[] { isItCanOpen };
        }

        /// <summary>
        /// Checks the and update identification parameters.
        /// </summary>
        /// <param name="vendorName">Name of the vendor.</param>
        /// <param name="productReference">The product reference.</param>
        /// <param name="productVersion">The product version.</param>
        /// <returns>True if valid, False otherwise</returns>
        private bool CheckAndUpdateIdentificationParameters(string vendorName, string productReference, string productVersion)
        {
            bool isCorrect = false;
            // Outside the SoMove container the fallback never succeeds, so the first-pass result
            // stands as the verdict.
            if (IsItSoMoveContainer())
            {
                List<string> supportedReferencesList = GetListOfSupportedReferences(productVersion, productReference);

                isCorrect = CheckForIdentParameters(vendorName, productReference, supportedReferencesList);
            }
            else
            {
                isCorrect = false;
            }
            return isCorrect;
        }

        /// <summary>
        /// Determines whether the load is from SoMove container .
        /// </summary>
        /// <returns>
        /// true if loaded from SoMove container; otherwise, false.
        /// </returns>
        protected virtual bool IsItSoMoveContainer()
        {
            bool isItFDT = false;
            if (kernel != null)
            {
                // The extra-data module is looked up under the current domain id. A missing module
                // or a missing attribute throws here instead of returning false.
                string extraDataPath = kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                string isFdtPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsPS3Fdt";
                ParametersManager.Architecture.ParametersManagerBrick extraDataModule = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(extraDataPath);
                IAttribute isFdtAttribute = extraDataModule.GetElement(isFdtPath) as IAttribute;
                isItFDT = isFdtAttribute.AsBoolean();
            }
            return isItFDT;
        }

        /// <summary>
        /// Checks the can open compatibility.
        /// </summary>
        /// <returns>True if communication layer is CANOpen, False otherwise</returns>
        private bool CheckCanOpenCompatibility()
        {
            // Starts as true, so any protocol other than CANopen passes this check untouched.
            bool isItCanOpen = true;

            CanOpenPhysicalLayer physicalLayer = new CanOpenPhysicalLayer(device);
            string workingProtocol = CommunicationServiceTools.ProtocolsManager.GetWorkingPhysicalProtocol();
            if (workingProtocol ==_CanOpenId)
            {
                // Only on CANopen is a separate physical-layer connection opened, just to read the
                // identity and transparency objects.
                isItCanOpen = physicalLayer.Connect();
                if (isItCanOpen)
                {
                    ushort? identityObjectValue = physicalLayer.UploadUInt16Parameter(_IDENTITY_OBJECT_ADDRESS);
                    // A missing identity value, or any value other than _IDENTITY_OBJECT_ATV71,
                    // rejects the drive. No message box is shown in that case.
                    if (identityObjectValue == null || identityObjectValue.Value != _IDENTITY_OBJECT_ATV71)
                    {
                        isItCanOpen = false;
                    }
                }
                // The transparency object is read only after the identity matched. Only a missing
                // value shows the connect-error box to the user.
                if (isItCanOpen)
                {
                    ushort? transparencyDeviceValue = physicalLayer.UploadUInt16Parameter(_DEVICE_TRANSPARENCY_ADDRESS);
                    if (transparencyDeviceValue == null)
                    {
                        isItCanOpen = false;
                        ATV71CommonMessageBox.CommonMessageBox.ShowInformation(Resources.CONNECT_ERROR_TITLE, Resources.CONNECT_ERROR, kernel);
                    }
                }

                // Reached on every CANopen path as long as nothing throws. An exception thrown
                // before this line leaves the physical layer connected.
                physicalLayer.Disconnect();
            }
            return isItCanOpen;
        }

        /// <summary>
        /// Checks the reference compatibility.
        /// </summary>
        /// <param name="productReference">The product reference.</param>
        /// <param name="productVersion">The product version.</param>
        /// <returns>True if compatible, False otherwise</returns>
        private bool CheckReferenceCompatibility(string productReference, string productVersion)
        {
            bool isRefCompatible = false;
            
            List<string> deviceReferences = GetListOfSupportedReferences(productVersion, productReference);

            foreach (string item in deviceReferences)
            {
                // Catalog entries use "*" as a wildcard. "ATV71H*" becomes the regex "^ATV71H.*$".
                // The pattern must match the whole reference, and other characters of an entry are
                // literal text.
                string replacedString = "^" + System.Text.RegularExpressions.Regex.Escape(item).Replace(@"\*", ".*") + "$";
                var regex = new System.Text.RegularExpressions.Regex(replacedString);

                //  Make sure there is a match, using the overloaded Match.Success function.
                var result = regex.Match(productReference);
                // The first entry that matches is enough; the order of the list does not change
                // the result.
                if (result.Success)
                {
                    isRefCompatible = true;
                    break;
                }
            }
            return isRefCompatible;
        }

        /// <summary>
        /// Gets the list of supported references.
        /// </summary>
        /// <param name="productVersion">The product version.</param>
        /// <param name="productReference">The product reference.</param>
        /// <returns>returns list of references based on version and reference</returns>
        private List<string> GetListOfSupportedReferences(string productVersion, string productReference)
        {
            string referencePath = GetReferencePath(productVersion, productReference);
            // The relative path from GetReferencePath is appended to the current drive
            // identification node. An empty relative path leaves only that node, and the cast that
            // follows then depends on what that node holds.
            referencePath = PATH_TEMP_DRIVE_IDENTIFICATION + referencePath;

            IAttribute attr = device.ParametersManager.GetAttribute(referencePath);
            // Throws if the attribute is missing or does not hold a List<string>. In DoExecute,
            // that turns into an unsupported verdict through the catch block.
            List<string> deviceReferences = (List<string>)attr.AsObject();
            
            return deviceReferences;
        }

        /// <summary>
        /// Gets the reference path.
        /// </summary>
        /// <param name="productVersion">The product version.</param>
        /// <param name="productReference">The product reference.</param>
        /// <returns>returns supported references as per product version and reference</returns>
        private string GetReferencePath(string productVersion, string productReference)
        {
            string referencePath = string.Empty;
            // References ending in "387" use their own catalog only for versions 0105, 0108, 0201
            // and 0508. Any other version on such a reference leaves the path empty.
            if (productReference.EndsWith("387"))
            {
                switch (productVersion)
                {
                    case "0105":
                        referencePath = "ATB#Drive_Reference_S387|PPT#SupportedValues";
                        break;
                    case "0108":
                        referencePath = "ATB#Drive_Reference_S387|PPT#SupportedValues";
                        break;
                    case "0201":
                        referencePath = "ATB#Drive_Reference_S387|PPT#SupportedValues";
                        break;
                    case "0508":
                        referencePath = "ATB#Drive_Reference_S387|PPT#SupportedValues";
                        break;
                }
            }
            else
            {
                switch (productVersion)
                {
                    case "0108":
                    case "0106":
                    case "0201":
                    case "0101":
                        referencePath = "ATB#Drive_Reference|PPT#SupportedValues";
                        break;
                    case "0508":
                        referencePath = "ATB#Drive_Reference_Fusion|PPT#SupportedValues";
                        break;
                    case "0606":
                    case "0603":
                        referencePath = "ATB#Drive_Reference_RSX|PPT#SupportedValues";
                        break;
                    case "0202":
                        referencePath = "ATB#Drive_Reference_Size5A|PPT#SupportedValues";
                        break;
                    case "0109":
                        referencePath = "ATB#Drive_Reference_VHP|PPT#SupportedValues";
                        break;
                    case "0203":
                        referencePath = "ATB#Drive_Reference_WC|PPT#SupportedValues";
                        break;
                    // Versions not listed, including 0102 and 0104 which are whitelisted, fall
                    // back to the standard reference catalog.
                    default:
                        referencePath = "ATB#Drive_Reference|PPT#SupportedValues";
                        break;
                }
            }
            return referencePath;
        }

        /// <summary>
        /// Zallanexs the identification.
        /// </summary>
        /// <returns>the three string variables</returns>
        protected abstract String[] ZallanexIdentification();

        /// <summary>
        /// Checks the for ident parameters.
        /// </summary>
        /// <param name="vendorName">Name of the vendor.</param>
        /// <param name="reference">The reference.</param>
        /// <param name="supportedReferencesList">The supported references list.</param>
        /// <returns>True if valid, False otherwise</returns>
        protected abstract bool CheckForIdentParameters(string vendorName, string reference, List<String> supportedReferencesList);

        #region Data
        private ServiceTools communicationServiceTools;
        /// <summary>
        /// The final firmware whitelist, compared exactly. The four-digit strings must match the
        /// version string returned by ZallanexIdentification character for character.
        /// </summary>
        private List<string> firmwareVersionSupported = new List<string> {"0101","0102","0104","0105","0106","0108","0201","0202","0508","0109","0203","0603","0606"};
        private readonly DD.SysDev.Architecture.DeviceBrick device;

        private readonly ILog communicationDebugLogger = LogManager.GetLogger("Dtm.Drive.Communication");
        private const String PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|";

        #region CANopen Check Constants
        private const ushort _VGP_ADDRESS = 0x0BEA; //3050
        private const uint _IDENTITY_OBJECT_ADDRESS = 0x10180002;
        private const uint _DEVICE_TRANSPARENCY_ADDRESS = 0x5FFD0001;
        private const ushort _IDENTITY_OBJECT_ATV71 = 0x003D; //61
        private const String _CanOpenId = "5acf9421-8950-4d76-845d-0dba019a4944";
        #endregion
        #endregion
    }
}

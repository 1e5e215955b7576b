using System;

using ArchitectureLayer.Architecture;

using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;

using Ps2ParametersManager;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;

using ParametersManager.Valorizations.Attributes;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Class which contains the methods to launch the synchronous services to make an identification on a device.<br></br>
    /// </summary>
    internal class CommonIdentificationServiceTools
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">The service owner.</param>
        /// <param name="communicationServiceTools">The service tools to perform communication with device.</param>
        public CommonIdentificationServiceTools(IDeviceBrick serviceOwner, ServiceTools communicationServiceTools)
        {
            // The double cast compiles for any owner type, but throws at run time if the owner is
            // not a SystemDeviceBrick.
            device = (SystemDeviceBrick)(object)serviceOwner;
            this.communicationServiceTools = communicationServiceTools;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get the protocols manager of the device.
        /// </summary>
        public IProtocolsManagerPort ProtocolsManager
        {
            get
            {
                return device.ProtocolManager;
            }
        }

        /// <summary>
        /// Retrieve the Umas capabilities of a device.
        /// </summary>
        /// <returns><item><see langword="true"/></item> if success; otherwise, <see langword="false"/></returns>
        internal bool RetrieveUmasCapabilities()
        {
            bool ok = false;
            byte[] umasCapabilities;
            // The capabilities upload must return exactly one byte; any other length leaves the
            // packet size at its current value and reports failure.
            if (UploadUmasFile(UMASCapabilities_idType, UMASCapabilities_idSubType, UMASCapabilities_idVersion, UMASCapabilities_idSubVersion, out umasCapabilities)
                && (umasCapabilities.Length == UMASCapabilities_ResponseLength))
            {
                // The single response byte becomes the packet size, so it is limited to 0 to 255
                // and replaces the default of 118.
                UmasFilePacketSize = umasCapabilities[UMASCapabilities_ResponseIndex];
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// Uploads the Umas file transaction.
        /// </summary>
        /// <param name="idType">Identifier type.</param>
        /// <param name="idSubType">Identifier sub type.</param>
        /// <param name="idVersion">Identifier version.</param>
        /// <param name="idSubVersion">Identifier sub version.</param>
        /// <param name="content">Content of the read identification tables.</param>
        internal bool UploadUmasFile(byte idType, byte idSubType, byte idVersion, byte idSubVersion, out byte[] content)
        {
            // All four identifier bytes of the capabilities request are zero, which selects the
            // capabilities table on upload.
            ServiceTools.UmasFileDescriptor file = new ServiceTools.UmasFileDescriptor(_UmasFileDefaultName, idType, idSubType, idVersion, idSubVersion);
            bool ok = communicationServiceTools.UploadUmasFile(file);
            // The content is copied out even when the upload fails, so callers must check the
            // return value before using it.
            content = file.Content;
            return ok;
        }

        /// <summary>
        /// Locks the device
        /// </summary>
        /// <returns><item><see langword="true"/></item> if success; otherwise, <see langword="false"/></returns>
        internal bool LockDevice()
        {
            // Waits for the lock instead of failing at once when the device is already busy.
            return communicationServiceTools.LockDevice(LockStates.Wait);
        }

        /// <summary>
        /// Unlocks the device.
        /// </summary>
        /// <returns><item><see langword="true"/></item> if success; otherwise, <see langword="false"/></returns>
        internal bool UnlockDevice()
        {
            // Succeeds with no request when the device is not locked, so calling this twice is
            // harmless.
            bool result = true;
            // If device is locked
            if (communicationServiceTools.DeviceIsLocked)
            {
                result = communicationServiceTools.UnlockDevice();
            }
            return result;
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the lock identifier.
        /// </summary>
        public virtual object LockId
        {
            get
            {
                // Returns the lock id held by the communication tools, so overriding classes see
                // the same lock as LockDevice.
                return CommunicationServiceTools.UntypedLockId;
            }
        }

        #endregion

        #region Fields

        private readonly ServiceTools communicationServiceTools;
        private readonly SystemDeviceBrick device;

        private const string _UmasFileDefaultName = "UmasFile";
        //Lock device serviceId
        private const string _LockDeviceServiceId = "LOCK_DEVICE";

        /// <summary>
        /// Time out value (in ms) for LockDevice and UnlockDevice service.
        /// </summary>
        public const int _CommunicationRequestTimeOut = 30000;

        private const int _ModbusConnectionDataSlaveAddressIndex = 0;
        private const byte _ModbusConnectionDataSlaveAddressDefault = 248;

        private const int _ModbusConnectionResultConnectionIdIndex = 0;

        private const int _ModbusDisconnectionResultIdIndex = 0;

        private const int _ModbusLockResultSenderIdIndex = 1;

        private const int _ModbusLockResultResultIndex = 0;

        private const ushort _ModbusNullLockId = 0;
        private const ushort _ModbusConfigurationId = 0;

        private const int _ReadParameterServiceResultValueIndex = 1;

        private const string _UmasUploadServiceId = "UmasUpload";

        private const byte _UmasDownloadServiceIdentity1 = 0x53;
        private const byte _UmasDownloadServiceIdentity2 = 0x54;

        private const int _UmasUploadReturnResultIndex = 0;
        private const int _UmasUploadReturnDataIndex = 1;

        private const int _zallanexIdentificationReturnTableLength = 3;
        public const byte UMASCapabilities_idType = 0x00;
        public const byte UMASCapabilities_idSubType = 0x00;
        public const byte UMASCapabilities_idVersion = 0x00;
        public const byte UMASCapabilities_idSubVersion = 0x00;

        /// <summary>
        /// Size in byte of response
        /// </summary>
        public const ushort UMASCapabilities_ResponseLength = 0x01;

        /// <summary>
        /// Index in response
        /// </summary>
        public const ushort UMASCapabilities_ResponseIndex = 0x00;

        public static int _ZallanexIdentificationReturnTableLength
        {
            get
            {
                return (_zallanexIdentificationReturnTableLength);
            }
        }

        protected const ushort _DefaultUmasFilePacketSize = 118;
        /// <summary>
        /// Starts at the default of 118 until RetrieveUmasCapabilities succeeds.
        /// </summary>
        protected ushort umasFilePacketSize = _DefaultUmasFilePacketSize;

        public virtual ushort UmasFilePacketSize
        {
            get
            {
                return (umasFilePacketSize);
            }
            protected set
            {
                umasFilePacketSize = value;
            }
        }

        protected ServiceTools CommunicationServiceTools
        {
            get
            {
                return communicationServiceTools;
            }
        }

        #endregion
    }
}

// Stand-in for the sibling drive modules: the drive module's communication tools (session, lock,
// UMAS file upload, register and identification reads), its CANopen physical layer, the option
// board module's tools and the common message box. All of them talk to the kernel's drive.
using System;
using System.Diagnostics;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    public enum LockStates
    {
        Wait
    }

    public class ServiceTools
    {
        private static int lastLockId;
        private readonly PhysicalDrive drive;

        public ServiceTools(IServiceOwner owner)
        {
            drive = owner.Kernel.Drive;
            ProtocolsManager = new ProtocolsManager(drive);
        }

        public IProtocolsManagerPort ProtocolsManager { get; }

        public bool IsConnected { get; private set; }

        public bool DeviceIsLocked => UntypedLockId != null;

        public object UntypedLockId { get; private set; }

        public static void _ResetGlobalCommunicationLoss(Kernel kernel) => Trace.WriteLine("communication loss reset");

        public bool Connect()
        {
            if (!IsConnected)
            {
                IsConnected = drive.Open();
            }
            return IsConnected;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                UnlockDevice();
                drive.Close();
                IsConnected = false;
            }
        }

        public bool LockDevice(LockStates state)
        {
            if (IsConnected && !DeviceIsLocked)
            {
                UntypedLockId = ++lastLockId;
            }
            return DeviceIsLocked;
        }

        public bool UnlockDevice()
        {
            UntypedLockId = null;
            return true;
        }

        /// <summary>Fills the descriptor's content from the drive; needs a connected, locked drive.</summary>
        public bool UploadUmasFile(UmasFileDescriptor file)
        {
            string key = $"{file.IdType}.{file.IdSubType}.{file.IdVersion}.{file.IdSubVersion}";
            bool ok = IsConnected && DeviceIsLocked && drive.UmasFiles.ContainsKey(key);
            file.Content = ok ? (byte[])drive.UmasFiles[key].Clone() : null;
            Trace.WriteLine($"umas upload {key}: {ok}");
            return ok;
        }

        /// <summary>The register as four hex digits, null when the drive is offline or has no such register.</summary>
        public string ReadParameter(uint address) => drive.Read(address)?.ToString("X4");

        /// <summary>The drive's identification strings, null when it is offline.</summary>
        public string[] ReadIdentification() => drive.Online ? drive.Identification : null;

        public class UmasFileDescriptor
        {
            public UmasFileDescriptor(string name, byte idType, byte idSubType, byte idVersion, byte idSubVersion)
            {
                IdType = idType;
                IdSubType = idSubType;
                IdVersion = idVersion;
                IdSubVersion = idSubVersion;
            }

            public byte IdType { get; }

            public byte IdSubType { get; }

            public byte IdVersion { get; }

            public byte IdSubVersion { get; }

            public byte[] Content { get; set; }
        }
    }

    /// <summary>A connection of its own to the drive, opened and closed by its holder.</summary>
    public abstract class DriveConnection
    {
        protected readonly PhysicalDrive drive;
        protected bool connected;

        protected DriveConnection(IServiceOwner owner)
        {
            drive = owner.Kernel.Drive;
        }

        protected bool Open() => connected = drive.Open();

        public void Disconnect()
        {
            if (connected)
            {
                drive.Close();
                connected = false;
            }
        }
    }

    public class CanOpenPhysicalLayer : DriveConnection
    {
        public CanOpenPhysicalLayer(IDeviceBrick device) : base(device)
        {
        }

        public bool Connect() => Open();

        /// <summary>The object's value, null when the drive has no such object.</summary>
        public ushort? UploadUInt16Parameter(uint address) => connected ? drive.Read(address) : null;
    }
}

namespace RsxDtm.OB.DeviceServices
{
    using ATV71Dtm.Drive.DeviceServices.Common.Tools;

    public class OBServiceTools : DriveConnection
    {
        public OBServiceTools(IServiceOwner owner) : base(owner)
        {
        }

        public bool ConnectForATVIMC() => Open();

        /// <summary>Consecutive registers, null when not connected or when one is unknown.</summary>
        public ushort[] ReadMultipleParameters(ushort address, ushort count)
        {
            ushort?[] values = Enumerable.Range(address, count).Select(a => connected ? drive.Read((uint)a) : null).ToArray();
            return values.All(v => v.HasValue) ? values.Select(v => v.Value).ToArray() : null;
        }
    }
}

namespace ATV71CommonMessageBox
{
    public static class CommonMessageBox
    {
        public static void ShowInformation(string title, string text, Kernel kernel) => Trace.WriteLine($"message {title}: {text}");
    }
}

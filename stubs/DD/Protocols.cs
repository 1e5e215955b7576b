// Stand-in for the host's protocols manager and for the physical drive behind it: one drive that
// answers or not, on one working protocol, with 16-bit registers, UMAS files and its
// identification strings, all taken from the project file.
using System.Collections.Generic;
using System.Diagnostics;

namespace DD.ProtMgr.Architecture
{
    public interface IProtocolsManagerPort
    {
        string GetWorkingPhysicalProtocol();

        bool IsInTimeout();
    }

    public class ProtocolsManager : IProtocolsManagerPort
    {
        private readonly PhysicalDrive drive;

        public ProtocolsManager(PhysicalDrive drive)
        {
            this.drive = drive;
        }

        public string GetWorkingPhysicalProtocol() => drive.Protocol;

        /// <summary>The drive does not answer.</summary>
        public bool IsInTimeout() => !drive.Online;
    }

    public class PhysicalDrive
    {
        public bool Online { get; set; } = true;

        public string Protocol { get; set; } = "";

        public Dictionary<uint, ushort> Registers { get; } = new Dictionary<uint, ushort>();

        /// <summary>UMAS files by "type.subtype.version.subversion".</summary>
        public Dictionary<string, byte[]> UmasFiles { get; } = new Dictionary<string, byte[]>();

        public string[] Identification { get; set; }

        /// <summary>Sessions opened on the drive and not closed yet.</summary>
        public int OpenSessions { get; private set; }

        public bool Open()
        {
            if (Online)
            {
                OpenSessions++;
            }
            Trace.WriteLine($"drive session open: {Online}");
            return Online;
        }

        public void Close()
        {
            OpenSessions--;
            Trace.WriteLine("drive session closed");
        }

        /// <summary>The register's value, or null when the drive is offline or has no such register.</summary>
        public ushort? Read(uint address) =>
            Online && Registers.TryGetValue(address, out ushort value) ? value : (ushort?)null;
    }
}

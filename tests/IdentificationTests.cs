/*
 * Tests of the drive identification services. CheckReference runs against a drive whose protocol,
 * identification strings and registers come from the project text, and is checked against the
 * supported references declared in Check. UpdateFromPhysical reads a drive into the Topology
 * model's temporary or current identification, depending on the project's match line. Most tests
 * also assert that the drive has no session left open afterwards.
 */
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// The default reference ATV71HU22N4Z is accepted against these values, and ATV71HU75N4Z,
        /// which begins with neither entry, is refused.
        /// </summary>
        private const string Check = "domain ATV71\ndevice SystemDeviceModule\n" +
            "extra SystemDeviceModule MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsPS3Fdt = false\n" +
            "set SystemDeviceModule MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Reference|PPT#SupportedValues = [ATV71HU22N4*;ATV71HD11N4*]\n";

        private static Kernel Drive(string protocol = "ModbusTCP", string identification = "VGP-1;ATV71HU22N4Z;0201", string registers = "") =>
            Load(Check + $"drive protocol {protocol}\ndrive identification = {identification}\n{registers}");

        [Fact]
        public void CheckReferenceAcceptsASupportedDrive()
        {
            Kernel kernel = Drive();
            Assert.Equal(new object[] { true }, Run(kernel, "CheckReference"));
            Assert.Equal(0, kernel.Drive.OpenSessions);
        }

        /// <summary>
        /// Only the last field changed to 0107 instead of 0201 records the HARMLESS firmware error;
        /// an unsupported reference or an offline drive gives false with no error recorded.
        /// </summary>
        [Theory]
        [InlineData("VGP-1;ATV71HU22N4Z;0107", 1, "")]
        [InlineData("VGP-1;ATV71HU75N4Z;0201", 0, "")]
        [InlineData("VGP-1;ATV71HU22N4Z;0201", 0, "drive offline\n")]
        public void CheckReferenceRefusesAnUnsupportedOrUnreadDrive(string identification, int errors, string registers)
        {
            Kernel kernel = Drive(identification: identification, registers: registers);
            Assert.Equal(new object[] { false }, Run(kernel, "CheckReference"));
            Assert.Equal(Enumerable.Repeat((ErrorLevel.HARMLESS, "The firmware version of the connected drive is not supported."), errors), kernel.ServicesManager.Errors);
            Assert.Equal(0, kernel.Drive.OpenSessions);
        }

        [Fact]
        public void CheckReferenceOnCanOpenReadsIdentityThenTransparency()
        {
            const string canOpen = "5acf9421-8950-4d76-845d-0dba019a4944";
            using TraceCapture trace = new TraceCapture();
            // Both runs set the register 0x5FFD0001 to 1, so register 0x10180002 alone decides
            // between them: 0x003D is accepted and 0x0040 is refused.
            Assert.Equal(new object[] { true }, Run(Drive(canOpen, registers: "drive register 0x10180002 = 0x003D\ndrive register 0x5FFD0001 = 1\n"), "CheckReference"));
            Assert.Equal(new object[] { false }, Run(Drive(canOpen, registers: "drive register 0x10180002 = 0x0040\ndrive register 0x5FFD0001 = 1\n"), "CheckReference"));
            // The capture keeps every line since it was opened, so this check has to come before
            // the third run, whose missing 0x5FFD0001 register must add exactly one CANopen
            // connection error message.
            Assert.DoesNotContain(trace.Lines, line => line.StartsWith("message"));
            Kernel kernel = Drive(canOpen, registers: "drive register 0x10180002 = 0x003D\n");
            Assert.Equal(new object[] { false }, Run(kernel, "CheckReference"));
            Assert.Single(trace.Lines, line => line.StartsWith("message Connection error: The drive answered on CANopen"));
            Assert.Equal(0, kernel.Drive.OpenSessions);
        }

        private const string Temp = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        private const string Current = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_";
        private const string ImcType = "MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE";
        private const string DeviceName = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";

        private static Kernel Physical(string match = "no", string capabilities = "76", string online = "online") =>
            Load("domain ATV71\ndevice SystemDeviceModule\n" + $"extra SystemDeviceModule {DeviceName} =\nset SystemDeviceModule {ImcType} =\n" +
                string.Concat(new[] { Temp, Current }.SelectMany(p => new[] { "DisplayedReference", "Internal Card 1 Info.SerialNumber", "Version", "Reference" }
                    .Select(a => $"set SystemDeviceModule {p}{a} =\n"))) +
                $"set SystemDeviceModule {Temp}Reference_Size5A =\nset SystemDeviceModule {Temp}Version|PPT#SupportedValues = [V2.1IEXX;V2.2IEXX]\n" +
                $"set SystemDeviceModule {Temp}Reference_Size5A|PPT#SupportedValues = [ATV61HU22S6X]\nset SystemDeviceModule {Temp}O1CT = 72\n" +
                $"drive {online}\ndrive umas 0.0.0.0 = {capabilities}\ndrive umas 16.0.0.0 = 0102030405\ndrive identification = rating;ATV61HU22S6X;0202\n" +
                "drive register 0x06A7 = 0x1234\ndrive register 0x06A8 = 0x5678\ndrive register 0x06A9 = 0x9ABC\ndrive register 0x06AA = 0xDEF0\n" +
                "drive register 0x0D0C = 0x5055\ndrive register 0x0D0D = 0x4D50\ndrive register 0x0D0E = 0x3031\ndrive register 62206 = 0x0047\n" +
                $"match {match}\n");

        /// <summary>
        /// A null result means that no file was stored under that name and version V1.
        /// </summary>
        private static byte[] IdentificationFile(Kernel kernel, string name) =>
            kernel.SystemDevice.ParametersManager.GetModel("Topology").GetFileContent(name, "V1");

        [Fact]
        public void UpdateFromPhysicalReadsTheDriveIntoTheTemporaryTopology()
        {
            Kernel kernel = Physical();
            Assert.Equal(new object[] { true }, Run(kernel, "UpdateFromPhysical"));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, IdentificationFile(kernel, "16.0.0.0 Temp"));
            Assert.Equal("ATV61HU22S6X", Attribute(kernel, Temp + "DisplayedReference"));
            // The serial ends with the last nine hex digits of registers 0x06A7 to 0x06AA (1234
            // 5678 9ABC DEF0), in groups of three.
            Assert.Equal("XX X89A BCD EF0", Attribute(kernel, Temp + "Internal Card 1 Info.SerialNumber"));
            Assert.Equal("V2.3IEXX.Size5A", Attribute(kernel, Temp + "Version"));
            Assert.Equal("ATV61HU22S6X", Attribute(kernel, Temp + "Reference"));
            Assert.Equal("ATV61HU22S6X", Attribute(kernel, Temp + "Reference_Size5A"));
            // DeviceName in the extra-data parameters and the option board's IMC type are filled
            // as well, though both were loaded empty.
            Assert.Equal("PUMP01", Extra(kernel, DeviceName));
            Assert.Equal("G", Attribute(kernel, ImcType));
            Assert.Equal(0, kernel.Drive.OpenSessions);
        }

        [Fact]
        public void UpdateFromPhysicalOnAMatchingTopologyWritesTheCurrentOneOnly()
        {
            Kernel kernel = Physical(match: "yes");
            Assert.Equal(new object[] { true }, Run(kernel, "UpdateFromPhysical"));
            // With match yes, the file goes under Current only and the serial is written there,
            // while Current's Version and Reference and Temp's displayed reference stay empty.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, IdentificationFile(kernel, "16.0.0.0 Current"));
            Assert.Null(IdentificationFile(kernel, "16.0.0.0 Temp"));
            Assert.Equal("XX X89A BCD EF0", Attribute(kernel, Current + "Internal Card 1 Info.SerialNumber"));
            Assert.Equal("", Attribute(kernel, Current + "Version"));
            Assert.Equal("", Attribute(kernel, Current + "Reference"));
            Assert.Equal("", Attribute(kernel, Temp + "DisplayedReference"));
        }

        [Fact]
        public void UpdateFromPhysicalFailsWithoutCapabilitiesOrDrive()
        {
            // Capabilities of 7600 instead of 76 make the run fail with nothing written: no file,
            // no displayed reference and no device name. An offline drive fails too.
            Kernel kernel = Physical(capabilities: "7600");
            Assert.Equal(new object[] { false }, Run(kernel, "UpdateFromPhysical"));
            Assert.Null(IdentificationFile(kernel, "16.0.0.0 Temp"));
            Assert.Equal("", Attribute(kernel, Temp + "DisplayedReference"));
            Assert.Equal("", Extra(kernel, DeviceName));
            Assert.Equal(new object[] { false }, Run(Physical(online: "offline"), "UpdateFromPhysical"));
        }
    }
}

/*
 * Checks how GetDevicesModulesToLoad picks a device module name for the drive, both option slots
 * and the encoder slot from identification attributes. Each test builds a kernel whose attributes
 * describe one topology and runs the service. It then compares the returned names with what the
 * service wrote into each slot's DeviceModuleToLoad attribute.
 */
using System.Linq;
using ArchitectureLayer.Architecture;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class TopologyTests
    {
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|";
        private const string Drive = Temp + "PRM#Drive_Identification|ATB#Drive_";
        private const string Ob1 = Temp + "CFG#RsxOB1_Temp|";
        private const string Ob2 = Temp + "CFG#RsxOB2_Temp|";
        private const string Eb = Temp + "CFG#RsxEB_Temp|";

        /// <summary>
        /// Builds the project. The switch mode sits in an extra environment attribute, and every
        /// DeviceModuleToLoad starts empty so a test sees only what the service wrote.
        /// </summary>
        private static Kernel Topology(string switchMode = "EXPERT_ONLY", string mode = "", string version = "V1.8IEXX", string s387 = "") =>
            Load("domain ATV71\ndevice SystemDeviceModule\n" +
                $"extra SystemDeviceModule MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode = {switchMode}\n" +
                $"set SystemDeviceModule {Drive}Reference = ATV61HD11N4*\nset SystemDeviceModule {Drive}Reference_S387 = {s387}\n" +
                $"set SystemDeviceModule {Drive}Version = {version}\nset SystemDeviceModule {Drive}IsStandardMode = {mode}\n" +
                $"set SystemDeviceModule {Ob1}PRM#RsxOB1_Identification|ATB#RsxOB1_CardType = 16\n" +
                $"set SystemDeviceModule {Ob1}PRM#RsxOB1_Identification|ATB#RsxOB1_IsStandardMode = NO\n" +
                $"set SystemDeviceModule {Ob2}PRM#RsxOB2_Identification|ATB#RsxOB2_CardType = 72\n" +
                $"set SystemDeviceModule {Ob2}PRM#RsxOB2_Identification|ATB#RsxOB2_ATVIMC_TYPE = G\n" +
                $"set SystemDeviceModule {Ob2}PRM#RsxOB2_Identification|ATB#RsxOB2_IsStandardMode = YES\n" +
                $"set SystemDeviceModule {Eb}PRM#RsxEB_Identification|ATB#RsxEB_HardwareType = 4\n" +
                string.Concat(new[] { Temp, Ob1, Ob2, Eb }.Select(path => $"set SystemDeviceModule {path}ATB#DeviceModuleToLoad =\n")));

        [Fact]
        public void ChoosesTheDriveBothSlotsAndTheEncoder()
        {
            Kernel kernel = Topology();
            // Names follow the order drive, first slot, second slot, encoder. Only the second
            // slot, marked standard, gets the Standard suffix.
            object[] chosen = { "Atv61Dtm.Drive.V1.8IEXX", "RsxDtm.OB.Ethernet.v1", "RsxDtm.OB.ATV_IMC_G.v1.Standard", "RsxDtm.EB.OpenCollector12V.v1" };
            Assert.Equal(chosen, Run(kernel, "GetDevicesModulesToLoad"));
            Assert.Equal(chosen, new[] { Temp, Ob1, Ob2, Eb }.Select(path => (object)Attribute(kernel, path + "ATB#DeviceModuleToLoad")));
        }

        [Theory]
        [InlineData("EXPERT_ONLY", "", "NO", "Atv61Dtm.Drive.V1.8IEXX")]
        [InlineData("BASIC", "", "YES", "Atv61Dtm.Drive.V1.8IEXX.Standard")]
        [InlineData("BASIC", "NO", "NO", "Atv61Dtm.Drive.V1.8IEXX")]
        public void DefaultsAnEmptyStandardModeFromTheSwitchMode(string switchMode, string mode, string expectedMode, string module)
        {
            Kernel kernel = Topology(switchMode, mode);
            Assert.Equal(module, Run(kernel, "GetDevicesModulesToLoad")[0]);
            Assert.Equal(expectedMode, Attribute(kernel, Drive + "IsStandardMode"));
        }

        [Fact]
        public void ChoosesTheS387DriveOfFirmware66()
        {
            // Firmware V6.6IEXX.S387 together with an S387 reference selects the drive module of
            // the same name.
            Kernel kernel = Topology(mode: "NO", version: "V6.6IEXX.S387", s387: "ATV61HC13Y387");
            Assert.Equal("Atv61Dtm.Drive.V6.6IEXX.S387", Run(kernel, "GetDevicesModulesToLoad")[0]);
        }

        [Fact]
        public void WritesNothingChosenWhenNoCandidateMatches()
        {
            Kernel kernel = Topology(version: "V9.9IEXX");
            // The drive slot is pre-filled, so the empty result shows that the service clears a
            // stale choice when version V9.9IEXX matches no candidate.
            kernel.SystemDevice.ParametersManager.GetAttribute(Temp + "ATB#DeviceModuleToLoad").ChangeFrom(null, "Atv61Dtm.Drive.V1.8IEXX");
            Assert.Equal("", Run(kernel, "GetDevicesModulesToLoad")[0]);
            Assert.Equal("", Attribute(kernel, Temp + "ATB#DeviceModuleToLoad"));
        }
    }
}

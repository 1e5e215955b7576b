/*
 * Exercises the import and export services of a drive project built from text by the shared
 * fixture. Each test loads a kernel from a project script, runs a named service with an XML string
 * or with no argument, and then checks the returned object array, the attributes the service
 * wrote, and any errors or trace lines. Topology import writes identification attributes under the
 * temporary drive path. Configuration import stores parameter values, UMAS files and display
 * personalisation for each configuration set. Export reads those files and values back into a
 * DeviceStructure.
 */
using System.Collections.Generic;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using ParametersManager.Valorizations.Model;
using Ps2ParametersManager;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// Attribute path prefixes that a test appends an attribute name to, so Drive + "Version"
        /// names the drive version attribute under the temporary topology configuration.
        /// </summary>
        private const string Drive = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        private const string Ob1 = "MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_";
        private const string Eb = "MDL#Topology|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_";

        /// <summary>
        /// Declares one empty set line per identification attribute, then limits the drive
        /// reference to two wildcard values. The import must map the XML reference ATV61HD11N4Z
        /// onto ATV61HD11N4* from that list.
        /// </summary>
        private static readonly string TopologyProject = "domain ATV71\ndevice SystemDeviceModule\n" + string.Concat(new[]
        {
            Drive + "Version", Drive + "VGP", Drive + "Reference", Drive + "DisplayedReference", Drive + "IsStandardMode",
            Drive + "Product Version", Drive + "Internal Card 1 Info.Reference", Drive + "Internal Card 2 Info.Reference",
            Ob1 + "CardType", Ob1 + "Reference", Ob1 + "Name", Eb + "Reference", Eb + "Name"
        }.Select(path => $"set SystemDeviceModule {path} =\n")) + $"set SystemDeviceModule {Drive}Reference|PPT#SupportedValues = [ATV61HU22N4*;ATV61HD11N4*]\n";

        /// <summary>
        /// Builds the topology XML. Each parameter lets a refusal case swap the firmware version,
        /// the option board subtype or the encoder reference, or drop the power module. The subtype
        /// 0 module with an empty reference stays in every variant.
        /// </summary>
        private static string Topology(string version = "V1.8IE12", string board = "16", string encoder = "VW3A3403", bool power = true) =>
            $"<Topology><Device Reference='ATV61HD11N4Z' ConfSoftRelease='{version}' ConfVGP='VGP-7'/>" +
            "<Module ModuleSubType='1' Reference='VX4A61C01' Name='Control'/>" +
            (power ? "<Module ModuleSubType='2' Reference='VX5A61D11N4' Name='Power'/>" : "") +
            $"<Module ModuleSubType='{board}' Reference='VW3A3310' Name='Board one'/><Module ModuleSubType='0' Reference='' Name=''/>" +
            $"<Module ModuleSubType='4' Reference='{encoder}' Name='Encoder one'/></Topology>";

        [Fact]
        public void SetTopologyWritesTheDriveAndItsBoards()
        {
            Kernel kernel = Load(TopologyProject);
            Assert.Equal(new object[] { true }, Run(kernel, "PS2ImportSetTopology", Topology()));
            // The last two characters of V1.8IE12 are replaced, so the stored version is V1.8IEXX,
            // and the product version checked at the end holds the same value.
            Assert.Equal("V1.8IEXX", Attribute(kernel, Drive + "Version"));
            Assert.Equal("ATV61HD11N4*", Attribute(kernel, Drive + "Reference"));
            Assert.Equal("VGP-7", Attribute(kernel, Drive + "VGP"));
            Assert.Equal("NO", Attribute(kernel, Drive + "IsStandardMode"));
            Assert.Equal("VX5A61D11N4", Attribute(kernel, Drive + "Internal Card 2 Info.Reference"));
            // Option board subtype 16 is expected to name the first option slot Ethernet, and
            // encoder reference VW3A3403 to give the encoder slot the name shown.
            Assert.Equal("Ethernet", Attribute(kernel, Ob1 + "Name"));
            Assert.Equal("Open Collector 12 Volts", Attribute(kernel, Eb + "Name"));
            Assert.Equal("ATV61HD11N4*", Attribute(kernel, Drive + "DisplayedReference"));
            Assert.Equal("V1.8IEXX", Attribute(kernel, Drive + "Product Version"));

            Kernel withoutVersion = Load(TopologyProject);
            // Without ConfSoftRelease the import still succeeds: the version stays empty while VGP
            // is still written.
            Assert.Equal(new object[] { true }, Run(withoutVersion, "PS2ImportSetTopology", Topology().Replace(" ConfSoftRelease='V1.8IE12'", "")));
            Assert.Equal(("", "VGP-7"), (Attribute(withoutVersion, Drive + "Version"), Attribute(withoutVersion, Drive + "VGP")));
        }

        [Theory]
        [InlineData("V3.0IE01", "16", "VW3A3403", true, "The device version V3.0IE01 is not supported.")]
        [InlineData("V1.8IE12", "99", "VW3A3403", true, "The option board Board one is not supported.")]
        [InlineData("V1.8IE12", "16", "VW3A9999", true, "The encoder board Encoder one is not supported.")]
        [InlineData("V1.8IE12", "16", "VW3A3403", false, null)]
        public void SetTopologyRefusesWhatItDoesNotSupport(string version, string board, string encoder, bool power, string error)
        {
            Kernel kernel = Load(TopologyProject);
            // Each case must return false. The three unsupported inputs each log one harmless
            // error with the given text, and a missing power module fails with no error. In all
            // four cases the displayed reference stays empty.
            Assert.Equal(new object[] { false }, Run(kernel, "PS2ImportSetTopology", Topology(version, board, encoder, power)));
            Assert.Equal(error == null ? new string[0] : new[] { error }, kernel.ServicesManager.Errors.Select(e => e.Text));
            Assert.All(kernel.ServicesManager.Errors, e => Assert.Equal(ErrorLevel.HARMLESS, e.Level));
            Assert.Equal("", Attribute(kernel, Drive + "DisplayedReference"));
        }

        private const string Ram = "MDL#DeviceParameters|CFG#RAM|PRM#";

        /// <summary>
        /// Each of six parameters gets topology value i + 1 and RAM value i + 10, so PRT gets 1 and
        /// 10 and VCAL gets 6 and 15. SPD only gets an mbAddress of 8604, and the Ethernet
        /// sub-device starts with a frame timeout of 10.
        /// </summary>
        private static readonly string ConfigurationProject = "domain ATV71\ndevice SystemDeviceModule\ndevice SystemDeviceModule/Drive ps2\n" +
            "device SystemDeviceModule/Drive/Ethernet\nanswer SystemDeviceModule GetCompatibilityData = compat-7\n" +
            string.Concat(new[] { "PRT", "TBHT", "VFD", "C1CT", "NCV", "VCAL" }.Select((m, i) =>
                $"set SystemDeviceModule {Drive}{m} = {i + 1}\nset SystemDeviceModule/Drive {Ram}{m}|ATB#Value = {i + 10}\n")) +
            $"set SystemDeviceModule/Drive {Ram}SPD|ATB#mbAddress = 8604\n" +
            "set SystemDeviceModule/Drive MDL#DeviceParameters|CFG#UmasDisplay.Conf1|ATB#CustomParam.ADL0 =\n" +
            "set SystemDeviceModule/Drive MDL#DeviceParameters|CFG#UmasDisplay.Conf2|ATB#CustomParam.Offset0 =\n" +
            "set SystemDeviceModule/Drive/Ethernet MDL#DeviceParameters|CFG#Ethernet|PRM#FrameTimeout|ATB#Value = 10\n";

        private static string ConfigurationFile(string content = "12#0#255#", string secondModule = "") =>
            "<Configuration><Module ModuleSubType='16' Reference='VW3A3310' Name='Ethernet'/>" + secondModule +
            $"<ConfigSet><UMAS_file ID1='19' ID2='8' ID3='0' ID4='5' file_content='{content}'/><UMAS_file ID1='21' ID2='0' ID3='0' ID4='0' file_content='0#'/></ConfigSet>" +
            "<ConfigSet><UMAS_file ID1='19' ID2='8' ID3='0' ID4='5' file_content='1#'/><UMAS_file ID1='21' ID2='0' ID3='0' ID4='0' file_content='1#'/></ConfigSet>" +
            "<ConfigSet><UMAS_file ID1='21' ID2='0' ID3='0' ID4='0' file_content='2#'/></ConfigSet>" +
            "<ModuleConfiguration><Identification Family='16'/><Parameter id='FrameTimeout' v='20'/></ModuleConfiguration>" +
            "<p s='Speed' m='SPD' u='rpm' n='1' d='10' o='1.5'/></Configuration>";

        /// <summary>
        /// Switches the drive's active configuration before reading the file, so each call changes
        /// state that later assertions see. Read ActiveConfiguration before calling it.
        /// </summary>
        private static byte[] File(Kernel kernel, Ps2ParametersManagerBrick.eConfId configuration, string name)
        {
            Ps2ParametersManagerBrick manager = (Ps2ParametersManagerBrick)Device(kernel, "Drive").ParametersManager;
            manager.SetActiveConfiguration(configuration);
            IModel model = manager.GetModel("DeviceParameters");
            return model.GetFileContent(name, "V1");
        }

        [Fact]
        public void ConfigureDevicesStoresFilesParametersAndPersonalisation()
        {
            Kernel kernel = Load(ConfigurationProject);
            Assert.Equal(new object[] { true }, Run(kernel, "PS2ImportConfigureDevices", ConfigurationFile()));
            var drive = Device(kernel, "Drive").ParametersManager;
            // The ModuleConfiguration value 20 replaces the Ethernet sub-device's starting value
            // of 10.
            Assert.Equal("20", Device(kernel, "Drive", "Ethernet").ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#Ethernet|PRM#FrameTimeout|ATB#Value").AsString());
            // The p element with m='SPD' takes the 8604 set on the SPD parameter as the first
            // display address.
            Assert.Equal("8604", drive.GetAttribute("MDL#DeviceParameters|CFG#UmasDisplay.Conf1|ATB#CustomParam.ADL0").AsString());
            Assert.Equal("150", drive.GetAttribute("MDL#DeviceParameters|CFG#UmasDisplay.Conf2|ATB#CustomParam.Offset0").AsString());
            // PRT, TBHT, VFD and C1CT take their topology values 1 to 4 over their RAM values 10
            // to 13, while NCV and VCAL keep their RAM values 14 and 15.
            Assert.Equal(new[] { "1", "2", "3", "4", "14", "15" }, new[] { "PRT", "TBHT", "VFD", "C1CT", "NCV", "VCAL" }.Select(m => drive.GetAttribute(Ram + m + "|ATB#Value").AsString()));
            // Asserted before the File calls, because those calls switch the active configuration.
            Assert.Equal(Ps2ParametersManagerBrick.eConfId.RAM, ((Ps2ParametersManagerBrick)drive).ActiveConfiguration);
            Assert.Equal(new byte[] { 12, 0, 255 }, File(kernel, Ps2ParametersManagerBrick.eConfId.RAM, "19.8.0.5"));
            Assert.Equal(new byte[] { 1 }, File(kernel, Ps2ParametersManagerBrick.eConfId.eConf_ROM, "21.0.0.0.eConf_ROM"));
        }

        [Fact]
        public void ConfigureDevicesReportsAFailedImport()
        {
            using (TraceCapture trace = new TraceCapture())
            {
                // Content 12#300# must make the import fail. Even so, the last consistency trace
                // line shows consistency switched back on for the drive.
                Assert.Equal(new object[] { false }, Run(Load(ConfigurationProject), "PS2ImportConfigureDevices", ConfigurationFile("12#300#")));
                Assert.Equal("SystemDeviceModule/Drive consistency on", trace.Lines.Last(line => line.Contains("consistency")));
            }
            // A second module with the same subtype 16 makes the import fail. So does a drive
            // device declared without the ps2 marker, or a project with no drive at all.
            string repeated = "<Module ModuleSubType='16' Reference='VW3A3316' Name='Again'/>";
            Assert.Equal(new object[] { false }, Run(Load(ConfigurationProject), "PS2ImportConfigureDevices", ConfigurationFile(secondModule: repeated)));
            Kernel withoutPs2 = Load(ConfigurationProject.Replace("Drive ps2", "Drive"));
            Assert.Equal(new object[] { false }, Run(withoutPs2, "PS2ImportConfigureDevices", ConfigurationFile()));
            Assert.Equal(new object[] { false }, Run(Load("device SystemDeviceModule\n"), "PS2ImportConfigureDevices", ConfigurationFile()));
        }

        [Fact]
        public void GetDataToExportGivesTheFilesOfEachConfiguration()
        {
            // Stores files for ROM, E21 and RAM; the E21 file name carries a configuration suffix.
            Kernel kernel = Load(ConfigurationProject +
                "file SystemDeviceModule/Drive DeviceParameters 19.8.0.5 V1 eConf_ROM = 0C00FF\n" +
                "file SystemDeviceModule/Drive DeviceParameters 21.0.0.0.eConf_E21 V1 eConf_E21 = 01\n" +
                "file SystemDeviceModule/Drive DeviceParameters 19.48.0.0 V1 RAM = AABB\n");
            DeviceStructure structure = (DeviceStructure)Run(kernel, "GetDataToExport").Single();
            Assert.Equal(new[] { "1", "2", "3", "4" }, structure.Configuration.Select(c => c.ConfigName));
            Assert.Equal(new Dictionary<string, string> { ["19.8.0.5"] = "0C00FF" }, structure.Configuration[0].ConfigFiles);
            Assert.Empty(structure.Configuration[1].ConfigFiles);
            Assert.Equal(new Dictionary<string, string> { ["21.0.0.0"] = "01" }, structure.Configuration[2].ConfigFiles);
            // The compatibility data comes from the answer line in the project.
            Assert.Equal(("30803", "0", "compat-7"), (structure.DeviceID, structure.Slot, structure.CompatibilityData));
            // Export writes RAM values back to the topology: PRT, VFD, C1CT, NCV and VCAL take 10,
            // 12, 13, 14 and 15, while TBHT keeps its topology value 1.
            Assert.Equal(new[] { "10", "1", "12", "13", "14", "15" }, new[] { "PRT", "TBHT", "VFD", "C1CT", "NCV", "VCAL" }.Select(m => Attribute(kernel, Drive + m)));
            // Export leaves the ROM configuration active.
            Assert.Equal(Ps2ParametersManagerBrick.eConfId.eConf_ROM, ((Ps2ParametersManagerBrick)Device(kernel, "Drive").ParametersManager).ActiveConfiguration);
        }

        [Fact]
        public void ExportFindsTheDisplayFilesOfTheImportedSets()
        {
            Kernel kernel = Load(ConfigurationProject);
            Run(kernel, "PS2ImportConfigureDevices", ConfigurationFile());
            DeviceStructure structure = (DeviceStructure)Run(kernel, "GetDataToExport").Single();
            Assert.Equal("01", structure.Configuration[0].ConfigFiles["21.0.0.0"]);
            Assert.Equal("02", structure.Configuration[1].ConfigFiles["21.0.0.0"]);
            Assert.DoesNotContain(structure.Configuration, c => c.ConfigFiles.ContainsValue("00"));
        }
    }
}

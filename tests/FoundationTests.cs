/*
 * Tests of the system device module's services, each on a freshly loaded kernel. They cover the
 * protocol id, the EDS file path and its failure without a configuration, reading and writing the
 * control parameters XML against the tag and stored text kept in the extra-data parameters, and
 * the Modbus TCP channel list asked of a board under the drive.
 */
using System.IO;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class FoundationTests
    {
        private const string System = "domain ATV71\ndevice SystemDeviceModule\n";
        private const string Tag = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
        private const string Stored = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";

        [Fact]
        public void LoaderGetProtocolIdGivesTheUmasProtocol()
        {
            Assert.Equal(new object[] { "MB_UMAS" }, Run(Load(System), "LoaderGetProtocolID"));
        }

        [Fact]
        public void SystemEdsFileProviderGivesThePathTheShippedConfigurationNames()
        {
            string folder = Path.GetDirectoryName(typeof(ATV71SystemCommonServices.Loader.LoaderGetProtocolID).Assembly.Location);
            Assert.Equal(new object[] { Path.Combine(folder, "EDS", "SystemDevice.eds") }, Run(Load(System), "SystemEDSFileProvider"));
        }

        [Fact]
        public void SystemEdsFileProviderFailsWithoutItsConfiguration()
        {
            // The project is loaded from a fresh, empty folder with a data line of '.', and the
            // FileNotFoundException must come out of Run as that exact type.
            string empty = Directory.CreateTempSubdirectory().FullName;
            Kernel kernel = Load(System + "data .\n", empty);
            Assert.Throws<FileNotFoundException>(() => Run(kernel, "SystemEDSFileProvider"));
        }

        [Fact]
        public void GetControlParametersFillsTheTemplateWithTheTagCutTo16()
        {
            // With an empty stored text the template is filled: the 21-character tag
            // Pump-station-north-12 is cut to its first 16 characters, Pump-station-nor, for all
            // three parameters.
            Kernel kernel = Load(System + $"extra SystemDeviceModule {Tag} = Pump-station-north-12\nextra SystemDeviceModule {Stored} =\n");
            string xml = (string)Run(kernel, "GetControlParameters").Single();
            Assert.Contains("id='DeviceName' lockedForChanges='true' value='Pump-station-nor'/>", xml);
            Assert.Contains("id='AddressMode' lockedForChanges='true' value='Pump-station-nor'/>", xml);
            Assert.Contains("id='EtherNetMode' lockedForChanges='true' value='Pump-station-nor'/>", xml);
        }

        [Fact]
        public void GetControlParametersPrefersTheInternalServiceThenTheStoredText()
        {
            // Stored text that is not empty is returned as it is, and an internal
            // GetCurrentControlParameters answer takes the place of both the stored text and the
            // template.
            string project = System + $"extra SystemDeviceModule {Tag} = Pump\nextra SystemDeviceModule {Stored} = <stored/>\n";
            Assert.Equal(new object[] { "<stored/>" }, Run(Load(project), "GetControlParameters"));
            Assert.Equal(new object[] { "<current/>" }, Run(Load(project + "internal GetCurrentControlParameters = <current/>\n"), "GetControlParameters"));
        }

        [Fact]
        public void SetControlParametersStoresTheTextAndTakesTheDeviceNameAsTag()
        {
            Kernel kernel = Load(System + $"extra SystemDeviceModule {Tag} = Old\nextra SystemDeviceModule {Stored} =\n");
            string xml = "<ParameterGroup><Parameter id='DeviceName' lockedForChanges='true' value='Line2-Mixer'/></ParameterGroup>";
            Assert.Equal(new object[] { "" }, Run(kernel, "SetControlParameters", xml));
            Assert.Equal(xml, Extra(kernel, Stored));
            Assert.Equal("Line2-Mixer", Extra(kernel, Tag));
            // Storing the new text and tag raises exactly one OnParameterChanged event.
            Assert.Single(kernel.ServicesManager.Events, e => e.Name == "OnParameterChanged");

            // The same text a second time must raise no further event of any kind.
            Run(kernel, "SetControlParameters", xml);
            Assert.Single(kernel.ServicesManager.Events);

            // With an internal SetCurrentControlParameters service, its answer is returned, and
            // the stored text, the tag and the event list are all left as loaded.
            Kernel withSubService = Load(System + $"extra SystemDeviceModule {Tag} = Old\nextra SystemDeviceModule {Stored} =\ninternal SetCurrentControlParameters = set\n");
            Assert.Equal(new object[] { "set" }, Run(withSubService, "SetControlParameters", xml));
            Assert.Equal(("", "Old"), (Extra(withSubService, Stored), Extra(withSubService, Tag)));
            Assert.Empty(withSubService.ServicesManager.Events);
        }

        [Fact]
        public void SetControlParametersStoresNothingWithAnEmptyValue()
        {
            Kernel kernel = Load(System + $"extra SystemDeviceModule {Tag} = Old\nextra SystemDeviceModule {Stored} = <old/>\n");
            // This text has a DeviceName parameter with an empty Value attribute and no value
            // attribute; the service still returns an empty string, but it stores neither text nor
            // tag and raises no event.
            Assert.Equal(new object[] { "" }, Run(kernel, "SetControlParameters", "<Parameter id='DeviceName' Value=''/>"));
            Assert.Equal("<old/>", Extra(kernel, Stored));
            Assert.Equal("Old", Extra(kernel, Tag));
            Assert.Empty(kernel.ServicesManager.Events);
        }

        [Fact]
        public void GetModbusTcpChannelsAsksTheBoardUnderTheDrive()
        {
            string project = System + "device SystemDeviceModule/Drive\ndevice SystemDeviceModule/Drive/Board\n";
            // The answer line gives the board's GetModbusTCPChannelsOnSubDevice the text
            // ChannelA;ChannelB, which comes back split at the semicolon into two items after
            // exactly one call to the board service.
            Kernel kernel = Load(project + "answer SystemDeviceModule/Drive/Board GetModbusTCPChannelsOnSubDevice = ChannelA;ChannelB\n");
            Assert.Equal(new object[] { "ChannelA", "ChannelB" }, Run(kernel, "GetModbusTCPChannels"));
            Assert.Single(((AnswerService)Device(kernel, "Drive", "Board").SynchronousServices["GetModbusTCPChannelsOnSubDevice"]).Calls);

            // Without that answer line the result is a single empty string.
            Assert.Equal(new object[] { "" }, Run(Load(project), "GetModbusTCPChannels"));
        }
    }
}

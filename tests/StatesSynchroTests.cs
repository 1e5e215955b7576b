/*
 * Checks the state synchronisation service over a tree of sub-devices, and the shared launch and
 * end helpers in ServiceTools. Each device's StatesSynchro is an AnswerService that records the
 * arguments of every call and counts how often it was ended. Tests read these records to check the
 * order of calls and that each device is ended exactly once per run.
 */
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using Example;
using Xunit;
using static Tests.Fixture;
using CommonTools = ATV71SystemCommonServices.Common.ServiceTools;

namespace Tests
{
    public class StatesSynchroTests
    {
        /// <summary>
        /// Drive and Other/Card answer true and Drive/Board answers false, while Other itself
        /// declares no answer.
        /// </summary>
        private const string Project = "domain ATV71\ndevice SystemDeviceModule\ndevice SystemDeviceModule/Drive\n" +
            "device SystemDeviceModule/Drive/Board\ndevice SystemDeviceModule/Other\ndevice SystemDeviceModule/Other/Card\n" +
            "answer SystemDeviceModule/Drive StatesSynchro = true\nanswer SystemDeviceModule/Drive/Board StatesSynchro = false\n" +
            "answer SystemDeviceModule/Other/Card StatesSynchro = true\n";

        private static AnswerService Synchro(Kernel kernel, params string[] device) =>
            (AnswerService)Device(kernel, device).SynchronousServices["StatesSynchro"];

        [Fact]
        public void SynchronisesEverySubDeviceUntilEnded()
        {
            Kernel kernel = Load(Project);
            // Every answering device, whatever value it answers, gets true on its first call and
            // false on every later one, and is ended once.
            Assert.Equal(new object[] { true }, Run(kernel, "StatesSynchro", 1100));
            foreach (AnswerService service in new[] { Synchro(kernel, "Drive"), Synchro(kernel, "Drive", "Board"), Synchro(kernel, "Other", "Card") })
            {
                Assert.True(service.Calls.Count >= 2);
                Assert.Equal(new object[] { true }, service.Calls[0]);
                Assert.All(service.Calls.Skip(1), call => Assert.Equal(new object[] { false }, call));
                Assert.Equal(1, service.Ends);
            }
        }

        [Fact]
        public void CallsNoSubDeviceWhileTheDriveIsOffline()
        {
            // With the drive offline no sub-device is called, yet the drive's service is still
            // ended once.
            Kernel kernel = Load(Project + "drive offline\n");
            Assert.Equal(new object[] { true }, Run(kernel, "StatesSynchro", 600));
            Assert.Empty(Synchro(kernel, "Drive").Calls);
            Assert.Empty(Synchro(kernel, "Other", "Card").Calls);
            Assert.Equal(1, Synchro(kernel, "Drive").Ends);
        }

        [Fact]
        public void SubDeviceVariantsStartAndEndOnEveryDeviceThatHasTheService()
        {
            // A and B are declared as plugin devices and C is not. Launching and then ending
            // across the sub-devices succeeds, and B's result holds true.
            Kernel kernel = Load("device SystemDeviceModule\ndevice SystemDeviceModule/A plugin\ndevice SystemDeviceModule/B plugin\ndevice SystemDeviceModule/C\n");
            Assert.True(CommonTools._LaunchSubDevicesAsynchronousService("StatesSynchro", kernel.SystemDevice, new Launcher()));
            Assert.True(CommonTools._EndSubDevicesAsynchronousService("StatesSynchro", kernel.SystemDevice));
            Assert.Equal(new object[] { true }, Device(kernel, "B").AsynchronousServices["StatesSynchro"].Result);

            // After a launch on A alone, ending across the sub-devices returns false, while ending
            // on C directly returns true.
            Assert.True(CommonTools._LaunchAsynchronousService("StatesSynchro", Device(kernel, "A"), new Launcher()));
            Assert.False(CommonTools._EndSubDevicesAsynchronousService("StatesSynchro", kernel.SystemDevice));
            Assert.True(CommonTools._EndAsynchronousService("StatesSynchro", Device(kernel, "C")));
        }
    }
}

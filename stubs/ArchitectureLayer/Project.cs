// Stand-in for the host's project loading: reads the project file (one statement a line, see
// README), builds the kernel, devices, attributes, files, other modules' services and the drive,
// then creates every service type of the plug-in assemblies on the system device and on the
// devices marked `plugin`, and registers it by id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Architecture;
using Ps2ParametersManager;

namespace ArchitectureLayer.Architecture
{
    public static class Project
    {
        public static Kernel Load(string path, params Assembly[] plugins) =>
            Parse(File.ReadAllText(path), Path.GetDirectoryName(Path.GetFullPath(path)), plugins);

        /// <param name="folder">The folder that a `data` line is relative to.</param>
        public static Kernel Parse(string text, string folder, params Assembly[] plugins)
        {
            Kernel kernel = new Kernel(Path.GetDirectoryName(plugins[0].Location));
            Dictionary<string, DeviceBrick> devices = new Dictionary<string, DeviceBrick>();
            List<DeviceBrick> pluginDevices = new List<DeviceBrick>();
            bool match = false;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.Trim().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                int equals = line.IndexOf(" =", StringComparison.Ordinal);
                string head = (equals < 0 ? line : line.Substring(0, equals)).Trim();
                string value = equals < 0 ? null : line.Substring(equals + 2);
                if (value != null && value.StartsWith(" ", StringComparison.Ordinal))
                {
                    value = value.Substring(1);
                }
                string[] words = head.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "domain":
                        kernel.DomainId = words[1];
                        break;
                    case "data":
                        kernel.DataFolder = Path.GetFullPath(Path.Combine(folder, Rest(head, 1)));
                        break;
                    case "device":
                        ParametersManagerBrick manager = words.Contains("ps2") ? new Ps2ParametersManagerBrick() : new ParametersManagerBrick();
                        manager.Name = words[1];
                        DeviceBrick device;
                        if (kernel.SystemDevice == null)
                        {
                            device = kernel.SystemDevice = new SystemDeviceBrick(words[1], kernel, manager);
                            pluginDevices.Add(device);
                        }
                        else
                        {
                            device = new DeviceBrick(words[1], kernel, manager);
                            devices[words[1].Substring(0, words[1].LastIndexOf('/'))].SubDevices[device.Id] = device;
                            if (words.Contains("plugin"))
                            {
                                pluginDevices.Add(device);
                            }
                        }
                        device.ExtraDataParametersManager.Name = words[1] + " extra";
                        devices[words[1]] = device;
                        break;
                    case "set":
                        devices[words[1]].ParametersManager.Declare(Rest(head, 2), Value(value));
                        break;
                    case "extra":
                        devices[words[1]].ExtraDataParametersManager.Declare(Rest(head, 2), Value(value));
                        break;
                    case "file":
                        AddFile(devices[words[1]].ParametersManager, words, Convert.FromHexString(value.Replace(" ", "")));
                        break;
                    case "answer":
                        devices[words[1]].SynchronousServices[words[2]] = new AnswerService(words[2], devices[words[1]], Values(value));
                        break;
                    case "internal":
                        kernel.ServicesManager.InternalServices[words[1]] = new AnswerService(words[1], kernel, Values(value));
                        break;
                    case "drive":
                        ReadDriveLine(kernel, words, value);
                        break;
                    case "match":
                        match = words[1] == "yes";
                        break;
                    default:
                        throw new FormatException("unknown project line: " + line);
                }
            }
            foreach (DeviceBrick device in devices.Values)
            {
                kernel.ElementsProvider.Register($"{kernel.DomainId}#{device.Id}#{device.Id}.CD.ExtraData.ParameterModel", device.ExtraDataParametersManager);
            }
            foreach (DeviceBrick device in pluginDevices)
            {
                CreateServices(device, plugins, match);
            }
            return kernel;
        }

        private static string Rest(string head, int words) => head.Split(' ', words + 1, StringSplitOptions.RemoveEmptyEntries)[words];

        /// <summary>`[a;b]` is a list, anything else a text.</summary>
        private static object Value(string value) =>
            value.StartsWith("[", StringComparison.Ordinal) && value.EndsWith("]", StringComparison.Ordinal)
                ? value.Substring(1, value.Length - 2).Split(';').ToList()
                : value;

        private static object[] Values(string value) =>
            value.Split(';').Select(v => v == "true" || v == "false" ? (object)(v == "true") : v).ToArray();

        private static uint Number(string text) =>
            text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text);

        private static void AddFile(ParametersManagerBrick manager, string[] words, byte[] content)
        {
            Ps2ParametersManagerBrick ps2 = manager as Ps2ParametersManagerBrick;
            if (words.Length <= 5)
            {
                manager.GetModel(words[2]).SetFileContent(words[3], words[4], content);
                return;
            }
            Ps2ParametersManagerBrick.eConfId active = ps2.ActiveConfiguration;
            ps2.SetActiveConfiguration(Enum.Parse<Ps2ParametersManagerBrick.eConfId>(words[5]));
            manager.GetModel(words[2]).SetFileContent(words[3], words[4], content);
            ps2.SetActiveConfiguration(active);
        }

        private static void ReadDriveLine(Kernel kernel, string[] words, string value)
        {
            switch (words[1])
            {
                case "online":
                case "offline":
                    kernel.Drive.Online = words[1] == "online";
                    break;
                case "protocol":
                    kernel.Drive.Protocol = words[2];
                    break;
                case "register":
                    kernel.Drive.Registers[Number(words[2])] = (ushort)Number(value);
                    break;
                case "umas":
                    kernel.Drive.UmasFiles[words[2]] = Convert.FromHexString(value.Replace(" ", ""));
                    break;
                case "identification":
                    kernel.Drive.Identification = value.Split(';');
                    break;
                default:
                    throw new FormatException("unknown drive line: " + words[1]);
            }
        }

        private static void CreateServices(DeviceBrick device, Assembly[] plugins, bool match)
        {
            IEnumerable<Type> serviceTypes = plugins.SelectMany(assembly => assembly.GetTypes()).Where(type => !type.IsAbstract &&
                (typeof(SynchronousService).IsAssignableFrom(type) || typeof(AsynchronousService).IsAssignableFrom(type)));
            foreach (Type type in serviceTypes)
            {
                ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(device));
                if (constructor == null)
                {
                    continue;
                }
                object service = constructor.Invoke(new object[] { device });
                if (service is SynchronousService synchronous)
                {
                    device.SynchronousServices.TryAdd(synchronous.Id, synchronous);
                    if (service is UpdateTopologyFromPhysical update)
                    {
                        update.IsTopologyMatch = match;
                    }
                }
                else if (service is AsynchronousService asynchronous)
                {
                    device.AsynchronousServices.TryAdd(asynchronous.Id, asynchronous);
                }
            }
        }
    }
}

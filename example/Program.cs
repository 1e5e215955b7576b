// The host's part: loads a project file, creates the plug-in's services on the system device, runs
// one service by id and prints its result as JSON.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;

namespace Example
{
    public class Launcher : IAsynchronousServiceLauncher
    {
    }

    public static class Host
    {
        /// <summary>The plug-in assembly and the drive module's subclasses held here.</summary>
        public static readonly Assembly[] Plugins =
        {
            typeof(ATV71SystemCommonServices.Loader.LoaderGetProtocolID).Assembly,
            typeof(Host).Assembly
        };

        /// <summary>
        /// Runs a service of the system device. An asynchronous one is launched, runs for the first
        /// argument's milliseconds (default 1200), is ended, and gives what it kept.
        /// </summary>
        public static object[] Run(Kernel kernel, string serviceId, params object[] arguments)
        {
            SystemDeviceBrick device = kernel.SystemDevice;
            if (!device.AsynchronousServiceExists(serviceId))
            {
                return device.ExecuteSynchronousDeviceService(serviceId, arguments);
            }
            ATV71SystemCommonServices.Common.ServiceTools._LaunchAsynchronousService(serviceId, device, new Launcher());
            Thread.Sleep(arguments.Length > 0 ? (int)arguments[0] : 1200);
            ATV71SystemCommonServices.Common.ServiceTools._EndAsynchronousService(serviceId, device);
            return device.AsynchronousServices[serviceId].Result;
        }

        /// <summary>A file's text, an integer, or the text itself.</summary>
        public static object Argument(string text) =>
            File.Exists(text) ? File.ReadAllText(text) : int.TryParse(text, out int number) ? number : (object)text;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: <project-file> <service-id> [argument ...]");
                return 2;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());
            try
            {
                Kernel kernel = Project.Load(args[0], Plugins);
                object[] result = Run(kernel, args[1], args.Skip(2).Select(Argument).ToArray());
                Console.WriteLine("result: " + JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine($"failed: {e.GetType().FullName}: {e.Message}");
                return 1;
            }
        }
    }
}

/*
 * Helpers that build a kernel from project text with the same Project.Parse and plugin set as the
 * example host, run one service on it, and read attributes back from the system device's main and
 * extra-data parameter managers. Trace.Listeners is shared by the whole process, so tests running
 * side by side would write into each other's TraceCapture; that is why parallel test runs are
 * switched off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ArchitectureLayer.Architecture;
using DD.SysDev.Architecture;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Builds the host from project text the way the example does, and runs services on it.</summary>
    public static class Fixture
    {
        /// <summary>
        /// A null folder falls back to the system temp folder, so only tests that need files of
        /// their own pass one.
        /// </summary>
        public static Kernel Load(string project, string folder = null) =>
            Project.Parse(project, folder ?? Path.GetTempPath(), Host.Plugins);

        public static object[] Run(Kernel kernel, string serviceId, params object[] arguments) =>
            Host.Run(kernel, serviceId, arguments);

        public static string Attribute(Kernel kernel, string path) =>
            kernel.SystemDevice.ParametersManager.GetAttribute(path).AsString();

        public static string Extra(Kernel kernel, string path) =>
            kernel.SystemDevice.ExtraDataParametersManager.GetAttribute(path).AsString();

        /// <summary>
        /// With no ids this gives the system device itself; each id steps one level down through
        /// SubDevices, and the final cast needs a DeviceBrick.
        /// </summary>
        public static DeviceBrick Device(Kernel kernel, params string[] ids)
        {
            IDeviceBrick device = kernel.SystemDevice;
            foreach (string id in ids)
            {
                device = device.SubDevices[id];
            }
            return (DeviceBrick)device;
        }
    }

    /// <summary>Keeps the trace lines written while it is open.</summary>
    public sealed class TraceCapture : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public TraceCapture() => Trace.Listeners.Add(this);

        public override void Write(string message) => Lines.Add(message);

        public override void WriteLine(string message) => Lines.Add(message);

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}

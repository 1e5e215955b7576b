/*
 * Starts or stops one named asynchronous service on a device, or on each of its direct
 * sub-devices, and skips any device that does not offer that service. The single-device helpers do
 * the work, and the sub-device variants AND their results together. One failure makes the whole
 * call return false, but the remaining sub-devices are still processed.
 */
namespace ATV71SystemCommonServices.Common
{
    using ArchitectureLayer.Services;
    using DD.SysDev.Architecture;

    public class ServiceTools
    {
        public static bool _LaunchSubDevicesAsynchronousService(string serviceId, IDeviceBrick device, IAsynchronousServiceLauncher serviceLauncher)
        {
            bool ret = true;

            foreach (IDeviceBrick subDevice in device.SubDevices.Values)
            {
                bool status = _LaunchAsynchronousService(serviceId, subDevice, serviceLauncher);
                // The &= operator, unlike &&, still calls every later sub-device after a failure.
                // With no sub-devices the result stays true.
                ret &= status;
            }
            return ret;
        }

        public static bool _LaunchAsynchronousService(string serviceId, IDeviceBrick device, IAsynchronousServiceLauncher serviceLauncher)
        {
            bool ret = true;

            bool serviceExists = device.AsynchronousServiceExists(serviceId);
            // A device that lacks the service counts as a success, so ret stays true and nothing
            // is launched.
            if (serviceExists)
            {
                ret = device.ExecuteAsynchronousDeviceService(serviceId, serviceLauncher, null);
            }
            return ret;
        }

        public static bool _EndSubDevicesAsynchronousService(string serviceId, IDeviceBrick device)
        {
            bool ret = true;

            foreach (IDeviceBrick subDevice in device.SubDevices.Values)
            {
                bool status = _EndAsynchronousService(serviceId, subDevice);
                ret &= status;
            }
            return ret;
        }

        public static bool _EndAsynchronousService(string serviceId, IDeviceBrick device)
        {
            bool ret = true;

            bool serviceExists = device.AsynchronousServiceExists(serviceId);
            // The stop path follows the same rule: a missing service is skipped and reported as
            // true.
            if (serviceExists)
            {
                ret = device.StopAsynchronousDeviceService(serviceId);
            }
            return ret;
        }
    }
}

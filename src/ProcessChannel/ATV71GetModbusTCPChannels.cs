using System;
using DD.SysDev.System;
using ArchitectureLayer.Services;
using ArchitectureLayer.Services.Exceptions;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.ProcessChannel
{
    /// <summary>
    /// Interface implementation of GetModbusTCPChannels.
    /// </summary>
    class ATV71GetModbusTCPChannels : GetModbusTCPChannels
    {
        #region Constants

        /// <summary>
        /// Service ID.
        /// </summary>
        private const string SERVICE_ID = "GetModbusTCPChannelsOnSubDevice";

        #endregion

        #region Variables

        private IDeviceBrick systemDevice;
        #endregion
        public ATV71GetModbusTCPChannels(IServiceOwner serviceOwner) 
            :base(serviceOwner)
        {
            // The owner must be an IDeviceBrick, or the cast throws InvalidCastException.
            this.systemDevice = (IDeviceBrick)serviceOwner;
        }

        /// <summary>
        /// As the PST already calls get modbus tcp channels for gPL in subdevice and that service is already valid in ATV61, 
        /// set this is to call resource gPL instead of returning [false] always. CSMD00005255.
        /// </summary>
        /// <param name="arguments">Arguments for executing get modbus tcp channels.</param>
        /// <returns>Array of channels.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Default result when no second-level sub-device offers the service.
            object[] returnValue = { "" };
            if (systemDevice != null)
            {
                if (systemDevice.SubDevices != null && systemDevice.SubDevices.Count >= 1)
                {
                    // Only the first sub-device is inspected. Its own sub-devices are searched in
                    // order, and the first one exposing the service answers.
                    foreach (IDeviceBrick subDevices in systemDevice.SubDevices.Values)
                    {
                        if (subDevices.SubDevices == null || subDevices.SubDevices.Count < 1)
                            break;

                        foreach (IDeviceBrick subDevice in subDevices.SubDevices.Values)
                        {
                            if (subDevice.SynchronousServiceExists(SERVICE_ID))
                            {
                                returnValue = subDevice.ExecuteSynchronousDeviceService(SERVICE_ID, new object[] { });
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            return returnValue;
        }
    }       
}

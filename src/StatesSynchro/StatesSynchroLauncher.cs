/*
 * Runs a looped service that asks every sub device offering a StatesSynchro synchronous service to
 * synchronize its states, then ends those services when the loop finishes. BeforeRun sets the loop
 * wait time and marks the first pass. Each DoOneStep walks the sub device tree depth first and
 * clears the first-pass flag. AfterRun ends the services across the whole tree and folds that
 * outcome into the service result. The first-pass flag is passed to each device service, so
 * devices can tell the initial synchronization from later ones.
 */
using System;
using System.Globalization;

using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

using ATV71Dtm.Drive.DeviceServices.Common.Connect;

using DD.SysDev.Architecture;

using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

namespace ATV71SystemCommonServices.StatesSynchro
{
    /// <summary>
    /// SynchronizedModeAsynchronousServiceLoopBase used to synchronize the device state
    /// </summary>
    [DefaultService(true)]
    public class StatesSynchroLauncher : SynchronizedModeAsynchronousServiceLoopBase
    {
        private const string _FunctionNameStatesSynchroLauncher = "StatesSynchroLauncher";
        private const string _FunctionNameLaunchDeviceStatesSynchroService = "LaunchDeviceStatesSynchroService";
        private const string _FunctionNameAfterRun = "AfterRun";
        private const string _ErrorMsgCanNotGetAttribute = "{0}-{1} : error : can not get attribute with path \"{2}\".";
        private const string _ErrorMsgDeviceHasNoStatesSynchroService = "{0}-{1} : error : device \"{2}\" has no states synchronization service.";
        private const string _WarningMsgCanNotUpdateServiceReturnResult = "{0}-{1} : warning : can not update service return result in service \"{2}\".";

        /// <summary>
        /// Id of the System States Synchronization service
        /// </summary>
        private const string _StatesSynchronizationServiceId = "StatesSynchro";

        private const string _EnvironmentParametersManagerModelId = "Environment";
        private const string _DeviceStatesConfigurationId = "DeviceStates";
        private const string _ForcedLocalParameterId = "ForcedLocal";
        private const string _MotorRunningParameterId = "MotorRunning";
        private const string _DeviceStateValueAttributeId = "value";

        //PRM_4913_DTM_At_Open
        private const string _UpdateParametersWritableStateServiceId = "UpdateParametersWritableStateSystem";

        /// <summary>
        /// The index of the argument Before Run Wait Time.
        /// </summary>
        private const int _BeforeRunWaitTimeArgumentIndex = 0;

        /// <summary>
        /// The index of the Argument of the the Service Result Success.
        /// </summary>
        private const int _ServiceResultSuccessArgumentIndex = 0;

        /// <summary>
        /// The wait time that BeforeRun applies last, so it replaces any value supplied as an
        /// argument.
        /// </summary>
        private const int _WaiTime = 500;

        private readonly IAttribute motorRunningAttribute;
        private readonly IAttribute forcedLocalAttribute;
        private readonly IDeviceBrick systemDevice;
        /// <summary>
        /// True from BeforeRun until the end of the first DoOneStep, and passed as the only
        /// argument to each device's StatesSynchro service.
        /// </summary>
        private bool isSynchronizationStart;


        public StatesSynchroLauncher(IDeviceBrick serviceOwner) : base(_StatesSynchronizationServiceId, (IServiceOwner)serviceOwner)
        {
            systemDevice = serviceOwner;
            // -1 is the wait time until BeforeRun sets its own.
            ChangeWaitTime(-1);

            string modelPath = ElementPath._CreatePathFromNodes(
                            ElementPath._CreateNode("MDL", _EnvironmentParametersManagerModelId),
                            ElementPath._CreateNode("CFG", _DeviceStatesConfigurationId));

            // The motor running attribute.
            string motorRunningAttributePath = ElementPath._CreatePathFromNodes(
                        modelPath,
                        ElementPath._CreateNode("PRM", _MotorRunningParameterId),
                        ElementPath._CreateNode("ATB", _DeviceStateValueAttributeId));
            // The as cast leaves this field null when the path does not resolve to an attribute.
            motorRunningAttribute = systemDevice.ExtraDataParametersManager.GetElement(motorRunningAttributePath) as IAttribute;

            string forcedLocalAttributePath = ElementPath._CreatePathFromNodes(
                                    modelPath,
                                    ElementPath._CreateNode("PRM", _ForcedLocalParameterId),
                                    ElementPath._CreateNode("ATB", _DeviceStateValueAttributeId));
            forcedLocalAttribute = systemDevice.ExtraDataParametersManager.GetElement(forcedLocalAttributePath) as IAttribute;
        }

        public override bool BeforeRun(params object[] arguments)
        {
            bool isSucess;

            // If argument count is not valid or argument is not an int value.
            // Can not use SynchronizedModeAsynchronousServiceLoopBase.ChangeWaitTime default value assignement because _BeforeRunWaitTimeArgumentIndex is a constant.
            if (arguments != null && arguments.Length > 0)
            {
                // Only an int first argument is taken as the wait time. A missing or non-int
                // argument leaves the wait time unchanged at this point, and either way the fixed
                // 500 ms value set next replaces it.
                isSucess = arguments[_BeforeRunWaitTimeArgumentIndex] is int;
                if (isSucess)
                {
                    ChangeWaitTime((int)arguments[_BeforeRunWaitTimeArgumentIndex]);
                }
            }
            //MES112379_PRM-5073-tooling connector button is used for EEPROM mode during features 
            //Overrided the wait time as 500ms for smoother features
            ChangeWaitTime(_WaiTime);
            // Marks the next DoOneStep as the first pass before the base class run logic proceeds.
            IsSynchronizationStart = true;
            bool result = base.BeforeRun(arguments);

            return result;
        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            // Services are ended before base.AfterRun builds the result, so the end outcome can be
            // written into that result. A failed write only logs a warning, and the result is
            // still returned.
            bool result = EndStatesSynchroServices(systemDevice);
            object[] serviceResult = base.AfterRun(interupted, arguments);
            bool sucessfullUpdate = base.UpdateServiceReturnResult(serviceResult, result);
            if (!sucessfullUpdate && SynchronizedModeDebugLogger.IsWarnEnabled)
            {
                string errorMsg = string.Format(CultureInfo.InvariantCulture, _WarningMsgCanNotUpdateServiceReturnResult, GetType().FullName, _FunctionNameAfterRun, _StatesSynchronizationServiceId);
                SynchronizedModeDebugLogger.Warn(errorMsg);
            }

            return serviceResult;
        }

        protected override void DoOneStep()
        {
            LaunchStatesSynchroServices(systemDevice);
            // Cleared after the walk, so only the first step passes true to device services; any
            // later step passes false.
            IsSynchronizationStart = false;
        }

        private bool LaunchStatesSynchroServices(IDeviceBrick parentDevice)
        {
            bool result = true;
            // Walks sub devices depth first, running each device's own service before its
            // children. For example, with children A and B, where A has child A1, the order is A,
            // A1, then B.
            foreach (IDeviceBrick device in parentDevice.SubDevices.Values)
            {
                // A protocol timeout or a stop request ends the walk at this level and makes the
                // result false. Devices already visited are not ended here.
                if (!systemDevice.ProtocolsManager.IsInTimeout() && !SynchronizedModeManager.IsStopSynchronizedModeRequested)
                {
                    if (device.SynchronousServiceExists(_StatesSynchronizationServiceId))
                    {
                        //DeviceId is added in catalog for driver, load device version and launch the synchro service of state device
                        bool ok = LaunchDeviceStatesSynchroService(device);
                        // Keeps the first failure: once result is false it stays false, but the
                        // remaining devices are still processed.
                        result = result ? ok : result;
                    }
                    bool ok1 = LaunchStatesSynchroServices(device);
                    result = result ? ok1 : result;
                }
                else
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        private bool LaunchDeviceStatesSynchroService(IDeviceBrick device)
        {
            bool result = true;
            // Existence is checked again here. If the service is missing, the method returns true
            // and only logs a warning.
            if (device.SynchronousServiceExists(_StatesSynchronizationServiceId))
            {
                // Failure is assumed unless the device service returns a non-empty array whose
                // first element is a bool. In that case the bool is the result, and a null, empty
                // or non-bool answer counts as failure.
                result = false;
                object[] arguments = device.ExecuteSynchronousDeviceService(_StatesSynchronizationServiceId,
                    new object[] { IsSynchronizationStart });
                if (arguments != null && arguments.Length > 0)
                {
                    bool isSucess = arguments[_ServiceResultSuccessArgumentIndex] is bool;
                    if (isSucess)
                    {
                        result = (bool)arguments[_ServiceResultSuccessArgumentIndex];
                    }
                }
            }
            else if (SynchronizedModeDebugLogger.IsWarnEnabled)
            {
                SynchronizedModeDebugLogger.WarnFormat(_ErrorMsgDeviceHasNoStatesSynchroService,
                    typeof(StatesSynchroLauncher).FullName, _FunctionNameLaunchDeviceStatesSynchroService, device.FullId);
            }
            return result;
        }

        private bool EndStatesSynchroServices(IDeviceBrick parentDevice)
        {
            bool result = true;
            // Unlike the launch walk, this walk checks neither timeouts nor stop requests, so it
            // visits every device in the tree.
            foreach (IDeviceBrick device in parentDevice.SubDevices.Values)
            {
                if (device.SynchronousServiceExists(_StatesSynchronizationServiceId))
                {
                    bool ok = EndDeviceStatesSynchroService(device);
                    result = result ? ok : result;
                }
                bool ok1 = EndStatesSynchroServices(device);
                result = result ? ok1 : result;
            }
            return result;
        }

        private bool EndDeviceStatesSynchroService(IDeviceBrick device)
        {
            bool isServicePresent = device.SynchronousServiceExists(_StatesSynchronizationServiceId);
            if (isServicePresent)
            {
                // The outcome of the end call is not inspected; this method reports success
                // whenever it returns.
                device.EndSynchronousDeviceService(_StatesSynchronizationServiceId, new object[0]);
            }
            return true;
        }

        private bool IsSynchronizationStart
        {
            get { return isSynchronizationStart; }
            set { isSynchronizationStart = value; }
        }
    }
}

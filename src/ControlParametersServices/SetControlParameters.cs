/*
 * Stores control parameter XML sent from the GUI. A registered SetCurrentControlParameters sub
 * service handles the request instead when it exists. Otherwise the first parameter is written
 * into the ControlParameters attribute of the environment parameter model, at the same path
 * GetControlParameters reads back. An OnParameterChanged event is raised when the text differs
 * from the stored value, and the DtmTag attribute is updated from the DeviceName value in the XML.
 * Errors are reported at low level and give an empty-string result.
 */
using System;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Architecture;

namespace ATV71SystemCommonServices.ControlParametersServices
{
    /// <summary>
    /// Service which allows to set control parameters from gui
    /// </summary>
    /// 
    [DefaultService(true)]
    class SetControlParameters : InputService
    {
        #region Constructor

        private const string ServiceId = "SetControlParameters";
        private const string SET_INSTANCE_SUB_SERVICE = "SetCurrentControlParameters";

        public SetControlParameters(DeviceBrick serviceOwner) : base(ServiceId, serviceOwner) { }

        #endregion

        #region InputService methods

        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        protected override object[] ExecuteService(object[] parameters)
        {
            ArchitectureLayer.Services.IServicesManager sm = kernel.ServicesManager;
            object[] result;
            try
            {
                // A registered sub service fully replaces the default storage, and its result is
                // returned.
                if (sm.SynchronousServiceRegistered(SET_INSTANCE_SUB_SERVICE))
                {
                    result = sm.ExecuteInternalService(SET_INSTANCE_SUB_SERVICE, parameters);
                    return result;
                }

                string extraDataPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";
                string devicePathPmId = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                if (kernel != null && kernel.DomainId != null)
                {
                    ParametersManagerBrick environmentParametersModel = kernel.ElementsProvider.GetElement(kernel.DomainId + devicePathPmId) as ParametersManagerBrick;
                    if (environmentParametersModel != null)
                    {
                        IAttribute extraDataAttribute = environmentParametersModel.GetElement(extraDataPath) as IAttribute;

                        if (extraDataAttribute != null)
                        {
                            // The first parameter is expected to be a string. Any other type gives
                            // null here, the calls made on it below then throw, and the catch
                            // turns that into an error notification.
                            String newControlParams = parameters[0] as string;
                            // if setting new control params
                            bool c = !extraDataAttribute.AsString().Equals(newControlParams);

                            // Verify pour eviter d'avoir des infos vides "Value = """
                            if (!newControlParams.Contains("Value=''"))
                            {
                                // The change flag is computed before ChangeFrom overwrites the
                                // stored text, so the event fires only when the new XML differs
                                // from the old. Text containing exactly Value='' is neither stored
                                // nor announced.
                                extraDataAttribute.ChangeFrom(this, newControlParams);

                                if (c) kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");

                                // The tag is updated only after the XML is stored. When
                                // GetDeviceName finds no name, the tag keeps its current value.
                                UpdateDtmTagAttribute(environmentParametersModel, newControlParams);
                            }
                        }
                    }
                }
                // An empty-string result is also returned when nothing was stored, for example
                // when there is no model or no attribute, or when the guard rejected the text.
                result = new object[] { "" };
            }
            catch (Exception e)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Low, "Error occured while setting control parameters data.\r\nMessage:" + e.Message);
                result = new object[] { "" };
            }
            return result;
        }

        /// <summary>
        /// Copies the DeviceName value from the XML into the DtmTag attribute, which
        /// GetControlParameters reads back when it builds its template.
        /// </summary>
        private void UpdateDtmTagAttribute(ParametersManagerBrick extraDataParametersManagerBrick, string controlParameters)
        {
            string dtmTagPath = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
            IAttribute dtmTagAttribute = extraDataParametersManagerBrick.GetElement(dtmTagPath) as IAttribute;
            string deviceName = GetDeviceName(controlParameters);
            if (!string.IsNullOrEmpty(deviceName) && dtmTagAttribute != null)
            {
                dtmTagAttribute.ChangeFromString(this, deviceName);
            }
        }

        private string GetDeviceName(string controlParameters)
        {
            string deviceNameElement = "";
            // Splitting on '<' gives one segment per element, and the first segment that mentions
            // DeviceName anywhere is used.
            string[] ReqText = controlParameters.Split(new char[] { '<' });
            for (int i = 0; i < ReqText.Length; i++)
            {
                if (ReqText[i].Contains("DeviceName"))
                {
                    deviceNameElement = ReqText[i];
                    break;
                }
            }
            if (!string.IsNullOrEmpty(deviceNameElement))
            {
                // IndexOf("value") is case-sensitive and finds the first occurrence in the
                // segment. Splitting on '=' then takes the text after the first '=' that follows
                // it, up to any next '='.
                string deviceValue = deviceNameElement.Substring(deviceNameElement.IndexOf("value"));
                string[] deviceNameArray = deviceValue.Split(new char[] { '=' });
                deviceNameElement = deviceNameArray[1];
                if (deviceNameElement.Contains("'"))
                {
                    // The span between the first and the last quote, as in "'Pump1'/>" or
                    // " 'Pump1'/>" giving "Pump1".
                    deviceNameElement = deviceNameElement.Substring(deviceNameElement.IndexOf('\'') + 1, deviceNameElement.LastIndexOf('\'') - deviceNameElement.IndexOf('\'') - 1);
                }
                else
                {
                    // Double-quoted values are handled the same way, so a double-quoted Pump1
                    // followed by /> gives Pump1.
                    deviceNameElement = deviceNameElement.Substring(deviceNameElement.IndexOf('"') + 1, deviceNameElement.LastIndexOf('"') - deviceNameElement.IndexOf('"') - 1);
                }
                // Names longer than 16 characters keep their first 16, which matches the limit
                // GetControlParameters applies when it reads the tag.
                if (deviceNameElement.Length > 16)
                {
                    deviceNameElement = deviceNameElement.Substring(0, 16);
                }
            }
            return deviceNameElement;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
        #endregion
    }
}

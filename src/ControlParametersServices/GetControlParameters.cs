/*
 * Answers the GUI's request for control parameters with a one-element array holding an XML string.
 * When a synchronous sub service named GetCurrentControlParameters is registered, its result is
 * returned as is. Otherwise the built-in Ethernet template is filled with the device's DtmTag, and
 * it is replaced by the ControlParameters attribute of the environment parameter model when that
 * attribute holds text. Decode and encode pass the arrays through unchanged. Any exception gives
 * an empty-string result and a low-level error notification.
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
    /// Service which perform retreival of controlparameters from gui
    /// </summary>
    /// 
    [DefaultService(true)]
    class GetControlParameters : InputService
    {
        #region Constructor

        private const string ServiceId = "GetControlParameters";
        private const string GET_INSTANCE_SUB_SERVICE = "GetCurrentControlParameters";
        /// <summary>
        /// Null when the owner is not a SystemDeviceBrick; the template is then filled with an
        /// empty tag.
        /// </summary>
        private SystemDeviceBrick systemDevice;
        public GetControlParameters(DeviceBrick serviceOwner) : base(ServiceId, serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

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
            // A single string.Format call fills every {0} placeholder in this template with the
            // same value, so the template must be formatted exactly once before it is used.
            string controlParameters = @"<?xml version='1.0' encoding='UTF-8'?><CetControlParameters xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'  xsi:noNamespaceSchemaLocation='CetControlParameter.xsd'><ParameterGroup  id='EthernetParameters' lockedForChanges='true'> <Parameter id='IPAddress' lockedForChanges='true' value=''/><Parameter id='GatewayAddress' lockedForChanges='true' value=''/><Parameter id='Subnet' lockedForChanges='true' value=''/><Parameter id='DHCPEnabled' lockedForChanges='true' value='true'/><Parameter id='DeviceName' lockedForChanges='true' value='{0}'/><Parameter id='AddressMode' lockedForChanges='true' value='{0}'/><Parameter id='EtherNetMode' lockedForChanges='true' value='{0}'/></ParameterGroup></CetControlParameters>";
            try
            {
                string dtmTagPath = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
                if (systemDevice != null)
                {
                    IAttribute dtmTagAttribute = systemDevice.extraDataParametersManager.GetAttribute(dtmTagPath);
                    if (dtmTagAttribute != null)
                    {
                        // Tags longer than 16 characters keep only their first 16. For example, a
                        // 20-character tag keeps characters 0 to 15. The cut happens before
                        // escaping, so escaping can still lengthen the text.
                        int maxEncLength = 16;
                        string dtmTagValue = dtmTagAttribute.AsString();
                        if (!string.IsNullOrEmpty(dtmTagValue) && (dtmTagValue.Length > maxEncLength))
                        {
                            dtmTagValue = dtmTagValue.Remove(maxEncLength);
                        }
                        // The tag is escaped, as it goes into XML attribute values.
                        controlParameters = string.Format(controlParameters, System.Security.SecurityElement.Escape(dtmTagValue));
                    }
                    else
                    {
                        // Formatting with an empty string makes sure no raw {0} is left in the XML
                        // when no tag is available.
                        controlParameters = string.Format(controlParameters, "");
                    }
                }
                else
                {
                    controlParameters = string.Format(controlParameters, "");
                }

                // The sub service takes precedence when it is registered, and the template
                // formatted above is then not used.
                if (sm.SynchronousServiceRegistered(GET_INSTANCE_SUB_SERVICE))
                {
                    result = sm.ExecuteInternalService(GET_INSTANCE_SUB_SERVICE, parameters);
                }
                else
                {
                    string extraDataPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";
                    string devicePathPmId = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                    if (kernel != null && kernel.DomainId != null)
                    {
                        // The model is found by the kernel's domain id plus a fixed suffix. A
                        // missing model, a missing attribute or an empty attribute leaves the
                        // formatted template as the result.
                        ParametersManagerBrick environmentParametersModel = kernel.ElementsProvider.GetElement(kernel.DomainId + devicePathPmId) as ParametersManagerBrick;
                        if (environmentParametersModel != null)
                        {
                            IAttribute extraDataAttribute = environmentParametersModel.GetElement(extraDataPath) as IAttribute;
                            if ((extraDataAttribute != null) && (!string.IsNullOrEmpty(extraDataAttribute.AsString())))
                                controlParameters = extraDataAttribute.AsString();
                        }
                    }
                    result = new object[] { controlParameters };
                }
            }
            catch (Exception e)
            {
                // The error is reported and not rethrown, so callers still get a one-element
                // array, here holding an empty string.
                kernel.ServicesManager.NotifyError(ErrorLevel.Low, "Error occured while getting control parameters data.\r\nMessage:" + e.Message);
                result = new object[] { "" };
            }
            return result;
        }

        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
        #endregion
    }
}

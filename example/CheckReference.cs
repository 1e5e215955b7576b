// The drive module's CheckReference service: identifies the connected drive through the drive
// module's communication tools.
using System.Collections.Generic;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71SystemCommonServices.CommonIdentification;
using DD.SysDev.Architecture;

namespace Example
{
    public class CheckReference : CommonCheckReference
    {
        public CheckReference(IDeviceBrick owner) : base("CheckReference", owner)
        {
            CommunicationServiceTools = new ServiceTools(owner);
        }

        protected override string[] ZallanexIdentification() => CommunicationServiceTools.ReadIdentification();

        /// <summary>Accepts a reference that, without NUL characters and spaces, is in the list.</summary>
        protected override bool CheckForIdentParameters(string vendorName, string reference, List<string> supportedReferencesList) =>
            supportedReferencesList.Contains(reference.Replace("\0", "").Replace(" ", ""));
    }
}

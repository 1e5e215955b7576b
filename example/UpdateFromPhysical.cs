// The drive module's UpdateFromPhysical service: reads the connected drive's identification into
// the project through the drive module's communication tools.
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71SystemCommonServices.CommonIdentification;
using DD.SysDev.Architecture;

namespace Example
{
    public class UpdateFromPhysical : CommonUpdateFromPhysical
    {
        public UpdateFromPhysical(IDeviceBrick owner) : base("UpdateFromPhysical", owner)
        {
            CommunicationServiceTools = new ServiceTools(owner);
        }

        protected override string[] ZallanexIdentification() => CommunicationServiceTools.ReadIdentification();

        protected override string ReadParameter(ushort address) => CommunicationServiceTools.ReadParameter(address);
    }
}

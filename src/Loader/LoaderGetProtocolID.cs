using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

using DD.ProtMgr.Architecture;

namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// service for load device to get protocol. Loader toolConnector only supports one protocol, should return only one protocol
    /// </summary>
    public class LoaderGetProtocolID : SynchronousService
    {
        /// <summary>
        /// constructor of service LoaderGetProtocolID
        /// </summary>
        /// <param name="serviceOwner">device who own this service</param>
        public LoaderGetProtocolID(IArchitectureElement serviceOwner)
            : base("LoaderGetProtocolID", (IServiceOwner)serviceOwner)
        {
        }

        /// <summary>
        /// execute service
        /// </summary>
        /// <param name="arguments">parameters</param>
        /// <returns>top layer protocol id</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // The loader connector handles a single protocol, so this fixed id is the only one
            // returned and arguments are ignored.
            object[] result = { "MB_UMAS" };
            return result;
        }
    }
}

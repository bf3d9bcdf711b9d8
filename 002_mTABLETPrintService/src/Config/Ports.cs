using mTABLET_Print_Service.Core;

namespace mTABLET_Print_Service.Config
{
    /// <summary>
    /// Port configuration.
    /// </summary>
    public static class Ports
    {
        /// <summary>
        /// UDP Broadcast listen port
        /// </summary>
        public static int UDPBroadcastListenPort => PortsConfigurationViewModel.GetPortsConfiguration().UDPBroadcastListenPort;

        /// <summary>
        /// UDP Broadcast transmit port
        /// </summary>
        public static int UDPBroadcastTransmitPort => PortsConfigurationViewModel.GetPortsConfiguration().UDPBroadcastTransmitPort;

        /// <summary>
        /// TCP Listen port
        /// </summary>
        public static int TCPListenPort => PortsConfigurationViewModel.GetPortsConfiguration().TCPListenPort;
    }
}

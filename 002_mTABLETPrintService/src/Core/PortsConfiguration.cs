namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// The ports the servers use, stored under Settings.Constants.PortsConfiguration.
    /// </summary>
    public class PortsConfiguration
    {
        public int TCPListenPort { get; set; } = 50000;
        public int UDPBroadcastListenPort { get; set; } = 50001;
        public int UDPBroadcastTransmitPort { get; set; } = 50002;
    }
}

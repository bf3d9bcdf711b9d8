using System.ComponentModel;
using mTABLET_Print_Service.Extensions;

namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// Holds the ports for editing and the servers' error messages for the main window;
    /// GetPortsConfiguration gives the ports in use.
    /// </summary>
    public class PortsConfigurationViewModel : INotifyPropertyChanged
    {
        private static PortsConfiguration portsConfiguration = new PortsConfiguration();
        private string mwTcpErrorMessage;
        private string mwUdpErrorMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public static PortsConfiguration GetPortsConfiguration()
        {
            return portsConfiguration;
        }

        public int TCPListenPort { get; set; }
        public int UDPBroadcastListenPort { get; set; }
        public int UDPBroadcastTransmitPort { get; set; }

        public string MwTcpErrorMessage
        {
            get { return mwTcpErrorMessage; }
            set
            {
                mwTcpErrorMessage = value;
                NotifyPropertyChanged(nameof(MwTcpErrorMessage));
            }
        }

        public string MwUdpErrorMessage
        {
            get { return mwUdpErrorMessage; }
            set
            {
                mwUdpErrorMessage = value;
                NotifyPropertyChanged(nameof(MwUdpErrorMessage));
            }
        }

        /// <summary>
        /// Makes the configuration the one in use and shows its ports for editing.
        /// </summary>
        public void SetPortsConfiguration(PortsConfiguration configuration)
        {
            portsConfiguration = configuration;
            this.CopyProperties(configuration);
            NotifyPropertyChanged();
        }

        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

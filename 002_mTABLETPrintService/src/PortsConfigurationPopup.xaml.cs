using mTABLET_Print_Service.Components;
using mTABLET_Print_Service.Core;
using mTABLET_Print_Service.Extensions;
using System.Windows;

namespace mTABLET_Print_Service
{
    /// <summary>
    /// Edits the three ports of the shared view model, starting from the ports in use. Save puts
    /// them in use, stores them and restarts both servers on them.
    /// </summary>
    public partial class PortsConfigurationPopup : Window
    {
        private readonly PortsConfigurationViewModel viewModel;

        public PortsConfigurationPopup(PortsConfigurationViewModel viewModel)
        {
            this.viewModel = viewModel;
            viewModel.SetPortsConfiguration(PortsConfigurationViewModel.GetPortsConfiguration());
            DataContext = viewModel;
            InitializeComponent();
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            var portsConfiguration = new PortsConfiguration();
            portsConfiguration.CopyProperties(viewModel);
            viewModel.SetPortsConfiguration(portsConfiguration);
            Settings.Save<PortsConfiguration>(Settings.Constants.PortsConfiguration, portsConfiguration);
            TCPServer.Default.Restart();
            UDPServer.Default.Restart();
            Close();
        }
    }
}

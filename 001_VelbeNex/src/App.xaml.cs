using System.Windows;
using System.Windows.Threading;

namespace VelbeNex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

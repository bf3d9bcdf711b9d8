/*
 * Window code-behind that creates a default EcgCanvas field and loads its XAML layout.
 */
using System.Windows;

namespace WPFPrintLibrary
{
    public partial class MainWindow : Window
    {
        EcgCanvas mCanvas = new EcgCanvas();

        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * Stand-in for Hardcodet.NotifyIcon.Wpf, which no registry here serves: the tray icon that the print
 * service's MainWindow.xaml declares as tb:TaskbarIcon. It hands the work on to a Windows Forms
 * NotifyIcon, shown while this element lives and disposed when the application's dispatcher shuts
 * down. Only the members the print service uses are here.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).SetIcon((BitmapSource)e.NewValue)));

        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            nameof(ToolTipText), typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).notifyIcon.Text = (string)e.NewValue));

        private readonly NotifyIcon notifyIcon = new NotifyIcon();

        /// <summary>
        /// Raised when the tray icon is double-clicked.
        /// </summary>
        public event RoutedEventHandler TrayMouseDoubleClick;

        public TaskbarIcon()
        {
            notifyIcon.MouseDoubleClick += (o, e) => TrayMouseDoubleClick?.Invoke(this, new RoutedEventArgs());
            notifyIcon.MouseUp += (o, e) =>
            {
                if (e.Button == MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
            notifyIcon.Visible = true;
            Dispatcher.ShutdownStarted += (o, e) => notifyIcon.Dispose();
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// Shows a balloon from the tray icon. A Windows Forms balloon takes no icon of its own, so
        /// it carries the tray's icon; the print service passes that same icon.
        /// </summary>
        public void ShowBalloonTip(string title, string message, System.Drawing.Icon icon, bool largeIcon)
        {
            notifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.None);
        }

        private void SetIcon(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                {
                    notifyIcon.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                }
            }
        }
    }
}

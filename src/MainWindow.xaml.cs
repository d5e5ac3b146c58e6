/*
 * Start window: it shows the logo, drags the window on a left-button press, opens hyperlinks with
 * the system's default handler and hands over to the RTU entry window. It is hidden while that
 * window runs, and closing it shuts the whole application down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;

namespace Serial_Wizard
{
    /// <summary>  
    /// logic for MainWindow.xaml  
    /// </summary>  
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var path = "pack://application:,,,/Images/indlogo_en.png";
            logoImage.Source = new BitmapImage(new Uri(path));
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute makes the shell open the URL with its default handler instead of
                // starting it as an executable.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Win32Exception ex)
            {
                // A message is shown only for this error code; other Win32Exception codes show
                // nothing.
                if (unchecked((uint)ex.ErrorCode) == 0x80004005)
                {
                    EnglishMessageBox.Show(this, ex.Message);
                }
            }
            catch (Exception ex)
            {
                EnglishMessageBox.Show(this, ex.Message);
            }
            // Marking the event handled stops the Hyperlink from also trying to navigate.
            e.Handled = true;
        }
        private void LaunchModbusRTUEntryPage_Click(object sender, RoutedEventArgs e)
        {
            EntryWindowPolicy.ShowOnCaller(new RTUEntry(), this);
            // The window is hidden rather than closed, because OnClosed below ends the
            // application.
            Hide();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }
    }
}

using Serial_Wizard.Managers;
using Serial_Wizard.Views.Modbus_RTU_Views;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Serial_Wizard
{
    public partial class RTUEntry : Window
    {
        // Object to hold the current opened windows from the slave
        SlaveRTUWindowTracker slaveRTUWindowTracker = SlaveRTUWindowTracker.Instance;

        // Create a dispatcher timer for periodically counting all the windows from the Slave
        private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public RTUEntry()
        {
            InitializeComponent();
            EntryWindowPolicy.Configure(this);

            dorvimexImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/bmcbutton.png"));

            // Reset before binding so the count starts at zero; the first timer tick then
            // overwrites it with the live number of open device windows.
            slaveRTUWindowTracker.OpenWindowCount = 0;
            slaveCountTextBox.DataContext = slaveRTUWindowTracker;
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(500); // How often to check the number of windows open - 500ms
            dispatcherTimer.Start();

        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            CountSlaveWindows();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Called only from a left-button-down handler, since DragMove requires the primary
            // mouse button to be pressed.
            DragMove();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo(e.Uri.AbsoluteUri)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // This error code is only reported when no default handler exists for the link's
                // scheme; any other Win32Exception is swallowed without a message.
                if (ex.ErrorCode == unchecked((int)0x80004005))
                {
                    // No default app registered for http/https
                    EnglishMessageBox.Show(this, ex.Message);
                }
            }
            catch (Exception ex)
            {
                EnglishMessageBox.Show(this, ex.Message);
            }
            // Marked handled so the Hyperlink does not attempt its own navigation after the shell
            // launch.
            e.Handled = true;
        }

        private void modbusMasterButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one controller workspace may exist at a time; device workspaces have no such
            // check and can be opened repeatedly.
            if (IsWindowOpen<ModbusRTUMasterView>())
            {
                // Exit click function - window is already open
                return;
            }
            
            EntryWindowPolicy.ShowOnCaller(new ModbusRTUMasterView(), this);
            
        }

        private static bool IsWindowOpen<T>() where T : Window
        {
            return Application.Current.Windows.OfType<T>().Any();
        }

        // Count all the open windows from the slave
        private void CountSlaveWindows()
        {
            // Polled from the timer rather than updated by each device window, so the shown count
            // can lag the real number of open windows by up to one interval (500 ms).
            slaveRTUWindowTracker.OpenWindowCount = Application.Current.Windows.OfType<ModbusRTUSlaveView>().Count();
        }


        private void ModbusSlaveButton_Click(object sender, RoutedEventArgs e)
        {
            EntryWindowPolicy.ShowOnCaller(new ModbusRTUSlaveView(), this);
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling here keeps every window open; confirming shuts down the whole
            // application, not just this window.
            if (EnglishMessageBox.Show(this, "Are you sure you want to exit? ALL OPEN WINDOWS WILL BE SHUT DOWN!", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                // No - they do not want to close the application
                e.Cancel = true;
            }
            else
            {
                // Tell the serial threads that we are shutting down and don't want new requests to queue behind a dead process.
                ModbusRTUMaster.CancelSerialThreadRequest = true;
                // Both flags are set before Shutdown so serial threads can see the request while
                // the application is closing.
                ModbusRTUSlave.CancelSerialThreadRequest = true;
                // Yes, close the program
                Application.Current.Shutdown();
            }
        }
    }
}

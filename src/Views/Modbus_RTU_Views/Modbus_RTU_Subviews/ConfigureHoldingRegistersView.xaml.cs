/*
 * Collects a holding register start address and register count, checks them, and reports them
 * through configureHoldingRegistersEvent. The two text boxes are tied together by
 * ConfigurationRange.Wire, filtered per keystroke by ConfigurationRange.Preview and checked by
 * ConfigurationRange.Validate at the start of OkButton_Click. A successful OK clears error
 * borders, confirms counts above 500, parses both values, raises the event and hides; Cancel and
 * closing only hide, leaving the instance alive.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ConfigureHoldingRegistersView.xaml
    /// </summary>
    public partial class ConfigureHoldingRegistersView : Window
    {
        public delegate void ConfigureHoldingRegistersEventHandler(object sender, ConfigureHoldingRegistersEventArgs e);

        /// <summary>
        /// Subscribers run synchronously inside OkButton_Click before the window hides; with none
        /// attached the click still hides the window.
        /// </summary>
        public event ConfigureHoldingRegistersEventHandler? configureHoldingRegistersEvent;
        public ConfigureHoldingRegistersView()
        {
            InitializeComponent();
            ConfigurationRange.Wire(RegisterStartAddressTextBox, registerCountTextBox);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel stops the window from being destroyed, so the owner can show it
            // again; Window_Closing_1 below does the same.
            e.Cancel = true;
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void RegisterStartAddressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // count: false marks this as the start address box for the shared Preview, while the
            // count box handler passes true.
            ConfigurationRange.Preview(sender, e, count: false);
        }

        private bool IsMatch(string input)
        {
            // Matches exactly one ASCII digit: "3" is true, "30" is false.
            return Regex.IsMatch(input, "^[0-9]$");
        }

        private void registerCountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Validate(RegisterStartAddressTextBox, registerCountTextBox)) return;

            var status = false;
            // Each empty box gets the WorkspaceDanger brush and thickness 2; status is only
            // checked after both, so both errors show together.
            if (registerCountTextBox.Text == "")
            {
                registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                registerCountTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            }
            if (RegisterStartAddressTextBox.Text == "")
            {
                RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            }

            if (status == true) return;

            // Both boxes are filled by this point, so every border returns to WorkspaceLine at
            // thickness 1.
            registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            registerCountTextBox.BorderThickness = new System.Windows.Thickness(1);

            // Parsing comes after the empty check because int.Parse throws on empty text.
            var registerCount = int.Parse(registerCountTextBox.Text);
            // 500 registers pass silently; 501 triggers the warning, and No returns with no event
            // raised and the window still shown.
            if (registerCount > 500)
            {
                if (WorkspaceMessageBox.Show(this, "The number of holding registers exceeds 500. Depending on your system's performance, this process may take some time and the software might freeze for a while. Insufficient memory could cause your system to crash. Do you wish to continue?", "Warning !!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }
            var registerStartAddress = int.Parse(RegisterStartAddressTextBox.Text);
            configureHoldingRegistersEvent?.Invoke(this, new ConfigureHoldingRegistersEventArgs(registerCount, registerStartAddress));
            Hide();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }

    /// <summary>
    /// Derives from EventArgs and exposes settable properties; the constructor takes the count
    /// first and the start address second, as OkButton_Click passes them.
    /// </summary>
    public class ConfigureHoldingRegistersEventArgs : EventArgs
    {
        public int RegisterCount { get; set; }
        public int RegisterStartAddress { get; set; }
        public ConfigureHoldingRegistersEventArgs(int registerCount, int registerStartAddress)
        {
            RegisterCount = registerCount;
            RegisterStartAddress = registerStartAddress;
        }
    }
}

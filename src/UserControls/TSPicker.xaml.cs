/*
 * A millisecond entry box with up and down buttons. The buttons step the value to the next
 * multiple of 100 within 100 to 20000, and put 500 into an empty box. Typing is filtered one
 * keystroke at a time so the text stays a number no greater than 20000, and spaces are blocked.
 * Losing focus raises values below 100 to 100. Turning AllowAdjustment off disables the text box
 * and makes both buttons do nothing.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Serial_Wizard.UserControls
{
    /// <summary>
    /// Interaction logic for TSPicker.xaml
    /// </summary>
    public partial class TSPicker : UserControl
    {
        private bool allowAdjustment;
        public TSPicker()
        {
            InitializeComponent();
            // Set through the property so the text box's enabled state matches from the start;
            // msTextInput exists only after InitializeComponent.
            this.AllowAdjustment = true;
        }

        public bool AllowAdjustment
        {
            get { return allowAdjustment; }
            set
            {
                allowAdjustment = value;
                if(allowAdjustment)
                {
                    this.msTextInput.IsEnabled = true;
                }
                else
                {
                    this.msTextInput.IsEnabled = false;
                }
                
            }
        }

        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            if(!AllowAdjustment)
                return;
            if (!(sender is Button)) return;
            if (this.msTextInput.Text == "")
            {
                this.msTextInput.Text = "500";
                return;
            }
            int val;
            if(int.TryParse(this.msTextInput.Text, out val))
            {
                // Values at or above 20000 are clamped to 20000. Text that fails to parse is left
                // unchanged.
                if(val >= 20000)
                {
                    this.msTextInput.Text = "20000";
                    return;
                }
                // Steps to the next multiple of 100: 500 becomes 600, 450 becomes 500 and 19950
                // becomes 20000, so the result never exceeds 20000.
                if (val % 100 == 0)
                {
                    val += 100;
                }
                else
                {
                    val += (100 - (val % 100));
                }
                this.msTextInput.Text = val.ToString();
            }
        }

        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            if (!AllowAdjustment)
                return;
            if (!(sender is Button)) return;
            if (this.msTextInput.Text == "")
            {
                this.msTextInput.Text = "500";
                return;
            }
            int val;
            if (int.TryParse(this.msTextInput.Text, out val))
            {
                // Values at or below 100 go to 100, so the down button never goes lower.
                if (val <= 100)
                {
                    this.msTextInput.Text = "100";
                    return;
                }
                // Steps to the previous multiple of 100: 600 becomes 500, 450 becomes 400 and 150
                // becomes 100.
                if (val % 100 == 0)
                {
                    val -= 100;
                }
                else
                {
                    val -= (val % 100);
                }
                this.msTextInput.Text = val.ToString();
            }
        }

        private void msTextInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox? textbox = sender as TextBox;
            if (textbox == null)
                return;

            int val;
            // Tests the text as it would read after the keystroke replaces the selection at the
            // caret. A keystroke that would make the text non-numeric or push it past 20000 is
            // rejected, and a leading '-' never parses on its own.
            if(!int.TryParse(textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, e.Text), out val))
            {
                e.Handled = true;
                return;
            }
            if(val > 20000)
            {
                e.Handled = true;
                return;
            }
            // Even when the resulting text parses, only a single digit character is accepted, so
            // "+" typed before "5" is rejected although "+5" would parse.
            e.Handled = !IsMatch(e.Text);
        }

        private bool IsMatch(string input)
        {
            // Only allow numeric characters (0-9)
            return Regex.IsMatch(input, "^[0-9]$");
        }

        private void msTextInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox)) return;
            // Spaces are refused at key level in addition to the text filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void msTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox? textbox = sender as TextBox;
            if (textbox == null)
                return;
            int val;
            // Unparseable text, such as an empty box, is left as it is when focus leaves. No upper
            // bound is applied here; typing already keeps the value at 20000 or less.
            if(!int.TryParse(textbox.Text, out val))
            {
                e.Handled = true;
                return;
            }
            // Example: "50" and "0" both become "100".
            if(val < 100)
            {
                textbox.Text = "100";
                return;
            }
        }
    }
}

/*
 * Shows one 16-bit register from a `UshortRegisterDataHolder` through a decimal box and a hex box
 * bound to it via `DataContext`. Both boxes become read-only when the register is marked as part
 * of a float or the view belongs to a slave window, and they follow later `IsFloat` changes
 * through the holder's event. The preview handlers work out the text that a keystroke would
 * produce and block the keystroke unless that text stays a number from 0 to 65535 in the box's
 * base. Spaces are blocked separately.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Serial_Wizard.DataClasses;
using NumberStyles = System.Globalization.NumberStyles;

namespace Serial_Wizard.UserControls;

/// Interaktionslogik für HoldingRegisterItemView.xaml
public partial class HoldingRegisterItemView : UserControl
{
    public UshortRegisterDataHolder data;
    public readonly bool isSlaveWindow;
    public enum RegisterType
    {
        HoldingRegister,
        InputRegister
    };

    public HoldingRegisterItemView(UshortRegisterDataHolder data, bool isSlaveWindow, RegisterType registerType)
    {
        InitializeComponent();
        this.data = data;
        DataContext = data;
        data.IsFloatValueChangedEvent += Data_IsFloatValueChangedEvent;
        this.isSlaveWindow = isSlaveWindow;
        // Runs the handler once with the current `IsFloat`, so the initial read-only state and the
        // reservation note match the data.
        Data_IsFloatValueChangedEvent(data, data.IsFloat);
    }

    private void Data_IsFloatValueChangedEvent(object? sender, bool Isfloat)
    {
        // A slave window never allows edits; otherwise edits are blocked only while the register
        // holds part of a float.
        decValueTextBox.IsReadOnly = hexValueTextBox.IsReadOnly = Isfloat || isSlaveWindow;
        reservationText.Visibility = Isfloat ? Visibility.Visible : Visibility.Collapsed;
    }

    private void decValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!(sender is TextBox))
        {
            return;
        }

        // Space is blocked here because WPF does not deliver it through `PreviewTextInput`.
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    private void decValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox t)
        {
            return;
        }

        // Builds the text the keystroke would produce by replacing the selection with the typed
        // text. With "12" fully selected, typing "7" gives "7".
        if (!int.TryParse(t.Text.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, e.Text), out int val))
        {
            e.Handled = true;
            return;
        }
        else
        {
            if (val > 65535)
            {
                e.Handled = true;
                return;
            }
        }

        // `int.TryParse` accepts a leading sign such as "-5", so the typed characters are also
        // checked to be digits only.
        e.Handled = !IsMatch(e.Text);
    }

    private bool IsMatch(string input)
    {
        return Regex.IsMatch(input, @"^[0-9]*$");
    }

    private bool IsMatchHex(string input)
    {
        return Regex.IsMatch(input, @"^[0-9A-Fa-f]*$");
    }

    private void hexValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!(sender is TextBox))
        {
            return;
        }

        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    private void hexValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {

        if (sender is not TextBox t)
        {
            return;
        }

        // Same replacement as in the decimal box; deleting down to empty text is not possible by
        // typing here.
        string text = (t.Text.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, e.Text));

        if (text.Length == 0)
        {
            e.Handled = true;
            return;
        }

        int val = 0;
        bool res = true;
        try
        {
            // Parses the resulting text as hex. Overflow past int throws and is rejected, and a
            // negative result (eight digits with the top bit set) or one above 0xFFFF is rejected
            // below.
            res = int.TryParse(int.Parse(text, NumberStyles.HexNumber).ToString(), out val);
        }
        catch (Exception)
        {
            res = false;
        }
        if (!res)
        {
            e.Handled = true;
            return;
        }
        else
        {
            // "FFFF" gives 65535 and is allowed; "10000" gives 65536 and is blocked.
            if (val is < 0 or > 65535)
            {
                e.Handled = true;
                return;
            }
        }

        // Limits the typed characters to hex digits, which also blocks signs and "0x".
        e.Handled = !IsMatchHex(e.Text);
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Serial_Wizard;

/// <summary>
/// Gives the number boxes of the single-request dialogs their rules. The dialogs name their boxes
/// alike, so each is found by its name.
/// </summary>
internal static class RequestFields
{
    internal static void Configure(Window window, int maximum = 1)
    {
        var address = (TextBox)window.FindName("startAddressDecTextBox");
        var count = window.FindName("countTextBox") as TextBox;
        var value = window.FindName("valueDecTextBox") as TextBox;
        var error = (TextBlock)window.FindName("inputErrorText");
        var fields = new List<TextBox>();

        void Rule(TextBox? field, string name, int minimum, int limit)
        {
            if (field is null) return;
            // A binding in use cannot be changed, so it is recreated with the rule added.
            var old = BindingOperations.GetBinding(field, TextBox.TextProperty);
            var binding = new Binding(old.Path.Path) { UpdateSourceTrigger = old.UpdateSourceTrigger, NotifyOnValidationError = true };
            binding.ValidationRules.Add(new RequestNumberRule(name, minimum, limit));
            field.SetBinding(TextBox.TextProperty, binding);
            field.PreviewTextInput += (_, e) => ConfigurationRange.Preview(field, e, count: field == count);
            // Space raises no text input, so it is stopped on key-down.
            field.PreviewKeyDown += (_, e) => { if (e.Key == Key.Space) e.Handled = true; };
            fields.Add(field);
        }

        Rule(address, "a start address", 0, 65535);
        Rule(count, "a count", 1, maximum);
        Rule(value, "a value", 0, 65535);
        // The coil dialog has no second number box, so its address box takes both paste rules;
        // the stricter one decides.
        ConfigurationRange.Wire(address, count ?? value ?? address);
        Validation.AddErrorHandler(window, (_, _) =>
        {
            var message = fields.Where(Validation.GetHasError).Select(field => Validation.GetErrors(field)[0].ErrorContent as string).FirstOrDefault();
            error.Text = message ?? "";
            error.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
        });

        // The read dialogs leave their hex address box unbound; it shows the start address as the
        // write dialogs do.
        var hex = (TextBox)window.FindName("addressHexTextBox");
        if (BindingOperations.GetBinding(hex, TextBox.TextProperty) is null)
        {
            hex.IsReadOnly = true;
            hex.SetBinding(TextBox.TextProperty, new Binding(BindingOperations.GetBinding(address, TextBox.TextProperty).Path.Path) { Mode = BindingMode.OneWay, StringFormat = "0x{0:X4}" });
        }
    }
}

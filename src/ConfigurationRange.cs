/*
 * Checks request input in the workspace windows before anything is sent or queued, and limits what
 * can be typed or pasted into address and count boxes. Commit gathers every editable text box in a
 * window and reports the first one with a binding or float input error. Request, Sequence and
 * Words check address ranges and register values. Wire and Preview filter keystrokes and pastes
 * through Allowed, and Validate marks the two range boxes together. A failing check shows a
 * message box on the owner window and returns false.
 */
using Serial_Wizard.UserControls;
using Serial_Wizard.DataClasses;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Serial_Wizard;

internal static class ConfigurationRange
{
    internal static bool Commit(Window owner)
    {
        var fields = new List<TextBox>();

        // Walks depth-first, so fields are collected in visual tree order and the first invalid
        // field is the earliest one in that order.
        void Visit(DependencyObject parent)
        {
            if (parent is TextBox { IsReadOnly: false } field) fields.Add(field);
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++) Visit(VisualTreeHelper.GetChild(parent, index));
        }

        Visit(owner);
        var invalid = fields.FirstOrDefault(Invalid);
        if (invalid is null)
        {
            // LostFocus is asynchronous. A click can invoke this workflow before that queued binding update runs.
            foreach (var field in fields)
            {
                field.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                if (Invalid(field)) { invalid = field; break; }
            }
        }
        if (invalid is null) return true;
        // This text is used only when the field is not bound to a register holder. A
        // RequestNumberRule error is reused with a suffix, and any other error falls back to the
        // generic message.
        var firstError = Validation.GetErrors(invalid)
            .FirstOrDefault(static error => error.RuleInError is RequestNumberRule)?.ErrorContent as string;
        bool Invalid(TextBox field) => Validation.GetHasError(field) || field is FloatValueTextBox { HasInputError: true };
        // D4 pads the register number, so register 7 reads as 0007.
        var message = invalid.DataContext is UshortRegisterDataHolder register
            ? $"Register {register.RegisterNumber:D4} (address {register.DataAddress}): enter a decimal value from 0 to 65535 or hexadecimal 0000 to FFFF. The request was not sent or queued."
            : firstError is { } queued ? queued + " The request was not sent or queued." : "One or more values are invalid. Enter values within the allowed range, then try again.";
        WorkspaceMessageBox.Show(owner, message, "Request values");
        // Focusing the field and selecting its whole text lets the user retype the value at once.
        invalid.Focus();
        invalid.SelectAll();
        return false;
    }

    internal static bool Request(Window owner, int address, int count, int maximum)
    {
        // The cast to long and the 65536 bound let a range end exactly at 65535. Address 65530
        // with count 6 passes; count 7 gives 65537 and fails.
        if (address is >= 0 and <= 65535 && count >= 1 && count <= maximum && (long)address + count <= 65536) return true;
        WorkspaceMessageBox.Show(owner, $"Use an address from 0 to 65535 and a count from 1 to {maximum}. The range must end at or before address 65535.", "Request range");
        return false;
    }

    internal static bool Sequence(Window owner, IEnumerable<int> addresses, int maximum)
    {
        var items = addresses.ToArray();
        if (items.Length > 0)
        {
            // The first address and the item count are checked as one range, and Request shows its
            // own message if that fails.
            if (!Request(owner, items[0], items.Length, maximum)) return false;
            // Addresses must be consecutive and in the given order, so 10, 11, 12 passes while 10,
            // 11, 13 or 12, 11, 10 fails. An empty list reaches the message below.
            if (items.SequenceEqual(Enumerable.Range(items[0], items.Length))) return true;
        }
        WorkspaceMessageBox.Show(owner, $"Choose between 1 and {maximum} registers or coils with consecutive addresses before sending or adding to the queue.", "Request range");
        return false;
    }

    internal static bool Words(Window owner, IEnumerable<HoldingRegisterItemView> registers)
    {
        // An empty collection passes, because All is true when there are no items.
        if (registers.All(item => { var value = item.data.RegisterValue; return value is >= 0 and <= 65535; })) return true;
        WorkspaceMessageBox.Show(owner, "Use register values from 0 to 65535 before sending or adding to the queue.", "Request values");
        return false;
    }

    internal static void Wire(TextBox address, TextBox count)
    {
        // The count allows 65536 so that a single range can cover every address starting from 0.
        DataObject.AddPastingHandler(address, (_, e) => Paste(address, e, 65535));
        DataObject.AddPastingHandler(count, (_, e) => Paste(count, e, 65536));
    }

    internal static void Preview(object sender, TextCompositionEventArgs e, bool count)
    {
        if (sender is TextBox field) e.Handled = !Allowed(field, e.Text, count ? 65536 : 65535);
    }

    private static bool Allowed(TextBox field, string? inserted, int maximum)
    {
        // Builds the text as it would read after the edit, replacing any selection. With 655 typed
        // and the caret at the end, inserting 36 gives 65536. That is refused for an address
        // (maximum 65535) but accepted for a count.
        var value = field.Text.Remove(field.SelectionStart, field.SelectionLength).Insert(field.SelectionStart, inserted);
        // An empty result is allowed so that a field can be cleared. NumberStyles.None rejects
        // signs and spaces.
        return value.Length <= 5 && value.All(char.IsAsciiDigit) && (value.Length == 0 || int.TryParse(value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var number) && number <= maximum);
    }

    private static void Paste(TextBox field, DataObjectPastingEventArgs e, int maximum)
    {
        // A paste that is not Unicode text, or that would produce a value Allowed refuses, is
        // cancelled as a whole.
        if (e.DataObject.GetData(DataFormats.UnicodeText) is not string pasted || !Allowed(field, pasted, maximum)) e.CancelCommand();
    }

    internal static bool Validate(TextBox address, TextBox count)
    {
        var valid = RtuProtocol.TryRange(address.Text, count.Text, out var _, out _);
        // Both boxes get the same style, since the error may come from either value or from how
        // the two combine.
        foreach (var field in new[] { address, count })
        {
            field.BorderBrush = (Brush)field.FindResource(valid ? "WorkspaceLine" : "WorkspaceDanger");
            field.BorderThickness = new(valid ? 1 : 2);
            field.ToolTip = valid ? null : "Enter an address from 0 to 65535 and a positive count. The range must end at or before address 65535.";
        }
        return valid;
    }
}

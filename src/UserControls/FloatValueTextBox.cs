/*
 * Edits a float `Value` as text and keeps the two in sync in both directions. Typed text is parsed
 * with the invariant culture; valid text is pushed into `Value`, while invalid text sets
 * `HasInputError` and leaves `Value` unchanged. Every change to `Value`, whether from a binding, a
 * step or a key, rewrites the text through `DisplayValue`. Two flags break the resulting loop:
 * `updatingText` stops `OnTextChanged` from reparsing text the control wrote itself, and
 * `acceptingEdit` stops `DisplayValue` from reformatting text the user is still typing. The
 * Up/Down keys, the mouse wheel and the template's repeat buttons step the value by one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Serial_Wizard.UserControls;

public class FloatValueTextBox : TextBox
{
    /// <summary>
    /// Binds two-way by default; every change of `Value` calls `DisplayValue` so the text follows
    /// it.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value), typeof(float), typeof(FloatValueTextBox),
            new FrameworkPropertyMetadata(0f, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((FloatValueTextBox)d).DisplayValue()));

    public float Value
    {
        get => (float)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly DependencyProperty ShowSpinButtonProperty =
        DependencyProperty.Register(nameof(ShowSpinButton), typeof(bool), typeof(FloatValueTextBox), new PropertyMetadata(true));

    public bool ShowSpinButton
    {
        get => (bool)GetValue(ShowSpinButtonProperty);
        set => SetValue(ShowSpinButtonProperty, value);
    }

    /// <summary>
    /// The key is private, so only this class can set `HasInputError`; outside code can only read
    /// it.
    /// </summary>
    private static readonly DependencyPropertyKey HasInputErrorPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(HasInputError), typeof(bool), typeof(FloatValueTextBox), new PropertyMetadata(false));

    public static readonly DependencyProperty HasInputErrorProperty =
        HasInputErrorPropertyKey.DependencyProperty;

    public bool HasInputError => (bool)GetValue(HasInputErrorProperty);

    private bool updatingText;
    private bool acceptingEdit;
    private RepeatButton? upButton, downButton;

    /// <summary>
    /// The default value 0 raises no change callback, so the initial text is written here;
    /// unfocused, it shows "0.0000".
    /// </summary>
    public FloatValueTextBox()
    {
        DisplayValue();
    }

    public override void OnApplyTemplate()
    {
        // Unhooks the buttons of the previous template so that reapplying a template does not
        // stack `Click` handlers.
        if (upButton != null)
        {
            upButton.Click -= Increase;
        }

        if (downButton != null)
        {
            downButton.Click -= Decrease;
        }

        base.OnApplyTemplate();

        upButton = GetTemplateChild("upbutton") as RepeatButton;
        downButton = GetTemplateChild("downbutton") as RepeatButton;

        if (upButton != null)
        {
            upButton.Click += Increase;
        }

        if (downButton != null)
        {
            downButton.Click += Decrease;
        }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);

        // Skips text written by `DisplayValue` and text in a read-only box, so neither can change
        // `Value`.
        if (updatingText || IsReadOnly)
        {
            return;
        }

        if (TryRead(Text, out float value))
        {
            SetValue(HasInputErrorPropertyKey, false);
            // `acceptingEdit` keeps the `Value` callback from reformatting partial input; typing
            // "1." would otherwise become "1.0000" mid-edit.
            acceptingEdit = true;
            try { SetCurrentValue(ValueProperty, value); }
            finally { acceptingEdit = false; }
        }
        else
        {
            SetValue(HasInputErrorPropertyKey, true);
        }
    }

    /// <summary>
    /// Parses with `NumberStyles.Float` and the invariant culture: "1e3" gives 1000, while "1,5"
    /// fails. A number that is too large, such as "1e40", parses to infinity and is then rejected,
    /// because it is not spelled out.
    /// </summary>
    internal static bool TryRead(string? text, out float value)
    {
        if (!float.TryParse(
                text,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out value))
        {
            return false;
        }

        // Non-finite values are accepted only when spelled out explicitly.
        return float.IsFinite(value) || text!.Trim() is "NaN" or "Infinity" or "+Infinity" or "-Infinity";
    }

    private void DisplayValue()
    {
        if (acceptingEdit)
        {
            return;
        }

        updatingText = true;
        try
        {
            // While editing, show the full round-trip value; otherwise four decimals,
            // unless the magnitude is too large or too small to be shown that way.
            float magnitude = MathF.Abs(Value);
            // 1234.5 unfocused shows "1234.5000"; 2e9 and 0.00005 use G9 so they are not shown as
            // a huge fixed string or as "0.0000". Zero itself stays F4.
            string format = (IsKeyboardFocusWithin && !IsReadOnly) || magnitude >= 1e9f || (magnitude > 0f && magnitude < 1e-4f)
                ? "G9" : "F4";

            SetCurrentValue(TextProperty, Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
            // The text now matches `Value`, so any earlier input error no longer applies.
            SetValue(HasInputErrorPropertyKey, false);
        }
        finally
        {
            updatingText = false;
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (!IsReadOnly && IsEnabled)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    Step(e.Key == Key.Up ? 1 : -1);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    // Throws away invalid or partly typed text by rewriting it from the current
                    // `Value`.
                    DisplayValue();
                    SelectAll();
                    e.Handled = true;
                    break;

                case Key.Enter:
                    // With invalid text, Enter keeps the text so it can be corrected; the key is
                    // marked handled either way.
                    if (!HasInputError)
                    {
                        DisplayValue();
                        SelectAll();
                    }

                    e.Handled = true;
                    break;
            }
        }

        base.OnPreviewKeyDown(e);
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        // Keeps the full-precision editing format while focus is still inside the control's
        // template.
        if (!IsKeyboardFocusWithin)
        {
            DisplayValue();
        }
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // Switches to the full G9 text on focus, so editing starts from the exact value.
        DisplayValue();
        SelectAll();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        if (!IsReadOnly && IsEnabled && e.Delta != 0)
        {
            // Each wheel event steps once, whatever its size; a delta of 240 still gives +1.
            Step(Math.Sign(e.Delta));
            e.Handled = true;
        }

        base.OnMouseWheel(e);
    }

    private void Increase(object sender, RoutedEventArgs e) => Step(1);
    private void Decrease(object sender, RoutedEventArgs e) => Step(-1);

    private void Step(int direction)
    {
        // Refuses to step from invalid text or from a NaN or infinite `Value`, and in a read-only
        // or disabled box.
        if (IsReadOnly || !IsEnabled || HasInputError || !float.IsFinite(Value))
        {
            return;
        }

        float next = Value + direction;
        if (!float.IsFinite(next))
        {
            return;
        }

        SetCurrentValue(ValueProperty, next);
        // At large magnitudes adding one can leave the float unchanged (2e8 + 1 rounds back to
        // 2e8). The property callback then does not fire, so the text is refreshed here.
        DisplayValue();
    }
}

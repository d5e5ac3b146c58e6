/*
 * Holds a monitor font size that steps through five fixed sizes and works out the column widths
 * for the timestamp and direction columns. The widths come from measuring sample strings in
 * Consolas at the current size and DPI. Each size or DPI change raises `PropertyChanged` with a
 * null name, which tells bindings that every property may have changed.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Serial_Wizard.UserControls;

public sealed class MonitorTextScale : INotifyPropertyChanged
{
    /// <summary>
    /// `index` selects from this table, so the size starts at 12 and goes no higher than 20.
    /// </summary>
    private static readonly double[] Sizes = [12, 14, 16, 18, 20];
    private int index;
    private double pixelsPerDip = 1;

    public event PropertyChangedEventHandler? PropertyChanged;
    public double FontSize => Sizes[index];
    public bool CanDecrease => index > 0;
    public bool CanIncrease => index < Sizes.Length - 1;
    public GridLength TimestampWidth => Width("00:00:00.000", FontWeights.Normal);
    public GridLength DirectionWidth => Width("! Problem", FontWeights.SemiBold);

    public void UpdateDpi(double value)
    {
        // Rejects zero, negative, NaN and infinite scale factors before they reach
        // `FormattedText`.
        if (!double.IsFinite(value) || value <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value));
        }

        pixelsPerDip = value;
        Changed();
    }

    public void Increase() { if (CanIncrease) { index++; Changed(); } }
    public void Decrease() { if (CanDecrease) { index--; Changed(); } }
    /// <summary>
    /// Rounds the measured width up and adds 12 units of padding; a measured 95.3 gives 108.
    /// </summary>
    private GridLength Width(string text, FontWeight weight) =>
        new(Math.Ceiling(new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(new FontFamily("Consolas"), FontStyles.Normal, weight, FontStretches.Normal),
            FontSize, Brushes.Black, pixelsPerDip).WidthIncludingTrailingWhitespace) + 12);

    private void Changed() => PropertyChanged?.Invoke(this, new(null));
}

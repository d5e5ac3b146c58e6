using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Serial_Wizard.UserControls;

/// <summary>
/// Shows a register value as four hex digits and reads back one typed in hex, e.g. 255 and "00FF".
/// </summary>
public sealed class HexWordConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        ((int)value).ToString("X4", CultureInfo.InvariantCulture);

    // Text that is not hex gives no value, which the binding shows as a conversion error, leaving
    // the register as it was.
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        int.TryParse(value as string, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var word) ? word : DependencyProperty.UnsetValue;
}

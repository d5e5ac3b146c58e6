using System.Globalization;
using System.Windows.Data;

namespace Serial_Wizard.UserControls;

/// <summary>
/// Shows a register value as four hex digits and reads back one typed in hex, e.g. 255 and "00FF".
/// </summary>
public sealed class HexWordConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        ((int)value).ToString("X4", CultureInfo.InvariantCulture);

    // Text that is not hex throws, which the binding shows as a validation error, leaving the
    // register as it was.
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        int.Parse((string)value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
}

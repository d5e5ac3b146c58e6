using System.Globalization;
using System.Windows.Controls;

namespace Serial_Wizard;

/// <summary>
/// Checks the raw text of a request number box, so that an empty box gets this message and not a
/// conversion error.
/// </summary>
internal sealed class RequestNumberRule(string field, int minimum, int maximum) : ValidationRule(ValidationStep.RawProposedValue, false)
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo) =>
        int.TryParse(value as string, NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number >= minimum && number <= maximum
            ? ValidationResult.ValidResult
            : new ValidationResult(false, $"Enter {field} from {minimum} to {maximum}.");
}

using System;

namespace Serial_Wizard;

public static class SerialPortPresentation
{
    /// <summary>
    /// Selects one exact port token instead of treating names as prefixes
    /// (COM1 would otherwise match COM10-COM19 descriptions).
    /// </summary>
    public static bool CaptionMatchesPort(string? caption, string portName) =>
        !string.IsNullOrWhiteSpace(portName) &&
        caption?.IndexOf($"({portName})", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>Identify Classic/LE Bluetooth SPP ports from structured PnP metadata, with label fallback for OEM drivers.</summary>
    public static bool IsBluetooth(string? pnpDeviceId, string? caption) =>
        HasDevicePrefix(pnpDeviceId, @"BTHENUM\") ||
        HasDevicePrefix(pnpDeviceId, @"BTHMODEM\") ||
        HasDevicePrefix(pnpDeviceId, @"BTHLEDEVICE\") ||
        caption?.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>Keep the exact COM selector stable and display only the useful product description.</summary>
    public static string GetPortLabel(string portName, string? portDescription)
    {
        // A null description yields an empty label, so the method falls back to the bare port
        // name.
        var label = portDescription?.Trim() ?? string.Empty;
        var prefix = $"{portName} - ";
        if (label.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            label = label[prefix.Length..];

        // Removes the "(COMx)" token that device captions embed, e.g. "USB Serial (COM3)" becomes
        // "USB Serial".
        label = label.Replace($"({portName})", string.Empty, StringComparison.OrdinalIgnoreCase).Trim();
        // A description that reduces to nothing or only repeats the port name shows just the name,
        // avoiding "COM3 · COM3".
        return label.Length is 0 || label.Equals(portName, StringComparison.OrdinalIgnoreCase) ||
               label.Equals($"{portName} -", StringComparison.OrdinalIgnoreCase)
            ? portName
            : $"{portName} · {label}";
    }

    /// <summary>
    /// Matching is case-insensitive and a null id is treated as no match.
    /// </summary>
    private static bool HasDevicePrefix(string? deviceId, string prefix) =>
        deviceId?.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) == true;
}

/*
 * Checks the helpers behind the port list and the monitor: matching a caption to its port,
 * shortening a port label, recognizing Bluetooth ports and wrapping monitor lines.
 */
using Serial_Wizard.UserControls;

namespace Serial_Wizard.Tests;

/// <summary>
/// What the port list and the communication monitor show.
/// </summary>
public class PresentationTests
{
    /// <summary>
    /// COM10 must not match COM1, so a prefix match is not enough; a null caption matches no port.
    /// </summary>
    [Theory]
    [InlineData("USB Serial Port (COM1)", "COM1", true)]
    [InlineData("USB Serial Port (COM10)", "COM1", false)]
    [InlineData(null, "COM1", false)]
    public void CaptionMatchesExactlyItsPort(string? caption, string port, bool matches)
    {
        Assert.Equal(matches, SerialPortPresentation.CaptionMatchesPort(caption, port));
    }

    /// <summary>
    /// Both the leading "COM3 - " and the trailing "(COM3)" are dropped and the rest joined after a
    /// middle dot; a bare name or null leaves just the port name.
    /// </summary>
    [Theory]
    [InlineData("COM3 - USB Serial Port (COM3)", "COM3 · USB Serial Port")]
    [InlineData("COM3", "COM3")]
    [InlineData(null, "COM3")]
    public void PortLabelDropsWhatRepeatsThePortName(string? description, string label)
    {
        Assert.Equal(label, SerialPortPresentation.GetPortLabel("COM3", description));
    }

    /// <summary>
    /// Either the device ID or the caption can mark a port as Bluetooth; a USB ID with a plain
    /// caption marks nothing.
    /// </summary>
    [Theory]
    [InlineData(@"BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}", "Standard Serial over Bluetooth link (COM5)", true)]
    [InlineData(@"USB\VID_0403&PID_6001", "Bluetooth Serial Adapter (COM6)", true)]
    [InlineData(@"USB\VID_0403&PID_6001", "USB Serial Port (COM7)", false)]
    public void BluetoothPortIsKnownByDeviceOrCaption(string pnp, string caption, bool bluetooth)
    {
        Assert.Equal(bluetooth, SerialPortPresentation.IsBluetooth(pnp, caption));
    }

    /// <summary>
    /// String length is the width measure, so widths count characters; "Sent =&gt; 01" is exactly
    /// 10, so the first break comes at the next space, while "ABCDE", having no spaces, is cut
    /// every 2 characters.
    /// </summary>
    [Theory]
    [InlineData("Sent => 01 03 00 6B", 10, "Sent => 01|03 00 6B")]
    // A hex byte is never split, even where it is wider than the line.
    [InlineData("AB CD", 1, "AB|CD")]
    [InlineData("ABCDE", 2, "AB|CD|E")]
    [InlineData("", 5, "")]
    public void MonitorLineWrapsAtSpacesAndKeepsHexBytesWhole(string text, double width, string lines)
    {
        Assert.Equal(lines, string.Join("|", MonitorLineWrapper.Wrap(text, width, value => value.Length)));
    }
}

using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows;
using Serial_Wizard.Managers;

namespace Serial_Wizard;

/// <summary>
/// Shared non-blocking serial helpers.
/// </summary>
internal static class SerialIo
{
    internal const int PollMilliseconds = 10;

    // 3.5 character times for the configured frame format, at least 40 ms for USB-serial adapters.
    internal static int HostIdleMilliseconds(SerialPort port)
    {
        // Maps the StopBits enum to a bit count; any other value, including None, counts as one
        // stop bit.
        var stopBits = port.StopBits == StopBits.Two ? 2.0 : port.StopBits == StopBits.OnePointFive ? 1.5 : 1.0;
        // Start bit plus data bits plus an optional parity bit plus stop bits, e.g. 8N1 gives 10
        // bits.
        var bitsPerCharacter = 1 + port.DataBits + (port.Parity == Parity.None ? 0 : 1) + stopBits;
        // At 9600 baud with 8N1 this is 3500*10/9600, about 3.6 ms, so the 40 ms floor applies;
        // only near 875 baud or below does the character time exceed it.
        return (int)Math.Ceiling(Math.Max(40.0, 3500.0 * bitsPerCharacter / port.BaudRate));
    }

    // Copy exactly the bytes read here.
    internal static byte[] ReadAvailable(SerialPort port)
    {
        // Caps a single read at 4096 bytes; anything beyond that is left for the next poll.
        var count = Math.Min(port.BytesToRead, 4096);
        if (count == 0)
            return [];

        var buffer = new byte[count];
        // Read may return fewer bytes than requested, so only the filled prefix is returned.
        var length = port.Read(buffer, 0, buffer.Length);
        return buffer.AsSpan(0, length).ToArray();
    }

    internal static void OnUi(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Skips the action silently when there is no application or it is shutting down, so
        // callers cannot rely on it running.
        if (dispatcher is null || dispatcher.HasShutdownStarted)
            return;

        try
        {
            // Serial callbacks also touch the controls still owned by the window being closed.
            // Revalidate immediately before the mutation so cached dispatchers cannot touch disposed views.
            dispatcher.Invoke(() =>
            {
                if (!dispatcher.HasShutdownStarted)
                    action();
            });
        }
        catch (OperationCanceledException) when (dispatcher.HasShutdownStarted)
        {
            // Window closure can cancel an instance already captured by an in-flight serial read.
        }
    }

    internal static void Log(bool slave, string text, bool problem = false) => OnUi(() =>
    {
        ObservableCollection<MonitorMessageFormatter> messages = slave ? MonitorMessagesManagerSlavePage.Instance.Messages : MonitorMessagesManagerMasterPage.Instance.Messages;
        messages.Add(new MonitorMessageFormatter(text, problem ? MonitorMessagesManagerMasterPage.MessageType.Error : MonitorMessagesManagerMasterPage.MessageType.Info));
        // Keeps each monitor list to at most 500 entries by dropping the oldest.
        while (messages.Count > 500)
            messages.RemoveAt(0);
    });

    internal static string ExceptionName(byte code) => code switch
    {
        1 => "Illegal Function",
        2 => "Illegal Data Address",
        3 => "Illegal Data Value",
        4 => "Server Device Failure",
        5 => "Acknowledge",
        6 => "Slave Device Busy",
        8 => "Memory Parity Error",
        10 => "Gateway Path Unavailable",
        11 => "Gateway Target Device Failed to Respond",
        _ => "Unknown exception"
    };
}

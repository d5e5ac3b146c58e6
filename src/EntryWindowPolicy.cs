using System.Windows;

namespace Serial_Wizard;

/// <summary>
/// How every window of the program is opened: modelessly, so the window that opened it, its
/// monitor and its queue stay usable while it is open.
/// </summary>
internal static class EntryWindowPolicy
{
    internal static void ShowOnCaller(this Window window, DependencyObject caller)
    {
        // The request dialogs and help windows are reused, so a click may find one still open.
        if (window.IsVisible)
        {
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
            return;
        }
        window.Show();
        // The caller is not made the owner, because an owned window closes with its owner and a
        // detached watch window must outlive the dialog that spawned it.
        if (window.Owner is null && window.WindowStartupLocation != WindowStartupLocation.CenterScreen && Window.GetWindow(caller) is { } callerWindow)
        {
            window.Left = callerWindow.Left + (callerWindow.ActualWidth - window.ActualWidth) / 2;
            window.Top = callerWindow.Top + (callerWindow.ActualHeight - window.ActualHeight) / 2;
        }
    }

    /// <summary>
    /// Gives an entry window what the start window sets in its own XAML.
    /// </summary>
    internal static void Configure(Window window)
    {
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // DragMove needs the left button held, which is why it hangs on this event alone.
        window.MouseLeftButtonDown += (_, _) => window.DragMove();
    }
}

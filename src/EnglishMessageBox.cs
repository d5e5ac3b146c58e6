using System.Windows;

namespace Serial_Wizard;

/// <summary>
/// The native message box; NativeWindowPolicy gives its buttons English captions.
/// </summary>
internal static class EnglishMessageBox
{
    internal static MessageBoxResult Show(Window? owner, string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        // A window that is not shown yet, such as one asking from its constructor, cannot own the
        // box, so the box is shown on its own.
        var result = owner is { IsVisible: true }
            ? MessageBox.Show(owner, text, caption, button, icon)
            : MessageBox.Show(text, caption, button, icon);
        // Callers go ahead on anything but No, so a question closed without a choice must answer
        // No.
        return button == MessageBoxButton.YesNo && result != MessageBoxResult.Yes ? MessageBoxResult.No : result;
    }
}

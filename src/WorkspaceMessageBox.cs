using System.Windows;

namespace Serial_Wizard;

/// <summary>
/// The message box of the workspace windows and their dialogs.
/// </summary>
internal static class WorkspaceMessageBox
{
    internal static MessageBoxResult Show(Window? owner, string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None) =>
        EnglishMessageBox.Show(owner, text, caption, button, icon);
}

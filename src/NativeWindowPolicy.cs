using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;

namespace Serial_Wizard;

/// <summary>
/// The policy for the native windows that the UI thread opens: while it lives, every native message
/// box on that thread shows OK, Cancel, Yes and No in English, whatever the system language.
/// </summary>
internal sealed class NativeWindowPolicy : IDisposable
{
    private const int WH_CBT = 5, HCBT_ACTIVATE = 5, IDOK = 1, IDCANCEL = 2, IDYES = 6, IDNO = 7;

    private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    // Held in a field so the garbage collector cannot free the delegate that Windows still calls.
    private readonly HookProc hookProc;
    private IntPtr hook;

    internal NativeWindowPolicy(Dispatcher dispatcher)
    {
        hookProc = OnCbt;
        // A thread hook sees only the windows of the thread that installs it.
        dispatcher.Invoke(() => hook = SetWindowsHookEx(WH_CBT, hookProc, IntPtr.Zero, GetCurrentThreadId()));
    }

    private IntPtr OnCbt(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code == HCBT_ACTIVATE && ClassName(wParam) == "#32770")
        {
            SetDlgItemText(wParam, IDOK, "OK");
            // In a box with OK alone, Windows may give that one button the cancel identifier so
            // that Esc closes it; it keeps the caption OK then.
            SetDlgItemText(wParam, IDCANCEL, GetDlgItem(wParam, IDOK) != IntPtr.Zero || GetDlgItem(wParam, IDYES) != IntPtr.Zero ? "Cancel" : "OK");
            SetDlgItemText(wParam, IDYES, "Yes");
            SetDlgItemText(wParam, IDNO, "No");
        }
        return CallNextHookEx(hook, code, wParam, lParam);
    }

    private static string ClassName(IntPtr window)
    {
        var name = new StringBuilder(16);
        GetClassName(window, name, name.Capacity);
        return name.ToString();
    }

    public void Dispose()
    {
        if (hook == IntPtr.Zero) return;
        UnhookWindowsHookEx(hook);
        hook = IntPtr.Zero;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);
}

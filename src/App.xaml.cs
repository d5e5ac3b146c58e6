using System.Windows;
using Serial_Wizard.HelpDocuments;
using Serial_Wizard.Properties;

namespace Serial_Wizard
{
    public partial class App : Application
    {
        private NativeWindowPolicy? nativeWindows;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Created before base.OnStartup so it already exists when Startup handlers run.
            nativeWindows = new NativeWindowPolicy(Dispatcher);
            if (!Settings.Default.EULAAccepted)
            {
                // The agreement is the only window so far; closing it must not end the program
                // before the start window opens.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // EULAView closes itself when its file is missing, and a closed window cannot be
                // shown: that ends the program as a refusal does.
                try { new EULAView().ShowDialog(); }
                catch (InvalidOperationException) { }
                ShutdownMode = ShutdownMode.OnLastWindowClose;
                if (!Settings.Default.EULAAccepted)
                {
                    // StartupUri would still open the start window before the shutdown runs.
                    Navigating += (_, navigation) => navigation.Cancel = true;
                    Shutdown();
                    return;
                }
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            nativeWindows?.Dispose();
            base.OnExit(e);
        }
    }
}

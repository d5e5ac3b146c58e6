using System.Windows;

namespace Serial_Wizard
{
    public partial class App : Application
    {
        private NativeWindowPolicy? nativeWindows;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Created before base.OnStartup so it already exists when Startup handlers run.
            nativeWindows = new NativeWindowPolicy(Dispatcher);
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            nativeWindows?.Dispose();
            base.OnExit(e);
        }
    }
}

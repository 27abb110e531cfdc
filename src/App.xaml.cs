/*
 * Runs the WPF app only when InitializeAsFirstInstance succeeds for the Unique key and the Windows
 * version is at least 6.1 but below 6.2; on any other version it shows a message and shuts down.
 * SingleInstance calls SignalExternalCommandLineArgs to show or restore the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Shell;

namespace loginbg
{
    public partial class App : ISingleInstanceApp
    {
        private const string Unique = "Change this to something that uniquely identifies your program.";
        public static myJson JJ;
        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                Version v = Environment.OSVersion.Version;
                Version v1 = new Version("6.1");
                Version v2 = new Version("6.2");
                App app = new App();
                // For example, 6.1.7601 passes both comparisons and runs, while 6.2 fails the
                // second and gets the message.
                if (v.CompareTo(v1) >= 0 && v.CompareTo(v2) < 0)
                {
                    app.InitializeComponent();
                    app.Run();
                    // Run blocks until the app exits, so Cleanup only happens after shutdown.
                    SingleInstance<App>.Cleanup();
                }
                else
                {
                    MessageBox.Show("目前支持系统：Win7");
                    app.Shutdown();
                }                
            }
        }
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            
            if (MainWindow == null)
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
            }
            else
            {
                // A minimized window is set back to Normal before Activate brings it forward.
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                MainWindow.Activate();
            }
            return true;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            SplashScreen splash = new SplashScreen("images/111.png");
            // Passing true closes the splash image automatically once startup completes.
            splash.Show(true);
            base.OnStartup(e);
        }
    }
}

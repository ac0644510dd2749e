/*
 * Entry point that sets Window1.xaml as the startup window and runs the WPF application.
 */
using System;
using System.Windows;

namespace JimiPlayer
{
    public class App : System.Windows.Application
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }
		[System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main() {
            JimiPlayer.App app = new JimiPlayer.App();
            // StartupUri must be set before Run opens the first window.
            app.InitializeComponent();
            app.Run();
        }
    }
}

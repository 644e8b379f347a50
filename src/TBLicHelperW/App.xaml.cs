/*
 * Starts the helper from command-line arguments and turns its outcome into the process exit code.
 * Startup reads the command, an optional license index and an optional log base path, then hands
 * them to the window along with the OS major version. It shows the window, hiding it again when
 * Init took it off the taskbar; with no arguments no window is shown. On exit the window's result
 * is packed by MakeReturn.PackDemmand and passed to Environment.Exit.
 */
using System;
using System.Windows;

namespace TBLicHelperW
{
    /// <summary>
    /// App.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class App : Application
    {
        MainWindow m_window = new MainWindow();

        private void App_Startup(object sender, StartupEventArgs e)
        {
            int version = Environment.OSVersion.Version.Major;
            if (e.Args.Length > 0)
            {
                string commandStr = e.Args[0];
                string baseLogPath = "";
                int licIndex = 0;

                if (e.Args.Length>1)
                {
                    // Convert.ToInt32 throws on non-numeric text, and nothing here catches it.
                    licIndex = Convert.ToInt32(e.Args[1]);
                    if (e.Args.Length>2)
                    {
                        baseLogPath = e.Args[2];
                    }
                }
                m_window.Init(version, commandStr, licIndex, baseLogPath, e.Args);
                m_window.Log("Showing window.");
                // The window is shown even for background commands, then hidden when Init removed
                // it from the taskbar.
                m_window.Show();

                if (!m_window.ShowInTaskbar)
                {
                    m_window.Hide();
                }
            }
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            int innerResult = m_window.m_nResult;

            m_window.Log("Window done: " + innerResult.ToString());
            m_window = null;

            // Environment.Exit ends the process with the packed code in place of the Application's
            // own exit code.
            Environment.Exit(TuneBrowserCS.MakeReturn.PackDemmand(innerResult));
        }
    }
}

/*
 * Runs one license command inside a window. Init passes the arguments to StoreAcc1607, logs them,
 * and picks the window mode: minimized and off the taskbar for query and FeedbackHub, normal for
 * purchase. Once the window has loaded, a one-shot 100 ms timer runs the command through
 * ProcCommandAsync and stores the result in m_nResult. A second one-shot 100 ms timer then ends
 * the log and closes the window. Every step logs through the same StoreAcc1607 instance.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;
using TuneBrowserCS;

namespace TBLicHelperW
{
    /// <summary>
    /// MainWindow.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        StoreAcc1607    m_sAcc = new StoreAcc1607();

        /// <summary>
        /// Result of ProcCommandAsync; it is public so App_Exit can read it, and it stays 0 if the
        /// command never returned.
        /// </summary>
        public int m_nResult;

        private DispatcherTimer m_timerBegin;
        private DispatcherTimer m_timerEnd;

        public MainWindow()
        {
            InitializeComponent();

            Loaded += onLoaded;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so startup continues; a command matching none of
        /// the three kinds keeps the window state set in XAML.
        /// </summary>
        public void Init(int nOSVersion, string strCommand, int nLicIndex, string strLogBase, string[] vArgs)
        {
            try
            {
                m_sAcc.NewCommand(nOSVersion, strCommand, nLicIndex, strLogBase);
                foreach (string s in vArgs)
                {
                    m_sAcc.Log("Arg: " + s);
                }
                if (m_sAcc.IsQuery())
                {
                    m_sAcc.Log("This is query.");
                    this.WindowState = WindowState.Minimized;
                    this.ShowInTaskbar = false;
                }
                else if (m_sAcc.IsPurchase())
                {
                    m_sAcc.Log("This is purchase.");
                    this.WindowState = WindowState.Normal;
                    this.ShowInTaskbar = true;
                }
                else if (m_sAcc.IsFeedbackHub())
                {
                    // Better to use this to avoid some obscure cases.
                    m_sAcc.Log("This is FeedbackHub.");
                    this.WindowState = WindowState.Minimized;
                    this.ShowInTaskbar = false;
                }
            }
            catch(Exception e)
            {
                Log("Caught Exception.");
                Log(e.ToString());
            }
        }

        public void Log(string s)
        {
            m_sAcc.Log(s);
        }

        void onLoaded(object sender, RoutedEventArgs e)
        {
            m_sAcc.Log("onLoaded.");

            m_timerBegin = new DispatcherTimer();
            m_timerEnd = new DispatcherTimer();

            // The 100 ms delay lets onLoaded return before the work begins.
            m_timerBegin.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_timerBegin.Tick += dispatcherTimerBegin;
            m_timerBegin.Start();
        }

        /// <summary>
        /// async void: an exception from Work is only logged, so the end timer still starts and
        /// the result stays as Work left it.
        /// </summary>
        async void dispatcherTimerBegin(object sender, EventArgs e)
        {
            // Stopped at once so this tick runs a single time.
            m_timerBegin.Stop();

            try
            {
                m_sAcc.Log("Begin work.");
                await Work();
                m_sAcc.Log("End work.");
            }
            catch (Exception ex)
            {
                Log("Caught Exception.");
                Log(ex.ToString());
            }

            // Closing waits for another tick, after the awaited work has finished.
            m_timerEnd.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_timerEnd.Tick += dispatcherTimerEnd;
            m_timerEnd.Start();
        }

        void dispatcherTimerEnd(object sender, EventArgs e)
        {
            // EndLog comes before Close, yet App_Exit still writes one more entry through Log
            // afterwards.
            m_timerEnd.Stop();

            m_sAcc.Log("Close Window.");
            m_sAcc.EndLog();
            this.Close();
        }

        async Task<int> Work()
        {
            // The result is stored in the field before returning, because dispatcherTimerBegin
            // discards the returned value.
            m_nResult = await m_sAcc.ProcCommandAsync();
            m_sAcc.Log("ProcCommandAsync: Result: " + m_nResult.ToString());
            return m_nResult;
        }
    }
}

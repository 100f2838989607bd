using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReleaseTools
{
    /// <summary>
    /// What every screen shares: the target link and the main window's content and status bar.
    /// </summary>
    public static class SharedServices
    {
        static MainWindow m_mainWindow;

        /// <summary>
        /// The target link; null until connected, which keeps the commands disabled.
        /// </summary>
        public static Scp2 Scp2 { get; private set; }

        /// <summary>
        /// Connects on a worker thread with Settings.xml beside the exe; a failure leaves Scp2 null
        /// and says why in the status bar.
        /// </summary>
        public static async void Start(MainWindow mainWindow)
        {
            m_mainWindow = mainWindow;
            string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");

            UpdateStatusMessage("Connecting to target");
            try
            {
                Scp2 = await Task.Run(() => { return new Scp2(settingsFile); });
                UpdateStatusMessage("Connected to target");
            }
            catch (Exception ex)
            {
                UpdateStatusMessage(string.Format("Target not connected: {0}", ex.Message));
            }
            CommandManager.InvalidateRequerySuggested();
        }

        public static void SetCurrentControl(UserControl control)
        {
            m_mainWindow.CurrentControl.Content = control;
        }

        /// <summary>
        /// Callable from worker threads too; the text is set on the window's thread.
        /// </summary>
        public static void UpdateStatusMessage(string message)
        {
            m_mainWindow.Dispatcher.Invoke(() => { m_mainWindow.StatusText.Text = message; });
        }
    }
}

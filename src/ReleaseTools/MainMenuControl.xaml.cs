/*
 * Main menu that swaps the app's current view. Each button builds a new control and hands it to
 * SharedServices.SetCurrentControl, so every click gets a new instance rather than reusing an
 * earlier one. Hovering a button shows its command text in the status bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for MainMenuControl.xaml
    /// </summary>
    public partial class MainMenuControl : UserControl
    {
        public MainMenuControl()
        {
            InitializeComponent();
        }

        private void OnMaintenanceButtonClick(object sender, RoutedEventArgs e)
        {
            MaintenanceControl maintenance = new MaintenanceControl();
            SharedServices.SetCurrentControl(maintenance);
        }

        private void OnReleaseButtonClick(object sender, RoutedEventArgs e)
        {
            ReleaseControl releaseControl = new ReleaseControl();
            SharedServices.SetCurrentControl(releaseControl);            
        }

        private void OnEventLogButtonClick(object sender, RoutedEventArgs e)
        {
            DownloadEventLog log = new DownloadEventLog();
            SharedServices.SetCurrentControl(log);            
        }

        private void OnFaultLogsButtonClick(object sender, RoutedEventArgs e)
        {
            FaultLogsControl faultlogs = new FaultLogsControl();            
            SharedServices.SetCurrentControl(faultlogs);            
        }


        /// <summary>
        /// Only buttons bound to a RoutedUICommand have text to show. Any other sender or command
        /// is ignored without a message.
        /// </summary>
        private void OnButtonMouseEnter( object sender, MouseEventArgs e )
        {
            Button btn = sender as Button;
            if ( (btn == null) || (btn.Command == null) ) { return; }

            RoutedUICommand cmd = btn.Command as RoutedUICommand;
            if (cmd == null) { return; }

            SharedServices.UpdateStatusMessage(cmd.Text);
        }
    }
}

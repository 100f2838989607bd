/*
 * Lets the user pick a local folder and a release, then copies that release's event folder from
 * the target into the local folder. OnBrowse sets DestinationFolder, whose change notice lets
 * bindings refresh. CanDownload enables the download command only while that folder exists on
 * disk. DownloadExecute asks for the release, builds the remote path and runs the copy off the UI
 * thread. Failures are reported through the shared status message rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for DownloadEventLog.xaml
    /// </summary>
    public partial class DownloadEventLog : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for DestinationFolder. It stays null until a folder is chosen, which keeps
        /// the command disabled.
        /// </summary>
        private string m_strDownloadFolder;

        public DownloadEventLog()
        {           
            InitializeComponent();
        }

        public string DestinationFolder
        {
            get { return m_strDownloadFolder;  }
            set { SetProperty(ref m_strDownloadFolder, value); }
        }

        void CanDownload( object sender, CanExecuteRoutedEventArgs e )
        {
            // Directory.Exists returns false for null or empty, so the command stays off before a
            // folder is picked.
            e.CanExecute = Directory.Exists(m_strDownloadFolder);
        }

        private async void DownloadExecute( object sender, ExecutedRoutedEventArgs e )
        {
            try
            {
                string rootPath = string.Empty;

                ReleaseListWindow win = new ReleaseListWindow(true);
                win.Title = "Select Release";
                win.MultiSelect = false;
                win.Description = "Select a release from the list below and click OK to load event logs from it";
                // Cancelling, or confirming with no release selected, ends the method before the
                // cursor changes, so nothing needs restoring.
                if ((win.ShowDialog() != true) || (string.IsNullOrEmpty(win.SelectedRelease)))
                {
                    return;
                }

                // For a release named R1 this gives /mnt/sd/Data/R1/events.
                rootPath = string.Format("/mnt/sd/Data/{0}/events", win.SelectedRelease);

                this.Cursor = Cursors.Wait;

                // The synchronous copy runs on a pool thread so the window keeps repainting with
                // the wait cursor. The await resumes on the UI thread, where setting Cursor is
                // allowed.
                await Task.Run(()=>
                {   
                    SharedServices.Scp2.SynchronizeFolders_TargetToLocal(rootPath, m_strDownloadFolder);                
                });

                // Reached only if the copy returns normally; on an exception the catch below says
                // why and puts the cursor back.
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Downloading the event log failed: {0}", ex.Message));
                this.Cursor = Cursors.Arrow;
            }
        }

        private void OnBrowse( object sender, RoutedEventArgs e )
        {
            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog ofd = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            ofd.IsFolderPicker = true;
            if (ofd.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                this.DestinationFolder = ofd.FileName;
            }
        }

        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Assigns the value and raises PropertyChanged only when it differs from the field.
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
        }
    }
}

/*
 * Manages release archives on the target's SD card through SharedServices.Scp2. It uploads and
 * activates a local release; activates, downloads or deletes an installed one; lists installed
 * releases; and clears chosen kinds of stored data. Releases live under /mnt/sd/Releases, and each
 * has a data folder under /mnt/sd/Data whose name comes from its file name. Handlers that change
 * the target first collect choices through dialogs on the UI thread. They then set m_bBusy and the
 * wait cursor, run the blocking Scp2 calls inside Task.Run, and restore that state after the await
 * or in the catch.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for ReleaseControl.xaml
    /// </summary>
    public partial class ReleaseControl : UserControl
    {
        public ReleaseControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// True while an awaited Scp2 operation runs. CanExecuteCommand reads it to disable the
        /// commands, and the mouse handlers read it to leave progress messages in place.
        /// </summary>
        bool m_bBusy;

        bool CanExecuteCommand()
        {
            return SharedServices.Scp2 != null && !m_bBusy;
        }

    private void CanUploadRelease(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }

    /// <summary>
    /// Cancelling the file dialog leaves the busy flag and cursor untouched. Inside the task, a
    /// false result from UploadFile reports failure and returns from the lambda only, so activation
    /// is skipped but the cursor and busy flag are still restored after the await.
    /// </summary>
    private async void UploadReleaseExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        OpenFileDialog dlg = new OpenFileDialog();
        if (dlg.ShowDialog() == true)
        {
          m_bBusy = true;
          this.Cursor = Cursors.Wait;

          await Task.Run(() =>
          {
            SharedServices.UpdateStatusMessage(string.Format("Uploading release {0}", dlg.FileName));

            if (!SharedServices.Scp2.UploadFile(dlg.FileName, "/mnt/sd/Releases/"))
            {
              SharedServices.UpdateStatusMessage("Upload release failed");
              return;
            }

            SharedServices.UpdateStatusMessage("Activating release");
            // SetRelease gets only the file name; for example, a local path ending in
            // \Builds\rel_2.zip yields rel_2.zip.
            SharedServices.Scp2.SetRelease(System.IO.Path.GetFileName(dlg.FileName));

            SharedServices.UpdateStatusMessage("Done"); 
          });

          this.Cursor = Cursors.Arrow;
          m_bBusy = false;
        }
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Uploading the release failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }

    private void CanActivateRelease(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }

    private async void ActivateReleaseExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        ReleaseListWindow dlg = new ReleaseListWindow(false);
        dlg.Title = "Activate Release";
        dlg.Description = "Select a release from the list below and click OK to activate it";

        if (dlg.ShowDialog() == true)
        {
          // Both early returns come before m_bBusy is set, so nothing needs resetting; choosing
          // the release that is already active sends no command.
          if (string.IsNullOrEmpty(dlg.SelectedRelease))
            return;

          if (dlg.SelectedRelease == dlg.CurrentActiveRelease)
            return;

          m_bBusy = true;
          this.Cursor = Cursors.Wait;
          await Task.Run(() =>
          {
            SharedServices.UpdateStatusMessage(string.Format("Activating release {0}", dlg.SelectedRelease));
            SharedServices.Scp2.SetRelease(dlg.SelectedRelease);
          });
          this.Cursor = Cursors.Arrow;
          // Posted on the UI thread after the await, whereas the upload handler posts its Done
          // message from inside the task.
          SharedServices.UpdateStatusMessage("Done");

          m_bBusy = false;
        }
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Activating the release failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }

        private void CanDownloadRelease(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteCommand();
        }

        private async void DownloadReleaseExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ReleaseListWindow dlg = new ReleaseListWindow(false);
                dlg.Title = "Download Release";
                dlg.Description = "Select a release from the list below and click OK to download it to your computer";

                if (dlg.ShowDialog() == true)
                {
                    if (string.IsNullOrEmpty(dlg.SelectedRelease))
                        return;

                    // The source path on the target; for example, rel_2.zip maps to
                    // /mnt/sd/Releases/rel_2.zip.
                    string srcPath = string.Format("/mnt/sd/Releases/{0}", dlg.SelectedRelease);

                    // The save dialog is prefilled with the release name and its extension
                    // (rel_2.zip gives DefaultExt .zip), and its filter shows only .zip files.
                    // Cancelling either dialog returns without touching the busy state.
                    SaveFileDialog saveDlg = new SaveFileDialog();
                    saveDlg.FileName = dlg.SelectedRelease;
                    saveDlg.DefaultExt = System.IO.Path.GetExtension(dlg.SelectedRelease);
                    saveDlg.Filter = "System Releases (.zip)|*.zip";

                    if (saveDlg.ShowDialog() == true)
                    {
                        m_bBusy = true;
                        this.Cursor = Cursors.Wait;
                        await Task.Run(() =>
                        {
                            SharedServices.UpdateStatusMessage(string.Format("Downloading release {0} to {1}", srcPath, saveDlg.FileName));
                            SharedServices.Scp2.GetFile(srcPath, saveDlg.FileName);
                        });

                        this.Cursor = Cursors.Arrow;
                        SharedServices.UpdateStatusMessage("Done");
                        m_bBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Downloading the release failed: {0}", ex.Message));
                this.Cursor = Cursors.Arrow;
                m_bBusy = false;
            }
        }


        private void CanDeleteRelease(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteCommand();
        }


        private async void DeleteReleaseExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ReleaseListWindow dlg = new ReleaseListWindow(false);
                dlg.Title = "Delete Release(s)";
                dlg.MultiSelect = true;
                dlg.Description = "Select one or more releases from the list below and click OK to delete them from the target";

                if (dlg.ShowDialog() == true)
                {
                    // Reads SelectedFiles rather than SelectedRelease because MultiSelect is on; a
                    // null or empty selection returns before any busy state is set.
                    if (dlg.SelectedFiles == null || dlg.SelectedFiles.Count == 0)
                        return;

                    m_bBusy = true;
                    this.Cursor = Cursors.Wait;
                    await Task.Run(() =>
                    {
                        // Files are handled in order, each as an archive delete followed by a data
                        // folder delete. An exception from Scp2 stops the loop, leaves the earlier
                        // deletions in place and surfaces at the await in the catch.
                        foreach (string relFile in dlg.SelectedFiles)
                        {
                            SharedServices.UpdateStatusMessage(string.Format("Deleting release {0}", relFile));
                            string relPath = string.Format("/mnt/sd/Releases/{0}", relFile);
                            SharedServices.Scp2.DeleteFile(relPath);
                            // The data folder name is the file name without its extension, with
                            // each underscore replaced by '?'; for example, rel_2.zip gives
                            // /mnt/sd/Data/rel?2, which DeleteFolderExact receives as it stands.
                            string dataFold = string.Format("/mnt/sd/Data/{0}", System.IO.Path.GetFileNameWithoutExtension(relFile).Replace('_', '?'));
                            SharedServices.Scp2.DeleteFolderExact(dataFold);
                        }
                    });

                    this.Cursor = Cursors.Arrow;
                    SharedServices.UpdateStatusMessage("Done");

                    m_bBusy = false;
                }
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Deleting releases failed: {0}", ex.Message));
                this.Cursor = Cursors.Arrow;
                m_bBusy = false;
            }
        }

        private void CanShowInstalledReleases(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteCommand();
        }


        /// <summary>
        /// View only: the dialog result is ignored and no busy state is set, because no change to
        /// the target follows.
        /// </summary>
        private void ShowInstalledReleasesExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ReleaseListWindow dlg = new ReleaseListWindow(false);
                dlg.Title = "Installed Releases";
                dlg.ShowDialog();          
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Listing the releases failed: {0}", ex.Message));
            }
        }



        /// <summary>
        /// The same hover hint as in MaintenanceControl: it shows the button's RoutedUICommand text
        /// unless an operation is running.
        /// </summary>
        private void OnButtonMouseEnter(object sender, MouseEventArgs e)
        {
            if (m_bBusy )
                return;

            Button b = sender as Button;
            if (b == null || b.Command == null)
                return;

            RoutedUICommand cmd = b.Command as RoutedUICommand;
            if (cmd == null)
                return;

            SharedServices.UpdateStatusMessage(cmd.Text);
        }

        private void OnButtonMouseLeave(object sender, MouseEventArgs e)
        {
            if (m_bBusy )
                return;

            SharedServices.UpdateStatusMessage(string.Empty);
        }

    /// <summary>
    /// Two dialogs run first: one picks a single release, and the second picks which kinds of data
    /// to clear. Cancelling either dialog, or selecting nothing, returns before m_bBusy is set. The
    /// category flags are read inside the task, after both dialogs have closed.
    /// </summary>
    private async void DeleteDataExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        ReleaseListWindow relDlg = new ReleaseListWindow(false);
        relDlg.Title = "Delete Stored Data";
        relDlg.MultiSelect = false;
        relDlg.Description = "Select a release that you want to delete data from";

        if (relDlg.ShowDialog() == true)
        {
          if (string.IsNullOrEmpty(relDlg.SelectedRelease))
            return;

          string selected_file = relDlg.SelectedRelease;

          DeleteDataWindow delDlg = new DeleteDataWindow();
          if (delDlg.ShowDialog() != true)
            return;

          m_bBusy = true;
          this.Cursor = Cursors.Wait;
          await Task.Run(() =>
                {
                  SharedServices.UpdateStatusMessage(string.Format("Deleting stored data from {0}",selected_file ));
                  // Uses the same name mapping as DeleteReleaseExecute; for example, rel_2.zip
                  // gives /mnt/sd/Data/rel?2, and the category subfolders sit under it.
                  string dataFold = string.Format("/mnt/sd/Data/{0}", System.IO.Path.GetFileNameWithoutExtension(selected_file).Replace('_', '?'));

                  // Each checked category maps to fixed subfolders whose contents are cleared; for
                  // example, DbChanges clears motor_db, ar_db and dcdc_db. The categories are
                  // independent, and with none checked no Scp2 call is made but Done is still
                  // reported.
                  if (delDlg.EventLog)
                  {
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/events",dataFold));
                  }

                  if (delDlg.DbChanges)
                  {
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/motor_db", dataFold));
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/ar_db", dataFold));
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/dcdc_db", dataFold));
                  }

                  if (delDlg.FwFaultLogs)
                  {
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/fw_fault_logs", dataFold));
                  }

                  if (delDlg.SwFaultLogs)
                  {
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/motor_fault_logs", dataFold));
                    SharedServices.Scp2.DeleteFolderContent(string.Format("{0}/sw_fault_logs", dataFold));
                  }
                });

          this.Cursor = Cursors.Arrow;
          SharedServices.UpdateStatusMessage("Done");

          m_bBusy = false;
        }
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Deleting stored data failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }
  }
}

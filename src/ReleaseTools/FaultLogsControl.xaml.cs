/*
 * Loads the fault log file lists of one release from the target and downloads the entries the user
 * ticks. OnBtnUpdate asks for a release, rebuilds the shared FaultLogStore into three groups and
 * fills them from three remote folders. CanDownload enables the download command once any entry is
 * ticked. DownloadExecute copies the ticked files into a chosen local folder while showing a
 * progress window. Errors in either step are caught and shown as a status message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for FaultLogsControl.xaml
    /// </summary>
    public partial class FaultLogsControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public FaultLogsControl()
        {
            InitializeComponent();
        }        

        private void OnBtnUpdate( object sender, RoutedEventArgs e )
        {           
            try
            {
                // The cursor is reset on every exit path below, so any new early return must restore
                // it too.
                this.Cursor = Cursors.Wait;

                string rootPath = string.Empty;

                ReleaseListWindow win = new ReleaseListWindow(true);
                win.Title = "Select Release";
                win.MultiSelect = false;
                win.Description = "Select a release from the list below and click OK to load fault logs from it";

                if ( (win.ShowDialog() != true) || (string.IsNullOrEmpty(win.SelectedRelease)) )
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }            
            
                // The trailing slash matters because folder names are appended directly: release
                // R1 gives /mnt/sd/Data/R1/fw_fault_logs, and entries then get paths such as
                // /mnt/sd/Data/R1/fw_fault_logs/Dcb_1.
                rootPath = string.Format("/mnt/sd/Data/{0}/", win.SelectedRelease);

                if (!string.IsNullOrWhiteSpace(rootPath))
                {
                    // Old groups are removed and the three fresh groups are added before any
                    // listing. If a listing call throws, the view keeps whatever groups were
                    // filled up to that point.
                    m_faultlogs.FaultLogs.Clear();

                    FaultLogCollection dcbLogs = new FaultLogCollection("DCB Fault Logs");
                    FaultLogCollection igbtLogs = new FaultLogCollection("IGBT Fault Logs");
                    FaultLogCollection swLogs = new FaultLogCollection("SW Fault Logs");

                    m_faultlogs.FaultLogs.Add(dcbLogs);
                    m_faultlogs.FaultLogs.Add(igbtLogs);
                    m_faultlogs.FaultLogs.Add(swLogs);
                
                    string path = string.Format("{0}{1}", rootPath, "fw_fault_logs");
                    // The file list call is synchronous and runs on the UI thread, so the window
                    // stays unresponsive under the wait cursor until all three folders are listed.
                    IReadOnlyCollection<string> faultLogs = SharedServices.Scp2.GetFileList(path);
                    foreach (var fl in faultLogs)
                    {
                        // Files are sorted by case-sensitive prefix: Dcb goes to the DCB group and
                        // Igbt to the IGBT group. Any other file in this folder is left out.
                        if (fl.StartsWith("Dcb"))
                        {
                            FaultLogWrapper nlog = new FaultLogWrapper();
                            nlog.Name = fl;
                            nlog.Type = FaultLogType.DCB;
                            nlog.Path = string.Format("{0}/{1}", path, fl);
                            dcbLogs.FaultLogs.Add(nlog);
                        }
                        else if (fl.StartsWith("Igbt"))
                        {
                            FaultLogWrapper nlog = new FaultLogWrapper();
                            nlog.Name = fl;
                            nlog.Type = FaultLogType.IGBT;
                            nlog.Path = string.Format("{0}/{1}", path, fl);
                            igbtLogs.FaultLogs.Add(nlog);
                        }
                    }

                    // Files in motor_fault_logs and sw_fault_logs all go into the one SW group,
                    // typed SW, with no name filter.
                    path = string.Format("{0}{1}", rootPath, "motor_fault_logs");
                    faultLogs = SharedServices.Scp2.GetFileList(path);
                    foreach (var fl in faultLogs)
                    {
                        FaultLogWrapper nlog = new FaultLogWrapper();
                        nlog.Name = fl;
                        nlog.Type = FaultLogType.SW;
                        nlog.Path = string.Format("{0}/{1}", path, fl);
                        swLogs.FaultLogs.Add(nlog);
                    }

                    path = string.Format("{0}{1}", rootPath, "sw_fault_logs");
                    faultLogs = SharedServices.Scp2.GetFileList(path);
                    foreach (var fl in faultLogs)
                    {
                        FaultLogWrapper nlog = new FaultLogWrapper();
                        nlog.Name = fl;
                        nlog.Type = FaultLogType.SW;
                        nlog.Path = string.Format("{0}/{1}", path, fl);
                        swLogs.FaultLogs.Add(nlog);
                    }
                }

                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Loading the fault logs failed: {0}", ex.Message));
                this.Cursor = Cursors.Arrow;
            }
        }
        
        /// <summary>
        /// Copies the target's active_release file to a temp file and turns its Active Release line
        /// into a data folder path. Without Multiline, ^ and $ span the whole text, so it matches
        /// only a single line, optionally followed by one newline; Trim removes any \r left in the
        /// capture. For example, Active Release=/mnt/sd/Releases/R1 becomes /mnt/sd/Data/R1. If
        /// there is no match, the result is an empty string.
        /// </summary>
        private string GetActiveReleaseDataPath()
        {
            string tmpFile = System.IO.Path.GetTempFileName();
            SharedServices.Scp2.GetFile("/mnt/sd/active_release", tmpFile);

            string fileContents = File.ReadAllText(tmpFile);

            Regex releaseRegex = new Regex(@"^Active Release=(.+)$");

            string dataPath = string.Empty;

            if (releaseRegex.IsMatch(fileContents))
            {
                dataPath = releaseRegex.Match(fileContents).Groups[1].ToString();
                dataPath = dataPath.Trim();
                if (dataPath.StartsWith("/mnt/sd/Releases/"))
                {
                    dataPath = dataPath.Remove(0, "/mnt/sd/Releases/".Length);
                }
                dataPath = "/mnt/sd/Data/" + dataPath;                
            }

            System.IO.File.Delete(tmpFile);

            return dataPath;
        }

        /// <summary>
        /// Created once with the control. OnBtnUpdate refills its FaultLogs list rather than
        /// replacing the store, so a binding to FaultLogs keeps pointing at the live data.
        /// </summary>
        FaultLogStore m_faultlogs = new FaultLogStore();
        public FaultLogStore FaultLogs
        {
            get { return m_faultlogs; }
        }

        void CanDownload(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bEnable = false;

            // The command is enabled as soon as one ticked entry is found in any group. The break
            // leaves only the inner loop, but the result is the same.
            if ( (m_faultlogs != null) && (m_faultlogs.FaultLogs != null) && (m_faultlogs.FaultLogs.Count > 0) )
            {
                foreach (var flColl in m_faultlogs.FaultLogs)
                {
                    foreach (var fl in flColl.FaultLogs)
                    {
                        if (fl.IsSelected)
                        {
                            bEnable = true;
                            break;
                        }
                    }
                }
            }

            e.CanExecute = bEnable;
        }

        /// <summary>
        /// Collects ticked entries in group order, which after OnBtnUpdate is DCB, IGBT, then SW.
        /// The list is empty when nothing is loaded.
        /// </summary>
        private List<FaultLogWrapper> GetSelectedFaultLogs()
        {
            List<FaultLogWrapper> selectedFaultLogs = new List<FaultLogWrapper>();
            if ((m_faultlogs != null) && (m_faultlogs.FaultLogs != null) && (m_faultlogs.FaultLogs.Count > 0))
            {
                foreach (var flColl in m_faultlogs.FaultLogs)
                {
                    foreach (var fl in flColl.FaultLogs)
                    {
                        if (fl.IsSelected)
                        {
                            selectedFaultLogs.Add(fl);
                        }
                    }
                }
            }

            return selectedFaultLogs;
        }

        private async void DownloadExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Display folder selection dialog to download fault logs to

            ProgressWindow progress = null;
            try
            {
                Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog ofd = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                ofd.IsFolderPicker = true;
                if (ofd.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    // The progress window is modeless and owned by the window hosting this
                    // control, so it stays above that window while downloads run.
                    progress = new ProgressWindow();
                    progress.Owner = Window.GetWindow(this);
                    progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    progress.MessageText = "Downloading fault logs";
                    progress.Show();

                    SharedServices.UpdateStatusMessage("Downloading Fault Logs");

                    // Appends a backslash when missing, so the destination passed to GetFile
                    // always ends in a separator, e.g. C:\Logs becomes C:\Logs\.
                    string folder = ofd.FileName;                   
                    if(!folder.EndsWith("\\"))
                    {
                        folder += "\\";
                    }

                    List<FaultLogWrapper> logs = GetSelectedFaultLogs();
                
                    int cnt = 0;
                    foreach (var log in logs)
                    {
                        // Files are fetched one at a time, each on a pool thread. The await
                        // returns to the UI thread before the progress bar is touched.
                        await Task.Run(() =>
                        {   
                            SharedServices.Scp2.GetFile(log.Path, folder);
                        });
                        // The 100.0 keeps the division in floating point; with 3 logs the bar
                        // steps to about 33.3, 66.7, then 100.
                        progress.Progress = (++cnt * 100.0) / logs.Count;
                    }
                    progress.Close();
                    // Clearing the reference after the normal close stops the finally block from
                    // closing the window a second time.
                    progress = null;
                }
                // Also reached when the folder dialog is cancelled, so Done is posted even though
                // nothing was downloaded.
                SharedServices.UpdateStatusMessage("Done");
            }
            catch (Exception ex)
            {
                SharedServices.UpdateStatusMessage(string.Format("Downloading the fault logs failed: {0}", ex.Message));
            }
            finally
            {
                // After an exception mid-download the progress window is still referenced, so it
                // is closed here.
                if (progress != null)
                {
                    progress.Close();
                    progress = null;
                }
            }
        }

        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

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

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for ReleaseListWindow.xaml
    /// </summary>
    public partial class ReleaseListWindow : Window
    {
        /// <summary>
        /// Lists the release files in /mnt/sd/Releases, or with dataFolders the release data
        /// folders in /mnt/sd/Data.
        /// </summary>
        public ReleaseListWindow(bool dataFolders)
        {
            InitializeComponent();

            this.ReleaseList.ItemsSource = SharedServices.Scp2.GetFileList(dataFolders ? "/mnt/sd/Data" : "/mnt/sd/Releases");
            this.CurrentActiveRelease = GetActiveRelease();
            this.ActiveReleaseText.Text = string.IsNullOrEmpty(this.CurrentActiveRelease) ? "No active release" : string.Format("Active release: {0}", this.CurrentActiveRelease);
        }

        public string Description
        {
            get { return this.DescriptionText.Text; }
            set { this.DescriptionText.Text = value; }
        }

        public bool MultiSelect
        {
            get { return this.ReleaseList.SelectionMode == SelectionMode.Extended; }
            set { this.ReleaseList.SelectionMode = value ? SelectionMode.Extended : SelectionMode.Single; }
        }

        /// <summary>
        /// The picked name; empty when none is picked.
        /// </summary>
        public string SelectedRelease
        {
            get { return (this.ReleaseList.SelectedItem as string) ?? string.Empty; }
        }

        public List<string> SelectedFiles
        {
            get { return this.ReleaseList.SelectedItems.Cast<string>().ToList(); }
        }

        /// <summary>
        /// The release file name that /mnt/sd/active_release names; empty when there is none.
        /// </summary>
        public string CurrentActiveRelease { get; private set; }

        private string GetActiveRelease()
        {
            if (!SharedServices.Scp2.GetFileList("/mnt/sd").Contains("active_release"))
                return string.Empty;

            string tmpFile = System.IO.Path.GetTempFileName();
            SharedServices.Scp2.GetFile("/mnt/sd/active_release", tmpFile);
            string fileContents = File.ReadAllText(tmpFile);
            File.Delete(tmpFile);

            Match match = Regex.Match(fileContents, @"^Active Release=/mnt/sd/Releases/(.+)$");
            return match.Success ? match.Groups[1].Value.Trim() : string.Empty;
        }

        /// <summary>
        /// Setting DialogResult closes the dialog; Cancel is the window's IsCancel button.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

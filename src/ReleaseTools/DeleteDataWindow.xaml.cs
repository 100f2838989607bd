/*
 * Modal dialog that closes with DialogResult true from OK or false from Cancel. Its four bool
 * properties all start true, so a caller reading them after ShowDialog sees true unless something
 * set them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ReleaseTools
{
    /// <summary>
    /// Interaction logic for DeleteDataWindow.xaml
    /// </summary>
    public partial class DeleteDataWindow : Window
    {
        public bool EventLog { get; set; } = true;
        public bool SwFaultLogs { get; set; } = true;
        public bool FwFaultLogs { get; set; } = true;
        public bool DbChanges { get; set; } = true;

        public DeleteDataWindow()
        {
            InitializeComponent();
        }

        private void OnOk( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
            this.Close();

        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }


    }
}

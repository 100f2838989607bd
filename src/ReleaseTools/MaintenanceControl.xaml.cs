/*
 * Runs maintenance operations on a connected target through SharedServices.Scp2: reboot, halt,
 * formatting the SD card to ext4, creating standard folders, setting the clock and uploading a
 * boot script. Each CanExecute handler defers to CanExecuteCommand, so buttons are enabled only
 * while Scp2 exists and no operation is running. The awaited handlers follow one pattern: set
 * m_bBusy and the wait cursor, post a status message, run the blocking Scp2 call on a pool thread
 * with Task.Run, then restore the cursor and report Done or the exception message. The mouse enter
 * and leave handlers use the same status line for button hints.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Reflection;
using System.IO;

namespace ReleaseTools
{
  /// <summary>
  /// Interaction logic for MaintenanceControl.xaml
  /// </summary>
  public partial class MaintenanceControl : UserControl
  {
    public MaintenanceControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Set on the UI thread before an awaited target operation and cleared after it, so every
    /// CanExecute handler in this control disables the buttons while one runs. It is also cleared if
    /// the awaited call throws.
    /// </summary>
    bool m_bBusy;

    /// <summary>
    /// Shared by every CanX handler below; a null Scp2 means no target is available, so all
    /// commands stay disabled whatever the busy flag holds.
    /// </summary>
    bool CanExecuteCommand()
    {
      return SharedServices.Scp2 != null && !m_bBusy;
    }


    private void CanReboot(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }


    /// <summary>
    /// This is async void because it is a WPF event handler. Awaiting Task.Run keeps the UI thread
    /// responsive while Reboot blocks. The continuation resumes on the UI thread, so the cursor and
    /// status changes after the await happen there, and an exception from Reboot resurfaces at the
    /// await and lands in the catch.
    /// </summary>
    async void RebootCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        m_bBusy = true;
        this.Cursor = Cursors.Wait;
        SharedServices.UpdateStatusMessage("Rebooting target");
        await Task.Run(() => { SharedServices.Scp2.Reboot(); });
        this.Cursor = Cursors.Arrow;
        SharedServices.UpdateStatusMessage("Done");
        m_bBusy = false;
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Reboot failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }


    private void CanHalt(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }

    async void HaltCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        m_bBusy = true;
        this.Cursor = Cursors.Wait;
        SharedServices.UpdateStatusMessage("Sending halt command to the target");
        await Task.Run(() => { SharedServices.Scp2.Halt(); });
        this.Cursor = Cursors.Arrow;
        SharedServices.UpdateStatusMessage("Done");
        m_bBusy = false;
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Halt failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }


    private void CanFormat(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }


    async void FormatCommandExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        m_bBusy = true;
        this.Cursor = Cursors.Wait;
        SharedServices.UpdateStatusMessage("Formating SD card to ext4");
        await Task.Run(() => { SharedServices.Scp2.FormatSdCardToExt4(); });
        this.Cursor = Cursors.Arrow;
        SharedServices.UpdateStatusMessage("Done");
        m_bBusy = false;
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Formatting the SD card failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }

    private void CanCreateStdFolders(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }


    async void CreateStdFoldersExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        m_bBusy = true;
        this.Cursor = Cursors.Wait;
        SharedServices.UpdateStatusMessage("Creating standar folders on target SD filesystem");
        await Task.Run(() => { SharedServices.Scp2.CreateFolderStructure(); });
        this.Cursor = Cursors.Arrow;
        SharedServices.UpdateStatusMessage("Done");
        m_bBusy = false;
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Creating the standard folders failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }

    private void CanCreateBootEnvironment(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }


    /// <summary>
    /// Reads the embedded startup.sh resource, turns it into ASCII text, writes it to a temporary
    /// file, uploads that file to /mnt/sd/startup.sh on the target and deletes the temporary copy.
    /// Unlike the handlers above, it runs synchronously on the UI thread.
    /// </summary>
    void CreateBootEnvironmentExecute(object sender, ExecutedRoutedEventArgs e)
    {
      Stream bootFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("ReleaseTools.Resources.startup.sh");

      // GetTempFileName creates an empty file on disk and returns its path; WriteAllText below
      // overwrites that file.
      string tempFile = System.IO.Path.GetTempFileName();
      Byte[] bytes = new byte[bootFile.Length];
      bootFile.Read(bytes, 0, bytes.Length);
      bootFile.Dispose();
      string ascii = System.Text.Encoding.ASCII.GetString(bytes);
      System.IO.File.WriteAllText(tempFile, ascii);

      SharedServices.Scp2.UploadFile(tempFile, "/mnt/sd/startup.sh");

      System.IO.File.Delete(tempFile);
    }

    /// <summary>
    /// Shows the hovered button's RoutedUICommand text as a hint. It is skipped while busy so the
    /// running operation's message is not replaced, and a button whose command is not a
    /// RoutedUICommand shows no hint.
    /// </summary>
    private void OnButtonMouseEnter(object sender, MouseEventArgs e)
    {
      if (m_bBusy)
        return;

      Button b = sender as Button;
      if (b == null || b.Command == null)
        return;

      RoutedUICommand cmd = b.Command as RoutedUICommand;
      if (cmd == null)
        return;

      SharedServices.UpdateStatusMessage(cmd.Text);
    }

    private void CanSetDate(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteCommand();
    }

    async void SetDateExecute(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        m_bBusy = true;
        this.Cursor = Cursors.Wait;
        SharedServices.UpdateStatusMessage("Sending current date and time to target");
        // Captured on the UI thread before Task.Run, in UTC: a four-digit year, dot-separated
        // month and day, a hyphen, then 24-hour hours, minutes and seconds separated by colons.
        string curTime = DateTime.UtcNow.ToString("yyyy.MM.dd-HH:mm:ss");
        await Task.Run(() => { SharedServices.Scp2.SetTime(curTime); });
        this.Cursor = Cursors.Arrow;
        SharedServices.UpdateStatusMessage("Done");
        m_bBusy = false;
      }
      catch (Exception ex)
      {
        SharedServices.UpdateStatusMessage(string.Format("Setting the date and time failed: {0}", ex.Message));
        this.Cursor = Cursors.Arrow;
        m_bBusy = false;
      }
    }

    /// <summary>
    /// Clears the hint left by OnButtonMouseEnter, again only when idle, so the status text of a
    /// running operation stays visible.
    /// </summary>
    private void OnButtonMouseLeave(object sender, MouseEventArgs e)
    {
      if (m_bBusy)
        return;

      SharedServices.UpdateStatusMessage(string.Empty);
    }
  }
}

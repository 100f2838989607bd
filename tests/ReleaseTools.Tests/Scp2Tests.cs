/*
 * Each test drives Scp2 over SSH and SFTP as a screen would, then checks the effect by reading the
 * chroot folder straight from disk or by reading the target's command log. xUnit builds a new
 * instance for every test, so each test gets its own connection and its own empty local temp
 * folder. The tests share the chroot, so a test that needs a known folder state clears that folder
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ReleaseTools.Tests
{
    /// <summary>
    /// Each job's calls as its screen makes them, against the target stand-in that
    /// stubs/target/start runs; results are read back from the stand-in's folder on this machine.
    /// </summary>
    public class Scp2Tests
    {
        /// <summary>
        /// Target is the folder on this machine that holds the settings file and the chroot. Sd is
        /// where the target's /mnt/sd lies inside it, so the target path /mnt/sd/X is read here as
        /// Sd + X. Both end in a slash so plain concatenation builds valid paths.
        /// </summary>
        const string Target = "/srv/releasetools-target/";
        const string Sd = Target + "chroot/mnt/sd/";

        readonly Scp2 m_scp2;
        readonly string m_local;

        public Scp2Tests()
        {
            // CreateFolderStructure runs before every test so Releases and Data exist even after
            // another test has deleted them.
            m_scp2 = new Scp2(Target + "Settings.xml");
            m_scp2.CreateFolderStructure();
            m_local = Directory.CreateTempSubdirectory().FullName;
        }

        /// <summary>
        /// The target's shell logs each command it runs on its own line, so the last count lines
        /// are the most recent commands. They are trimmed so stray whitespace does not break exact
        /// comparisons.
        /// </summary>
        static string[] LastLogLines(int count)
        {
            return File.ReadAllLines(Target + "chroot/var/log/target.log").Select(l => l.Trim()).TakeLast(count).ToArray();
        }

        /// <summary>
        /// Writes straight into the chroot and skips SFTP, creating any parent folders, so a test
        /// can set up target files without using the code it checks.
        /// </summary>
        static void PutOnTarget(string sdPath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Sd + sdPath));
            File.WriteAllText(Sd + sdPath, text);
        }

        string LocalFile(string name, string text)
        {
            string path = Path.Combine(m_local, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ConnectingToAPortWithNoTargetThrows()
        {
            // Port 1 has no SSH server, so Connect throws inside the constructor. This only works
            // while the shared settings file contains exactly <Port>2222</Port>; otherwise Replace
            // changes nothing and the connection succeeds.
            string settings = LocalFile("Settings.xml", File.ReadAllText(Target + "Settings.xml").Replace("<Port>2222</Port>", "<Port>1</Port>"));
            Assert.ThrowsAny<Exception>(() => new Scp2(settings));
        }

        [Fact]
        public void RebootAndHaltRunOnTheTarget()
        {
            m_scp2.Reboot();
            m_scp2.Halt();
            Assert.Equal(new[] { "reboot", "halt" }, LastLogLines(2));
        }

        [Fact]
        public void FormatUnmountsFormatsAndMountsTheSdCard()
        {
            m_scp2.FormatSdCardToExt4();
            // All three steps appear because umount succeeded and so let mkfs run. The mount after
            // the ';' runs whether or not the steps before it succeed.
            Assert.Equal(new[] { "umount /mnt/sd", "mkfs.ext4 -F /dev/mmcblk0p1", "mount -t ext4 /dev/mmcblk0p1 /mnt/sd" }, LastLogLines(3));
        }

        [Fact]
        public void SetTimeSendsTheTimeToDate()
        {
            // The time is formatted in the form SetTime expects. It holds no spaces, so it reaches
            // date as a single word even though it is not quoted.
            string curTime = DateTime.UtcNow.ToString("yyyy.MM.dd-HH:mm:ss");
            m_scp2.SetTime(curTime);
            Assert.Equal("date -s " + curTime, LastLogLines(1)[0]);
        }

        [Fact]
        public void CreateFolderStructureMakesReleasesAndData()
        {
            // Both folders are removed first, so finding them afterwards proves that
            // CreateFolderStructure made them rather than the constructor.
            Directory.Delete(Sd + "Releases", true);
            Directory.Delete(Sd + "Data", true);
            m_scp2.CreateFolderStructure();
            Assert.True(Directory.Exists(Sd + "Releases") && Directory.Exists(Sd + "Data"));
        }

        [Fact]
        public void BootScriptMakesTheActiveReleasesDataFolder()
        {
            // As MaintenanceControl.CreateBootEnvironmentExecute uploads it.
            string tempFile = Path.GetTempFileName();
            using (Stream bootFile = typeof(Scp2Tests).Assembly.GetManifestResourceStream("ReleaseTools.Resources.startup.sh"))
            {
                File.WriteAllText(tempFile, new StreamReader(bootFile, Encoding.ASCII).ReadToEnd());
            }
            Assert.True(m_scp2.UploadFile(tempFile, "/mnt/sd/startup.sh"));
            // With no active_release file, the script takes its no-release path and is expected to
            // exit with 1. Once a release is set, it exits with 0 and creates the data folders
            // under the release name without .zip (boot_1).
            File.Delete(Sd + "active_release");
            Assert.Equal(1, RunOnTarget("sh /mnt/sd/startup.sh"));

            Assert.True(m_scp2.UploadFile(LocalFile("boot_1.zip", "release"), "/mnt/sd/Releases/"));
            m_scp2.SetRelease("boot_1.zip");
            Assert.Equal(0, RunOnTarget("sh /mnt/sd/startup.sh"));
            foreach (string folder in new[] { "events", "fw_fault_logs", "motor_fault_logs", "sw_fault_logs", "motor_db", "ar_db", "dcdc_db" })
            {
                Assert.True(Directory.Exists(Sd + "Data/boot_1/" + folder), folder);
            }
        }

        static int RunOnTarget(string command)
        {
            // Runs the command as root of the chroot folder and waits for it to finish, so the
            // exit code and any created folders are final when it returns; starting chroot needs
            // root rights on this machine.
            using (Process process = Process.Start("chroot", Target + "chroot " + command))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void UploadReleaseWritesItToReleasesAndActivatesIt()
        {
            string release = LocalFile("up_1.zip", "release up_1");
            // The trailing slash keeps the local name, so the file lands as Releases/up_1.zip.
            Assert.True(m_scp2.UploadFile(release, "/mnt/sd/Releases/"));
            m_scp2.SetRelease(Path.GetFileName(release));

            Assert.Equal("release up_1", File.ReadAllText(Sd + "Releases/up_1.zip"));
            Assert.Equal("Active Release=/mnt/sd/Releases/up_1.zip\n", File.ReadAllText(Sd + "active_release"));
        }

        [Fact]
        public void UploadFileReturnsFalseWhenTheFileCantBeReadOrWritten()
        {
            // The first call fails opening the local file and the second fails when the target
            // refuses a path in a nonexistent folder. UploadFile catches both failures and returns
            // false.
            Assert.False(m_scp2.UploadFile(Path.Combine(m_local, "missing.zip"), "/mnt/sd/Releases/"));
            Assert.False(m_scp2.UploadFile(LocalFile("x.zip", "x"), "/mnt/sd/NoSuchFolder/"));
        }

        [Fact]
        public void ActivatingAnotherReleaseReplacesTheWholeLine()
        {
            // A longer name written before a shorter one shows the file is replaced, not
            // overwritten in place; otherwise the tail of the longer line would remain after
            // b.zip.
            m_scp2.SetRelease("a_much_longer_release_name.zip");
            m_scp2.SetRelease("b.zip");
            Assert.Equal("Active Release=/mnt/sd/Releases/b.zip\n", File.ReadAllText(Sd + "active_release"));
        }

        [Fact]
        public void DownloadReleaseWritesTheSavedFileOrIntoAFolder()
        {
            PutOnTarget("Releases/dl_1.zip", "release dl_1");
            string saved = Path.Combine(m_local, "saved.zip");
            m_scp2.GetFile("/mnt/sd/Releases/dl_1.zip", saved);
            // saved does not exist, so it is written as that file name. m_local is an existing
            // folder, so the file is written into it under its remote name, dl_1.zip.
            m_scp2.GetFile("/mnt/sd/Releases/dl_1.zip", m_local);

            Assert.Equal("release dl_1", File.ReadAllText(saved));
            Assert.Equal("release dl_1", File.ReadAllText(Path.Combine(m_local, "dl_1.zip")));
        }

        [Fact]
        public void DeleteReleaseRemovesTheFileAndItsDataFolderOnly()
        {
            PutOnTarget("Releases/fw_1_2.zip", "release");
            PutOnTarget("Data/fw_1_2/events/e1", "event");
            PutOnTarget("Data/fw_1_3/events/e1", "event");

            // As ReleaseControl.DeleteReleaseExecute.
            string relFile = "fw_1_2.zip";
            m_scp2.DeleteFile(string.Format("/mnt/sd/Releases/{0}", relFile));
            // The underscores become '?', giving /mnt/sd/Data/fw?1?2. The unquoted shell glob
            // matches fw_1_2 but not fw_1_3, which survives.
            m_scp2.DeleteFolderExact(string.Format("/mnt/sd/Data/{0}", Path.GetFileNameWithoutExtension(relFile).Replace('_', '?')));

            Assert.False(File.Exists(Sd + "Releases/fw_1_2.zip"));
            Assert.False(Directory.Exists(Sd + "Data/fw_1_2"));
            Assert.True(File.Exists(Sd + "Data/fw_1_3/events/e1"));
        }

        [Fact]
        public void InstalledReleasesAreListedSorted()
        {
            // Clearing Releases removes files left by other tests. Writing b before a shows that
            // the list order comes from the sort, not from creation order.
            Directory.Delete(Sd + "Releases", true);
            PutOnTarget("Releases/b.zip", "b");
            PutOnTarget("Releases/a.zip", "a");
            Assert.Equal(new[] { "a.zip", "b.zip" }, m_scp2.GetFileList("/mnt/sd/Releases"));
        }

        [Fact]
        public void DeleteStoredDataEmptiesTheChosenFoldersOnly()
        {
            PutOnTarget("Data/dd_1/events/e1", "event");
            PutOnTarget("Data/dd_1/motor_db/m1", "motor");

            // As ReleaseControl.DeleteDataExecute with only the event log chosen.
            string dataFold = string.Format("/mnt/sd/Data/{0}", Path.GetFileNameWithoutExtension("dd_1.zip").Replace('_', '?'));
            m_scp2.DeleteFolderContent(string.Format("{0}/events", dataFold));

            Assert.Empty(Directory.GetFileSystemEntries(Sd + "Data/dd_1/events"));
            Assert.True(File.Exists(Sd + "Data/dd_1/motor_db/m1"));
        }

        [Fact]
        public void EventLogDownloadCopiesMissingAndResizedFilesOnly()
        {
            PutOnTarget("Data/ev_1/events/same.log", "remote");
            PutOnTarget("Data/ev_1/events/resized.log", "remote");
            PutOnTarget("Data/ev_1/events/2026/new.log", "remote");
            // "local!" has the same length as "remote", so same.log keeps its local text although
            // the contents differ. resized.log differs in size and is replaced. extra.log exists
            // only locally and survives.
            LocalFile("same.log", "local!");
            LocalFile("resized.log", "local, longer");
            LocalFile("extra.log", "local");

            m_scp2.SynchronizeFolders_TargetToLocal("/mnt/sd/Data/ev_1/events", m_local);

            Assert.Equal("local!", File.ReadAllText(Path.Combine(m_local, "same.log")));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(m_local, "resized.log")));
            // The subfolder is recreated locally by the recursive call before new.log is
            // downloaded into it.
            Assert.Equal("remote", File.ReadAllText(Path.Combine(m_local, "2026", "new.log")));
            Assert.True(File.Exists(Path.Combine(m_local, "extra.log")));
        }

        [Fact]
        public void FaultLogsAreListedAndDownloadedIntoTheChosenFolder()
        {
            PutOnTarget("Data/fl_1/fw_fault_logs/Igbt_2", "igbt");
            PutOnTarget("Data/fl_1/fw_fault_logs/Dcb_1", "dcb");
            PutOnTarget("Data/fl_1/sw_fault_logs/Sw_1", "sw");

            // As FaultLogsControl.OnBtnUpdate and DownloadExecute.
            string rootPath = string.Format("/mnt/sd/Data/{0}/", "fl_1");
            // Ordinal sorting puts Dcb_1 before Igbt_2. motor_fault_logs was never created, so its
            // listing is empty rather than an error.
            Assert.Equal(new[] { "Dcb_1", "Igbt_2" }, m_scp2.GetFileList(rootPath + "fw_fault_logs"));
            Assert.Empty(m_scp2.GetFileList(rootPath + "motor_fault_logs"));
            Assert.Equal(new[] { "Sw_1" }, m_scp2.GetFileList(rootPath + "sw_fault_logs"));

            // GetFile removes the trailing backslash and appends the platform's separator and the
            // remote name, so the file lands as Dcb_1 inside m_local.
            m_scp2.GetFile(rootPath + "fw_fault_logs/Dcb_1", m_local + "\\");
            Assert.Equal("dcb", File.ReadAllText(Path.Combine(m_local, "Dcb_1")));
        }
    }
}

using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ReleaseTools
{
    /// <summary>
    /// The link to the target: files go over SFTP, commands run in the target's shell over SSH.
    /// Remote paths use forward slashes.
    /// </summary>
    public class Scp2
    {
        SftpClient m_sftp;
        SshClient m_ssh;

        /// <summary>
        /// Reads Settings/Target (Host, Port, User, KeyFile) from the settings file and connects;
        /// throws when the file can't be read or the target can't be reached.
        /// </summary>
        public Scp2(string settingsFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(settingsFile);
            XmlNode target = doc.SelectSingleNode("/Settings/Target");

            string host = XmlTools.XmlHelper.GetElementString(target, "Host");
            int port = XmlTools.XmlHelper.GetElementStringInt32(target, "Port", 22);
            string user = XmlTools.XmlHelper.GetElementStringValue(target, "User", "root");
            PrivateKeyFile key = new PrivateKeyFile(XmlTools.XmlHelper.GetElementString(target, "KeyFile"));

            m_sftp = new SftpClient(host, port, user, key);
            m_ssh = new SshClient(host, port, user, key);
            m_sftp.Connect();
            m_ssh.Connect();
        }

        /// <summary>
        /// A remotePath ending in '/' is a folder, where the file keeps its local name. Returns false
        /// when the local file can't be read or the target refuses the file.
        /// </summary>
        public bool UploadFile(string localFile, string remotePath)
        {
            if (remotePath.EndsWith("/"))
                remotePath += Path.GetFileName(localFile);

            try
            {
                using (FileStream stream = File.OpenRead(localFile))
                {
                    m_sftp.UploadFile(stream, remotePath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes a file in /mnt/sd/Releases the active release.
        /// </summary>
        public void SetRelease(string releaseFile)
        {
            m_sftp.WriteAllText("/mnt/sd/active_release", string.Format("Active Release=/mnt/sd/Releases/{0}\n", releaseFile));
        }

        /// <summary>
        /// A localPath that is an existing folder or ends in a slash or backslash gets the file under
        /// its remote name; any other localPath is the file to write.
        /// </summary>
        public void GetFile(string remoteFile, string localPath)
        {
            string name = remoteFile.Substring(remoteFile.LastIndexOf('/') + 1);
            if (localPath.EndsWith("\\") || localPath.EndsWith("/"))
                localPath = localPath.Substring(0, localPath.Length - 1) + Path.DirectorySeparatorChar + name;
            else if (Directory.Exists(localPath))
                localPath = Path.Combine(localPath, name);

            using (FileStream stream = File.Create(localPath))
            {
                m_sftp.DownloadFile(remoteFile, stream);
            }
        }

        /// <summary>
        /// The sorted names in a remote folder; empty when the folder doesn't exist.
        /// </summary>
        public IReadOnlyCollection<string> GetFileList(string remoteFolder)
        {
            if (!m_sftp.Exists(remoteFolder))
                return new List<string>();

            return m_sftp.ListDirectory(remoteFolder)
                         .Select((ISftpFile f) => { return f.Name; })
                         .Where((string n) => { return n != "." && n != ".."; })
                         .OrderBy((string n) => { return n; }, StringComparer.Ordinal)
                         .ToList();
        }

        public void DeleteFile(string remoteFile)
        {
            m_sftp.DeleteFile(remoteFile);
        }

        /// <summary>
        /// The path goes to the shell unquoted, so '?' and '*' in it match on the target.
        /// </summary>
        public void DeleteFolderExact(string remoteFolder)
        {
            m_ssh.RunCommand(string.Format("rm -rf {0}", remoteFolder));
        }

        /// <summary>
        /// Deletes what the folder holds and keeps the folder; the path goes to the shell unquoted.
        /// </summary>
        public void DeleteFolderContent(string remoteFolder)
        {
            m_ssh.RunCommand(string.Format("rm -rf {0}/*", remoteFolder));
        }

        public void Reboot()
        {
            m_ssh.RunCommand("reboot");
        }

        public void Halt()
        {
            m_ssh.RunCommand("halt");
        }

        /// <summary>
        /// Formats only once the card is unmounted, then mounts it again.
        /// </summary>
        public void FormatSdCardToExt4()
        {
            m_ssh.RunCommand("umount /mnt/sd && mkfs.ext4 -F /dev/mmcblk0p1; mount -t ext4 /dev/mmcblk0p1 /mnt/sd");
        }

        public void CreateFolderStructure()
        {
            m_ssh.RunCommand("mkdir -p /mnt/sd/Releases /mnt/sd/Data");
        }

        /// <summary>
        /// time is in busybox date's form, yyyy.MM.dd-HH:mm:ss.
        /// </summary>
        public void SetTime(string time)
        {
            m_ssh.RunCommand(string.Format("date -s {0}", time));
        }

        /// <summary>
        /// Copies every file under remoteFolder, subfolders included, that localFolder lacks or holds
        /// with another size; nothing is deleted.
        /// </summary>
        public void SynchronizeFolders_TargetToLocal(string remoteFolder, string localFolder)
        {
            Directory.CreateDirectory(localFolder);
            foreach (ISftpFile entry in m_sftp.ListDirectory(remoteFolder))
            {
                if (entry.Name == "." || entry.Name == "..")
                    continue;

                string localPath = Path.Combine(localFolder, entry.Name);
                if (entry.IsDirectory)
                {
                    SynchronizeFolders_TargetToLocal(entry.FullName, localPath);
                }
                else if (!File.Exists(localPath) || new FileInfo(localPath).Length != entry.Length)
                {
                    using (FileStream stream = File.Create(localPath))
                    {
                        m_sftp.DownloadFile(entry.FullName, stream);
                    }
                }
            }
        }
    }
}

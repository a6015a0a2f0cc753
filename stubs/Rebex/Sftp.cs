// Stand-in for Rebex SFTP: only the members that ReportDownloader calls, handing the work on to SSH.NET.
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace Rebex
{
    public static class Licensing
    {
        /// <summary>
        /// The key is only stored; this stub checks no licence.
        /// </summary>
        public static string Key { get; set; }
    }
}

namespace Rebex.Net
{
    public class SftpItem
    {
        public string Name { get; set; }

        public bool IsFile { get; set; }
    }

    public class SftpItemCollection : List<SftpItem>
    {
    }

    public class Sftp
    {
        private string serverName;
        private SftpClient client;

        /// <summary>
        /// In this stub, Connect only stores the server name and the SSH.NET connection opens in
        /// Login, whereas Rebex connects here.
        /// </summary>
        public void Connect(string serverName)
        {
            this.serverName = serverName;
        }

        public void Login(string userName, string password)
        {
            client = new SftpClient(serverName, userName, password);
            client.Connect();
        }

        public void ChangeDirectory(string path)
        {
            client.ChangeDirectory(path);
        }

        public string GetCurrentDirectory()
        {
            return client.WorkingDirectory;
        }

        public SftpItemCollection GetList()
        {
            var list = new SftpItemCollection();
            foreach (var file in client.ListDirectory(client.WorkingDirectory))
            {
                list.Add(new SftpItem { Name = file.Name, IsFile = file.IsRegularFile });
            }
            return list;
        }

        public void GetFile(string remotePath, string localPath)
        {
            using (var stream = File.Create(localPath))
            {
                client.DownloadFile(remotePath, stream);
            }
        }

        public void Rename(string fromPath, string toPath)
        {
            client.RenameFile(fromPath, toPath);
        }

        public void CreateDirectory(string path)
        {
            client.CreateDirectory(path);
        }

        public void Disconnect()
        {
            client.Disconnect();
        }
    }
}

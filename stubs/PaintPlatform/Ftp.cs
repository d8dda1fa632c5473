// Replacement for DRAVEVIO.Robotics.Paint.IO.FileSystem.FTP: a file service on an FTP server,
// through System.Net's FtpWebRequest, rooted at a folder of the server.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;

namespace DRAVEVIO.Robotics.Paint.IO.FileSystem.FTP
{
    public class FtpException : IOException
    {
        public FtpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class FtpFileService : FileService
    {
        readonly string _ip;
        readonly string _root;
        NetworkCredential _credential;

        public FtpFileService(string ip, string userName, string password, string root)
        {
            _ip = ip;
            _root = Normalize(root);
            _credential = new NetworkCredential(userName, password);
        }

        public override string CommunicationType
        {
            get { return "FTP"; }
        }

        public override bool Connected
        {
            get
            {
                try
                {
                    return CheckConnected();
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// False when the server refuses the login; FtpException when it cannot be reached.
        /// </summary>
        public bool CheckConnected()
        {
            if (string.IsNullOrEmpty(_credential.UserName))
                throw new ArgumentNullException("userName");
            try
            {
                Call("", WebRequestMethods.Ftp.PrintWorkingDirectory, null);
                return true;
            }
            catch (WebException e) when (Status(e) == FtpStatusCode.NotLoggedIn)
            {
                return false;
            }
            catch (WebException e)
            {
                throw new FtpException(e.Message, e);
            }
        }

        public override void CreateDirectory(string path, string userName, string userComment)
        {
            Run(path, WebRequestMethods.Ftp.MakeDirectory, false);
        }

        public override void DeleteDirectory(string path, string userName, string userComment)
        {
            Run(path, WebRequestMethods.Ftp.RemoveDirectory, false);
        }

        public override void DeleteFile(string path, string userName, string userComment)
        {
            Run(path, WebRequestMethods.Ftp.DeleteFile, true);
        }

        public override bool DirectoryExists(string path)
        {
            return Exists(path + "/", WebRequestMethods.Ftp.ListDirectory);
        }

        public override bool FileExists(string path)
        {
            return Exists(path, WebRequestMethods.Ftp.GetFileSize);
        }

        /// <summary>
        /// Reads a Unix-style LIST: permissions, links, owner, group, size, month, day, time or
        /// year, name.
        /// </summary>
        public override Collection<FileSystemInfo> GetDir(string path)
        {
            string folder = Normalize(path);
            Collection<FileSystemInfo> list = new Collection<FileSystemInfo>();
            string text = new StreamReader(Run(folder + "/", WebRequestMethods.Ftp.ListDirectoryDetails, false)).ReadToEnd();
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 9 || parts[8] == "." || parts[8] == "..")
                    continue;
                string stamp = parts[5] + " " + parts[6] + " " + parts[7];
                DateTime modified;
                if (!DateTime.TryParseExact(stamp, new[] { "MMM d HH:mm", "MMM d yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out modified))
                    modified = DateTime.MinValue;
                list.Add(new FileSystemInfo(long.Parse(parts[4], CultureInfo.InvariantCulture), parts[8],
                    folder.Length == 0 ? parts[8] : folder + "/" + parts[8], modified, parts[0].StartsWith("d")));
            }
            return list;
        }

        public override Stream GetFile(string path)
        {
            return Run(path, WebRequestMethods.Ftp.DownloadFile, true);
        }

        public override void Put(string path, Stream stream, string userName, string userComment)
        {
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            Run(path, WebRequestMethods.Ftp.UploadFile, true, request =>
            {
                using (Stream upload = request.GetRequestStream())
                    data.WriteTo(upload);
            });
        }

        public override void Rename(string oldPath, string newPath, string userName, string userComment)
        {
            Run(oldPath, WebRequestMethods.Ftp.Rename, true, request => request.RenameTo = "/" + Full(newPath));
        }

        public override void RenameDir(string oldPath, string newPath, string userName, string userComment)
        {
            Run(oldPath, WebRequestMethods.Ftp.Rename, false, request => request.RenameTo = "/" + Full(newPath));
        }

        public override void SetUserAndPassword(string userName, string password)
        {
            _credential = new NetworkCredential(userName, password);
        }

        string Full(string path)
        {
            return (_root + "/" + Normalize(path)).Trim('/');
        }

        bool Exists(string path, string method)
        {
            try
            {
                Call(path, method, null);
                return true;
            }
            catch (WebException e) when (Status(e) == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the request and turns a refusal for a missing path into the System.IO exception
        /// for a missing file or, when the path's folder is missing too, for a missing folder.
        /// </summary>
        Stream Run(string path, string method, bool isFile, Action<FtpWebRequest> prepare = null)
        {
            try
            {
                return Call(path, method, prepare);
            }
            catch (WebException e) when (Status(e) == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                string folder = Path.GetDirectoryName(Normalize(path).Replace('/', Path.DirectorySeparatorChar));
                if (isFile && (string.IsNullOrEmpty(folder) || DirectoryExists(folder)))
                    throw new FileNotFoundException("File not found: " + path, path, e);
                throw new DirectoryNotFoundException("Directory not found: " + path, e);
            }
            catch (WebException e)
            {
                throw new FtpException(e.Message, e);
            }
        }

        Stream Call(string path, string method, Action<FtpWebRequest> prepare)
        {
            string full = Full(path) + (path.EndsWith("/") && Full(path).Length > 0 ? "/" : "");
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _ip + "/" + full));
            request.Method = method;
            request.Credentials = _credential;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;
            request.Timeout = 15000;
            prepare?.Invoke(request);
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (Stream body = response.GetResponseStream())
            {
                MemoryStream result = new MemoryStream();
                body.CopyTo(result);
                result.Seek(0, SeekOrigin.Begin);
                return result;
            }
        }

        static FtpStatusCode Status(WebException e)
        {
            FtpWebResponse response = e.Response as FtpWebResponse;
            return response == null ? FtpStatusCode.Undefined : response.StatusCode;
        }
    }
}

// Replacement for DRAVEVIO.Robotics.Paint.IO.FileSystem.IPS: the IPS (paint server) files of a
// controller, reached through the controller's cache, where they lie under ipsdata/node1.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache;

namespace DRAVEVIO.Robotics.Paint.IO.FileSystem.IPS
{
    public class IpsFileService : FileService
    {
        const string Root = "ipsdata/node1";
        readonly CacheFileService _controller;

        public IpsFileService(CacheFileService controller, string ip)
        {
            _controller = controller;
        }

        public override string CommunicationType
        {
            get { return "IPS"; }
        }

        public override bool Connected
        {
            get { return _controller.Connected; }
        }

        static string Full(string path)
        {
            return Root + "/" + Normalize(path);
        }

        public override void CreateDirectory(string path, string userName, string userComment)
        {
            _controller.CreateDirectory(Full(path), userName, userComment);
        }

        public override void DeleteDirectory(string path, string userName, string userComment)
        {
            _controller.DeleteDirectory(Full(path), userName, userComment);
        }

        public override void DeleteFile(string path, string userName, string userComment)
        {
            _controller.DeleteFile(Full(path), userName, userComment);
        }

        public override bool DirectoryExists(string path)
        {
            return _controller.DirectoryExists(Full(path));
        }

        public override bool FileExists(string path)
        {
            return _controller.FileExists(Full(path));
        }

        /// <summary>
        /// Entry paths are given relative to the IPS root.
        /// </summary>
        public override Collection<FileSystemInfo> GetDir(string path)
        {
            return new Collection<FileSystemInfo>(_controller.GetDir(Full(path))
                .Select(x => new FileSystemInfo(x.Size, x.Name, x.Path.Substring(Root.Length + 1), x.LastModified, x.IsDirectory)).ToList());
        }

        public override Stream GetFile(string path)
        {
            return _controller.GetFile(Full(path));
        }

        public override void Put(string path, Stream stream, string userName, string userComment)
        {
            _controller.Put(Full(path), stream, userName, userComment);
        }

        public override void Rename(string oldPath, string newPath, string userName, string userComment)
        {
            _controller.Rename(Full(oldPath), Full(newPath), userName, userComment);
        }

        public override void RenameDir(string oldPath, string newPath, string userName, string userComment)
        {
            _controller.RenameDir(Full(oldPath), Full(newPath), userName, userComment);
        }

        /// <summary>
        /// The IPS files are reached with the controller's login.
        /// </summary>
        public override void SetUserAndPassword(string userName, string password)
        {
        }
    }
}

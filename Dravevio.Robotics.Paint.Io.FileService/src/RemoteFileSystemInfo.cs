namespace Dravevio.Robotics.Paint.Io.FileService
{
    using System;

    /// <summary>
    /// Remote implementation of a file system info
    /// </summary>
    public class RemoteFileSystemInfo
    {
        /// <summary>
        /// Size of file / dir
        /// </summary>
        private long _size;
        /// <summary>
        /// Name of file / dir
        /// </summary>
        private string _name;
        /// <summary>
        /// Path to this file / dir, no filename, ends without a '/'
        /// </summary>
        private string _path;
        /// <summary>
        /// Last modified last modified
        /// </summary>
        private DateTime _lastModified;
        /// <summary>
        /// Is this fileinfo a directory or a file
        /// </summary>
        private bool _isDirectory;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public RemoteFileSystemInfo()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="size"></param>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="lastModified"></param>
        /// <param name="isDirectory"></param>
        public RemoteFileSystemInfo(long size, string name, string path, DateTime lastModified, bool isDirectory)
        {
            // The fields are set in any order; no validation is done, so a null name or path is
            // kept as given.
            _isDirectory = isDirectory;
            _lastModified = lastModified;
            _name = name;
            _path = path;
            _size = size;
        }

        /// <summary>
        /// Compares if this path matches the supplied path. Is case-insensitive and uses '\\' and '/' as equivalent
        /// </summary>
        /// <param name="path">Path to check up against this instances path</param>
        /// <returns>True if the path is the same, false otherwise</returns>
        public bool ComparePath(string path)
        {
            // The comparison ignores case and treats '\' and '/' as the same, so "Programs\A"
            // matches "/programs/a".
            return FileSystemPath.ComparePath(Path, path);
        }

        /// <summary>
        /// Gets and sets if this FileSystemInfo is a directory or not
        /// </summary>
        public bool IsDirectory
        {
            get
            {
                return _isDirectory;
            }
            set
            {
                _isDirectory = value;
            }
        }

        /// <summary>
        /// Gets and sets when this file was last modified
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                return _lastModified;
            }
            set
            {
                _lastModified = value;
            }
        }

        /// <summary>
        /// Gets and sets the name of the file / directory
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets and sets the path to the file / directory. Relative to the fileservice
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        /// <summary>
        /// Gets and sets the size of the file / directory
        /// </summary>
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }
    }
}

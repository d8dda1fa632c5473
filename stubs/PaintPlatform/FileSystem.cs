// Replacement for DRAVEVIO.Robotics.Paint.IO.FileSystem, the paint platform's file systems: the
// common FileService base, its listing entries and the change-log settings.
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileSystem
{
    /// <summary>
    /// Paths are relative to the service's root and take '\' and '/' alike. A missing file raises
    /// FileNotFoundException, a missing folder DirectoryNotFoundException.
    /// </summary>
    public abstract class FileService : IDisposable
    {
        public abstract string CommunicationType { get; }
        public abstract bool Connected { get; }
        public abstract void CreateDirectory(string path, string userName, string userComment);
        public abstract void DeleteDirectory(string path, string userName, string userComment);
        public abstract void DeleteFile(string path, string userName, string userComment);
        public abstract bool DirectoryExists(string path);
        public abstract bool FileExists(string path);
        public abstract Collection<FileSystemInfo> GetDir(string path);
        public abstract Stream GetFile(string path);

        /// <summary>
        /// Stores the whole stream, from its start when it can seek.
        /// </summary>
        public abstract void Put(string path, Stream stream, string userName, string userComment);
        public abstract void Rename(string oldPath, string newPath, string userName, string userComment);
        public abstract void RenameDir(string oldPath, string newPath, string userName, string userComment);
        public abstract void SetUserAndPassword(string userName, string password);

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The path with '/' separators and no leading or trailing separator.
        /// </summary>
        public static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }
    }

    /// <summary>
    /// One entry of a listing; Path is the entry's own path relative to the service's root.
    /// </summary>
    public class FileSystemInfo
    {
        public FileSystemInfo(long size, string name, string path, DateTime lastModified, bool isDirectory)
        {
            Size = size;
            Name = name;
            Path = path;
            LastModified = lastModified;
            IsDirectory = isDirectory;
        }

        public long Size { get; }
        public string Name { get; }
        public string Path { get; }
        public DateTime LastModified { get; }
        public bool IsDirectory { get; }
    }

    public class VersionLogSettings
    {
        public string PlantStructurePath { get; set; }
        public string CmdProcessPath { get; set; }
        public string CmdScriptPath { get; set; }
        public string Type { get; set; }
        public bool CmdScriptUseFile { get; set; }
    }

    /// <summary>
    /// Takes the change-log settings and stores nothing: no change log is written, as for the type
    /// "None".
    /// </summary>
    public class VersionLogFactory
    {
        public static VersionLogFactory Current { get; } = new VersionLogFactory();

        public void Configure(VersionLogSettings settings)
        {
        }
    }
}

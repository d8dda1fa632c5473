// Replacement for DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache: a file service that passes each call
// to its source service, keeps the listings it has read, and watches the listed folders for new,
// changed and deleted files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache
{
    /// <summary>
    /// Get: a new file, Update: a changed file, Delete: a file that is gone.
    /// </summary>
    public enum CacheAction
    {
        Get,
        Update,
        Delete
    }

    public class CacheActionInfo
    {
        public CacheActionInfo(CacheAction actions, FileSystemInfo fileSystemInfo)
        {
            Actions = actions;
            FileSystemInfo = fileSystemInfo;
        }

        public CacheAction Actions { get; }
        public FileSystemInfo FileSystemInfo { get; }
    }

    public class CacheUpdateCompletedEventArgs : EventArgs
    {
        public CacheUpdateCompletedEventArgs(List<CacheActionInfo> cachActionInfos)
        {
            CachActionInfos = cachActionInfos;
        }

        public List<CacheActionInfo> CachActionInfos { get; }
    }

    public class CacheFileService : FileService
    {
        /// <summary>
        /// How often the listed folders are read again to find changes.
        /// </summary>
        const int WatchIntervalMilliseconds = 2000;

        readonly FileService _source;
        internal readonly string _cachePath;
        readonly Dictionary<string, Collection<FileSystemInfo>> _listings = new Dictionary<string, Collection<FileSystemInfo>>();
        readonly Timer _watch;

        internal CacheFileService(FileService source, string cacheId, string cachePath, bool watchChanges)
        {
            _source = source;
            CacheId = cacheId;
            _cachePath = cachePath;
            Directory.CreateDirectory(cachePath);
            if (watchChanges)
                _watch = new Timer(Watch, null, WatchIntervalMilliseconds, Timeout.Infinite);
        }

        public string CacheId { get; }

        /// <summary>
        /// Raised when watching found changes in the listed folders.
        /// </summary>
        public event EventHandler<CacheUpdateCompletedEventArgs> CacheUpdateComplete;

        public override string CommunicationType
        {
            get { return _source.CommunicationType; }
        }

        public override bool Connected
        {
            get { return _source.Connected; }
        }

        public override void CreateDirectory(string path, string userName, string userComment)
        {
            _source.CreateDirectory(path, userName, userComment);
        }

        public override void DeleteDirectory(string path, string userName, string userComment)
        {
            _source.DeleteDirectory(path, userName, userComment);
        }

        public override void DeleteFile(string path, string userName, string userComment)
        {
            _source.DeleteFile(path, userName, userComment);
        }

        public override bool DirectoryExists(string path)
        {
            return _source.DirectoryExists(path);
        }

        public override bool FileExists(string path)
        {
            return _source.FileExists(path);
        }

        public override Collection<FileSystemInfo> GetDir(string path)
        {
            Collection<FileSystemInfo> listing = _source.GetDir(path);
            lock (_listings)
                _listings[Normalize(path)] = listing;
            return listing;
        }

        /// <summary>
        /// The listing last read for the folder; empty for a folder never listed.
        /// </summary>
        public Collection<FileSystemInfo> GetDirCached(string path)
        {
            Collection<FileSystemInfo> listing;
            lock (_listings)
                return _listings.TryGetValue(Normalize(path), out listing) ? listing : new Collection<FileSystemInfo>();
        }

        public bool FileExistsCached(string path)
        {
            string name = Path.GetFileName(Normalize(path));
            return GetDirCached(Path.GetDirectoryName(Normalize(path))).Any(x => !x.IsDirectory && x.Name == name);
        }

        public override Stream GetFile(string path)
        {
            return _source.GetFile(path);
        }

        public override void Put(string path, Stream stream, string userName, string userComment)
        {
            _source.Put(path, stream, userName, userComment);
        }

        public override void Rename(string oldPath, string newPath, string userName, string userComment)
        {
            _source.Rename(oldPath, newPath, userName, userComment);
        }

        public override void RenameDir(string oldPath, string newPath, string userName, string userComment)
        {
            _source.RenameDir(oldPath, newPath, userName, userComment);
        }

        public override void SetUserAndPassword(string userName, string password)
        {
            _source.SetUserAndPassword(userName, password);
        }

        public override void Dispose()
        {
            if (_watch != null)
                _watch.Dispose();
            _source.Dispose();
        }

        /// <summary>
        /// Reads each listed folder again and compares it with the listing kept: a folder that is
        /// gone counts as all its files deleted.
        /// </summary>
        void Watch(object state)
        {
            List<CacheActionInfo> actions = new List<CacheActionInfo>();
            string[] folders;
            lock (_listings)
                folders = _listings.Keys.ToArray();
            foreach (string folder in folders)
            {
                Collection<FileSystemInfo> now;
                try
                {
                    now = _source.GetDir(folder);
                }
                catch (DirectoryNotFoundException)
                {
                    now = new Collection<FileSystemInfo>();
                }
                catch (Exception)
                {
                    continue;
                }
                Collection<FileSystemInfo> before = GetDirCached(folder);
                foreach (FileSystemInfo item in now)
                {
                    FileSystemInfo old = before.FirstOrDefault(x => x.Name == item.Name);
                    if (old == null)
                        actions.Add(new CacheActionInfo(CacheAction.Get, item));
                    else if (old.Size != item.Size || old.LastModified != item.LastModified)
                        actions.Add(new CacheActionInfo(CacheAction.Update, item));
                }
                actions.AddRange(before.Where(x => now.All(y => y.Name != x.Name)).Select(x => new CacheActionInfo(CacheAction.Delete, x)));
                lock (_listings)
                    _listings[folder] = now;
            }
            if (actions.Count > 0)
                CacheUpdateComplete?.Invoke(this, new CacheUpdateCompletedEventArgs(actions));
            try
            {
                _watch.Change(WatchIntervalMilliseconds, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    public class CacheFactory
    {
        readonly List<CacheFileService> _caches = new List<CacheFileService>();

        public static CacheFactory Current { get; } = new CacheFactory();

        /// <summary>
        /// A cache of source with its folder at cachePath; watchChanges starts watching the folders
        /// it lists.
        /// </summary>
        public CacheFileService CreateLocalCache(FileService source, string cacheId, string cachePath, bool watchChanges)
        {
            CacheFileService cache = new CacheFileService(source, cacheId, cachePath, watchChanges);
            lock (_caches)
                _caches.Add(cache);
            return cache;
        }

        public List<CacheFileService> GetAll()
        {
            lock (_caches)
                return _caches.ToList();
        }

        /// <summary>
        /// Forgets the cache and deletes its folder.
        /// </summary>
        public void DeleteCache(CacheFileService cache)
        {
            lock (_caches)
                _caches.Remove(cache);
            if (Directory.Exists(cache._cachePath))
                Directory.Delete(cache._cachePath, true);
        }
    }
}

/*
 * Client-side handle for one remote file service, identified by the id it is built with, that
 * forwards directory, file, rename and put operations to the service client held by
 * Controller.Current. Most remote calls turn a FaultException into FileServiceException, or by
 * fault code name into DirectoryNotFoundException or FileNotFoundException. They answer a
 * CommunicationException, and in the Put overloads a TimeoutException, by handing it to the
 * controller's reconnect and calling again. The constructor registers the instance with the
 * controller, each event subscription registers it for notifications, and Dispose passes it back
 * through RemoteFileServiceDispose. CacheUpdateComplete and FireFileChanged are the internal
 * methods that raise the two events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    public class RemoteFileServices : IDisposable
    {
        /// <summary>
        /// Set to Connecting by the constructor and afterwards written only by the State getter.
        /// </summary>
        private RemoteFileServiceState _state;
        /// <summary>
        /// Holds -1 until the constructor stores the real id; the initializer runs before the
        /// constructor body.
        /// </summary>
        private int _remoteFileServiceId = -1;
        /// <summary>
        /// Each add stores the handler in _cacheUpdated and then, under a lock on this instance,
        /// registers the instance with the controller for its id; each remove undoes both, so two
        /// handlers mean two registrations for the same id.
        /// </summary>
        public event EventHandler<CacheUpdatedEventArgs> CacheUpdated
        {
            add
            {
                _cacheUpdated += value;
                lock (this)
                {
                    Controller.Current.AddCacheUpdatedEvents(_remoteFileServiceId, this);
                }
            }
            remove
            {
                _cacheUpdated -= value;
                lock (this)
                {
                    Controller.Current.RemoveCacheUpdatedEvents(_remoteFileServiceId, this);
                }
            }
        }

        /// <summary>
        /// Same pattern as CacheUpdated, for the notifications raised by FireFileChanged.
        /// </summary>
        public event EventHandler<ChangedEventArgs> FileChanged
        {
            add
            {
                _fileChanged += value;
                lock (this)
                {
                    Controller.Current.AddFileChangedEvents(_remoteFileServiceId, this);
                }
            }
            remove
            {
                _fileChanged -= value;
                lock (this)
                {
                    Controller.Current.RemoveFileChangedEvents(_remoteFileServiceId, this);
                }
            }
        }

        /// <summary>
        /// Returns name of currently active communication type on this fileService.
        /// </summary>
        public string CommunicationType
        {
            get
            {
                try
                {
                    return GetFileServiceClient().GetCommunicationType(_remoteFileServiceId);
                }
                catch (FaultException x)
                {
                    throw new FileServiceException(x.Message);
                }
                catch (CommunicationException x)
                {
                    WaitReady(x);
                    // On communication failure the getter reads itself again after WaitReady.
                    return CommunicationType;
                }
            }
        }

        /// <summary>
        /// Returns if connected to remote filesystem.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    // Asked of the service on every read; unlike State, nothing is cached.
                    return GetFileServiceClient().GetConnected(_remoteFileServiceId);
                }
                catch (FaultException x)
                {
                    throw new FileServiceException(x.Message);
                }
                catch (CommunicationException x)
                {
                    WaitReady(x);
                    return Connected;
                }
            }
        }

        internal int RemoteFileServiceId
        {
            get { return _remoteFileServiceId; }
        }

        /// <summary>
        /// Returns current state of remote filesystem.
        /// Use this for recovery on error!
        /// </summary>
        public RemoteFileServiceState State
        {
            get
            {
                // Refreshes only while the cached value is numerically above
                // WaitOnFileServiceProcess (2), i.e. NotPossibleToConnect through Online. Unkown
                // (0), Error (1) and WaitOnFileServiceProcess return without a remote call, and
                // since only this getter updates _state, a GetState result of Error or Unkown
                // stays for the instance's life. Example: Connecting (4) is above 2, so the
                // service is queried; if that faults, Error is stored and later reads skip the
                // query.
                if (_state > RemoteFileServiceState.WaitOnFileServiceProcess)
                {
                    _state = GetState();
                }
                return _state;
            }
        }

        private RemoteFileServiceState GetState()
        {
            try
            {
                RemoteFileServiceState state;
                var fileServiceState = GetFileServiceClient().GetStatus(_remoteFileServiceId).State.ToString();
                // Matched by name so the alias members apply; an unmatched name leaves Unkown, the
                // default Enum.TryParse sets on failure.
                Enum.TryParse(fileServiceState, out state);
                return state;
            }
            catch (FaultException)
            {
                // A service fault surfaces as the Error state instead of an exception.
                return RemoteFileServiceState.Error; //ok
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return GetState();
            }
        }

        /// <summary>
        /// Fields are set before registering, so the controller receives an instance that already
        /// carries its real id and the Connecting state.
        /// </summary>
        internal RemoteFileServices(int remoteFileServiceId)
        {
            _state = RemoteFileServiceState.Connecting;
            _remoteFileServiceId = remoteFileServiceId;
            Controller.Current.RemoteFileServiceCreated(remoteFileServiceId, this);
        }

        public void CreateDirectory(string path, string userName = "", string userComment = "")
        {
            try
            {
                GetFileServiceClient().CreateDirectory(_remoteFileServiceId, path, userName, userComment);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                CreateDirectory(path, userName, userComment);
            }
        }

        public void DeleteDirectory(string path, string userName = "", string userComment = "")
        {
            try
            {
                GetFileServiceClient().DeleteDirectory(_remoteFileServiceId, path, userName, userComment);
            }
            catch (FaultException x)
            {
                // Only the fault code name DirectoryNotFound becomes the System.IO exception; any
                // other fault is wrapped as FileServiceException.
                if (x.Code.Name == "DirectoryNotFound")
                {
                    throw new DirectoryNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                DeleteDirectory(path, userName, userComment);
            }
        }

        public void DeleteFile(string path, string userName = "", string userComment = "")
        {
            try
            {
                GetFileServiceClient().DeleteFile(_remoteFileServiceId, path, userName, userComment);
            }
            catch (FaultException x)
            {
                // DeleteFile maps the same DirectoryNotFound code, not a FileNotFound code; other
                // faults become FileServiceException.
                if (x.Code.Name == "DirectoryNotFound")
                {
                    throw new DirectoryNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                DeleteFile(path, userName, userComment);
            }
        }

        public bool DirectoryExists(string path)
        {
            try
            {
                return GetFileServiceClient().DirectoryExists(_remoteFileServiceId, path);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return DirectoryExists(path);
            }
        }

        public void Dispose()
        {
            // Hands the instance and its id to the controller; handlers added through CacheUpdated
            // or FileChanged are not detached here.
            Controller.Current.RemoteFileServiceDispose(_remoteFileServiceId, this);
        }

        public bool FileExists(string path, bool getCachedVersion = false)
        {
            try
            {
                return GetFileServiceClient().FileExists(_remoteFileServiceId, path, getCachedVersion);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                // The retry passes only path, so after a reconnect the lookup runs with
                // getCachedVersion false whatever the caller asked.
                return FileExists(path);
            }
        }

        public IEnumerable<RemoteFileSystemInfo> GetDir(string path, string searchPattern, SearchOption searchOption)
        {
            // Searches are filtered by pattern. Recursive searches apply searchPattern to the entries
            // of every directory they walk, and walk every subdirectory whatever its name.
            if (searchOption == SearchOption.TopDirectoryOnly)
                return GetDir(path, searchPattern);

            //Recursive search 
            var allFound = new List<RemoteFileSystemInfo>();
            // GetDirRemote returns a List, so enumerating this result twice below makes one remote
            // call per folder, not two.
            var getDirResults = GetDir(path, false);
            // Example with pattern "*.mod": in a folder holding a.mod and sub, only a.mod is
            // added, yet sub is still walked below; results come out depth-first, each folder's
            // matches before its subfolders'.
            allFound.AddRange(getDirResults.Where(x => string.IsNullOrEmpty(searchPattern) || searchPattern == "*.*" ||
                PatternMatcher.StrictMatchPattern(searchPattern, x.Name)));
            foreach (var getDirResult in getDirResults)
            {
                // EndsWith(".") skips any directory whose name ends in a dot, not only . and ..; a
                // DirectoryNotFoundException from any subfolder ends the whole search.
                if (getDirResult.IsDirectory && !getDirResult.Name.EndsWith(".", StringComparison.OrdinalIgnoreCase))
                    //Dont go into . or .. directories
                    allFound.AddRange(GetDir(getDirResult.Path, searchPattern, searchOption));
            }
            return allFound;
        }

        public IEnumerable<RemoteFileSystemInfo> GetDir(string path, string searchPattern)
        {
            // Always a fresh, non-cached listing of the single folder.
            var results = GetDir(path, false);
            // An empty pattern and *.* both skip filtering; any other pattern, including *, goes
            // through StrictMatchPattern against the entry name only.
            if (string.IsNullOrEmpty(searchPattern) || searchPattern == "*.*")
            {
                return results;
            }
            var searchedResults = new List<RemoteFileSystemInfo>();
            foreach (var fileSystemInfo in results)
            {
                if (PatternMatcher.StrictMatchPattern(searchPattern, fileSystemInfo.Name))
                {
                    searchedResults.Add(fileSystemInfo);
                }
            }
            return searchedResults;
        }


        /// <summary>
        /// Returns information about all files and folders in current folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="getCachedVersion">Enabling will result in that the fileservice only returns files currently known about, 
        /// no new information is fetched. first call to GetDir must always be without getCachedVersion enabled.</param>
        /// <returns></returns>
        public IEnumerable<RemoteFileSystemInfo> GetDir(string path, bool getCachedVersion = false)
        {
            try
            {
                return GetDirRemote(path, getCachedVersion);
            }
            catch (FaultException x)
            {
                if (x.Code.Name == "DirectoryNotFound")
                {
                    throw new DirectoryNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                // The retry drops getCachedVersion, so a reconnect always fetches a fresh listing.
                return GetDir(path);
            }
        }

        /// <summary>
        /// Fetch a file from remote filesystem.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="getCachedVersion">Enabling will result in that the fileservice only returns files currently known about, 
        /// no new information is fetched. first call to GetDir must always be without getCachedVersion enabled.</param>
        /// <returns></returns>
        public Stream GetFile(string path, bool getCachedVersion = false)
        {
            try
            {
                return GetFileServiceClient().GetFile(_remoteFileServiceId, path, getCachedVersion);
            }
            catch (FaultException x)
            {
                // The FileNotFound code becomes FileNotFoundException; as in GetDir, the retry
                // below runs with getCachedVersion false.
                if (x.Code.Name == "FileNotFound")
                {
                    throw new FileNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return GetFile(path);
            }
        }

        /// <summary>
        /// Put filedata to remote filesystem.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="stream"></param>
        public void Put(string path, Stream stream)
        {
            // With two arguments C# binds to this overload rather than the one with optional
            // parameters, which it then calls with empty name and comment.
            Put(path, stream, "", "");
        }

        /// <summary>
        /// Put filedata to remote filesystem.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="stream">Stream of file to copy</param>
        /// <param name="userName"></param>
        /// <param name="userComment"></param>
        public void Put(string path, Stream stream, string userName = "", string userComment = "")
        {
            // The whole stream is read into memory before sending, from its current position. A
            // retry sends the bytes already read.
            byte[] raw;
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the caller's current position to the end; the caller's stream is
                // left at its end and is not disposed, and an empty stream sends zero bytes.
                stream.CopyTo(memoryStream);
                raw = memoryStream.ToArray();
            }
            var toSend = new PutStreamObject(_remoteFileServiceId, raw, path, userName, userComment);
            try
            {
                GetFileServiceClient().Put(toSend);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (TimeoutException x)
            {
                // TimeoutException is not a CommunicationException, so it needs its own catch;
                // this is why WaitReady takes any Exception.
                WaitReady(x);
                // The request is rebuilt from the buffered bytes, since the original stream is
                // already consumed.
                Put(path, new MemoryStream(raw), userName, userComment);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                Put(path, new MemoryStream(raw), userName, userComment);
            }
        }

        /// <summary>
        /// Saves changeset to taskname
        /// </summary>
        /// <param name="changeSet"></param>
        public void Put(ChangeSet changeSet)
        {
            // One PutStreamObject per Files entry, with the key as path and the value as content,
            // all sharing the changeset's UserName and UserComment; they go out in a single
            // PutChangeSet call, and an empty changeset sends an empty array.
            var fileCollection = new List<PutStreamObject>();
            foreach (var file in changeSet.Files)
            {
                fileCollection.Add(new PutStreamObject(_remoteFileServiceId, file.Value, file.Key, changeSet.UserName,
                    changeSet.UserComment));
            }
            try
            {
                GetFileServiceClient().PutChangeSet(fileCollection.ToArray());
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (TimeoutException x)
            {
                WaitReady(x);
                // A retry rebuilds the whole collection from the changeset and resends every
                // entry.
                Put(changeSet);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                Put(changeSet);
            }
        }

        public void Rename(string oldPath, string newPath, string userName = "", string userComment = "")
        {
            try
            {
                GetFileServiceClient().Rename(_remoteFileServiceId, oldPath, newPath, userName, userComment);
            }
            catch (FaultException x)
            {
                // Rename maps the FileNotFound code, while RenameDir below maps DirectoryNotFound.
                if (x.Code.Name == "FileNotFound")
                {
                    throw new FileNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                Rename(oldPath, newPath, userName, userComment);
            }
        }

        public void RenameDir(string oldPath, string newPath, string userName = "", string userComment = "")
        {
            try
            {
                GetFileServiceClient().RenameDir(_remoteFileServiceId, oldPath, newPath, userName, userComment);
            }
            catch (FaultException x)
            {
                if (x.Code.Name == "DirectoryNotFound")
                {
                    throw new DirectoryNotFoundException(x.Message);
                }
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                RenameDir(oldPath, newPath, userName, userComment);
            }
        }

        internal void CacheUpdateComplete()
        {
            // Raises CacheUpdated with a new CacheUpdatedEventArgs only when at least one handler
            // is attached.
            if (_cacheUpdated != null)
            {
                _cacheUpdated(this, new CacheUpdatedEventArgs());
            }
        }

        internal void FireFileChanged(List<FileChangeObject> files)
        {
            if (_fileChanged != null)
            {
                foreach (var file in files)
                {
                    ChangedEventArgs args;
                    // Action strings match case-sensitively: Update gives Changed, Get gives
                    // Created, Delete gives Deleted, anything else gives Unknown, and Renamed is
                    // never produced here. One event is raised per file in list order, and the
                    // list is not walked when no handler is attached.
                    switch (file.Action)
                    {
                        case "Update":
                            args = new ChangedEventArgs(FileChangedType.Changed, file, this);
                            break;
                        case "Get":
                            args = new ChangedEventArgs(FileChangedType.Created, file, this);
                            break;
                        case "Delete":
                            args = new ChangedEventArgs(FileChangedType.Deleted, file, this);
                            break;
                        default:
                            args = new ChangedEventArgs(FileChangedType.Unknown, file, this);
                            break;
                    }
                    _fileChanged(this, args);
                }
            }
        }

        private IEnumerable<RemoteFileSystemInfo> GetDirRemote(string path, bool getCachedVersion = false)
        {
            var serviceFileSystemInfos = GetFileServiceClient().GetDir(_remoteFileServiceId, path, getCachedVersion);
            var fileSystemInfos = new List<RemoteFileSystemInfo>();
            foreach (var fileSystemInfo in serviceFileSystemInfos)
            {
                // Copies each service entry's size, name, path, last-modified time and directory
                // flag into a RemoteFileSystemInfo, returning a materialized list.
                fileSystemInfos.Add(new RemoteFileSystemInfo(fileSystemInfo.Size, fileSystemInfo.Name,
                    fileSystemInfo.Path,
                    fileSystemInfo.LastModified, fileSystemInfo.IsDirectory));
            }
            return fileSystemInfos;
        }

        private FileServiceServiceClient GetFileServiceClient()
        {
            // Fetched from the controller on each call, so retries use the client it holds after
            // reconnecting.
            return Controller.Current.GetFileServiceClient();
        }

        private void WaitReady(Exception ex)
        {
            Controller.Current.SetErrorStateAndReconnect(ex);
        }

        /// <summary>
        /// Private field-like events back the public ones so this class can check them for null and
        /// invoke them.
        /// </summary>
        private event EventHandler<CacheUpdatedEventArgs> _cacheUpdated;
        private event EventHandler<ChangedEventArgs> _fileChanged;
    }
}

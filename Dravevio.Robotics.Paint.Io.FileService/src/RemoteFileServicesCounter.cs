namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class that keeps track of the callback that listens to a remote fileservice's
    /// </summary>
    internal class RemoteFileServicesCounter
    {
        /// <summary>
        /// Keeps track of the remote fileservices and which events are being listened to
        /// </summary>
        private Dictionary<RemoteFileServices, Events> _fileServices = new Dictionary<RemoteFileServices, Events>();

        /// <summary>
        /// Constructor. Takes a ref to the remote fileservice and adds it to the dictionary
        /// </summary>
        /// <param name="fileService">Fileservice to store data for</param>
        public RemoteFileServicesCounter(RemoteFileServices fileService)
        {
            // The constructor registers its service with neither event enabled; callers must opt
            // in through the Setup methods before anything is forwarded.
            _fileServices.Add(fileService, new Events());
        }

        /// <summary>
        /// Gets how many remote fileservices this instance listens to cache updated events on
        /// </summary>
        public int CacheUpdateEventCount
        {
            // Counts only entries whose flag is set, so this can be zero while Count is not.
            get { return _fileServices.Count(x => x.Value.CacheUpdatedEvent); }
        }

        /// <summary>
        /// Gets the nr of remote fileservices being listened to for events
        /// </summary>
        public int Count
        {
            get { return _fileServices.Count; }
        }

        /// <summary>
        /// Gets how many remote fileservices this instance listens to file changes events on
        /// </summary>
        public int FileChangeEventCount
        {
            get { return _fileServices.Count(x => x.Value.FileChangedEvent); }
        }

        /// <summary>
        /// Add a remote fileservice to the list of events being listened to
        /// </summary>
        /// <param name="fileService">Fileservice to add</param>
        internal void Add(RemoteFileServices fileService)
        {
            // Dictionary.Add throws ArgumentException if this service is already tracked, so each
            // service can be added only once.
            _fileServices.Add(fileService, new Events());
        }

        /// <summary>
        /// Fire cache update completed event. Only for those listening
        /// </summary>
        internal void CacheUpdateComplete()
        {
            // A service registered but not opted in to cache updates is skipped, even though it is
            // still counted in Count.
            foreach (var remoteFileService in _fileServices.Where(x => x.Value.CacheUpdatedEvent).Select(d => d.Key))
            {
                remoteFileService.CacheUpdateComplete();
            }
        }

        /// <summary>
        /// Fire file changed event. Only for those listening
        /// </summary>
        /// <param name="files">Files changed since last time event fired</param>
        internal void FireFileChanged(List<FileChangeObject> files)
        {
            // The same list instance is passed to every listening service, so any change one of
            // them makes to it is seen by the rest.
            foreach (var remoteFileService in _fileServices.Where(x => x.Value.FileChangedEvent).Select(d => d.Key))
            {
                remoteFileService.FireFileChanged(files);
            }
        }

        /// <summary>
        /// Remove a remote fileservice that listens to events
        /// </summary>
        /// <param name="fileService">Fileservice to remove</param>
        internal void Remove(RemoteFileServices fileService)
        {
            // Removing a service that is not tracked is a no-op and does not throw.
            _fileServices.Remove(fileService);
        }

        /// <summary>
        /// Remove a remote fileservice from list of file changed events being listend to
        /// </summary>
        /// <param name="fileService">Fileservice to remove</param>
        internal void RemoveFileChangedEvents(RemoteFileServices fileService)
        {
            // The indexer throws KeyNotFoundException if the service was never added, so Add must
            // come before any Setup or Remove of events.
            _fileServices[fileService].FileChangedEvent = false;
        }

        /// <summary>
        /// Add a remote fileservice to the list of file changed events being listened to
        /// </summary>
        /// <param name="fileService">Fileservice to add</param>
        internal void SetupFileChangedEvents(RemoteFileServices fileService)
        {
            // Only the flag changes; the entry must already exist from the constructor or Add.
            _fileServices[fileService].FileChangedEvent = true;
        }

        /// <summary>
        /// Remove a remote fileservice from the list of cache update events being listened to
        /// </summary>
        /// <param name="fileService">Fileservice to remove</param>
        internal void RemoveCacheUpdatedEvents(RemoteFileServices fileService)
        {
            // The entry stays in the dictionary with the flag cleared, so Count is unchanged.
            _fileServices[fileService].CacheUpdatedEvent = false;
        }

        /// <summary>
        /// Add a remote fileservice from the list of cache update events being listened to
        /// </summary>
        /// <param name="fileService">Fileservice to add</param>
        internal void SetupCacheUpdatedEvents(RemoteFileServices fileService)
        {
            // Setting the flag twice has no extra effect, since it is a bool and not a counter.
            _fileServices[fileService].CacheUpdatedEvent = true;
        }

        /// <summary>
        /// Help class to keep track of witch events are being listened to
        /// </summary>
        private class Events
        {
            /// <summary>
            /// Gets or sets if the fileservice listens to FileChangedEvent events
            /// </summary>
            public bool FileChangedEvent { get; set; }

            /// <summary>
            /// Gets or sets if the fileservice listens to CacheUpdatedEvent events
            /// </summary>
            public bool CacheUpdatedEvent { get; set; }
        }
    }
}

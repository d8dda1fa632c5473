namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Callback class. For the fileservice to be able to call back into this instance.
    /// Events that fires when the cache is updated and a file changes
    /// </summary>
    internal class FileServiceCallback : IFileServiceCallback
    {
        /// <summary>
        /// Invokes the complete-update-cache-event
        /// </summary>
        /// <param name="fileServiceId">fileservice id</param>
        public void CacheUpdateComplete(int fileServiceId)
        {
            // The work runs on a pool thread so the service's callback returns at once instead of
            // waiting on Controller processing.
            Task.Run(() =>
            {
                try
                {
                    Settings._logger.LogInfo("CacheUpdateComplete::fileServiceid {0}", fileServiceId);
                    Controller.Current.CacheUpdateComplete(fileServiceId);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are logged and swallowed here because nothing awaits this task
                    // and nothing else would observe the failure.
                    Settings._logger.LogExceptionAsDebug(ex);
                }
            });          
        }

        /// <summary>
        /// Gets called whenever a local file has changed
        /// </summary>
        /// <param name="fileServiceId">File service that invoked the event</param>
        /// <param name="files">Files that has been changed</param>
        public void FileChanged(int fileServiceId, List<FileChangeObject> files)
        {
            // An id of -1 is dropped before any logging or task is started.
            if (fileServiceId == -1)
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    Settings._logger.LogInfo("FileChanged::fileServiceid {0}", fileServiceId);

                    // An empty or null change list is logged and ignored, so
                    // Controller.FileChanged only ever sees at least one file.
                    if (files == null || files.Count == 0)
                    {
                        Settings._logger.LogInfo("no files sent as changed");
                        return;
                    }

                    foreach (var file in files)
                    {
                        Settings._logger.LogInfo("file:{0} action:{1}", file.FileFullPath, file.Action);

                    }
                    // Listeners are called after every file is logged, on the same pool thread.
                    Controller.Current.FileChanged(fileServiceId, files);
                }
                catch (System.Exception ex)
                {
                    Settings._logger.LogExceptionAsDebug(ex);
                }
            });
        }
    }
}

/*
 * Exposes file operations through WCF on the file services held by Controller.Current, addressed
 * by numeric id. Most operations look the service up, fault with "Could not find fileServiceId"
 * when it is absent, and delegate the call. Not-found exceptions become faults with named codes
 * and are not logged, while other exceptions are logged and rethrown as plain FaultExceptions
 * carrying the message. Cached variants require the service to be a CacheFileService. The event
 * methods pass the calling client's duplex callback channel to the Controller for registration or
 * removal.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Collections.Generic;
using System.ServiceModel;
using DRAVEVIO.Robotics.Paint.IO.FileSystem;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache;
using DRAVEVIO.Robotics.Paint.Logging;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using FileSystemInfo = Dravevio.Robotics.Paint.Io.FileServiceShared.FileSystemInfo;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Services
{
    public class FileServiceService : IFileServiceService
    {
        public void CreateDirectory(int fileServiceId, string path, string userName, string userComment)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "CreateDirectory");
            // The lookup and the missing-id fault sit outside the try, so an unknown id is
            // reported without being logged.
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    fileService.CreateDirectory(path, userName, userComment);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public void DeleteDirectory(int fileServiceId, string path, string userName, string userComment)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "DeleteDirectory");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    fileService.DeleteDirectory(path, userName, userComment);
                }
                catch (DirectoryNotFoundException ex)
                {
                    // A named fault code lets clients tell a missing directory apart from other
                    // failures. Unlike those failures, it is not logged.
                    throw new FaultException(ex.Message, new FaultCode("DirectoryNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public void DeleteFile(int fileServiceId, string path, string userName, string userComment)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "DeleteFile");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    fileService.DeleteFile(path, userName, userComment);
                }
                catch (DirectoryNotFoundException ex)
                {
                    throw new FaultException(ex.Message, new FaultCode("DirectoryNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public bool DirectoryExists(int fileServiceId, string path)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "DirectoryExists");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    // Any exception from the check, not only a missing directory, is logged and
                    // returned as a plain fault.
                    return fileService.DirectoryExists(path);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public bool FileExists(int fileServiceId, string path, bool getCachedVersion)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "FileExists");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    // With getCachedVersion set, the query goes to the cache, and the service must
                    // be a CacheFileService. Otherwise the live FileExists is used.
                    if (getCachedVersion)
                    {
                        CacheFileService cacheFileService = fileService as CacheFileService;
                        if (cacheFileService != null)
                        {
                            return cacheFileService.FileExistsCached(path);
                        }
                        else
                        {
                            // Because this is thrown inside the try, the general handler below
                            // catches it, logs it and rethrows a new FaultException with the same
                            // message.
                            throw new FaultException("FileServiceId is not a cacheFileService");
                        }
                    }
                    else
                    {
                        return fileService.FileExists(path);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public string GetCommunicationType(int fileServiceId)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "GetCommunicationType");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                // There is no try here, so an exception from the property reaches WCF without
                // logging or wrapping.
                return fileService.CommunicationType;
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public bool GetConnected(int fileServiceId)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "GetConnected");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                // This getter is likewise not wrapped. Whatever the service reports is returned
                // directly.
                return fileService.Connected;
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public List<FileSystemInfo> GetDir(int fileServiceId, string path, bool getCachedVersion)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "GetDir");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    // Filled from either the cache or the live service. Both paths feed the same
                    // conversion below.
                    Collection<DRAVEVIO.Robotics.Paint.IO.FileSystem.FileSystemInfo> fileSystemInfos = null;
                    if (getCachedVersion)
                    {
                        CacheFileService cacheFileService = fileService as CacheFileService;
                        if (cacheFileService != null)
                        {
                            fileSystemInfos = cacheFileService.GetDirCached(path);
                        }
                        else
                        {
                            // Like the FileExists case, this fault is caught by the general
                            // handler, logged and rewrapped.
                            throw new FaultException("FileServiceId is not a cacheFileService");
                        }
                    }
                    else
                    {
                        fileSystemInfos = fileService.GetDir(path);
                    }

                    // Converts each entry from the file-system library type to the shared contract
                    // type of the same name by copying size, name, path, modification time and the
                    // directory flag.
                    List<FileSystemInfo> list = new List<FileSystemInfo>();

                    foreach (var file in fileSystemInfos)
                    {
                        list.Add(new FileSystemInfo(file.Size, file.Name, file.Path, file.LastModified, file.IsDirectory));
                    }

                    return list;
                }
                catch (DirectoryNotFoundException ex)
                {
                    // A missing directory on either path, cached or live, is reported with the
                    // DirectoryNotFound code and is not logged.
                    throw new FaultException(ex.Message, new FaultCode("DirectoryNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public Stream GetFile(int fileServiceId, string path, bool getCachedVersion)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "GetFile");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    Stream stream = null;
                    if (getCachedVersion)
                    {
                        CacheFileService cacheFileService = fileService as CacheFileService;
                        if (cacheFileService != null)
                        {
                            // The cached path calls GetFile on the CacheFileService reference,
                            // while the live path calls GetFile through the FileService reference.
                            stream = cacheFileService.GetFile(path);
                        }
                        else
                        {
                            throw new FaultException("FileServiceId is not a cacheFileService");
                        }
                    }
                    else
                    {
                        stream = fileService.GetFile(path);
                    }

                    // A null stream becomes Stream.Null, so the caller receives an empty stream
                    // instead of null.
                    return stream ?? Stream.Null;
                }
                catch (FileNotFoundException ex)
                {
                    // The FileNotFound code is used here. Other exception types, including a
                    // missing directory, go to the general handler.
                    throw new FaultException(ex.Message, new FaultCode("FileNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public FileServiceStatus GetStatus(int fileServiceId)
        {
            try
            {
                // There is no lookup or null check here. Controller.Current.GetFileServiceStatus
                // alone decides what an unknown id returns.
                return Controller.Current.GetFileServiceStatus(fileServiceId);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void Put(PutStreamObject putObject)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "Put");
            FileService fileService = Controller.Current.GetFileServiceById(putObject.FileServiceId);
            if (fileService != null)
            {
                try
                {
                    // Copies the byte array into a stream rewound to position 0. The stream is
                    // disposed once Put returns, so Put has to finish reading it before returning.
                    using (var memoryStream = new MemoryStream())
                    {
                        memoryStream.Write(putObject.Data, 0, putObject.Data.Length);
                        memoryStream.Position = 0;
                        fileService.Put(putObject.Path, memoryStream, putObject.UserName, putObject.UserComment);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public void PutChangeSet(PutStreamObject[] putStreams)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "PutChangeSet");
            // Files are written one at a time in array order with no rollback. A missing id or a
            // failed Put stops the loop, so earlier files stay written and later ones are skipped.
            foreach (var putObject in putStreams)
            {
                FileService fileService = Controller.Current.GetFileServiceById(putObject.FileServiceId);
                if (fileService != null)
                {
                    try
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            memoryStream.Write(putObject.Data, 0, putObject.Data.Length);
                            memoryStream.Position = 0;
                            fileService.Put(putObject.Path, memoryStream, putObject.UserName, putObject.UserComment);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        throw new FaultException(ex.Message);
                    }
                }
                else
                {
                    throw new FaultException("Could not find fileServiceId");
                }    
            }
        }

        private static readonly Dictionary<Tuple<string, int>, IFileServiceCallback> _callbacks = new Dictionary<Tuple<string, int>, IFileServiceCallback>();
        public void RemoveEvents(string processId, int fileServiceId, string eventType)
        {
            try
            {
                Log.Msg(Log.Severity.Debug, "FileServiceService", "RemoveEvents");
                // Takes the duplex callback channel of the calling client. Unlike SetupEvents,
                // this method does not check that the file service exists before passing the
                // request to the Controller.
                var callback = OperationContext.Current.GetCallbackChannel<IFileServiceCallback>();
                if (callback != null)
                {
                    // The process id, file service id, callback and event type are passed through
                    // as received.
                    Controller.Current.RemoveEvents(processId, fileServiceId, callback, eventType);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void Rename(int fileServiceId, string oldPath, string newPath, string userName, string userComment)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "Rename");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    // A missing source file is reported with the FileNotFound code. Other errors
                    // are logged and returned as plain faults.
                    fileService.Rename(oldPath, newPath, userName, userComment);
                }
                catch (FileNotFoundException ex)
                {
                    throw new FaultException(ex.Message, new FaultCode("FileNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public void RenameDir(int fileServiceId, string oldPath, string newPath, string userName, string userComment)
        {
            Log.Msg(Log.Severity.Debug, "FileServiceService", "RenameDir");
            FileService fileService = Controller.Current.GetFileServiceById(fileServiceId);
            if (fileService != null)
            {
                try
                {
                    // A missing source directory is reported with the DirectoryNotFound code
                    // instead.
                    fileService.RenameDir(oldPath, newPath, userName, userComment);
                }
                catch (DirectoryNotFoundException ex)
                {
                    throw new FaultException(ex.Message, new FaultCode("DirectoryNotFound"));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    throw new FaultException(ex.Message);
                }
            }
            else
            {
                throw new FaultException("Could not find fileServiceId");
            }
        }

        public void SetupEvents(string processId, int fileServiceId, string eventType)
        {
            try
            {
                Log.Msg(Log.Severity.Debug, "FileServiceService", "SetupEvents");
                var fileService = Controller.Current.GetFileServiceById(fileServiceId);
                if (fileService != null)
                {
                    // The callback can only be registered after the file service id has been
                    // confirmed to exist.
                    var callback = OperationContext.Current.GetCallbackChannel<IFileServiceCallback>();
                    if (callback != null)
                    {
                        Controller.Current.SetupEvent(processId, fileServiceId, callback, eventType);
                    }
                }
                else
                {
                    // Because this is thrown inside the try, the catch below logs it and rethrows
                    // it as a new FaultException with the same message.
                    throw new FaultException("Could not find fileServiceId");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }
    }
}

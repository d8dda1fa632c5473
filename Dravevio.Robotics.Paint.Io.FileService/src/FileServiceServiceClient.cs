namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    
    /// <summary>
    /// FileServiceServiceClient
    /// </summary>
    internal class FileServiceServiceClient : DuplexClientBase<IFileServiceService>, IFileServiceService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tcpBindingFS">Tcp Binding</param>
        /// <param name="tcpEndpointFS">Tcp Endpoint</param>
        public FileServiceServiceClient(NetTcpBinding tcpBindingFS, EndpointAddress tcpEndpointFS)
            : base(new InstanceContext(new FileServiceCallback()), tcpBindingFS, tcpEndpointFS) { }

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="instanceContext">instance associated with the client</param>
        /// <param name="tcpBindingFS">Tcp Binding</param>
        /// <param name="tcpEndpointFS">Tcp Endpoint</param>
        public FileServiceServiceClient(InstanceContext instanceContext,
            NetTcpBinding tcpBindingFS, EndpointAddress tcpEndpointFS)
            : base(instanceContext, tcpBindingFS, tcpEndpointFS)
        { }

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to new directory</param>
        /// <param name="userName">User that did the Create</param>
        /// <param name="userComment">User comment</param>
        public void CreateDirectory(int fileServiceId, string path, string userName, string userComment)
        {
            // Calls are forwarded unchanged; any exception from the channel reaches the caller
            // unwrapped.
            Channel.CreateDirectory(fileServiceId, path, userName, userComment);
        }

        /// <summary>
        /// Deletes a directory
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to directory to be deleted</param>
        /// <param name="userName">User that did the Delete</param>
        /// <param name="userComment">User comment</param>
        public void DeleteDirectory(int fileServiceId, string path, string userName, string userComment)
        {
            Channel.DeleteDirectory(fileServiceId, path, userName, userComment);
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to file to be deleted</param>
        /// <param name="userName">User that did the Delete</param>
        /// <param name="userComment">User comment</param>
        public void DeleteFile(int fileServiceId, string path, string userName, string userComment)
        {
            Channel.DeleteFile(fileServiceId, path, userName, userComment);
        }

        /// <summary>
        /// Returns if the given path exists
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to check existance of</param>
        /// <returns>True or false</returns>
        public bool DirectoryExists(int fileServiceId, string path)
        {
            return Channel.DirectoryExists(fileServiceId, path);
        }

        /// <summary>
        /// Returns if the given path exists
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to check existance of</param>
        /// <returns>True or false</returns>
        public bool FileExists(int fileServiceId, string path, bool getCachedVersion = false)
        {
            // When getCachedVersion is true, the service is asked for its cached copy rather than
            // a fresh check.
            return Channel.FileExists(fileServiceId, path, getCachedVersion);
        }

        /// <summary>
        /// Returns a string representing the type of communication this fileservice uses
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <returns></returns>
        public string GetCommunicationType(int fileServiceId)
        {
            return Channel.GetCommunicationType(fileServiceId);
        }

        /// <summary>
        /// Returns true if this fileservice is connected
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <returns></returns>
        public bool GetConnected(int fileServiceId)
        {
            return Channel.GetConnected(fileServiceId);
        }

        /// <summary>
        /// Returns a list of file system items for the given path
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to directory to get contents of</param>
        /// <returns>List of file system items</returns>
        public List<FileServiceShared.FileSystemInfo> GetDir(int fileServiceId, string path, bool getCachedVersion = false)
        {
            // The list comes from the service as the contract's FileSystemInfo.
            return Channel.GetDir(fileServiceId, path, getCachedVersion);
        }

        /// <summary>
        /// Gets a file
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="path">Path to the file (including filename)</param>
        /// <returns>Stream containing the file</returns>
        public Stream GetFile(int fileServiceId, string path, bool getCachedVersion = false)
        {
            // The caller owns the returned stream and must dispose it.
            return Channel.GetFile(fileServiceId, path, getCachedVersion);
        }

        /// <summary>
        /// Stores a file in a directory relative to the fileserivce root or fullpath that the fileservice has access to
        /// </summary>
        /// <param name="putStream">Putstream object holding file- and pathinfo and stream itself</param>
        public void Put(PutStreamObject putStream)
        {
            Channel.Put(putStream);
        }

        /// <summary>
        /// Removes a file change event to fire on
        /// </summary>
        /// <param name="processId">ID of client that called</param>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="eventType">type of event to remove</param>
        public void RemoveEvents(string processId, int fileServiceId, string eventType)
        {
            // eventType is passed as free text and must match what SetupEvents used to register.
            Channel.RemoveEvents(processId, fileServiceId, eventType);
        }

        /// <summary>
        /// Renames a file - Also can move the file within the folder structure
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="oldPath">Path to file that we want to rename/move</param>
        /// <param name="newPath">New name and path to file</param>
        /// <param name="userName">User caller</param>
        /// <param name="userComment">User comment</param>
        public void Rename(int fileServiceId, string oldPath, string newPath, string userName, string userComment)
        {
            Channel.Rename(fileServiceId, oldPath, newPath, userName, userComment);
        }

        /// <summary>
        /// Renames a directory - Also can move the directory within the folder structure
        /// </summary>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="oldPath">Path to directory that we want to rename/move</param>
        /// <param name="newPath">New name and path to directory</param>
        /// <param name="userName">User caller</param>
        /// <param name="userComment">User comment</param>
        public void RenameDir(int fileServiceId, string oldPath, string newPath, string userName, string userComment)
        {
            Channel.RenameDir(fileServiceId, oldPath, newPath, userName, userComment);
        }

        /// <summary>
        /// Registers for events
        /// </summary>
        /// <param name="processId">ID of client that called</param>
        /// <param name="fileServiceId">File service ID</param>
        /// <param name="eventType">type of event to register for</param>
        public void SetupEvents(string processId, int fileServiceId, string eventType)
        {
            // Registration is tied to processId, so events stop for this client when the server
            // drops that process.
            Channel.SetupEvents(processId, fileServiceId, eventType);
        }
        
        /// <summary>
        /// Gets the status of the fileservice
        /// </summary>
        /// <param name="fileServiceId">ID of fileservice</param>
        /// <returns></returns>
        public FileServiceShared.FileServiceStatus GetStatus(int fileServiceId)
        {
            return Channel.GetStatus(fileServiceId);
        }

        public void PutChangeSet(PutStreamObject[] putStreams)
        {
            // The array of streams is passed as one call.
            Channel.PutChangeSet(putStreams);
        }
    }
}

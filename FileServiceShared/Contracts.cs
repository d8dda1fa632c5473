/*
 * Defines the WCF contracts between the file service host and its clients. IFileServiceFactory
 * creates and looks up machines and file services and returns their integer ids.
 * IFileServiceService is a duplex contract whose file operations take one of those ids as
 * fileServiceId. IFileServiceCallback carries that contract's one-way events back to the client,
 * and IDistributionServiceService is a separate request-reply contract for distribution sets. The
 * data types come from the same namespace.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Dravevio.Robotics.Paint.Io.FileServiceShared
{
    /// <summary>
    /// Creates and finds file services and machines, and keeps track of the client processes.
    /// </summary>
    [ServiceContract]
    public interface IFileServiceFactory
    {
        [OperationContract]
        void KeepAlive(string processId);

        [OperationContract]
        bool ServiceRunning(string processId);

        [OperationContract]
        Machine CreateMachine(string processId, string ip, string machineName, string userName, string password, string root);

        [OperationContract]
        Machine ConnectMachine(string processId, string ip);

        [OperationContract]
        void UpdateMachineName(string ip, string machineName);

        [OperationContract]
        int CreateFileService(string processId, string ip, string userName, string password, string root);

        [OperationContract]
        void ConnectFileService(string processId, int fileServiceId);

        [OperationContract]
        bool RemoveFileService(string processId, int fileServiceId);

        [OperationContract]
        void UpdateLoginInfo(int fileServiceId, string userName, string password);

        [OperationContract]
        string GetIpOfAssociatedIps(string controllerIp, string userName, string password);

        [OperationContract]
        int FindFileService(string ip);

        [OperationContract]
        void Connect(string processId, List<int> fileServiceIds);

        [OperationContract]
        List<FileServiceStatus> GetFileServiceStatus();

        [OperationContract]
        FileServiceState CheckConnectionStateOnIp(string ip, string userName, string password);
    }

    /// <summary>
    /// File operations on one file service, by its id. Events set up here are sent back through
    /// the caller's IFileServiceCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IFileServiceCallback))]
    public interface IFileServiceService
    {
        [OperationContract]
        void CreateDirectory(int fileServiceId, string path, string userName, string userComment);

        [OperationContract]
        void DeleteDirectory(int fileServiceId, string path, string userName, string userComment);

        [OperationContract]
        void DeleteFile(int fileServiceId, string path, string userName, string userComment);

        [OperationContract]
        bool DirectoryExists(int fileServiceId, string path);

        [OperationContract]
        bool FileExists(int fileServiceId, string path, bool getCachedVersion);

        [OperationContract]
        string GetCommunicationType(int fileServiceId);

        [OperationContract]
        bool GetConnected(int fileServiceId);

        /// <summary>
        /// FileSystemInfo here is this namespace's data contract, not System.IO.FileSystemInfo.
        /// Name lookup finds a type in the enclosing namespace before it looks at the file's using
        /// directives, so importing System.IO does not change which type is sent.
        /// </summary>
        [OperationContract]
        List<FileSystemInfo> GetDir(int fileServiceId, string path, bool getCachedVersion);

        /// <summary>
        /// A Stream return makes the file body the whole reply message. The caller receives an open
        /// stream and should close it once read, or the underlying channel stays busy.
        /// </summary>
        [OperationContract]
        Stream GetFile(int fileServiceId, string path, bool getCachedVersion);

        /// <summary>
        /// Unlike GetFile, the content travels as a byte array inside PutStreamObject, so each
        /// upload is buffered whole in one message rather than streamed.
        /// </summary>
        [OperationContract]
        void Put(PutStreamObject putStream);

        [OperationContract]
        void PutChangeSet(PutStreamObject[] putStreams);

        [OperationContract]
        void RemoveEvents(string processId, int fileServiceId, string eventType);

        [OperationContract]
        void Rename(int fileServiceId, string oldPath, string newPath, string userName, string userComment);

        [OperationContract]
        void RenameDir(int fileServiceId, string oldPath, string newPath, string userName, string userComment);

        [OperationContract]
        void SetupEvents(string processId, int fileServiceId, string eventType);

        [OperationContract]
        FileServiceStatus GetStatus(int fileServiceId);
    }

    /// <summary>
    /// It needs no ServiceContract attribute of its own, because WCF takes it as the callback
    /// through IFileServiceService's CallbackContract; a client must host an implementation and use
    /// a duplex channel to call that contract.
    /// </summary>
    public interface IFileServiceCallback
    {
        /// <summary>
        /// One-way: the service does not wait for the client to handle the call, and an exception
        /// in the client's handler is not reported back to the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CacheUpdateComplete(int fileServiceId);

        /// <summary>
        /// A fileServiceId of -1 with no files is a keep-alive.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FileChanged(int fileServiceId, List<FileChangeObject> files);
    }

    /// <summary>
    /// A plain request-reply contract with no callback, so it needs no duplex channel.
    /// </summary>
    [ServiceContract]
    public interface IDistributionServiceService
    {
        /// <summary>
        /// An empty filePath asks for the folder's set with its exclude list.
        /// </summary>
        [OperationContract]
        DistributionSet GetDistributionSet(string machineId, string specialFolderName, string filePath);
    }
}

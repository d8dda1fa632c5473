/*
 * Data types that cross the FileServiceShared contracts: Machine and FileServiceStatus describe
 * controllers and file services, FileSystemInfo and PutStreamObject carry listings and uploads,
 * and Distribution and DistributionSet describe where a file is spread to. Classes marked
 * DataContract send only their DataMember properties. The enums carry no attribute, so
 * DataContractSerializer sends them by member name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravevio.Robotics.Paint.Io.FileServiceShared
{
    public enum FileServiceState
    {
        /// <summary>
        /// Members go over the wire by name, so renaming one breaks peers built against the old
        /// name. Serializing a value not defined here fails instead of sending the number.
        /// </summary>
        Unknown,
        Creating,
        Initialize,
        Ready,
        WrongUserNameOrPassword,
        FtpConnectionError,
        NotConnected,
        IsOnline,
        NotOnline
    }

    /// <summary>
    /// Deactivate marks the machine that already holds the file. The order matches the client's
    /// DistributionAction (Copy, Mirror, Origin), which receives these values.
    /// </summary>
    public enum DistributionAction
    {
        /// <summary>
        /// These values are also sent by member name, so a peer must know each of them by the same
        /// name to read it.
        /// </summary>
        Copy,
        Mirror,
        Deactivate
    }

    /// <summary>
    /// A controller: MachineId is its ip, with the ids of its MC and IPS file services.
    /// </summary>
    [DataContract]
    public class Machine
    {
        /// <summary>
        /// There is no parameterless constructor, and none is needed. DataContractSerializer builds
        /// the object without running any constructor and then sets each DataMember property from
        /// the message.
        /// </summary>
        public Machine(string machineId, string name, int fileServiceMcId, int fileServiceIpsId)
        {
            MachineId = machineId;
            Name = name;
            FileServiceMcId = fileServiceMcId;
            FileServiceIpsId = fileServiceIpsId;
        }

        [DataMember] public string MachineId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int FileServiceMcId { get; set; }
        [DataMember] public int FileServiceIpsId { get; set; }
    }

    [DataContract]
    public class FileServiceStatus
    {
        /// <summary>
        /// Deserialization calls neither this constructor nor the other one; the properties are
        /// filled straight from the message.
        /// </summary>
        public FileServiceStatus()
        {
        }

        public FileServiceStatus(int fileServiceId, string name, FileServiceState state)
        {
            FileServiceId = fileServiceId;
            Name = name;
            State = state;
        }

        [DataMember] public int FileServiceId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public FileServiceState State { get; set; }
    }

    /// <summary>
    /// Action is the cache action's name: Get, Update or Delete.
    /// </summary>
    [DataContract]
    public class FileChangeObject
    {
        [DataMember] public string FileName { get; set; }
        [DataMember] public string FileFullPath { get; set; }
        [DataMember] public string Action { get; set; }
    }

    [DataContract]
    public class PutStreamObject
    {
        public PutStreamObject(int fileServiceId, byte[] data, string path, string userName, string userComment)
        {
            FileServiceId = fileServiceId;
            Data = data;
            Path = path;
            UserName = userName;
            UserComment = userComment;
        }

        [DataMember] public int FileServiceId { get; set; }
        /// <summary>
        /// The whole file is held in memory on both ends, since it is serialized into the message
        /// as one array.
        /// </summary>
        [DataMember] public byte[] Data { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string UserComment { get; set; }
    }

    [DataContract]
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

        [DataMember] public long Size { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public DateTime LastModified { get; set; }
        [DataMember] public bool IsDirectory { get; set; }
    }

    [DataContract]
    public class Distribution
    {
        public Distribution(string machineId, DistributionAction action, bool directConnection)
        {
            MachineId = machineId;
            Action = action;
            DirectConnection = directConnection;
        }

        [DataMember] public string MachineId { get; set; }
        [DataMember] public DistributionAction Action { get; set; }
        [DataMember] public bool DirectConnection { get; set; }
    }

    [DataContract]
    public class DistributionSet
    {
        public DistributionSet(string originalFile)
        {
            OriginalFile = originalFile;
            // These empty lists exist only when this constructor runs. A deserialized
            // DistributionSet gets whatever lists the sender had, so a list sent as null stays
            // null on arrival.
            DistributionList = new List<Distribution>();
            ExcludeList = new List<string>();
        }

        [DataMember] public string OriginalFile { get; set; }
        [DataMember] public List<Distribution> DistributionList { get; set; }
        [DataMember] public List<string> ExcludeList { get; set; }
    }
}

using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService 
{
    public class FileServiceStatus
    {
        /// <summary>
        /// Copies only the id and name. The constructor is internal, so only this assembly creates
        /// instances.
        /// </summary>
        internal FileServiceStatus(FileServiceShared.FileServiceStatus sharedStatus)
        {
            FileServiceId = sharedStatus.FileServiceId;
            Name = sharedStatus.Name;
        }

        public int FileServiceId { get; private set; }
        public string Name { get; private set; }
        public RemoteFileServiceState State { get; private set; }
    }
}

using System;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService 
{
    public class FileServiceStatus
    {
        /// <summary>
        /// Copies the id and name, and maps the state by name. The constructor is internal, so only
        /// this assembly creates instances.
        /// </summary>
        internal FileServiceStatus(FileServiceShared.FileServiceStatus sharedStatus)
        {
            FileServiceId = sharedStatus.FileServiceId;
            Name = sharedStatus.Name;
            RemoteFileServiceState state;
            Enum.TryParse(sharedStatus.State.ToString(), out state);
            State = state;
        }

        public int FileServiceId { get; private set; }
        public string Name { get; private set; }
        public RemoteFileServiceState State { get; private set; }
    }
}

/*
 * Describes one file change reported for a remote file service: the change type, name and full
 * path, copied from the FileChangeObject when built. It keeps the RemoteFileServices that reported
 * the change so GetFileContent can fetch the file's bytes from it later, at the time of the call.
 */
using System;
using System.IO;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService
{

    public class ChangedEventArgs : EventArgs
    {
        private FileChangedType _fileChangeType;
        private string _fileName;
        private string _fileFullPath;
        private RemoteFileServices _remoteFileService;

        internal ChangedEventArgs(FileChangedType fileChangedType, FileChangeObject fileChangeObject, RemoteFileServices remoteFileService)
        {
            _fileChangeType = fileChangedType;
            _fileName = fileChangeObject.FileName;
            _fileFullPath = fileChangeObject.FileFullPath;
            _remoteFileService = remoteFileService;
        }

        public string FullPath
        {
            get { return _fileFullPath; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public FileChangedType FileChangeType
        {
            get { return _fileChangeType; }
        }

        public Stream GetFileContent()
        {
            // Only Changed and Created go to the service for content; every other change type
            // throws NotSupportedException instead.
            if (_fileChangeType == FileChangedType.Changed || FileChangedType.Created == _fileChangeType)
                return _remoteFileService.GetFile(_fileFullPath, true);

            throw new NotSupportedException("GetFileContent is only supported on changed and created events");
        }
    }
}

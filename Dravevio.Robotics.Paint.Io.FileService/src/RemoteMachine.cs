namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Keeps a connection to a controller one fileservice for MC file transfers
    /// one fileservice for IPS file transfers
    /// </summary>
    public class RemoteMachine
    {
        /// <summary>
        /// root names of won't be manipulated by the fileservices
        /// </summary>
        private static string[] _specialFolderName = {
                                                         "programs\\",    // ProgramFiles
                                                         "alias\\",    // AliasFiles
                                                         "mcdata\\",        // ColorChangeFiles
                                                         "A1Brush\\",    // BrushFiles
                                                         "index\\"       // IndexFiles
                                                     };

        /// <summary>
        /// Remote fileservice for IPS
        /// </summary>
        private RemoteFileServices _fileServiceIps;

        /// <summary>
        /// Remote fileservice for MC
        /// </summary>
        private RemoteFileServices _fileServiceMc;

        /// <summary>
        /// Id of the machine
        /// </summary>
        private string _machineId;

        /// <summary>
        /// Name of the machine
        /// </summary>
        private string _name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="machine">Contains the info on the machine</param>
        public RemoteMachine(Machine machine)
        {
            _machineId = machine.MachineId;
            _name = machine.Name;
            _fileServiceMc = new RemoteFileServices(machine.FileServiceMcId);

            // The IPS service is created only for an id above zero; otherwise it stays null, the
            // index listing holds the controller's files only, and any other brush or IPS index
            // call will throw NullReferenceException.
            if (machine.FileServiceIpsId > 0)
            {
                _fileServiceIps = new RemoteFileServices(machine.FileServiceIpsId);
            }
        }

        /// <summary>
        /// Gets the fileservice holding contact to the ips for this controller
        /// </summary>
        public RemoteFileServices FileServiceIps
        {
            get
            {
                return _fileServiceIps;
            }
        }

        /// <summary>
        /// Gets the fileservice holding contact to the controller for this controller
        /// </summary>
        public RemoteFileServices FileServiceMc
        {
            get
            {
                return _fileServiceMc;
            }
        }

        /// <summary>
        /// Gets the name of this machine
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="folderId">File's in this folder</param>
        /// <param name="filename">Filename</param>
        /// <param name="userName">Username deleting the file</param>
        /// <param name="userComment">User comments for this action</param>
        public void Delete(SpecialFolderId folderId, string filename, string userName = "", string userComment = "")
        {
            // Rejects names with separators, as GetFile and PutFile do, before the path is built.
            CheckFileName(filename);
            string path = _specialFolderName[(int)folderId] + filename;

            // check what fileservice to use for this directory
            switch (folderId)
            {
                case SpecialFolderId.ProgramFiles:
                case SpecialFolderId.AliasFiles:
                case SpecialFolderId.ColorChangeFiles:
                    _fileServiceMc.DeleteFile(path, userName, userComment);
                    break;
                case SpecialFolderId.BrushFiles:
                    _fileServiceIps.DeleteFile(path, userName, userComment);
                    break;
                case SpecialFolderId.IndexFiles:

                    // special case for ips 
                    if (filename.Equals("A1FPlt.ndx") || filename.Equals("A1FMix.ndx") || filename.Equals("A1BTab.ndx"))
                    {
                        _fileServiceIps.DeleteFile(path, userName, userComment);
                    }
                    else
                    {
                        // we don't want the directory name cause we are retrieving this file on "A:\mcdata\filename.ndx"
                        if (filename.Equals("segments.ndx", StringComparison.InvariantCultureIgnoreCase))
                        {
                            path = Path.Combine("programs", filename);
                        }
                        else
                        {
                            path = Path.Combine("mcdata", filename);
                        }
                        _fileServiceMc.DeleteFile(path, userName, userComment);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the contents of a given working directory
        /// </summary>
        /// <param name="folderId">directory to list contents of</param>
        /// <returns></returns>
        public IEnumerable<RemoteFileSystemInfo> GetDir(SpecialFolderId folderId, bool getCachedVersion = false)
        {
            string path = _specialFolderName[(int)folderId];
            switch (folderId)
            {
                case SpecialFolderId.ProgramFiles:
                    // Path is emptied in each result, so the caller sees bare names.
                    return from x in _fileServiceMc.GetDir(path, getCachedVersion)
                           select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                case SpecialFolderId.AliasFiles:
                    return from x in _fileServiceMc.GetDir(path, getCachedVersion)
                           select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                case SpecialFolderId.ColorChangeFiles:
                    // get all mod inside directory
                    return from x in _fileServiceMc.GetDir(path, getCachedVersion).Where(x => x.Name.EndsWith("mod"))
                           select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                case SpecialFolderId.BrushFiles:
                    // grab everything in directory
                    return from x in _fileServiceIps.GetDir(path, getCachedVersion)
                           select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                case SpecialFolderId.IndexFiles:
                    List<RemoteFileSystemInfo> rtn = new List<RemoteFileSystemInfo>();
                    // get everything from controller
                    var indexValuesMc = 
                          from x in _fileServiceMc.GetDir("mcdata", getCachedVersion).Where(x => x.Name.EndsWith("ndx"))
                           select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                    rtn.AddRange(indexValuesMc);
                    // add the segments index file manually

                    if (_fileServiceMc.FileExists("programs/segments.ndx", getCachedVersion))
                    {
                        // Size -1 and the current time are placeholders because only existence of
                        // the file is checked.
                        rtn.Add(new RemoteFileSystemInfo(-1, "segments.ndx", string.Empty, DateTime.Now, false));
                    }

                    // get everything from IPS, when the machine has one
                    if (_fileServiceIps != null)
                    {
                        var indexValuesIps = from x in _fileServiceIps.GetDir(path, getCachedVersion)
                               select new RemoteFileSystemInfo(x.Size, x.Name, String.Empty, x.LastModified, x.IsDirectory);

                        rtn.AddRange(indexValuesIps);
                    }

                    return rtn;

                default:
                    // An unknown folder id returns null instead of an empty sequence.
                    return null;
            }
        }

        /// <summary>
        /// Gets a file
        /// </summary>
        /// <param name="folderId">File is within this specialFolder</param>
        /// <param name="filename">Name of file to get</param>
        /// <returns></returns>
        public Stream GetFile(SpecialFolderId folderId, string filename, bool getCachedVersion = false)
        {
            // Rejects names with separators, such as "a/b.pgm", before the path is built.
            CheckFileName(filename);
            string path = _specialFolderName[(int)folderId] + filename;
            Stream rtn;
            //Get correct fileservice
            switch (folderId)
            {
                case SpecialFolderId.ProgramFiles:
                    rtn = _fileServiceMc.GetFile(path, getCachedVersion);
                    break;

                case SpecialFolderId.AliasFiles:
                    rtn = _fileServiceMc.GetFile(path, getCachedVersion);
                    break;

                case SpecialFolderId.ColorChangeFiles:
                    rtn = _fileServiceMc.GetFile(path, getCachedVersion);
                    break;

                case SpecialFolderId.BrushFiles:
                    rtn = _fileServiceIps.GetFile(path, getCachedVersion);
                    break;

                case SpecialFolderId.IndexFiles:
                    // check if it's one of the manual files
                    if (filename.Equals("A1FPlt.ndx") || filename.Equals("A1FMix.ndx") || filename.Equals("A1BTab.ndx"))
                    {
                        rtn = _fileServiceIps.GetFile(path, getCachedVersion);
                    }
                    else
                    {
                        // we don't want the directory name cause we are retrieving this file on "A:\mcdata\filename.ndx"
                        if (filename.Equals("segments.ndx", StringComparison.InvariantCultureIgnoreCase))
                        {
                            path = Path.Combine("programs", filename);
                        }
                        else
                        {
                            path = Path.Combine("mcdata", filename);
                        }
                        rtn = _fileServiceMc.GetFile(path, getCachedVersion);
                    }

                    break;
                default:
                    return null;
            }
            return rtn;
        }

        /// <summary>
        /// Stores a file on the controller
        /// </summary>
        /// <param name="folderId">Directory to save file in</param>
        /// <param name="filename">Filename</param>
        /// <param name="stream">Filestream to write</param>
        /// <param name="userName">Username creating the file</param>
        /// <param name="userComment">User comments for this action</param>
        public void PutFile(SpecialFolderId folderId, string filename, Stream stream, string userName = "", string userComment = "")
        {
            CheckFileName(filename);
            // Path.Combine on "programs\" plus a name yields the same "programs\name" as the
            // concatenation used in GetFile.
            string path = Path.Combine(_specialFolderName[(int)folderId], filename);

            // check what fileservice to use for this directory
            switch (folderId)
            {
                case SpecialFolderId.ProgramFiles:
                    _fileServiceMc.Put(path, stream, userName, userComment);
                    break;

                case SpecialFolderId.AliasFiles:
                    _fileServiceMc.Put(path, stream, userName, userComment);
                    break;

                case SpecialFolderId.ColorChangeFiles:
                    _fileServiceMc.Put(path, stream, userName, userComment);
                    break;

                case SpecialFolderId.BrushFiles:
                    _fileServiceIps.Put(path, stream, userName, userComment);
                    break;

                case SpecialFolderId.IndexFiles:
                    // special case for ips 
                    if (filename.Equals("A1FPlt.ndx") || filename.Equals("A1FMix.ndx") || filename.Equals("A1BTab.ndx"))
                    {
                        _fileServiceIps.Put(path, stream, userName, userComment);
                    }
                    else
                    {
                        // we don't want the directory name cause we are putting this file to "A:\mcdata\filename.ndx"
                        if (filename.Equals("segments.ndx", StringComparison.InvariantCultureIgnoreCase))
                        {
                            path = Path.Combine("programs", filename);
                        }
                        else
                        {
                            path = Path.Combine("mcdata", filename);
                        }
                        _fileServiceMc.Put(path, stream, userName, userComment);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the login info of the MC fileservice
        /// </summary>
        /// <param name="userName">username on controller</param>
        /// <param name="password">password on controller</param>
        public void UpdateLoginInfo(string userName, string password)
        {

            // Only the MC service's credentials are updated, not the IPS ones.
            Controller.Current.GetFileServiceFactoryClient().UpdateLoginInfo(_fileServiceMc.RemoteFileServiceId, userName, password);

        }

        /// <summary>
        /// Updates the name of this machine
        /// </summary>
        /// <param name="name">The new name</param>
        public void UpdateName(string name)
        {
            // The local name is changed only after the remote call, so it stays as it was if the
            // call throws.
            Controller.Current.GetFileServiceFactoryClient().UpdateMachineName(_machineId, name);

            _name = name;
        }

        /// <summary>
        /// Check filename if it contains any "\" or "/"
        /// </summary>
        /// <param name="filename">The filename</param>
        private static void CheckFileName(string filename)
        {
            if (FileSystemPath.SplitPath(filename).Length > 1)
            {
                throw new Exception("filename can not contain DirectorySeparatorChar");
            }
        }
    }
}

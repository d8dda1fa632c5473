/*
 * Wraps one configured file service: either an FTP service fronted by a local cache, or, when the
 * info names a service it depends on, an IPS service layered on that other wrapper's cache
 * service. It subscribes to the cache's update-complete event and passes each completion on to
 * callbacks keyed by process id, first a cache-updated notice and then the list of changed files.
 * State starts at Creating, is set by the FTP connection check, and becomes Ready on every cache
 * update. GetStatus combines that state with the service's live Connected flag.
 */
using DRAVEVIO.Robotics.Paint.IO.FileSystem;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Info;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.FTP;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.IPS;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
  public class FileServiceWrapper : IDisposable
  {
    /// <summary>
    /// Process ids may appear more than once; each RemoveActiveProcess call drops one occurrence.
    /// </summary>
    private List<string> _activeProcesses = new List<string>();

    /// <summary>
    /// Both callback maps are keyed by process id, so one process holds at most one callback of
    /// each kind.
    /// </summary>
    private Dictionary<string, IFileServiceCallback> _fileChangedEventCallBacks = new Dictionary<string, IFileServiceCallback>();
    private Dictionary<string, IFileServiceCallback> _cacheUpdateEventCallBacks = new Dictionary<string, IFileServiceCallback>();

    private FileService _fileService;
    private FileServiceInfo _info;

    private PlantStructureSetup _plantStructureSetup;
    private FileServiceWrapper _dependentFileServiceWrapper;
    private FtpFileService _ftpFileService;

    internal FileServiceWrapper(FileServiceInfo info, PlantStructureSetup plantSetup)
    {
      _info=info;
      _plantStructureSetup = plantSetup;
      State = FileServiceState.Creating;
      CreateFileService();    
    }

    private void CreateFileService()
    {
      // An id of 0 means no dependency, which selects the FTP branch.
      if (_info.DependsOnFileServiceId != 0)
      {
        _dependentFileServiceWrapper=_plantStructureSetup.GetFileServiceWrapperById(_info.DependsOnFileServiceId);
        if (_dependentFileServiceWrapper == null)
        {
          // Creates the missing dependency on demand through the plant setup, then looks it up
          // again.
          _plantStructureSetup.CreateFileServiceWrapper(_info.DependsOnFileServiceId);
          _dependentFileServiceWrapper = _plantStructureSetup.GetFileServiceWrapperById(_info.DependsOnFileServiceId);
        }
        // The dependency's service is passed on as a CacheFileService. This branch runs no
        // connection check, so State stays at Creating here.
        var ipsFileService = new IpsFileService(_dependentFileServiceWrapper.FileService as CacheFileService, _info.Ip);
        SetFileServices(ipsFileService);
      }
      else
      {
        _ftpFileService = new FtpFileService(_info.Ip, _info.UserName, _info.Password, _info.FileServiceRoot);
        // The cache is built over the FTP service, and the wrapper exposes the cache rather than
        // the raw FTP service.
        var cacheFs = CacheFactory.Current.CreateLocalCache(_ftpFileService, _info.Ip, _plantStructureSetup.GetCachePath(_info), true);
        SetFileServices(cacheFs);
        // Runs after SetFileServices, so the cache's update event is already hooked when the state
        // is first set.
        CheckFtpFileServiceStatus();
      }
    }

    private void CheckFtpFileServiceStatus()
    {
      try
      {
        // A false result, a null argument or an FTP error all count as bad credentials. An IO
        // error leaves the service in Initialize. Any other exception reaches the caller.
        if (_ftpFileService.CheckConnected())
        {
          SetState(FileServiceState.Ready);
        }
        else
        {
          SetState(FileServiceState.WrongUserNameOrPassword);
        }
      }
      catch (ArgumentNullException ex)
      {
        SetState(FileServiceState.WrongUserNameOrPassword);
      }
      catch (FtpException ex)
      {
        SetState(FileServiceState.WrongUserNameOrPassword);
      }
      catch (System.IO.IOException ex)
      {
        SetState(FileServiceState.Initialize);
      }
    }

    /// <summary>
    /// Gets or sets the file service.
    /// </summary>
    public FileService FileService
    {
      get
      {
        return _fileService;
      }
      set{
        // Goes through SetFileServices so the cache event subscription moves to the new service.
        SetFileServices(value);
      }
    }

    public void SetState(FileServiceState state)
    {
      State = state;
    }

    public bool IsFileServiceCreated
    {
      get{ return _fileService != null; }
    }

    public FileServiceInfo Info
    {
      get { return _info; }
    }

    public int Id
    {
      get { return _info.Id; }
    }

    public string Ip
    {
      get { return _info.Ip; }
    }
    
    public FileServiceState State {get;private set;}

    internal void FileChangeKeepAlive()
    {
      foreach (var cback in _fileChangedEventCallBacks.Values)
      {
        try
        {
          // Keep-alive notices carry a file-service id of -1 and no file list, unlike real
          // notices, which carry this wrapper's Id.
          cback.FileChanged(-1, null);
        }
        catch (Exception ex)
        {
          // Each callback's failure is logged and skipped, so one broken subscriber does not stop
          // the rest.
          Log.Exception(ex);  
        }
      }
    }

    /// <summary>
    /// Sets the file services.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetFileServices(FileService value)
    {
      
      // Unhooks the old cache first so it can no longer drive this wrapper's State or callbacks.
      // Unhooking before hooking also means that setting the same instance again leaves exactly
      // one subscription.
      if (_fileService is CacheFileService)
      {
        var cacheFSOld = _fileService as CacheFileService;
        cacheFSOld.CacheUpdateComplete -= cacheFS_CacheUpdateComplete;
      }

      _fileService = value;
      if (_fileService is CacheFileService)
      {
        var cacheFSNew = _fileService as CacheFileService;
        cacheFSNew.CacheUpdateComplete += cacheFS_CacheUpdateComplete;
      }
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    internal FileServiceStatus GetStatus()
    {
      FileServiceStatus fileServiceStatus = new FileServiceStatus();

      // Precedence: no service gives Unknown; a stored Initialize or WrongUserNameOrPassword is
      // reported as is; otherwise the live Connected flag decides. For example, State Creating
      // with Connected true reports Ready.
      if (_fileService == null)
      {
        fileServiceStatus.State = FileServiceState.Unknown;
      }else if(State == FileServiceState.Initialize || 
                            State == FileServiceState.WrongUserNameOrPassword)
      {
        fileServiceStatus.State = State;
      }
      else
      {
        fileServiceStatus.State =
          _fileService.Connected
            ? FileServiceState.Ready
            : FileServiceState.FtpConnectionError;
      }
      fileServiceStatus.Name = _info.Ip;
      fileServiceStatus.FileServiceId = Id;
      return fileServiceStatus;
    }

    /// <summary>
    /// Handles the CacheUpdateComplete event of the cacheFS control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache.CacheUpdateCompletedEventArgs"/> instance containing the event data.</param>
    private void cacheFS_CacheUpdateComplete(object sender, CacheUpdateCompletedEventArgs e)
    {
      // Any completed cache update marks the service Ready, whatever the earlier check found.
      State = FileServiceState.Ready;
      var cacheFS = sender as CacheFileService;
      if (cacheFS != null)
      {
        Log.Msg(Log.Severity.DEBUG, "fileService_CacheUpdateComplete", "Cache {0} is updated", cacheFS.CacheId);
      }

      // Cache-update callbacks are notified even when no files changed, before the empty check
      // below.
      foreach (var cback in _cacheUpdateEventCallBacks.Values)
      {
        try
        {
          cback.CacheUpdateComplete(Id);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
      }

      if (e.CachActionInfos.Count == 0)
      {
        Log.Msg(Log.Severity.DEBUG, "fileService_CacheUpdateComplete", "no files where changed in cahceupdate");
        return;
      }

      foreach (var actionInfo in e.CachActionInfos)
        Log.Msg(Log.Severity.DEBUG, "fileService_CacheUpdateComplete", "Cache {0}: action: {1} file: {2}", cacheFS.CacheId, actionInfo.Actions, actionInfo.FileSystemInfo.Name);

      

      // Directories are left out. For example, three action infos of which one is a directory give
      // two entries. The query is lazy, so Count and each ToList run it again, and every callback
      // receives its own list.
      var changedFiles = e.CachActionInfos.Where(d => !d.FileSystemInfo.IsDirectory).Select(x => new FileChangeObject()
      {
        FileName = x.FileSystemInfo.Name,
        FileFullPath = x.FileSystemInfo.Path,
        Action = x.Actions.ToString()
      });

      Log.Msg(Log.Severity.INFO1, "fileService_CacheUpdateComplete", "Sending cacheupdateEvents for fileServiceId:{0} number of files:{1}",
                          Id, changedFiles.Count());

      foreach (var cback in _fileChangedEventCallBacks.Values)
      {
        try
        {
          cback.FileChanged(Id, changedFiles.ToList());
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
      }
    }

    internal void AddActiveProcess(string processId)
    {
      // The same id can be added more than once. Adding "A" twice and removing it once still
      // leaves HaveActiveProcesses true.
      _activeProcesses.Add(processId);
    }

    internal void RemoveActiveProcess(string processId)
    {
      _activeProcesses.Remove(processId);
    }

    internal bool HaveActiveProcesses()
    {
      return _activeProcesses.Count > 0;
    }

    internal void RemoveFileChangedEvents(string processId)
    {
      // Unknown ids are ignored.
      if (_fileChangedEventCallBacks.ContainsKey(processId))
      {
        _fileChangedEventCallBacks.Remove(processId);
      }
    }

    internal void SetupFileChangedEvent(string processId, IFileServiceCallback callback)
    {
      // Registering again under the same process id replaces the earlier callback.
      if (_fileChangedEventCallBacks.ContainsKey(processId))
      {
        _fileChangedEventCallBacks[processId]=callback;
      }
      else
      {
        _fileChangedEventCallBacks.Add(processId, callback);
      }
    }

    internal void RemoveCacheUpdatedEvents(string processId)
    {
      if (_cacheUpdateEventCallBacks.ContainsKey(processId))
      {
        _cacheUpdateEventCallBacks.Remove(processId);
      }
    }

    internal void SetupCacheUpdatedEvent(string processId, IFileServiceCallback callback)
    {
      if (_cacheUpdateEventCallBacks.ContainsKey(processId))
      {
        _cacheUpdateEventCallBacks[processId] = callback;
      }
      else
      {
        _cacheUpdateEventCallBacks.Add(processId, callback);
      }
    }

    internal void UpdateLoginInfo(string userName, string password)
    {
      // Writes into the shared Info object, then pushes the credentials to the service and reruns
      // the FTP check, so State reflects the new login.
      Info.UserName = userName;
      Info.Password = password;
      if (_fileService != null)
        _fileService.SetUserAndPassword(userName,password);
      CheckFtpFileServiceStatus();
      
    }


    #region IDisposable Members

    public void Dispose()
    {
      if (_fileService != null)
      {
        // Setting the field to null makes IsFileServiceCreated false and GetStatus report Unknown,
        // and it turns a second Dispose into a no-op.
        _fileService.Dispose();
        _fileService = null;
      }
    }

    #endregion
  }
}

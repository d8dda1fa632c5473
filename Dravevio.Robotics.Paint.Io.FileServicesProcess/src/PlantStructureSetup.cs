/*
 * Keeps a plant layout of file-service entries and machine entries, read from an XML file in the
 * given folder, alongside an in-memory list of wrappers built from those entries. Wrappers are
 * created when a client connects or looks one up, counted per client process, and disposed and
 * dropped when the last process disconnects. Each change passes the wrapper list to the layout's
 * UpdateFileServiceInfos and then rewrites the whole file through Save. Most changes lock the
 * layout object, so the constructor's Load must leave a layout behind, and new ids come from a
 * counter seeded with the highest stored id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Info;
using DRAVEVIO.Robotics.Paint.Logging;


namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
  internal class PlantStructureSetup
  {
    /// <summary>
    /// The layout that is read from and written to the XML file, and also the lock object for
    /// changes; Load is the only place that assigns it, so every lock after construction uses the
    /// same object.
    /// </summary>
    private PlantStructureSetupInfo _plantStructureSetupInfo;

    private string _plantStructurePath;
   
    /// <summary>
    /// Wrappers exist only in memory; a wrapper is added when first needed and removed by
    /// DisconnectFileService once it has no active processes.
    /// </summary>
    private List<FileServiceWrapper> _fileServiceWrappers = new List<FileServiceWrapper>();

    /// <summary>
    /// Holds the last id handed out. With stored ids 1, 4 and 7 it starts at 7, and
    /// GetNextFileServiceInfoId then returns 8; an empty layout starts at 0, so the first id is 1.
    /// </summary>
    private int NEXT_FILESERVICE_ID = 0;

    /// <summary>
    /// The two eventType values recognised by SetupEvent and RemoveEvents; any other value selects
    /// neither kind of event.
    /// </summary>
    private readonly string FileChangedEventType = "file";
    private readonly string CacheUpdatedEventType = "cache";

    private readonly string _plantStructureFile = "PlantStructureSetup.xml";
    

    internal PlantStructureSetup(string path)
    {
      _plantStructurePath = path;
      Load();
    }

    /// <summary>
    /// Runs from the constructor. A missing file gives an empty layout. After a failure whose inner
    /// exception is an XmlException, the layout is reset to empty. Other failures are logged, and
    /// one that leaves no layout is thrown on, so the constructor fails.
    /// </summary>
    private void Load()
    {
      try
      {
        var filePath = Path.Combine(_plantStructurePath, _plantStructureFile);
        if (File.Exists(filePath))
        {
          _plantStructureSetupInfo = new GenericXmlSerializer<PlantStructureSetupInfo>().Load(filePath);
        }
        else
        {
          _plantStructureSetupInfo = new PlantStructureSetupInfo();
        }

        // Runs only after the layout is set, so ids given to new entries never repeat a stored id.
        FindLastFileServiceInfoId();
      }
      catch (Exception ex)
      {
        // A file that cannot be parsed arrives as an exception whose inner exception is an
        // XmlException; the stored layout is then discarded in favour of an empty one.
        if (ex.InnerException != null && ex.InnerException is XmlException)
        {
          _plantStructureSetupInfo = new PlantStructureSetupInfo();
        }
        Log.Exception(ex);
        // If no layout was ever set, every later lock on it would fail on null, so the error is
        // rethrown instead.
        if (_plantStructureSetupInfo == null)
          throw;
      }
    }

    internal string GetCachePath(FileServiceInfo info)
    {
      // Each file service gets its own cache folder under the layout folder, named "ip" followed
      // by the service's Ip.
      return Path.Combine(_plantStructurePath, "ip" + info.Ip);
    }

    private void Save()
    {
      try
      {
        var filePath = Path.Combine(_plantStructurePath, _plantStructureFile);
        // Entries are refreshed from the live wrappers before writing. A failed write is only
        // logged, so callers get no error back.
        _plantStructureSetupInfo.UpdateFileServiceInfos(_fileServiceWrappers);
        new GenericXmlSerializer<PlantStructureSetupInfo>().Save(filePath, _plantStructureSetupInfo);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    internal FileServiceWrapper CreateNewFileServiceWrapper(string ip, string userName, string password, string root)
    {
      // The lock spans id allocation, wrapper creation and the save, so concurrent calls get
      // different ids.
      lock (_plantStructureSetupInfo)
      {
        var fileServiceInfo = new FileServiceInfo(GetNextFileServiceInfoId(), ip, userName, password, root);
        var fileServiceWrapper = CreateFileServiceWrapper(fileServiceInfo);
        // If the wrapper could not be built, CreateFileServiceWrapper returns null; the layout is
        // still saved and null is returned.
        Save();
        return fileServiceWrapper;
      }
    }
    
    internal void CreateFileServiceWrapper(int dependsOnFileServiceId)
    {
      // Builds a wrapper from the stored entry with this id without checking for an existing
      // wrapper, and does not return it.
      var fileServiceInfo = _plantStructureSetupInfo.FindFileServiceInfo(dependsOnFileServiceId);
      CreateFileServiceWrapper(fileServiceInfo);
    }

    internal FileServiceWrapper CreateFileServiceWrapper(FileServiceInfo info)
    {
      try
      {
        // C# locks are re-entrant for the same thread, so callers that already hold the layout
        // lock can call this method.
        lock (_plantStructureSetupInfo)
        {
          var fileServiceWrapper = new FileServiceWrapper(info, this);
          _fileServiceWrappers.Add(fileServiceWrapper);
          return fileServiceWrapper;

        }
      }
      catch (Exception ex)
      {
        // A failure to construct the wrapper is logged and turned into a null return.
        Log.Exception(ex);
      }

      return null;
    }

    internal Machine ConnectMachine(string processId, string ip)
    {
      var machineInfo = FindMachine(ip);
      if (machineInfo != null)
      {
        // FileServiceIds[0] is the required main service. If that id is zero or below, or has no
        // stored entry, null is returned and nothing is connected.
        var fsIdMc = machineInfo.FileServiceIds[0];
        if (fsIdMc > 0)
        {
          if (_plantStructureSetupInfo.FindFileServiceInfo(fsIdMc) != null)
          {
            ConnectFileService(processId, fsIdMc);
          }
          else
          {
            return null;
          }
        }
        else
        {
          return null;
        }
        // FileServiceIds[1] is optional; a missing or unknown id is skipped, and the machine is
        // still returned.
        var fsIdIps = machineInfo.FileServiceIds[1];
        if (fsIdIps > 0 && _plantStructureSetupInfo.FindFileServiceInfo(fsIdIps) != null)
        {
          ConnectFileService(processId, fsIdIps);
        }

        return machineInfo.GetMachine();
      }

      return null;
    }

    /// <summary>
    /// Creates the wrapper on first use, then records the client. The same id can be shared by
    /// several clients. Both happen under the layout lock, so clients connecting at once share one
    /// wrapper, and a disconnect cannot drop it in between.
    /// </summary>
    internal void ConnectFileService(string processId, int fileServiceId)
    {
      lock (_plantStructureSetupInfo)
      {
        var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
        if (fileServiceWrapper == null)
        {
          var info = _plantStructureSetupInfo.FindFileServiceInfo(fileServiceId);
          fileServiceWrapper = CreateFileServiceWrapper(info);
        }

        if (fileServiceWrapper == null)
        {
          throw new NullReferenceException("Could not create fileServiceAdapter, check FileServiceProcess log");
        }
        fileServiceWrapper.AddActiveProcess(processId);
      }
    }


    internal List<FileServiceStatus> GetFileServiceStatus()
    {
      var list = new List<FileServiceStatus>();
      // Each stored entry yields one status; an entry without a live wrapper reports NotConnected
      // with its id and ip.
      foreach (var d in _plantStructureSetupInfo.FileServiceInfos)
      {
        var wrapper = GetFileServiceWrapperById(d.Id);
        if (wrapper != null)
        {
          list.Add(wrapper.GetStatus());
        }
        else
        {
          var status = new FileServiceStatus(d.Id, d.Ip, FileServiceState.NotConnected);
          list.Add(status);
        }
      }
      return list;
    }

    internal FileServiceStatus GetFileServiceStatus(int fileServiceId)
    {
      var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
      return fileServiceWrapper.GetStatus();  
    }

    internal FileServiceWrapper CreateNewIpsFileServiceWrapper(string processId, string ipsIp, int fsIdMc)
    {
      lock (_plantStructureSetupInfo)
      {
        // This entry is built from the new id, the main service id it belongs to, and its own ip.
        var fileServiceInfo = new FileServiceInfo(GetNextFileServiceInfoId(), fsIdMc, ipsIp);
        var fileServiceWrapper = CreateFileServiceWrapper(fileServiceInfo);
        Save();
        return fileServiceWrapper;
      }
    }

    internal MachineInfo CreateMachine(string ip, string machineName, int fileServiceIdMc, int fileServiceIdIps)
    {
      // FindMachine returns the first entry with a matching ip, so if an entry with this ip
      // already exists, lookups keep finding that one.
      var machineInfo = new MachineInfo(ip, machineName, fileServiceIdMc, fileServiceIdIps);
      lock (_plantStructureSetupInfo)
      {
        _plantStructureSetupInfo.MachineInfos.Add(machineInfo);
        Save();
      }
      return machineInfo;
    }
    
    internal FileServiceWrapper FindFileServiceWrapper(string ip)
    {
      // SingleOrDefault throws if two wrappers share an ip. A wrapper created here is not counted
      // for any process.
      var service = _fileServiceWrappers.SingleOrDefault(x => x.Ip == ip);
      if (service == null)
      {
        var fileServiceInfo = _plantStructureSetupInfo.FileServiceInfos.SingleOrDefault(d => d.Ip == ip);
        if (fileServiceInfo != null)
        {
          service = CreateFileServiceWrapper(fileServiceInfo);
        }
      }

      return service;
    }

    private bool IsRw6(string mcIp, string userName, string password)
    {
      return IpsIp.IsRw6(mcIp, userName,password);
    }

    internal MachineInfo FindMachine(string ip)
    {
      return _plantStructureSetupInfo.MachineInfos.FirstOrDefault(x => x.Ip.Equals(ip, StringComparison.InvariantCultureIgnoreCase));
    }

    internal IEnumerable<FileServiceWrapper> GetAllFileServiceWrappers()
    {
      return _fileServiceWrappers;
    }
    
    internal FileServiceWrapper GetFileServiceWrapperById(int id)
    {
      // SingleOrDefault throws if two live wrappers share an id.
      return _fileServiceWrappers.SingleOrDefault(x => x.Id == id);
    }

    internal int GetNextFileServiceInfoId()
    {
      // Not locked on its own; in this class it is called while the layout lock is held.
      return ++NEXT_FILESERVICE_ID;
    }

    internal bool DisconnectFileService(string processId, int fileServiceId)
    {
      var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
      // An unknown id is an error here, whereas UpdateLoginInfo and the event methods simply do
      // nothing for one.
      if (fileServiceWrapper == null) throw new Exception("Could not find fileServiceWrapper");

      lock (_plantStructureSetupInfo)
      {                
        fileServiceWrapper.RemoveActiveProcess(processId);
        // The wrapper is disposed only after its last process has gone. Its stored entry stays in
        // the layout, so a later connect builds a new wrapper.
        if (!fileServiceWrapper.HaveActiveProcesses())
        {
          fileServiceWrapper.Dispose();
          _fileServiceWrappers.Remove(fileServiceWrapper);
        }
      }

      return true;
    }
    
    internal int FindFileServiceId(string ip)
    {
      return _plantStructureSetupInfo.FindFileServiceId(ip);
    }

    internal void UpdateLoginInfo(int fileServiceId, string userName, string password)
    {
      var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
      if (fileServiceWrapper != null)
      {
        // Only a live wrapper can take new login data; Save then writes it to the file through the
        // wrapper list.
        fileServiceWrapper.UpdateLoginInfo(userName, password);
        lock (_plantStructureSetupInfo)
        {        
          Save();
        }
      }
    }

    internal void UpdateMachineName(string ip, string machineName)
    {
      var machineInfo = FindMachine(ip);
      if (machineInfo != null)
      {
        lock (_plantStructureSetupInfo)
        {
          machineInfo.Name = machineName;
          Save();
        }
      }
    }

    internal void UpdateMachineInfo(Machine machine)
    {
      // The machine's MachineId is used as the ip key, compared case-insensitively by FindMachine.
      var machineInfo = FindMachine(machine.MachineId);
      if (machineInfo != null)
      {
        lock (_plantStructureSetupInfo)
        {
          machineInfo.Name = machine.Name;
          // Rebuilds the list in a fixed order, with the main id at index 0 and the second id at
          // index 1, which is the order ConnectMachine reads.
          machineInfo.FileServiceIds.Clear();
          machineInfo.FileServiceIds.Add(machine.FileServiceMcId);
          machineInfo.FileServiceIds.Add(machine.FileServiceIpsId);
          Save();
        }
      }
    }

    private void FindLastFileServiceInfoId()
    {
      var fileServiceInfo = _plantStructureSetupInfo.FileServiceInfos.OrderByDescending(d => d.Id).FirstOrDefault();

      if (fileServiceInfo != null)
      {
        NEXT_FILESERVICE_ID = fileServiceInfo.Id;
      }

    }

    internal void RemoveEvents(RemoteProcess process, int fileServiceId, IFileServiceCallback callback, string eventType)
    {
      var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
      if (fileServiceWrapper != null)
      {
        if (eventType == FileChangedEventType)
        {
          fileServiceWrapper.RemoveFileChangedEvents(process.ProcessId);
        }
        else if (eventType == CacheUpdatedEventType)
        {
          fileServiceWrapper.RemoveCacheUpdatedEvents(process.ProcessId);
        }

      }
    }
    
    internal void SetupEvent(RemoteProcess process, int fileServiceId, IFileServiceCallback callback, string eventType)
    {
      var fileServiceWrapper = GetFileServiceWrapperById(fileServiceId);
      if (fileServiceWrapper != null)
      {
        // The callback is recorded on the process for any live wrapper, even when eventType
        // matches neither event kind.
        process.AddEvent(fileServiceId, callback);
        if (eventType == FileChangedEventType)
        {
          fileServiceWrapper.SetupFileChangedEvent(process.ProcessId, callback);
        }
        else if (eventType == CacheUpdatedEventType)
        {
          fileServiceWrapper.SetupCacheUpdatedEvent(process.ProcessId, callback);
        }
      }
    }

  }
}

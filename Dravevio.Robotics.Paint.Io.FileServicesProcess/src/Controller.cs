/*
 * Runs the file-services process as a lazily created singleton that owns the plant structure, a
 * log file writer and the list of connected client processes. Service calls go through the plant
 * structure to create or connect file services and machines. They also register clients and their
 * event callbacks, and KeepAlive calls refresh a client's liveness. A timer started in the
 * constructor ages each client every second. It drops clients that stay silent too long, together
 * with their file-change and cache-update events, and exits the process once no client is left. A
 * background task pings all file service wrappers every 30 seconds while the singleton is set.
 */
using DRAVEVIO.Robotics.Paint.IO.FileSystem;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.FTP;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Properties;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.RobApi2;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	public class Controller : IDisposable
	{
		/// <summary>
		/// Set on the first access of Current and cleared by Dispose; the keep-alive loop keeps
		/// running only while this is non-null.
		/// </summary>
		private static Controller _current;

		/// <summary>
		/// Each entry's counter is reset by KeepAlive and raised by the timer, so the counter
		/// measures seconds since the last KeepAlive.
		/// </summary>
		private List<RemoteProcess> _remoteClients = new List<RemoteProcess>();
		private Timer _checkRemoteProcessTimer;
		private InternalLogToFile _logger;

		private PlantStructureSetup _plantStructure;
		/// <summary>
		/// Starts as Stopped, and GetFileServiceById refuses calls until SetState sets Running.
		/// </summary>
		private State _state = State.Stopped;

		/// <summary>
		/// Runs once, under the lock in Current: it builds the log file writer, loads the plant
		/// structure from the configured path, and then starts the liveness timer, the version log
		/// setup and the keep-alive task, all of which rely on the plant structure.
		/// </summary>
		private Controller()
		{
			_logger = new InternalLogToFile(Settings.Default.PathToLogFiles);
			Log.Msg(Log.Severity.I, "Controller", "Starting {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString());
			Log.Msg(Log.Severity.I, "Controller", "Starting from {0}", Path.GetDirectoryName(GetType().Assembly.ManifestModule.FullyQualifiedName));
			_plantStructure = new PlantStructureSetup(Settings.Default.PlantStructurePath);

			Log.Msg(Log.Severity.I, "Controller", "setting up keepAlive");
			_checkRemoteProcessTimer = new Timer(new TimerCallback(CheckNeedToKeepProcessAlive));
			// First check after 10 seconds, time enough for a client that starts the process to
			// connect under Mono, then every second; a client is dropped once its counter passes 5,
			// so about six missed seconds without a KeepAlive.
			_checkRemoteProcessTimer.Change(10000, 1000);
			SetupVersionLog();
			StartKeepAliveThread();
		}

		private void StartKeepAliveThread()
		{
			// Waits one second, then calls FileChangeKeepAlive on every wrapper every 30 seconds.
			// An exception is logged and the loop goes on, so a failing wrapper only cuts that
			// round short. The loop ends at the first wake-up after Dispose clears _current.
			Task.Factory.StartNew(() => 
			{
				Thread.Sleep(1000);
				while (_current != null)
				{
					try
					{
						foreach (var item in _plantStructure.GetAllFileServiceWrappers())
						{
							item.FileChangeKeepAlive();
						}
					}
					catch (Exception e)
					{
						Log.Exception(e);
					}
					Thread.Sleep(30 * 1000);
				}
			});
		}

		public static Controller Current
		{
			get
			{
				// The lock makes concurrent first calls build a single Controller; an access after
				// Dispose builds a new one.
				lock (_lockObject)
				{
					if (_current == null)
					{
						_current = new Controller();
					}
					return _current;
				}
			}
		}

		public State State
		{
			get
			{
				return _state;
			}
		}

		public void Dispose()
		{
			_logger.Dispose();
			_checkRemoteProcessTimer.Dispose();
			_checkRemoteProcessTimer = null;
			// Clearing this also ends the keep-alive loop, up to 30 seconds later when it next
			// wakes.
			_current = null;
		}

		private static object _lockObject = new object();
		public event EventHandler StateChanged;

		/// <summary>
		/// Probes an FTP endpoint with the given login. Being connected and able to list the root
		/// gives IsOnline. Not being connected, or an FtpException, gives NotOnline. An IOException
		/// gives Unknown, and other exceptions propagate. The FtpFileService is disposed on every
		/// path.
		/// </summary>
		internal FileServiceState CheckConnectionStateOnIp(string ip, string userName, string password)
		{
			using (FtpFileService ftp = new FtpFileService(ip, userName, password, String.Empty))
			{
				try
				{
					if (ftp.CheckConnected())
					{
						ftp.GetDir(String.Empty);
						return FileServiceState.IsOnline;
					}
					else
					{
						return FileServiceState.NotOnline;
					}
				}
				catch (FtpException)
				{
					return FileServiceState.NotOnline;
				}
				catch(IOException)
				{
					return FileServiceState.Unknown;
				}
			}
		}

		/// <summary>
		/// Throws a FaultException back to the caller unless the state is Running; an unknown id
		/// returns null.
		/// </summary>
		public DRAVEVIO.Robotics.Paint.IO.FileSystem.FileService GetFileServiceById(int fileServiceId)
		{
			Log.Msg(Log.Severity.D, "Controller:GetFileServiceById", "fileServiceId {0}", fileServiceId);
			if (State == State.Running)
			{
				FileServiceWrapper fs = _plantStructure.GetFileServiceWrapperById(fileServiceId);
				if (fs != null)
				{
					return fs.FileService;
				}
				else
				{
					return null;
				}
			}
			else
			{
				throw new FaultException("Service is not running");
			}
		}

		/// <summary>
		/// StateChanged fires only when the value actually changes; setting the same state again
		/// only logs.
		/// </summary>
		public void SetState(State state)
		{
			Log.Msg(Log.Severity.I, "Controller:SetState", "State:{0}", state);
			if (_state != state)
			{
				_state = state;
				FireStateChanged();
			}
		}

		internal List<FileServiceStatus> GetFileServiceStatus()
		{
			return _plantStructure.GetFileServiceStatus();
		}

		internal FileServiceStatus GetFileServiceStatus(int fileServiceId)
		{
			return _plantStructure.GetFileServiceStatus(fileServiceId);
		}

		internal void ConnectFileService(string processId, int fileServiceId)
		{
			Log.Msg(Log.Severity.I, "Controller:ConnectFileService", "processId {0} connecting fileServiceId {1}", new object[] { processId, fileServiceId });
			_plantStructure.ConnectFileService(processId, fileServiceId);
		}

		internal void ConnectFileServices(string processId, List<int> fileServiceIds)
		{
			Log.Msg(Log.Severity.I, "Controller:ConnectFileServices", "processId {0} connecting", processId);
			// Distinct drops repeated ids; for example, [3, 3, 5] connects 3 and 5 once each.
			foreach (var id in fileServiceIds.Distinct())
			{
				ConnectFileService(processId, id);
			}
		}

		/// <summary>
		/// Returns null when the plant structure doesn't know the IP. A machine whose
		/// FileServiceIpsId is -1 gets its IPS file service looked up or created from the IP and
		/// login of its machine file service. The id is stored only when positive, so a failed
		/// lookup leaves -1 and the next connect tries again.
		/// </summary>
		internal Machine ConnectMachine(string processId, string ip)
		{
			Log.Msg(Log.Severity.I, "Controller:ConnectMachine", "processId {0} mcIp {1}", new object[] { processId, ip });
			Machine machine = _plantStructure.ConnectMachine(processId, ip);
			if (machine != null)
			{
				if (machine.FileServiceIpsId == -1)
				{
					// find or create next Id for ips
					FileServiceWrapper fs = _plantStructure.GetFileServiceWrapperById(machine.FileServiceMcId);
					int fsIdIps = CreateAssociatedIps(processId, fs.Ip, fs.Info.UserName, fs.Info.Password, fs.Id);
					if (fsIdIps > 0)
					{
						machine.FileServiceIpsId = fsIdIps;
						_plantStructure.UpdateMachineInfo(machine);
					}
				}
			}
			return machine;
		}

		internal void ConnectProcess(string processId, List<int> fileServiceIds)
		{
			// The list is locked wherever it is read or changed: the timer drops clients from it
			// while service calls add and look up clients.
			lock (_remoteClients)
			{
				RemoteProcess remoteProcess = _remoteClients.Where(p => p.ProcessId == processId).FirstOrDefault();
				if (remoteProcess != null)
				{
					Log.Msg(Log.Severity.W, "Controller:ConnectProcess", "processId {0} allready exist _remoteClients", processId);
				}
				Log.Msg(Log.Severity.I, "Controller:ConnectProcess", "Adding processId {0} to _remoteClients", processId);
				remoteProcess = new RemoteProcess(processId);
				_remoteClients.Add(remoteProcess);
			}
			// The client is already in the list when its file services are connected, so the timer
			// ages it from the next tick on.
			ConnectFileServices(processId, fileServiceIds);
		}

		/// <summary>
		/// An existing wrapper for the IP is reused as is, without the passed login and root.
		/// Either way the process is marked active on it and the wrapper id is returned.
		/// </summary>
		internal int CreateFileService(string processId, string ip, string userName, string password, string root)
		{
			FileServiceWrapper fileService = _plantStructure.FindFileServiceWrapper(ip);
			if (fileService == null)
			{
				fileService = _plantStructure.CreateNewFileServiceWrapper(ip, userName, password, root);
			}
			fileService.AddActiveProcess(processId);
			return fileService.Id;
		}

		/// <summary>
		/// Throws if a machine with this IP already exists. The machine file service is reused or
		/// created first, then the IPS file service, whose id stays -1 when no IPS IP is found,
		/// before the machine is stored.
		/// </summary>
		internal Machine CreateMachine(string processId, string mcIp, string machineName, string userName, string password, string root)
		{
			Log.Msg(Log.Severity.I, "Controller:CreateMachine", "processId {0} mcIp {1}", new object[] { processId, mcIp });
			if (_plantStructure.FindMachine(mcIp) != null)
			{
				throw new Exception("Machine allready exist");
			}
			int fsIdMc = -1;
			FileServiceWrapper fsMc = _plantStructure.FindFileServiceWrapper(mcIp);
			if (fsMc == null)
			{
				fsIdMc = CreateFileService(processId, mcIp, userName, password, root);
			}
			else
			{
				fsIdMc = fsMc.Id;
			}
			int fsIdIps = CreateAssociatedIps(processId, mcIp, userName, password, fsIdMc); 

			return _plantStructure.CreateMachine(mcIp, machineName, fsIdMc, fsIdIps).GetMachine();
		}

		/// <summary>
		/// Returns -1 when no IPS IP can be found, and reuses a wrapper already known for that IP.
		/// Otherwise a controller that answers on the robot API gets an IPS wrapper linked to the
		/// machine file service, and any other controller gets a plain file service with a fixed
		/// login.
		/// </summary>
		private int CreateAssociatedIps(string processId, string mcIp, string userName, string password, int fsIdMc)
		{
			int fsIdIps = -1;
			string ipIps = GetIpOfAssociatedIps(mcIp, userName, password);
			if (ipIps != null)
			{
				FileServiceWrapper fsIps = _plantStructure.FindFileServiceWrapper(ipIps);
				if (fsIps == null)
				{
					if (IpsIp.IsRw6(mcIp, userName, password))
					{
						fsIps = _plantStructure.CreateNewIpsFileServiceWrapper(processId, ipIps, fsIdMc);
						fsIdIps = fsIps.Id;
					}
					else
					{
						fsIdIps = CreateFileService(processId, ipIps, "ipsuser", "IPS_PASSWORD_PLACEHOLDER", string.Empty);
					}

				}
				else
				{
					fsIdIps = fsIps.Id;
				}
			}
			return fsIdIps;
		}

		internal int FindFileService(string ip)
		{
			Log.Msg(Log.Severity.I, "Controller:FindFileService", "fileServiceIp {0}", ip);
			return _plantStructure.FindFileServiceId(ip);
		}

		internal void KeepAlive(string processId)
		{
			var remoteProcess = GetProcess(processId);
			// A client that was dropped is told so; it then connects again, which admits it anew.
			if (remoteProcess == null)
				throw new FaultException(string.Format("processId {0} is not connected", processId));
			remoteProcess.ClearRemoteProcessCount();
		}

		internal void RemoveEvents(string processId, int fileServiceId, IFileServiceCallback callback, string eventType)
		{
			Log.Msg(Log.Severity.I, "Controller:RemoveEvents", "fileServiceId {0}", fileServiceId);
			var remoteProcess = GetProcess(processId);
			_plantStructure.RemoveEvents(remoteProcess, fileServiceId, callback, eventType);
		}

		/// <summary>
		/// Returns the plant structure's result of disconnecting this process from the file
		/// service.
		/// </summary>
		internal bool RemoveFileService(string processId, int fileServiceId)
		{
			Log.Msg(Log.Severity.I, "Controller:RemoveFileService", "processId {0} removeFileService fileServiceId {1}", new object[] { processId, fileServiceId });
			return _plantStructure.DisconnectFileService(processId, fileServiceId);
		}

		internal void SetupEvent(string processId, int fileServiceId, IFileServiceCallback callback, string eventType)
		{
			Log.Msg(Log.Severity.I, "Controller:SetupEvent", "fileServiceId {0}", fileServiceId);
			var remoteProcess = GetProcess(processId);
			_plantStructure.SetupEvent(remoteProcess, fileServiceId, callback, eventType);
		}


		internal void UpdateLoginInfo(int fileServiceId, string userName, string password)
		{
			Log.Msg(Log.Severity.I, "Controller:UpdateLoginInfo", "Update user and password for fileServiceId {0}", fileServiceId);
			_plantStructure.UpdateLoginInfo(fileServiceId, userName, password);
		}

		internal void UpdateMachineName(string ip, string machineName)
		{
			Log.Msg(Log.Severity.I, "Controller:UpdateMachineName", "Update machine name for ip {0}", ip);
			_plantStructure.UpdateMachineName(ip, machineName);
		}

		/// <summary>
		/// Timer callback on a pool thread, once per second. The list is walked backwards so
		/// removing an entry doesn't shift the ones still to visit. A counter above 5 removes the
		/// client and its file-change and cache-update registrations.
		/// </summary>
		private void CheckNeedToKeepProcessAlive(Object state)
		{
			lock (_remoteClients)
			{
				for (int i = _remoteClients.Count - 1; i >= 0; i--)
				{
					var remoteProcess = _remoteClients[i];
					if (remoteProcess.RemoteProcessCounter > 5)
					{
						_remoteClients.Remove(remoteProcess);
						RemoveFileServiceEvents(remoteProcess);
						Log.Msg(Log.Severity.I, "CheckNeedToKeepProcessAlive", "removing processId {0} to _remoteClients", remoteProcess.ProcessId);
					}
					remoteProcess.IncrementRemoteProcessCounter();
				}
			}
			// With no clients left the process ends, except under a debugger, which keeps the
			// process alive. Dispose closes the log file and stops the timer before the exit.
			if (_remoteClients.Count == 0)
			{
				Log.Msg(Log.Severity.I, "Controller:CheckNeedToKeepProcessAlive", "no remote clients, will kill process");
				if (Debugger.IsAttached)
				{
					return;
				}

				Dispose();
				Thread.Sleep(10);
				Environment.Exit(0);
			}
		}

		internal string GetIpOfAssociatedIps(string mcIp, string userName, string password)
		{
			return IpsIp.GetIpOfAssociatedIps(mcIp, userName, password);
		}

		private void FireStateChanged()
		{
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call can't turn the call into a null call.
			var handler = StateChanged;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		private RemoteProcess GetProcess(string processId)
		{
			lock (_remoteClients)
			{
				return _remoteClients.Where(x => x.ProcessId == processId).FirstOrDefault();
			}
		}

		/// <summary>
		/// Visits only the file services this client registered callbacks for, and skips a wrapper
		/// that no longer exists.
		/// </summary>
		private void RemoveFileServiceEvents(RemoteProcess process)
		{
			foreach (var item in process.Callbacks)
			{
				FileServiceWrapper fileService = _plantStructure.GetFileServiceWrapperById(item.Key);
				if (fileService != null)
				{
					fileService.RemoveFileChangedEvents(process.ProcessId);
					fileService.RemoveCacheUpdatedEvents(process.ProcessId);
				}
			}
		}

		private void SetupVersionLog()
		{
			// Copies the changelog entries from the application settings into the settings the
			// version log factory is configured with.
			var settings = new VersionLogSettings();
			settings.PlantStructurePath = Settings.Default.PlantStructurePath;
			settings.CmdProcessPath = Settings.Default.ChangelogCmdPath;
			settings.CmdScriptPath = Settings.Default.ChangelogScriptPath;
			settings.Type = Settings.Default.ChangelogType;
			settings.CmdScriptUseFile = Settings.Default.ChangelogScriptUseFile;
			SetupVersionLog(settings);
		}

		internal void SetupVersionLog(VersionLogSettings settings)
		{
			VersionLogFactory.Current.Configure(settings);
		}

		/// <summary>
		/// Reloads the plant structure from another folder and deletes every cache, casting each
		/// one to FileService so it can be disposed.
		/// </summary>
		internal void ForTestRefreshFolder(string path)
		{
			_plantStructure = new PlantStructureSetup(path);
			var caches = CacheFactory.Current.GetAll();
			for (int i = 0; i < caches.Count; i++)
			{
				var item = caches[i];
				CacheFactory.Current.DeleteCache(item);
				((DRAVEVIO.Robotics.Paint.IO.FileSystem.FileService)item).Dispose();
			}
		}
	}
}

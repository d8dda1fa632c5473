/*
 * Reading Current the first time builds the controller, which starts the service executable, waits
 * until the factory endpoint answers, sends Connect with this process id and the known file
 * service ids, then opens the file, distribution and factory clients and sets the state to
 * Connected. Callers get clients through the Get methods, which wait up to 5 s on a reset event
 * while the state is anything else. Notifications for an id are handed to that id's counter. A
 * background loop pings the factory every second and, on failure, repeats the whole setup on that
 * thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// Singleton that starts the file service process and owns the WCF clients that talk to it over
    /// TCP on the loopback address. For each remote file service id it counts local users and event
    /// subscribers, so the service hears only about the first subscribe and the last unsubscribe.
    /// </summary>
    internal class Controller
    {
        /// <summary>
        /// Assigned only when the constructor returns; the constructor runs the full startup, so
        /// the first read of Current blocks until setup connects, and if setup throws, _current
        /// stays null and the next read tries again.
        /// </summary>
        static Controller _current; 

        /// <summary>
        /// Each client field is replaced on every reconnect, and the old instance is aborted first.
        /// </summary>
        DistributionServiceServiceClient _distributionServiceClient;
        FileServiceServiceClient _fileServiceClient;
        private FileServiceFactoryClient _fileServiceFactoryClient;
        readonly ILogger _logger;
        /// <summary>
        /// Handle to the most recently started service process.
        /// </summary>
        Process _remoteProcess;
        /// <summary>
        /// Failed setup attempts in a row.
        /// </summary>
        int _setupStartCount;
        /// <summary>
        /// Keyed by the id the service assigned. The keys are sent to the service on every connect.
        /// Callers and the keep-alive thread use it at the same time, so it is a concurrent one.
        /// </summary>
        readonly ConcurrentDictionary<int, RemoteFileServicesCounter> _fileServiceIds = new ConcurrentDictionary<int, RemoteFileServicesCounter>();
        private readonly string FILE_SERVICE_PATH;
        /// <summary>
        /// 10485760 bytes is 10 × 1024 × 1024, the largest reply the file service client accepts.
        /// </summary>
        readonly int MaxTransferSize = 10485760;
        /// <summary>
        /// Sent with every Connect, subscription, removal and keep-alive call to the service.
        /// </summary>
        string _processId = "Test";
        /// <summary>
        /// Event type strings passed to SetupEvents and RemoveEvents to choose which notifications
        /// an id gets.
        /// </summary>
        readonly string FileChangedEventType = "file";
        readonly string CacheUpdatedEventType = "cache";
        /// <summary>
        /// Starts as NeedRestart, so the wait handle is unset until the first setup completes.
        /// </summary>
        private State _remoteProcessState = State.NeedRestart;
        /// <summary>
        /// Manual reset, so once set it releases every waiter and stays open until SetState moves
        /// to another state.
        /// </summary>
        private readonly ManualResetEvent _waitProcessReady = new ManualResetEvent(false);

        private Controller()
        {
            FILE_SERVICE_PATH = Settings.FileServicePath;
            _logger = Settings._logger;
            // Whitespace or empty Settings.ProcessId falls back to a fresh GUID, so each process
            // gets a distinct id unless one is configured.
            if (!string.IsNullOrWhiteSpace(Settings.ProcessId))
                _processId = Settings.ProcessId;
            else
                _processId = Guid.NewGuid().ToString();

            // Runs synchronously; if setup gives up, the exception leaves the constructor and the
            // keep-alive thread is never started.
            SetupRemoteProcess();
            //Keep alive thread
            StartKeepAliveThread();
        }

        public static Controller Current
        {
            get { return _current ?? (_current = new Controller()); }
        }

        public string ProcessId
        {
            get
            {
                return _processId;
            }
        }

        public State RemoteProcessState
        {
            get { return _remoteProcessState; }
        }

        public DistributionServiceServiceClient GetDistributionServiceClient()
        {
            // The wait result is ignored, so after 5000 ms without Connected it returns whichever
            // client the field holds at that moment; the other two Get methods behave the same
            // way.
            if(RemoteProcessState != State.Connected)
                _waitProcessReady.WaitOne(5000);

            return _distributionServiceClient;
        }

        public FileServiceServiceClient GetFileServiceClient()
        {
            if (RemoteProcessState != State.Connected)
                _waitProcessReady.WaitOne(5000);

            return _fileServiceClient;
        }

        internal void AddFileChangedEvents(int remoteFileServiceId, RemoteFileServices fileService)
        {
            // Only ids registered through RemoteFileServiceCreated are known; an unknown id is
            // logged and the subscription is dropped.
            if (!_fileServiceIds.ContainsKey(remoteFileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", remoteFileServiceId);
                return;
            }

            var remoteFileService = _fileServiceIds[remoteFileServiceId];

            // The remote call comes before the local registration, so if SetupEvents throws, the
            // counter is unchanged and the next subscriber tries the remote call again.
            if (remoteFileService.FileChangeEventCount == 0)
                GetFileServiceClient().SetupEvents(ProcessId, remoteFileServiceId, FileChangedEventType);

            remoteFileService.SetupFileChangedEvents(fileService);
        }

        internal void RemoveFileChangedEvents(int remoteFileServiceId, RemoteFileServices fileService)
        {
            if (!_fileServiceIds.ContainsKey(remoteFileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", remoteFileServiceId);
                return;
            }

            var remoteFileServiceCounter = _fileServiceIds[remoteFileServiceId];

            remoteFileServiceCounter.RemoveFileChangedEvents(fileService);

            // Counted after the local removal, so the remote RemoveEvents runs only for the last
            // subscriber, and a throw there leaves the local side already unsubscribed.
            if (remoteFileServiceCounter.FileChangeEventCount == 0)
                GetFileServiceClient().RemoveEvents(ProcessId, remoteFileServiceId, FileChangedEventType);
        }

        internal void AddCacheUpdatedEvents(int remoteFileServiceId, RemoteFileServices remoteFileServices)
        {
            if (!_fileServiceIds.ContainsKey(remoteFileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", remoteFileServiceId);
                return;
            }

            var remoteFileService = _fileServiceIds[remoteFileServiceId];

            // Same order as for file events: the remote subscribe first, then the local count.
            if (remoteFileService.CacheUpdateEventCount == 0)
                GetFileServiceClient().SetupEvents(ProcessId, remoteFileServiceId, CacheUpdatedEventType);

            remoteFileService.SetupCacheUpdatedEvents(remoteFileServices);
        }

        internal void RemoveCacheUpdatedEvents(int remoteFileServiceId, RemoteFileServices remoteFileServices)
        {
            if (!_fileServiceIds.ContainsKey(remoteFileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", remoteFileServiceId);
                return;
            }

            var remoteFileServiceCounter = _fileServiceIds[remoteFileServiceId];

            remoteFileServiceCounter.RemoveCacheUpdatedEvents(remoteFileServices);

            // Same order as for file events: the local removal first, then the remote call when
            // the count reaches zero.
            if (remoteFileServiceCounter.CacheUpdateEventCount == 0)
                GetFileServiceClient().RemoveEvents(ProcessId, remoteFileServiceId, CacheUpdatedEventType);
        }

        internal void CacheUpdateComplete(int fileServiceId)
        {
            if (!_fileServiceIds.ContainsKey(fileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", fileServiceId);
                return;
            }

            // Hands the notification to the counter registered for this id.
            _fileServiceIds[fileServiceId].CacheUpdateComplete();            
        }

        internal void FileChanged(int fileServiceId, List<FileChangeObject> files)
        {
            if (!_fileServiceIds.ContainsKey(fileServiceId))
            {
                _logger.LogWarning("Got FileChange event and fileServiceid:{0} is missing", fileServiceId);
                return;
            }
            // Passes the whole batch of changed files to the counter for this id in one call.
            _fileServiceIds[fileServiceId].FireFileChanged(files);
        }

        internal FileServiceFactoryClient GetFileServiceFactoryClient()
        {
            if (RemoteProcessState != State.Connected)
                _waitProcessReady.WaitOne(5000);
            return _fileServiceFactoryClient;
        }
        
        internal void RemoteFileServiceCreated(int remoteFileServiceId, RemoteFileServices fileService)
        {
            _logger.LogInfo("RemoteFileServiceCreated {0}", remoteFileServiceId);
            // TryAdd returns false when the id already exists, for example a second local object
            // for the same remote service; that object then joins the existing counter instead of
            // replacing it.
            if (!_fileServiceIds.TryAdd(remoteFileServiceId, new RemoteFileServicesCounter(fileService)))
                _fileServiceIds[remoteFileServiceId].Add(fileService);
        }

        internal void RemoteFileServiceDispose(int remoteFileServiceId, RemoteFileServices fileService)
        {
            try
            {
                _logger.LogInfo("RemoteFileServiceDispose {0}", remoteFileServiceId);
                if (_fileServiceIds.ContainsKey(remoteFileServiceId))
                {
                    var remoteFileService = _fileServiceIds[remoteFileServiceId];
                    remoteFileService.Remove(fileService);
                    // The entry is removed locally before the service is told to drop the file
                    // service; any exception, including one from the remote call, is logged and
                    // swallowed, so this method never throws.
                    if (remoteFileService.Count == 0)
                    {
                        _fileServiceIds.TryRemove(remoteFileServiceId, out _);
                        GetFileServiceFactoryClient().RemoveFileService(ProcessId, remoteFileServiceId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogExceptionAsDebug(ex);
            }
        }

        /// <summary>
        /// Drops the state to Error, which resets the wait handle so other callers block, then
        /// rebuilds everything synchronously on the calling thread; it throws when setup gives up.
        /// </summary>
        internal void SetErrorStateAndReconnect(Exception ex)
        {
            _logger.LogInfo("SetErrorStateAndReconnect with exception, will try to reconnect");
            SetErrorState(ex);
            SetupRemoteProcess();
        }

        /// <summary>
        /// Opens a short-lived client on the factory endpoint and asks whether the service is
        /// running for this process id; any exception counts as not running.
        /// </summary>
        private bool CheckServiceIsRunning()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress endpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8731/FileServiceFactory");
            try
            {
                using (var fileServiceFactoryClient = new FileServiceFactoryClient(binding, endpointAddress))
                {
                    return fileServiceFactoryClient.ServiceRunning(ProcessId);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends this process id with a snapshot of the registered file service ids, and returns
        /// false instead of throwing so SetupRemoteProcess can retry.
        /// </summary>
        private bool ConnectProcess()
        {
            _logger.LogInfo("ConnectProcess called");
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress endpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8731/FileServiceFactory");
            using (var fileServiceFactoryClient = new FileServiceFactoryClient(binding, endpointAddress))
            {
                try
                {
                    fileServiceFactoryClient.Connect(ProcessId, new List<int>(_fileServiceIds.Keys));
                    _logger.LogInfo("ConnectProcess is connected");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogExceptionAsDebug(ex);
                    return false;
                }
            }
        }

        private void SetErrorState(Exception ex)
        {
            _logger.LogExceptionAsDebug(ex);
            SetState(State.Error);
        }

        /// <summary>
        /// The wait handle follows the state: it is set only for Connected and reset for every
        /// other state, which is what makes the Get methods block during setup.
        /// </summary>
        private void SetState(State state)
        {
            _logger.LogInfo("RemoteProcessState set to {0}", state.ToString());
            _remoteProcessState = state;
            if (_remoteProcessState == State.Connected)
                _waitProcessReady.Set();
            else
                _waitProcessReady.Reset();
        }

        private void SetupDistributionServiceClient()
        {
            //DistributionServiceServiceClient
            NetTcpBinding distributeBinding = new NetTcpBinding(SecurityMode.None);
            distributeBinding.OpenTimeout = new TimeSpan(0, 0, 30);
            distributeBinding.CloseTimeout = new TimeSpan(0, 0, 30);
            distributeBinding.SendTimeout = new TimeSpan(0, 0, 30);
            // With no receive timeout, the binding does not close an idle session.
            distributeBinding.ReceiveTimeout = TimeSpan.MaxValue;
            EndpointAddress distributeEndpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8733/DistributionService");
            // Abort rather than Close, because Close on an already faulted channel throws.
            if (_distributionServiceClient != null)
                _distributionServiceClient.Abort();
            _distributionServiceClient = new DistributionServiceServiceClient(distributeBinding, distributeEndpointAddress);
        }

        private void SetupFileServiceClient()
        {
            //FileServiceServiceClient
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.OpenTimeout = new TimeSpan(0, 0, 30);
            binding.CloseTimeout = new TimeSpan(0, 0, 30);
            binding.SendTimeout = new TimeSpan(0, 0, 30);
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            // Applies to incoming messages only, so a reply larger than 10 MiB fails with a
            // communication error.
            binding.MaxReceivedMessageSize = MaxTransferSize;
            EndpointAddress endpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8732/FileService");
            // A new callback instance per connection receives the service's duplex notifications.
            FileServiceCallback callback = new FileServiceCallback();
            if (_fileServiceClient != null)
                _fileServiceClient.Abort();
            _fileServiceClient = new FileServiceServiceClient(new InstanceContext(callback), binding, endpointAddress);
            // Opened here, whereas the distribution and factory clients open on their first call.
            _fileServiceClient.Open();
        }

        /// <summary>
        /// Sends one SetupEvents per event type for every id that still has local subscribers,
        /// because the counters are kept across a restart. It runs after Connected is set, so
        /// GetFileServiceClient does not block.
        /// </summary>
        private void SetupEventsAfterConnectionLost()
        {
            _logger.LogInfo("Attempting to setup fileService changed events after connection lost");
            foreach (var remoteFileService in _fileServiceIds)
            {
                if (remoteFileService.Value.FileChangeEventCount > 0)
                {
                    _logger.LogInfo("SetupEvents on FileServiceId:{0}", remoteFileService.Key);
                    GetFileServiceClient().SetupEvents(ProcessId, remoteFileService.Key, FileChangedEventType);
                }
                if (remoteFileService.Value.CacheUpdateEventCount > 0)
                {
                    _logger.LogInfo("SetupEvents on FileServiceId:{0}", remoteFileService.Key);
                    GetFileServiceClient().SetupEvents(ProcessId, remoteFileService.Key, CacheUpdatedEventType);
                }
            }
            _logger.LogInfo("file service events connected");
        }

        private void SetupFileServiceFactoryClient()
        {
            try
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                binding.OpenTimeout = new TimeSpan(0, 0, 30);
                binding.CloseTimeout = new TimeSpan(0, 0, 30);
                binding.SendTimeout = new TimeSpan(0, 0, 30);
                binding.ReceiveTimeout = TimeSpan.MaxValue;
                EndpointAddress endpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8731/FileServiceFactory");
                if (_fileServiceFactoryClient != null)
                    _fileServiceFactoryClient.Abort();
                _fileServiceFactoryClient = new FileServiceFactoryClient(binding, endpointAddress);
            }
            catch (Exception ex)
            {
                // A failure here is only printed, and the field may still hold the aborted client.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        #region BackgroundTasks
        /// <summary>
        /// Restarts and reconnects. Each failed wait or connect sleeps 1 s and retries. After eight
        /// failed starts the counter is 8 and the next call throws. The counter resets after a full
        /// connect, and in the keep-alive loop after such a throw.
        /// </summary>
        private void SetupRemoteProcess()
        {
            _logger.LogInfo("SetupRemoteProcess started {0}", _setupStartCount);
            if (_setupStartCount > 7)
                throw new Exception("Not possible to start service");

            // Resets the wait handle, so callers block for the whole setup.
            SetState(State.NeedRestart);
            // The start result is not checked; readiness is judged only by WaitForService and
            // ConnectProcess, so a service still listening from an earlier start also counts.
            StartServiceHost();
            if (WaitForService() == false || ConnectProcess() == false)
            {
                Thread.Sleep(1000);
                _setupStartCount++;
                // Each retry starts the process again rather than only reconnecting.
                SetupRemoteProcess();
                return;
            }
            SetupFileServiceClient();
            SetupDistributionServiceClient();
            SetupFileServiceFactoryClient();

            // Set only after all three clients are replaced, which releases callers blocked in the
            // Get methods.
            SetState(State.Connected);
            SetupEventsAfterConnectionLost();

            _setupStartCount = 0;
        }

        private void StartKeepAliveThread()
        {
            // Pings every second for the life of the process. A failed ping reconnects from this
            // thread; when the reconnect gives up, the next failed ping starts it again.
            var _ = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        // While not Connected, this call itself waits up to 5 s before pinging.
                        GetFileServiceFactoryClient().KeepAlive(_processId);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // The reconnect runs on this thread, so pings pause until setup
                            // succeeds or gives up.
                            SetErrorStateAndReconnect(ex);
                        }
                        catch (Exception reconnectException)
                        {
                            _logger.LogExceptionAsDebug(reconnectException);
                            _setupStartCount = 0;
                        }
                    }
                    Thread.Sleep(1000);
                }
            });
        }
        
        private bool StartServiceHost()
        {
            try
            {
                // Close releases this object's handle to the previous process; it does not stop
                // that process.
                if(_remoteProcess != null)
                    _remoteProcess.Close();
            }
            catch (Exception ex)
            {
                _logger.LogExceptionAsDebug(ex);
            }

            try
            {
                if (File.Exists(FILE_SERVICE_PATH) == false)
                {
                    _logger.LogError("Could not find file at: {0}", FILE_SERVICE_PATH);
                    return false;
                }


                var startInfo = new ProcessStartInfo();
                startInfo.FileName = FILE_SERVICE_PATH;
                // CreateNoWindow has no effect when UseShellExecute is true; shell execute lets
                // the path be any file the shell can open.
                startInfo.CreateNoWindow = false;
                startInfo.UseShellExecute = true;
                _remoteProcess = Process.Start(startInfo);
                // The 100 ms pause catches a process that exits at once; an exit after that is not
                // detected here.
                Thread.Sleep(100);
                if (_remoteProcess.HasExited)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogExceptionAsDebug(ex);
            }
            // Reached only after an exception.
            return false;
        }
        
        /// <summary>
        /// Two limits share one counter. Connection failures retry every 100 ms (500 ms when the
        /// connection is refused) until the count passes 10. A reachable service that reports not
        /// running is polled every 300 ms until the count passes 200, about 60 s. A failure after
        /// more than 10 polls ends the wait.
        /// </summary>
        private bool WaitForService()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress endpointAddress = new EndpointAddress("net.tcp://127.0.0.1:8731/FileServiceFactory");

            var ok = false;
            var count = 0;
            while (!ok)
            {
                // Checked only after a caught exception; for example, after 50 not-running polls,
                // a single timeout makes the count 51, and this check returns false at once.
                if (count > 10)
                    return false;

                try
                {
                    while (!ok)
                    {
                        using (var fileServiceFactoryClient = new FileServiceFactoryClient(binding, endpointAddress))
                        {
                            // A new client is created per poll and disposed each time; disposing a
                            // faulted client throws a CommunicationException, which the catches
                            // below count like any other failure.
                            ok = fileServiceFactoryClient.ServiceRunning(_processId);
                        }
                        if (count > 200)
                            return false;

                        Thread.Sleep(300);
                        count++;
                    }
                }
                catch (EndpointNotFoundException)
                {
                    count++;
                    Thread.Sleep(100);
                }
                catch (CommunicationException)
                {
                    // EndpointNotFoundException derives from CommunicationException, so it is
                    // caught by the earlier clause. Exception types not listed in this loop leave
                    // WaitForService and end the whole setup attempt without a retry.
                    count++;
                    Thread.Sleep(100);
                }
                catch (TimeoutException)
                {
                    count++;
                    Thread.Sleep(100);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // Mono reports a service that is not listening yet this way, and a process
                    // started under Mono takes a few seconds to listen, so these retries wait
                    // longer.
                    count++;
                    Thread.Sleep(500);
                }
            }
            // Reached only when ServiceRunning returned true.
            return true;
        }
        #endregion
    }
}

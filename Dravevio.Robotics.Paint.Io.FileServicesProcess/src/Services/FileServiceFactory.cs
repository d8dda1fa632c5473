/*
 * Exposes the file service operations to remote clients by forwarding each call to the static
 * Controller.Current and returning its result unchanged. Every operation except
 * CheckConnectionStateOnIp wraps the forward in the same try/catch, which logs and converts
 * failures. Most operations also write an INFO log entry naming themselves before forwarding. Each
 * instance subscribes to the controller's StateChanged event on construction and unsubscribes in
 * Dispose, so the two must stay paired for every instance.
 */
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.ServiceModel;


namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Services
{
    /// <summary>
    /// WCF entry point for clients. Each operation logs the exception and rethrows it as a
    /// FaultException carrying only its message, so clients get a fault rather than an unhandled
    /// service exception.
    /// </summary>
    public class FileServiceFactory : IFileServiceFactory, IDisposable
    {
        /// <summary>
        /// Holds the controller that was current at construction, so Dispose unsubscribes from the
        /// same object it subscribed to even if Controller.Current later changes; the operations
        /// below do not use this field.
        /// </summary>
        private readonly Controller _controller;

        public FileServiceFactory()
        {
            // Subscribes to the shared controller on every construction. The handler is empty;
            // Dispose unsubscribes it from that controller when WCF releases the instance.
            _controller = Controller.Current;
            _controller.StateChanged += new EventHandler(Current_StateChanged);
        }

        public void Dispose()
        {
            // A freshly built delegate still removes the earlier subscription, because delegate
            // removal matches on target object and method, and both are this instance and
            // Current_StateChanged.
            _controller.StateChanged -= new EventHandler(Current_StateChanged);
        }

        public FileServiceState CheckConnectionStateOnIp(string ip, string userName, string password)
        {
            // Outside any try/catch, so an exception thrown here is neither logged by this class
            // nor converted to a FaultException.
            return Controller.Current.CheckConnectionStateOnIp(ip, userName, password);
        }

        /// <summary>
        /// Connects one client to several file stores in a single call, using ids from the stored
        /// layout.
        /// </summary>
        public void Connect(string processId, List<int> fileServiceIds)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "Connect");

            try
            {
                // The id list is forwarded as received; no check for null, empty or repeated ids
                // is made at this layer.
                Controller.Current.ConnectProcess(processId, fileServiceIds);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // Only the message text is sent to the client; the exception type and stack trace
                // stay in the local log, so clients can tell failures apart only by that text.
                throw new FaultException(ex.Message);
            }
        }

        public void ConnectFileService(string processId, int fileServiceId)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "ConnectFileService");

            try
            {
                Controller.Current.ConnectFileService(processId, fileServiceId);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the IP is not a known machine or its controller store is unknown.
        /// </summary>
        public Machine ConnectMachine(string processId, string ip)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), nameof(ConnectMachine));

            try
            {
                // A null result is returned to the client as is, not turned into a fault.
                return Controller.Current.ConnectMachine(processId, ip);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }
        


        public int CreateFileService(string processId, string ip, string userName, string password, string root)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "CreateFileService");

            try
            {
                // Returns the controller's int result directly to the caller.
                return Controller.Current.CreateFileService(processId, ip, userName, password, root);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public Machine CreateMachine(string processId, string ip, string machineName, string userName, string password, string root)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "CreateMachine");

            try
            {
                // Login details and root are passed along with the machine data in one call, so a
                // single client request supplies everything the controller needs.
                return Controller.Current.CreateMachine(processId, ip, machineName, userName, password, root);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public int FindFileService(string ip)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "FindFileService");

            try
            {
                return Controller.Current.FindFileService(ip);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Not logged on each call, unlike most operations here.
        /// </summary>
        public List<FileServiceStatus> GetFileServiceStatus()
        {
            try
            {
                return Controller.Current.GetFileServiceStatus();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public string GetIpOfAssociatedIps(string controllerIp, string userName, string password)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "GetIpOfAssociatedIps");

            try
            {
                // The controller IP and credentials are forwarded as given; this layer does not
                // check them.
                return Controller.Current.GetIpOfAssociatedIps(controllerIp,userName,password);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Not logged on each call, so the log does not fill with entries from this operation.
        /// </summary>
        public void KeepAlive(string processId)
        {
            try
            {
                Controller.Current.KeepAlive(processId);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public bool RemoveFileService(string processId, int fileServiceId)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "RemoveFileService");

            try
            {
                // A false result and a thrown exception reach the client differently: the first as
                // a normal return value, the second as a fault.
                return Controller.Current.RemoveFileService(processId, fileServiceId);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// True only while the controller is in State.Running, once the hosts are open. Any other
        /// state reports the service as not running.
        /// </summary>
        public bool ServiceRunning(string processId)
        {
            try
            {
                // Unlike the other operations, the log call sits inside the try, so a failure
                // while logging is also reported to the client as a fault.
                Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "ServiceRunning");

                // The state is read once per call, so it can change right after this check; a true
                // result only says the controller was Running at that moment.
                if (Controller.Current.State == State.Running)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateLoginInfo(int fileServiceId, string userName, string password)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "UpdateLoginInfo");

            try
            {
                // Forwarded with no check of the id here; whatever the controller does with an
                // unknown id decides the outcome.
                Controller.Current.UpdateLoginInfo(fileServiceId, userName, password);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateMachineName(string ip, string machineName)
        {
            Log.Msg(Log.Severity.INFO, nameof(FileServiceFactory), "UpdateMachineName");

            try
            {
                Controller.Current.UpdateMachineName(ip, machineName);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when invoked; it exists only so that the constructor and Dispose have a
        /// matching handler to add and remove.
        /// </summary>
        private void Current_StateChanged(object sender, EventArgs e)
        {
        }
    }
}

/*
 * Static entry points to the file service factory, reached through the client Controller.Current
 * holds, for finding services by ip and for creating, connecting, removing and querying them. Each
 * public method turns a FaultException into a FileServiceException carrying its message. It
 * answers any other CommunicationException by letting WaitReady start the controller's reconnect
 * and then calling itself again with the same arguments. Connect, Find and FindOrCreate return a
 * RemoteFileServices wrapping the service id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    /// <summary>
    /// Static methods for calling the file service factory
    /// </summary>
    public class RemoteFileServiceFactory
    {
        public static RemoteFileServices Connect(int fileServiceId)
        {
            // FaultException derives from CommunicationException, so its catch must stay first;
            // otherwise service faults would be retried as lost connections.
            try
            {
                // A negative id throws a plain Exception that neither catch handles, so it reaches
                // the caller unwrapped.
                if (fileServiceId < 0)
                {
                    throw new Exception("Could not find fileService");
                }
                GetFileServiceFactoryClient().ConnectFileService(Controller.Current.ProcessId, fileServiceId);
                return new RemoteFileServices(fileServiceId);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return Connect(fileServiceId);
            }
        }

        /// <summary>
        /// A negative lookup result means no service exists for the ip, so one is created with the
        /// credentials and root and wrapped directly; any other id goes through Connect.
        /// </summary>
        public static RemoteFileServices FindOrCreate(string ip, string userName, string password, string root)
        {
            try
            {
                int fileServiceId = GetFileServiceFactoryClient().FindFileService(ip);
                if (fileServiceId < 0)
                {
                    //Create fs
                    fileServiceId = GetFileServiceFactoryClient().CreateFileService(Controller.Current.ProcessId, ip, userName, password, root);
                    return new RemoteFileServices(fileServiceId);
                }
                else
                {
                    //fileService already exist - Connect
                    return Connect(fileServiceId);
                }
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                // The retry repeats the lookup as well as any create step.
                return FindOrCreate(ip, userName, password, root);
            }
        }

        /// <summary>
        /// Removes the service behind the handle's id for this process; the handle itself is not
        /// disposed here.
        /// </summary>
        public static void RemoveFileService(RemoteFileServices fs)
        {
            try
            {
                GetFileServiceFactoryClient().RemoveFileService(Controller.Current.ProcessId, fs.RemoteFileServiceId);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                RemoveFileService(fs);
            }
        }

        public static void UpdateLoginInfo(string ip, string userName, string password)
        {
            try
            {
                int fileServiceId = GetFileServiceFactoryClient().FindFileService(ip);
                if (fileServiceId < 0)
                {
                    // Thrown before any update call when no service exists for the ip.
                    throw new FileServiceException("Could not find fileService");
                }

                GetFileServiceFactoryClient().UpdateLoginInfo(fileServiceId, userName, password);
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                UpdateLoginInfo(ip, userName, password);
            }
        }

        public static bool Exist(string ip)
        {
            try
            {
                // Only ids above zero count, so a lookup returning zero gives false here, while
                // FindOrCreate would connect to that id.
                return GetFileServiceFactoryClient().FindFileService(ip) > 0;
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return Exist(ip);
            }
        }

        public static RemoteFileServices Find(string ip)
        {
            try
            {
                var fileServiceId = GetFileServiceFactoryClient().FindFileService(ip);
                // Same above-zero rule as Exist; any other result throws a FileServiceException
                // whose message shows the ip.
                if (fileServiceId > 0)
                {
                    return Connect(fileServiceId);
                }
                throw new FileServiceException(String.Format("No FileService exist with id:{0}", ip));
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return Find(ip);
            }
        }

        /// <summary>
        /// Returns the status for all known fileservices.
        /// </summary>
        /// <returns>List with FileServiceStatus</returns>
        public static IEnumerable<FileServiceStatus> GetFileServiceStatus()
        {
            try
            {
                // The remote call runs inside the try, but Select is deferred: each
                // FileServiceStatus is built only when the caller enumerates, outside these catch
                // blocks.
                return GetFileServiceFactoryClient().GetFileServiceStatus().Select(x => new FileServiceStatus(x));
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return GetFileServiceStatus();
            }
        }

        public static RemoteFileServiceState CheckConnectionStateOnIp(string ip, string userName, string password)
        {
            // Null, empty or whitespace credentials are refused before any remote call.
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                throw new FileServiceException("username and password can not be null or empty");
            }
            try
            {
                var state = GetFileServiceFactoryClient().CheckConnectionStateOnIp(ip, userName, password);
                RemoteFileServiceState ipState;
                // Matched by name, so the alias members of RemoteFileServiceState map service
                // names such as Ready or NotConnected onto Online or Offline; a name with no match
                // leaves ipState at its default, Unkown.
                Enum.TryParse(state.ToString(), out ipState);
                return ipState;
            }
            catch (FaultException x)
            {
                throw new FileServiceException(x.Message);
            }
            catch (CommunicationException x)
            {
                WaitReady(x);
                return CheckConnectionStateOnIp(ip, userName, password);
            }
        }


        private static FileServiceFactoryClient GetFileServiceFactoryClient()
        {
            // Fetched anew on each call, so a retry after WaitReady uses whatever client the
            // controller holds by then.
            return Controller.Current.GetFileServiceFactoryClient();
        }

        private static void WaitReady(CommunicationException ex)
        {
            // Callers retry only after this returns.
            Controller.Current.SetErrorStateAndReconnect(ex);
        }
    }
}

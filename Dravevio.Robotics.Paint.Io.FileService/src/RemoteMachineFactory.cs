namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System;
    using System.ServiceModel;
    /// <summary>
    /// This factory will help you create a machine to a controller
    /// </summary>
    public class RemoteMachineFactory
    {
        /// <summary>
        /// Creates or connects to a machine on the given ip
        /// </summary>
        /// <param name="ip">MCIP of machine</param>
        /// <param name="machineName">Friendly name for this machine on the Host</param>
        /// <param name="userName">Default username for MC</param>
        /// <param name="password">Default password for MC</param>
        /// <param name="root">Default root directory for this machine. Eg. "" for all files "/hd0a/paintstudio/work/patterns/user shapes" for only user shapes</param>
        /// <returns>The found or created/connected file service</returns>
        public static RemoteMachine Create(string ip, string machineName, string userName, string password, string root = "")
        {
            try
            {
                // A found machine is reused; CreateMachine is called only when Connect returns
                // null.
                RemoteMachine remoteMachine = Connect(ip);

                // if null we didn't find one to connect to
                if (remoteMachine == null)
                {
                    remoteMachine = new RemoteMachine(Controller.Current.GetFileServiceFactoryClient().CreateMachine(Controller.Current.ProcessId, ip, machineName, userName, password, root));
                }

                if (remoteMachine != null)
                {
                    // Runs after every successful connect or create, so the server always holds
                    // the latest credentials.
                    UpdateLoginInfo(ip, userName, password);
                }

                return remoteMachine;
            }
			catch (FaultException faultException)
			{
				// Service faults are rethrown as FileServiceException and are not retried.
				throw new FileServiceException(faultException.Message);
			}
            catch (CommunicationException exception)
            {
                // Communication failures reconnect and then retry by recursion with no retry
                // limit, so a server that never returns keeps this call retrying.
                WaitReady(exception);

                return Create(ip, machineName, userName, password, root);
            }
        }

        /// <summary>
        /// Connects to a machine if it exist. No changehandlers will be created for the MC file service
        /// </summary>
        /// <param name="ip">MCIP of machine</param>
        /// <returns></returns>
        public static RemoteMachine Connect(string ip)
        {
            try
            {
                var machine = Controller.Current.GetFileServiceFactoryClient().ConnectMachine(Controller.Current.ProcessId, ip);
                if (machine != null)
                {
                    return new RemoteMachine(machine);
                }
                else
                {
                    return null;
                }
			}
			catch (FaultException faultException)
			{
                // Faults whose message begins "ConfigurationException" get their own exception
                // type so callers can tell them apart.
                if(faultException.Message.StartsWith("ConfigurationException"))
                {
                    throw new FileServiceConfigurationException(faultException.Message);
                }
                else
                {
				    throw new FileServiceException(faultException.Message);
                }
			}
            catch (CommunicationException exception)
            {
                WaitReady(exception);

                return Connect(ip);
            }
        }

        /// <summary>
        /// Calls the Host and updates the login info on a fileservice
        /// The controller the fileservice is created on
        /// If we are dealing with a mapped drive, the host will reconnect to it
        /// Previously this method was only used for ips, this creates a problem where you have to connect to ips first, then update the loginfo
        /// new rule is that whenever you are connecting, it calls the "connect" or the "create" which also create the fileservice on the remote 
        /// computer, and after that you can call the updateLoginInfo method
        /// </summary>
        /// <param name="ip">MCIP of machine</param>
        /// <param name="userName">Username on controller</param>
        /// <param name="password">Password on controller</param>
        public static void UpdateLoginInfo(string ip, string userName, string password)
        {
			try
			{
				var id = Controller.Current.GetFileServiceFactoryClient().FindFileService(ip);
				// FindFileService reports no match with a negative id, which is turned into an
				// exception here.
				if (id < 0)
				{
					// we don't have an occurence of the fileservice right now
					throw new FileServiceException("Could not find fileService");
				}
				Controller.Current.GetFileServiceFactoryClient().UpdateLoginInfo(id, userName, password);
			}
			catch (FaultException faultException)
			{
				// fault that is sent from fileservice  
				throw new FileServiceException(faultException.Message);
			}
            catch (CommunicationException exception)
            {
                WaitReady(exception);

                UpdateLoginInfo(ip, userName, password);
            }
        }

        /// <summary>
        /// Check if exist
        /// </summary>
        /// <param name="ip">MCIP of machine</param>
        /// <returns></returns>
        public static bool Exist(string ip)
        {
            // Connect registers this process with the machine on the server as a side effect of
            // the check.
            return Connect(ip) != null;
        }

		/// <summary>
        ///  method that tries connecting to the MC controller and checking associated ips to find IPS
        /// </summary>
        /// <param name="controllerIp"> mc ip</param>
        /// <param name="userName">username for MC</param>
        /// <param name="password">password for MC</param>
        /// <returns></returns>
        public static string GetIpOfAssociatedIps(string controllerIp, string userName, string password)
        {
			try
			{
				return Controller.Current.GetFileServiceFactoryClient().GetIpOfAssociatedIps(controllerIp, userName, password);
			}
			catch (FaultException faultException)
			{
				// fault that is sent from fileservice  
				throw new FileServiceException(faultException.Message);
			}
			catch (CommunicationException exception)
            {
                WaitReady(exception);

                return GetIpOfAssociatedIps(controllerIp, userName, password);
            }
        }

        /// <summary>
        /// Each retry path in this class first goes through here, so the reconnect happens before
        /// the call is repeated.
        /// </summary>
        private static void WaitReady(CommunicationException ex)
        {
            Controller.Current.SetErrorStateAndReconnect(ex);
        }
    }
}

namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// FileServiceFactoryClient
    /// </summary>
    internal class FileServiceFactoryClient : ClientBase<IFileServiceFactory>, IFileServiceFactory
    {
        /// <summary>
        /// All calls share this lock, so only one request is in flight on the channel at a time; a
        /// slow call blocks every other caller of this client.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// default constructor
        /// </summary>
        public FileServiceFactoryClient() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="endpointConfigurationName">endpoint name</param>
        /// <param name="remoteAddress">endpoint address</param>
        public FileServiceFactoryClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="binding">binding name</param>
        /// <param name="remoteAddress">address name</param>
        public FileServiceFactoryClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress) { }

        /// <summary>
        /// The client will call this to a fileservice, the processEndpoint will determine if it has been to long since
        /// the client called back last time and then everything held for that client will be removed i.e. the fileservice
        /// that it creates
        /// </summary>
        /// <param name="processId">ID of client</param>
        public void KeepAlive(string processId)
        {
            lock (_lockObject)
            {
                // The server uses these calls to decide whether this client is still alive; if
                // they stop, it removes what it holds for this processId.
                Channel.KeepAlive(processId);
            }
        }

        /// <summary>
        /// Retrieve if the service is running or not
        /// </summary>
        /// <param name="processId">ID of client</param>
        public bool ServiceRunning(string processId)
        {
            lock (_lockObject)
            {
                return Channel.ServiceRunning(processId);
            }
        }

        /// <summary>
        /// Creates a machine if one not exist
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="ip">IP of MCIP for this machine</param>
        /// <param name="machineName">Name of machine</param>
        /// <param name="userName">Default username to use</param>
        /// <param name="password">Default password to use</param>
        /// <param name="root">Default root directory for this machine</param>
        /// <returns>Machine</returns>
        public Machine CreateMachine(string processId, string ip, string machineName, string userName = "dravevio", string password = "dravevio", string root = "")
        {
            lock (_lockObject)
            {
                // The default credentials and empty root are applied only when the caller omits
                // them.
                return Channel.CreateMachine(processId, ip, machineName, userName, password, root);
            }
        }

        /// <summary>
        /// Tries to connect to a machine if it exists.
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="ip">IP of MCIP for this machine</param>
        /// <returns>Machine if found. Null otherwise</returns>
        public Machine ConnectMachine(string processId, string ip)
        {
            lock (_lockObject)
            {
                // A null result means no machine exists for this ip; it is not an error.
                return Channel.ConnectMachine(processId, ip);
            }
        }

        /// <summary>
        /// Updates the name of a machine
        /// </summary>
        /// <param name="ip">MCIP of the machine to update</param>
        /// <param name="machineName">The new name</param>
        public void UpdateMachineName(string ip, string machineName)
        {
            lock (_lockObject)
            {
                Channel.UpdateMachineName(ip, machineName);
            }
        }

        /// <summary>
        /// Create a file service on its own
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="ip">IP to machine</param>
        /// <param name="userName">Username to controller</param>
        /// <param name="password">Password to controller</param>
        /// <param name="root">Default root directory on controller that this fileservice uses</param>
        /// <returns>ID of the file service</returns>
        public int CreateFileService(string processId, string ip, string userName = "dravevio", string password = "dravevio", string root = "")
        {
            lock (_lockObject)
            {
                // Same defaults as CreateMachine: an omitted user or password falls back to the
                // defaults, and an omitted root is empty.
                return Channel.CreateFileService(processId, ip, userName, password, root);
            }
        }

        /// <summary>
        /// Connects a client to a fileservice
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="fileServiceId">ID of file service</param>
        public void ConnectFileService(string processId, int fileServiceId)
        {
            lock (_lockObject)
            {
                Channel.ConnectFileService(processId, fileServiceId);
            }
        }

        /// <summary>
        /// If no other clients are using this file service it will be removed
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="fileServiceId">ID of file service</param>
        /// <returns>True if this client was using this fileservice</returns>
        public bool RemoveFileService(string processId, int fileServiceId)
        {
            lock (_lockObject)
            {
                // Returns false when this processId was not using the service.
                return Channel.RemoveFileService(processId, fileServiceId);
            }
        }



        /// <summary>
        /// Updates the login info of a fileservice
        /// </summary>
        public void UpdateLoginInfo(int fileServiceId, string userName, string password)
        {
            lock (_lockObject)
            {
                Channel.UpdateLoginInfo(fileServiceId, userName, password);
            }
        }

        /// <summary>
        /// method that tries connecting to the MC controller and checking associated ips to find IPS
        /// </summary>
        /// <param name="controllerIp">MC ip</param>
        /// <param name="userName">username on controller</param>
        /// <param name="password">password on controller</param>
        /// <returns>associated ip to controller handled by this fileservice</returns>
        public string GetIpOfAssociatedIps(string controllerIp, string userName, string password)
        {
            lock (_lockObject)
            {
                return Channel.GetIpOfAssociatedIps(controllerIp, userName, password);
            }
        }

        /// <summary>
        /// Returns the fileservice ID for a ip
        /// </summary>
        /// <param name="ip">The IP to look for</param>
        /// <returns>If found, the ID otherwise -1</returns>
        public int FindFileService(string ip)
        {
            lock (_lockObject)
            {
                // Callers test for a negative result to detect that no service exists for the ip.
                return Channel.FindFileService(ip);
            }
        }

        /// <summary>
        /// Connect to a list of fileservices
        /// </summary>
        /// <param name="processId">ID of client</param>
        /// <param name="fileServiceIds">IDs of fileservices</param>
        public void Connect(string processId, List<int> fileServiceIds)
        {
            lock (_lockObject)
            {
                Channel.Connect(processId, fileServiceIds);
            }
        }

        /// <summary>
        /// Retrieves a list of status information for all fileservices
        /// </summary>
        /// <returns></returns>
        public List<FileServiceShared.FileServiceStatus> GetFileServiceStatus()
        {
            lock (_lockObject)
            {
                return Channel.GetFileServiceStatus();
            }
        }

        /// <summary>
        /// Checks connection state for an IP
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public FileServiceState CheckConnectionStateOnIp(string ip, string userName, string password)
        {
            lock (_lockObject)
            {
                return Channel.CheckConnectionStateOnIp(ip, userName, password);
            }
        }
    }
}

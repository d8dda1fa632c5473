namespace Dravevio.Robotics.Paint.Io.FileService
{
    using FileServiceShared;
    using System.ServiceModel;

    /// <summary>
    /// DistributionServiceServiceClient
    /// </summary>
    internal class DistributionServiceServiceClient : ClientBase<IDistributionServiceService>, IDistributionServiceService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tcpBindingDS">Tcp Binding</param>
        /// <param name="tcpEndpointDS">Tcp Endpoint</param>
        public DistributionServiceServiceClient(NetTcpBinding tcpBindingDS, EndpointAddress tcpEndpointDS) 
            : base(tcpBindingDS, tcpEndpointDS) {}

        /// <summary>
        /// Create a distribution set from given path.
        /// </summary>
        /// <param name="machineId"></param>
        /// <param name="specialFolderName">The name of the specialFolders path that the filePath apply to.</param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public FileServiceShared.DistributionSet GetDistributionSet(string machineId, string specialFolderName, string filePath)
        {
            // Unlike the factory client, calls here take no lock, so concurrent callers share the
            // channel directly.
            return Channel.GetDistributionSet(machineId, specialFolderName, filePath);
        }
    }
}

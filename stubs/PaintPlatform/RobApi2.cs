// Stand-in for DRAVEVIO.Robotics.RobApi2, the robot controller API. No controller is reached: only
// the controller that this machine simulates answers, the one named by the appSettings key
// RobApi2.SimulatedController, and it reports the IPS address in RobApi2.SimulatedIps. Any other
// address fails as an unreachable controller would. The RAPID execution state is not simulated: it
// always reads "stopped".
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobApi2
{
    public class RobApi2Connection : IDisposable
    {
        public RobApi2Connection(string ip, string userName, string password)
        {
            string simulated = ConfigurationManager.AppSettings["RobApi2.SimulatedController"];
            if (string.IsNullOrEmpty(simulated) || simulated != ip)
                throw new IOException("No robot controller answers at " + ip);
            Rapid = new RapidDomain();
            Paint = new PaintDomain { IpsIpAddress = new IpsAddress(ConfigurationManager.AppSettings["RobApi2.SimulatedIps"]) };
        }

        public RapidDomain Rapid { get; }
        public PaintDomain Paint { get; }

        public void Dispose()
        {
        }
    }

    public class RapidDomain
    {
        public string ExecutionState
        {
            get { return "stopped"; }
        }
    }

    public class PaintDomain
    {
        public IpsAddress IpsIpAddress { get; set; }
    }

    public class IpsAddress
    {
        readonly string _address;

        public IpsAddress(string address)
        {
            _address = address;
        }

        public Task<IPAddress> GetIPAddressAsync()
        {
            return Task.Run(() => IPAddress.Parse(_address));
        }
    }
}

/*
 * Hosts three WCF services over net.tcp on the loopback address, a factory, a file service and a
 * distribution service, each on its own port. StartService blocks its thread until Stop signals
 * the reset event. The Controller's state moves from Starting to Running to Stopping across that
 * call. Stop releases the wait and then disposes the controller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Services;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IO.FileSystem;
using DRAVEVIO.Robotics.Paint.IO.FileSystem.Cache;
using System.Diagnostics;
using System.Threading;


namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
  public class ServiceHoster
  {
    private bool _started;
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes. It is applied only to the file service binding; the
    /// other two keep NetTcpBinding's default receive limit.
    /// </summary>
    private readonly int MaxTransferSize = 10 * 1024 * 1024;
    /// <summary>
    /// Created unsignaled, so WaitOne blocks until Stop. Because the event is auto-reset, a Stop
    /// that comes before the wait still releases it once.
    /// </summary>
    private AutoResetEvent _running = new AutoResetEvent(false);

    public ServiceHoster()
    {
    }
    public void Stop()
    {
      _running.Set();
      Controller.Current.Dispose();
    }

    /// <summary>
    /// Starts the service.
    /// </summary>
    public void StartService()
    {
      // _started is never cleared, so an instance hosts only once.
      if (_started)
        return;
      _started=true;

      Controller.Current.SetState(State.Starting);

      Uri baseAddress = new Uri("net.tcp://127.0.0.1:8731/");

      using (ServiceHost factoryHost = new ServiceHost(typeof(FileServiceFactory), baseAddress),
                          fileServiceHost = new ServiceHost(typeof(FileServiceService), new Uri("net.tcp://127.0.0.1:8732/")),
                          distributionHost = new ServiceHost(typeof(DistributionServiceService), new Uri("net.tcp://127.0.0.1:8733/")))
      {
        try
        {
          ServiceDebugBehavior sdb = factoryHost.Description.Behaviors.Find<ServiceDebugBehavior>();
          // Exception details are returned to clients in faults.
          sdb.IncludeExceptionDetailInFaults = true;

          NetTcpBinding tcpb = new NetTcpBinding();
          tcpb.SendTimeout = new TimeSpan(0, 0, 30);
          tcpb.Security.Mode = SecurityMode.None;

          factoryHost.AddServiceEndpoint(typeof(IFileServiceFactory), tcpb, "FileServiceFactory");


          ServiceDebugBehavior sdb2 = fileServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
          sdb2.IncludeExceptionDetailInFaults = true;

          NetTcpBinding tcpb2 = new NetTcpBinding();
          tcpb2.SendTimeout = new TimeSpan(0, 0, 30);
          tcpb2.Security.Mode = SecurityMode.None;
          tcpb2.MaxReceivedMessageSize = this.MaxTransferSize;

          fileServiceHost.AddServiceEndpoint(typeof(IFileServiceService), tcpb2, "FileService");

          ServiceDebugBehavior sdb3 = distributionHost.Description.Behaviors.Find<ServiceDebugBehavior>();
          sdb3.IncludeExceptionDetailInFaults = true;

          NetTcpBinding tcpb3 = new NetTcpBinding();
          tcpb3.SendTimeout = new TimeSpan(0, 0, 30);
          tcpb3.Security.Mode = SecurityMode.None;

          distributionHost.AddServiceEndpoint(typeof(IDistributionServiceService), tcpb3, "DistributionService");
          
          // The hosts are opened in order. A CommunicationException from any Open goes to the
          // catch below, which aborts all three.
          factoryHost.Open();
          fileServiceHost.Open();
          distributionHost.Open();

          
          Controller.Current.SetState(State.Running);

          Log.Msg(Log.Severity.INFO, "Program:main", "Host started @ " + DateTime.Now.ToString());
          // Blocks here while the services run.
          _running.WaitOne();
          Log.Msg(Log.Severity.INFO, "Program:main", "Host Stopped @ " + DateTime.Now.ToString());
          Controller.Current.SetState(State.Stopping); 

          // Times each Close separately so slow shutdowns show up in the log.
          Stopwatch sw = new Stopwatch();
          sw.Start();
          factoryHost.Close();
          Log.Msg(Log.Severity.INFO, "Program:main", "time to close host {0}ms", sw.ElapsedMilliseconds);
          sw.Restart();
          fileServiceHost.Close();
          Log.Msg(Log.Severity.INFO, "Program:main", "time to close host2 {0}ms", sw.ElapsedMilliseconds);
          sw.Restart();
          distributionHost.Close();
          Log.Msg(Log.Severity.INFO, "Program:main", "time to close host3 {0}ms", sw.ElapsedMilliseconds);
          Log.Msg(Log.Severity.INFO, "Program:main", "Host Stopped @ " + DateTime.Now.ToString());
        }
        catch (CommunicationException ex)
        {
          Log.Exception(ex);
          // Abort tears the hosts down at once instead of closing them gracefully. The Controller
          // is then left without the Stopping state. Other exception types are not caught here,
          // though the using block still disposes the hosts.
          factoryHost.Abort();
          fileServiceHost.Abort();
          distributionHost.Abort();
        }
      }
    }
  }
}

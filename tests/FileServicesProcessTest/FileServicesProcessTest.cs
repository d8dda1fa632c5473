/*
 * Tests FileServicesProcess.exe from the test output folder, both started directly and started by
 * the client library. The first test polls the process's net.tcp FileServiceFactory endpoint until
 * it answers. It then checks that a keep-alive for an unknown client faults and that ports 8732
 * and 8733 accept connections. It expects the process to exit on its own with code 0 and to leave
 * a fresh log file. The second test points Settings at the exe so the client starts the process,
 * reads that Process out of the library by reflection, kills it, and waits for the client to start
 * a replacement.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Dravevio.Robotics.Paint.Io.FileService;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FileServicesProcessTest
{
    /// <summary>
    /// Runs the built FileServicesProcess.exe on its own, with the settings it ships with.
    /// </summary>
    [TestClass]
    public class FileServicesProcessTest
    {
        /// <summary>
        /// Resolved against the test's base directory, so the exe must be copied next to the test
        /// assembly; the second test also hands this path to the client through Settings.
        /// </summary>
        static readonly string ProcessPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileServicesProcess.exe");

        /// <summary>
        /// True only when a TCP connect to loopback on the port succeeds; the using closes the
        /// connection at once, and any SocketException, such as a refused connection, counts as not
        /// listening.
        /// </summary>
        static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [TestMethod]
        public void Process_OpensItsServicesLogsAndEndsWithoutClients()
        {
            // One second before now, so a log file written right as the process starts still
            // passes the LastWriteTime >= started check at the end.
            DateTime started = DateTime.Now.AddSeconds(-1);
            // RedirectStandardOutput needs UseShellExecute false; the output is drained
            // asynchronously from the next line on, so the child never blocks writing to a full
            // pipe.
            using (Process process = Process.Start(new ProcessStartInfo(ProcessPath) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.BeginOutputReadLine();
                // One factory serves the polling and the keep-alive check below; it is aborted
                // before waiting for the exit, so the test holds no connection.
                var factory = new ChannelFactory<IFileServiceFactory>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8731/FileServiceFactory");
                // Polls for up to 20 s; an attempt that throws, typically because the endpoint is
                // not up yet, sleeps 200 ms before the next try.
                Assert.IsTrue(SpinWait.SpinUntil(() =>
                {
                    try
                    {
                        // A fresh channel is made on each attempt, because a WCF channel that has
                        // faulted cannot be reused.
                        return factory.CreateChannel().ServiceRunning("test");
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(200);
                        return false;
                    }
                }, 20000));
                // A keep-alive from a client the process does not hold is refused by name.
                try
                {
                    factory.CreateChannel().KeepAlive("test");
                    Assert.Fail("KeepAlive of an unknown client passed");
                }
                catch (FaultException e)
                {
                    Assert.AreEqual("processId test is not connected", e.Message);
                }
                // Abort drops the factory without a closing handshake, leaving the process with no
                // client.
                factory.Abort();
                Assert.IsTrue(Listening(8732) && Listening(8733));

                // With no client left, the process is expected to end by itself within 30 s; exit
                // code 0 is asserted separately, so a crash is reported apart from a hang.
                Assert.IsTrue(process.WaitForExit(30000), "the process did not end by itself");
                Assert.AreEqual(0, process.ExitCode);
            }
            // Only logs written since started count, so files left by earlier runs cannot satisfy
            // the check; GetFiles throws if the folder does not exist.
            Assert.IsTrue(new DirectoryInfo("/tmp/FileServicesProcess/log").GetFiles("fileService*.log").Any(f => f.LastWriteTime >= started));
        }

        /// <summary>
        /// Reaches into the library's Controller singleton by type name and the private field
        /// _remoteProcess; if either is renamed, this fails at run time with a null reference.
        /// </summary>
        static Process ClientsProcess()
        {
            Type controller = typeof(RemoteFileServiceFactory).Assembly.GetType("Dravevio.Robotics.Paint.Io.FileService.Controller");
            object current = controller.GetProperty("Current").GetValue(null);
            return (Process)controller.GetField("_remoteProcess", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(current);
        }

        [TestMethod]
        public void Client_StartsTheProcess_AndStartsItAgainWhenKilled()
        {
            // With a path set, the client library starts the process itself when it needs the
            // service.
            Settings.FileServicePath = ProcessPath;
            // ToList forces the enumeration, so the status query actually runs and the client
            // starts and connects to the process.
            RemoteFileServiceFactory.GetFileServiceStatus().ToList();
            Process first = ClientsProcess();
            // The id is saved before the kill because the replacement is recognised by having a
            // different id.
            int firstId = first.Id;
            Assert.IsFalse(first.HasExited);
            first.Kill();

            // The client's keep-alive finds the process gone and starts another one; while it does,
            // the old Process object is closed.
            Assert.IsTrue(SpinWait.SpinUntil(() =>
            {
                try
                {
                    // Reading Id on a Process that is closed or not yet started throws
                    // InvalidOperationException, which counts here as not restarted yet.
                    return ClientsProcess().Id != firstId;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, 30000));
            // A second status query shows the new process actually answers, not only that it was
            // started.
            RemoteFileServiceFactory.GetFileServiceStatus().ToList();
            Assert.IsFalse(ClientsProcess().HasExited);

            // No further restart once the test ends, so the ports are free for the next run.
            Settings.FileServicePath = null;
            // Killed only after the path is cleared, so the client's keep-alive does not start yet
            // another process.
            ClientsProcess().Kill();
        }
    }
}

/*
 * Tests RemoteFileServices and its factories against the FTP server held by FtpServerHelper. One
 * RemoteFileServices for the helper's local IP is created per class and shared by every test.
 * Tests prepare files directly in the server's local folder through the helper, then observe the
 * result through the remote service: change events, listings, existence checks and connection
 * states. Two tests start extra ftpdmin.exe servers on other loopback addresses to act as further
 * controllers, serving a folder from the same tree, and kill them in finally. Each test removes
 * its own folder in finally, so a failed assertion does not leave files behind for the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Dravevio.Robotics.Paint.Io.FileService;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FileServicesTest
{
    /// <summary>
    /// Change events, connection states, machines with an IPS and the rest of RemoteFileServices,
    /// against the test FTP server. Each test works in a folder of its own.
    /// </summary>
    [TestClass]
    public class RemoteFileServicesTest
    {
        /// <summary>
        /// Passed to every factory call; a blank user name makes the state check throw instead of
        /// returning a state.
        /// </summary>
        const string User = "Default User";
        const string Password = "robotics";
        static FtpServerHelper _ftpServerHelper;
        /// <summary>
        /// Shared by all tests and set only in ClassInit, so every test depends on that having run
        /// first.
        /// </summary>
        static RemoteFileServices _remoteFs;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Reuses the helper kept by FileServicesTest instead of starting a server here.
            _ftpServerHelper = FileServicesTest.FtpServerHelper;
            _remoteFs = RemoteFileServiceFactory.FindOrCreate(_ftpServerHelper.LocalIp, User, Password, "");
        }

        /// <summary>
        /// Skips events for other file names; the 20 s limit applies to each TryTake, so unrelated
        /// events restart the wait. The collection is never completed, so a take fails only by
        /// timing out, which is turned into a test failure.
        /// </summary>
        static ChangedEventArgs Next(BlockingCollection<ChangedEventArgs> events, string fileName)
        {
            ChangedEventArgs change;
            while (events.TryTake(out change, 20000))
            {
                if (change.FileName == fileName)
                    return change;
            }
            throw new AssertFailedException("No change event for " + fileName);
        }

        [TestMethod]
        public void FileChanged_ReportsCreatedChangedAndDeletedFiles_UntilUnsubscribed()
        {
            _ftpServerHelper.CreateDirectoryLocal("Watched");
            _remoteFs.GetDir("Watched");
            var events = new BlockingCollection<ChangedEventArgs>();
            int cacheUpdates = 0;
            // Both handlers are held in variables, because only the same delegate instances can be
            // removed again; a new lambda would not match.
            EventHandler<ChangedEventArgs> onChange = (sender, e) => events.Add(e);
            // Interlocked is used because the count is written by the event handler and read by
            // the SpinUntil below.
            EventHandler<CacheUpdatedEventArgs> onCacheUpdate = (sender, e) => Interlocked.Increment(ref cacheUpdates);
            _remoteFs.FileChanged += onChange;
            _remoteFs.CacheUpdated += onCacheUpdate;
            try
            {
                _ftpServerHelper.CreateFileLocal("Watched/a.txt", "first");
                ChangedEventArgs change = Next(events, "a.txt");
                Assert.AreEqual(FileChangedType.Created, change.FileChangeType);
                // GetFileContent yields a stream that carries the file's content as of the change.
                Assert.AreEqual("first", new StreamReader(change.GetFileContent()).ReadToEnd());

                // Rewriting an existing file with longer content must be reported as Changed, not
                // as Created.
                _ftpServerHelper.CreateFileLocal("Watched/a.txt", "second and longer");
                change = Next(events, "a.txt");
                Assert.AreEqual(FileChangedType.Changed, change.FileChangeType);
                Assert.AreEqual("second and longer", new StreamReader(change.GetFileContent()).ReadToEnd());

                _ftpServerHelper.DeleteFileLocal("Watched/a.txt");
                Assert.AreEqual(FileChangedType.Deleted, Next(events, "a.txt").FileChangeType);

                // Unsubscribing FileChanged stops its events and leaves CacheUpdated on.
                _remoteFs.FileChanged -= onChange;
                // Snapshot taken before b.txt is created, so only a cache update caused by it
                // passes the wait.
                int before = cacheUpdates;
                _ftpServerHelper.CreateFileLocal("Watched/b.txt", "b");
                Assert.IsTrue(SpinWait.SpinUntil(() => cacheUpdates > before, 20000), "CacheUpdated stopped");
                // Half a second more after the cache update gives any late FileChanged event time
                // to arrive before asserting that none came.
                Thread.Sleep(500);
                Assert.IsFalse(events.Any(e => e.FileName == "b.txt"));
            }
            finally
            {
                // Removed again in finally, so a failed assertion does not leave handlers on the
                // shared service for later tests.
                _remoteFs.FileChanged -= onChange;
                _remoteFs.CacheUpdated -= onCacheUpdate;
                _ftpServerHelper.DeleteDirectoryLocal("Watched");
            }
        }

        [TestMethod]
        public void ConnectionState_ReachesTheClientStateOfTheSameMeaning()
        {
            Assert.AreEqual(RemoteFileServiceState.Online, RemoteFileServiceFactory.CheckConnectionStateOnIp(_ftpServerHelper.LocalIp, User, Password));
            Assert.AreEqual(RemoteFileServiceState.Offline, RemoteFileServiceFactory.CheckConnectionStateOnIp("127.0.0.3", User, Password));
            Assert.AreEqual(RemoteFileServiceState.Online, _remoteFs.State);
            // The status list names each service by its IP, and that entry must agree with the
            // service's own State.
            Assert.AreEqual(RemoteFileServiceState.Online, RemoteFileServiceFactory.GetFileServiceStatus().First(x => x.Name == _ftpServerHelper.LocalIp).State);
            // A blank user is a login error, reported by an exception rather than as an Offline
            // state.
            Assert.ThrowsException<FileServiceException>(() => RemoteFileServiceFactory.CheckConnectionStateOnIp(_ftpServerHelper.LocalIp, " ", Password));
        }

        [TestMethod]
        public void Create_ControllerAnsweringTheControllerApi_GetsAnIpsFileService()
        {
            Assert.AreEqual("127.0.0.9", RemoteMachineFactory.GetIpOfAssociatedIps("127.0.0.8", User, Password));
            RemoteMachine machine = RemoteMachineFactory.Create("127.0.0.8", "Rw6", User, Password);
            Assert.AreEqual("IPS", machine.FileServiceIps.CommunicationType);
        }

        [TestMethod]
        public void Create_ControllerWithIpsInItsFiles_GetsAnFtpIpsService_AndUpdatesReachTheLayout()
        {
            _ftpServerHelper.CreateDirectoryLocal("hd0a");
            Directory.CreateDirectory(_ftpServerHelper.LocalFullPath("hd0a/SYS1/internal"));
            _ftpServerHelper.CreateFileLocal("hd0a/system.dir", "SYS1\r\n");
            _ftpServerHelper.CreateFileLocal("hd0a/SYS1/internal/pibip.txt", "127.0.0.6\r\n");
            // A second controller, served from the same folder.
            string ftpdmin = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Resources", "ftpdmin.exe");
            Process controller = Process.Start(new ProcessStartInfo(ftpdmin, "-ha 127.0.0.7 \"" + _ftpServerHelper.LocalFullPath("") + "\"") { UseShellExecute = false });
            try
            {
                // A fixed one-second wait for ftpdmin to start listening; nothing checks that it
                // is ready.
                Thread.Sleep(1000);
                Assert.AreEqual("127.0.0.6", RemoteMachineFactory.GetIpOfAssociatedIps("127.0.0.7", User, Password));
                RemoteMachine machine = RemoteMachineFactory.Create("127.0.0.7", "Machine7", User, Password);
                Assert.AreEqual("FTP", machine.FileServiceIps.CommunicationType);

                machine.UpdateName("Renamed");
                machine.UpdateLoginInfo("Other User", "secret");
                // Both updates are expected to be saved to the plant layout file next to the test
                // assembly, which is read back here.
                XElement layout = XElement.Load(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "PlantStructureTest", "PlantStructureSetup.xml"));
                Assert.AreEqual("Renamed", layout.Elements("MachineInfos").Single(m => (string)m.Attribute("Ip") == "127.0.0.7").Attribute("Name").Value);
                Func<string, string> user = ip => layout.Elements("FileServiceInfos").Single(f => (string)f.Attribute("Ip") == ip).Attribute("UserName").Value;
                Assert.AreEqual("Other User", user("127.0.0.7"));
                // Only the controller's entry takes the new login; the IPS entry keeps its user
                // name ipsuser.
                Assert.AreEqual("ipsuser", user("127.0.0.6"));
            }
            finally
            {
                // Killed in finally so the extra server does not outlive the test.
                controller.Kill();
                _ftpServerHelper.DeleteDirectoryLocal("hd0a");
            }
        }

        [TestMethod]
        public void Create_ControllerWithoutIps_ListsItsOwnIndexFiles()
        {
            _ftpServerHelper.CreateDirectoryLocal("NoIps");
            Directory.CreateDirectory(_ftpServerHelper.LocalFullPath("NoIps/mcdata"));
            _ftpServerHelper.CreateFileLocal("NoIps/mcdata/cbsaddr.ndx", "index");
            string ftpdmin = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Resources", "ftpdmin.exe");
            // Rooted at NoIps, so mcdata appears at the root of this controller.
            Process controller = Process.Start(new ProcessStartInfo(ftpdmin, "-ha 127.0.0.12 \"" + _ftpServerHelper.LocalFullPath("NoIps") + "\"") { UseShellExecute = false });
            try
            {
                Thread.Sleep(1000);
                RemoteMachine machine = RemoteMachineFactory.Create("127.0.0.12", "Machine12", User, Password);
                // Without IPS files the machine gets no IPS file service, and the value is null.
                Assert.IsNull(machine.FileServiceIps);
                // IndexFiles resolves to the mcdata folder, and the listing holds only
                // cbsaddr.ndx.
                CollectionAssert.AreEqual(new[] { "cbsaddr.ndx" }, machine.GetDir(SpecialFolderId.IndexFiles).Select(x => x.Name).ToArray());
            }
            finally
            {
                controller.Kill();
                _ftpServerHelper.DeleteDirectoryLocal("NoIps");
            }
        }

        [TestMethod]
        public void PutChangeSet_GetDirByPatternAndCachedReads()
        {
            _ftpServerHelper.CreateDirectoryLocal("Rest");
            Directory.CreateDirectory(_ftpServerHelper.LocalFullPath("Rest/sub"));
            _ftpServerHelper.CreateFileLocal("Rest/sub/c.mod", "c");
            try
            {
                var changeSet = new ChangeSet { UserName = "user", UserComment = "two files" };
                changeSet.AddFile("Rest/a.mod", new MemoryStream(Encoding.ASCII.GetBytes("a")));
                changeSet.AddFile("Rest/b.txt", new MemoryStream(Encoding.ASCII.GetBytes("b")));
                // Put writes both files of the change set, which are then checked directly on
                // disk.
                _remoteFs.Put(changeSet);
                Assert.AreEqual("a", File.ReadAllText(_ftpServerHelper.LocalFullPath("Rest/a.mod")));
                Assert.AreEqual("b", File.ReadAllText(_ftpServerHelper.LocalFullPath("Rest/b.txt")));

                // *.MOD matches a.mod, so the pattern match ignores case; sub/c.mod stays out
                // because subfolders are not searched by default.
                CollectionAssert.AreEqual(new[] { "a.mod" }, _remoteFs.GetDir("Rest", "*.MOD").Select(x => x.Name).ToArray());
                CollectionAssert.AreEquivalent(new[] { "a.mod", "c.mod" },
                    _remoteFs.GetDir("Rest", "*.mod", SearchOption.AllDirectories).Select(x => x.Name).ToArray());
                // With true, the listing also returns the subfolder sub next to the files.
                CollectionAssert.AreEquivalent(new[] { "a.mod", "b.txt", "sub" }, _remoteFs.GetDir("Rest", true).Select(x => x.Name).ToArray());
                Assert.IsTrue(_remoteFs.FileExists("Rest/b.txt", true));
                // FileExists is false for a path that names a folder.
                Assert.IsFalse(_remoteFs.FileExists("Rest/sub", true));
                Assert.IsTrue(_remoteFs.Connected);
                Assert.AreEqual("FTP", _remoteFs.CommunicationType);
            }
            finally
            {
                _ftpServerHelper.DeleteDirectoryLocal("Rest");
            }
        }

        [TestMethod]
        public void RemoveFileService_DropsTheService_AndExistKnowsTheLayout()
        {
            Assert.IsTrue(RemoteFileServiceFactory.Exist(_ftpServerHelper.LocalIp));
            Assert.IsFalse(RemoteFileServiceFactory.Exist("127.0.0.11"));
            RemoteFileServices other = RemoteFileServiceFactory.FindOrCreate("127.0.0.10", User, Password, "");
            Assert.IsFalse(other.Connected);
            RemoteFileServiceFactory.RemoveFileService(other);
            // Once removed from the factory, the service object throws on use.
            Assert.ThrowsException<FileServiceException>(() => other.Connected);
            // Exist still knows the address after removal, so it answers from the layout rather
            // than from the live services.
            Assert.IsTrue(RemoteFileServiceFactory.Exist("127.0.0.10"));
        }
    }
}

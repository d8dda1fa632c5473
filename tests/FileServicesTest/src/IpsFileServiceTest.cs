/*
 * Builds a local folder tree holding one text file through the shared FTP helper. It then checks
 * that the file service found for a fixed address serves that file with the same text, and deletes
 * the tree after the class runs.
 */
using System.IO;
using Dravevio.Robotics.Paint.Io.FileService;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FileServicesTest
{
    [TestClass]
    public class IpsFileServiceTest
    {
        private static RemoteFileServices _remoteFs1;
        private static FtpServerHelper _ftpServerHelper;

        static string testFolder1 = "ipsdata";
        static string testFolder2 = "node1";
        static string testFile = "test.txt";
        static string testFileText = "this is the text in the test.txt file for ips?";
        static string _ipsIp = "127.0.0.2";

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _ftpServerHelper = FileServicesTest.FtpServerHelper;
            // Uses Find rather than FindOrCreate, so the tests depend on a service for this
            // address already being known.
            _remoteFs1 = RemoteFileServiceFactory.Find(_ipsIp);
            
            MakeDefaultFileStructure();
        }

        [ClassCleanup]
        public static void ClassCleanup()
        {
            CleanDefaultFileStructure();
        }


        [TestMethod]
        public void GetIpsFileService()
        {
            
            // Guards the other test, which calls methods on this service.
            Assert.IsNotNull(_remoteFs1);
        }

        [TestMethod]
        public void GetTestfile()
        {
            // Asks for the bare file name, although setup writes the file under ipsdata/node1.
            Assert.IsTrue(_remoteFs1.FileExists(testFile));
            using (var reader = new StreamReader(_remoteFs1.GetFile("test.txt")))
            {
                Assert.AreEqual(testFileText, reader.ReadToEnd());
            }
        }

        private static void MakeDefaultFileStructure()
        {
            _ftpServerHelper.CreateDirectoryLocal(testFolder1);
            var directory2 = Path.Combine(testFolder1, testFolder2);
            // The nested folder is created after its parent.
            _ftpServerHelper.CreateDirectoryLocal(directory2);

            var filePath = Path.Combine(directory2, testFile);
            _ftpServerHelper.CreateFileLocal(filePath, testFileText);
        }

        private static void CleanDefaultFileStructure()
        {
            // Only the top folder is passed, and it holds everything setup created.
            _ftpServerHelper.DeleteDirectoryLocal(testFolder1);
        }
    }
}

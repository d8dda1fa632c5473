/*
 * Gets one remote file service for the shared FTP helper's local address from the factory, once
 * for the class. The test method is empty, so this class only runs that setup.
 */
using Dravevio.Robotics.Paint.Io.FileService;
using Dravevio.Robotics.Paint.Io.FileServicesProcess;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FileServicesTest
{
    [TestClass]
    public class FileServiceWithGitTest
    {
        private static RemoteFileServices _remoteFs1;
        private static FtpServerHelper _ftpServerHelper;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // The helper comes from the assembly-level setup in FileServicesTest, which must have
            // run first.
            _ftpServerHelper = FileServicesTest.FtpServerHelper;
            _remoteFs1 = RemoteFileServiceFactory.FindOrCreate(_ftpServerHelper.LocalIp, "Default User", "robotics", "");
        }


        [TestMethod]
        public void TestMethod1()
        {
        }
    }
}

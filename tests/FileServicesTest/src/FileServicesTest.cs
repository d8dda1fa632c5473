using System;
using System.IO;
using Dravevio.Robotics.Paint.Io.FileService;
using Dravevio.Robotics.Paint.Io.FileServicesProcess;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Threading.Tasks;

namespace FileServicesTest
{
    /// <summary>
    /// Holds the assembly-wide setup that every other test class in this assembly depends on: the
    /// hosted file service and the shared FTP server helper.
    /// </summary>
    [TestClass]
    public class FileServicesTest
    {
        private static ServiceHoster _hoster;
        private static Task _hosting;
        private static FtpServerHelper _ftpServerHelper;

        public static FtpServerHelper FtpServerHelper
        {
            get { return _ftpServerHelper; }
        }

        
        [AssemblyInitialize]
        public static void AssemblyInit(TestContext context)
        {
            // The helper writes the layout and rules that the hosted process code reads when it
            // starts, so it comes first. The process settings point at them; they are set here
            // because Mono does not read a test assembly's config into application settings.
            _ftpServerHelper = FtpServerHelper.Instance;
            var folder = Path.Combine(Path.GetDirectoryName(typeof(FileServicesTest).Assembly.Location), "PlantStructureTest");
            Dravevio.Robotics.Paint.Io.FileServicesProcess.Properties.Settings.Default["PlantStructurePath"] = folder;
            Dravevio.Robotics.Paint.Io.FileServicesProcess.Properties.Settings.Default["PathToLogFiles"] = Path.Combine(folder, "log");
            _hoster = new ServiceHoster();
            // The service is started on a background task, so AssemblyInit returns before
            // StartService finishes and tests may begin while the service is still coming up. A
            // start that failed is reported at cleanup.
            _hosting = Task.Factory.StartNew(() =>
            {
                _hoster.StartService();
                Console.WriteLine();
            });
        }
        /// <summary>
        /// Stops the FTP helper before the service host; the field is cleared so later reads of
        /// FtpServerHelper see null.
        /// </summary>
        [AssemblyCleanup]
        public static void AssemblyCleanup()
         {
             
             _ftpServerHelper.Stop();
             _ftpServerHelper = null;
             _hoster.Stop();
             if (_hosting.IsFaulted)
                 throw _hosting.Exception;
         }

    }
}

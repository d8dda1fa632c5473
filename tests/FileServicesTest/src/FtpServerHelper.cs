using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FileServicesTest
{
    public class FtpServerHelper
    {
        private Process _ftpServer;
        private const string localIp = "127.0.0.1";

        private static FtpServerHelper _instance;

        public static FtpServerHelper Instance
        {
            get
            {
                // The constructor starts the server, so the first read of Instance is what
                // launches it.
                if (_instance == null)
                {
                    _instance = new FtpServerHelper();
                }
                return _instance;
            }
        }
        private string localFolder = String.Empty;

        private FtpServerHelper()
        {
            // Every process named ftpdmin is ended here, including ones this helper did not start.
            Process[] aliveFtpServers = Process.GetProcessesByName("ftpdmin");
            foreach (Process fProcess in aliveFtpServers)
            {
                fProcess.Kill();
                fProcess.Dispose();
            }

            // The path is relative to the current working directory, not the assembly folder, for
            // example Test/ip127.0.0.1.
            localFolder = Path.Combine("Test", "ip" + localIp);
            Directory.CreateDirectory(localFolder);

            _ftpServer = new Process();

            // Both extractions must finish before Start, because FileName below points at the
            // ftpdmin.exe that GetFtpAdminFromDll writes.
            GetTestResourcesFromDll();

            GetFtpAdminFromDll();

            _ftpServer.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(GetType().Assembly.ManifestModule.FullyQualifiedName),
                    Path.Combine("Resources", "ftpdmin.exe"));
            _ftpServer.StartInfo.Arguments = "-ha " + localIp + " \"" + localFolder + "\"";
            _ftpServer.StartInfo.UseShellExecute = false;
            _ftpServer.Start();
        }
        
        private void GetTestResourcesFromDll()
        {
            // The files go into PlantStructureTest beside the assembly, and File.Create overwrites
            // any copy left from a previous run.
            string destination = Path.Combine(Path.GetDirectoryName(GetType().Assembly.ManifestModule.FullyQualifiedName), "PlantStructureTest");
            if (!(Directory.Exists(destination)))
            {
                Directory.CreateDirectory(destination);
            }
            string[] resources = new string[] { "DistributionRules.xml", "PlantStructureSetup.xml" };
            for (int i = 0; i <= resources.Length - 1; i++)
            {
                string resource = resources[i];
                string destinationFileName = Path.Combine(destination, resource);
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The resource name is the namespace, folder and file name joined by dots, for
                // example FileServicesTest.Test.DistributionRules.xml.
                string resourceName = "FileServicesTest.Test." + resource;

                using (Stream input = assembly.GetManifestResourceStream(resourceName))
                {
                    using (Stream output = File.Create(destinationFileName))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the embedded ftpdmin.exe into Resources beside the assembly, replacing any
        /// existing copy, so the constructor can launch it from there.
        /// </summary>
        private void GetFtpAdminFromDll()
        {
            string destination = Path.Combine(Path.GetDirectoryName(GetType().Assembly.ManifestModule.FullyQualifiedName), "Resources");
            if (!(Directory.Exists(destination)))
            {
                Directory.CreateDirectory(destination);
            }
            destination = Path.Combine(destination, "ftpdmin.exe");

            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "FileServicesTest.Resources.ftpdmin.exe";

            using (Stream input = assembly.GetManifestResourceStream(resourceName))
            {
                using (Stream output = File.Create(destination))
                {
                    input.CopyTo(output);
                }
            }
        }

        /// <summary>
        /// Asks the server to close its main window and waits 100 ms for it to exit. If it is still
        /// running after that, it is killed. A server that has already exited is only released.
        /// </summary>
        public void Stop()
        {
            if (_ftpServer != null)
            {
                if (!(_ftpServer.HasExited))
                {
                    // Opening a second handle by Id lets it be disposed here without disposing
                    // _ftpServer, which the later checks still need.
                    using (Process liveFtpDaemon = Process.GetProcessById(_ftpServer.Id))
                    {
                        liveFtpDaemon.CloseMainWindow();
                        liveFtpDaemon.WaitForExit(100);
                    }
                }
                // HasExited is checked again because WaitForExit(100) can time out while the
                // server is still running.
                if (!(_ftpServer.HasExited))
                {
                    _ftpServer.Kill();
                }
                _ftpServer.Dispose();
            }
        }


        public string LocalIp
        {
            get { return localIp; }
        }

        /// <summary>
        /// Any existing directory is deleted recursively first, so the caller always gets an empty
        /// directory.
        /// </summary>
        public void CreateDirectoryLocal(string dirName)
        {
            string localFullName = LocalFullPath(dirName);
            if (Directory.Exists(localFullName))
            {
                Directory.Delete(localFullName, true);
            }
            Directory.CreateDirectory(localFullName);
        }

        public void DeleteDirectoryLocal(string dirName)
        {
            string localFullName = LocalFullPath(dirName);
            if (Directory.Exists(localFullName))
            {
                Directory.Delete(localFullName, true);
            }
        }
        public bool DirectoryExistsLocal(string dirName)
        {
            string localFullName = LocalFullPath(dirName);
            return Directory.Exists(localFullName);
        }

        public void CreateFileLocal(string fileName, string contents)
        {
            FileStream stream = null;
            try
            {
                string localFullName = LocalFullPath(fileName);
                // FileMode.Create truncates an existing file, and the finally block closes the
                // stream even if the write throws.
                stream = File.Open(localFullName, FileMode.Create);
                // Characters outside ASCII are written as '?' by ASCIIEncoding.
                byte[] content = new ASCIIEncoding().GetBytes(contents);
                stream.Write(content, 0, content.Length);
                stream.Flush();
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        public void DeleteFileLocal(string fileName)
        {
            string localFullName = LocalFullPath(fileName);
            // File.Delete does not throw when the file is already absent.
            File.Delete(localFullName);
        }
        public bool FileExistsLocal(string fileName)
        {
            string localFullName = LocalFullPath(fileName);
            return File.Exists(localFullName);
        }
        public string LocalFullPath(string lastPath)
        {
            return Path.Combine(localFolder, lastPath);
        }
    }
}

/*
 * Integration tests for a remote file service, checking each remote operation against the server's
 * folder as seen on local disk through a helper. Class setup takes a shared helper, builds one
 * remote service for the helper's local IP, and creates a default folder and file that the listing
 * and read tests need. Class cleanup removes those two entries. Tests that need their own entries
 * create them locally, call the remote operation, check the result locally, and delete the entries
 * in finally so later tests start from the default structure. Failure tests expect a specific
 * exception for names that do not exist.
 */
using System;
using System.IO;
using Dravevio.Robotics.Paint.Io.FileService;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Text;

namespace FileServicesTest
{
    [TestClass]
    public class FileServiceServiceTest
    {

        /// <summary>
        /// Names are relative to the server root. No test creates the non-existing names, and the
        /// exception tests depend on them staying absent.
        /// </summary>
        private static string testFolder = "TestFolder";
        private static string newFolder = "NewFolder";
        private static string renamedFolder = "RenamedFolder";
        private static string nonExistingFolder = "NonExistingFolder";

        private static string testFile = "test.txt";
        /// <summary>
        /// Written into testFile at class setup and compared exactly by GetFile_FileLoaded, so the
        /// two must stay in step.
        /// </summary>
        private static string testFileText = "this is the text in the test.txt file";
        private static string newFile = "NewFile.txt";
        private static string renamedFile = "RenamedFile.txt";
        private static string nonExistingFile = "NonExistingFile.txt";

        /// <summary>
        /// One instance, set once in ClassInit and shared by every test.
        /// </summary>
        private static RemoteFileServices _remoteFs1;
        private static FtpServerHelper _ftpServerHelper;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _ftpServerHelper = FileServicesTest.FtpServerHelper;
            // The tests rely on the remote calls landing in the same tree that the helper reads
            // and writes locally.
            _remoteFs1 = RemoteFileServiceFactory.FindOrCreate(_ftpServerHelper.LocalIp, "Default User", "robotics", "");
            // Must run after _ftpServerHelper is assigned, because it uses the helper to create
            // the default entries.
            MakeDefaultFileStructure();
        }

        [ClassCleanup]
        public static void ClassCleanup()
        {
            CleanDefaultFileStructure();
        }

        [TestMethod]
        public void DirectoryExists_ReturnFalse()
        {
            Assert.IsFalse(_remoteFs1.DirectoryExists(nonExistingFolder), "Directory should not exist");
        }

        [TestMethod]
        public void DirectoryExists_ReturnTrue()
        {
            Assert.IsTrue(_remoteFs1.DirectoryExists(testFolder), "Directory should exist");
        }

        [TestMethod]
        public void CreateDirectory_DirectoryCreated()
        {
            try
            {
                _remoteFs1.CreateDirectory(newFolder, "", "");
                var result = _ftpServerHelper.DirectoryExistsLocal(newFolder);
                Assert.AreEqual(true, result, "Directory is not created");
            }
            finally
            {
                // Runs even when the assert fails, so a later run of this test does not find the
                // folder already there.
                _ftpServerHelper.DeleteDirectoryLocal(newFolder);
            }
        }

        [TestMethod]
        public void RenameDirectory_DirectoryRenamed()
        {
            // The folder is created locally so that the rename is the only remote step under test.
            _ftpServerHelper.CreateDirectoryLocal(newFolder);
            try
            {
                _remoteFs1.RenameDir(newFolder, renamedFolder, "", "");
                var oldExist = _ftpServerHelper.DirectoryExistsLocal(newFolder);
                var newExist = _ftpServerHelper.DirectoryExistsLocal(renamedFolder);
                Assert.IsFalse(oldExist, "Old directory name still exist");
                Assert.IsTrue(newExist, "New directory name does not exist");
            }
            finally
            {
                // Both names are removed because a partly failed rename could leave either one
                // behind.
                _ftpServerHelper.DeleteDirectoryLocal(newFolder);
                _ftpServerHelper.DeleteDirectoryLocal(renamedFolder);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void RenameDirectory_DirectoryNotFoundException()
        {
            _remoteFs1.RenameDir(nonExistingFolder, renamedFolder, "", "");
        }

        [TestMethod]
        public void DeleteDirectory_DirectoryDeleted()
        {
            _ftpServerHelper.CreateDirectoryLocal(newFolder);
            try
            {
                _remoteFs1.DeleteDirectory(newFolder, "", "");
                Assert.IsFalse(_ftpServerHelper.DirectoryExistsLocal(newFolder), "Directory is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteDirectoryLocal(newFolder);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void DeleteDirectory_DirectoryNotFoundException()
        {
            _remoteFs1.DeleteDirectory(nonExistingFolder, "", "");
        }

        [TestMethod]
        public void GetDir_CheckFileListing()
        {
            // An empty path lists the root, where ClassInit placed testFolder and testFile.
            // Folders and files come back in the same listing and are matched by exact Name.
            var files = _remoteFs1.GetDir("", false);
            var found = false;
            foreach (var file in files)
            {
                if (file.Name.Equals(testFolder))
                {
                    found = true;
                    break;
                }
            }
            Assert.IsTrue(found, "Directory not found by GetDir");
            found = false;
            foreach (var file in files)
            {
                if (file.Name.Equals(testFile))
                {
                    found = true;
                    break;
                }
            }
            Assert.IsTrue(found, "File not found by GetDir");
        }

        [TestMethod]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void GetDir_DirectoryNotFoundException()
        {
            _remoteFs1.GetDir(nonExistingFolder, false);
        }

        [TestMethod]
        public void GetFile_FileLoaded()
        {
            // Disposing the reader at the end of the using block also closes the stream that
            // GetFile returned.
            using (var stream = new StreamReader(_remoteFs1.GetFile(testFile, false)))
            {
                Assert.IsNotNull(stream,"GetFile failed");
                var content = stream.ReadToEnd();
                Assert.AreEqual(testFileText,content, "Text are not as expected");
            }
        }

        [TestMethod]
        [ExpectedException(typeof(FileNotFoundException))]
        public void LoadFile_FileNotFoundException()
        {
            _remoteFs1.GetFile(nonExistingFile, false);
        }

        [TestMethod]
        public void PutFile_FileSaved()
        {
            var compString = "writing some text to file that we will try to read back";
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(compString);
            writer.Flush();
            // Rewinds past the bytes just written. Without this, a reader starting at the current
            // position would see no data to upload.
            stream.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteFs1.Put(newFile, stream);
              
                // Reads the uploaded file directly from disk. The text is plain ASCII, so
                // Encoding.Default yields the same characters that the UTF-8 StreamWriter wrote.
                var bytes = File.ReadAllBytes(_ftpServerHelper.LocalFullPath(newFile));
                var text = Encoding.Default.GetString(bytes);
                
                Assert.AreEqual(compString, text, "Text are not equal");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(newFile);
            }
        }

        [TestMethod]
        public void RenameFile_FileRenamed()
        {
            // Clears any renamedFile left by an earlier failed run, which could otherwise block
            // the rename or make the existence check pass falsely.
            _ftpServerHelper.DeleteFileLocal(renamedFile);
            _ftpServerHelper.CreateFileLocal(newFile, "something");
            try
            {
                _remoteFs1.Rename(newFile, renamedFile, "", "");
                var oldExist = _ftpServerHelper.FileExistsLocal(newFile);
                var newExist = _ftpServerHelper.FileExistsLocal(renamedFile);
                Assert.IsFalse(oldExist, "Old file name still exist");
                Assert.IsTrue(newExist, "New file name does not exist");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(newFile);
                _ftpServerHelper.DeleteFileLocal(renamedFile);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(FileNotFoundException))]
        public void RenameFile_FileNotFoundException()
        {
            _remoteFs1.Rename(nonExistingFile, renamedFile, "", "");
        }

        [TestMethod]
        public void DeleteFile_FileDeleted()
        {
            _ftpServerHelper.CreateFileLocal(newFile, "something");
            try
            {
                _remoteFs1.DeleteFile(newFile, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(newFile), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(newFile);
            }
        }

       
        [TestMethod]
        [ExpectedException(typeof(DirectoryNotFoundException))]
        public void DeleteFile_DirectoryNotFoundException()
        {
            // The file sits under a missing folder, so the expected error is
            // DirectoryNotFoundException, not FileNotFoundException.
            _remoteFs1.DeleteFile(nonExistingFolder + "/" + nonExistingFile, "", "");
        }

        /// <summary>
        /// Called once from ClassInit. GetDir_CheckFileListing and GetFile_FileLoaded depend on
        /// both entries.
        /// </summary>
        private static void MakeDefaultFileStructure()
        {
            _ftpServerHelper.CreateDirectoryLocal(testFolder);
            _ftpServerHelper.CreateFileLocal(testFile, testFileText);
        }

        /// <summary>
        /// Removes only the default entries. Entries made by single tests are removed in those
        /// tests' finally blocks.
        /// </summary>
        private static void CleanDefaultFileStructure()
        {
            _ftpServerHelper.DeleteDirectoryLocal(testFolder);
            _ftpServerHelper.DeleteFileLocal(testFile);
        }
    }
}

/*
 * Exercises RemoteMachine's GetDir, GetFile, PutFile and Delete for each SpecialFolderId against a
 * local FTP server, while reading and writing the served folder directly on disk to set up and
 * check results. ClassInit gets the FtpServerHelper singleton, which starts the server on first
 * access. It then connects to or creates a RemoteMachine for the server's loopback address and
 * seeds a fixed tree of folders and files, which ClassCleanup removes at the end. Every test
 * shares the static machine and the seeded tree, so any test that adds or removes a file undoes
 * the change in a finally block. Uploads are verified through LocalFullPath on disk, and downloads
 * against the seeded text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Dravevio.Robotics.Paint.Io.FileService;

namespace FileServicesTest
{
    /// <summary>
    /// End-to-end tests of RemoteMachine against the local FTP server. Each special folder is
    /// checked for list, read, write and delete.
    /// </summary>
    [TestClass]
    public class MachineServiceTest
    {
        #region [local variables]

        /// <summary>
        /// Folder names relative to the served folder, created by MakeDefaultFileStructure and
        /// removed by CleanDefaultFileStructure. The put tests read back from these folders, which
        /// fixes where each SpecialFolderId is expected to write: ProgramFiles to programs,
        /// AliasFiles to alias, BrushFiles to A1Brush, and IndexFiles to index or mcdata or
        /// programs depending on the name.
        /// </summary>
        static string programsFolder = "programs";
        static string aliasFolder = "alias";
        static string brushFolder = "A1Brush";
        static string indexFolder = "index";
        /// <summary>
        /// Both colour-change files and some index files live in mcdata, so one folder serves two
        /// SpecialFolderIds.
        /// </summary>
        static string mcdataFolder = "mcdata";

        /// <summary>
        /// Each seeded file pairs a name with its exact text. The GetFile tests compare the
        /// downloaded text with these strings, so editing one string changes both the seeded file
        /// and the expected result.
        /// </summary>
        static string programFile1 = "m1.mod";
        static string programText = "this is the contents in m1.mod";

        /// <summary>
        /// Seeded in alias and looked up through AliasFiles.
        /// </summary>
        static string aliasFile1 = "program.map";
        static string aliasText = "this is the contents in program.map";

        /// <summary>
        /// Seeded in mcdata, so the colour-change tests check that ColorChangeFiles reaches that
        /// folder.
        /// </summary>
        static string colorChangeFile1 = "c1g1fill.mod";
        static string colorChangeText = "this is the contents in c1g1fill.mod";

        /// <summary>
        /// Seeded in A1Brush. The brush put and delete tests use a different name, so this file is
        /// never touched after seeding.
        /// </summary>
        static string brushFile1 = "Table1.bt";
        static string brushText = "this is the contents in Table1.bt";

        /// <summary>
        /// Three index files with distinct text, so a GetFile test can tell which seeded copy it
        /// received even though all three are reached through IndexFiles.
        /// </summary>
        static string indexFile1 = "A1BTab.ndx";
        static string indexText1 = "this is the contents in A1BTab.ndx";

        static string indexFile2 = "cbsaddr.ndx";
        static string indexText2 = "this is the contents in cbsaddr.ndx";

        static string indexFile3 = "segments.ndx";
        static string indexText3 = "this is the contents in segments.ndx";
        #endregion

        /// <summary>
        /// Set once in ClassInit and shared by every test method. Nothing in this class replaces or
        /// disposes it.
        /// </summary>
        static RemoteMachine _remoteMachine1;
        /// <summary>
        /// Keeps the singleton so tests can reach the served folder on disk through LocalFullPath
        /// and the file helpers.
        /// </summary>
        static FtpServerHelper _ftpServerHelper;

        /// <summary>
        /// Runs once before any test in the class. Instance is read first, so the server process is
        /// started before the RemoteMachine is obtained for its address, and the folders are seeded
        /// last.
        /// </summary>
        [ClassInitialize()]
        public static void ClassInit(TestContext context)
        {
            _ftpServerHelper = FtpServerHelper.Instance;
            // Connect is tried first, so a machine already known for this address is reused; only
            // a null result leads to Create below.
            _remoteMachine1 = RemoteMachineFactory.Connect(_ftpServerHelper.LocalIp);  //expect not exist
            if (_remoteMachine1 == null)
            {
                // The first argument is the same loopback address the server was started with in
                // FtpServerHelper. The remaining values are fixed strings used only by this test
                // class.
                _remoteMachine1 = RemoteMachineFactory.Create(_ftpServerHelper.LocalIp, "Machine1", "Default User", "robotics", "");
            }

            // Seeding runs after the machine is obtained and before any test, since every GetDir
            // and GetFile test depends on the seeded files.
            MakeDefaultFileStructure();
        }

        /// <summary>
        /// Removes the test folders but leaves the FTP server process running. The server is killed
        /// by the next run's FtpServerHelper constructor.
        /// </summary>
        [ClassCleanup()]
        public static void ClassCleanup()
        {
            // Only the on-disk tree is removed. The RemoteMachine found or created in ClassInit is
            // left as it is.
            CleanDefaultFileStructure();
        }

        #region [Programs test]
        /// <summary>
        /// The GetDir tests only check that the seeded name appears, so extra files in the folder,
        /// such as one left by another test, do not fail them. The false argument is passed
        /// unchanged to every GetDir and GetFile call in this class.
        /// </summary>
        [TestMethod]
        public void GetDir_ProgramsFile()
        {
            IEnumerable<RemoteFileSystemInfo> list = _remoteMachine1.GetDir(SpecialFolderId.ProgramFiles, false);
            bool file1Found = false;
            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                // string.Equals is ordinal and case-sensitive, so a listing that returned M1.MOD
                // would not match m1.mod.
                if (remoteFile.Name.Equals(programFile1))
                {
                    file1Found = true;
                    // The loop stops at the first match. file1Found stays false only if the whole
                    // listing is read without finding the name.
                    break;
                }
            }
            Assert.IsTrue(file1Found, "File not found by GetDir");
        }
        [TestMethod]
        public void GetFile_ProgramsFile()
        {
            // The expected text was written as ASCII, and StreamReader decodes as UTF-8 by
            // default. The two agree only because the seeded text is pure ASCII.
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.ProgramFiles, programFile1, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            // ReadToEnd reads the whole stream, so any extra bytes added in transfer, such as a
            // trailing newline, would make the comparison fail.
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(programText, receivedText, "Text are not as expected");

        }
        [TestMethod]
        public void PutFile_ProgramsFile()
        {
            // m2.mod is not seeded, so the file read back from disk can only have come from this
            // upload.
            string putFileName = "m2.mod";
            string textToPut = "writing some text to file that we will try to read back";
            // StreamWriter uses UTF-8 without a BOM, so the bytes match the ASCII text. The stream
            // has to be rewound to 0 after Flush or PutFile would read nothing.
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();

            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.ProgramFiles, putFileName, streamToPut, "", "");
                // The upload is checked on disk through the served folder rather than through
                // GetFile, so this test does not depend on the download path working.
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine(programsFolder, putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                // Encoding.Default is the system ANSI code page. It matches the UTF-8 bytes
                // written here only because the text is ASCII.
                string receivedText = Encoding.Default.GetString(bytes);
                // AreEqual compares the whole string, so any extra or missing bytes at either end
                // fail the test.
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                // Deletes the uploaded file even when an assertion fails, so the file count in
                // programs stays unchanged for the GetDir tests.
                _ftpServerHelper.DeleteFileLocal(Path.Combine(programsFolder, putFileName));
            }
        }
        
        [TestMethod]
        public void DeleteFile_ProgramsFile()
        {
            // Uses the same name as PutFile_ProgramsFile. Both tests remove it in finally, so
            // neither sees the other's file.
            string fileToDelete = "m2.mod";
            // Puts the target file in the served folder directly instead of through the service,
            // so only Delete is under test.
            _ftpServerHelper.CreateFileLocal(Path.Combine(programsFolder, fileToDelete), "something");
            try
            {
                // Empty strings are passed for the last two arguments, as in every PutFile and
                // Delete call in this class.
                _remoteMachine1.Delete(SpecialFolderId.ProgramFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(programsFolder, fileToDelete)), "File is not deleted");

                // A name with a folder part is refused, so nothing outside the folder is deleted.
                _ftpServerHelper.CreateFileLocal(Path.Combine(aliasFolder, fileToDelete), "something");
                // MSTest's ThrowsException checks for the exact type Exception, not a subclass, so
                // this assert passes only if Delete throws a plain Exception.
                Assert.ThrowsException<Exception>(() => _remoteMachine1.Delete(SpecialFolderId.ProgramFiles, "../alias/" + fileToDelete, "", ""));
                Assert.IsTrue(_ftpServerHelper.FileExistsLocal(Path.Combine(aliasFolder, fileToDelete)), "File outside the folder is deleted");
            }
            finally
            {
                // Both deletes run even if an assertion failed. File.Delete does not throw when
                // the file is already gone, which is the normal case for the programs copy.
                _ftpServerHelper.DeleteFileLocal(Path.Combine(programsFolder, fileToDelete));
                _ftpServerHelper.DeleteFileLocal(Path.Combine(aliasFolder, fileToDelete));
            }
        }
       
        #endregion

        #region [Alias Test]
        /// <summary>
        /// Same check as GetDir_ProgramsFile, but for program.map listed through AliasFiles.
        /// </summary>
        [TestMethod]
        public void GetDir_AliasFile()
        {
            IEnumerable<RemoteFileSystemInfo> list = _remoteMachine1.GetDir(SpecialFolderId.AliasFiles, false);
            bool file1Found = false;
            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                if (remoteFile.Name.Equals(aliasFile1))
                {
                    file1Found = true;
                    break;
                }
            }
            Assert.IsTrue(file1Found, "File not found by GetDir");
        }
        [TestMethod]
        public void GetFile_AliasFile()
        {
            // The same ASCII-only round trip as the programs case applies here, since the seeded
            // alias text has no non-ASCII characters.
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.AliasFiles, aliasFile1, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(aliasText, receivedText, "Text are not as expected");

        }
        [TestMethod]
        public void PutFile_AliasFile()
        {
            // material.map is not seeded in alias, so the read-back below proves the upload
            // happened.
            string putFileName = "material.map";
            string textToPut = "writing some text to file that we will try to read back";
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();

            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.AliasFiles, putFileName, streamToPut, "", "");
                // Read from alias on disk, which is where AliasFiles is expected to write.
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine(aliasFolder, putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(aliasFolder, putFileName));
            }
        }
        
        [TestMethod]
        public void DeleteFile_AliasFile()
        {
            // Shares material.map with PutFile_AliasFile. Each removes it in finally, so the order
            // of the two tests does not matter.
            string fileToDelete = "material.map";
            _ftpServerHelper.CreateFileLocal(Path.Combine(aliasFolder, fileToDelete), "something");
            try
            {
                _remoteMachine1.Delete(SpecialFolderId.AliasFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(aliasFolder, fileToDelete)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(aliasFolder, fileToDelete));
            }
        }
        
        #endregion

        #region [Color changes Test]

        /// <summary>
        /// c1g1fill.mod is seeded only in mcdata, so this passes only if ColorChangeFiles lists
        /// that folder.
        /// </summary>
        [TestMethod]
        public void GetDir_ColorChangeFile()
        {
            IEnumerable<RemoteFileSystemInfo> list = _remoteMachine1.GetDir(SpecialFolderId.ColorChangeFiles, false);
            bool file1Found = false;
            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                if (remoteFile.Name.Equals(colorChangeFile1))
                {
                    file1Found = true;
                    break;
                }
            }
            Assert.IsTrue(file1Found, "File not found by GetDir");
        }
        [TestMethod]
        public void GetFile_ColorChangeFile()
        {
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.ColorChangeFiles, colorChangeFile1, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(colorChangeText, receivedText, "Text are not as expected");

        }
        [TestMethod]
        public void PutFile_ColorChangeFile()
        {
            // c1g1cln.mod is not seeded, so the copy in mcdata must have come from PutFile.
            string putFileName = "c1g1cln.mod";
            string textToPut = "writing some text to file that we will try to read back";
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();

            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.ColorChangeFiles, putFileName, streamToPut, "", "");
                // ColorChangeFolder maps to the mcdata folder on disk, not a folder of its own.
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine("mcdata", putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                // Uses the literal "mcdata" rather than mcdataFolder. Both name the same folder,
                // so renaming one requires renaming the other.
                _ftpServerHelper.DeleteFileLocal(Path.Combine("mcdata", putFileName));
            }
        }
        [TestMethod]
        public void DeleteFile_ColorChangeFile()
        {
            string fileToDelete = "c1g1cln.mod";
            // Created directly in mcdata, where DeleteFile_ColorChangeFile expects
            // ColorChangeFiles to look.
            _ftpServerHelper.CreateFileLocal(Path.Combine("mcdata", fileToDelete), "something");
            try
            {
                _remoteMachine1.Delete(SpecialFolderId.ColorChangeFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine("mcdata", fileToDelete)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine("mcdata", fileToDelete));
            }
        }

        #endregion

        #region [Brush test]

        /// <summary>
        /// A1Brush is the on-disk folder behind BrushFiles, seeded with Table1.bt.
        /// </summary>
        [TestMethod]
        public void GetDir_BrushFile()
        {
            IEnumerable<RemoteFileSystemInfo> list = _remoteMachine1.GetDir(SpecialFolderId.BrushFiles, false);
            bool file1Found = false;
            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                if (remoteFile.Name.Equals(brushFile1))
                {
                    file1Found = true;
                    break;
                }
            }
            Assert.IsTrue(file1Found, "File not found by GetDir");
        }
        [TestMethod]
        public void GetFile_BrushFile()
        {
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.BrushFiles, brushFile1, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(brushText, receivedText, "Text are not as expected");

        }
        [TestMethod]
        public void PutFile_BrushFile()
        {
            // Table2.bt rather than the seeded Table1.bt, so the seeded file stays untouched for
            // GetDir_BrushFile and GetFile_BrushFile.
            string putFileName = "Table2.bt";
            string textToPut = "writing some text to file that we will try to read back";
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();

            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.BrushFiles, putFileName, streamToPut, "", "");
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath( Path.Combine(brushFolder,putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(brushFolder, putFileName));
            }
        }
        [TestMethod]
        public void DeleteFile_BrushFile()
        {
            // Shares Table2.bt with PutFile_BrushFile. Both remove it in finally.
            string fileToDelete = "Table2.bt";
            _ftpServerHelper.CreateFileLocal(Path.Combine(brushFolder,fileToDelete), "something");
            try
            {
                _remoteMachine1.Delete(SpecialFolderId.BrushFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(brushFolder, fileToDelete)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(brushFolder, fileToDelete));
            }
        }
        #endregion

        #region [Index test]
        /// <summary>
        /// IndexFileFolder spans several folders: A1BTab.ndx lives in index, cbsaddr.ndx in mcdata
        /// and segments.ndx in programs. The listing has to include all three.
        /// </summary>
        [TestMethod]
        public void GetDir_IndexFile_OnAllRelevantFolders()
        {
            IEnumerable<RemoteFileSystemInfo> list = _remoteMachine1.GetDir(SpecialFolderId.IndexFiles, false);
            bool file1Found = false;
            bool file2Found = false;
            bool file3Found = false;

            // Each loop re-enumerates the same list. If GetDir returns a lazy sequence, each loop
            // can trigger a fresh remote listing.
            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                // The three searches are independent, so the order of the names within the listing
                // does not matter.
                if (remoteFile.Name.Equals(indexFile1))
                {
                    file1Found = true;
                    break;
                }
            }
            Assert.IsTrue(file1Found, "File not found by GetDir");

            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                if (remoteFile.Name.Equals(indexFile2))
                {
                    file2Found = true;
                    break;
                }
            }
            Assert.IsTrue(file2Found, "File not found by GetDir");


            foreach (RemoteFileSystemInfo remoteFile in list)
            {
                if (remoteFile.Name.Equals(indexFile3))
                {
                    file3Found = true;
                    break;
                }
            }
            Assert.IsTrue(file3Found, "File not found by GetDir");
        }
        [TestMethod]
        public void GetFile_IndexFile_OnPibIndexFolder()
        {
            // A1BTab.ndx is seeded only in index, so this covers the index-folder lookup.
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.IndexFiles, indexFile1, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(indexText1, receivedText, "Text are not as expected");
        }

        [TestMethod]
        public void PutFile_IndexFile_OnPibIndexFolder()
        {
            // The read-back uses index, so PutFile must route this name there. Compare
            // ppmethod.ndx, which the mcdata test reads back from mcdata.
            string putFileName = "A1FPlt.ndx";
            string textToPut = "writing some text to file that we will try to read back";
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();

            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.IndexFiles, putFileName, streamToPut, "", "");
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine(indexFolder, putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(indexFolder, putFileName));
            }

        }

        [TestMethod]
        public void DeleteFile_IndexFile_OnPibIndexFolder()
        {
            // Created directly in index, so Delete through IndexFiles must reach that folder.
            string fileToDelete = "A1FPlt.ndx";
            _ftpServerHelper.CreateFileLocal(Path.Combine(indexFolder, fileToDelete), "something");
            try
            {
                _remoteMachine1.Delete(SpecialFolderId.IndexFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(indexFolder, fileToDelete)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(indexFolder, fileToDelete));
            }

        }

        /// <summary>
        /// cbsaddr.ndx is seeded only in mcdata, so this passes only if an index lookup reaches
        /// that folder.
        /// </summary>
        [TestMethod]
        public void GetFile_IndexFile_OnMcMcdataFolder()
        {
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.IndexFiles, indexFile2, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(indexText2, receivedText, "Text are not as expected");
        }

        [TestMethod]
        public void PutFile_IndexFile_OnMcMcdataFolder()
        {
            // ppmethod.ndx is not seeded anywhere, so the copy in mcdata can only come from this
            // upload.
            string putFileName = "ppmethod.ndx";
            string textToPut = "writing some text to file that we will try to read back";
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(textToPut);
            strWriter.Flush();
            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                // A new .ndx file put under IndexFileFolder is expected to land in mcdata, not
                // index. Which of the three folders receives it depends on the service's rules for
                // each name.
                _remoteMachine1.PutFile(SpecialFolderId.IndexFiles, putFileName, streamToPut, "", "");
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine(mcdataFolder, putFileName)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(textToPut, receivedText, "Text are not equal");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(mcdataFolder, putFileName));
            }
        }

        [TestMethod]
        public void DeleteFile_IndexFile_OnMcMcdataFolder()
        {
            string fileToDelete = "ppmethod.ndx";
            // Seeded only in mcdata, so the assert passes only if an IndexFiles delete reaches
            // that folder.
            _ftpServerHelper.CreateFileLocal(Path.Combine(mcdataFolder, fileToDelete), "something");
            try
            {
                _remoteMachine1.Delete(SpecialFolderId.IndexFiles, fileToDelete, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(mcdataFolder, fileToDelete)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.DeleteFileLocal(Path.Combine(mcdataFolder, fileToDelete));
            }

        }

        /// <summary>
        /// segments.ndx is seeded only in programs, so this checks the index lookup that reaches
        /// the programs folder.
        /// </summary>
        [TestMethod]
        public void GetFile_IndexFile_OnMcProgramsFolder()
        {
            Stream resultStream = _remoteMachine1.GetFile(SpecialFolderId.IndexFiles, indexFile3, false);
            StreamReader reader = new StreamReader(resultStream);
            Assert.IsNotNull(reader, "GetFile failed");
            string receivedText = reader.ReadToEnd();
            Assert.AreEqual(indexText3, receivedText, "Text are not as expected");
        }

        [TestMethod]
        public void PutFile_IndexFile_OnMcProgramsFolder()
        {
            // Removes the seeded segments.ndx first, so the file checked afterwards can only have
            // come from PutFile.
            _ftpServerHelper.DeleteFileLocal(Path.Combine(programsFolder, indexFile3));
            // The uploaded text equals the seeded text, so after the finally block restores the
            // file, programs holds the same content whether or not PutFile succeeded.
            MemoryStream streamToPut = new MemoryStream();
            StreamWriter strWriter = new StreamWriter(streamToPut);
            strWriter.Write(indexText3);
            strWriter.Flush();
            streamToPut.Seek(0, SeekOrigin.Begin);
            try
            {
                _remoteMachine1.PutFile(SpecialFolderId.IndexFiles, indexFile3, streamToPut, "", "");
                Byte[] bytes = System.IO.File.ReadAllBytes(_ftpServerHelper.LocalFullPath(Path.Combine(programsFolder, indexFile3)));
                Assert.IsNotNull(bytes, "ReadAllBytes failed");
                string receivedText = Encoding.Default.GetString(bytes);
                Assert.AreEqual(indexText3, receivedText, "Text are not equal");
            }
            finally
            {
                // Restores the seeded segments.ndx with its original text, because other index
                // tests in the same class run depend on it.
                _ftpServerHelper.CreateFileLocal(Path.Combine(programsFolder, indexFile3), indexText3);
            }

        }
        
        [TestMethod]
        public void DeleteFile_IndexFile_OnMcProgramsFolder()
        {
            // Deletes the seeded segments.ndx itself instead of a temporary file, so the finally
            // block has to recreate it for later tests.
            try
            {
                // If Delete throws, the finally block still runs. CreateFileLocal opens with
                // FileMode.Create, so it also overwrites a copy that Delete left in place.
                _remoteMachine1.Delete(SpecialFolderId.IndexFiles, indexFile3, "", "");
                Assert.IsFalse(_ftpServerHelper.FileExistsLocal(Path.Combine(programsFolder, indexFile3)), "File is not deleted");
            }
            finally
            {
                _ftpServerHelper.CreateFileLocal(Path.Combine(programsFolder, indexFile3), indexText3);
            }

        }
        #endregion

        /// <summary>
        /// The directories must exist before the files are written, because CreateFileLocal does
        /// not create parent folders. Calling CreateDirectoryLocal also wipes any leftovers from a
        /// previous run.
        /// </summary>
        private static void MakeDefaultFileStructure()
        {
            // The served folder itself was created by the FtpServerHelper constructor, so only
            // these subfolders need creating here.
            _ftpServerHelper.CreateDirectoryLocal(programsFolder);
            _ftpServerHelper.CreateDirectoryLocal(aliasFolder);
            _ftpServerHelper.CreateDirectoryLocal(brushFolder);
            _ftpServerHelper.CreateDirectoryLocal(indexFolder);
            // mcdata receives both the colour-change file and cbsaddr.ndx below, so it must exist
            // before either write.
            _ftpServerHelper.CreateDirectoryLocal(mcdataFolder);
            //add files
            _ftpServerHelper.CreateFileLocal(Path.Combine(programsFolder, programFile1), programText);
            _ftpServerHelper.CreateFileLocal(Path.Combine(aliasFolder, aliasFile1), aliasText);
            // c1g1fill.mod and cbsaddr.ndx share mcdata, so a ColorChangeFiles listing may also
            // show cbsaddr.ndx. The GetDir tests only look for their own name.
            _ftpServerHelper.CreateFileLocal(Path.Combine(mcdataFolder, colorChangeFile1), colorChangeText);
            _ftpServerHelper.CreateFileLocal(Path.Combine(brushFolder, brushFile1), brushText);
            _ftpServerHelper.CreateFileLocal(Path.Combine(indexFolder, indexFile1), indexText1);
            _ftpServerHelper.CreateFileLocal(Path.Combine(mcdataFolder, indexFile2), indexText2);
            // segments.ndx is put in programs on purpose. The index tests expect IndexFileFolder
            // to find it there.
            _ftpServerHelper.CreateFileLocal(Path.Combine(programsFolder, indexFile3), indexText3);
        }
        /// <summary>
        /// Recursively deletes every folder that MakeDefaultFileStructure created, including any
        /// files tests left behind.
        /// </summary>
        private static void CleanDefaultFileStructure()
        {
            // Deleting programs also removes segments.ndx, whichever test last restored it.
            _ftpServerHelper.DeleteDirectoryLocal(programsFolder);
            _ftpServerHelper.DeleteDirectoryLocal(aliasFolder);
            _ftpServerHelper.DeleteDirectoryLocal(brushFolder);
            _ftpServerHelper.DeleteDirectoryLocal(indexFolder);
            _ftpServerHelper.DeleteDirectoryLocal(mcdataFolder);
        }
    }
}

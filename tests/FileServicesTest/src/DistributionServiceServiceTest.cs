namespace FileServicesTest
{
	using System;
	using System.Linq;
	using Microsoft.VisualStudio.TestTools.UnitTesting;
	using Dravevio.Robotics.Paint.Io.FileService;

	/// <summary>
	/// This is a test class for the DistributionService and is intended
	/// to contain all unit tests for Dravevio.Robotics.Paint.Io.FileService.DistributionService.
	/// 
	/// NOTE! This class requires a robotstudio station and expected answers needs to be adapted to the station loaded.
	/// </summary>
	[TestClass]
	public class DistributionServiceServiceTest
	{
		#region Test Contexts

		/// <summary>
		/// Nothing is set up here; the tests read from RemoteDistributionServices.Current and rely
		/// on the station already being loaded.
		/// </summary>
		[ClassInitialize]
        public static void ClassInit(TestContext context)
		{
		}

        [ClassCleanup]
        public static void ClassCleanup()
		{
		}

		#endregion

		#region Test Variables

		// Expecting the following virtual controllers RAPID Sync Machine Ids, (check within the Controller.sym file)
		static string R1 = "10.47.89.60";
		/// <summary>
		/// R1 and R2 form one pair in the expected orders below, and R3 and R4 the other.
		/// </summary>
		static string R2 = "10.47.89.128";
		static string R3 = "10.47.89.160";
		static string R4 = "10.47.89.218";

		#endregion

		#region Tests
         
        /// <summary>
        ///A test for GetDistributionFolder
        /// </summary>
        [TestMethod()]
        public void GetDistributionSet_WithoutFileName_R1_BrushFiles()
        {
            // Brush table files are looked up in the BrushFiles folder.
            string filename = "Table1.bt";
            // The requesting machine always comes first in the list with Origin, since it
            // already holds the file; the other controllers follow and get Copy.
            DistributionSet actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R1, SpecialFolderId.BrushFiles).Get(filename);
            Assert.IsNotNull(actual, "Distribution set not found");
            // MSTest takes the expected value first; the arguments are swapped here, which changes
            // only the failure message, not the outcome.
            Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
            Assert.AreEqual(actual.DistributionList[0].MachineId, R1, "MachineId is wrong");
            Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
            // Only this test and CheckDirectConnectionIsExposed check DirectConnection; the other
            // tests check only machine ids and actions.
            Assert.IsTrue(actual.DistributionList[0].DirectConnection);
            Assert.AreEqual(actual.DistributionList[1].MachineId, R2, "MachineId is wrong");
            Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
            Assert.IsTrue(actual.DistributionList[1].DirectConnection);
            Assert.AreEqual(actual.DistributionList[2].MachineId, R3, "MachineId is wrong");
            Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Copy, "Action is wrong");
            Assert.IsTrue(actual.DistributionList[2].DirectConnection);
            Assert.AreEqual(actual.DistributionList[3].MachineId, R4, "MachineId is wrong");
            Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Copy, "Action is wrong");
            // R4 is the only controller in this set that R1 does not reach directly; its transfer
            // goes by way of another controller.
            Assert.IsFalse(actual.DistributionList[3].DirectConnection);
        }

        /// <summary>
        ///A test for GetDistributionFolder
        /// </summary>
        [TestMethod()]
        public void CheckDirectConnectionIsExposed()
        {
            string filename = "Table1.bt";
            DistributionSet actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R2, SpecialFolderId.BrushFiles).Get(filename);
            Assert.IsNotNull(actual, "Distribution set not found");
            Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
            Assert.IsTrue(actual.DistributionList[0].DirectConnection);
            Assert.IsTrue(actual.DistributionList[1].DirectConnection);
            // The list order depends on the requesting machine: asked from R2, R1 is second and
            // also reached directly, while R3 and R4 are not.
            Assert.IsFalse(actual.DistributionList[2].DirectConnection);
            Assert.IsFalse(actual.DistributionList[3].DirectConnection);
        }


		/// <summary>
		///A test for GetDistributionFolder
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithoutFileName_R1_ProgramFiles()
		{
			// Program modules are looked up in the ProgramFiles folder.
			string filename = "m1.mod";
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R1, SpecialFolderId.ProgramFiles).Get(filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R3, "MachineId is wrong");
			// Program files differ from brush files only in the last two entries: R3 and R4 get
			// Mirror instead of Copy, so they receive the module mirrored rather than just
			// copied.
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Mirror, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Mirror, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionFolder
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithoutFileName_R1_ColorChangeFiles()
		{
			// Colour-change modules are looked up in the ColorChangeFiles folder.
			string filename = "c1g1fill.mod";
			// Colour-change files are checked only for the first two entries, R1 and R2; the test
			// asserts nothing about R3 and R4 for this folder.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R1, SpecialFolderId.ColorChangeFiles).Get(filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R2_BrushFiles()
		{
			string filename = "Table1.bt";
			// GetDistributionSet with a file name must give the same result as
			// GetDistributionFolderSet followed by Get for that file; here R2 comes first and R1
			// second.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R2, SpecialFolderId.BrushFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Copy, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R2_ProgramFiles()
		{
			string filename = "m1.mod";
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R2, SpecialFolderId.ProgramFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Mirror, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Mirror, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R2_ColorChangeFiles()
		{
			string filename = "c1g1fill.mod";
			// Asked from R2, only R1 is expected to receive the colour-change file, matching the
			// R1 case with the two roles swapped.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R2, SpecialFolderId.ColorChangeFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R3_BrushFiles()
		{
			string filename = "Table1.bt";
			// From R3 the order becomes R3, R4, R1, R2, so the controller paired with the
			// requester is listed right after it, before the others.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R3, SpecialFolderId.BrushFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Copy, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R3_ProgramFiles()
		{
			string filename = "m1.mod";
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R3, SpecialFolderId.ProgramFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R1, "MachineId is wrong");
			// As from the other controllers, the program module is mirrored for the two
			// controllers outside the requester's pair, here R1 and R2.
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Mirror, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Mirror, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R4_BrushFiles()
		{
			string filename = "Table1.bt";
			// From R4 the order is R4, R3, R1, R2: the pair partner R3 comes before R1 and R2.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R4, SpecialFolderId.BrushFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Copy, "Action is wrong");
		}

		/// <summary>
		///A test for GetDistributionSet
		/// </summary>
		[TestMethod()]
		public void GetDistributionSet_WithFileName_R4_ProgramFiles()
		{
			// The R4 program case must match the R3 case with the roles of R3 and R4 swapped.
			string filename = "m1.mod";
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R4, SpecialFolderId.ProgramFiles, filename);
			Assert.IsNotNull(actual, "Distribution set not found");
			Assert.AreEqual(actual.OriginalFile, filename, "Original file name is wrong");
			Assert.AreEqual(actual.DistributionList[0].MachineId, R4, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[0].Action, DistributionAction.Origin, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[1].MachineId, R3, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[1].Action, DistributionAction.Copy, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[2].MachineId, R1, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[2].Action, DistributionAction.Mirror, "Action is wrong");
			Assert.AreEqual(actual.DistributionList[3].MachineId, R2, "MachineId is wrong");
			Assert.AreEqual(actual.DistributionList[3].Action, DistributionAction.Mirror, "Action is wrong");
		}

		[TestMethod]
		public void GetDistributionSet_Failed_WhenUnknownMachineId()
		{
			/* Try to retrieve distribution set from unknown machine id, fails.. */
            var actual = RemoteDistributionServices.Current.GetDistributionFolderSet("NotUsedId", SpecialFolderId.BrushFiles);
			// An unknown machine id gives null rather than an exception, so callers must check for
			// null before calling Get on the folder set.
			Assert.IsNull(actual, "Distribution set should return null");
		}

		[TestMethod]
		public void GetDistributionSet_Failed_WhenNoRulesForSpecifiedFolder()
		{
            /* Try to retrieve distribution set from machine id, with no rules for the folder, returns null */
            var actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R1, SpecialFolderId.AliasFiles);
			// A supported folder with no distribution rules also gives null, not an empty set.
			Assert.IsNull(actual, "Distribution set should return null");
		}

		[TestMethod]
		public void GetDistributionSet_Failed_WhenNoRulesForSpecifiedFile()
		{
			/* Try to retrieve distribution set with not specified file, fails */

			string filename = "segments.ndx";
            // A file with no matching rule in the IndexFiles folder gives null from the single-call form
            // as well.
            DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R2, SpecialFolderId.IndexFiles, filename);
			Assert.IsNull(actual, "Distribution set should return null");
		}

		[TestMethod]
		public void GetDistributionSet_Failed_WhenFileExcluded_FolderSet()
		{
            /* Try to retrieve distribution set from machine id, with file excluded  */

			string filename = "A1Brush.cache";
            // A file excluded by the folder rules makes Get return null even though the folder set
            // itself exists.
            DistributionSet actual = RemoteDistributionServices.Current.GetDistributionFolderSet(R1, SpecialFolderId.BrushFiles).Get(filename);
			Assert.IsNull(actual, "Distribution set should return null");
		}

		[TestMethod]
		public void GetDistributionSet_WithFileName_Failed_WhenFileExcluded_FileSet()
		{
			/* Try to retrieve distribution set with filename and machine id with specified file excluded  */

			string filename = "main12.mod";
			// An excluded file is also refused by the single-call form, even in a folder where
			// other module files such as m1.mod are distributed.
			DistributionSet actual = RemoteDistributionServices.Current.GetDistributionSet(R1, SpecialFolderId.ProgramFiles, filename);
			Assert.IsNull(actual, "Distribution set should return null");
		}

		[TestMethod]
		public void GetDistributionSet_WithFileName_Failed_WhenFileExcludedByLaterRule()
		{
			// The third index rule excludes *.bak for R1, after a second rule without R1.
			Assert.IsNotNull(RemoteDistributionServices.Current.GetDistributionSet(R1, SpecialFolderId.IndexFiles, "hood.ndx"), "Distribution set should be found");
			Assert.IsNull(RemoteDistributionServices.Current.GetDistributionSet(R1, SpecialFolderId.IndexFiles, "hood.bak"), "Distribution set should return null");
		}

		/// <summary>
		/// Unlike an unknown machine or a folder without rules, a folder the service does not
		/// support throws DistributionServiceException instead of returning null.
		/// </summary>
		[TestMethod]
		[ExpectedException(typeof(DistributionServiceException))]
		public void GetDistributionSet_Failed_WhenNotSupportedFolder()
		{
			/* Try to retrieve distribution set with filename and machine id with a non-supported folder, the case is that this will not exists in rapid..*/
            RemoteDistributionServices.Current.GetDistributionFolderSet(R1, (SpecialFolderId)5);
		}
 
		#endregion
    }
}

/*
 * Checks that the factory reports the status of the file services as a non-null sequence with at
 * least one entry.
 */
using System;
using Dravevio.Robotics.Paint.Io.FileService;
using Dravevio.Robotics.Paint.Io.FileServicesProcess;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;

namespace FileServicesTest
{
    [TestClass]
    public class RemoteFileServiceFactoryTest
    {
        
        
        [TestCategory("ComponentTest")]
        [TestMethod]
        public void GetFileServiceStatus()
        {
            var fileserviceStati = RemoteFileServiceFactory.GetFileServiceStatus();
            Assert.IsNotNull(fileserviceStati);
            // Count() walks the whole sequence, so at least one status must be known when this
            // runs.
            Assert.IsTrue(fileserviceStati.Count() > 0);
        }
    }
}

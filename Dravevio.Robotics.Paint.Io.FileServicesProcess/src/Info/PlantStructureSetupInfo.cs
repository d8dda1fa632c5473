/*
 * Serves as the XML root for the plant layout and holds the file service and machine descriptions
 * in two lists that start empty. Infos from wrappers are merged into the service list by id.
 * Services can be looked up by address, returning -1 when nothing matches, or by id, returning
 * null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Info
{
    public class PlantStructureSetupInfo
    {
        private List<FileServiceInfo> _fileServiceInfos = new List<FileServiceInfo>();
        
        [XmlElement]
        public List<FileServiceInfo> FileServiceInfos
        {
            get { return _fileServiceInfos; }
            set { _fileServiceInfos = value; }
        }

        private List<MachineInfo> _machineInfos = new List<MachineInfo>();
        
        [XmlElement]
        public List<MachineInfo> MachineInfos
        {
            get { return _machineInfos; }
            set { _machineInfos = value; }
        }

        public PlantStructureSetupInfo()
        {}

        internal void UpdateFileServiceInfos(IEnumerable<FileServiceWrapper> fileServiceWrappers)
        {
            // Where runs lazily, so each Any check sees infos added earlier in this same loop. A
            // wrapper whose Id is already present, or repeats an Id just added, is skipped, and
            // existing entries are never replaced.
            foreach (FileServiceWrapper x in fileServiceWrappers.Where(x => FileServiceInfos.Any(d => d.Id == x.Id) == false))
            {
                _fileServiceInfos.Add(x.Info);    
            }
        }

        internal int FindFileServiceId(string ip)
        {
            int fileServiceId = -1;
            // The first entry whose address is equal, compared as an exact case-sensitive string,
            // wins.
            FileServiceInfo fileServiceInfo = FileServiceInfos.FirstOrDefault(x => x.Ip == ip);
            if (fileServiceInfo != null)
            {
                fileServiceId = fileServiceInfo.Id;
            }
            return fileServiceId;
        }

        internal FileServiceInfo FindFileServiceInfo(int fileServiceId)
        {
            return FileServiceInfos.FirstOrDefault(x => x.Id == fileServiceId);
        }
    }
}

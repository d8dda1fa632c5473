/*
 * Describes one machine for XML storage (its address, name and file service ids) and converts
 * itself into the shared Machine type. The id list is positional: the constructor puts the
 * fileServiceIdMc argument first and fileServiceIdIps second, and GetMachine reads them back in
 * that same order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Info
{
    public class MachineInfo
    {
        private string _ip;

        [XmlAttribute]
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        private string _name;

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private List<int> _fileServiceIds;

        [XmlElement]
        public List<int> FileServiceIds
        {
            get { return _fileServiceIds; }
            set { _fileServiceIds = value; }
        }

        /// <summary>
        /// Leaves the id list null until the property is set, for example while the object is
        /// deserialized.
        /// </summary>
        public MachineInfo()
        {
            
        }

        public MachineInfo(string ip, string name, int fileServiceIdMc, int fileServiceIdIps)
        {
            _ip = ip;
            _name = name;
            _fileServiceIds = new List<int>();
            _fileServiceIds.Add(fileServiceIdMc);
            _fileServiceIds.Add(fileServiceIdIps);
        }


        internal Machine GetMachine()
        {
            // Reads the ids by position, so a null list or a list with fewer than two entries
            // throws here. Any entries after the second are ignored.
            return new Machine(Ip, Name, _fileServiceIds[0], _fileServiceIds[1]);
        }
    }
}

/*
 * Holds one file service's settings as XML attributes: its id, the id of the service it depends
 * on, address, user name, password and root folder. XmlSerializer uses the empty constructor. Code
 * builds instances with one of the other two constructors, each of which fills a different subset
 * of properties and leaves the rest at their defaults.
 */
using System.Xml.Serialization;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Info
{
    [XmlType(TypeName = "FileServiceInfo")]
    public class FileServiceInfo
    {
        [XmlAttribute]
        public int DependsOnFileServiceId { get; set; }

        [XmlAttribute]
        public int Id { get; set; }
        
        [XmlAttribute]
        public string Ip { get; set; }
        
        [XmlAttribute]
        public string UserName { get; set; }
        
        [XmlAttribute]
        public string Password { get; set; }
        
        [XmlAttribute]
        public string FileServiceRoot { get; set; }


        public FileServiceInfo()
        { }

        /// <summary>
        /// IP only (IPS)
        /// </summary>
        public FileServiceInfo(int fileServiceId, string ip, string userName, string password, string root)
        {
            Id = fileServiceId;
            Ip = ip;
            UserName = userName;
            Password = password;
            FileServiceRoot = root;
        }

        /// <summary>
        /// IP and DependsOn (MC)
        /// </summary>
        public FileServiceInfo(int fileServiceId, int fsIdMc, string ipsIp)
        {
            // UserName, Password and FileServiceRoot stay null with this constructor, while the
            // five-argument one leaves DependsOnFileServiceId at 0.
            Id = fileServiceId;
            DependsOnFileServiceId = fsIdMc;
            Ip = ipsIp;
        }



    }
}

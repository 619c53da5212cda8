/*
 * Decodes one board's project description from fixed payload offsets. Bytes 0 and 1 give the board
 * and project index, and bytes 2-11, 12-21 and 22-29 hold the name, release number and release
 * date as full-width UTF-8 text. Bytes 30-32 hold the revision, 33-36 are cast to four enums, and
 * 37 and 38 are single-byte fields. The class B CRC is at 39-42 and the class B ID at 44-54. Each
 * packet overwrites every field.
 */
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class ProjectData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte BoardIndex { get; set; }
        public byte ProjectIndex { get; set; }
        public String ProjectName { get; set; }
        public String ProjectReleaseNumber { get; set; }
        public String ProjectReleaseDate { get; set; }
        public byte[] ProjectReleaseRevision { get; set; }
        public MicroVendorname MicroVendor { get; set; }
        public MicroSpecific MicroSpecific { get; set; }
        public PlatformType PlatformType { get; set; }
        public DeviceType DeviceType { get; set; }
        public byte ProductConfigurationBitmap { get; set; }
        public byte ProductType { get; set; }
        public byte[] ClassBCRC { get; set; }
        public byte[] ClassBID { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {

                BoardIndex = item.PayLoad[0];
                ProjectIndex = item.PayLoad[1];
                // GetString over a fixed 10-byte span keeps any padding bytes, zeros included,
                // inside the string.
                ProjectName = Encoding.UTF8.GetString(item.PayLoad, 2, 10);
               
                ProjectReleaseNumber = Encoding.UTF8.GetString(item.PayLoad, 12, 10);
                ProjectReleaseDate = Encoding.UTF8.GetString(item.PayLoad, 22, 8);
                ProjectReleaseRevision = item.PayLoad.Skip(30).Take(3).ToArray();
                // These casts do not check that the byte matches a defined member.
                MicroVendor = (MicroVendorname)item.PayLoad[33];
                MicroSpecific = (MicroSpecific)item.PayLoad[34];
                PlatformType = (PlatformType)item.PayLoad[35];
                DeviceType = (DeviceType)item.PayLoad[36];
                ProductConfigurationBitmap = item.PayLoad[37];
                ProductType = item.PayLoad[38];
                // The CRC bytes are kept in wire order and are not converted to a number.
                ClassBCRC = item.PayLoad.Skip(39).Take(4).ToArray();
                ClassBID = item.PayLoad.Skip(44).Take(11).ToArray();
            }
            return true;
        }
    }
}

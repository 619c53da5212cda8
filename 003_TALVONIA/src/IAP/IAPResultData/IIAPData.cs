using ProgramAgentLib;
using System.Collections.Generic;

namespace TALVONIA.IAP.IAPResultData
{
    /// <summary>
    /// Interface defines the properties and methods required for all IAP results classes
    /// </summary>
    public interface IIAPData
    {
        /// <summary>
        /// Set when no reply came in time, so ParseData had nothing to read.
        /// </summary>
        bool Timeout { get; set; }

        /// <summary>
        /// Kept out of XML serialization, so a deserialized result has no MessageId.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        string MessageId { get; set; }

        /// <summary>
        /// Returns whether the incoming packets could be parsed into this result.
        /// </summary>
        bool ParseData(IEnumerable<IAPPacket> incomingMessages);
    }
}

/*
 * Declares the outcomes a data request can end with, and a contract for objects that fill
 * themselves from a sequence of RevealPacket messages.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ZalreLin.Packets;

namespace TALVONIA.Reveal
{
    /// <summary>
    /// Backed by int with values 0 to 18; READY is 0, so an unset result reads as READY.
    /// </summary>
    public enum RequestDataResult : int
    {
        READY = 0,
        BUSY = 1,
        REJECTED = 2,
        ACKEVENT = 3,
        UNSUPPORTED = 4,
        UNSUP_OP_CODE = 5,
        UNSUP_UNAVAILABLE = 6,
        UNSUP_INVALID_PARAM = 7,
        UNSUP_OUT_OF_MEMORY = 8,
        UNSUP_DOOR_OPEN = 9,
        UNSUP_BOUND_CMD_INCOMPLETE = 10,
        UNSUP_CANNOT_PAUSE_NOW = 11,
        APPLICATION_SPECIFIC = 12,
        TIMEOUT = 13,
        UNABLE_TO_PARSE = 14,
        APPLICATION_ERROR = 15,
        INVALID = 16,
        CANCELLED = 17,
        UNREACHABLE = 18
    }

    public interface IRevealData
    {
        RequestDataResult RequestResult { get; set; }

        /// <summary>
        /// XmlSerializer skips MessageId, so only RequestResult survives XML round trips.
        /// </summary>
        [XmlIgnore]
        string MessageId { get; set; }

        bool ParseData(IEnumerable<RevealPacket> incomingMessages);
    }
}

/*
 * Holds an XML-serializable snapshot of a waitable message's filter fields and payload. Each
 * ShouldSerializeX method follows the XmlSerializer naming convention, so a property is written
 * only when it is non-null. ParseWaitableMessage fills every property from a WaitableRevealMessage
 * and maps "not set" values to null so that they drop out of the output.
 */
using System.Linq;
using System.Xml.Serialization;

namespace TALVONIA.Reveal
{
    public class AddToQueueResultData
    {
        public string ID { get; set; }
        public int? Source { get; set; }
        public bool ShouldSerializeSource()
        {
            return Source != null;
        }
        public int? Destination { get; set; }
        public bool ShouldSerializeDestination()
        {
            return Destination != null;
        }
        public byte? API { get; set; }
        public bool ShouldSerializeAPI()
        {
            return API != null;
        }
        public byte? Opcode { get; set; }
        public bool ShouldSerializeOpcode()
        {
            return Opcode != null;
        }
        public bool? MoreMessagePending { get; set; }
        public bool ShouldSerializeMoreMessagePending()
        {
            return MoreMessagePending != null;
        }
        public bool? IsFragmented { get; set; }
        public bool ShouldSerializeIsFragmented()
        {
            return IsFragmented != null;
        }
        public bool? IsFeedback { get; set; }
        public bool ShouldSerializeIsFeedback()
        {
            return IsFeedback != null;
        }
        public byte[] Payload { get; set; }
        public byte[] PayloadMask { get; set; }

        public void ParseWaitableMessage(WaitableRevealMessage waitableMessage)
        {
            this.ID = waitableMessage.ID;
            // Non-positive source or destination values become null, so they are left out of the
            // XML. For example, Source 0 or -1 is omitted and Source 5 is written.
            this.Source = waitableMessage.Source <= 0 ? (int?)null : waitableMessage.Source;
            this.Destination = waitableMessage.Destination <= 0 ? (int?)null : waitableMessage.Destination;
            this.API = waitableMessage.API;
            this.Opcode = waitableMessage.OpCode;
            this.IsFeedback = waitableMessage.IsFeedback;
            this.IsFragmented = waitableMessage.IsFragmented;
            this.MoreMessagePending = waitableMessage.MoreMessagePending;
            // Empty payload or mask lists become null rather than empty arrays.
            this.Payload = (waitableMessage.PayLoad.Count > 0 ? waitableMessage.PayLoad.ToArray() : null);
            this.PayloadMask = (waitableMessage.PayloadMask.Count > 0 ? waitableMessage.PayloadMask.ToArray() : null);
        }
    }
}

/*
 * Describes a request to a node: node, API and opcode bytes, a payload, and a response timeout.
 */
using ServiceApp.Core.Common;

namespace ServiceApp.Core.Model
{
    public class ServiceLibRequestData
    {
        public byte Node { get; set; }

        public byte Api { get; set; }

        public byte OpCode { get; set; }

        public byte[] PayLoads { get; set; }

        public int ResponseTimeout { get; set; }

        /// <summary>
        /// Defaults are zero bytes, an empty payload and Settings.DefaultResponseTimeoutSeconds.
        /// Node is not set here, so it keeps the byte default of 0.
        /// </summary>
        public ServiceLibRequestData()
        {
            Api = 0;
            OpCode = 0;
            PayLoads = new byte[0];
            ResponseTimeout = Settings.DefaultResponseTimeoutSeconds;
        }
    }
}

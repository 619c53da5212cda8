/*
 * ServiceLibResponseData holds the API and opcode bytes of a reply, its payload, and feedback and
 * success flags. NucleusSpecificVariableResponse describes one variable read: its id, index,
 * decoded value, raw bytes, offset, size and byte order.
 */
using System;
using TALVONIA.OpcodesResultData;

namespace ServiceApp.Core.Model
{
    public class ServiceLibResponseData
    {
        public byte Api { get; set; }

        public byte OpCode { get; set; }

        public byte[] PayLoads { get; set; }

        public bool IsFeedback { get; set; }

        public bool IsResponseSuccess
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as a failed, non-feedback response with an empty payload, so a response that is
        /// never filled in reads IsResponseSuccess as false.
        /// </summary>
        public ServiceLibResponseData()
        {
            Api = 0;
            OpCode = 0;
            PayLoads = new byte[0];
            IsFeedback = false;
            IsResponseSuccess = false;
        }
    }

    #region SuperNova Specific

    public class NucleusSpecificVariableResponse
    {
        public string MessageId { get; set; }
        public uint Index { get; set; }
        /// <summary>
        /// Value is typed as object, so readers must cast it to the type they expect.
        /// </summary>
        public object Value { get; set; }
        public byte[] Bytes { get; set; }
        public bool IsResponseSuccess { get; set; }
        public int Offset { get; set; }
        public int DataSize { get; set; }
        public bool IsLittleEndian { get; set; }
    }

    #endregion
}

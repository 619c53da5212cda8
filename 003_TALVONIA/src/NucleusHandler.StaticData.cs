/*
 * Sends request packets to a device through revealHandler and waits for the matching replies,
 * returning typed result objects such as service data, FVT and EOL tables, calibration data,
 * setting file contents, variable metadata and the acquisition configuration. Most request methods
 * follow one recipe. They build a message id from a prefix and the shared idCount field, put an
 * acknowledgement placeholder and a result placeholder in a list, and queue waitable patterns for
 * the reply and its acknowledgement. They then send a RevealPacket through
 * revealHandler.RequestData and return the result placeholder. Every public Get and Request method
 * increments idCount once per call. A private pair of methods arms and disarms a subscription
 * pattern kept in the waitableMessage field, and two short methods send a heartbeat and a wake-up
 * publish through SendMessage without any match pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalreLin;
using TALVONIA.APIWaitableMessages;
using TALVONIA.Reveal;
using TALVONIA.OpcodesResultData;
using ZalreLin.Packets;
using TALVONIA.API19Type5V0WaitableMessages;
using TALVONIA.API07WaitableMessages;
using TALVONIA.API10WaitableMessages;

namespace TALVONIA
{
    /// <summary>
    /// A class to get 12NC and serial number via NPI
    /// and communicate with eol test app
    /// with Nucleus Target
    /// </summary>
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        #region Methods

        /// <summary>
        /// Get Service Data
        /// </summary>
        /// <returns>ServiceData</returns>
        public async Task<ServiceData> GetServiceData(byte target, int timeout = 2000)
        {
            // With idCount at 5 this yields "ServiceData5" for the reply and "ACKServiceData5" for
            // its acknowledgement. The same two strings name the placeholders below and the
            // waitable patterns, so any change to one must be made to all of them.
            string messageId = "ServiceData" + this.idCount;
            // The list goes to RequestData with the acknowledgement placeholder first and the
            // result placeholder second, and the caller only ever gets the second one back.
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            // inRevealData is reused here, so from now on it refers to the result placeholder, not
            // the acknowledgement. The cast in the return statement depends on this reassignment.
            inRevealData = new ServiceData() { MessageId = messageId };
            dataList.Add(inRevealData);

            // The queue holds two patterns: the expected data reply, built by the API-specific
            // helper from the target and id, and the generic acknowledgement built by
            // api001WaitableMessages.
            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            // The helper receives the same messageId as the ServiceData placeholder, so both name
            // the reply in the same way.
            WaitableRevealMessage waitableSingleMessage = this.api019Type5V0WaitableMessages.GetServiceDataWaitableMessage(target, messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            // The acknowledgement pattern repeats the first two bytes of the outgoing packet
            // (0x13, 0x06). If the packet bytes change, these must change with them, as in every
            // request method of this file.
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x13, 0x06);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // Arguments are the two bytes shared with the ack pattern, a zero byte, the target and
            // the payload. This request carries an empty payload.
            RevealPacket revealPacket = new RevealPacket((byte)0x13, (byte)0x06, (byte)0x00, target, new byte[] { });
            // Incremented before the await, so any request built after this point, even while this
            // one is still pending, uses a fresh id.
            this.idCount++;

            // The method resumes once RequestData completes. The timeout argument (default 2000)
            // is passed straight through, and this method does not inspect the outcome itself.
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            // The returned object is the same instance that was placed in dataList, so whatever it
            // holds after RequestData finishes is what the caller receives. The cast cannot give
            // null because the instance was created as ServiceData.
            return inRevealData as ServiceData;
        }

        /// <summary>
        /// Gets the FVT raw data
        /// </summary>
        /// <param name="fvtIndex">Fixture Raw Variable Table Data Index</param>
        /// <returns>HMI Message Confirmation Generic / HMI Confirmation Result Type 3, Type 4, Type 5 V0</returns>
        public async Task<FVTData> GetFVTData(byte target, byte fvtIndex, int timeout = 2000)
        {
            // Same recipe as GetServiceData, with opcode 0x08 under 0x13 and a one-byte payload.
            string messageId = "FVTData" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new FVTData() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            // fvtIndex goes both into the expected reply pattern and into the packet payload, so
            // both must get the same value.
            WaitableRevealMessage waitableSingleMessage = this.api019Type5V0WaitableMessages.GetFVTDataWaitableMessage(target, fvtIndex, messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            // The ack pattern uses 0x13, 0x08 to mirror the packet built below.
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x13, 0x08);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // The payload is the single index byte. For fvtIndex 3 the packet is 0x13, 0x08, 0x00,
            // target, {0x03}.
            RevealPacket revealPacket = new RevealPacket((byte)0x13, (byte)0x08, (byte)0x00, target, new byte[] { (byte)fvtIndex });
            this.idCount++;

            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as FVTData;
        }

        /// <summary>
        /// Gets the EOL raw data
        /// </summary>
        /// <param name="eolIndex">End Of Line Raw Variable Table Data Index</param>
        /// <returns>HMI Message Confirmation Generic / HMI Confirmation Result Type 3, Type 4, Type 5 V0</returns>
        public async Task<EOLData> GetEOLData(byte target, byte eolIndex, int timeout = 2000)
        {
            // Same recipe with opcode 0x0B under 0x13. eolIndex plays the role that fvtIndex has
            // in GetFVTData.
            string messageId = "EOLData" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new EOLData() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api019Type5V0WaitableMessages.GetEOLDataWaitableMessage(target, eolIndex, messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x13, 0x0B);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // For eolIndex 1 the packet is 0x13, 0x0B, 0x00, target, {0x01}, matching the ack
            // pattern's 0x13, 0x0B.
            RevealPacket revealPacket = new RevealPacket((byte)0x13, (byte)0x0B, (byte)0x00, target, new byte[] { (byte)eolIndex });
            
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as EOLData;
        }

        /// <summary>
        /// Get Calibration Data
        /// </summary>
        /// <returns>CalibrationdData</returns>
        public async Task<CalibrationdData> GetCalibrationdData(byte target, byte calibrationDataId, int timeout = 2000)
        {
            // Same recipe with opcode 0x0F. calibrationDataId is sent as the only payload byte and
            // is also handed to the reply pattern.
            string messageId = "CalibrationdData" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new CalibrationdData() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api019Type5V0WaitableMessages.GetCalibrationdDataWaitableMessage(target, calibrationDataId, messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x13, 0x0F);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x13, (byte)0x0F, (byte)0x00, target, new byte[] { calibrationDataId });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as CalibrationdData;
        }  

        /// <summary>
        /// Get Class B signature
        /// </summary>
        /// <returns>ClassBSignature</returns>
        public async Task<ClassBSignature> GetClassBSignature(byte target, int timeout = 2000)
        {
            // Same recipe with opcode 0x10 and an empty payload, like GetServiceData.
            string messageId = "ClassBSignature" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new ClassBSignature() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api019Type5V0WaitableMessages.GetClassBSignatureWaitableMessage(target, messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x13, 0x10);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x13, (byte)0x10, (byte)0x00, target, new byte[] { });
            
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as ClassBSignature;
        }

        /// <summary>
        /// Gets the setting file information.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file information.</returns>
        public async Task<SettingFileInfo> GetSettingFileInfo(byte target, int timeout = 2000)
        {
            // From here the setting file requests use API byte 0x7 and the api007WaitableMessages
            // helper. Unlike the 0x13 requests, their reply patterns are built without the target
            // byte.
            string messageId = "GetSettingFileInfo" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileInfo() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetSettingFileInfo(messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x0B);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // Empty payload. Opcode 0x0B is also used by GetEOLData, but under API 0x13, so the
            // two ack patterns differ in their first byte.
            RevealPacket revealPacket = new RevealPacket(0x7, 0x0B, (byte)0x00, target, new byte[] { });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileInfo;
        }

        /// <summary>
        /// Gets the setting file flash alignment.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file flash alignment.</returns>
        public async Task<SettingFileFlashAlignment> GetSettingFileFlashAlignment(byte target, int timeout = 2000)
        {
            // Same as GetSettingFileInfo but with opcode 0x12 in both the ack pattern and the
            // packet.
            string messageId = "GetSettingFileFlashAlignment" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileFlashAlignment() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetFlashAlignment(messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x12);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket(0x7, 0x12, (byte)0x00, target, new byte[] { });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileFlashAlignment;
        }

        /// <summary>
        /// Gets the setting file information by id.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="settingFileId">The setting file id.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file information.</returns>
        public async Task<SettingFileInfoById> GetSettingFileInfoById(byte target, byte settingFileId, int timeout = 2000)
        {
            // settingFileId is the one payload byte and is also passed to the reply pattern.
            string messageId = "GetSettingFileInfoById" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileInfoById() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetSettingFileInfoById(messageId, settingFileId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x13);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // The literal 0 is passed without a byte cast; C# converts an int constant that fits
            // in a byte implicitly.
            RevealPacket revealPacket = new RevealPacket(0x7, 0x13, 0, target, new byte[] { settingFileId });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileInfoById;
        }

        /// <summary>
        /// Gets the setting file data.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="size">The size.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file data.</returns>
        public async Task<HMISettingFileData> GetHMISettingFileData(byte target, byte[] offset, byte size, int timeout = 2000)
        {
           string messageId = "GetSettingFileData" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileDataById() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            // Only offset is handed to the reply pattern; size appears only in the payload.
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetHMISettingFileData(messageId, offset);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x0C);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // The payload is the offset bytes as given, followed by the size byte, so its length
            // is offset.Length + 1. Offset {0x00, 0x10} with size 0x20 gives {0x00, 0x10, 0x20}.
            // The offset array is copied unchanged, so its byte order is the caller's
            // responsibility.
            List<byte> payload = new List<byte>();
            payload.AddRange(offset);
            payload.Add(size);

            // Opcode 0x0C here matches the 0x7, 0x0C ack pattern above.
            RevealPacket revealPacket = new RevealPacket(0x7, 0x0C, (byte)0x00, target, payload.ToArray());
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as HMISettingFileData;
        } 

        /// <summary>
        /// Gets the setting file data by id.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="settingFileId">The setting file id.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="size">The size.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file data.</returns>
        public async Task<SettingFileDataById> GetSettingFileDataById(byte target, byte settingFileId, short offset, short size, int timeout = 2000)
        {
            // Same recipe under 0x7 with opcode 0x14. Both short arguments become two-byte fields
            // for the reply pattern and the payload.
            string messageId = "GetSettingFileDataById" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileDataById() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            // BitConverter.GetBytes on a short returns two bytes in host order, which are then
            // passed through FixEndianess(false) before use.
            var offsetBytes = BitConverter.GetBytes(size).FixEndianess(false);
            var sizeByte = BitConverter.GetBytes(offset).FixEndianess(false);
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetSettingFileDataById(messageId, settingFileId, sizeByte, offsetBytes);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x14);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // The payload is five bytes: the setting file id followed by two 2-byte fields, in the
            // order the two byte arrays are listed below.
            List<byte> payload = new List<byte>();
            payload.Add(settingFileId);
            payload.AddRange(sizeByte);
            payload.AddRange(offsetBytes);

            RevealPacket revealPacket = new RevealPacket(0x7, 0x14, (byte)0x00, target, payload.ToArray());
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileDataById;
        }

        /// <summary>
        /// Gets the setting file displacement info.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="pointerId">The pointer id.</param>
        /// <param name="displacement">The displacement.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file displacement.</returns>
        public async Task<SettingFileDisplacementInfo> GetSettingFileDisplacementInfo(byte target, short pointerId, short displacement, int timeout = 2000)
        {
            // Same recipe under 0x7 with opcode 0x15. pointerId and displacement go both to the
            // reply pattern and into the payload.
            string messageId = "GetSettingFileDisplacementInfo" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileDisplacementInfo() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetSettingFileDisplacementInfo(messageId, pointerId, displacement);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x15);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            List<byte> payload = new List<byte>();
            // Each short becomes two bytes through BitConverter and FixEndianess(false) before
            // being appended, so the payload is 4 bytes with pointerId first and displacement
            // second.
            payload.AddRange(BitConverter.GetBytes(pointerId).FixEndianess(false));
            payload.AddRange(BitConverter.GetBytes(displacement).FixEndianess(false));
            
            RevealPacket revealPacket = new RevealPacket(0x7, 0x15, (byte)0x00, target, payload.ToArray());
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileDisplacementInfo;
        }

        /// <summary>
        /// Gets the setting file displacement data.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="pointerId">The pointer id.</param>
        /// <param name="displacement">The displacement.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="displacementSize">Size of the displacement.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Setting file displacement in hex.</returns>
        public async Task<SettingFileDisplacementData> GetSettingFileDisplacementData(byte target, short pointerId, short displacement, short offset, byte displacementSize, int timeout = 2000)
        {
            // Same recipe under 0x7 with opcode 0x16. All four request values are also handed to
            // the reply pattern.
            string messageId = "GetSettingFileDisplacementData" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new SettingFileDisplacementData() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api007WaitableMessages.GetSettingFileDisplacementData(messageId, pointerId, displacement, offset, displacementSize);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x7, 0x16);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // The payload is 7 bytes: pointerId, displacement and offset as 2 bytes each,
            // converted the same way as in GetSettingFileDisplacementInfo, then the single
            // displacementSize byte. For example, 2 + 2 + 2 + 1.
            List<byte> payload = new List<byte>();
            payload.AddRange(BitConverter.GetBytes(pointerId).FixEndianess(false));
            payload.AddRange(BitConverter.GetBytes(displacement).FixEndianess(false));
            payload.AddRange(BitConverter.GetBytes(offset).FixEndianess(false));
            payload.Add(displacementSize);

            RevealPacket revealPacket = new RevealPacket(0x7, 0x16, (byte)0x00, target, payload.ToArray());
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SettingFileDisplacementData;
        }
        
        /// <summary>
        /// Request a specific variable.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="variableId">The variable id.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="offSet">The off set.</param>
        /// <param name="isLittleEndian">if set to <c>true</c> [is little endian].</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Specific variable</returns>
        public async Task<SpecificVariable> RequestSpecificVariable(byte target, byte variableId, VariableDataTypes dataType, int offSet, bool isLittleEndian = true, int timeout = 2000)
        {
            // Same recipe under API 0x0A with opcode 0x01, using the api010WaitableMessages
            // helper.
            string messageId = "SpecificVariable" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            // dataType, offSet and isLittleEndian are never sent to the device. They are stored on
            // the placeholder before the request, so the result object carries them, while only
            // variableId travels in the payload.
            inRevealData = new SpecificVariable() { MessageId = messageId, VariableDataType = dataType, Offset = offSet, IsLittleEndian = isLittleEndian };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api010WaitableMessages.RequestSpecificVariableWaitableMessage(messageId, variableId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x0A, 0x01);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            // For variableId 7 the packet is 0x0A, 0x01, 0x00, target, {0x07}.
            RevealPacket revealPacket = new RevealPacket((byte)0x0A, (byte)0x01, (byte)0x00, target, new byte[] { variableId });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as SpecificVariable;
        }

        /// <summary>
        /// Request a metadata variable.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="index">The index.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Fixed variable metadata.</returns>
       public async Task<FixedVariableMetadata> RequestFixedVariableMetadata(byte target, byte index, int timeout = 2000)
        {
            // Same recipe under 0x0A with opcode 0x0D and the index as the only payload byte. The
            // prefix "FixedvariableMetadata" is shared with RequestAllFixedVariableMetadata, and
            // the idCount suffix keeps successive ids apart.
            string messageId = "FixedvariableMetadata" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new FixedVariableMetadata() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api010WaitableMessages.RequestFixedvariableWaitableMessage(messageId, index);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x0A, 0x0D);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x0A, (byte)0x0D, (byte)0x00, target, new byte[] { index });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as FixedVariableMetadata;
        }

        /// <summary>
        /// Requests all fixed variable metadata.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>All Fixed variable metadata.</returns>
        public async Task<AllFixedVariableMetadata> RequestAllFixedVariableMetadata(byte target, int timeout = 2000)
        {
            // Uses the same prefix and opcode as RequestFixedVariableMetadata, but holds only one
            // placeholder and one pattern. No acknowledgement entry is put in either the list or
            // the queue.
            string messageId = "FixedvariableMetadata" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new AllFixedVariableMetadata() { MessageId = messageId };
            dataList.Add(inRevealData);

            // This byte is sent in the position where RequestFixedVariableMetadata sends its
            // index. Otherwise the outgoing packets of the two methods have the same shape: 0x0A,
            // 0x0D, 0x00, target and one payload byte.
            byte all = 0xFF;

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            // This reply pattern is built from the message id alone, without an index.
            WaitableRevealMessage waitableSingleMessage = this.api010WaitableMessages.RequestAllFixedvariableWaitableMessage(messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x0A, (byte)0x0D, (byte)0x00, target, new byte[] { all });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as AllFixedVariableMetadata;
        }

        /// <summary>
        /// Get the Acquisition Configuration.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Acquisition Configuration message.</returns>
        public async Task<AcquisitionConfiguration> RequestAcquisitionConfiguration(byte target, int timeout = 2000)
        {
             // Same recipe under 0x0A with opcode 0x12 and an empty payload.
             string messageId = "AcquisitionConfiguration" + this.idCount;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new AcquisitionConfiguration() { MessageId = messageId };
            dataList.Add(inRevealData);

            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api010WaitableMessages.RequestAcquisitionConfigurationWaitableMessage(messageId);
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x0A, 0x12);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x0A, (byte)0x12, (byte)0x00, target, new byte[] { });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as AcquisitionConfiguration;
        }

        /// <summary>
        /// Get the number of variables.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Number Of Variable message.</returns>
        
        public async Task<NumberOfVariables> RequestNumberOfVariables(byte target, int timeout = 2000)
        {
            // The id is built from the target byte, not idCount, so for target 2 it is
            // "NumberOfVariables2" on every call. idCount is still incremented below but plays no
            // part in this method's ids.
            string messageId = "NumberOfVariables"+target;
            List<IRevealData> dataList = new List<IRevealData>();
            IRevealData inRevealData = new RevealAck() { MessageId = "ACK" + messageId };
            dataList.Add(inRevealData);
            inRevealData = new NumberOfVariables() { MessageId = messageId };
            dataList.Add(inRevealData);
          
            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableSingleMessage = this.api010WaitableMessages.RequestNumberOfVariablesWaitableMessage(messageId);
            // Unlike the other requests, the reply pattern gets a MessageMatched handler, which
            // logs the matched message through the logger.
            waitableSingleMessage.MessageMatched += this.WaitableSingleMessage_MessageMatched;
            matchPattern.AddToMessageQueue(waitableSingleMessage);
            // The ack pattern uses 0x0A, 0x14 to mirror the packet below, which has an empty
            // payload.
            waitableSingleMessage = this.api001WaitableMessages.RevealAck("ACK" + messageId, 0x0A, 0x14);
            matchPattern.AddToMessageQueue(waitableSingleMessage);

            RevealPacket revealPacket = new RevealPacket((byte)0x0A, (byte)0x14, (byte)0x00, target, new byte[] { });
            this.idCount++;
            await this.revealHandler.RequestData(dataList, revealPacket, matchPattern, timeout);
            return inRevealData as NumberOfVariables;
        }
        
        /// <summary>
        /// Arms a subscription: a single pattern with the fixed id "subscribe", the given api and
        /// opcode, and IgnoreLength and Subscribe set, kept in waitableMessage so
        /// UnsubscribeToVariable can later switch it off. The target parameter is not used. Because
        /// the method is async void, callers cannot await it.
        /// </summary>
        private async void SubscribeToVariable(byte target, byte api,byte opcode, int timeout = 2000)
        {
            string messageId = "subscribe";
            // The subscribed flag is set before the request is made and stays set until
            // UnsubscribeToVariable clears it.
            this.subscribed = true;
            WaitableRevealMessageQueue matchPattern = new WaitableRevealMessageQueue();
            this.waitableMessage = new WaitableRevealMessage(messageId);
            matchPattern.AddToMessageQueue(this.waitableMessage);
            this.waitableMessage.API = api;
            this.waitableMessage.OpCode = opcode;
            this.waitableMessage.IgnoreLength = true;
            this.waitableMessage.Subscribe = true;
            this.waitableMessage.MessageMatched += this.WaitableMessage_MessageMatched;
            
            // This RequestData overload receives null as its first argument and only the match
            // queue, so no placeholder list is supplied.
            await this.revealHandler.RequestData(null, matchPattern, timeout);
        }
        private void WaitableMessage_MessageMatched(object sender, EventArgs e)
        {
            //subscribed messages can be handled here  
        }
        /// <summary>
        /// Disarms the subscription set up by SubscribeToVariable by clearing both flags and
        /// detaching the handler. It needs SubscribeToVariable to have run first; while
        /// waitableMessage is still null, setting its Subscribe property throws. The target
        /// parameter is not used.
        /// </summary>
        private void UnsubscribeToVariable(byte target)
        {
            this.subscribed = false;
            this.waitableMessage.Subscribe = false;
            this.waitableMessage.MessageMatched -= this.WaitableMessage_MessageMatched;
        }
        /// <summary>
        /// Attached only in RequestNumberOfVariables. It writes the pattern's MessageMatch at debug
        /// level, and because of the null-conditional call, nothing is evaluated or logged when
        /// logger is null.
        /// </summary>
        private void WaitableSingleMessage_MessageMatched(object sender, EventArgs e)
        {

            this.logger?.Debug((sender as WaitableRevealMessage).MessageMatch.ToString());
        }
        /// <summary>
        /// Sends the hebeat will send the heartbeat to the specific target
        /// </summary>
        /// <returns>RevealAck answer</returns>
        public async Task<RevealAck> SendHearbeat()
        {
            // The heartbeat uses API 0x01, opcode 0x02 and the fixed target byte 0x0F rather than
            // a parameter. It goes through SendMessage, which takes no placeholder list or match
            // pattern, with the timeout fixed at 2000. The result is whatever SendMessage returns
            // cast with as, so a reply of any other type comes back as null.
            RevealPacket revealPacket = new RevealPacket((byte)0x01, (byte)0x02, (byte)0x00, 0x0F, new byte[] { });

            return await this.revealHandler.SendMessage(revealPacket, 2000) as RevealAck;
        }

        /// <summary>
        /// Publish message used to wake up available module.
        /// </summary>
        /// <returns>RevealAck answer</returns>
        public async Task<RevealAck> PublishWakeup()
        {
            // Same as SendHearbeat with opcode 0x1E, but it uses the constructor overload that
            // takes an extra boolean, set to true, before the payload.
            RevealPacket revealPacket = new RevealPacket((byte)0x01, (byte)0x1E, (byte)0x00, 0x0F,true, new byte[] { });

            return await this.revealHandler.SendMessage(revealPacket, 2000) as RevealAck;
        }
        #endregion

    }
}

using Newtonsoft.Json;
using TALVONIA.APIWaitableMessages;
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;

namespace TALVONIA
{
    /// <summary>
    /// Provides method to send command to the machine
    /// </summary>
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        /// <summary>
        /// Temporarily stops the FVT in case it is running. Otherwise it does nothing
        /// </summary>
        /// <param name="target"></param>
        /// <param name="motorIndex"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.StopMotorFVTResult> StopMotorFVT(byte target, byte motorIndex, int timeout = 2000)
        {
            //Id for the data set
            string id = "StopMotorFVT" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            OpcodesResultData.StopMotorFVTResult dataResult = new OpcodesResultData.StopMotorFVTResult() { MessageId = id };
            // The result object is handed to the request call and filled there, so the same
            // instance is returned after the await.
            results.Add(dataResult);

            //220,18,0,target,[2, motorIndex]
            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            Reveal.WaitableRevealMessage revealReplyOK = api220WaitableMessages.GetMotorFVTCommandWaitableMessage(id, APIWaitableMessages.API220WaitableMessages.FVTCommands.STOP_FVT, motorIndex);
            // The reply is matched with the STOP_FVT command and this motor index, so replies for
            // other motors do not fulfil this wait.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(220, 18, 0, target, new byte[] { 2, motorIndex });

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.RequestData(results, requestPacket, packetsToBeFulfilled, timeout);

            return dataResult;
        }

        /// <summary>
        /// Starts and gets the motor FVT results
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.StartAndGetMotorFVTResult> StartAndGetMotorFVTResults(byte target, byte motorIndex, int timeout = 15000)
        {
            //Id for the data set
            string id = "StartAndGetMotorFVT" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            OpcodesResultData.StartAndGetMotorFVTResult dataResult = new OpcodesResultData.StartAndGetMotorFVTResult() { MessageId = id };
            // This one result object is filled by both expected replies and may be changed after a
            // timeout.
            results.Add(dataResult);

            //220,18,0,target,[1, motorIndex]
            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();

            //The RevealAck.  --new packet pattern to detect
            Reveal.WaitableRevealMessage revealReplyOK1 = api220WaitableMessages.GetMotorFVTCommandWaitableMessage(id, APIWaitableMessages.API220WaitableMessages.FVTCommands.START_FVT, motorIndex);
            // The start acknowledgement counts as fulfilled only when payload byte 2 is nonzero. A
            // reply with zero there does not release it, so the wait goes on toward the timeout.
            revealReplyOK1.ReleaseCondition = (sender) => ((Reveal.WaitableRevealMessage)sender).MessageMatch.PayLoad[2] > 0;

            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);
            //The RevealAuth  --new packet pattern to detect
            Reveal.WaitableRevealMessage revealReplyOK2 = api220WaitableMessages.GetMotorFVTCommandWaitableMessage(id, APIWaitableMessages.API220WaitableMessages.FVTCommands.FVT_RESULTS, motorIndex);
            // Queued after the start reply, so this call waits for both the start acknowledgement
            // and the results message within one 15000 ms default timeout.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK2);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(220, 18, 0, target, new byte[] { 1, motorIndex });

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.RequestData(results, requestPacket, packetsToBeFulfilled, timeout);
            //In case timeout happens, it means we need to check if the device returned a 13-5 error;
            if(dataResult.RequestResult == RequestDataResult.TIMEOUT)
            {
                //Getting the MCI status, to verify if error 13-5 is present (Device fault)
                OpcodesResultData.GetMCIErrorResult status = await GetMCIErrorResults(1, motorIndex, 0);
                // When the error reply reports an initialization failure, the timeout result is
                // replaced with UNSUP_DOOR_OPEN. Otherwise TIMEOUT is kept.
                if (status.InitializationFailed)
                {
                    //Sets the new status as a device fault
                    dataResult.RequestResult = RequestDataResult.UNSUP_DOOR_OPEN;
                }
            }
            // RequestResult holds the outcome, so callers must check it rather than treat a
            // returned object as success.
            return dataResult;
        }

        /// <summary>
        /// Stops the motor with the ID
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> StopMotor(byte target, byte motorId, ushort decelerationRate, int timeout = 2000)
        {
            //Id for the data set
            string id = "StopMotor" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            // The ack id carries an "ACK" prefix, and the waitable message below must use the same
            // id so the reply fills this object.
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 4); 
            // The expected ack names API 221 opcode 4, the same pair as the request packet. If
            // either one is changed, the other must change with it, or the call will time out.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The deceleration velocity
            byte[] behavoir = BitConverter.GetBytes(decelerationRate);
            // The deceleration rate is the only field here asked for in little-endian order, while
            // the other motor commands ask for big-endian. Changing this flag changes the bytes on
            // the wire.
            behavoir = FixEndianess(behavoir, true);
            payload.AddRange(behavoir);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 4, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }


        /// <summary>
        /// Runs motor
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> RunMotor(byte target, byte motorId, short velocity, ushort acceleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "RunMotor" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 5);
            // Opcode 5 here must match the request packet built below, or the ack is never
            // matched.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = BitConverter.GetBytes(acceleration);
            acc = FixEndianess(acc, false);
            payload.AddRange(acc);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 5, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Makes the motor run continuously
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> KeepRunningMotor(byte target, byte motorId, int timeout = 2000)
        {
            //Id for the data set
            string id = "KeepRunningMotor" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 3);
            // Opcode 3 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 3, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }



        /// <summary>
        /// Clears the motor failure flags
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> ClearFailureFlags(byte target, byte motorId, int timeout = 2000)
        { 
            //Id for the data set
            string id = "ClearFailureFlags" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 2);
            // Opcode 2 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 2, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled,timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Configures the motor behaviour depending on the sensor being triggered
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> SetMotionBehavior(byte target, byte motorId, byte[] behaviorParameters, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotionBehavior" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 6);
            // Opcode 6 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            // The behavior bytes are appended exactly as given, with no length check and no
            // byte-order change. A null array throws here, before anything is sent.
            payload.AddRange(behaviorParameters); 

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 6, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Sets the time period for the data publication
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> SetDataPublicationPeriod(byte target, ushort period, int timeout = 2000)
        {
            //Id for the data set
            string id = "milliSecPeriod" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 9);
            // Opcode 9 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            // The period goes out in host byte order with no FixEndianess call, unlike the other
            // multi-byte fields here. On a little-endian host 1000 is sent as { 0xE8, 0x03 }.
            payload.AddRange(BitConverter.GetBytes(period));

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 9, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Adds channels to the periodic analog data publication service
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> AddPeriodicChannels(byte target, byte motorId, bool[] analogChannelsBitmap, int timeout = 2000)
        {
            //Id for the data set
            string id = "AddPeriodicChannels" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 10);
            // Opcode 10 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);

            //Transforms bool aray to bit array and to byte
            System.Collections.BitArray analogChannelsBits = new System.Collections.BitArray(analogChannelsBitmap);
            // Byte count is ceiling(bits / 8), so 1 to 8 channels take one byte and 9 channels
            // take two, e.g. (9 - 1) / 8 + 1 = 2. An empty bool array gives (0 - 1) / 8 + 1 = 1 in
            // C# integer division, so one zero byte is still sent.
            byte[] analogChannelsBitmapInByte = new byte[(analogChannelsBits.Length - 1) / 8 + 1];
            // BitArray.CopyTo packs channel 0 into the lowest bit of the first byte, so bool[] {
            // true, false, true } becomes 0x05. Any unused high bits of the last byte stay zero.
            analogChannelsBits.CopyTo(analogChannelsBitmapInByte, 0);

            payload.AddRange(analogChannelsBitmapInByte);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 10, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }


        /// <summary>
        /// Removes channels from the periodic analog data publication service
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> RemovePeriodicChannels(byte target, byte motorId, bool[] analogChannelsBitmap, int timeout = 2000)
        {
            //Id for the data set
            string id = "RemovePeriodicChannels" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 11);
            // Opcode 11 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);


            //Transforms bool aray to bit array and to byte
            System.Collections.BitArray analogChannelsBits = new System.Collections.BitArray(analogChannelsBitmap);
            // Same ceiling rule as when adding channels: one byte per 8 channels, and at least one
            // byte even for an empty array.
            byte[] analogChannelsBitmapInByte = new byte[(analogChannelsBits.Length - 1) / 8 + 1];
            // Channel 0 lands in the lowest bit of the first byte, so the bitmap layout matches
            // the one used to add channels.
            analogChannelsBits.CopyTo(analogChannelsBitmapInByte, 0);

            payload.AddRange(analogChannelsBitmapInByte);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 11, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Alternates the motor velocity between 1 and 0 at the specified interval until motor stops
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> Wash(byte target, byte motorId, ushort onTime, ushort offTime, short velocity, ushort acceleration, ushort decleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "Wash" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 13);
            // Opcode 13 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The on time
            byte[] onTimeInByte = FixEndianess(BitConverter.GetBytes(onTime),false);
            // Field order on the wire is motor, on time, off time, velocity, acceleration,
            // deceleration, each multi-byte field in big-endian order, 11 bytes in total.
            payload.AddRange(onTimeInByte);
            //The off time
            byte[] offTimeInByte = FixEndianess(BitConverter.GetBytes(offTime), false);
            payload.AddRange(offTimeInByte);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = BitConverter.GetBytes(acceleration);
            acc = FixEndianess(acc, false);
            payload.AddRange(acc);
            //The Deceleration
            byte[] dec = FixEndianess(BitConverter.GetBytes(decleration), false);
            payload.AddRange(dec);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 13, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Rotates the motor x degrees
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> MotorRotateXdegrees(byte target, byte motorId, ushort degreesToRotate, short velocity, ushort acceleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotorRotateXdegrees" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 14);
            // Opcode 14 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The degrees to rotate
            byte[] degreesToRotateInByte = FixEndianess(BitConverter.GetBytes(degreesToRotate), false);
            // Payload is motor, degrees, velocity, acceleration, each multi-byte field big-endian,
            // 7 bytes in total.
            payload.AddRange(degreesToRotateInByte);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = FixEndianess(BitConverter.GetBytes(acceleration), false);
            payload.AddRange(acc);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 14, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }

        /// <summary>
        /// Alternates the motor velocity between 1 and 0 at the specified interval
        /// One pulse
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> MotorPulseImmediate(byte target, byte motorId, ushort onTime, ushort offTime, short velocity, ushort acceleration, ushort decleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotorPulseImmediate" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 15);
            // Opcode 15 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The on time
            byte[] onTimeInByte = FixEndianess(BitConverter.GetBytes(onTime), false);
            // Uses the same 11-byte layout as Wash, and only the opcode differs.
            payload.AddRange(onTimeInByte);
            //The off time
            byte[] offTimeInByte = FixEndianess(BitConverter.GetBytes(offTime), false);
            payload.AddRange(offTimeInByte);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = BitConverter.GetBytes(acceleration);
            acc = FixEndianess(acc, false);
            payload.AddRange(acc);
            //The Deceleration
            byte[] dec = FixEndianess(BitConverter.GetBytes(decleration), false);
            payload.AddRange(dec);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 15, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }



        /// <summary>
        /// Modifies motor pulse 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> MotorPulseModify(byte target, byte motorId, ushort onTime, ushort offTime, short velocity, ushort acceleration, ushort decleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotorPulseModify" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 16);
            // Opcode 16 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The on time
            byte[] onTimeInByte = FixEndianess(BitConverter.GetBytes(onTime), false);
            // Uses the same 11-byte layout as Wash and the other pulse commands.
            payload.AddRange(onTimeInByte);
            //The off time
            byte[] offTimeInByte = FixEndianess(BitConverter.GetBytes(offTime), false);
            payload.AddRange(offTimeInByte);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = BitConverter.GetBytes(acceleration);
            acc = FixEndianess(acc, false);
            payload.AddRange(acc);
            //The Deceleration
            byte[] dec = FixEndianess(BitConverter.GetBytes(decleration), false);
            payload.AddRange(dec);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 16, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }



        /// <summary>
        /// Adds a pulse to the queue 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.RevealAck> MotorPulseQueue(byte target, byte motorId, ushort onTime, ushort offTime, short velocity, ushort acceleration, ushort decleration, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotorPulseQueue" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 221, 17);
            // Opcode 17 here must match the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);

            //The Payload to get the ack id and also the device
            List<byte> payload = new List<byte>();
            payload.Add(motorId);
            //The on time
            byte[] onTimeInByte = FixEndianess(BitConverter.GetBytes(onTime), false);
            // Uses the same 11-byte layout as the other pulse commands.
            payload.AddRange(onTimeInByte);
            //The off time
            byte[] offTimeInByte = FixEndianess(BitConverter.GetBytes(offTime), false);
            payload.AddRange(offTimeInByte);
            //The velocity
            byte[] vel = FixEndianess(BitConverter.GetBytes(velocity), false);
            payload.AddRange(vel);
            //The acceleration
            byte[] acc = BitConverter.GetBytes(acceleration);
            acc = FixEndianess(acc, false);
            payload.AddRange(acc);
            //The Deceleration
            byte[] dec = FixEndianess(BitConverter.GetBytes(decleration), false);
            payload.AddRange(dec);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(221, 17, 0, target, payload.ToArray());

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled, timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }


        /// <summary>
        /// Fixes the endianess of the incoming array
        /// </summary>
        /// <param name="byteValue"></param>
        /// <param name="isLittleEndian"></param>
        /// <returns></returns>
        private byte[] FixEndianess(byte[] byteValue, bool isLittleEndian)
        {
            // Bytes are reversed only when the wanted order differs from the host order. On a
            // little-endian host, false turns the two bytes of 0x0102 from { 0x02, 0x01 } into {
            // 0x01, 0x02 }, and true leaves them as they are.
            if (isLittleEndian != BitConverter.IsLittleEndian)
            {
                // A reversed copy is returned instead of reversing in place, so callers must use
                // the return value.
                var list = byteValue.ToList();
                list.Reverse();
                byteValue = list.ToArray();
            }
            return byteValue;
        }

        /// <summary>
        /// Set the signals to be monitored and periodically published
        /// </summary>
        /// <param name="target"></param>
        /// <param name="motorIndex"></param>
        /// <param name="analogChannelsBitmap"></param>
        /// <returns></returns>
        public async Task SetUpPeriodicAnalogData(byte target, ushort period, byte motorIndex, bool[] analogChannelsBitmap)
        {
            // The period is set before channels are added, and each step awaits its own
            // acknowledgement. The results of both calls are ignored, so a failed or timed-out
            // step does not stop the next one and is not reported.
            await SetDataPublicationPeriod(target, period);
            // Uses the default 2000 ms timeout, since this method takes no timeout parameter.
            await AddPeriodicChannels(target, motorIndex, analogChannelsBitmap);
        }

        /// <summary>
        /// Retrieves the Final FVT result results
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.GetMotorFVTResult> GetMotorFVTResults(byte target, byte motorIndex, int timeout = 2000)
        {
            //Id for the data set
            string id = "MotorFVTResults" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            OpcodesResultData.GetMotorFVTResult dataResult = new OpcodesResultData.GetMotorFVTResult() { MessageId = id };
            // Filled by the reply handling during RequestData and returned as it is, even on
            // timeout.
            results.Add(dataResult);

            //220,18,0,target,[3, motorIndex]
            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            Reveal.WaitableRevealMessage revealReplyOK = api220WaitableMessages.GetMotorFVTCommandWaitableMessage(id, APIWaitableMessages.API220WaitableMessages.FVTCommands.FVT_RESULTS, motorIndex);
            // The reply is matched with FVT_RESULTS for this motor, the same pattern
            // StartAndGetMotorFVTResults waits on as its second reply.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK);

            //The request packet
            RevealPacket requestPacket = new RevealPacket(220, 18, 0, target, new byte[] { 3, motorIndex });

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.RequestData(results, requestPacket, packetsToBeFulfilled, timeout);

            return dataResult;
        }



        /// <summary>
        /// Gets the MCI errors
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.GetMCIErrorResult> GetMCIErrorResults(byte target,  byte motorIndex, byte mciErrorCommand, int timeout = 2000)
        {
            //Id for the data set
            string id = "GetMCIError" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            OpcodesResultData.GetMCIErrorResult dataResult = new OpcodesResultData.GetMCIErrorResult() { MessageId = id };
            // The same object is filled during the request and returned, so a timeout leaves its
            // fields at their defaults.
            results.Add(dataResult);

            //220,8,0,target,[motorIndex, mciErrorCommand]
            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK = api220WaitableMessages.GetMCIErrorCommandWaitableMessage(id, motorIndex);
            // The reply is matched only by id and motor index, not by the error command byte that
            // was sent.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK);
           

            //The request packet
            RevealPacket requestPacket = new RevealPacket(220, 8, 0, target, new byte[] { motorIndex, mciErrorCommand});

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.RequestData(results, requestPacket, packetsToBeFulfilled, timeout);

            return dataResult;
        }

        /// <summary>
        /// Retrieves the motor Analog Signals values
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns>If the request is handled without any errors</returns>
        public async Task<OpcodesResultData.StreamAnalogDdata> PublishPeriodicAnalogdata(byte target, byte motorIndex, bool[] analogChannelsBitmap, int timeout)
        {
            //Id for the data set
            string id = "PeriodicAnalogdata" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result

            //The RevealAck.  --new packet pattern to detect
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            // dataResult now points at the stream result, while the ACK object stays in results.
            // The return value is therefore the stream data, not the acknowledgement.
            dataResult = new OpcodesResultData.StreamAnalogDdata() { MessageId = id };
            results.Add(dataResult);



            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            Reveal.WaitableRevealMessage revealReplyOK = api221WaitableMessages.GetPeriodicAnalodDataWaitableMessage(id);
            // Only the stream message is queued to wait for, so the ACK entry in results is never
            // waited on.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK);


            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.RequestData(results, null, packetsToBeFulfilled, timeout);

            return (dataResult as OpcodesResultData.StreamAnalogDdata);
        }

/// <summary>
/// Sets the wifi diagnostic mode
/// </summary>
/// <param name="target"></param>
/// <param name="diag_mode"></param>
/// <param name="timeout"></param>
/// <returns>If the request is handled without any errors</returns>
public async Task<OpcodesResultData.RevealAck> SetWifiDiagnosticMode(byte target, bool diag_mode, int timeout = 2000)
        {
            //Id for the data set
            string id = "SetWifiDiagnosticMode" + idCount;
            //New result to be filled by the responce Algo data
            List<IRevealData> results = new List<IRevealData>();
            //Add the results to the result
            IRevealData dataResult = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            results.Add(dataResult);

            //Unique reponse queue for the SendOpcodeMessage method
            WaitableRevealMessageQueue packetsToBeFulfilled = new WaitableRevealMessageQueue();
            //The RevealAck.  --new packet pattern to detect
            WaitableRevealMessage revealReplyOK1 = api001WaitableMessages.RevealAck("ACK" + id, 141, 6);
            // The ack is expected for API 141 opcode 6, matching the request packet below.
            packetsToBeFulfilled.AddToMessageQueue(revealReplyOK1);
            
            //The request packet 
            RevealPacket requestPacket = new RevealPacket(141, 6, 0, target, new byte[] { Convert.ToByte(diag_mode) });

            //Increases the count to distinct from other packets with same content
            idCount += 1;
            //Send the packet and get response
            await revealHandler.SetData(results, requestPacket, packetsToBeFulfilled,timeout);
            //returns the hanlded result
            return (dataResult as OpcodesResultData.RevealAck);
        }
    }
}

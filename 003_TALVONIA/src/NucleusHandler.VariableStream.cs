/*
 * Sends request packets to a target device and waits for its replies, for variable streaming,
 * touch data, faults and motor status. Each method follows the same path. It builds an id from a
 * prefix and the shared idCount counter and creates result objects whose MessageId carries that
 * id. It registers waitable messages with the same ids in a WaitableRevealMessageQueue, builds a
 * RevealPacket from opcode, sub-opcode, 0, target and payload, and awaits revealHandler.SetData or
 * RequestData. The method then returns one of the result objects it created, holding whatever the
 * handler wrote into it. SetupVariableStream chains several of the commands in a fixed order, and
 * stops at the first ack that is not READY.
 */
namespace TALVONIA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using ZalreLin.Packets;
    using ZalreLin.Utilities;

    using TALVONIA.Reveal;
    using TALVONIA.APIWaitableMessages;
    using TALVONIA.API10WaitableMessages;
    using TALVONIA.API0221WaitableMessages;
    using TALVONIA.API17WaitableMessages;
    using TALVONIA.OpcodesResultData;


    public partial class NucleusHandler : IDisposable, ZalreLin.IMessageHandler
    {

        /// <summary>
        /// Sends SYSTEM_ACTIVATE with sub-opcode 4 and an empty payload, and waits for an ack
        /// filtered on the same opcode pair. For example, with idCount at 7 the id is
        /// "RequestWakeSystem7" and both the result and the waitable ack use
        /// "ACKRequestWakeSystem7". That shared string is what ties the reply to this call's result
        /// object.
        /// </summary>
        public async Task<RevealAck> RequestWakeSystem(byte target, int timeout = 2000)
        {
            // The id uses idCount as it is now. The counter is only incremented after the packet
            // and filter are built, so each sequential call gets a new suffix.
            string id = "RequestWakeSystem" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            // This MessageId must match the id given to the RevealAck waitable message. If the two
            // strings differ, the ack cannot be routed to this object.
            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack for wake
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block system wake ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.SYSTEM_ACTIVATE, 4);
            // The queue holds a single waitable message, so only the ack for this opcode and
            // sub-opcode is waited for.
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.SYSTEM_ACTIVATE, 4, 0, target, new byte[] { });

            //Wait for ack
            idCount++;
            // The timeout is passed straight through to the handler. The await finishes when the
            // handler returns, and the method does not inspect the ack itself.
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            // result was created as a RevealAck, so this cast never yields null. Callers read
            // RequestResult on it to learn the outcome.
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 3 with one payload byte, startOrStop.
        /// SetupVariableStream passes Convert.ToByte(isPeriodic) here, so from that path the byte
        /// is 1 for true or 0 for false.
        /// </summary>
        public async Task<RevealAck> EnablePeriodicData(byte target, byte startOrStop, int timeout = 2000)
        {
            string id = "EnablePeriodicData" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            // The ack result is tagged "ACK" plus the id, the same string the waitable message
            // below uses.
            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 3);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 3, 0, target, new byte[] { startOrStop });

            //Wait for ack
            idCount++;
            // The caller gets back the same RevealAck instance that was placed in results.
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 5 with an empty payload. SetupVariableStream
        /// calls this first, before selecting specific indices.
        /// </summary>
        public async Task<RevealAck> DeselectAllVariables(byte target, int timeout = 2000)
        {
            string id = "DeselectAllVariables" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 5);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 5, 0, target, new byte[] { });

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 6 with an empty payload, and waits for the
        /// matching ack.
        /// </summary>
        public async Task<RevealAck> SelectAllVariables(byte target, int timeout = 2000)
        {
            string id = "SelectAllVariables" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 6);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 6, 0, target, new byte[] { });

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 7, with the indices array used unchanged as
        /// the payload. Each index takes one byte, so three indices make a three-byte payload.
        /// </summary>
        public async Task<RevealAck> DeselectSpecificVariables(byte target, byte[] indices, int timeout = 2000)
        {
            // The prefix spelling only has to match between the result id and the waitable id, and
            // both are built from this one string.
            string id = "DeselectSpecificvariables" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 7);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 7, 0, target, indices);

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 8, with the indices used directly as the
        /// payload. An empty array sends an empty payload.
        /// </summary>
        public async Task<RevealAck> SelectSpecificVariables(byte target, byte[] indices, int timeout = 2000)
        {
            string id = "SelectSpecificvariables" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 8);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 8, 0, target, indices);

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Wraps the ushort overload. The byte array goes through FixEndianess and then
        /// BitConverter.ToUInt16, which reads the first two bytes of the returned array. The method
        /// byte is cast to SetExtractionMethod without a range check.
        /// </summary>
        [Obsolete("Use the function where miliSecondPeriod is a ushort")]
        public async Task<RevealAck> SetupPeriodicPublication(byte target, byte method, byte[] milliSecondPeriod, int timeout = 2000)
        {
            // BitConverter.ToUInt16 throws if the array passed to it has fewer than two bytes. The
            // timeout is forwarded as given.
            return await SetupPeriodicPublication(target, (TALVONIA.OpcodesResultData.SetExtractionMethod)method, BitConverter.ToUInt16(TALVONIA.ByteArrayExtensions.FixEndianess(milliSecondPeriod, false), 0), timeout);
        }


        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 9 with a three-byte payload: the method, then
        /// the period bytes in GetHigherByte then GetLowerByte order. RequestTouchData writes its
        /// ushort in the reverse order.
        /// </summary>
        public async Task<RevealAck> SetupPeriodicPublication(byte target, SetExtractionMethod method, ushort milliSecondPeriod, int timeout = 2000)
        {
            string id = "SetupPeriodicPublication" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 9);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            List<byte> parameters = new List<byte>();
            // The enum is narrowed to one byte, so only its low 8 bits reach the device.
            parameters.Add((byte)method);
            parameters.Add(milliSecondPeriod.GetHigherByte());
            parameters.Add(milliSecondPeriod.GetLowerByte());

            // The List is turned into an array here, giving exactly three bytes in the order they
            // were added.
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 9, 0, target, parameters.ToArray());

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 10. The payload is index, size, then the four
        /// address bytes, six bytes in all.
        /// </summary>
        public async Task<RevealAck> DefineMemoryMappedVariable(byte target, byte index, byte size, int address, int timeout = 2000)
        {
            string id = "DefineMemorymappedvariable" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 10);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets

            List<byte> parameters = new List<byte>();
            parameters.Add(index);
            parameters.Add(size);
            // BitConverter.GetBytes on an int always yields four bytes in machine order.
            // FixEndianess with false then sets the byte order used on the wire.
            byte[] addToAdd = BitConverter.GetBytes(address).FixEndianess(false);
            parameters.AddRange(addToAdd);

            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 10, 0, target, parameters.ToArray());

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 11, with the indices array as the payload
        /// unchanged.
        /// </summary>
        public async Task<RevealAck> UndefineMemoryMappedVariable(byte target, byte[] indices, int timeout = 2000)
        {
            string id = "UndefineMemorymappedvariable" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 11);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 11, 0, target, indices);

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 12 with the payload [index, onChangeBehavior].
        /// This sets one variable per call.
        /// </summary>
        public async Task<RevealAck> ConfigureOnChangeBehavior(byte target, byte index, byte onChangeBehavior, int timeout = 2000)
        {
            string id = "ConfigureOnChangeBehavior" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 12);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 12, 0, target, new byte[] { index, onChangeBehavior });

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends RUNTIME_SETTINGS_MANAGER sub-opcode 22. The payload is index and arrayposition
        /// followed by the value bytes. For example, a 4-byte value gives a 6-byte payload, and an
        /// empty value gives 2 bytes.
        /// </summary>
        public async Task<RevealAck> WriteFixedBehavior(byte target, byte index, byte arrayposition, byte[] value, int timeout = 2000)
        {
            string id = "WriteFixedbehavior" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 22);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            List<byte> parameters = new List<byte>() { index, arrayposition };
            // List.AddRange throws ArgumentNullException when value is null, so a null value fails
            // before anything is sent.
            parameters.AddRange(value);
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.RUNTIME_SETTINGS_MANAGER, 22, 0, target, parameters.ToArray());

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Uses the BROADCAST_TAGID opcode with the SET_TAG_BROADCASTING sub-opcode. The payload is
        /// deviceId, requestKeyId, the broadcast period in GetLowerByte then GetHigherByte order,
        /// and playTone. No waitable message is registered, and idCount is not touched.
        /// </summary>
        public async Task<RevealAck> RequestTouchData(byte target, byte deviceId, byte requestKeyId, ushort broadcastInMilliseconds = 100, int timeout = 2000)
        {
            // The list holds only the ack object. It is passed to RequestData rather than SetData.
            List<IRevealData> results = new List<IRevealData>();
            // The fixed MessageId "__ACK__" does not depend on idCount, so every call of this
            // method and StopTouchData uses the same string.
            RevealAck result = new RevealAck { MessageId = "__ACK__" };
            results.Add(result);
            // This constant is sent unchanged as the last payload byte.
            byte playTone = 128;
            //Create packets
            RevealPacket ackPacket = new RevealPacket(API017WaitableMessages.OpCodes.BROADCAST_TAGID, API017WaitableMessages.TagBroadcastOpCodes.SET_TAG_BROADCASTING, 0, target,
                                                      new byte[]{deviceId, requestKeyId, broadcastInMilliseconds.GetLowerByte(), broadcastInMilliseconds.GetHigherByte(), playTone});
            //Wait for ack
            await revealHandler.RequestData(results, ackPacket, new WaitableRevealMessageQueue(), timeout);
            // Returns the local RevealAck directly, with no cast needed.
            return result;

        }
        /// <summary>
        /// Passes null as the packet, so this call sends nothing and only waits. It waits for a
        /// touch data message filtered by deviceId, requestKeyId and target through
        /// api017WaitableMessages.GetTouchData.
        /// </summary>
        public async Task<TouchData> WaitTouchData(byte target, byte deviceId, byte requestKeyId, int timeout = 2000)
        {
            string id = "WaitTouchData" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            // The TouchData result carries the bare id, with no "ACK" prefix, because the waitable
            // message is built with that same id.
            IRevealData touchData = new TouchData { MessageId = id };
            results.Add(touchData);


            //Create response filter queue to receive just touch data
            WaitableRevealMessageQueue TouchDataList = new WaitableRevealMessageQueue();

            //Block touch data
            var TouchDataListBlock = api017WaitableMessages.GetTouchData(id, deviceId, requestKeyId, target);
            TouchDataList.AddToMessageQueue(TouchDataListBlock);
            // The counter moves here before the await, so a later call builds a different id.
            idCount++;
            // RequestData gets a null packet, so the only way this call completes is through the
            // filter queue or the timeout.
            await revealHandler.RequestData(results, null, TouchDataList, timeout);
            return touchData as TouchData;
        }

        /// <summary>
        /// Sends the same opcode pair as RequestTouchData, but with a fixed four-byte tail after
        /// deviceId instead of the five-byte layout. The result uses the same "__ACK__" id and an
        /// empty filter queue.
        /// </summary>
        public async Task<RevealAck> StopTouchData(byte target, byte deviceId, int timeout = 2000)
        {
            List<IRevealData> results = new List<IRevealData>();
            RevealAck result = new RevealAck { MessageId = "__ACK__" };
            results.Add(result);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API017WaitableMessages.OpCodes.BROADCAST_TAGID, API017WaitableMessages.TagBroadcastOpCodes.SET_TAG_BROADCASTING, 0, target,
                                                      new byte[] { deviceId, 0xFF, 0, 100 });

            //Wait for ack
            await revealHandler.RequestData(results, ackPacket, new WaitableRevealMessageQueue(), timeout);
            // Returns the ack object after RequestData completes, whatever its state.
            return result;
        }


        /// <summary>
        /// Sends REMOTE_SERVICES sub-opcode 2, with externalFaultKey passed as the payload
        /// unchanged. The ack is filtered on the same opcode pair.
        /// </summary>
        public async Task<RevealAck> GenerateFault(byte target, byte[] externalFaultKey, int timeout = 2000)
        {
            string id = "GenerateFault" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block fault ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.REMOTE_SERVICES, 2);
            // The filter's opcode and sub-opcode repeat those of the packet below. Changing one
            // without the other would stop the ack from matching.
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.REMOTE_SERVICES, 2, 0, target, externalFaultKey);

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends REMOTE_SERVICES sub-opcode 3 with an empty payload, and waits for the matching
        /// ack.
        /// </summary>
        public async Task<RevealAck> ClearSavedFaults(byte target, int timeout = 2000)
        {
            string id = "ClearSavedFaults" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck { MessageId = "ACK" + id };
            results.Add(result);

            //Create response filter queue to receive just ack
            WaitableRevealMessageQueue responseFilterQueueAck = new WaitableRevealMessageQueue();

            //Block fault ack
            var ackMessageBlcok = api001WaitableMessages.RevealAck("ACK" + id, API001WaitableMessages.OpCodes.REMOTE_SERVICES, 3);
            responseFilterQueueAck.AddToMessageQueue(ackMessageBlcok);

            //Create packets
            RevealPacket ackPacket = new RevealPacket(API001WaitableMessages.OpCodes.REMOTE_SERVICES, 3, 0, target, new byte[] { });

            //Wait for ack
            idCount++;
            await revealHandler.SetData(results, ackPacket, responseFilterQueueAck, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// The steps run in order: deselect all, select the given indices, configure on-change
        /// behavior when requested, set the period, then
        /// enable. The first ack that is not Success is returned at once and the later steps are
        /// skipped. Every step uses its default timeout.
        /// </summary>
        public async Task<RevealAck> SetupVariableStream(byte target, VariableInfo[] variableStreamInfo, SetExtractionMethod method, bool onChangeBehavior, bool isPeriodic, ushort milliSecondPeriod)
        {
            // Each command is awaited before the next one is built. This keeps each step in order
            // and gives each call its own idCount suffix.
            RevealAck cmdResult = await DeselectAllVariables(target);
            // The check compares against RequestDataResult.READY. Any other value returns this
            // step's ack as the result of the whole setup.
            if(cmdResult.RequestResult != RequestDataResult.READY)
            {
                return cmdResult;
            }

            // Only the Index of each VariableInfo is sent, cast to byte, in array order. An empty
            // array leads to an empty selection payload.
            cmdResult = await SelectSpecificVariables(target, variableStreamInfo.Select(i => (byte)i.Index).ToArray());
            if (cmdResult.RequestResult != RequestDataResult.READY)
            {
                return cmdResult;
            }

            // The per-variable loop runs only when onChangeBehavior is true. So Convert.ToByte
            // below always yields 1 here.
            if (onChangeBehavior)
            {
                foreach (VariableInfo info in variableStreamInfo)
                {
                    // One ConfigureOnChangeBehavior command goes out per variable, in array order.
                    // The first non-READY ack ends the setup, and the remaining variables are left
                    // unconfigured.
                    cmdResult = await ConfigureOnChangeBehavior(target, (byte)info.Index, Convert.ToByte(onChangeBehavior));
                    if (cmdResult.RequestResult != RequestDataResult.READY)
                    {
                        return cmdResult;
                    }
                }
            }

            // The period is configured even when isPeriodic is false. Only the enable step below
            // depends on that flag.
            cmdResult = await SetupPeriodicPublication(target, method, milliSecondPeriod);
            if (cmdResult.RequestResult != RequestDataResult.READY)
            {
                return cmdResult;
            }

            // The enable ack is returned as it is, READY or not. This is the only step whose
            // status is not checked here.
            cmdResult = await EnablePeriodicData(target, Convert.ToByte(isPeriodic));

            return cmdResult;
        }

        /// <summary>
        /// Builds its id from target alone, as "vars" plus target, not from idCount. For example,
        /// target 3 gives "vars3" and "CKSUMvars3". No packet is sent, so this only waits for a
        /// variable stream message and its checksum.
        /// </summary>
        public async Task<VariableStreamData> GetVariableStreamData(byte target, VariableInfo[] variableStreamInfo, bool isLittleEndian = true, int timeout = 2000)
        {
            string id = "vars" + target;
            List<IRevealData> results = new List<IRevealData>();

            // The checksum result is registered so its message can be matched, but the caller only
            // gets back the variable stream object.
            IRevealData checksum = new CheckSumData { MessageId = "CKSUM" + id};
            results.Add(checksum);

            // VariableInfoList is a new List copied from the array, and IsLittleEndian is stored
            // with it.
            IRevealData varresult = new VariableStreamData { MessageId = id, VariableInfoList = variableStreamInfo.ToList(), IsLittleEndian = isLittleEndian};
            results.Add(varresult);

            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();

            var varmessageBlcok = api010WaitableMessages.VariableStreamWaitableMessage(id);
            responseFilterQueue.AddToMessageQueue(varmessageBlcok);

            varmessageBlcok = api010WaitableMessages.ChecksumWaitableMessage("CKSUM" + id);
            responseFilterQueue.AddToMessageQueue(varmessageBlcok);

            // The packet is null and the counter is left alone, so repeated calls for one target
            // reuse the same two ids.
            await revealHandler.RequestData(results, null, responseFilterQueue, timeout);
            return varresult as VariableStreamData;

        }

        /// <summary>
        /// Sends TRANSMISSION_STATUS_MESSAGE with the FAILURE_FLAGS sub-opcode and payload
        /// [motorId]. It registers waitables for both the ack and the flags reply.
        /// </summary>
        public async Task<FailureFlags> GetFailureFlags(byte target, byte motorId, int timeout = 2000)
        {
            string id = "FailureFlags" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck();
            result.MessageId = "ACK" + id;
            results.Add(result);

            // The variable is reassigned to the FailureFlags object, so the return below casts
            // this object and not the ack. The ack stays only in results.
            result = new FailureFlags();
            result.MessageId = id;
            results.Add(result);


            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            var failureFlagsResponseBlock = api221WaitableMessages.GetFailureFlagsWaitableMessage(id, motorId);
            responseFilterQueue.AddToMessageQueue(failureFlagsResponseBlock);

            //Get reveal ACK
            failureFlagsResponseBlock = api001WaitableMessages.RevealAck("ACK" + id, API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.FAILURE_FLAGS);
            // The ack filter reuses the API221 opcode pair with the "ACK" plus id key, alongside
            // the data filter keyed by the bare id.
            responseFilterQueue.AddToMessageQueue(failureFlagsResponseBlock);

            RevealPacket revealFailureFlagPacket = new RevealPacket(API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.FAILURE_FLAGS, 0, target,
                new byte[] { motorId });
            idCount++;
            await revealHandler.RequestData(results, revealFailureFlagPacket, responseFilterQueue, timeout);
            // Only the FailureFlags object reaches the caller, so the ack's outcome is not visible
            // from the return value.
            return result as FailureFlags;
        }

        /// <summary>
        /// Same two-result pattern as GetFailureFlags, using the MOTOR_STATUS sub-opcode and
        /// payload [motorId]. The returned object is the MotorStatus, not the ack.
        /// </summary>
        public async Task<MotorStatus> GetMotorStatus(byte target, byte motorId, int timeout = 2000)
        {
            string id = "MotorStatus" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck();
            result.MessageId = "ACK" + id;
            results.Add(result);

            result = new MotorStatus();
            result.MessageId = id;
            results.Add(result);


            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            var failureMotorStatusResponseBlock = api221WaitableMessages.GetMotorStatusWaitableMessage(id, motorId);
            responseFilterQueue.AddToMessageQueue(failureMotorStatusResponseBlock);

            //Get reveal ACK
            failureMotorStatusResponseBlock = api001WaitableMessages.RevealAck("ACK" + id, API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.MOTOR_STATUS);
            responseFilterQueue.AddToMessageQueue(failureMotorStatusResponseBlock);

            RevealPacket revealMotorStatusPacket = new RevealPacket(API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.MOTOR_STATUS, 0, target,
                new byte[] { motorId });
            idCount++;
            await revealHandler.RequestData(results, revealMotorStatusPacket, responseFilterQueue, timeout);
            return result as MotorStatus;
        }

        /// <summary>
        /// Same two-result pattern, using the EVENT sub-opcode and payload [motorId]. It returns
        /// the PublishEvent object.
        /// </summary>
        public async Task<PublishEvent> GetEvent(byte target, byte motorId, int timeout = 2000)
        {
            string id = "GetEvent" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck();
            result.MessageId = "ACK" + id;
            results.Add(result);

            result = new PublishEvent();
            result.MessageId = id;
            results.Add(result);


            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            var failureEventResponseBlock = api221WaitableMessages.GetEventWaitableMessage(id, motorId);
            responseFilterQueue.AddToMessageQueue(failureEventResponseBlock);

            //Get reveal ACK
            failureEventResponseBlock = api001WaitableMessages.RevealAck("ACK" + id, API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.EVENT);
            responseFilterQueue.AddToMessageQueue(failureEventResponseBlock);

            RevealPacket revealtEventPacket = new RevealPacket(API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.EVENT, 0, target,
                new byte[] { motorId });
            idCount++;
            await revealHandler.RequestData(results, revealtEventPacket, responseFilterQueue, timeout);
            return result as PublishEvent;
        }

        /// <summary>
        /// Uses the ANALOG_DATA sub-opcode with payload [motorId, analogChannel]. The id prefix is
        /// the same as in GetMotorStatus, so only the idCount suffix keeps the ids of the two
        /// methods apart.
        /// </summary>
        public async Task<AnalogData> GetAnalogData(byte target, byte motorId, byte analogChannel, int timeout = 2000)
        {
            string id = "MotorStatus" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck();

            result.MessageId = "ACK" + id;
            results.Add(result);

            result = new AnalogData();
            result.MessageId = id;
            results.Add(result);


            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            // The data filter takes both motorId and analogChannel, along with the id.
            var failureMotorStatusResponseBlock = api221WaitableMessages.GetAnalogDataWaitableMessage(id, motorId, analogChannel);
            responseFilterQueue.AddToMessageQueue(failureMotorStatusResponseBlock);

            //Get reveal ACK
            failureMotorStatusResponseBlock = api001WaitableMessages.RevealAck("ACK" + id, API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.ANALOG_DATA);
            responseFilterQueue.AddToMessageQueue(failureMotorStatusResponseBlock);

            RevealPacket revealMotorStatusPacket = new RevealPacket(API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.ANALOG_DATA, 0, target,
                new byte[] { motorId, analogChannel });
            idCount++;
            await revealHandler.RequestData(results, revealMotorStatusPacket, responseFilterQueue, timeout);
            return result as AnalogData;
        }

        /// <summary>
        /// Uses the PERIODIC_DATA_STATUS sub-opcode with an empty payload. As in the other status
        /// queries, it returns the data object and leaves the ack in results.
        /// </summary>
        public async Task<PeriodicDataStaus> GetPeriodicDataStatus(byte target, int timeout = 2000)
        {
            string id = "PeriodicDataStatus" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new RevealAck();
            result.MessageId = "ACK" + id;
            results.Add(result);

            result = new PeriodicDataStaus();
            result.MessageId = id;
            results.Add(result);


            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            var periodicDataStausResponseBlock = api221WaitableMessages.GetPeriodicDataStatusWaitableMessage(id);
            responseFilterQueue.AddToMessageQueue(periodicDataStausResponseBlock);

            //Get reveal ACK
            periodicDataStausResponseBlock = api001WaitableMessages.RevealAck("ACK" + id, API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.PERIODIC_DATA_STATUS);
            responseFilterQueue.AddToMessageQueue(periodicDataStausResponseBlock);

            RevealPacket revealMotorStatusPacket = new RevealPacket(API221WaitableMessages.OpCodes.TRANSMISSION_STATUS_MESSAGE, API221WaitableMessages.TransmissionStatusOpcodes.PERIODIC_DATA_STATUS, 0, target,
                new byte[] { });
            idCount++;
            await revealHandler.RequestData(results, revealMotorStatusPacket, responseFilterQueue, timeout);
            return result as PeriodicDataStaus;
        }

        /// <summary>
        /// Has no access modifier, so it is private to NucleusHandler. It registers a single result
        /// and a single waitable built from START_FVT and motorIndex, with no separate ack filter.
        /// </summary>
        async Task<StartMotorFVTResult> StartMotorFVT(byte target, byte motorIndex, int timeout = 2000)
        {
            string id = "StartMotorFVT" + idCount.ToString();
            List<IRevealData> results = new List<IRevealData>();

            IRevealData result = new StartMotorFVTResult();
            result.MessageId = id;
            results.Add(result);

            WaitableRevealMessageQueue responseFilterQueue = new WaitableRevealMessageQueue();
            var failureFlagsResponseBlock = api220WaitableMessages.GetMotorFVTCommandWaitableMessage(id, API220WaitableMessages.FVTCommands.START_FVT, motorIndex);
            responseFilterQueue.AddToMessageQueue(failureFlagsResponseBlock);

            // The packet uses GENERIC_MOTOR_CONTROL with FVT_CTRL, and the payload is
            // [FVT_COMMAND_ENABLED, motorIndex].
            RevealPacket revealFailureFlagPacket = new RevealPacket(API220WaitableMessages.OpCodes.GENERIC_MOTOR_CONTROL, API220WaitableMessages.GenericMotorCtrlOpCodes.FVT_CTRL, 0, target,
                new byte[] { API220WaitableMessages.MotorFVTCtrlOpCodes.FVT_COMMAND_ENABLED, motorIndex });
            idCount++;
            await revealHandler.RequestData(results, revealFailureFlagPacket, responseFilterQueue, timeout);
            return result as StartMotorFVTResult;
        }
    }
}

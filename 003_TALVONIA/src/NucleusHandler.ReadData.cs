/*
 * Asks one target device for one data set at a time and waits for the answer. Every method takes
 * the same steps in the same order. It builds a message id from the shared idCount counter and
 * creates an acknowledgement placeholder and an empty result object. It gets a queue of waitable
 * messages for the expected replies, builds the outgoing RevealPacket and passes list, packet and
 * queue to revealHandler.RequestData. The counter is advanced before the await, so a call started
 * during another one's wait gets a different id. The caller gets back the same result object that
 * went into the list, in whatever state RequestData left it.
 */
using TALVONIA.Reveal;
using TALVONIA.OpcodesResultData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalreLin.Packets;
using ZalreLin.Utilities.Logger;
using ZalreLin;

namespace TALVONIA
{
    /// <summary>
    /// This class contains all the methods that can be called to request data over nucleus interface
    /// </summary>
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        /// <summary>
        /// Requests HMI All GI Data
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<HmiAllGIData> GetAllHmiGIData(byte target, int timeout = 2000)
        {
            // The numeric suffix keeps ids apart between requests. With idCount at 7 this gives
            // "HmiAllGIData7", and the acknowledgement strings below become "ACKHmiAllGIData7".
            // The result object and the data waitable message both receive this id, so they must
            // be built from the same string.
            string revealDataId = "HmiAllGIData" + idCount;

            // The acknowledgement placeholder goes in first and the result object second.
            // RequestData receives this list together with the waitable queue and the outgoing
            // packet.
            List<IRevealData> hmiAllGIData = new List<IRevealData>();

            // The "ACK" prefix here must match the id given to the acknowledgement waitable
            // message below. If the two strings differ, the placeholder and the waitable message
            // refer to different ids.
            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            hmiAllGIData.Add(ackData);

            // This is the object the method returns. At this point it holds nothing but its
            // MessageId.
            IRevealData data = new HmiAllGIData() { MessageId = revealDataId };
            hmiAllGIData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Describes the expected data reply from the target. The 0xFF value passed here is the
            // same value sent as the single payload byte of outPacket below.
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetHmiGIDataWaitableMessage(target, 0xFF, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            // The acknowledgement waitable message is built from the ack id plus the opcode set
            // and opcode of the request. These are the same two values used for outPacket, so a
            // change to the opcode must be made in both places.
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqHmiAllGIData);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // Arguments in order: opcode set id, opcode, a 0x00 byte, the target byte, then the
            // payload. The payload here is one 0xFF byte.
            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqHmiAllGIData, (byte)0x00, target, new byte[] { 0xFF });

            // Incremented before the await, so a request started while this one is waiting takes
            // the next number instead of reusing this id.
            idCount++;

            // The timeout (2000 by default) is passed through unchanged. This method checks
            // neither the acknowledgement placeholder nor any outcome of the call, so a caller
            // cannot tell from here whether the result was filled.
            await revealHandler.RequestData(hmiAllGIData, outPacket, WRMQ, timeout);

            // data was created as HmiAllGIData, so the as cast always yields that same instance,
            // never null, whether or not it was populated.
            return data as HmiAllGIData;
        }

        /// <summary>
        /// Requests All Load Config
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<AllLoadConfig> GetAllLoadConfiguration(byte target, int timeout = 2000)
        {
            // Same id scheme as the other requests, so with idCount at 3 the id is
            // "AllLoadConfiguration3".
            string revealDataId = "AllLoadConfiguration" + idCount;

            List<IRevealData> loadConfigData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            loadConfigData.Add(ackData);

            IRevealData data = new AllLoadConfig() { MessageId = revealDataId };
            loadConfigData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Unlike the HMI GI request, the data waitable message here takes only the target and
            // the id, with no extra byte.
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetAllLoadConfigurationWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllLoadConfigurations);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The payload is empty. The request carries no parameter beyond the opcode and the
            // target.
            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllLoadConfigurations, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(loadConfigData, outPacket, WRMQ, timeout);

            return data as AllLoadConfig;
        }

        /// <summary>
        /// Requests All LLI Configuration
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<AllLLIConfig> GetAllLLIConfiguration(byte target, int timeout = 2000)
        {
            // The id prefix "AllLLIConfig" is what separates this request's placeholders and
            // waitable messages from those of GetHmiLLIConfiguration, which uses the same result
            // type.
            string revealDataId = "AllLLIConfig" + idCount;

            List<IRevealData> lliConfigData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lliConfigData.Add(ackData);

            IRevealData data = new AllLLIConfig() { MessageId = revealDataId };
            lliConfigData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetAllLLIConfigurationsWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            // ReqAllLLIConfigurations is used both here and in outPacket. The acknowledgement
            // waitable message and the request must name the same opcode.
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllLLIConfigurations);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The payload is empty, as for the other whole-table configuration requests.
            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllLLIConfigurations, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lliConfigData, outPacket, WRMQ, timeout);

            return data as AllLLIConfig;
        }

        /// <summary>
        /// Requests All GI Configuration
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<AllGIConfig> GetAllGIConfiguration(byte target, int timeout = 2000)
        {
            // Builds the id from the current counter value; the increment comes later, just before
            // the await.
            string revealDataId = "AllGIConfig" + idCount;

            List<IRevealData> giConfigData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            giConfigData.Add(ackData);

            IRevealData data = new AllGIConfig() { MessageId = revealDataId };
            giConfigData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // The GI configuration reply is described by its own waitable builder, which takes
            // only the target and the id.
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetAllGIConfigurationsWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllGIConfigurations);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The opcode is ReqAllGIConfigurations with an empty payload. It matches the opcode
            // given to the acknowledgement waitable message above.
            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllGIConfigurations, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(giConfigData, outPacket, WRMQ, timeout);

            return data as AllGIConfig;
        }

        /// <summary>
        /// Requests HMI LLI Configuration
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<AllLLIConfig> GetHmiLLIConfiguration(byte target, int timeout = 2000)
        {
            // The prefix differs from GetAllLLIConfiguration, while the result type is the same.
            string revealDataId = "HmiLLIConfig" + idCount;

            List<IRevealData> hmiLliConfigData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            hmiLliConfigData.Add(ackData);

            // The result object is an AllLLIConfig, the same type GetAllLLIConfiguration returns.
            // What differs is the waitable builder, the opcode ReqAllHmiLLIConfigurations and the
            // id prefix.
            IRevealData data = new AllLLIConfig() { MessageId = revealDataId };
            hmiLliConfigData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetHmiLLIConfigurationsWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllHmiLLIConfigurations);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The payload is empty. The opcode here must stay equal to the one used for the
            // acknowledgement waitable message.
            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllHmiLLIConfigurations, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(hmiLliConfigData, outPacket, WRMQ, timeout);

            return data as AllLLIConfig;
        }

        /// <summary>
        /// Requests HMI GI Configuration
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<HmiGIConfig> GetHmiGIConfiguration(byte target, int timeout = 2000)
        {
            // Same id scheme; for example, idCount 12 gives "HmiGIConfig12".
            string revealDataId = "HmiGIConfig" + idCount;

            List<IRevealData> hmiGiConfigData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            hmiGiConfigData.Add(ackData);

            IRevealData data = new HmiGIConfig() { MessageId = revealDataId };
            hmiGiConfigData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // The expected reply comes from GetHmiGIConfigurationsWaitableMessage, paired below
            // with the ReqAllHmiGIConfigurations acknowledgement.
            Reveal.WaitableRevealMessage WRM = api005WaitableMessages.GetHmiGIConfigurationsWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllHmiGIConfigurations);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            RevealPacket outPacket = new RevealPacket((byte)API005AppCommands.OPCODESETID, (byte)API05OpCodes.ReqAllHmiGIConfigurations, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(hmiGiConfigData, outPacket, WRMQ, timeout);

            // Returns the HmiGIConfig created above, filled or not.
            return data as HmiGIConfig;
        }

        /// <summary>
        /// Requests cycle number data
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<CycleNumberData> GetNumberOfCycle(byte target, int timeout = 2000)
        {
            // From here on, requests use the api011 waitable builders and the API011 opcode set
            // instead of API005.
            string revealDataId = "GetCycleNumber" + idCount;

            List<IRevealData> lstCycleNumberData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstCycleNumberData.Add(ackData);

            IRevealData data = new CycleNumberData() { MessageId = revealDataId };
            lstCycleNumberData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetCycleNumberWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            // The acknowledgement waitable message must use the API011 opcode set, the same set as
            // outPacket, or it will not describe the request that was sent.
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqCycleNumber);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // Cycle number requests carry no payload.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqCycleNumber, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstCycleNumberData, outPacket, WRMQ, timeout);

            return data as CycleNumberData;
        }

        /// <summary>
        /// Requests status data
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<StatusData> GetStatusData(byte target, int timeout = 2000)
        {
            // Same sequence as the cycle number request, with a different id prefix and opcode.
            string revealDataId = "StatusData" + idCount;

            List<IRevealData> lstStatusData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstStatusData.Add(ackData);

            IRevealData data = new StatusData() { MessageId = revealDataId };
            lstStatusData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // The status data reply is described by GetStatusDataWaitableMessage, built from the
            // target and the id only.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetStatusDataWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqStatusData);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The opcode is ReqStatusData with an empty payload.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqStatusData, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstStatusData, outPacket, WRMQ, timeout);

            return data as StatusData;
        }

        /// <summary>
        /// Requests regulation data
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<RegulationsData> GetRegulationsData(byte target, int timeout = 2000)
        {
            // Each request builds its own placeholder list and queue, so concurrent requests share
            // only the idCount counter.
            string revealDataId = "RegulationsData" + idCount;

            List<IRevealData> lstRegulationsData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstRegulationsData.Add(ackData);

            IRevealData data = new RegulationsData() { MessageId = revealDataId };
            lstRegulationsData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // The regulations reply waitable message takes only the target and the id. The per-id
            // variant, GetRegulationById, adds the function id.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetRegulationsDataWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqRegulationsData);//parial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The opcode is ReqRegulationsData with an empty payload.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqRegulationsData, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstRegulationsData, outPacket, WRMQ, timeout);

            return data as RegulationsData;
        }

        /// <summary>
        /// Requests system mode
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<SystemMode> GetSystemMode(byte target, int timeout = 2000)
        {
            // Same id scheme; for example, idCount 0 gives "SystemMode0".
            string revealDataId = "SystemMode" + idCount;

            List<IRevealData> lstRegulationsData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstRegulationsData.Add(ackData);

            IRevealData data = new SystemMode() { MessageId = revealDataId };
            lstRegulationsData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Pairs GetSystemModeWaitableMessage with a ReqSystemMode acknowledgement, the same
            // opcode used in outPacket.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetSystemModeWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqSystemMode);//parial waitable message
            WRMQ.AddToMessageQueue(WRM);

            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqSystemMode, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstRegulationsData, outPacket, WRMQ, timeout);
            
            // Runs only after RequestData has completed, and the null-conditional skips it when
            // logger is null. The timestamp is local time converted to a string.
            logger?.Info("GetSystemMode", target, timeout, DateTime.Now.ToString());

            return data as SystemMode;
        }

        /// <summary>
        /// Requests regulation by id
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="functionId">Id of the regulation to storage</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<RegulationById> GetRegulationById(byte target, byte functionId, int timeout = 2000)
        {
            // Same id scheme as the other requests; functionId does not appear in the id.
            string revealDataId = "RegulationById" + idCount;

            List<IRevealData> lstRegulationsData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstRegulationsData.Add(ackData);

            IRevealData data = new RegulationById() { MessageId = revealDataId };
            lstRegulationsData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // functionId is given to the waitable builder here and is also the only payload byte
            // of outPacket below. Both must receive the same value.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetRegulationByIdWaitableMessage(target, functionId, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqRegulationById);//parial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The payload is one byte, the requested functionId. For example, functionId 5 sends {
            // 0x05 }.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqRegulationById, (byte)0x00, target, new byte[] { functionId });

            idCount++;

            await revealHandler.RequestData(lstRegulationsData, outPacket, WRMQ, timeout);

            return data as RegulationById;
        }

        /// <summary>
        /// Requests status structure
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public async Task<StatusStructure> GetStatusStructure(byte target, int timeout = 2000)
        {
            // The id uses the prefix "StatusStructure" and the current counter value.
            string revealDataId = "StatusStructure" + idCount;

            List<IRevealData> lstStatusStructure = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstStatusStructure.Add(ackData);

            IRevealData data = new StatusStructure() { MessageId = revealDataId };
            lstStatusStructure.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Pairs GetStatusStructureWaitableMessage with a ReqStatusStructure acknowledgement.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetStatusStructureWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqStatusStructure);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The status structure request carries no payload.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqStatusStructure, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstStatusStructure, outPacket, WRMQ, timeout);

            return data as StatusStructure;
        }

        /// <summary>
        /// Follows the same steps as the other requests but builds the list with a collection
        /// initializer. The counter is advanced right after the id is built. Because revealDataId
        /// is already captured, moving the increment does not change the id this call uses.
        /// </summary>
        public async Task<FunctionsId> GetFunctionsId(byte target, int timeout = 2000)
        {
            string revealDataId = "FunctionsId" + idCount;


            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            IRevealData data = new FunctionsId() { MessageId = revealDataId };

            List<IRevealData> revealDataList = new List<IRevealData>()
            {
                ackData,
                data
            };
            idCount++;
            Reveal.WaitableRevealMessageQueue messageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage waitableMessage = api011WaitableMessages.GetFunctionsIdWaitableMessage(target, revealDataId);
            messageQueue.AddToMessageQueue(waitableMessage);
            // The acknowledgement waitable message uses ReqAllFunctions, the same opcode sent in
            // revealPacket.
            waitableMessage = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqAllFunctions);//parial waitable message
            messageQueue.AddToMessageQueue(waitableMessage);

            // The functions request carries an empty payload.
            RevealPacket revealPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqAllFunctions, (byte)0x00, target, new byte[] { });

            

            await revealHandler.RequestData(revealDataList, revealPacket, messageQueue, timeout);

            return data as FunctionsId;
        }

        /// <summary>
        /// Gets all cycles names of a compartment
        /// </summary>
        /// <param name="target">Target of the request</param>
        /// <param name="compartment">Target Compartment for the Cycle Data</param>
        /// <param name="timeout">Timeout for the operation</param>
        /// <returns></returns>
        public async Task<CycleNames> GetCycleNames(byte target, byte compartment, int timeout = 2000)
        {
            // The id does not include the compartment, so two calls for different compartments are
            // told apart only by the counter suffix.
            string revealDataId = "CycleNames" + idCount;

            List<IRevealData> cycleNamesRevealData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            cycleNamesRevealData.Add(ackData);

            IRevealData data = new CycleNames() { MessageId = revealDataId };
            cycleNamesRevealData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // compartment is passed to the waitable builder and is also the payload byte below.
            Reveal.WaitableRevealMessage WRM = api011WaitableMessages.GetCycleNamesWaitableMessage(target, compartment, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqCycleDataById);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The opcode is ReqCycleDataById, and the single payload byte is the compartment. For
            // example, compartment 2 sends { 0x02 }.
            RevealPacket outPacket = new RevealPacket((byte)API011AppCommands.OPCODESETID, (byte)API11OpCodes.ReqCycleDataById, (byte)0x00, target, new byte[] { compartment });

            idCount++;

            await revealHandler.RequestData(cycleNamesRevealData, outPacket, WRMQ, timeout);

            return data as CycleNames;
        }

        /// <summary>
        /// Retrieves an specific fault code stored on the appliance database
        /// </summary>
        /// <param name="target">Target of the request</param>
        /// <param name="faultIndex">Index to storage</param>
        /// <param name="timeout">Timeout for the operation</param>
        /// <returns></returns>
        public async Task<SavedFaultCode> GetFaultCode(byte target, byte faultIndex, int timeout = 2000)
        {
            // The postfix increment inside the concatenation uses the current value for the id and
            // then advances the counter. With idCount at 4 the id is "SavedFaultCode4" and idCount
            // becomes 5.
            string revealDataId = "SavedFaultCode" + idCount++;

            List<IRevealData> revealDataList = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            revealDataList.Add(ackData);

            // FaultIndex is set up front, so the returned object carries the requested index even
            // though the index is not part of the id.
            IRevealData data = new SavedFaultCode() { MessageId = revealDataId, FaultIndex = faultIndex };
            revealDataList.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Uses the api018 waitable builders and, below, the API018 opcode set.
            Reveal.WaitableRevealMessage WRM = api018WaitableMessages.GetSavedFaultCodeWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.AppReqSavedFaultCode);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The single payload byte is the requested faultIndex. For example, index 3 sends {
            // 0x03 } with opcode AppReqSavedFaultCode.
            RevealPacket outPacket = new RevealPacket((byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.AppReqSavedFaultCode,
                (byte)0x00, target, new byte[] { faultIndex });

            idCount++;

            await revealHandler.RequestData(revealDataList, outPacket, WRMQ, timeout);

            return data as SavedFaultCode;
        }

        /// <summary>
        /// Retrieves all fault code stored on the appliance database
        /// </summary>
        /// <param name="target">Target of the request</param>
        /// <param name="timeout">Timeout for the operation</param>
        /// <returns></returns>
        public async Task<AllSavedFaultCodes> GetAllStoredFaultCodes(byte target, int timeout = 2000)
        {
            // The counter is read for the id and advanced in the same expression.
            string revealDataId = "AllSavedFaultCode" + idCount++;

            List<IRevealData> revealDataList = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            revealDataList.Add(ackData);

            // The result type is AllSavedFaultCodes, while the waitable builder and opcode below
            // are the ones GetFaultCode uses.
            IRevealData data = new AllSavedFaultCodes() { MessageId = revealDataId };
            revealDataList.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage WRM = api018WaitableMessages.GetSavedFaultCodeWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.AppReqSavedFaultCode);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // Same opcode as GetFaultCode. The difference is the payload, which is the single byte
            // 0xFF instead of a specific index.
            RevealPacket outPacket = new RevealPacket((byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.AppReqSavedFaultCode,
                (byte)0x00, target, new byte[] { 0xFF });

            idCount++;


            await revealHandler.RequestData(revealDataList, outPacket, WRMQ, timeout);

            return data as AllSavedFaultCodes;
        }

        /// <summary>
        /// Gets Diagnostics configuration of the Appliance
        /// </summary>
        /// <param name="target">Target of the request</param>
        /// <param name="timeout">Timeout for the operation</param>
        /// <returns></returns>
        public async Task<DiagnosticConfig> GetDiagnosticsConfig(byte target, int timeout = 2000)
        {
            // The id is taken from the current counter value, which is then advanced in the same
            // expression.
            string revealDataId = "DiagnosticConfig" + idCount++;

            List<IRevealData> revealDataList = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            revealDataList.Add(ackData);

            IRevealData data = new DiagnosticConfig() { MessageId = revealDataId };
            revealDataList.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // Pairs GetDiagnosticConfigWaitableMessage with a ReqDiagConfig acknowledgement, the
            // same opcode sent in outPacket.
            Reveal.WaitableRevealMessage WRM = api018WaitableMessages.GetDiagnosticConfigWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.ReqDiagConfig);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The diagnostics configuration request carries no payload.
            RevealPacket outPacket = new RevealPacket((byte)API018AppCommands.OPCODESETID, (byte)API18OpCodes.ReqDiagConfig,
                (byte)0x00, target, new byte[] { });

            idCount++;


            await revealHandler.RequestData(revealDataList, outPacket, WRMQ, timeout);

            return data as DiagnosticConfig;
        }

        /// <summary>
        /// Get XLAID Statistics 
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="requestedSection">Section of statistics</param>
        /// <param name="timeout">Timeout operation</param>
        /// <returns></returns>
        public async Task<Statistics> GetStatisticsData(byte target, byte requestedSection, int timeout = 2000)
        {
            // The id is built from the current counter value, which is advanced in the same
            // expression.
            string revealDataId = "Statistics" + idCount++;

            List<IRevealData> revealDataList = new List<IRevealData>();

            // This acknowledgement placeholder uses the fixed id "__ACK__" rather than "ACK" plus
            // revealDataId, unlike the other requests in this class.
            IRevealData ackData = new RevealAck() { MessageId = "__ACK__" };
            revealDataList.Add(ackData);

            IRevealData data = new Statistics() { MessageId = revealDataId };
            revealDataList.Add(data);

            // The whole queue comes from GetStatisticsWaitableMessage, built from the target,
            // requestedSection and the id. No acknowledgement waitable message is added here.
            Reveal.WaitableRevealMessageQueue WRMQ = api018WaitableMessages.GetStatisticsWaitableMessage(target, requestedSection, revealDataId);
            
            // The single payload byte is requestedSection. For example, section 1 sends { 0x01 }.
            RevealPacket outPacket = new RevealPacket((byte)API018AppCommands.OPCODESETID, (byte)API018AppCommands.ReqStatistics,
                (byte)0x00, target, new byte[] { requestedSection });

            idCount++;

            await revealHandler.RequestData(revealDataList, outPacket, WRMQ, timeout);

            return data as Statistics;
        }

        /// <summary>
        /// Static Appliance Info Opcodes
        /// Request an appliance Data Set
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="timeout">Timeout operation</param>
        /// <returns></returns>
        public async Task<ApplianceData> GetApplianceData(byte target, int timeout = 2000)
        {
            // Same id scheme; for example, idCount 9 gives "Appliancedata9".
            string revealDataId = "Appliancedata" + idCount;

            List<IRevealData> lstApplianceData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstApplianceData.Add(ackData);

            IRevealData data = new ApplianceData() { MessageId = revealDataId };
            lstApplianceData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // From here on, requests use the api019Type5V0WaitableMessages builders with the
            // API019 opcode set.
            Reveal.WaitableRevealMessage WRM = api019Type5V0WaitableMessages.GetAppliancedataWaitableMessage(target, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqApplianceData);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The appliance data request carries an empty payload. ReqApplianceData matches the
            // acknowledgement waitable message above.
            RevealPacket outPacket = new RevealPacket((byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqApplianceData, (byte)0x00, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(lstApplianceData, outPacket, WRMQ, timeout);

            return data as ApplianceData;
        }

        /// <summary>
        /// Static Appliance Info Opcodes
        /// Request a specific Board data set.
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="boardIndex">Board to request</param>
        /// <param name="timeout">Timeout operation</param>
        /// <returns></returns>
        public async Task<BoardData> GetBoardData(byte target, byte boardIndex, int timeout = 2000)
        {
            // The id does not include boardIndex. Only the counter suffix tells separate board
            // requests apart.
            string revealDataId = "BoardData" + idCount;

            List<IRevealData> lstBoardData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstBoardData.Add(ackData);

            IRevealData data = new BoardData() { MessageId = revealDataId };
            lstBoardData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // boardIndex is passed to the waitable builder and is also the payload byte below.
            Reveal.WaitableRevealMessage WRM = api019Type5V0WaitableMessages.GetBoardDataWaitableMessage(target, boardIndex, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqBoardData);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The single payload byte is boardIndex. For example, board 2 sends { 0x02 } with
            // opcode ReqBoardData.
            RevealPacket outPacket = new RevealPacket((byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqBoardData, (byte)0x00, target, new byte[] { boardIndex });

            idCount++;

            await revealHandler.RequestData(lstBoardData, outPacket, WRMQ, timeout);

            return data as BoardData;
        }

        /// <summary>
        /// Static Appliance Info Opcodes
        /// Request a Project data set.
        /// </summary>
        /// <param name="target">Packet target</param>
        /// <param name="boardIndex">Board to request</param>
        /// <param name="projectIndex">Project to request</param>
        /// <param name="timeout">Timeout operation</param>
        /// <returns></returns>
        public async Task<ProjectData> GetProjectData(byte target, byte boardIndex, byte projectIndex, int timeout = 2000)
        {
            // Same id scheme; neither index becomes part of the id.
            string revealDataId = "ProjectData" + idCount;

            List<IRevealData> lstProjectData = new List<IRevealData>();

            IRevealData ackData = new RevealAck() { MessageId = "ACK" + revealDataId };
            lstProjectData.Add(ackData);

            IRevealData data = new ProjectData() { MessageId = revealDataId };
            lstProjectData.Add(data);

            Reveal.WaitableRevealMessageQueue WRMQ = new Reveal.WaitableRevealMessageQueue();
            // The waitable builder receives boardIndex and projectIndex in the same order as they
            // appear in the payload below.
            Reveal.WaitableRevealMessage WRM = api019Type5V0WaitableMessages.GetProjectDataWaitableMessage(target, boardIndex, projectIndex, revealDataId);
            WRMQ.AddToMessageQueue(WRM);
            WRM = api001WaitableMessages.RevealAck("ACK" + revealDataId, (byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqProjectData);//partial waitable message
            WRMQ.AddToMessageQueue(WRM);

            // The payload is two bytes, board first and project second. For example, board 1 and
            // project 3 send { 0x01, 0x03 }.
            RevealPacket outPacket = new RevealPacket((byte)API019AppCommands.OPCODESETID, (byte)API19OpCodes.ReqProjectData, (byte)0x00, target, new byte[] { boardIndex, projectIndex });

            idCount++;

            await revealHandler.RequestData(lstProjectData, outPacket, WRMQ, timeout);

            // Returns the ProjectData created above. It was handed to RequestData inside
            // lstProjectData.
            return data as ProjectData;
        }
    }
}

/*
 * Wraps a RevealHandler built on the given device, turning ServiceLibRequestData into RevealPacket
 * objects and ServiceLibResponseData into single-message wait queues. It offers three paths: send
 * and await an acknowledgment, send and wait for a matching reply, or wait for a bus message with
 * a given API and opcode without sending anything. Each path builds a fresh ServiceLibResponseData
 * whose IsResponseSuccess stays false unless the handler reports READY. Exceptions are logged and
 * swallowed, so callers see a failed response rather than a throw.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Common;
using ZalreLin.Packets;
using TALVONIA.Reveal;

namespace ServiceModuleLibrary
{
    class RevealHelper : IRevealHelper, IServiceModHelper
    {
        private RevealHandler _revealHandler;

        public RevealHelper(IDevice device)
        {
            _revealHandler = new RevealHandler(device, false);
            // Polls up to 11 times, 500 ms apart, for about 5 seconds at most: waitCnt 10 is
            // checked, then decremented after each delay until the check at 0 returns. The
            // constructor returns whether or not the receive task ever reached Running.
            int waitCnt = 10;
            while(true)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo($"_revealHandler -  RXStatus : {_revealHandler.RXTaskStatus}");
                if (_revealHandler.RXTaskStatus == TaskStatus.Running ||  waitCnt <= 0)
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo($"_revealHandler -  RXStatus : {_revealHandler.RXTaskStatus}");
                    return;
                }
                waitCnt--;
                // This is a blocking wait on the constructing thread, not an await.
                Task.Delay(500).Wait();
            }
        }

        #region RevealHandlers Reveal Data
        public async Task<ServiceLibResponseData> SendDataAsync(ServiceLibRequestData reqData)
        {
            ServiceLibResponseData responseData = new ServiceLibResponseData();
            try
            {
                RevealPacket revPacket = PopulateRevealPacket(reqData);
                // The acknowledgment is waited for up to 2000 ms, and only its API and opcode are
                // copied; it carries no payload into the result.
                var ackResult = await _revealHandler.SendMessage(revPacket, 2000);
                if (ackResult.RequestResult == RequestDataResult.READY)
                {
                    responseData.Api = ackResult.API;
                    responseData.OpCode = ackResult.Opcode;
                    responseData.IsResponseSuccess = true;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("RevealHelper::SendDataAsync(), Exception", ex);
            }
            return responseData;
        }

        public async Task<ServiceLibResponseData> SendReqAndGetRespAsync(ServiceLibRequestData reqData, ServiceLibResponseData respJsonData)
        {
            ServiceLibResponseData responseData = new ServiceLibResponseData();
            try
            {
                RevealPacket revRequestPacket = PopulateRevealPacket(reqData);

                var responseMesgQueue = PopulateResponseMessageQueue(respJsonData, "Response");

                // ResponseTimeout is multiplied by 1000, so it is read as seconds; for example, 3
                // becomes 3000 ms. Single throws unless exactly one result has the id "Response",
                // which must match the id passed to PopulateResponseMessageQueue; that exception
                // is caught below and the default response is returned.
                var revealData = (await _revealHandler.RequestData(revRequestPacket, responseMesgQueue, reqData.ResponseTimeout *1000, null)).Single(r => r.MessageId == "Response");
                if (revealData.RequestResult == RequestDataResult.READY)
                {
                    responseData.Api = revealData.API;
                    responseData.IsFeedback = revealData.IsFeedback;
                    responseData.OpCode = revealData.OpCode;
                    responseData.PayLoads = revealData.PayLoad;
                    responseData.IsResponseSuccess = true;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("RevealHelper::SendReqAndGetRespAsync(), Exception", ex);
            }
            return responseData;
        }
        #endregion

        private RevealPacket PopulateRevealPacket(ServiceLibRequestData reqData)
        {
            // Source is always Constants.requestSource; the destination, API, opcode and payload
            // come from the request.
            return new RevealPacket()
            {
                Destination = reqData.Node,
                Source = Constants.requestSource,
                API = reqData.Api,
                OpCode = reqData.OpCode,
                PayLoad = reqData.PayLoads
            };
        }

        private WaitableRevealMessageQueue PopulateResponseMessageQueue(ServiceLibResponseData respJsonData, string messageId)
        {
            WaitableRevealMessage message = new WaitableRevealMessage(messageId);
            // The expected API, opcode and feedback flag are applied only when both Api and OpCode
            // are positive; otherwise the message keeps the values set by its constructor.
            if (respJsonData.Api > 0 && respJsonData.OpCode > 0)
            {
                message.IsFeedback = respJsonData.IsFeedback;
                message.API = respJsonData.Api;
                message.OpCode = respJsonData.OpCode;
            }
            // IgnoreLength is set on every queued message, both here and in ReadDataFromBus.
            message.IgnoreLength = true;
            WaitableRevealMessageQueue messageQueue = new WaitableRevealMessageQueue();
            messageQueue.AddToMessageQueue(message);
            return messageQueue;
        }

        #region This method will read WiN bus data based on ApId and OpCode.

        /// <summary>
        /// Sends nothing and waits up to 2000 ms for a message with resData's API and opcode.
        /// Unlike PopulateResponseMessageQueue, it applies them even when they are zero.
        /// </summary>
        public async Task<ServiceLibResponseData> ReadDataFromBus(ServiceLibResponseData resData)
        {
            ServiceLibResponseData responseData = new ServiceLibResponseData();
            try
            {
                var waitMsg = new WaitableRevealMessage("WINBusData");
                waitMsg.API = resData.Api;
                waitMsg.OpCode = resData.OpCode;
                waitMsg.IgnoreLength = true;

                WaitableRevealMessageQueue _revealMessageQueue = new WaitableRevealMessageQueue();
                _revealMessageQueue.AddToMessageQueue(waitMsg);
                var revealData = (await _revealHandler.WaitMessage(_revealMessageQueue, 2000)).Single(r => r.MessageId == "WINBusData");
                if (revealData.RequestResult == RequestDataResult.READY)
                {
                    responseData.Api = revealData.API;
                    responseData.IsFeedback = revealData.IsFeedback;
                    responseData.OpCode = revealData.OpCode;
                    responseData.PayLoads = revealData.PayLoad;
                    responseData.IsResponseSuccess = true;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("RevealHelper::ReadDataFromBus(), GetWINBusResponse Exception", ex);
            }
            return responseData;
        }
        #endregion

        #region Implementing IDisposable
        public void Dispose()
        {
            // The handler is nulled after disposal, so a second Dispose call does nothing.
            _revealHandler?.Dispose();
            _revealHandler = null;
        }
        #endregion
    }
}

/*
 * Stands in for the Reveal bus helper: each request is logged as hex and answered after a delay
 * with a successful response that echoes the request's Api and OpCode. SendReqAndGetRespAsync
 * waits the request's own ResponseTimeout and returns a fixed payload for one Api/OpCode pair and
 * random bytes for all others. No state is kept between calls, and both private Populate methods
 * only build ZalreLin objects from request or response data.
 */
using TALVONIA;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;

namespace ServiceModuleLibrary
{
    internal class MockRevealHelper : IRevealHelper, IServiceModHelper
    {
        #region Constructor

        public MockRevealHelper()
        {
        }

        const string _tag = "MockServiceLib";

        #endregion

        #region IRevealHelper implementations

        /// <summary>
        /// Answers after 500 ms with no payload and IsFeedback left at its default.
        /// </summary>
        public async Task<ServiceLibResponseData> SendDataAsync(ServiceLibRequestData request)
        {
            LogRequest(request, "SendDataAsync");
            await Task.Delay(500);
            return new ServiceLibResponseData
            {
                Api = request.Api,
                OpCode = request.OpCode,
                IsResponseSuccess = true
            };
        }

        /// <summary>
        /// Formats as uppercase hex without leading zeros: Api 19, OpCode 3, PayLoads {10, 255}
        /// logs "13, 3, A, FF". PayLoads must not be null, since foreach over null throws.
        /// </summary>
        private void LogRequest(ServiceLibRequestData request, string reqType)
        {
            string message = request.Api.ToString("X") + ", " + request.OpCode.ToString("X");
            foreach (var item in request.PayLoads)
            {
                message += ", " + item.ToString("X");
            }
            SimulatorLog("Sending Request : " + reqType + " : " + message);
        }

        private void SimulatorLog(string message)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo(_tag + " : " + message);
        }

        public async Task<ServiceLibResponseData> SendReqAndGetRespAsync(ServiceLibRequestData request, ServiceLibResponseData respJsonData)
        {
            LogRequest(request, "SendReqAndGetRespAsync");
            // The delay is the caller's full ResponseTimeout, so a long timeout makes every mock
            // answer just as slow.
            await Task.Delay(request.ResponseTimeout);
            ServiceLibResponseData ServiceLibResponse = new ServiceLibResponseData();
            ServiceLibResponse.Api = request.Api;
            ServiceLibResponse.IsFeedback = true;
            ServiceLibResponse.OpCode = request.OpCode;
            // Only Api 0x13 with OpCode 0x03 gets this fixed 10-byte payload; every other pair
            // gets 15 random bytes.
            if (request.Api == 0x13 && request.OpCode == 0x03)
            {
                ServiceLibResponse.PayLoads = new byte[]{ 0x09, 0x57, 0x45, 0x45, 0x37, 0x35, 0x30, 0x48, 0x30, 0x48  };
            }
            else
            {
                ServiceLibResponse.PayLoads = RandomBytes();
            }
            ServiceLibResponse.IsResponseSuccess = true;
            return ServiceLibResponse;
        }

        /// <summary>
        /// Copies node, Api, OpCode and payload into a RevealPacket, with the source taken from
        /// Constants.requestSource.
        /// </summary>
        private RevealPacket PopulateRevealPacket(ServiceLibRequestData reqData)
        {
            return new RevealPacket
            {
                Destination = reqData.Node,
                Source = Constants.requestSource,
                API = reqData.Api,
                OpCode = reqData.OpCode,
                PayLoad = reqData.PayLoads
            };
        }

        private WaitableRevealMessageQueue PopulateResponseMessageQueue(ServiceLibResponseData respJsonData)
        {
            WaitableRevealMessage waitableRevealMessage = new WaitableRevealMessage("Response");
            // Api and OpCode are copied only when both are non-zero; with Api 0x13 and OpCode 0,
            // neither is set and the message keeps its defaults.
            if (respJsonData.Api != 0x00 && respJsonData.OpCode != 0x00)
            {
                waitableRevealMessage.API = respJsonData.Api;
                waitableRevealMessage.OpCode = respJsonData.OpCode;
            }
            waitableRevealMessage.IgnoreLength = true;

            WaitableRevealMessageQueue waitableRevealMessageQueue = new WaitableRevealMessageQueue();
            waitableRevealMessageQueue.AddToMessageQueue(waitableRevealMessage, false);
            return waitableRevealMessageQueue;
        }

        /// <summary>
        /// Echoes the Api and OpCode of the passed response with 15 random payload bytes after 500
        /// ms.
        /// </summary>
        public async Task<ServiceLibResponseData> ReadDataFromBus(ServiceLibResponseData reqData)
        {
            await Task.Delay(500);
            return new ServiceLibResponseData
            {
                Api = reqData.Api,
                IsFeedback = true,
                OpCode = reqData.OpCode,
                PayLoads = RandomBytes(),
                IsResponseSuccess = true,
            };
        }

        public byte[] RandomBytes()
        {
            var rnd = new Random();
            byte[] data = new byte[15];
            rnd.NextBytes(data);
            return data;
        }

        public void Dispose()
        {
            SimulatorLog("MockRevealHelper:Dispose function");
        }
        #endregion
    }
}

/*
 * Extends IServiceModHelper with request and response exchange: sending a request, sending one and
 * reading back a response given a response object, and reading data from the bus.
 */
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface IRevealHelper : IServiceModHelper
    {
        Task<ServiceLibResponseData> SendDataAsync(ServiceLibRequestData reqData);
        Task<ServiceLibResponseData> SendReqAndGetRespAsync(ServiceLibRequestData reqData, ServiceLibResponseData respJsonData);
        Task<ServiceLibResponseData> ReadDataFromBus(ServiceLibResponseData resData);
    }
}

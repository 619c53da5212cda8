/*
 * HTTP client contract in which InitSession supplies an ISession and DestroySession drops it.
 * Methods named Authenticated take no token argument, unlike PostRequestWithBearer, which receives
 * its token explicitly. Authenticated posts and downloads require request bodies derived from
 * BaseRequest; downloads take a target path, uploads take extra headers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;

namespace ServiceApp.Core.Interfaces
{
    public interface IApiClient
    {
        void InitSession(ISession session);
        void DestroySession();

        Task<TResult> GetRequestAuthenticated<TResult>(string resource);
        Task<TResult> PostRequest<TResult>(string resource, object requestBody);
        Task<TResult> PostRequestWithBearer<TResult>(string resource, object requestBody, string token);
        Task<TResult> PostRequestAuthenticated<TResult, TParam>(string resource, TParam requestBody) where TParam : BaseRequest;

        Task<string> DownloadFileAuthenticated<TParam>(string resource, string filePath, TParam requestBody) where TParam : BaseRequest;
        Task UploadFileAuthenticated(string resource, string filePath, IDictionary<string, string> additionalHeaders);
    }
}

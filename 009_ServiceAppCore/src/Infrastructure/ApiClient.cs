/*
 * Wraps one shared HttpClient for JSON calls to the API base address, and for authenticated file
 * download and upload. Each public call first checks connectivity through connectionService.
 * Authenticated calls also make sure a session exists and put session.TbdbToken on the request. On
 * an HTTP 401 they ask the resolved IAuthenticationService to reconnect and retry once, throwing
 * SessionInvalidException if the retry is also rejected. The session field is shared state, set by
 * InitSession and cleared by DestroySession, and transport, timeout and JSON failures all become
 * ApiException with a type callers can switch on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;

using IoCProvider = MvvmCross.Mvx;

namespace ServiceApp.Core.Infrastructure
{
    public class ApiClient : IApiClient
    {
        private readonly IConnectionService connectionService;
        /// <summary>
        /// Read for its TbdbToken by every authenticated call; it is null before InitSession or
        /// after DestroySession, and in that case EnsureValidSession triggers a reconnect first.
        /// </summary>
        private ISession session;

        /// <summary>
        /// Every resource string passed to a request is resolved against the BaseAddress set in the
        /// constructor.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Used only to read responses; request bodies are serialized through JsonConvert in
        /// CreateRequestContent.
        /// </summary>
        private readonly JsonSerializer serializer;

        public ApiClient(IConnectionService connectionService, IAppEnvironment appEnvironment)
        {
            this.connectionService = connectionService;

            // we has to share a single instance of HttpClient, cause it can not handle 
            // correctly multiple instances at the same time (it causes problem with port limits)
            var clientHandler = new HttpClientHandler();
            // The handler unpacks gzip and deflate responses only where the platform supports it,
            // so callers read plain content.
            if (clientHandler.SupportsAutomaticDecompression)
            {
                clientHandler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            }

            if (appEnvironment.IgnoreInvalidCertificate)
            {
                clientHandler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => errors == SslPolicyErrors.None;
            }

            client = new HttpClient(clientHandler)
            {
                BaseAddress = new Uri(appEnvironment.ApiBaseUrl)
            };

            serializer = new JsonSerializer();
        }

        public void InitSession(ISession sessionParam)
        {
            session = sessionParam;
        }

        public void DestroySession()
        {
            session = null;
        }

        /// <summary>
        /// A GET still carries a fresh BaseRequest as JSON content, because the shared
        /// authenticated path sets Token on that body and serializes it.
        /// </summary>
        public async Task<TResult> GetRequestAuthenticated<TResult>(string resource) =>
            await SendRequestAuthenticatedInternal<TResult, BaseRequest>(resource, new BaseRequest(), false, HttpMethod.Get);

        /// <summary>
        /// Unauthenticated: there is no session check, no Authorization header and no retry on 401.
        /// </summary>
        public async Task<TResult> PostRequest<TResult>(string resource, object requestBody)
        {
            EnsureInternetConnection();

            return await SendAsync<TResult>(HttpMethod.Post, resource, requestBody);
        }

        /// <summary>
        /// Sends the caller's token as a Bearer header instead of the session token; a 401 surfaces
        /// as ApiException without any reconnect.
        /// </summary>
        public async Task<TResult> PostRequestWithBearer<TResult>(string resource, object requestBody, string token)
        {
            EnsureInternetConnection();

            return await SendAsync<TResult>(HttpMethod.Post, resource, requestBody, token);
        }


        public async Task<TResult> PostRequestAuthenticated<TResult, TParam>(string resource, TParam requestBody) where TParam : BaseRequest => 
            await SendRequestAuthenticatedInternal<TResult, TParam>(resource, requestBody, false);

        /// <summary>
        /// lastChance caps the attempts at two: the first 401 leads to Reconnect(false) and a
        /// recursive call with lastChance true, and a second 401 throws SessionInvalidException.
        /// POST callers leave method null, it is defaulted below, and the retry receives the
        /// resolved method.
        /// </summary>
        private async Task<TResult> SendRequestAuthenticatedInternal<TResult, TParam>(string resource, TParam requestBody, bool lastChance, HttpMethod method = null) where TParam : BaseRequest
        {
            EnsureInternetConnection();

            // This sits outside the try block, so a failure of this reconnect propagates directly
            // and is not retried.
            await EnsureValidSession();

            TResult result;

            try
            {
                if (method == null)
                {
                    method = HttpMethod.Post;
                }

                // The token travels twice: in the body's Token field and, through SendAsync, as
                // the Bearer header.
                requestBody.Token = session.TbdbToken;

                result = await SendAsync<TResult>(method, resource, requestBody, session.TbdbToken);
            }
            catch (ApiException e) when (e.Type == ApiExceptionType.StatusCodeWasNotSuccess && e.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only a non-success status of exactly 401 arrives here; every other ApiException
                // propagates unchanged.
                if (lastChance)
                {
                    throw new SessionInvalidException();
                }

                // The retry reads session.TbdbToken again after this reconnect rather than reusing
                // the rejected value.
                await GetAuthenticationService().Reconnect(false);

                result = await SendRequestAuthenticatedInternal<TResult, TParam>(resource, requestBody, true, method);
            }

            return result;
        }

        public async Task<string> DownloadFileAuthenticated<TParam>(string resource, string filePath, TParam requestBody) where TParam : BaseRequest =>
            await DownloadFileAuthenticatedInternal(resource, filePath, requestBody, false);

        /// <summary>
        /// Uses the same two-attempt 401 handling as SendRequestAuthenticatedInternal, but the
        /// token goes only in the body's Token field, because DownloadFile adds no Authorization
        /// header. It returns the path that was actually written.
        /// </summary>
        private async Task<string> DownloadFileAuthenticatedInternal<TParam>(string resource, string filePath, TParam requestBody, bool lastChance) where TParam : BaseRequest
        {
            EnsureInternetConnection();

            await EnsureValidSession();

            string fileName;

            try
            {
                requestBody.Token = session.TbdbToken;
                
                fileName = await DownloadFile(resource, filePath, requestBody);
            }
            catch (ApiException e) when (e.Type == ApiExceptionType.StatusCodeWasNotSuccess && e.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (lastChance)
                {
                    throw new SessionInvalidException();
                }

                await GetAuthenticationService().Reconnect(false);

                fileName = await DownloadFileAuthenticatedInternal(resource, filePath, requestBody, true);
            }

            return fileName;
        }

        /// <summary>
        /// Posts the JSON body and writes the whole response to disk, returning the written path,
        /// whose extension may differ from filePath. Example: filePath "/cache/doc.tmp" with a
        /// Content-Disposition filename "\"Report.PDF\"" is trimmed to Report.PDF, giving extension
        /// .PDF and the result "/cache/doc.pdf". With no header or no extension, filePath is kept
        /// as given.
        /// </summary>
        private async Task<string> DownloadFile(string resource, string filePath, object requestBody)
        {
            try
            {
                using (var requestContent = CreateRequestContent(requestBody))
                {
                    using (var httpResponse = await client.PostAsync(resource, requestContent))
                    {
                        // The response body is not read on failure, so the exception message is
                        // empty.
                        if (!httpResponse.IsSuccessStatusCode)
                        {
                            throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess,
                                httpResponse.StatusCode, string.Empty);
                        }

                        var extension = Path.GetExtension(httpResponse.Content.Headers.ContentDisposition?.FileName?.Trim('\"', '\\'));

                        if (!string.IsNullOrEmpty(extension))
                        {
                            filePath = Path.ChangeExtension(filePath, extension.ToLower());
                        }

                        // The full body is buffered in memory before the write, and any existing
                        // file at the path is overwritten.
                        var respBytes = await httpResponse.Content.ReadAsByteArrayAsync();

                        await File.WriteAllBytesAsync(filePath, respBytes);
                        
                        return filePath;
                    }
                }
            }
            catch (ApiException)
            {
                // this is already formated as ApiException, rethrow it
                throw;
            }
            catch (HttpRequestException e)
            {
                // No HTTP status is passed on here, only the innermost exception's message.
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess, message, e);
            }
            catch (OperationCanceledException e)
            {
                var message = e.GetBaseException().Message;
                // HttpClient raises cancellation when its timeout elapses, and this is reported as
                // ConnectionTimeout.
                throw new ApiException(ApiExceptionType.ConnectionTimeout, message, e);
            }
            catch (Exception e)
            {
                var message = e.GetBaseException().Message;
                // Any other failure, such as an IO error while writing the file, becomes
                // Undefined; only the base message is kept, not the exception itself.
                throw new ApiException(ApiExceptionType.Undefined, message);
            }
        }

        public async Task UploadFileAuthenticated(string resource, string filePath, IDictionary<string, string> additionalHeaders) =>
            await UploadFileAuthenticatedInternal(resource, filePath, additionalHeaders, false);

        /// <summary>
        /// The session token is written into the caller's dictionary as a TbdbToken entry, so the
        /// dictionary stays changed after the call.
        /// </summary>
        private async Task UploadFileAuthenticatedInternal(string resource, string filePath, IDictionary<string, string> additionalHeaders, bool lastChance)
        {
            EnsureInternetConnection();

            await EnsureValidSession();

            try
            {
                // Removing first keeps Add from throwing on a duplicate key, which matters on the
                // retry, where the same dictionary already holds the old token.
                additionalHeaders.Remove("TbdbToken");
                additionalHeaders.Add("TbdbToken", session.TbdbToken);

                await UploadFile(resource, filePath, additionalHeaders);
            }
            catch (ApiException e) when (e.Type == ApiExceptionType.StatusCodeWasNotSuccess && e.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (lastChance)
                {
                    throw new SessionInvalidException();
                }

                await GetAuthenticationService().Reconnect(false);

                await UploadFileAuthenticatedInternal(resource, filePath, additionalHeaders, true);
            }
        }

        /// <summary>
        /// Streams the file as the raw request body, not as JSON, and sends each dictionary entry
        /// as a request header.
        /// </summary>
        private async Task UploadFile(string resource, string filePath, IDictionary<string, string> additionalHeaders)
        {
            try
            {
                // The file stays open until the response arrives, because StreamContent reads from
                // it while sending.
                await using (var fileStream = File.OpenRead(filePath))
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, resource))
                    {
                        request.Content = new StreamContent(fileStream);

                        foreach (var (key, value) in additionalHeaders)
                        {
                            // These are request headers, not content headers;
                            // HttpRequestHeaders.Add throws for content header names such as
                            // Content-Type, and that failure lands in the Undefined branch.
                            request.Headers.Add(key, value);
                        }

                        using (var httpResponse = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            // The body is read before the status check so that a failure carries
                            // the server's text; on success the text is discarded.
                            var message = await httpResponse.Content.ReadAsStringAsync();

                            if (!httpResponse.IsSuccessStatusCode)
                            {
                                throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess,
                                    httpResponse.StatusCode, message);
                            }
                        }
                    }
                }
            }
            catch (ApiException)
            {
                // this is already formated as ApiException, rethrow it
                throw;
            }
            catch (HttpRequestException e)
            {
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess, message, e);
            }
            catch (OperationCanceledException e)
            {
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.ConnectionTimeout, message, e);
            }
            catch (Exception e)
            {
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.Undefined, message);
            }
        }

        /// <summary>
        /// Core JSON exchange used by the other calls: it serializes requestBody, adds a Bearer
        /// header when token is not null, and deserializes the response into TResult. It does not
        /// check connectivity itself; the public callers do that first.
        /// </summary>
        private async Task<TResult> SendAsync<TResult>(HttpMethod httpMethod, string resource, object requestBody, string token = null)
        {
            var result = default(TResult);
            
            try
            {
                using (var request = new HttpRequestMessage(httpMethod, resource))
                {
                    using (var requestContent = CreateRequestContent(requestBody))
                    {
                        if (token != null)
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        }

                        request.Content = requestContent;

                        // ResponseHeadersRead returns once headers arrive, so the body below is
                        // deserialized straight from the response stream instead of being buffered
                        // first.
                        using (var httpResponse = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            if (!httpResponse.IsSuccessStatusCode)
                            {
                                // On failure the raw response body becomes the exception message.
                                var message = await httpResponse.Content.ReadAsStringAsync();
                                
                                throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess, httpResponse.StatusCode, message);
                            }

                            await using (var contentStream = await httpResponse.Content.ReadAsStreamAsync())
                            using (var streamReader = new StreamReader(contentStream))
                            using (var reader = new JsonTextReader(streamReader))
                            {
                                result = serializer.Deserialize<TResult>(reader); 
                            }
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                // This handler comes before the generic ones, so a malformed or mismatched
                // response body is reported as JsonDeserializationFailed rather than Undefined.
                // Serialization errors do not reach it, because CreateRequestContent already wraps
                // them.
                throw new ApiException(ApiExceptionType.JsonDeserializationFailed, e.Message, e);
            }
            catch (ApiException)
            {
                // this is already formated as ApiException, rethrow it
                throw;
            }
            catch (HttpRequestException e)
            {
                var message = e.GetBaseException().Message;
                // Here the message text decides the type, so different transport failures can map
                // to different ApiExceptionType values; the file methods always use
                // StatusCodeWasNotSuccess instead.
                var type = ApiException.FindTypeByMessage(message);
                throw new ApiException(type, message, e);
            }
            catch (OperationCanceledException e)
            {
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.ConnectionTimeout, message, e);
            }
            catch (Exception e)
            {
                var message = e.GetBaseException().Message;
                throw new ApiException(ApiExceptionType.Undefined, message);
            }

            return result;
        }

        /// <summary>
        /// Runs before any network work; a missing connection throws ConnectionError with a
        /// localized message, and no request is sent.
        /// </summary>
        private void EnsureInternetConnection()
        {
            if (!connectionService.HasConnection())
            {
                throw new ApiException(ApiExceptionType.ConnectionError, AppResources.error_connection_message);
            }
        }

        /// <summary>
        /// Only a null session triggers a reconnect; an existing session with an expired token is
        /// left to the 401 retry path.
        /// </summary>
        private async Task EnsureValidSession()
        {
            if (session == null)
            {
                // do a reconnect to get session, no matter if tbdbToken or refreshToke is expired
                await GetAuthenticationService().Reconnect(false);
            }
        }

        /// <summary>
        /// Resolved from the MvvmCross container on each use rather than injected.
        /// </summary>
        private static IAuthenticationService GetAuthenticationService() => IoCProvider.IoCProvider.Resolve<IAuthenticationService>();

        /// <summary>
        /// Every body is sent as UTF-8 with the application/json media type.
        /// </summary>
        private static HttpContent CreateRequestContent(object requestBody)
        {
            try
            {
                // A null body becomes the empty string, which serializes to the two-character JSON
                // text "" rather than to an empty body.
                var json = JsonConvert.SerializeObject(requestBody ?? string.Empty);
                return new StringContent(json, Encoding.UTF8, "application/json");
            }
            catch (JsonException e)
            {
                throw new ApiException(ApiExceptionType.JsonSerializationFailed, requestBody?.ToString(), e);
            }
        }
    }
}

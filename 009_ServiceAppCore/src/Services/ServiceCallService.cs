/*
 * Wraps the service-call endpoints of the authenticated API client and enriches fetched calls with
 * locally cached data. GetServiceCalls posts to the case list endpoint and then passes the
 * collection through four steps in turn: product matching, error-type matching, media-upload
 * flagging, and cleanup of attachments for closed calls. It sorts the result newest first. The
 * write methods each build a request object from the model and post it. Close, Amend and
 * RequestVisualAssistance share Update and differ only in the endpoint path. Error numbers, both
 * at creation and when added later, are expanded through GetErrorNumbersWithInfo, which looks up a
 * source for each entry using the call's affected product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Services
{
    public class ServiceCallService : IServiceCallService
    {
        private readonly IApiClient apiClient = null;
        private readonly IProductRepository productRepo = null;
        private readonly IErrorTypesRepository errorTypesRepo = null;
        private readonly IErrorNumberService errorNumberService = null;
        private readonly IServiceCallMediaRepository serviceCallMediaRepo = null;
        private readonly IUploadStatusService uploadStatusService = null;

        public ServiceCallService(IApiClient apiClient, IProductRepository productRepo, IErrorTypesRepository errorTypesRepo, IErrorNumberService errorNumberService, IServiceCallMediaRepository serviceCallMediaRepo, IUploadStatusService uploadStatusService)
        {
            this.apiClient = apiClient;
            this.productRepo = productRepo;
            this.errorTypesRepo = errorTypesRepo;
            this.errorNumberService = errorNumberService;
            this.serviceCallMediaRepo = serviceCallMediaRepo;
            this.uploadStatusService = uploadStatusService;
        }

        public async Task<IList<ServiceCall>> GetServiceCalls()
        {
            var request = new BaseRequest();
            var serviceCalls = await apiClient.PostRequestAuthenticated<ICollection<ServiceCall>, BaseRequest>("/servicecall/getcases", request);
            // The enrichment helpers change the fetched ServiceCall objects in place and return
            // the same collection, so these reassignments keep a single instance throughout.
            serviceCalls = await AddProductToServiceCalls(serviceCalls);
            serviceCalls = await AddErrorTypesToServiceCalls(serviceCalls);
            // These two steps return nothing. They set upload flags on the calls or act on the
            // media repository as side effects.
            CheckForMediaUploads(serviceCalls);
            CheckCleanupCachedAttachments(serviceCalls);

            // Sorting comes after all enrichment, so the returned list carries the attached
            // products and error types. OrderByDescending is stable, so calls with equal
            // CreationDate keep the order the server returned.
            return serviceCalls.OrderByDescending(c => c.CreationDate).ToList();
        }

        /// <summary>
        /// The Callback's Message becomes the request Description and its Contact is wrapped in a
        /// new CallBackContact. The response is typed as object and ignored.
        /// </summary>
        public async Task CreateCallBackRequest(Callback callBack)
        {
            var request = new CreateCallBackRequest
            {
                CallId = callBack.CallId,
                Description = callBack.Message,
                CallBackContact = new CallBackContact(callBack.Contact)
            };
            await apiClient.PostRequestAuthenticated<object, CreateCallBackRequest>("/servicecall/createcallback", request);
        }

        /// <summary>
        /// The create endpoint answers with a collection and only its first element is used. An
        /// empty collection makes FirstOrDefault return null, which is turned into an ApiException
        /// of type Undefined instead of being returned.
        /// </summary>
        public async Task<CreateCaseDto> Create(ServiceCall serviceCall)
        {
            var request = GetServiceCallCreationDto(serviceCall);
            var result = await apiClient.PostRequestAuthenticated<IEnumerable<CreateCaseDto>, CreateServiceCallRequest>("/servicecall/createcase", request);
            var resultCall = result.FirstOrDefault();
            if (resultCall == null)
                throw new ApiException(ApiExceptionType.Undefined, "Got empty rest result");
            return resultCall;
        }

        public async Task Delete(ServiceCall serviceCall)
        {
            // Only the CallId is sent. No other field of the model is used.
            var request = new DeleteCallRequest
            {
                CallId = serviceCall.CallId
            };
            await apiClient.PostRequestAuthenticated<object, DeleteCallRequest>("/servicecall/deletecase", request);
        }

        public async Task Close(CallInfo callInfo)
        {
            await Update("/servicecall/closerequest", callInfo);
        }

        public async Task Amend(CallInfo callInfo)
        {
            await Update("/servicecall/amendcase", callInfo);
        }

        public async Task RequestVisualAssistance(CallInfo callInfo)
        {
            await Update("/servicecall/requestassistance", callInfo);
        }

        public async Task<AddErrorNumbersResponseDto> AddErrorNumbers(ServiceCall serviceCall, IEnumerable<ErrorNumberEntry> hmiErrors)
        {
            var request = new AddErrorNumbersRequest
            {
                CallId = serviceCall.CallId,
                HmiErrorsWithInfo = GetErrorNumbersWithInfo(serviceCall, hmiErrors).ToList()
            };

            return await apiClient.PostRequestAuthenticated<AddErrorNumbersResponseDto, AddErrorNumbersRequest>("/servicecall/adderrornumbers", request);
        }

        public async Task UpdateActionLogEntryType(int actionLogEntryId, ActionLogEntryType newType)
        {
            // The enum goes out by name through ToString, not as its numeric value.
            var request = new UpdateActionLogEntryRequest
            {
                ActionLogEntryId = actionLogEntryId,
                NewType = newType.ToString()
            };
            await apiClient.PostRequestAuthenticated<object, UpdateActionLogEntryRequest>("/servicecall/updateactionlogentrytype", request);
        }

        /// <summary>
        /// Shared by Close, Amend and RequestVisualAssistance. Each sends only CallId, plus Message
        /// as Description, and the endpoint path passed in is the only difference between them.
        /// </summary>
        private async Task Update(string action, CallInfo callInfo)
        {
            var request = new CreateCallInfoRequest
            {
                CallId = callInfo.CallId,
                Description = callInfo.Message
            };
            await apiClient.PostRequestAuthenticated<object, CreateCallInfoRequest>(action, request);
        }

        /// <summary>
        /// Ensures the error-type cache is filled, then resolves each call's ErrorType. Predictive
        /// calls always get the repository's predictive type whatever their ErrorTypeId is. Other
        /// calls with no matching Id keep the ErrorType they already had.
        /// </summary>
        private async Task<ICollection<ServiceCall>> AddErrorTypesToServiceCalls(ICollection<ServiceCall> serviceCalls)
        {
            await errorTypesRepo.RefreshIfEmpty();

            // ToList takes the stored types once, so the loop searches a list instead of calling
            // GetStored for every call.
            var errorTypes = errorTypesRepo.GetStored().ToList();
            var predictiveErrorType = errorTypesRepo.GetPredictiveErrorType();

            foreach (var serviceCall in serviceCalls)
            {
                if (serviceCall.IsPredictive)
                {
                    serviceCall.ErrorType = predictiveErrorType;
                    continue;
                }

                // This is a linear search per call, so with n calls and m types it makes up to n×m
                // comparisons.
                var errorType = errorTypes.FirstOrDefault(e => e.Id == serviceCall.ErrorTypeId);
                if (errorType != null)
                {
                    serviceCall.ErrorType = errorType;
                }
            }

            return serviceCalls;
        }

        /// <summary>
        /// Ensures the product cache is filled, then links each non-software call to the stored
        /// product whose ProductNumber equals its AffectedProductId. Software calls and unmatched
        /// calls keep their AffectedProduct unchanged.
        /// </summary>
        private async Task<ICollection<ServiceCall>> AddProductToServiceCalls(ICollection<ServiceCall> serviceCalls)
        {
            await productRepo.RefreshProductsIfEmpty(false);
            
            var products = productRepo.GetStoredProducts(false);

            foreach (var serviceCall in serviceCalls)
            {
                if (serviceCall.IsSoftwareServiceCall)
                {
                    continue;
                }

                var product = products.FirstOrDefault(p => p.ProductNumber == serviceCall.AffectedProductId);
                if (product != null)
                {
                    serviceCall.AffectedProduct = product;
                }
            }

            return serviceCalls;
        }

        /// <summary>
        /// Precondition: ErrorType must be set, because its Id becomes NotificationType. For
        /// non-software calls AffectedProduct must also be set, because its ProductNumber becomes
        /// EquipmentNo.
        /// </summary>
        private CreateServiceCallRequest GetServiceCallCreationDto(ServiceCall serviceCall)
        {
            var request = new CreateServiceCallRequest
            {
                CallId = serviceCall.CallId,
                NotificationType = serviceCall.ErrorType.Id,
                Description = serviceCall.Description,
                PurchaseOrderNumber = serviceCall.PurchaseOrderNumber,
                ApplicationOptions = serviceCall.ApplicationOptions
            };

            // Exactly one of Software or EquipmentNo is filled, chosen by IsSoftwareServiceCall.
            if (serviceCall.IsSoftwareServiceCall)
            {
                request.Software = new SoftwareDto(serviceCall.Software.ProductNumber, serviceCall.Software.SoftwareModule, serviceCall.Software.SoftwareType, serviceCall.Software.IsInstallationProblem, serviceCall.Software.IsLicenseIssue, serviceCall.Software.SoftwareProblemClassification);
            }
            else
            {
                request.EquipmentNo = serviceCall.AffectedProduct.ProductNumber;
            }

            // The media line is added only when MediaCount is above zero. For example, MediaCount
            // 3 formats the resource string with 3.
            if (serviceCall.MediaCount > 0)
            {
                request.AdditionalText = new List<string> { string.Format(AppResources.additional_text_multiple_media, serviceCall.MediaCount) };
            }

            // Every contact field comes from CallBackContact when one is present, otherwise from
            // User. The two sources are never mixed field by field, and User supplies Surname and
            // Mail where the contact has LastName and Email.
            var hasCallBackContact = serviceCall.CallBackContact != null;
            request.CallBackContact = new CallBackContact(hasCallBackContact ? serviceCall.CallBackContact.FirstName : serviceCall.User.FirstName,
                hasCallBackContact ? serviceCall.CallBackContact.LastName : serviceCall.User.Surname,
                hasCallBackContact ? serviceCall.CallBackContact.Salutation : serviceCall.User.Salutation,
                hasCallBackContact ? serviceCall.CallBackContact.Phone : serviceCall.User.Phone,
                hasCallBackContact ? serviceCall.CallBackContact.Email : serviceCall.User.Mail);

            // Null ErrorNumbers leaves HmiErrorsWithInfo unset, while an empty collection produces
            // an empty list.
            if (serviceCall.ErrorNumbers != null)
            {
                request.HmiErrorsWithInfo = GetErrorNumbersWithInfo(serviceCall, serviceCall.ErrorNumbers).ToList();
            }

            // A null RequestServiceAgreementInformation counts as false.
            if (serviceCall.RequestServiceAgreementInformation ?? false)
            {
                // If the media line was added above, ??= keeps that list and the agreement line is
                // appended after it. Otherwise a new list is created.
                request.AdditionalText ??= new List<string>();
                request.AdditionalText.Add(AppResources.additional_text_request_service_agreements_information);
            }

            return request;
        }

        /// <summary>
        /// This is a lazy iterator: GetErrorSource runs for an entry only when the sequence is
        /// enumerated. The source depends on both the error number and the call's AffectedProduct,
        /// and callers force evaluation with ToList before posting.
        /// </summary>
        private IEnumerable<ErrorNumberRequest> GetErrorNumbersWithInfo(ServiceCall serviceCall, IEnumerable<ErrorNumberEntry> errors)
        {
            foreach (var error in errors)
            {
                var errorSource = errorNumberService.GetErrorSource(error.ErrorNumber, serviceCall.AffectedProduct);
                yield return new ErrorNumberRequest(error.ErrorNumber, errorSource, error.Time, error.Component, error.Parameters);
            }
        }

        /// <summary>
        /// Failed media come from the media repository, filtered to the three states below. Pending
        /// media come from the dictionary stored by the upload status service, keyed by CallId.
        /// </summary>
        private void CheckForMediaUploads(ICollection<ServiceCall> serviceCalls)
        {
            var desiredStates = new[]
            {
                ServiceCallState.CallTransmitting,
                ServiceCallState.CallClosed,
                ServiceCallState.CallDraft
            };
            var failedMedia = serviceCallMediaRepo.GetPendingMedia(serviceCalls, desiredStates);
            var pendingMedia = uploadStatusService.GetPendingMediaUploads();
            
            // When both sources are empty, the method returns early and leaves every call's flags
            // untouched.
            if (!failedMedia.Any() && !pendingMedia.Any())
            {
                return;
            }

            foreach (var serviceCall in serviceCalls)
            {
                // HasPendingMediaUploads is assigned only for calls present in the dictionary, so
                // absent calls keep their previous value. HasFailedMediaUploads is only ever set
                // to true here, never cleared.
                if (pendingMedia.TryGetValue(serviceCall.CallId, out var mediaIds))
                {
                    serviceCall.HasPendingMediaUploads = mediaIds.Any();
                }

                if (failedMedia.Any(media => media.CallId == serviceCall.CallId))
                {
                    serviceCall.HasFailedMediaUploads = true;
                }
            }
        }

        /// <summary>
        /// Where is evaluated lazily, and each call in the CallClosed state is handed to the media
        /// repository's CleanupAttachments every time the list is fetched.
        /// </summary>
        private void CheckCleanupCachedAttachments(IEnumerable<ServiceCall> serviceCalls)
        {
            var closedCalls = serviceCalls.Where(s => s.State == ServiceCallState.CallClosed);
            foreach (var closedCall in closedCalls)
            {
                serviceCallMediaRepo.CleanupAttachments(closedCall);
            }
        }
    }
}

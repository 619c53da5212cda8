/*
 * Service-call operations: list calls, create a callback request, create a case returning
 * CreateCaseDto, delete, close, amend, request visual assistance, add HMI error numbers, and
 * change an action log entry's type. Close, Amend and RequestVisualAssistance take a CallInfo
 * rather than the whole ServiceCall.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IServiceCallService
    {
        Task<IList<ServiceCall>> GetServiceCalls();
        Task CreateCallBackRequest(Callback callBack);
        Task<CreateCaseDto> Create(ServiceCall serviceCall);
        Task Delete(ServiceCall serviceCall);
        Task Close(CallInfo callInfo);
        Task Amend(CallInfo callInfo);
        Task RequestVisualAssistance(CallInfo callInfo);
        Task<AddErrorNumbersResponseDto> AddErrorNumbers(ServiceCall serviceCall, IEnumerable<ErrorNumberEntry> hmiErrors);

        // update LogEntry Type from Comment to SolutionAttempt
        Task UpdateActionLogEntryType(int actionLogEntryId, ActionLogEntryType newType);
    }
}

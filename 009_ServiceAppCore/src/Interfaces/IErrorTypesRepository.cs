/*
 * Error type store: stored list, the predictive error type, refresh always or only when empty, and
 * reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IErrorTypesRepository
    {
        IEnumerable<ErrorType> GetStored();
        ErrorType GetPredictiveErrorType();
        Task Refresh();
        Task RefreshIfEmpty();
        void Reset();
    }
}

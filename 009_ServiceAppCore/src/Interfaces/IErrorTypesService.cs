/*
 * Fetches all error types for a country string, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IErrorTypesService
    {
        Task<IEnumerable<ErrorType>> GetAll(string country);
    }
}

/*
 * Fetches application option DTOs asynchronously, returned as an array.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;

namespace ServiceApp.Core.Interfaces
{
    public interface IApplicationOptionsService
    {
        Task<ApplicationOptionsResponseDto[]> GetApplicationOptions();
    }
}

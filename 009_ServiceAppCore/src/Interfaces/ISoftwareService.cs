/*
 * Fetches software DTOs asynchronously and returns them as a sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos;

namespace ServiceApp.Core.Interfaces
{
    public interface ISoftwareService
    {
        Task<IEnumerable<SoftwareDto>> GetSoftwareFromMyValdano();
    }
}

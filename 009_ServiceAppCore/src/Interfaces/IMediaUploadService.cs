/*
 * Uploads one ServiceCallMedia item asynchronously.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IMediaUploadService
    {
        Task UploadMedia(ServiceCallMedia media);
    }
}

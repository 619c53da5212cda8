/*
 * Pattern recognition lookups: spare info for material numbers, material numbers for a category
 * id, categories for a material number, localized categories by name, a shop link, and material
 * usage for an equipment. It also offers a feedback support check and a feedback URL.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IPatternRecognitionService
    {
        Task<IEnumerable<Infoformatnos>> GetSparesInfoForMatNos(ICollection<string> matNos);
        Task<IEnumerable<Infoformatnos>> GetMatNosForCategoryId(int categoryId);
        Task<IEnumerable<Infoformatnos>> GetCategoryForMatNo(string matNo);
        Task<IEnumerable<PatRecCategory>> GetLocalizedCategories(IEnumerable<string> categoryNames);
        Task<System.Uri> GetLinkForMatNo(string matNo);
        Task<IEnumerable<MatMatchDto>> GetMaterialUsage(IEnumerable<string> matNo, string equipmentNo);
        Task<bool> IsFeedbackSupported();
        string FeedbackUrl { get; }
    }
}

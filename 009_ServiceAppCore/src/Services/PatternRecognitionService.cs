/*
 * Wraps the pattern recognition and article endpoints. It resolves shop links and material usage,
 * finds materials that share categories, and adds spare part descriptions to material numbers.
 * Category lookups fetch material numbers for each category id and pass them to the public
 * GetSparesInfoForMatNos. That method makes one batched request and maps each returned number back
 * to the request string it came from. Localized category names and the feedback page check are
 * separate single calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Services
{
    public class PatternRecognitionService : IPatternRecognitionService
    {
        private readonly IApiClient apiClient;

        public PatternRecognitionService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<Uri> GetLinkForMatNo(string matNo)
        {
            var url = await apiClient.PostRequestAuthenticated<PatRecShopUrlDto, PatRecGetShopUrlRequestDto>("/article/getshopurl", new PatRecGetShopUrlRequestDto { MatNo = matNo });
            // new Uri throws if the returned link is not an absolute URI.
            return new Uri(url.Link);
        }

        public async Task<IEnumerable<MatMatchDto>> GetMaterialUsage(IEnumerable<string> matNo, string equipmentNo)
        {
            var requestParam = new MatnrUsageDto
            {
                EquipmentNumber = equipmentNo,
                MaterialNumbers = matNo
            };
            // The material numbers and the equipment number go out in one request, and only the
            // MaterialUsage part of the response is returned.
            var result = await apiClient.PostRequestAuthenticated<PatRecSanityCheckDto, MatnrUsageDto>("/equipment/getmaterialusage", requestParam);
            return result.MaterialUsage;
        }

        public async Task<IEnumerable<Infoformatnos>> GetSparesInfoForMatNos(ICollection<string> matNos)
        {
            // An empty collection returns an empty result without contacting the backend.
            if (!matNos.Any())
            {
                return Enumerable.Empty<Infoformatnos>();
            }

            var requestParam = new PatRecDto
            {
                MatNos = matNos
            };

            var result = await apiClient.PostRequestAuthenticated<IEnumerable<InfoformatnosDto>, PatRecDto>("/patternrecognition/getsparesinfoformaterialnumbers", requestParam);
            var matNoList = requestParam.MatNos.ToList(); //we cannot use InfoformatnosDto.MatNo as it does not contain the character group

            //matching backend result with request
            var infoList = result
                .Select(p => new Infoformatnos
                {
                    MatNo = p.MatNo, //!no character group!
                    Description = p.Description
                })
                .ToList();

            foreach (var info in infoList)
            {
                // Find takes the first request string, in request order, that contains the
                // returned number as a substring. For example, request ["A12", "B12"] with a
                // returned "12" yields "A12" for every such entry. If nothing matches, MatNo
                // becomes null.
                info.MatNo = matNoList.Find(e => e.Contains(info.MatNo));
            }
            return infoList;
        }

        public async Task<IEnumerable<Infoformatnos>> GetMatNosForCategoryId(int categoryId)
        {
            // Two sequential requests: first the parts list for the category, then the spares info
            // for those numbers.
            var categoryResult = await GetMatNosByCategoryId(categoryId);
            return await GetSparesInfoForMatNos(categoryResult);
        }

        public async Task<IEnumerable<Infoformatnos>> GetCategoryForMatNo(string matNo)
        {
            var requestContent = new PatRecCategoryResponseDto
            {
                MatNo = matNo
            };
            var resultPatRecCategory = await apiClient.PostRequestAuthenticated<IEnumerable<PatRecCategoryDto>, PatRecCategoryResponseDto>("/patternrecognition/getcategoriesformaterialnumber", requestContent);
            var allMatNos = new List<PatRecCategoryResponse>();
            // Categories are queried one after another. A number that appears in several
            // categories is kept once per category and sent that many times in the final request.
            foreach (var category in resultPatRecCategory)
            {
                var categoryResult = await GetMatNosByCategoryId(category.PatRecCategoryId);
                allMatNos.AddRange(categoryResult);
            }

            return await GetSparesInfoForMatNos(allMatNos);
        }

        public async Task<IEnumerable<PatRecCategory>> GetLocalizedCategories(IEnumerable<string> categoryNames)
        {
            var request = new PatRecCategoriesDto
            {
                CategoryNames = categoryNames
            };

            var localizedCategories = await apiClient.PostRequestAuthenticated<IEnumerable<PatRecCategoryDto>, PatRecCategoriesDto>("/patternrecognition/getlocalizedcategories", request); ;
            // Ids and names are copied from the response and keep the server's order.
            return localizedCategories.Select(c => new PatRecCategory
            {
                PatRecCategoryId = c.PatRecCategoryId,
                PatRecCategoryName = c.PatRecCategory
            })
            .ToList();
        }

        private async Task<IEnumerable<Infoformatnos>> GetSparesInfoForMatNos(IEnumerable<PatRecCategoryResponse> categoryResult)
        {
            // Reduces the results to plain material numbers so the public overload does the empty
            // check and the matching.
            var allMatNos = categoryResult.Select(p => p.MatNo).ToList();
            return await GetSparesInfoForMatNos(allMatNos);
        }

        private async Task<IEnumerable<PatRecCategoryResponse>> GetMatNosByCategoryId(int categoryId)
        {
            var category = new PatRecCategoryDto
            {
                PatRecCategoryId = categoryId
            };
            
            var resultCategory = await apiClient.PostRequestAuthenticated<IEnumerable<PatRecCategoryResponseDto>, PatRecCategoryDto>("/patternrecognition/getpartsforcategoryid", category);
            return resultCategory
                .Select(p => new PatRecCategoryResponse
                {
                    MatNo = p.MatNo
                })
                .ToList();
        }

        public Task<bool> IsFeedbackSupported()
        {
            // Checks whether the feedback page itself can be reached instead of asking the
            // backend.
            return WebRequestHelper.IsWebsiteAccessible(FeedbackUrl);
        }

        public string FeedbackUrl => AppSpecifics.url_mytrumpf_patrec_feedback;
    }
}

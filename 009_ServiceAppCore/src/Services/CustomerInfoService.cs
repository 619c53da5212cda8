/*
 * Decides which customer information page to show by probing three configured pages in a fixed
 * order of priority, and maps the chosen type back to its address.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Services
{
    public class CustomerInfoService : ICustomerInfoService
    {
        /// <summary>
        /// The pages are checked one after another and the first one that is accessible wins. When
        /// the disruption page answers, the other two are never requested.
        /// </summary>
        public async Task<CustomerInfoType> CheckForCustomerInfo()
        {
            if (await WebRequestHelper.IsWebsiteAccessible(AppSpecifics.url_mytrumpf_disruption_info))
            {
                return CustomerInfoType.DisruptionInfo;
            }

            if (await WebRequestHelper.IsWebsiteAccessible(AppSpecifics.url_mytrumpf_general_info))
            {
                return CustomerInfoType.GeneralInfo;
            }

            if (await WebRequestHelper.IsWebsiteAccessible(AppSpecifics.url_mytrumpf_marketing_info))
            {
                return CustomerInfoType.MarketingInfo;
            }

            return CustomerInfoType.NoInfo;
        }

        public string GetCustomerInfoUrl(CustomerInfoType infoType)
        {
            switch (infoType)
            {
                case CustomerInfoType.DisruptionInfo:
                    return AppSpecifics.url_mytrumpf_disruption_info;
                case CustomerInfoType.GeneralInfo:
                    return AppSpecifics.url_mytrumpf_general_info;
                case CustomerInfoType.MarketingInfo:
                    return AppSpecifics.url_mytrumpf_marketing_info;
                default:
                    // NoInfo and any other value give null, so callers must check the result
                    // before opening it.
                    return null;
            }
        }
    }
}

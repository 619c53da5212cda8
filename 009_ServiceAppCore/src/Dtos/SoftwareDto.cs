/*
 * Software details sent with a service call: product number, module, type, installation and
 * license flags, and a problem classification stored as a plain int for the JSON.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Dtos
{
    public class SoftwareDto
    {
        [JsonProperty("productNo")]
        public string ProductNumber { get; set; }
        
        [JsonProperty("softwareModule")]
        public string SoftwareModule { get; set; }
        
        [JsonProperty("softwareType")]
        public string SoftwareType { get; set; }
        
        [JsonProperty("isInstallationProblem")]
        public bool IsInstallationProblem { get; set; }
        
        [JsonProperty("isLicenseIssue")]
        public bool IsLicenseIssue { get; set; }
        
        [JsonProperty("softwareProblemClassification")]
        public int SoftwareProblemClassification { get; set; }

        /// <summary>
        /// This is the only constructor, so each instance gets all six values when it is created.
        /// </summary>
        public SoftwareDto(
                string productNumber,
                string softwareModule,
                string softwareType,
                bool isInstallationProblem,
                bool isLicenseIssue,
               SoftwareProblemClassification? softwareProblemClassification
        )
        {
            ProductNumber = productNumber;
            SoftwareModule = softwareModule;
            SoftwareType = softwareType;
            IsInstallationProblem = isInstallationProblem;
            IsLicenseIssue = isLicenseIssue;
            // A null classification becomes 3; otherwise the enum's underlying value is cast to
            // int, so a member with value 1 is sent as 1.
            SoftwareProblemClassification = (int?) softwareProblemClassification ?? 3;
        }
    }
}

/*
 * Describes the software a service call concerns, mapped from JSON with ProductNumber read from
 * ProductNo. Equality compares all six properties, and the hash folds in the same six, so
 * instances equal by value produce equal hashes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    public class Software
    {
        [JsonProperty("ProductNo")]
        public string ProductNumber { get; set; }
        public string SoftwareType { get; set; }
        public string SoftwareModule { get; set; }
        public bool IsLicenseIssue { get; set; }
        public bool IsInstallationProblem { get; set; }
        public SoftwareProblemClassification? SoftwareProblemClassification { get; set; }

        public override bool Equals(object obj)
        {
            // The nullable classification compares null as equal to null, so two instances with no
            // classification still match.
            return obj is Software software &&
                   ProductNumber == software.ProductNumber &&
                   SoftwareType == software.SoftwareType &&
                   SoftwareModule == software.SoftwareModule &&
                   IsInstallationProblem == software.IsInstallationProblem &&
                   IsLicenseIssue == software.IsLicenseIssue &&
                   SoftwareProblemClassification == software.SoftwareProblemClassification;
        }

        public override int GetHashCode()
        {
            // Starts from a fixed seed and folds in each property by multiply-and-add; null
            // strings hash to 0 through the default comparer, so nothing here throws on null.
            var hashCode = 1450308317;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ProductNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SoftwareType);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SoftwareModule);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(IsInstallationProblem);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(IsLicenseIssue);
            // Casting the enum to int? lets an unset classification hash like any other null
            // value.
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode((int?)SoftwareProblemClassification);
            return hashCode;
        }
    }
}

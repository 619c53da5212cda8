using System.Collections.Generic;
using Newtonsoft.Json;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>
    /// A machine of the customer. Two products are the same machine when their product
    /// (equipment) numbers are equal.
    /// </summary>
    public class Product
    {
        public string ProductNumber { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string ConstructionYear { get; set; }
        public ProductTechnology Technology { get; set; }
        public bool HasServiceContract { get; set; }

        /// <summary>Where the machine's error numbers come from; null when not known.</summary>
        public ErrorSource[] ErrorSources { get; set; }

        /// <summary>Counted on the device from the stored calls.</summary>
        [JsonIgnore]
        public int ActiveCallCount { get; set; }

        [JsonIgnore]
        public bool HasActiveCalls => ActiveCallCount > 0;

        public override bool Equals(object obj) => obj is Product product && product.ProductNumber == ProductNumber;

        public override int GetHashCode() => EqualityComparer<string>.Default.GetHashCode(ProductNumber);
    }
}

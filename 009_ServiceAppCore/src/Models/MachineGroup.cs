using System.Collections.Generic;
using ServiceApp.Core.Extensions;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>The machines of one technology, as a list a grouped list view binds to.</summary>
    public class MachineGroup : List<Product>
    {
        public MachineGroup(ProductTechnology technology, IEnumerable<Product> products) : base(products)
        {
            Technology = technology;
        }

        public ProductTechnology Technology { get; }

        public string Title => Technology.LocalizeTitle();
    }
}

/*
 * Product store offering lookups grouped by location and by technology, plus lists of locations
 * and technologies. Stored product getters filter by name, by equipment number, or to selected
 * machines only. RefreshProductsIfEmpty defaults onlySelectedMachines to false, while
 * RefreshProducts requires it to be passed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IProductRepository
    {
        ILookup<string, Product> GetAllProductsByLocation();
        ILookup<ProductTechnology, Product> GetAllProductsByTechnology();
        IList<string> GetLocations();
        IList<ProductTechnology> GetTechnologies();
        IList<Product> GetStoredProducts(bool onlySelectedMachines);
        IList<string> GetStoredProductNames();
        IList<string> GetStoredProductNumbers(bool onlySelectedMachines);
        IList<Product> GetStoredProductsByName(string name);
        Product GetStoredProductByEquipmentNumber(string equipmentNumber);

        Task RefreshProductsIfEmpty(bool onlySelectedMachines = false);
        Task RefreshProducts(bool onlySelectedMachines);
        void Reset();
    }
}

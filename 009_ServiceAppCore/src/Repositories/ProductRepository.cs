/*
 * Keeps the customer's machines as a single list in the memory cache, and every query reads from
 * that cached list. A missing or expired entry reads as an empty list, never null. Filtering by
 * the machine filter happens at read time, using the flag and numbers held by the machine
 * selection repository, so turning the filter on or off needs no new fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Repositories
{
    /// <summary>
    /// Keeps the customer's machines in the memory cache for 30 minutes. With onlySelectedMachines
    /// and the machine filter on, only the machines of the filter count.
    /// </summary>
    public class ProductRepository : IProductRepository
    {
        private const string CacheKey = nameof(ProductRepository) + "_Products";

        private readonly IProductService productService;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IMemoryCache cache;

        public ProductRepository(IProductService productService, IMachineSelectionRepository machineSelectionRepo, IMemoryCache memoryCache)
        {
            this.productService = productService;
            this.machineSelectionRepo = machineSelectionRepo;
            cache = memoryCache;
        }

        /// <summary>
        /// Each miss builds a new empty list, so callers get something they can enumerate even
        /// after the entry expires.
        /// </summary>
        private IList<Product> AllProducts => cache.Get<IList<Product>>(CacheKey) ?? new List<Product>();

        /// <summary>
        /// ToLookup accepts a null location as a key, so machines without a location still form a
        /// group.
        /// </summary>
        public ILookup<string, Product> GetAllProductsByLocation() => AllProducts.ToLookup(p => p.Location);

        public ILookup<ProductTechnology, Product> GetAllProductsByTechnology() => AllProducts.ToLookup(p => p.Technology);

        /// <summary>
        /// Null and empty locations are left out, and the rest are de-duplicated and sorted.
        /// </summary>
        public IList<string> GetLocations() => AllProducts.Select(p => p.Location).Where(l => !string.IsNullOrEmpty(l)).Distinct().OrderBy(l => l).ToList();

        /// <summary>
        /// Sorted by the enum's numeric value, not by its title.
        /// </summary>
        public IList<ProductTechnology> GetTechnologies() => AllProducts.Select(p => p.Technology).Distinct().OrderBy(t => t).ToList();

        public IList<Product> GetStoredProducts(bool onlySelectedMachines)
        {
            // Either a false argument or a switched-off filter returns the whole cached list.
            if (!onlySelectedMachines || !machineSelectionRepo.IsMachineSelectionEnabled)
            {
                return AllProducts;
            }

            var selection = machineSelectionRepo.MachineSelection?.ToList() ?? new List<string>();
            // Product numbers must match exactly; numbers in the filter with no cached machine are
            // simply not found.
            return AllProducts.Where(p => selection.Contains(p.ProductNumber)).ToList();
        }

        /// <summary>
        /// Titles are de-duplicated, so two machines with one title give one name;
        /// GetStoredProductsByName returns both.
        /// </summary>
        public IList<string> GetStoredProductNames() => AllProducts.Select(p => p.Title).Distinct().ToList();

        public IList<string> GetStoredProductNumbers(bool onlySelectedMachines) => GetStoredProducts(onlySelectedMachines).Select(p => p.ProductNumber).ToList();

        public IList<Product> GetStoredProductsByName(string name) => AllProducts.Where(p => p.Title == name).ToList();

        public Product GetStoredProductByEquipmentNumber(string equipmentNumber) => AllProducts.FirstOrDefault(p => p.ProductNumber == equipmentNumber);

        public async Task RefreshProductsIfEmpty(bool onlySelectedMachines = false)
        {
            // Checks the filtered view, so with the filter on, an empty match triggers a fetch
            // even when the cache holds machines.
            if (!GetStoredProducts(onlySelectedMachines).Any())
            {
                await RefreshProducts(onlySelectedMachines);
            }
        }

        public async Task RefreshProducts(bool onlySelectedMachines)
        {
            var products = (await productService.GetProductsFromMyValdano()).ToList();
            // Stores the full, unfiltered list with a fixed expiry 30 minutes from now; reads do
            // not extend it.
            cache.Set<IList<Product>>(CacheKey, products, DateTimeOffset.Now.AddMinutes(30));
        }

        public void Reset() => cache.Remove(CacheKey);
    }
}

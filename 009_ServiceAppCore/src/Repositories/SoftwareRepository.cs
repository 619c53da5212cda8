/*
 * Caches the software list fetched from the software service in memory, grouped into a dictionary
 * by software type under one fixed key. RefreshSoftware replaces the whole entry with a 30-minute
 * absolute expiration. Every reader goes through GetCacheContent, which yields an empty dictionary
 * once the entry is missing or expired. Reset removes the entry, so the next
 * RefreshSoftwareIfEmpty fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using ServiceApp.Core.Dtos;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    public class SoftwareRepository : ISoftwareRepository
    {
        private readonly ISoftwareService softwareService;
        private readonly IMemoryCache cache;
        private readonly string cacheKey;

        public SoftwareRepository(ISoftwareService softwareService, IMemoryCache memoryCache)
        {
            this.softwareService = softwareService;
            this.cache = memoryCache;
            // The key depends only on the type name, so all instances sharing one cache read and
            // write the same entry.
            cacheKey = $"{nameof(SoftwareRepository)}_Software";
        }

        private IDictionary<string, IList<Software>> GetCacheContent()
        {
            // A missing or expired entry gives a new empty dictionary, so the readers need no null
            // checks.
            return cache.Get<IDictionary<string, IList<Software>>>(cacheKey) ?? new Dictionary<string, IList<Software>>();
        }

        public IEnumerable<SoftwareProblemClassification> GetClassifications()
        {
            // Returns every value of the enum, in the order Enum.GetValues returns them.
            return Enum.GetValues(typeof(SoftwareProblemClassification)).Cast<SoftwareProblemClassification>();
        }

        public IList<Software> GetStoredSoftware() => GetCacheContent().SelectMany(p => p.Value).ToList();
        public IList<string> GetStoredSoftwareTypes() => GetCacheContent().Keys.ToList();
        /// <summary>
        /// A null type is looked up as the empty string, and unknown types give a new empty list.
        /// </summary>
        public IList<Software> GetStoredSoftwareByType(string type) => GetCacheContent().TryGetValue(type ?? string.Empty, out var items) ? items : new List<Software>();

        public async Task RefreshSoftware()
        {
            var softwareDtos = await softwareService.GetSoftwareFromMyValdano();
            // The expiration is absolute from the time of the refresh and is not extended by
            // reads.
            var expiration = DateTime.Now.Add(TimeSpan.FromMinutes(30));
            cache.Set(cacheKey, CreateDicFromSoftware(softwareDtos), new DateTimeOffset(expiration));
        }

        public async Task RefreshSoftwareIfEmpty()
        {
            // Fetches again when the entry is gone or when every type list is empty.
            if (!GetStoredSoftware().Any())
            {
                await RefreshSoftware();
            }
        }

        public void Reset()
        {
            cache.Remove(cacheKey);
        }

        /// <summary>
        /// Groups the DTOs by SoftwareType in input order. For example, types X, Y, X give two
        /// keys, with X holding two entries in the order they arrived.
        /// </summary>
        private static IDictionary<string, IList<Software>> CreateDicFromSoftware(IEnumerable<SoftwareDto> softwareList)
        {
            var result = new Dictionary<string, IList<Software>>();
            foreach (var softwareDto in softwareList)
            {
                if (!result.TryGetValue(softwareDto.SoftwareType, out var softwareListForCurrentType))
                {
                    softwareListForCurrentType = new List<Software>();
                    result.Add(softwareDto.SoftwareType, softwareListForCurrentType);
                }

                softwareListForCurrentType.Add(new Software
                {
                    ProductNumber = softwareDto.ProductNumber,
                    SoftwareType = softwareDto.SoftwareType,
                    SoftwareModule = softwareDto.SoftwareModule
                });
            }

            return result;
        }
    }
}

/*
 * Loads the product list from the service call endpoint in one authenticated POST, with sub
 * equipment filtering turned on in the request.
 */
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class ProductService : IProductService
    {
        private readonly IApiClient apiClient;

        public ProductService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<IEnumerable<Product>> GetProductsFromMyValdano()
        {
            // Callers cannot change this filter; every request asks for sub equipments to be
            // filtered.
            var request = new GetProductsRequest
            {
                FilterSubEquipments = true
            };

            return await apiClient.PostRequestAuthenticated<IEnumerable<Product>, GetProductsRequest>("/servicecall/getproducts", request);
        }
    }
}

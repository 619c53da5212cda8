/*
 * Pattern recognition state that adds the articles found for a category to the base parameter and
 * image path.
 */
using ServiceApp.Core.ViewModels.ViewModelParameters;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    public class CategoryProductsStateInfos : PatRecStateInfos
    {
        public CategoryProductsStateInfos(PatRecParameter parameter, IEnumerable<Infoformatnos> articles, string imagePath) : base(parameter, imagePath)
        {
            Articles = articles;
        }

        /// <summary>
        /// Stored as passed, without copying or enumerating it.
        /// </summary>
        public IEnumerable<Infoformatnos> Articles { get; }
    }
}

/*
 * Extends PatRecStateInfos with an Infoformatnos product, passing the parameter and image path on
 * to the base constructor.
 */
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.Models
{
    public class SinglePatRecStateInfos : PatRecStateInfos
    {
        public SinglePatRecStateInfos(PatRecParameter parameter, Infoformatnos product, string imagePath) : base(parameter, imagePath)
        {
            Product = product;
        }

        public Infoformatnos Product { get; }
    }
}

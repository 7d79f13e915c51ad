// Host stand-in: the shop platform's storefront models and the product model factory.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace Nop.Web.Models.Media
{
    public class PictureModel : BaseNopModel
    {
        public string ImageUrl { get; set; }

        public string FullSizeImageUrl { get; set; }

        public string Title { get; set; }

        public string AlternateText { get; set; }
    }
}

namespace Nop.Web.Models.Catalog
{
    public class ProductOverviewModel : BaseNopEntityModel
    {
        public string Name { get; set; }

        public ProductPriceModel ProductPrice { get; set; } = new ProductPriceModel();

        public PictureModel DefaultPictureModel { get; set; }

        public class ProductPriceModel
        {
            public string Price { get; set; }
        }
    }
}

namespace Nop.Web.Factories
{
    public interface IProductModelFactory
    {
        IEnumerable<ProductOverviewModel> PrepareProductOverviewModels(IEnumerable<Product> products, bool preparePriceModel = true, bool preparePictureModel = true);
    }

    /// <summary>
    /// Overview models with the localized name and, when asked, the price; pictures are left to the
    /// caller.
    /// </summary>
    public class ProductModelFactory : IProductModelFactory
    {
        private readonly ILocalizationService _localizationService;

        public ProductModelFactory(ILocalizationService localizationService)
        {
            this._localizationService = localizationService;
        }

        /// <summary>
        /// preparePictureModel is ignored here, so DefaultPictureModel stays null, and the price is
        /// bare invariant 0.00 text. The platform's factory fills the picture when asked and
        /// formats the price in the working currency.
        /// </summary>
        public IEnumerable<ProductOverviewModel> PrepareProductOverviewModels(IEnumerable<Product> products, bool preparePriceModel = true, bool preparePictureModel = true)
        {
            return products.Select(product =>
            {
                var model = new ProductOverviewModel { Id = product.Id, Name = this._localizationService.GetLocalized(product, x => x.Name) };
                if (preparePriceModel)
                {
                    model.ProductPrice.Price = product.Price.ToString("0.00", CultureInfo.InvariantCulture);
                }

                return model;
            }).ToList();
        }
    }
}

/*
 * Defines the data shapes for the admin side of the sale-of-the-day offers. There is a plain list
 * holder, a paged list for grids, an empty search model, and an offer editing model that has
 * per-language titles. The offer model carries its publish flag and title, its product overviews
 * with thumbnails, a settings model and a store-mapping model. The Locales list holds one title
 * per language, and the localization framework fills and reads it through the ILocalizedModel
 * contract.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using ObneRia.Nop.Framework.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Models;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models
{
    using System.ComponentModel.DataAnnotations;

    public class SaleOfTheDayListAdminModel : BaseNopModel
    {
        public IList<SaleOfTheDayOfferAdminModel> SaleOfTheDayOffers;

        /// <summary>
        /// Starts with an empty list so that callers can add offers without a null check.
        /// </summary>
        public SaleOfTheDayListAdminModel()
        {
            this.SaleOfTheDayOffers = new List<SaleOfTheDayOfferAdminModel>();
        }
    }

    public class SaleOfTheDayOfferAdminListModel : BasePagedListModel<SaleOfTheDayOfferAdminModel>
    {
    }

    public class SaleOfTheDayOfferAdminModel : BaseNopEntityModel, ILocalizedModel<SaleOfTheDayOfferLocalizedModel>
    {
        /// <summary>
        /// A new offer starts out published, and every collection and nested model is non-null, so
        /// views and binders can read them before any data is loaded.
        /// </summary>
        public SaleOfTheDayOfferAdminModel()
        {
            this.Published = true;
            this.Products = new List<ProductOverviewModelWithThumbs>();
            this.SaleOfTheDaySettings = new SaleOfTheDaySettingsModel();
            this.MappingToStores = new StoreMappingModel();
            this.Locales = new List<SaleOfTheDayOfferLocalizedModel>();
        }

        [NopResourceDisplayName("ObneRia.SaleOfTheDay.Admin.SaleOfTheDayOffer.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("ObneRia.SaleOfTheDay.Admin.SaleOfTheDayOffer.Title")]
        public string Title { get; set; }

        public IList<ProductOverviewModelWithThumbs> Products { get; set; }

        public SaleOfTheDaySettingsModel SaleOfTheDaySettings { get; set; }

        public StoreMappingModel MappingToStores { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.Fields.LimitedToStores")]
        public bool LimitedToStores { get; set; }

        /// <summary>
        /// Holds one SaleOfTheDayOfferLocalizedModel per language, matched to its language through
        /// LanguageId.
        /// </summary>
        public IList<SaleOfTheDayOfferLocalizedModel> Locales { get; set; }
    }

    /// <summary>
    /// Carries the title for one language, keyed by LanguageId.
    /// </summary>
    public class SaleOfTheDayOfferLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        public string Title { get; set; }
    }

    public class SaleOfTheDayOfferAdminSearchModel : BaseSearchModel
    {
    }
}

/*
 * Is the public view model of an offer: its title, publish and store-limit flags, product entries
 * with thumbnails and per-language titles.
 */
using System.Collections.Generic;

using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Models
{
    public class SaleOfTheDayOfferModel : BaseNopEntityModel, ILocalizedModel<SaleOfTheDayOfferLocalizedModel>
    {
        public SaleOfTheDayOfferModel()
        {
            // New models start as published, and all collections start empty, not null.
            this.Published = true;
            this.Products = new List<ProductOverviewModelWithThumbs>();
            this.Locales = new List<SaleOfTheDayOfferLocalizedModel>();
        }

        public bool Published { get; set; }

        public string Title { get; set; }

        public IList<ProductOverviewModelWithThumbs> Products { get; set; }

        /// <summary>
        /// When true, the service's widget-zone query keeps the offer only if the store mapping
        /// service authorizes it.
        /// </summary>
        public bool LimitedToStores { get; set; }

        public IList<SaleOfTheDayOfferLocalizedModel> Locales { get; set; }
    }
}

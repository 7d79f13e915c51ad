/*
 * Pairs a product overview with its extra pictures and an optional special-price end date. The
 * constructor creates both members, so neither is null on a new instance.
 */
using System;
using System.Collections.Generic;

using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Models
{
    public class ProductOverviewModelWithThumbs
    {
        public ProductOverviewModelWithThumbs()
        {
            this.ProductOverviewModel = new ProductOverviewModel();
            this.PictureModels = new List<PictureModel>();
        }

        public ProductOverviewModel ProductOverviewModel { get; set; }

        public IList<PictureModel> PictureModels { get; set; }
        
        /// <summary>
        /// Null when the product has no special-price end date.
        /// </summary>
        public DateTime? SpecialPriceEndDate { get; set; }
    }
}

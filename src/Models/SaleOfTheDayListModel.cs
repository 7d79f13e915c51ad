/*
 * Holds the offers shown in one list view, along with a theme name.
 */
using System.Collections.Generic;

using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Models
{
    public class SaleOfTheDayListModel : BaseNopModel
    {
        public SaleOfTheDayListModel()
        {
            this.SaleOfTheDayOffers = new List<SaleOfTheDayOfferModel>();
        }

        public string Theme { get; set; }

        /// <summary>
        /// Unlike Theme, this is a public field, not a property; the constructor sets it to an
        /// empty list so views can loop over it without a null check.
        /// </summary>
        public IList<SaleOfTheDayOfferModel> SaleOfTheDayOffers;
    }
}

/*
 * Carries one language's translated offer title, identified by LanguageId.
 */
using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Models
{
    public class SaleOfTheDayOfferLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        public string Title { get; set; }
    }
}

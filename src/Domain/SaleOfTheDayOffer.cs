/*
 * Defines the stored offer entity, with a publish flag, a title, and the store-limiting flag that
 * store mapping reads.
 */
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Domain
{
    public class SaleOfTheDayOffer : BaseEntity,ILocalizedEntity,IStoreMappingSupported
    {
        public bool Published { get; set; }
        public string Title { get; set; }
        public bool LimitedToStores { get; set; }
    }
}

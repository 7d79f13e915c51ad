/*
 * Wraps MapTo in extension methods that convert between offer entities and public offer models,
 * using the maps registered in DependancyRegistrar.
 */
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Models;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Mappings
{
    public static class MappingExtensions
    {
        public static SaleOfTheDayOfferModel ToModel(this SaleOfTheDayOffer entity)
        {
            return entity.MapTo<SaleOfTheDayOffer, SaleOfTheDayOfferModel>();
        }

        public static SaleOfTheDayOffer ToEntity(this SaleOfTheDayOfferModel model)
        {
            return model.MapTo<SaleOfTheDayOfferModel, SaleOfTheDayOffer>();
        }

        /// <summary>
        /// Maps onto an existing entity instead of creating a new one, as needed when updating an
        /// offer that was loaded from the repository.
        /// </summary>
        public static SaleOfTheDayOffer ToEntity(this SaleOfTheDayOfferModel model, SaleOfTheDayOffer destination)
        {
            return model.MapTo<SaleOfTheDayOfferModel, SaleOfTheDayOffer>(destination);
        }
    }
}

/*
 * Builds the cache keys for the sale-of-the-day widget. Each key starts with the shared prefix
 * constant and also lists that constant as its only removal prefix, so clearing by that prefix
 * drops every key below.
 */
using Nop.Core.Caching;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants
{
    public static class CacheKeys
    {
        public const string SaleOfTheDayCacheKey = "nop.pres.norveria.saleoftheday";

        public static CacheKey SaleOfTheDayWidgetMappingsCacheKey { 
            get
            {
                return new CacheKey($"{SaleOfTheDayCacheKey}.widgetmappings", new[] { SaleOfTheDayCacheKey });
            }
        }

        public static CacheKey SaleOfTheDayOffersByWidgetZonesCacheKey
        {
            get
            {
                // The doubled braces in the interpolated string leave literal {0} and {1}
                // placeholders, which are filled with two arguments when the key is used.
                return new CacheKey($"{SaleOfTheDayCacheKey}.offersbywidgetzones-{{0}}-{{1}}", new[] { SaleOfTheDayCacheKey });
            }
        }

        public static CacheKey SaleOfTheDayOffersModelsCacheKey
        {
            get
            {
                // Leaves five literal placeholders, {0} to {4}, so a cached offers model differs
                // for each combination of five values.
                return new CacheKey($"{SaleOfTheDayCacheKey}.offersmodels-{{0}}-{{1}}-{{2}}-{{3}}-{{4}}", new[] { SaleOfTheDayCacheKey });
            }
        }

        public static CacheKey SaleOfTheDayPictureThumbsCacheKey
        {
            get
            {
                // Six placeholders, {0} to {5}; callers must supply all six values or the
                // formatted key will not match.
                return new CacheKey($"{SaleOfTheDayCacheKey}.picturethumbs-{{0}}-{{1}}-{{2}}-{{3}}-{{4}}-{{5}}", new[] { SaleOfTheDayCacheKey });
            }
        }
    }
}

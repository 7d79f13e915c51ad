/*
 * Holds the plugin's identity strings, its table and context names, the entity type and the
 * condition properties offered for offers. The shown code uses the entity type in two places. The
 * plugin class uses it to install and uninstall conditions, mappings and scheduling. The service
 * uses it to pick this plugin's rows out of the shared widget mapping table.
 */
using System.Collections.Generic;

using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants
{
    public static class Plugin
    {
        public const string Name = "Nop Sale Of The Day";

        /// <summary>
        /// The plugin class adds this name to the active widget list. The route provider repeats
        /// the same text as its own literal, so the two must change together.
        /// </summary>
        public const string SystemName = "ObneRia.Nop.Plugins.SaleOfTheDay";

        public const string FolderName = "ObneRia.Nop.Plugins.SaleOfTheDay";

        public const string ControllerName = "ObneRia.Nop.Plugins.SaleOfTheDay.Controllers";

        public const string ResourceName = "ObneRia.Plugins.SaleOfTheDay.Admin.Menu.MenuName";

        public const string SaleOfTheDayContextName = "7spikes_sale_of_the_day_object_context";

        public const string UrlInStore = "http://www.widget-shop.example/sale-of-the-day-plugin-for-nopcommerce";

        public const string SaleOfTheDayOfferTableName = "SS_SOTD_SaleOfTheDayOffer";

        /// <summary>
        /// Changing this value would orphan the condition, mapping and scheduling rows already
        /// installed under the old type, and the widget-zone query would stop finding existing
        /// mappings.
        /// </summary>
        public static EntityType EntityType = EntityType._7S_SaleOfTheDay;

        /// <summary>
        /// Maps each condition type to the properties that may be chosen for it. The lists hold
        /// object because each type draws its values from a different enum.
        /// </summary>
        public static IDictionary<ConditionType, IList<object>> AvailableConditionTypes = new Dictionary<ConditionType, IList<object>>
        {
            {
                ConditionType.Customer, new List<object>
                {
                    CustomerConditionProperty.Country,
                    CustomerConditionProperty.Language,
                    CustomerConditionProperty.Currency,
                    CustomerConditionProperty.DayOfWeek,
                    CustomerConditionProperty.CustomerRole,
                    CustomerConditionProperty.Store
                }
            },
            {
                ConditionType.Product, new List<object>
                {
                    ProductConditionProperty.IsNew,
                    ProductConditionProperty.Name,
                    ProductConditionProperty.ProductSpecification,
                    ProductConditionProperty.Price,
                    ProductConditionProperty.SKU,
                    ProductConditionProperty.ProductType,
                    ProductConditionProperty.StockQuantity,
                    ProductConditionProperty.ProductTag,
                    ProductConditionProperty.ProductTemplate,
                    ProductConditionProperty.Sales,
                    ProductConditionProperty.PublishingDate,
                    ProductConditionProperty.ProductVariant_Price,
                    ProductConditionProperty.ProductVariant_SKU,
                    ProductConditionProperty.ProductVariant_StockQuantity
                }
            },
            {
                ConditionType.Manufacturer, new List<object>
                {
                    ManufacturerConditionProperty.ManufacturerId,
                    ManufacturerConditionProperty.ManufacturerTemplate
                }
            },
            {
                ConditionType.Category, new List<object>
                {
                    CategoryConditionProperty.CategoryId,
                    CategoryConditionProperty.CategoryTemplate
                }
            },
            {
                ConditionType.Cart, new List<object>()
            }
        };
    }
}

/*
 * Renders the storefront block for sale-of-the-day offers in a widget zone. Invoke first checks
 * the settings and the active-widget list, then checks a cached set of zones that have mappings,
 * and only then builds the model. GetDefaultPublicModels reads published offers for the zone and
 * store from the cache, then keeps those whose schedule and condition pass for the current
 * customer and for the product, category or manufacturer in the route. For each offer it loads the
 * mapped products in display order and drops unavailable ones. It then wraps each product overview
 * with cached picture models and a tier-price end date. An empty result at any step renders empty
 * content instead of the view.
 */
using ISaleOfTheDayService = ObneRia.Nop.Plugins.SaleOfTheDay.Services.ISaleOfTheDayService;
using CacheKeys = ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants.CacheKeys;
using Plugin = ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants.Plugin;
using IProductModelFactory = Nop.Web.Factories.IProductModelFactory;
using ObneRia.Nop.Plugins.SaleOfTheDay.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Services.Localization;
using Category = Nop.Core.Domain.Catalog.Category;
using Manufacturer = Nop.Core.Domain.Catalog.Manufacturer;
using Product = Nop.Core.Domain.Catalog.Product;
using ProductSpecification = ObneRia.Nop.Conditions.Domain.FakeEntity.ProductSpecification;
using ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Scheduling.Domain;
using Nop.Services.Stores;
using ObneRia.Nop.Mappings.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using ObneRia.Nop.Framework.Components;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Framework.Theme;
using ObneRia.Nop.Plugins.SaleOfTheDay.Mappings;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;
using ObneRia.Nop.Conditions.Services;
using ObneRia.Nop.Conditions.Helpers;
using ObneRia.Nop.Scheduling.Services;
using ObneRia.Nop.Scheduling.Helpers;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Components
{
    /// <summary>
    /// Registered under the name SaleOfTheDay, which is the name views use to invoke it.
    /// </summary>
    [ViewComponent(Name = "SaleOfTheDay")]
    public class SaleOfTheDayComponent : BasenorveRiaComponent
    {
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IProductModelFactory _productModelFactory;
        private readonly IWorkContext _workContext;
        private readonly ISaleOfTheDayService _saleOfTheDayService;
        private readonly IProductService _productService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ICategoryService _categoryService;
        private readonly IConditionService _conditionService;
        private readonly IConditionChecker _conditionChecker;
        private readonly ISchedulingService _schedulingService;
        private readonly ISchedulingChecker _schedulingChecker;
        private readonly IEntityWidgetMappingService _entityWidgetMappingService;
        private readonly IStoreContext _storeContext;
        private readonly IPictureService _pictureService;
        private readonly ILocalizationService _localizationService;
        private readonly IWebHelper _webHelper;
        private readonly IEntityMappingService _entityMappingService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly MediaSettings _mediaSettings;
        private readonly SaleOfTheDaySettings _saleOfTheDaySettings;
        private readonly WidgetSettings _widgetSettings;

        public SaleOfTheDayComponent(IProductModelFactory productModelFactory,
                                          IWorkContext workContext,
                                          IEntityWidgetMappingService entityWidgetMappingService,
                                          ISaleOfTheDayService saleOfTheDayService,
                                          IConditionService conditionService,
                                          IConditionChecker conditionChecker,
                                          ISchedulingService schedulingService,
                                          ISchedulingChecker schedulingChecker,
                                          IProductService productService,
                                          IStoreContext storeContext,
                                          IPictureService pictureService,
                                          ILocalizationService localizationService,
                                          IWebHelper webHelper,
                                          ICategoryService categoryService,
                                          IManufacturerService manufacturerService,
                                          IEntityMappingService entityMappingService,
                                          IStoreMappingService storeMappingService,
                                          IStaticCacheManager staticCacheManager,
                                          MediaSettings mediaSettings,
                                          SaleOfTheDaySettings saleOfTheDaySettings,
                                          WidgetSettings widgetSettings)
        {
            this._productModelFactory = productModelFactory;
            this._workContext = workContext;
            this._entityWidgetMappingService = entityWidgetMappingService;
            this._saleOfTheDayService = saleOfTheDayService;
            this._conditionService = conditionService;
            this._conditionChecker = conditionChecker;
            this._schedulingService = schedulingService;
            this._schedulingChecker = schedulingChecker;
            this._productService = productService;
            this._storeContext = storeContext;
            this._pictureService = pictureService;
            this._localizationService = localizationService;
            this._webHelper = webHelper;
            this._categoryService = categoryService;
            this._manufacturerService = manufacturerService;
            this._entityMappingService = entityMappingService;
            this._storeMappingService = storeMappingService;
            this._staticCacheManager = staticCacheManager;
            this._mediaSettings = mediaSettings;
            this._saleOfTheDaySettings = saleOfTheDaySettings;
            this._widgetSettings = widgetSettings;
        }

        /// <summary>
        /// Returns empty content, not the view, when any check fails or no offer survives
        /// filtering, so the zone renders nothing.
        /// </summary>
        public IViewComponentResult Invoke(string widgetZone)
        {
            // Both checks are needed: the plugin's own Enabled setting, and its system name being
            // listed among the active widgets.
            if (!this._saleOfTheDaySettings.Enabled ||
                !this._widgetSettings.ActiveWidgetSystemNames.Contains("ObneRia.Nop.Plugins.SaleOfTheDay"))
            {
                return Content(string.Empty);
            }

            // Caches a dictionary keyed by widget zone whose values are all true. It acts as a set
            // of zones with at least one mapping of this entity type, and GroupBy keeps each zone
            // as one key.
            var sotdWidgetMappings = this._staticCacheManager.Get(
                    CacheKeys.SaleOfTheDayWidgetMappingsCacheKey,
                    () =>
                        {
                            return 
                        this._entityWidgetMappingService.GetAllEntityWidgetMappingsByEntityType(Plugin.EntityType)
                        .GroupBy(x => x.WidgetZone)
                        .ToDictionary(x => x.Key, y => true)
                        ;
                        }
                );

            // Zones with no offer mapped are rejected here, before any offer or product query
            // runs.
            if (!sotdWidgetMappings.ContainsKey(widgetZone))
            {
                return Content(string.Empty);
            }

            var model = this.PreparePublicModel(widgetZone);

            // Offers can be removed by schedule, condition or a lack of mapped products, so an
            // empty list is still possible after a mapped zone passes.
            if (model.SaleOfTheDayOffers.Count == 0)
            {
                return Content(string.Empty);
            }

            return this.View("SaleOfTheDay", model);
        }

        /// <summary>
        /// Reads optional productId, categoryId and manufacturerId from the route, matching key
        /// names without regard to case, and passes them on as the context for condition checks.
        /// </summary>
        public SaleOfTheDayListModel PreparePublicModel(string widgetZone)
        {
            var productId = 0;

            // A missing key leaves the id at 0, which later means "no such entity". A non-numeric
            // value makes Convert.ToInt32 throw a FormatException.
            if (RouteData.Values.Keys.Any(x => x.Equals("productId", StringComparison.OrdinalIgnoreCase)))
            {
                productId = Convert.ToInt32(RouteData.Values["productId"].ToString());
            }

            var categoryId = 0;

            if (RouteData.Values.Keys.Any(x => x.Equals("categoryId", StringComparison.OrdinalIgnoreCase)))
            {
                categoryId = Convert.ToInt32(RouteData.Values["categoryId"].ToString());
            }

            var manufacturerId = 0;

            if (RouteData.Values.Keys.Any(x => x.Equals("manufacturerId", StringComparison.OrdinalIgnoreCase)))
            {
                manufacturerId = Convert.ToInt32(RouteData.Values["manufacturerId"].ToString());
            }

            var currentCustomer = this._workContext.CurrentCustomer;

            var model = new SaleOfTheDayListModel
            {
                SaleOfTheDayOffers = this.GetDefaultPublicModels(currentCustomer, productId, categoryId, manufacturerId, widgetZone),
                Theme = ThemeHelper.GetPluginTheme("ObneRia.Nop.Plugins.SaleOfTheDay")
            };

            return model;
        }

        /// <summary>
        /// Returns the offer models for the zone, each with its products filled and its title
        /// localized, or an empty list when no offer qualifies.
        /// </summary>
        private IList<SaleOfTheDayOfferModel> GetDefaultPublicModels(
                Customer customer,
                int productId,
                int categoryId,
                int manufacturerId,
                string widgetZone)
        {
            // The key includes both the widget zone and the current store id, so each zone and
            // store pair caches its own published offer list.
            var cacheKey = this.CacheKeyService.PrepareKeyForDefaultCache(
                CacheKeys.SaleOfTheDayOffersByWidgetZonesCacheKey,
                widgetZone, this._storeContext.CurrentStore.Id);

            var offers = this._staticCacheManager.Get(
                cacheKey,
                () => this._saleOfTheDayService.GetAllPublishedOffersByWidgetZone(widgetZone));

            // The cache holds only published offers for the zone. Schedule and condition checks
            // run on each call outside the cache, because they depend on the time and on the
            // customer and page.
            if (offers.Count > 0)
            {
                // An offer with no schedule record is dropped, not treated as always active.
                offers = offers.Where(x =>
                {
                    var schedule = this._schedulingService.GetScheduleByEntityTypeAndEntityId(
                        Plugin.EntityType, x.Id);

                    if (schedule == null)
                    {
                        return false;
                    }

                    return this._schedulingChecker.Check(schedule);
                }).ToList();

                // An offer with no condition record is also dropped, so an offer needs both a
                // schedule and a condition to show.
                offers = offers.Where(x =>
                {
                    var condition = this._conditionService.GetConditionByEntityTypeAndEntityId(
                        Plugin.EntityType, x.Id, true);

                    if (condition == null)
                    {
                        return false;
                    }

                    // The customer is always checked. Product, category and manufacturer are added
                    // only when the route supplied a nonzero id. For example, on a product page
                    // with productId 42, the list holds the customer, product 42 and a
                    // ProductSpecification built from it.
                    var entities = new List<BaseEntity> {customer};

                    if (productId != 0)
                    {
                        var product = this._productService.GetProductById(productId);
                        entities.Add(product);

                        var productSpec = new ProductSpecification(product);
                        entities.Add(productSpec);
                    }

                    if (categoryId != 0)
                    {
                        var category = this._categoryService.GetCategoryById(categoryId);
                        entities.Add(category);
                    }

                    if (manufacturerId != 0)
                    {
                        var manufacturer = this._manufacturerService.GetManufacturerById(manufacturerId);
                        entities.Add(manufacturer);
                    }

                    // The checker receives the condition together with the entities gathered for
                    // this page.
                    return this._conditionChecker.Check(condition, entities);
                }).ToList();
            }

            var sotdModels = new List<SaleOfTheDayOfferModel>();

            // Returns early so that the mapping query below runs only when at least one offer
            // passed.
            if (offers.Count == 0)
            {
                return sotdModels;
            }

            // Loads every product mapping for this entity type once and filters it in memory per
            // offer, avoiding one query per offer.
            var allSotdMappings = this._entityMappingService.GetAllMappingsByEntityType(Plugin.EntityType);

            foreach (var offer in offers)
            {
                var offerModel = offer.ToModel();

                // For example, the mappings (offer 5, product 30, order 2) and (offer 5, product
                // 10, order 1) give [10, 30] for offer 5.
                var sotdProductIdsFromOffer = allSotdMappings
                    .Where(x => x.EntityId == offerModel.Id)
                    .OrderBy(x => x.DisplayOrder)
                    .Select(x => x.MappedEntityId)
                    .ToArray();

                // An offer with no mapped products is left out entirely.
                if (sotdProductIdsFromOffer.Length == 0)
                {
                    continue;
                }

                // Keeps only products that are not deleted, are published, pass the product
                // service's availability check and are authorized for the current store. An offer
                // whose products all fail these checks is still added, with an empty Products
                // list.
                var sotdProductsFromOffer = this._productService.GetProductsByIds(sotdProductIdsFromOffer)
                    .Where(p => !p.Deleted
                                && p.Published
                                && this._productService.ProductIsAvailable(p)
                                && this._storeMappingService.Authorize(p)).ToList();

                // Builds the standard overview models. Pictures and the special-price date are
                // then filled in by the two helpers below.
                var productModels = this._productModelFactory.PrepareProductOverviewModels(
                    sotdProductsFromOffer, true, false).ToList();

                IList<ProductOverviewModelWithThumbs> sotdProducts = new List<ProductOverviewModelWithThumbs>();
                foreach(var productModel in productModels)
                {
                    var productOverviewModelWithThumbs = new ProductOverviewModelWithThumbs();

                    productOverviewModelWithThumbs.ProductOverviewModel = productModel;
                    this.PrepareProductPictureThumbModels(productOverviewModelWithThumbs);
                    // Receives the filtered product entities so the helper can find the entity
                    // that matches this overview by id.
                    this.PrepareProductSpecialPriceEndDate(sotdProductsFromOffer, productOverviewModelWithThumbs);

                    sotdProducts.Add(productOverviewModelWithThumbs);
                }

                offerModel.Products = sotdProducts;

                // Overwrites the mapped Title with the localization service's value for the
                // offer's Title property.
                offerModel.Title =
                    this._localizationService.GetLocalized(offer, x => x.Title,
                        null, true, true);

                sotdModels.Add(offerModel);
            }

            return sotdModels;
        }

        /// <summary>
        /// Sets the overview's default picture and fills the full thumbnail list from the product's
        /// pictures, caching both together.
        /// </summary>
        private void PrepareProductPictureThumbModels(ProductOverviewModelWithThumbs productOverviewModel)
        {
            var isAssociatedProduct = false;
            int defaultPictureSize = isAssociatedProduct ?
                this._mediaSettings.AssociatedProductPictureSize :
                this._mediaSettings.ProductDetailsPictureSize;

            // The key includes the product id, picture size, flag, working language, whether the
            // connection is secured and the store. Any of these can change picture URLs or
            // localized titles, so each combination gets its own cache entry.
            var cacheKey = this.CacheKeyService.PrepareKeyForDefaultCache(
                CacheKeys.SaleOfTheDayPictureThumbsCacheKey,
                productOverviewModel.ProductOverviewModel.Id,
                defaultPictureSize, isAssociatedProduct,
                this._workContext.WorkingLanguage.Id, this._webHelper.IsCurrentConnectionSecured(),
                this._storeContext.CurrentStore.Id);

            // The factory returns an anonymous object holding the default picture and the list,
            // and Get infers that type. Both parts are then read back from one cache entry.
            var pictureModels = this._staticCacheManager.Get(cacheKey, () =>
            {
                //load product pictures
                var pictures = this._pictureService.GetPicturesByProductId(productOverviewModel.ProductOverviewModel.Id);

                // The first picture returned is the default. With no pictures, both URLs are empty
                // strings, while the title and alt text still fall back to the formatted resource
                // that uses the product name.
                var defaultPicture = pictures.FirstOrDefault();
                var defaultPictureModel = new PictureModel
                {
                    ImageUrl = (defaultPicture != null ? this._pictureService.GetPictureUrl(defaultPicture.Id, defaultPictureSize, !isAssociatedProduct) : string.Empty),
                    FullSizeImageUrl = (defaultPicture != null ? this._pictureService.GetPictureUrl(defaultPicture.Id, 0, !isAssociatedProduct) : string.Empty),
                    Title = string.Format(this._localizationService.GetResource("Media.Product.ImageLinkTitleFormat.Details"), productOverviewModel.ProductOverviewModel.Name),
                    AlternateText = string.Format(this._localizationService.GetResource("Media.Product.ImageAlternateTextFormat.Details"), productOverviewModel.ProductOverviewModel.Name)
                };
                //"title" attribute
                defaultPictureModel.Title = (defaultPicture != null && !string.IsNullOrEmpty(defaultPicture.TitleAttribute)) ?
                    defaultPicture.TitleAttribute :
                    string.Format(this._localizationService.GetResource("Media.Product.ImageLinkTitleFormat.Details"), productOverviewModel.ProductOverviewModel.Name);
                //"alt" attribute
                defaultPictureModel.AlternateText = (defaultPicture != null && !string.IsNullOrEmpty(defaultPicture.AltAttribute)) ?
                    defaultPicture.AltAttribute :
                    string.Format(this._localizationService.GetResource("Media.Product.ImageAlternateTextFormat.Details"), productOverviewModel.ProductOverviewModel.Name);

                //all pictures
                var pictureModels = new List<PictureModel>();
                // Each picture gets a thumbnail URL at ProductThumbPictureSizeOnProductDetailsPage
                // and a full-size URL. Its own title and alt attributes are used when not empty;
                // otherwise the formatted resources that use the product name are used.
                foreach (var picture in pictures)
                {
                    var pictureModel = new PictureModel
                    {
                        ImageUrl = (picture != null ? this._pictureService.GetPictureUrl(picture.Id, this._mediaSettings.ProductThumbPictureSizeOnProductDetailsPage) : string.Empty),
                        FullSizeImageUrl = (picture != null ? this._pictureService.GetPictureUrl(picture.Id) : string.Empty),
                        Title = string.Format(this._localizationService.GetResource("Media.Product.ImageLinkTitleFormat.Details"), productOverviewModel.ProductOverviewModel.Name),
                        AlternateText = string.Format(this._localizationService.GetResource("Media.Product.ImageAlternateTextFormat.Details"), productOverviewModel.ProductOverviewModel.Name)
                    };
                    //"title" attribute
                    pictureModel.Title = !string.IsNullOrEmpty(picture.TitleAttribute) ? picture.TitleAttribute : 
                        string.Format(this._localizationService.GetResource("Media.Product.ImageLinkTitleFormat.Details"), productOverviewModel.ProductOverviewModel.Name);
                    //"alt" attribute
                    pictureModel.AlternateText = !string.IsNullOrEmpty(picture.AltAttribute) ? picture.AltAttribute : 
                        string.Format(this._localizationService.GetResource("Media.Product.ImageAlternateTextFormat.Details"), productOverviewModel.ProductOverviewModel.Name);
                    pictureModels.Add(pictureModel);
                }

                return new
                {
                    DefaultPictureModel = defaultPictureModel,
                    PictureModels = pictureModels
                };
            });

            // Replaces the default picture on the wrapped overview model, and keeps the full list
            // on the wrapper itself.
            productOverviewModel.ProductOverviewModel.DefaultPictureModel = pictureModels.DefaultPictureModel;
            productOverviewModel.PictureModels = pictureModels.PictureModels;
        }

        /// <summary>
        /// Copies the end date of the preferred tier price for the current customer and store at
        /// quantity 1 onto the wrapper, when such a price exists and has an end date.
        /// </summary>
        private void PrepareProductSpecialPriceEndDate(
            IEnumerable<Product> products,
            ProductOverviewModelWithThumbs productOverviewModelWithThumbs)
        {
            // If no product entity matches the overview id, SpecialPriceEndDate is left unchanged.
            var product = products.FirstOrDefault(prod => prod.Id == productOverviewModelWithThumbs.ProductOverviewModel.Id);
            if (product != null)
            {
                var preferredTierPrice = this._productService.GetPreferredTierPrice(
                    product, this._workContext.CurrentCustomer, this._storeContext.CurrentStore.Id, 1);

                if (preferredTierPrice != null)
                {
                    // A tier price with no end date also leaves SpecialPriceEndDate unchanged.
                    if (preferredTierPrice.EndDateTimeUtc != null)
                    {
                        productOverviewModelWithThumbs.SpecialPriceEndDate = preferredTierPrice.EndDateTimeUtc;
                    }
                }
            }
        }
    }
}

// Host stand-in: the shop platform's services that the plug-in calls (settings, localization, stores, catalog, media, events, security, plug-ins).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Autofac;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Events;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();

        ISettings LoadSetting(Type type, int storeId = 0);

        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new();

        void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();

        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();

        void DeleteSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();

        void ClearCache();
    }

    /// <summary>
    /// Settings are rows named typename.propertyname per store; a store without its own value gets
    /// the all-stores value (store 0). Lists of strings are stored comma-separated.
    /// </summary>
    public class SettingService : ISettingService
    {
        private static readonly CacheKey AllSettingsCacheKey = new CacheKey("nop.setting.all", "nop.setting");
        private readonly IRepository<Setting> _settingRepository;
        private readonly IEventPublisher _eventPublisher;
        private readonly IStaticCacheManager _staticCacheManager;

        public SettingService(IRepository<Setting> settingRepository, IEventPublisher eventPublisher, IStaticCacheManager staticCacheManager)
        {
            this._settingRepository = settingRepository;
            this._eventPublisher = eventPublisher;
            this._staticCacheManager = staticCacheManager;
        }

        public T LoadSetting<T>(int storeId = 0) where T : ISettings, new()
        {
            return (T)this.LoadSetting(typeof(T), storeId);
        }

        public ISettings LoadSetting(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var allSettings = this._staticCacheManager.Get(AllSettingsCacheKey, () => this._settingRepository.Table.ToList());
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var key = Key(type, property.Name);
                var setting = allSettings.FirstOrDefault(s => s.Name == key && s.StoreId == storeId) ?? allSettings.FirstOrDefault(s => s.Name == key && s.StoreId == 0);
                if (setting != null)
                {
                    property.SetValue(settings, property.PropertyType == typeof(List<string>)
                        ? setting.Value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
                }
            }

            return settings;
        }

        public void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                this.SetSetting(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
            }

            this.ClearCache();
        }

        public void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            this.SetSetting(Key(keySelector), keySelector.Compile()(settings), storeId);
            if (clearCache)
            {
                this.ClearCache();
            }
        }

        public bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            return this.Find(Key(keySelector), storeId) != null;
        }

        public void DeleteSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            var setting = this.Find(Key(keySelector), storeId);
            if (setting != null)
            {
                this._settingRepository.Delete(setting);
                this._eventPublisher.EntityDeleted(setting);
                this.ClearCache();
            }
        }

        public void ClearCache()
        {
            this._staticCacheManager.RemoveByPrefix("nop.setting");
        }

        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
        {
            return Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);
        }

        private static string Key(Type type, string propertyName)
        {
            return $"{type.Name}.{propertyName}".ToLowerInvariant();
        }

        private Setting Find(string key, int storeId)
        {
            return this._settingRepository.Table.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);
        }

        private void SetSetting(string key, object value, int storeId)
        {
            var text = value is IEnumerable<string> list ? string.Join(",", list) : Convert.ToString(value, CultureInfo.InvariantCulture);
            var setting = this.Find(key, storeId);
            if (setting == null)
            {
                setting = new Setting { Name = key, Value = text, StoreId = storeId };
                this._settingRepository.Insert(setting);
                this._eventPublisher.EntityInserted(setting);
            }
            else
            {
                setting.Value = text;
                this._settingRepository.Update(setting);
                this._eventPublisher.EntityUpdated(setting);
            }
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        void HandleEvent(T eventMessage);
    }

    public interface IEventPublisher
    {
        void Publish<TEvent>(TEvent @event);
    }

    /// <summary>
    /// Hands an event to every consumer of its type in the current lifetime scope.
    /// </summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly ILifetimeScope _lifetimeScope;

        public EventPublisher(ILifetimeScope lifetimeScope)
        {
            this._lifetimeScope = lifetimeScope;
        }

        /// <summary>
        /// An exception thrown by a consumer stops the loop and reaches the caller here. The
        /// platform's publisher catches and logs each consumer's exception and goes on with the
        /// next consumer.
        /// </summary>
        public void Publish<TEvent>(TEvent @event)
        {
            foreach (var consumer in this._lifetimeScope.Resolve<IEnumerable<IConsumer<TEvent>>>())
            {
                consumer.HandleEvent(@event);
            }
        }
    }

    public static class EventPublisherExtensions
    {
        public static void EntityInserted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            eventPublisher.Publish(new EntityInsertedEvent<T>(entity));
        }

        public static void EntityUpdated<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            eventPublisher.Publish(new EntityUpdatedEvent<T>(entity));
        }

        public static void EntityDeleted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            eventPublisher.Publish(new EntityDeletedEvent<T>(entity));
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        /// <summary>
        /// The resource's text in the working language, or the key itself when there is none.
        /// </summary>
        string GetResource(string resourceKey);

        TPropType GetLocalized<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TEntity : BaseEntity, ILocalizedEntity;
    }

    public interface ILocalizedEntityService
    {
        void SaveLocalizedValue<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity;
    }

    public interface ILanguageService
    {
        IList<Language> GetAllLanguages(bool showHidden = false);
    }

    public class LocalizationService : ILocalizationService, ILocalizedEntityService, ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IWorkContext _workContext;

        public LocalizationService(
            IRepository<Language> languageRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<LocaleStringResource> resourceRepository,
            IWorkContext workContext)
        {
            this._languageRepository = languageRepository;
            this._localizedPropertyRepository = localizedPropertyRepository;
            this._resourceRepository = resourceRepository;
            this._workContext = workContext;
        }

        /// <summary>
        /// The name must match exactly here, while the platform trims and lowercases the key before
        /// looking it up.
        /// </summary>
        public string GetResource(string resourceKey)
        {
            var languageId = this._workContext.WorkingLanguage?.Id ?? 0;
            return this._resourceRepository.Table
                .Where(r => r.LanguageId == languageId && r.ResourceName == resourceKey)
                .Select(r => r.ResourceValue).FirstOrDefault() ?? resourceKey;
        }

        /// <summary>
        /// The stored value for the language (the working one when none is given); with
        /// ensureTwoPublishedLanguages it is read only when two languages are published. Without a
        /// stored value, the entity's own value when returnDefaultValue is set.
        /// </summary>
        public TPropType GetLocalized<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TEntity : BaseEntity, ILocalizedEntity
        {
            var id = languageId ?? this._workContext.WorkingLanguage?.Id ?? 0;
            if (id > 0 && (!ensureTwoPublishedLanguages || this.GetAllLanguages().Count > 1))
            {
                var value = this.Find(entity, ((MemberExpression)keySelector.Body).Member.Name, id)?.LocaleValue;
                if (!string.IsNullOrEmpty(value))
                {
                    return (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(value);
                }
            }

            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        /// <summary>
        /// Inserts or updates the value; an empty value removes the stored one.
        /// </summary>
        public void SaveLocalizedValue<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
        {
            var localeKey = ((MemberExpression)keySelector.Body).Member.Name;
            var property = this.Find(entity, localeKey, languageId);
            if (property == null)
            {
                if (!string.IsNullOrEmpty(localeValue))
                {
                    this._localizedPropertyRepository.Insert(new LocalizedProperty
                    {
                        EntityId = entity.Id,
                        LanguageId = languageId,
                        LocaleKeyGroup = typeof(T).Name,
                        LocaleKey = localeKey,
                        LocaleValue = localeValue
                    });
                }
            }
            else if (string.IsNullOrEmpty(localeValue))
            {
                this._localizedPropertyRepository.Delete(property);
            }
            else
            {
                property.LocaleValue = localeValue;
                this._localizedPropertyRepository.Update(property);
            }
        }

        public IList<Language> GetAllLanguages(bool showHidden = false)
        {
            return this._languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ToList();
        }

        private LocalizedProperty Find<T>(T entity, string localeKey, int languageId) where T : BaseEntity
        {
            var entityId = entity.Id;
            var localeKeyGroup = typeof(T).Name;
            return this._localizedPropertyRepository.Table.FirstOrDefault(p =>
                p.EntityId == entityId && p.LanguageId == languageId && p.LocaleKeyGroup == localeKeyGroup && p.LocaleKey == localeKey);
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        IList<Store> GetAllStores();
    }

    public interface IStoreMappingService
    {
        /// <summary>
        /// Whether the entity may show in the current store.
        /// </summary>
        bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported;

        IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported;

        void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;

        void DeleteStoreMapping(StoreMapping storeMapping);
    }

    public class StoreMappingService : IStoreMappingService, IStoreService
    {
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IRepository<Store> _storeRepository;
        private readonly IStoreContext _storeContext;

        public StoreMappingService(IRepository<StoreMapping> storeMappingRepository, IRepository<Store> storeRepository, IStoreContext storeContext)
        {
            this._storeMappingRepository = storeMappingRepository;
            this._storeRepository = storeRepository;
            this._storeContext = storeContext;
        }

        /// <summary>
        /// A null entity throws here, where the platform returns false. The platform also allows
        /// every entity when the store id is 0.
        /// </summary>
        public bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported
        {
            return !entity.LimitedToStores || this.GetStoreMappings(entity).Any(m => m.StoreId == this._storeContext.CurrentStore.Id);
        }

        public IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported
        {
            var entityId = entity.Id;
            var entityName = typeof(T).Name;
            return this._storeMappingRepository.Table.Where(m => m.EntityId == entityId && m.EntityName == entityName).ToList();
        }

        public void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported
        {
            this._storeMappingRepository.Insert(new StoreMapping { EntityId = entity.Id, EntityName = typeof(T).Name, StoreId = storeId });
        }

        public void DeleteStoreMapping(StoreMapping storeMapping)
        {
            this._storeMappingRepository.Delete(storeMapping);
        }

        public IList<Store> GetAllStores()
        {
            // Stores are ordered by Id only here, while the platform sorts them by display order,
            // then by Id.
            return this._storeRepository.Table.OrderBy(s => s.Id).ToList();
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Product GetProductById(int productId);

        /// <summary>
        /// The products in the order of the given ids.
        /// </summary>
        IList<Product> GetProductsByIds(int[] productIds);

        bool ProductIsAvailable(Product product);

        /// <summary>
        /// The tier price of the store (or of all stores) that holds now and has the highest
        /// quantity up to the given one.
        /// </summary>
        TierPrice GetPreferredTierPrice(Product product, Customer customer, int storeId, int quantity);
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
    }

    public interface IManufacturerService
    {
        Manufacturer GetManufacturerById(int manufacturerId);
    }

    public class CatalogService : IProductService, ICategoryService, IManufacturerService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<TierPrice> _tierPriceRepository;
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<Manufacturer> _manufacturerRepository;

        public CatalogService(
            IRepository<Product> productRepository,
            IRepository<TierPrice> tierPriceRepository,
            IRepository<Category> categoryRepository,
            IRepository<Manufacturer> manufacturerRepository)
        {
            this._productRepository = productRepository;
            this._tierPriceRepository = tierPriceRepository;
            this._categoryRepository = categoryRepository;
            this._manufacturerRepository = manufacturerRepository;
        }

        public Product GetProductById(int productId)
        {
            return this._productRepository.GetById(productId);
        }

        public IList<Product> GetProductsByIds(int[] productIds)
        {
            var products = this._productRepository.Table.Where(p => productIds.Contains(p.Id)).ToList();
            return productIds.Select(id => products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList();
        }

        public bool ProductIsAvailable(Product product)
        {
            var now = DateTime.UtcNow;
            return (product.AvailableStartDateTimeUtc == null || product.AvailableStartDateTimeUtc <= now)
                && (product.AvailableEndDateTimeUtc == null || product.AvailableEndDateTimeUtc >= now);
        }

        /// <summary>
        /// The customer argument is ignored here. The platform also keeps only tier prices that
        /// have no customer role or one of the customer's roles.
        /// </summary>
        public TierPrice GetPreferredTierPrice(Product product, Customer customer, int storeId, int quantity)
        {
            var now = DateTime.UtcNow;
            return this._tierPriceRepository.Table.Where(t => t.ProductId == product.Id).ToList()
                .Where(t => (t.StoreId == 0 || t.StoreId == storeId)
                            && (t.StartDateTimeUtc == null || t.StartDateTimeUtc <= now)
                            && (t.EndDateTimeUtc == null || t.EndDateTimeUtc >= now)
                            && t.Quantity <= quantity)
                .OrderByDescending(t => t.Quantity).FirstOrDefault();
        }

        public Category GetCategoryById(int categoryId)
        {
            return this._categoryRepository.GetById(categoryId);
        }

        public Manufacturer GetManufacturerById(int manufacturerId)
        {
            return this._manufacturerRepository.GetById(manufacturerId);
        }
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        IList<Picture> GetPicturesByProductId(int productId);

        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
    }

    public class PictureService : IPictureService
    {
        private readonly IRepository<Picture> _pictureRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IWebHelper _webHelper;

        public PictureService(IRepository<Picture> pictureRepository, IRepository<ProductPicture> productPictureRepository, IWebHelper webHelper)
        {
            this._pictureRepository = pictureRepository;
            this._productPictureRepository = productPictureRepository;
            this._webHelper = webHelper;
        }

        public IList<Picture> GetPicturesByProductId(int productId)
        {
            return (from productPicture in this._productPictureRepository.Table
                    join picture in this._pictureRepository.Table on productPicture.PictureId equals picture.Id
                    where productPicture.ProductId == productId
                    orderby productPicture.DisplayOrder
                    select picture).ToList();
        }

        /// <summary>
        /// Size 0 is the full-size picture.
        /// </summary>
        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true)
        {
            // Only builds a URL from the id and size here. showDefaultPicture is ignored and the
            // picture is neither looked up nor resized, whereas the platform makes the thumbnail
            // and falls back to a default picture when the picture is missing.
            return $"{this._webHelper.GetStoreLocation()}images/thumbs/{pictureId:0000000}_{targetSize}.jpeg";
        }
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        bool Authorize(string permissionSystemName);
    }

    /// <summary>
    /// Grants plug-in management ("ManagePlugins") to customers in the Administrators role only.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext)
        {
            this._workContext = workContext;
        }

        /// <summary>
        /// Any other permission name is refused here, while the platform checks the permission
        /// records mapped to the customer's roles.
        /// </summary>
        public bool Authorize(string permissionSystemName)
        {
            return permissionSystemName == "ManagePlugins" && this._workContext.CurrentCustomer?.CustomerRole == "Administrators";
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin
    {
        IList<string> GetWidgetZones();

        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Services.Plugins
{
    /// <summary>
    /// Platform plug-ins take their system name from their descriptor file, not from their assembly
    /// name as here.
    /// </summary>
    public abstract class BasePlugin
    {
        /// <summary>
        /// A plug-in's system name is its assembly's name.
        /// </summary>
        public string SystemName => this.GetType().Assembly.GetName().Name;

        public abstract string GetConfigurationPageUrl();

        public abstract void Install();

        public abstract void Uninstall();
    }

    public class PluginSettings : ISettings
    {
        public List<string> InstalledPluginSystemNames { get; set; } = new List<string>();
    }

    /// <summary>
    /// Installs and uninstalls plug-ins and remembers which are installed.
    /// </summary>
    public class PluginService
    {
        private readonly IMigrationManager _migrationManager;
        private readonly ISettingService _settingService;
        private readonly PluginSettings _pluginSettings;

        public PluginService(IMigrationManager migrationManager, ISettingService settingService, PluginSettings pluginSettings)
        {
            this._migrationManager = migrationManager;
            this._settingService = settingService;
            this._pluginSettings = pluginSettings;
        }

        public bool IsInstalled(BasePlugin plugin)
        {
            return this._pluginSettings.InstalledPluginSystemNames.Contains(plugin.SystemName);
        }

        /// <summary>
        /// Runs the plug-in's migrations up, then its Install.
        /// </summary>
        public void Install(BasePlugin plugin)
        {
            if (!this.IsInstalled(plugin))
            {
                this._migrationManager.ApplyUpMigrations(plugin.GetType().Assembly);
                plugin.Install();
                this._pluginSettings.InstalledPluginSystemNames.Add(plugin.SystemName);
                this._settingService.SaveSetting(this._pluginSettings);
            }
        }

        /// <summary>
        /// Runs the plug-in's Uninstall, then its migrations down.
        /// </summary>
        public void Uninstall(BasePlugin plugin)
        {
            if (this.IsInstalled(plugin))
            {
                plugin.Uninstall();
                this._migrationManager.ApplyDownMigrations(plugin.GetType().Assembly);
                this._pluginSettings.InstalledPluginSystemNames.Remove(plugin.SystemName);
                this._settingService.SaveSetting(this._pluginSettings);
            }
        }
    }
}

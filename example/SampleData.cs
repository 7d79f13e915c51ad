// The host's start: a small sample catalogue and one sample offer, so the widget shows at once.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Framework.Domain.Enums;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Services;
using ObneRia.Nop.Scheduling.Domain;

namespace Example
{
    public static class SampleData
    {
        /// <summary>
        /// Does nothing when the database already has a store.
        /// </summary>
        public static void InstallOnFreshDatabase(IServiceProvider services)
        {
            // Settings classes and plug-ins are registered per lifetime scope, so they are
            // resolved from a scope created here; disposing the scope at the end releases them.
            using var scope = services.CreateScope();
            var provider = scope.ServiceProvider;
            var storeRepository = provider.GetRequiredService<IRepository<Store>>();
            // Any existing store counts as an already seeded database. This is the only check, so
            // a database that has a store but no offer is left as it is.
            if (storeRepository.Table.Any())
            {
                return;
            }

            // Insert sets each entity's Id. Later rows use those ids (language.Id,
            // runningShoes.Id, picture.Id, offer.Id), so each entity is inserted before the rows
            // that point to it.
            storeRepository.Insert(new Store { Name = "Main store" });
            storeRepository.Insert(new Store { Name = "Second store" });
            var languageRepository = provider.GetRequiredService<IRepository<Language>>();
            var english = new Language { Name = "English", LanguageCulture = "en-US", Published = true, DisplayOrder = 1 };
            var german = new Language { Name = "Deutsch", LanguageCulture = "de-DE", Published = true, DisplayOrder = 2 };
            languageRepository.Insert(english);
            languageRepository.Insert(german);
            var resourceRepository = provider.GetRequiredService<IRepository<LocaleStringResource>>();
            // Each language gets both picture text resources, with the same English text in both.
            foreach (var language in new[] { english, german })
            {
                resourceRepository.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = "Media.Product.ImageLinkTitleFormat.Details", ResourceValue = "Show details for {0}" });
                resourceRepository.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = "Media.Product.ImageAlternateTextFormat.Details", ResourceValue = "Picture of {0}" });
            }

            var customerRepository = provider.GetRequiredService<IRepository<Customer>>();
            // The Administrators role is the one the permission service accepts for managing
            // plug-ins.
            customerRepository.Insert(new Customer { CustomerRole = "Administrators" });
            customerRepository.Insert(new Customer { CustomerRole = "Guests" });
            provider.GetRequiredService<IRepository<Category>>().Insert(new Category { Name = "Shoes" });
            provider.GetRequiredService<IRepository<Manufacturer>>().Insert(new Manufacturer { Name = "Acme" });
            var productRepository = provider.GetRequiredService<IRepository<Product>>();
            var runningShoes = new Product { Name = "Running shoes", Price = 59.90m, Published = true };
            var trailShoes = new Product { Name = "Trail shoes", Price = 79m, Published = true };
            productRepository.Insert(runningShoes);
            productRepository.Insert(trailShoes);
            productRepository.Insert(new Product { Name = "Sandals", Price = 19m, Published = true });
            var picture = new Picture();
            provider.GetRequiredService<IRepository<Picture>>().Insert(picture);
            provider.GetRequiredService<IRepository<ProductPicture>>().Insert(new ProductPicture { ProductId = runningShoes.Id, PictureId = picture.Id });
            // The tier price has quantity 1, no start date and store 0 (every store), and it ends
            // seven days from now. Until then GetPreferredTierPrice returns it for a single item:
            // 49.90 against the list price of 59.90.
            provider.GetRequiredService<IRepository<TierPrice>>().Insert(new TierPrice { ProductId = runningShoes.Id, Quantity = 1, Price = 49.90m, EndDateTimeUtc = DateTime.UtcNow.AddDays(7) });

            // Every registered plug-in is installed before the offer and its mappings are written.
            // PluginService.Install runs each plug-in assembly's migrations up before that
            // plug-in's own Install.
            var pluginService = provider.GetRequiredService<PluginService>();
            foreach (var plugin in provider.GetServices<BasePlugin>())
            {
                pluginService.Install(plugin);
            }

            // SaveSetting without a storeId writes every property as the value for all stores
            // (store 0).
            provider.GetRequiredService<ISettingService>().SaveSetting(new SaleOfTheDaySettings { Enabled = true, ShowSpecialPriceCountdownTimer = true });
            var offer = new SaleOfTheDayOffer { Title = "Deal of the day", Published = true };
            provider.GetRequiredService<ISaleOfTheDayService>().CreateOffer(offer);
            // The German title is stored as a localized property of the offer. GetLocalized reads
            // it only while at least two languages are published, as the two seeded here are.
            provider.GetRequiredService<ILocalizedEntityService>().SaveLocalizedValue(offer, x => x.Title, "Angebot des Tages", german.Id);
            provider.GetRequiredService<IRepository<EntityWidgetMapping>>().Insert(new EntityWidgetMapping { EntityType = EntityType._7S_SaleOfTheDay, EntityId = offer.Id, WidgetZone = "home_page_top" });
            var entityMappingRepository = provider.GetRequiredService<IRepository<EntityMapping>>();
            // DisplayOrder 0 and 1 put the running shoes before the trail shoes among the offer's
            // mapped products.
            entityMappingRepository.Insert(new EntityMapping { EntityType = EntityType._7S_SaleOfTheDay, EntityId = offer.Id, MappedEntityId = runningShoes.Id, DisplayOrder = 0 });
            entityMappingRepository.Insert(new EntityMapping { EntityType = EntityType._7S_SaleOfTheDay, EntityId = offer.Id, MappedEntityId = trailShoes.Id, DisplayOrder = 1 });
            // The schedule runs from one day ago to thirty days ahead, so the offer is already in
            // its window right after seeding.
            provider.GetRequiredService<IRepository<Schedule>>().Insert(new Schedule { EntityType = EntityType._7S_SaleOfTheDay, EntityId = offer.Id, FromDate = DateTime.UtcNow.AddDays(-1), ToDate = DateTime.UtcNow.AddDays(30) });

            // A condition without statements holds for every customer and page.
            provider.GetRequiredService<IRepository<Condition>>().Insert(new Condition { EntityType = EntityType._7S_SaleOfTheDay, EntityId = offer.Id });
        }
    }
}

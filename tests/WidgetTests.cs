/*
 * Renders the storefront and checks each rule that decides whether an offer shows and what it
 * lists. An offer draws on several linked rows: a widget zone mapping, product entity mappings, a
 * schedule, a condition with its statements, and store mappings. The tests edit these rows
 * directly through repositories, then fetch pages through clients whose cookies pick a language,
 * store or customer. The last test checks which kinds of change replace an offer that has already
 * been rendered.
 */
using System.Text.RegularExpressions;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Events;
using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Framework.Domain.Enums;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Services;
using ObneRia.Nop.Scheduling.Domain;

namespace Tests
{
    public class WidgetTests
    {
        private const EntityType Offer = EntityType._7S_SaleOfTheDay;

        [Fact]
        public async Task HomePageShowsTheOfferWithItsProducts()
        {
            using var shop = new ShopFactory();
            // Picture 1 gets a title attribute, which its image uses in place of the "Show details
            // for" text that Trail shoes still gets.
            shop.InScope(provider => provider.Repository<Picture>().Update(new Picture { Id = 1, TitleAttribute = "Our best runner" }));
            // The languageId cookie selects language 2, in which the heading renders as the
            // asserted translated title.
            var client = shop.Client("languageId=2");
            var html = await client.GetStringAsync("/");

            Assert.Contains("<h2>Angebot des Tages</h2>", html);
            // The countdown text sits inside the Running shoes block, at price 59.90, before the
            // Trail shoes block begins.
            Assert.Matches("<img src=\"http://localhost/images/thumbs/0000001_550.jpeg\" title=\"Our best runner\" alt=\"Picture of Running shoes\" />\\s*"
                           + "<span class=\"name\">Running shoes</span>\\s*<span class=\"price\">59.90</span>[^/]*Special price until [^/]*/span>[^/]*/div>"
                           + "\\s*<div class=\"product\">\\s*<img src=\"\" title=\"Show details for Trail shoes\" alt=\"Picture of Trail shoes\" />", html);
            // The countdown shows the first tier price's end time, formatted to the minute.
            Assert.Contains($"Special price until {shop.Rows<TierPrice>()[0].EndDateTimeUtc:yyyy-MM-dd HH:mm}", html);

            // Only Enabled is set here, so ShowSpecialPriceCountdownTimer keeps its default and
            // the countdown disappears.
            SaveSettings(shop, new SaleOfTheDaySettings { Enabled = true });
            Assert.DoesNotContain("Special price until", await client.GetStringAsync("/"));
        }

        [Fact]
        public async Task OfferIsLeftOutWhenAFilterFails()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            // Looks for the widget's marker text; other switches to a client with different
            // cookies, and path switches to a page other than home.
            async Task Shows(bool expected, HttpClient other = null, string path = "/") => Assert.Equal(expected, (await (other ?? client).GetStringAsync(path)).Contains("sale-of-the-day"));
            void UpdateOffer(bool published, bool limitedToStores) => shop.InScope(provider => provider.GetRequiredService<ISaleOfTheDayService>().UpdateOffer(new SaleOfTheDayOffer { Id = 1, Title = "Deal of the day", Published = published, LimitedToStores = limitedToStores }));
            await Shows(true);
            await Shows(false, path: "/product/1");

            // Default settings leave Enabled off, which on its own hides the offer.
            SaveSettings(shop, new SaleOfTheDaySettings());
            await Shows(false);
            SaveSettings(shop, new SaleOfTheDaySettings { Enabled = true });
            // An empty active widget list hides the offer even when Enabled is on.
            SaveSettings(shop, new WidgetSettings());
            await Shows(false);
            SaveSettings(shop, new WidgetSettings { ActiveWidgetSystemNames = { "ObneRia.Nop.Plugins.SaleOfTheDay" } });
            await Shows(true);

            UpdateOffer(false, false);
            await Shows(false);
            // Store 2 is the only mapped store, so once LimitedToStores is set, the default client
            // no longer qualifies but a store 2 client does.
            shop.InScope(provider => provider.Repository<StoreMapping>().Insert(new StoreMapping { EntityId = 1, EntityName = nameof(SaleOfTheDayOffer), StoreId = 2 }));
            UpdateOffer(true, true);
            await Shows(false);
            await Shows(true, shop.Client("storeId=2"));
            UpdateOffer(true, false);

            // The statement requires the Administrators role, which the default client passes and
            // customer 2 fails.
            shop.InScope(provider => provider.Repository<ConditionStatement>().Insert(new ConditionStatement { ConditionId = 1, ConditionType = ConditionType.Customer, Property = "CustomerRole", Value = "Administrators" }));
            await Shows(true);
            await Shows(false, shop.Client("customerId=2"));
            // With its condition row deleted the offer is hidden; a new condition with no
            // statements lets it through again.
            shop.InScope(provider => provider.Repository<Condition>().Delete(new Condition { Id = 1 }));
            await Shows(false);
            shop.InScope(provider => provider.Repository<Condition>().Insert(new Condition { EntityType = Offer, EntityId = 1 }));
            await Shows(true);

            // A schedule that ended a minute ago hides the offer, and so does having no schedule;
            // a schedule with no dates set shows it again.
            shop.InScope(provider => provider.Repository<Schedule>().Update(new Schedule { Id = 1, EntityType = Offer, EntityId = 1, ToDate = DateTime.UtcNow.AddMinutes(-1) }));
            await Shows(false);
            shop.InScope(provider => provider.Repository<Schedule>().Delete(new Schedule { Id = 1 }));
            await Shows(false);
            shop.InScope(provider => provider.Repository<Schedule>().Insert(new Schedule { EntityType = Offer, EntityId = 1 }));
            await Shows(true);

            // Removing every product mapping hides the offer.
            shop.InScope(provider => shop.Rows<EntityMapping>().ForEach(provider.Repository<EntityMapping>().Delete));
            await Shows(false);
        }

        [Fact]
        public async Task UnavailableProductsAreDroppedAndOffersFollowTheZoneOrder()
        {
            using var shop = new ShopFactory();
            shop.InScope(provider =>
            {
                // Each product fails one availability rule: deleted, unpublished, past its
                // available end date, or limited to stores with only store 2 mapped.
                var dropped = new[]
                {
                    new Product { Name = "Deleted", Published = true, Deleted = true }, new Product { Name = "Unpublished" },
                    new Product { Name = "Expired", Published = true, AvailableEndDateTimeUtc = DateTime.UtcNow.AddDays(-1) },
                    new Product { Name = "Elsewhere", Published = true, LimitedToStores = true },
                };
                // Insert fills in each Id, which the mappings below use.
                dropped.ToList().ForEach(provider.Repository<Product>().Insert);
                provider.Repository<StoreMapping>().Insert(new StoreMapping { EntityId = dropped[3].Id, EntityName = nameof(Product), StoreId = 2 });
                var offer = new SaleOfTheDayOffer { Title = "Empty deal", Published = true };
                provider.GetRequiredService<ISaleOfTheDayService>().CreateOffer(offer);
                // DisplayOrder -1 puts this offer ahead of the seeded one in home_page_top.
                provider.Repository<EntityWidgetMapping>().Insert(new EntityWidgetMapping { EntityType = Offer, EntityId = offer.Id, WidgetZone = "home_page_top", DisplayOrder = -1 });
                provider.Repository<Schedule>().Insert(new Schedule { EntityType = Offer, EntityId = offer.Id });
                provider.Repository<Condition>().Insert(new Condition { EntityType = Offer, EntityId = offer.Id });
                foreach (var product in dropped)
                {
                    // Each dropped product is mapped to both offers, so both must filter it out.
                    provider.Repository<EntityMapping>().Insert(new EntityMapping { EntityType = Offer, EntityId = 1, MappedEntityId = product.Id });
                    provider.Repository<EntityMapping>().Insert(new EntityMapping { EntityType = Offer, EntityId = offer.Id, MappedEntityId = product.Id });
                }
            });

            var html = await shop.Client().GetStringAsync("/");
            Assert.Matches("<h2>Empty deal</h2>\\s*</div>\\s*<div class=\"offer\">\\s*<h2>Deal of the day</h2>", html);
            // Only the seeded products survive, in order. The empty offer still renders its
            // heading with no products, unlike an offer that has no mappings at all.
            Assert.Equal(new[] { "Running shoes", "Trail shoes" }, Regex.Matches(html, "class=\"name\">([^<]*)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public async Task ConditionIsCheckedAgainstThePageEntity()
        {
            using var shop = new ShopFactory();
            shop.InScope(provider =>
            {
                // Mapping the offer to the detail page zones lets its condition be checked against
                // the product, category or manufacturer that each page shows.
                foreach (var zone in new[] { "productdetails_top", "categorydetails_top", "manufacturerdetails_top" })
                {
                    provider.Repository<EntityWidgetMapping>().Insert(new EntityWidgetMapping { EntityType = Offer, EntityId = 1, WidgetZone = zone });
                }
            });
            var client = shop.Client();

            // Each case pairs a statement with a page whose entity matches it and a page whose
            // entity doesn't; for example, Name "Trail shoes" matches product 2 but not product 1.
            foreach (var (type, property, value, shown, hidden) in new[]
                     {
                         (ConditionType.Product, "Name", "Trail shoes", "/product/2", "/product/1"),
                         (ConditionType.Category, "CategoryId", "1", "/category/1", "/category/2"),
                         (ConditionType.Manufacturer, "ManufacturerId", "1", "/manufacturer/1", "/manufacturer/2"),
                     })
            {
                shop.InScope(provider =>
                {
                    // Every existing statement is deleted first, so earlier cases don't carry
                    // over.
                    shop.Rows<ConditionStatement>().ForEach(provider.Repository<ConditionStatement>().Delete);
                    provider.Repository<ConditionStatement>().Insert(new ConditionStatement { ConditionId = 1, ConditionType = type, Property = property, Value = value });
                });
                Assert.Contains("Deal of the day", await client.GetStringAsync(shown));
                Assert.DoesNotContain("Deal of the day", await client.GetStringAsync(hidden));
            }
        }

        [Fact]
        public async Task CachedOffersAreDroppedByChangeEvents()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            Assert.Contains("<h2>Deal of the day</h2>", await client.GetStringAsync("/"));

            // Renamed without an event, the offer stays cached until a setting of the plug-in changes.
            shop.InScope(provider => provider.Repository<SaleOfTheDayOffer>().Update(new SaleOfTheDayOffer { Id = 1, Title = "Cached deal", Published = true }));
            // Saving WidgetSettings, even with an unchanged list, keeps the old title on the page.
            SaveSettings(shop, new WidgetSettings { ActiveWidgetSystemNames = { "ObneRia.Nop.Plugins.SaleOfTheDay" } });
            Assert.Contains("<h2>Deal of the day</h2>", await client.GetStringAsync("/"));
            SaveSettings(shop, new SaleOfTheDaySettings { Enabled = true });
            Assert.Contains("<h2>Cached deal</h2>", await client.GetStringAsync("/"));

            shop.InScope(provider =>
            {
                var product = new Product { Id = 1, Name = "Trainers", Price = 59.90m, Published = true };
                provider.Repository<Product>().Update(product);
                // Publishing EntityUpdated for the product brings the new name onto the page.
                provider.GetRequiredService<IEventPublisher>().EntityUpdated(product);
            });
            Assert.Contains("title=\"Show details for Trainers\"", await client.GetStringAsync("/"));

            // An edit through the admin page takes effect on the next request.
            await client.PostFormAsync("/Admin/SaleOfTheDayAdmin/Edit", ("Id", "1"), ("Title", "Renamed deal"), ("Published", "true"));
            Assert.Contains("<h2>Renamed deal</h2>", await client.GetStringAsync("/"));
        }

        private static void SaveSettings<T>(ShopFactory shop, T settings) where T : ISettings, new()
        {
            shop.InScope(provider => provider.GetRequiredService<ISettingService>().SaveSetting(settings));
        }
    }
}

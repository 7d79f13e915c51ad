/*
 * Checks the plug-in's lifecycle and admin access over HTTP against the example shop. Uninstalling
 * removes its table, its condition, mapping and schedule rows, and its storefront widget;
 * installing again recreates the table and makes the plug-in the only active widget. The tests
 * also check that the admin menu and the plug-in list reach working settings and offer pages, and
 * that a non-admin customer gets 403 on each admin action. Each test starts a fresh ShopFactory.
 */
using System.Net;
using Nop.Core.Domain.Cms;
using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Scheduling.Domain;

namespace Tests
{
    public class PluginTests
    {
        private const string SystemName = "ObneRia.Nop.Plugins.SaleOfTheDay";

        [Fact]
        public async Task UninstallDropsWhatInstallSetsUp()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            Assert.Equal(new[] { "Id", "Published", "Title", "LimitedToStores" }, shop.Columns("SS_SOTD_SaleOfTheDayOffer"));
            Assert.Single(shop.Rows<Schedule>());

            // The default client, sent with no cookies, is the one the tests use to reach the
            // admin pages.
            await client.PostAsync("/Admin/Plugin/Uninstall", null);
            // Columns returns an empty list for a table that no longer exists.
            Assert.Empty(shop.Columns("SS_SOTD_SaleOfTheDayOffer"));
            Assert.Empty(shop.Rows<Condition>());
            Assert.Empty(shop.Rows<EntityWidgetMapping>());
            Assert.Empty(shop.Rows<EntityMapping>());
            Assert.Empty(shop.Rows<Schedule>());
            Assert.DoesNotContain("sale-of-the-day", await client.GetStringAsync("/"));

            await client.PostAsync("/Admin/Plugin/Install", null);
            // A count of four shows that install created the table again.
            Assert.Equal(4, shop.Columns("SS_SOTD_SaleOfTheDayOffer").Count);
            var widgetSettings = shop.InScope(provider => provider.GetRequiredService<WidgetSettings>());
            Assert.Equal(new[] { SystemName }, widgetSettings.ActiveWidgetSystemNames);
        }

        [Fact]
        public async Task AdminMenuAndConfigurationLinkReachTheAdminPages()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            var html = await client.GetStringAsync("/Admin");

            Assert.Contains("ObneRia.Plugins.SaleOfTheDay.Admin.Menu.MenuName", html);
            Assert.Contains("<a href=\"http://localhost/Admin/SaleOfTheDayAdmin/Settings\">ObneRia.SaleOfTheDay.Admin.Submenus.Settings</a>", html);
            Assert.Contains("<a href=\"http://localhost/Admin/SaleOfTheDayAdmin/List\">ObneRia.SaleOfTheDay.Admin.Submenus.ManageOffers</a>", html);
            Assert.Contains("<a class=\"configure\" href=\"http://localhost/Admin/SaleOfTheDayAdmin/Settings\">", html);
            Assert.Contains("Sale of the Day settings", await client.GetStringAsync("http://localhost/Admin/SaleOfTheDayAdmin/Settings"));
            Assert.Contains("Sale of the Day offers", await client.GetStringAsync("http://localhost/Admin/SaleOfTheDayAdmin/List"));
        }

        [Fact]
        public async Task CustomerWhoIsNotAnAdminIsRefusedEveryAction()
        {
            using var shop = new ShopFactory();
            // The cookie picks customer 2, whom these requests treat as a non-administrator.
            var guest = shop.Client("customerId=2");
            foreach (var action in new[] { "Settings", "List", "Create", "Edit/1" })
            {
                Assert.Equal(HttpStatusCode.Forbidden, (await guest.GetAsync($"/Admin/SaleOfTheDayAdmin/{action}")).StatusCode);
            }

            // DeleteOffer and Delete are tried only by POST, each with an empty body.
            foreach (var action in new[] { "Settings", "List", "Create", "Edit/1", "DeleteOffer/1", "Delete/1" })
            {
                Assert.Equal(HttpStatusCode.Forbidden, (await guest.PostAsync($"/Admin/SaleOfTheDayAdmin/{action}", null)).StatusCode);
            }

            // The seeded offer is still the only one, so neither the refused Create nor the
            // refused deletes changed the table.
            Assert.Single(shop.Rows<ObneRia.Nop.Plugins.SaleOfTheDay.Domain.SaleOfTheDayOffer>());
        }
    }
}

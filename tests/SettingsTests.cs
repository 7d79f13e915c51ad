/*
 * Posts the plug-in's settings form, then checks the stored Setting rows, the page that comes back
 * and what the storefront renders. At all-store scope, a post writes StoreId 0 rows, and turning
 * Enabled on puts the plug-in back in the active widget list. With a store scope cookie, each
 * setting whose override box is ticked gets a row for that store, and each unticked one loses its
 * store row.
 */
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Services.Configuration;

namespace Tests
{
    public class SettingsTests
    {
        private const string SettingsUrl = "/Admin/SaleOfTheDayAdmin/Settings";

        [Fact]
        public async Task AllStoresSettingsAreSavedAndLoaded()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();

            // No override fields are sent, and at all-store scope none are rendered; the page
            // shows the untranslated success resource key.
            var page = await client.PostFormAsync(SettingsUrl, ("Enabled", "false"), ("ShowSpecialPriceCountdownTimer", "true"));
            Assert.Contains("Admin.Configuration.Updated", page);
            Assert.False(page.IsChecked("Enabled"));
            Assert.True(page.IsChecked("ShowSpecialPriceCountdownTimer"));
            Assert.DoesNotContain("Enabled_OverrideForStore", page);
            // A false value is stored as the text "False" with StoreId 0, the all-store scope.
            Assert.Contains(shop.Rows<Setting>(), s => s.Name == "saleofthedaysettings.enabled" && s.StoreId == 0 && s.Value == "False");
            Assert.DoesNotContain("sale-of-the-day", await client.GetStringAsync("/"));

            // Enabled on activates the widget again; Enabled off left the list alone.
            SaveActiveWidgets(shop);
            await client.PostFormAsync(SettingsUrl, ("Enabled", "false"), ("ShowSpecialPriceCountdownTimer", "true"));
            Assert.Empty(shop.InScope(provider => provider.GetRequiredService<WidgetSettings>()).ActiveWidgetSystemNames);
            page = await client.PostFormAsync(SettingsUrl, ("Enabled", "true"), ("ShowSpecialPriceCountdownTimer", "true"));
            // The page reads Enabled back together with the widget list, so the box shows ticked
            // once the plug-in is active again.
            Assert.True(page.IsChecked("Enabled"));
            Assert.Contains("Deal of the day", await client.GetStringAsync("/"));

            // Enabled shows unticked while the plug-in is not an active widget.
            SaveActiveWidgets(shop);
            Assert.False((await client.GetStringAsync(SettingsUrl)).IsChecked("Enabled"));
        }

        [Fact]
        public async Task StoreOverrideIsSavedThenRemoved()
        {
            using var shop = new ShopFactory();
            // The storeScope cookie sets the admin's scope to store 1, so the form renders and
            // honours the _OverrideForStore boxes.
            var admin = shop.Client("storeScope=1");

            // Only Enabled is overridden. ShowSpecialPriceCountdownTimer is sent as false, but
            // without its override box the page shows the all-store value true and no store 1 row
            // is written for it.
            var page = await admin.PostFormAsync(SettingsUrl, ("Enabled", "false"), ("Enabled_OverrideForStore", "true"), ("ShowSpecialPriceCountdownTimer", "false"));
            Assert.True(page.IsChecked("Enabled_OverrideForStore"));
            Assert.False(page.IsChecked("ShowSpecialPriceCountdownTimer_OverrideForStore"));
            Assert.False(page.IsChecked("Enabled"));
            Assert.True(page.IsChecked("ShowSpecialPriceCountdownTimer"));
            Assert.Equal(new[] { "saleofthedaysettings.enabled" }, shop.Rows<Setting>().Where(s => s.StoreId == 1).Select(s => s.Name));
            // Store 1 reads its own Enabled false and hides the widget, while store 2 falls back
            // to the all-store value true.
            Assert.DoesNotContain("sale-of-the-day", await shop.Client("storeId=1").GetStringAsync("/"));
            Assert.Contains("Deal of the day", await shop.Client("storeId=2").GetStringAsync("/"));

            // With no override box ticked, the post removes every store 1 row, and Enabled shows
            // the all-store value again.
            page = await admin.PostFormAsync(SettingsUrl, ("Enabled", "false"), ("ShowSpecialPriceCountdownTimer", "false"));
            Assert.False(page.IsChecked("Enabled_OverrideForStore"));
            Assert.True(page.IsChecked("Enabled"));
            Assert.DoesNotContain(shop.Rows<Setting>(), s => s.StoreId == 1);
            Assert.Contains("Deal of the day", await shop.Client("storeId=1").GetStringAsync("/"));
        }

        /// <summary>
        /// Called with no names, it saves an empty list and so deactivates every widget, this
        /// plug-in included.
        /// </summary>
        private static void SaveActiveWidgets(ShopFactory shop, params string[] systemNames)
        {
            shop.InScope(provider => provider.GetRequiredService<ISettingService>().SaveSetting(new WidgetSettings { ActiveWidgetSystemNames = systemNames.ToList() }));
        }
    }
}

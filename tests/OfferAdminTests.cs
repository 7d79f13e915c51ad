/*
 * Drives the sale-of-the-day admin pages over HTTP and checks both the returned pages and the
 * database rows they leave behind. Each test builds its own ShopFactory, may seed more offers
 * through services inside InScope, then posts through a client and reads tables back with Rows.
 * The asserts expect a seeded offer 1 titled "Deal of the day" that also has a language-2 title,
 * and stores 1 and 2. The final request path of each response shows which page a post was
 * redirected to.
 */
using System.Text.Json;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Services.Localization;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Services;

namespace Tests
{
    public class OfferAdminTests
    {
        /// <summary>
        /// Route prefix of the admin controller. Comparing it with a response's final request path
        /// tells whether a post ended on the List page or on an Edit page.
        /// </summary>
        private const string Admin = "/Admin/SaleOfTheDayAdmin";

        [Fact]
        public async Task ListPagesTheOffersWithTitlesInTheWorkingLanguage()
        {
            using var shop = new ShopFactory();
            shop.InScope(provider =>
            {
                // The seeded offer holds id 1, so these inserts get ids 2 to 5 and i equals each
                // new id. Only offer 3 gets a title in language 2.
                for (var i = 2; i <= 5; i++)
                {
                    var offer = new SaleOfTheDayOffer { Title = $"Offer {i}" };
                    provider.GetRequiredService<ISaleOfTheDayService>().CreateOffer(offer);
                    if (i == 3)
                    {
                        provider.GetRequiredService<ILocalizedEntityService>().SaveLocalizedValue(offer, x => x.Title, "Angebot 3", 2);
                    }
                }
            });

            // start 2 and length 2 skip two rows and take the next two, so with ids 1 to 5 the
            // page holds offers 3 and 4. Under languageId=2, offer 3 shows its language-2 title,
            // while offer 4 has none and keeps its own title. draw comes back as the string "7".
            var json = await shop.Client("languageId=2").PostFormAsync($"{Admin}/List", ("start", "2"), ("length", "2"), ("draw", "7"));
            var grid = JsonDocument.Parse(json).RootElement;

            Assert.Equal(new[] { "Angebot 3", "Offer 4" }, grid.GetProperty("data").EnumerateArray().Select(row => row.GetProperty("title").GetString()));
            Assert.Equal(new[] { 3, 4 }, grid.GetProperty("data").EnumerateArray().Select(row => row.GetProperty("id").GetInt32()));
            Assert.Equal("7", grid.GetProperty("draw").GetString());
            // Both counts cover all five offers, not just the two on the page, since no filter is
            // posted.
            Assert.Equal(5, grid.GetProperty("recordsTotal").GetInt32());
            Assert.Equal(5, grid.GetProperty("recordsFiltered").GetInt32());
        }

        [Fact]
        public async Task CreateStoresTheOfferWithItsLocalizedTitles()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            // The empty form must default Published to checked, carry a locale row for the second
            // language and list widget zones as options.
            var form = await client.GetStringAsync($"{Admin}/Create");
            Assert.True(form.IsChecked("Published"));
            Assert.Contains("name=\"Locales[1].Title\"", form);
            Assert.Contains("<option>home_page_top</option>", form);

            // The save-continue key leads to the new offer's edit page, which is id 2 because the
            // seed holds id 1. Each locale row pairs a LanguageId with its Title.
            var response = await client.PostAsync($"{Admin}/Create", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Title"] = "New deal", ["Published"] = "true", ["LimitedToStores"] = "false",
                ["Locales[0].LanguageId"] = "1", ["Locales[0].Title"] = "New deal (en)",
                ["Locales[1].LanguageId"] = "2", ["Locales[1].Title"] = "Neues Angebot", ["save-continue"] = "",
            }));
            var page = await response.Content.ReadAsStringAsync();
            Assert.Equal($"{Admin}/Edit/2", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("ObneRia.SaleOfTheDay.Admin.Offer.Created", page);
            Assert.Contains("value=\"Neues Angebot\"", page);
            // Each posted locale becomes one LocalizedProperty row for entity 2. Ordering by
            // language gives language 1, then language 2.
            Assert.Equal(new[] { "New deal (en)", "Neues Angebot" }, shop.Rows<LocalizedProperty>().Where(p => p.EntityId == 2).OrderBy(p => p.LanguageId).Select(p => p.LocaleValue));

            response = await client.PostAsync($"{Admin}/Create", new FormUrlEncodedContent(new Dictionary<string, string> { ["Title"] = "Plain deal" }));
            Assert.Equal($"{Admin}/List", response.RequestMessage.RequestUri.AbsolutePath);

            // An invalid post goes back to the list and stores nothing.
            response = await client.PostAsync($"{Admin}/Create", new FormUrlEncodedContent(new Dictionary<string, string> { ["Title"] = "Bad deal", ["Published"] = "maybe" }));
            Assert.Equal($"{Admin}/List", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal(new[] { "Deal of the day", "New deal", "Plain deal" }, shop.Rows<SaleOfTheDayOffer>().Select(o => o.Title));
        }

        [Fact]
        public async Task EditSavesFieldsStoreMappingsAndLocalizedTitles()
        {
            using var shop = new ShopFactory();
            var client = shop.Client();
            var form = await client.GetStringAsync($"{Admin}/Edit/1");
            // Offer 1 starts with an empty language-1 title and a stored language-2 title, and
            // store 2 is not selected.
            Assert.Contains("id=\"Locales_0__Title\" name=\"Locales[0].Title\" value=\"\"", form);
            Assert.Contains("value=\"Angebot des Tages\"", form);
            Assert.DoesNotContain("SelectedStoreIds\" value=\"2\" checked", form);

            // LimitedToStores with store 2 selected adds a mapping to store 2, and the empty
            // language-2 title clears the stored one.
            var response = await client.PostAsync($"{Admin}/Edit", new FormUrlEncodedContent(new[]
            {
                KeyValuePair.Create("Id", "1"), KeyValuePair.Create("Title", "Deal renamed"), KeyValuePair.Create("Published", "true"),
                KeyValuePair.Create("LimitedToStores", "true"), KeyValuePair.Create("MappingToStores.SelectedStoreIds", "2"),
                KeyValuePair.Create("Locales[0].LanguageId", "1"), KeyValuePair.Create("Locales[0].Title", "Deal (en)"),
                KeyValuePair.Create("Locales[1].LanguageId", "2"), KeyValuePair.Create("Locales[1].Title", ""), KeyValuePair.Create("save-continue", ""),
            }));
            var page = await response.Content.ReadAsStringAsync();
            Assert.Equal($"{Admin}/Edit/1", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("ObneRia.SaleOfTheDay.Admin.Offer.Updated", page);
            Assert.Contains("SelectedStoreIds\" value=\"2\" checked=\"checked\"", page);
            Assert.DoesNotContain("Angebot des Tages", page);
            var offer = Assert.Single(shop.Rows<SaleOfTheDayOffer>());
            Assert.Equal(("Deal renamed", true), (offer.Title, offer.LimitedToStores));
            // Only the language-1 row remains, so an empty localized title removes the row rather
            // than saving an empty value.
            Assert.Equal("Deal (en)", Assert.Single(shop.Rows<LocalizedProperty>()).LocaleValue);

            // This post leaves out Published, LimitedToStores and save-continue, so it returns to
            // the list. The mappings still follow SelectedStoreIds: store 1 is added and store 2
            // is removed.
            response = await client.PostAsync($"{Admin}/Edit", new FormUrlEncodedContent(new[]
            {
                KeyValuePair.Create("Id", "1"), KeyValuePair.Create("Title", "Deal renamed"), KeyValuePair.Create("MappingToStores.SelectedStoreIds", "1"),
            }));
            Assert.Equal($"{Admin}/List", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal(new[] { 1 }, shop.Rows<StoreMapping>().Select(m => m.StoreId));

            // An unknown id makes the edit page fail with a server error whose body carries the
            // not-found message.
            response = await client.GetAsync($"{Admin}/Edit/99");
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("No offer found with the specified id", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task GridDeleteAndDeleteRemoveTheOffer()
        {
            using var shop = new ShopFactory();
            shop.InScope(provider => provider.GetRequiredService<ISaleOfTheDayService>().CreateOffer(new SaleOfTheDayOffer { Title = "Second deal" }));
            var client = shop.Client();

            // DeleteOffer accepts only POST, and a POST without the antiforgery token gets 400.
            // The token is then read from the hidden field on the list page.
            Assert.Equal(System.Net.HttpStatusCode.MethodNotAllowed, (await client.GetAsync($"{Admin}/DeleteOffer/1")).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, (await client.PostAsync($"{Admin}/DeleteOffer/1", null)).StatusCode);
            var token = System.Text.RegularExpressions.Regex.Match(await client.GetStringAsync($"{Admin}/List"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // With the token, the grid delete answers an empty JSON object and removes offer 1,
            // which leaves the offer created above.
            Assert.Equal("{}", await client.PostFormAsync($"{Admin}/DeleteOffer/1", ("__RequestVerificationToken", token)));
            Assert.Equal(new[] { "Second deal" }, shop.Rows<SaleOfTheDayOffer>().Select(o => o.Title));

            // Delete/2 is posted with no token and no body, yet it still removes the offer and
            // redirects to the list with the deleted message.
            var response = await client.PostAsync($"{Admin}/Delete/2", null);
            Assert.Equal($"{Admin}/List", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("ObneRia.SaleOfTheDay.Admin.Offers.Deleted", await response.Content.ReadAsStringAsync());
            Assert.Empty(shop.Rows<SaleOfTheDayOffer>());
        }
    }
}

/*
 * Hosts the example shop in memory through WebApplicationFactory. Each factory gets its own SQLite
 * file in the temp folder, which is deleted when the factory is disposed. Tests get HTTP clients
 * with preset cookies, plus scoped access to the host's services and tables. Test parallelization
 * is off for the assembly, so hosts don't run side by side.
 */
using System.Net;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.Data.Sqlite;
using Nop.Core;
using Nop.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The example host, started on a fresh database of its own.
    /// </summary>
    public sealed class ShopFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new GUID per instance keeps each test's database file apart from every other test's.
        /// </summary>
        private readonly string _database = Path.Combine(Path.GetTempPath(), $"sotd-{Guid.NewGuid():N}.db");

        /// <summary>
        /// A client that follows redirects and keeps cookies, starting with the given ones (name=value).
        /// </summary>
        public HttpClient Client(params string[] cookies)
        {
            var container = new CookieContainer();
            foreach (var cookie in cookies)
            {
                // Each string is a name=value cookie bound to the server's base address, so it
                // goes out with every request; reading Server also starts the host.
                container.SetCookies(this.Server.BaseAddress, cookie);
            }

            // The redirect handler wraps the cookie handler, so redirected requests also carry and
            // collect cookies.
            return this.CreateDefaultClient(new RedirectHandler(), new CookieContainerHandler(container));
        }

        public void InScope(Action<IServiceProvider> action)
        {
            // The scope ends when the call returns, and scoped services such as repositories and
            // the data connection end with it.
            using var scope = this.Services.CreateScope();
            action(scope.ServiceProvider);
        }

        public T InScope<T>(Func<IServiceProvider, T> func)
        {
            using var scope = this.Services.CreateScope();
            return func(scope.ServiceProvider);
        }

        public List<T> Rows<T>() where T : BaseEntity
        {
            // ToList runs the query while the scope is still open, before its services are
            // disposed.
            return this.InScope(provider => provider.Repository<T>().Table.ToList());
        }

        public List<string> Columns(string table)
        {
            return this.InScope(provider => provider.GetRequiredService<DataConnection>()
                .Query<string>("select name from pragma_table_info(@table)", new DataParameter("table", table)).ToList());
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={this._database}");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // the file is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(this._database);
        }
    }

    public static class TestExtensions
    {
        public static IRepository<T> Repository<T>(this IServiceProvider provider) where T : BaseEntity
        {
            return provider.GetRequiredService<IRepository<T>>();
        }

        public static async Task<string> PostFormAsync(this HttpClient client, string url, params (string Name, string Value)[] fields)
        {
            var response = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));
            // The body is returned whatever the status code; after redirects, it is the final
            // page.
            return await response.Content.ReadAsStringAsync();
        }

        public static bool IsChecked(this string html, string id)
        {
            // The checkbox must render type and checked first, in that order; the closing quote
            // after the id keeps "Enabled" from matching "Enabled_OverrideForStore".
            return System.Text.RegularExpressions.Regex.IsMatch(html, $"<input type=\"checkbox\" checked=\"checked\"[^>]* id=\"{id}\"");
        }
    }
}

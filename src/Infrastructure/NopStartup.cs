/*
 * Hooks into the nopCommerce startup sequence without adding any services or middleware; only its
 * Order value matters.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure
{
    public class NopStartup : INopStartup
    {
        public int Order
        {
            get
            {
                // nopCommerce runs startup classes in ascending Order, so this one runs after any
                // with a value below 2001.
                return 2001;
            }
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
        }

        public void Configure(IApplicationBuilder application)
        {
        }
    }
}

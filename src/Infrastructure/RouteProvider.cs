/*
 * Supplies the plugin system name to the base route provider, which builds the routes from it.
 */
using ObneRia.Nop.Framework.Routing;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure
{
    internal class RouteProvider : BaseRouteProvider
    {
        protected override string PluginSystemName
        {
            get
            {
                // Same text as Plugin.SystemName; keep the two in step.
                return "ObneRia.Nop.Plugins.SaleOfTheDay";
            }
        }

        public RouteProvider() : base(true)
        {
        }
    }
}

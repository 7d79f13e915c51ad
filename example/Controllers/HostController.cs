// The host's pages: a storefront page per kind renders its widget zone; the admin page lists the plug-ins' menus and installs them.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;

namespace Example.Controllers
{
    /// <summary>
    /// The four storefront actions differ only in the widget zone they pass to WidgetZone, which
    /// picks the components to render. The productId, categoryId and manufacturerId route values
    /// only constrain the routes and are never read. The admin actions build the plug-ins' menu and
    /// install or uninstall plug-ins by system name.
    /// </summary>
    public class HostController : Controller
    {
        private readonly PluginService _pluginService;
        /// <summary>
        /// Every plug-in the container resolves, whether installed or not. Menus and widgets go
        /// through InstalledPlugins, while the admin list and the install and uninstall actions use
        /// this full set.
        /// </summary>
        private readonly IEnumerable<BasePlugin> _plugins;
        private readonly WidgetSettings _widgetSettings;

        public HostController(PluginService pluginService, IEnumerable<BasePlugin> plugins, WidgetSettings widgetSettings)
        {
            this._pluginService = pluginService;
            this._plugins = plugins;
            this._widgetSettings = widgetSettings;
        }

        /// <summary>
        /// A lazy filter that runs again on each enumeration. A plug-in counts as installed when
        /// PluginService finds its system name among the installed names held in PluginSettings.
        /// </summary>
        private IEnumerable<BasePlugin> InstalledPlugins => this._plugins.Where(this._pluginService.IsInstalled);

        [HttpGet("/")]
        public IActionResult Home() => this.WidgetZone(PublicWidgetZones.HomepageTop);

        [HttpGet("product/{productId:int}")]
        public IActionResult Product() => this.WidgetZone(PublicWidgetZones.ProductDetailsTop);

        [HttpGet("category/{categoryId:int}")]
        public IActionResult Category() => this.WidgetZone(PublicWidgetZones.CategoryDetailsTop);

        [HttpGet("manufacturer/{manufacturerId:int}")]
        public IActionResult Manufacturer() => this.WidgetZone(PublicWidgetZones.ManufacturerDetailsTop);

        [HttpGet("Admin")]
        public IActionResult Admin()
        {
            var rootNode = new SiteMapNode();
            // Each installed plug-in that adds admin menu items adds them under the one shared
            // root node, in the order the container yields the plug-ins.
            foreach (var plugin in this.InstalledPlugins.OfType<IAdminMenuPlugin>())
            {
                plugin.ManageSiteMap(rootNode);
            }

            // Every plug-in goes to the view here, not just the installed ones, unlike the menu
            // built above.
            this.ViewBag.Plugins = this._plugins.ToList();
            return this.View("Admin", rootNode);
        }

        [HttpPost("Admin/Plugin/Install")]
        public IActionResult Install(string systemName)
        {
            // A missing systemName form value binds as null and matches every plug-in, so one post
            // with no name installs them all. PluginService.Install skips a plug-in that is
            // already installed, so a repeated post does nothing for it.
            foreach (var plugin in this._plugins.Where(p => systemName == null || p.SystemName == systemName))
            {
                this._pluginService.Install(plugin);
            }

            return this.Redirect("/Admin");
        }

        [HttpPost("Admin/Plugin/Uninstall")]
        public IActionResult Uninstall(string systemName)
        {
            // As with Install, a null systemName uninstalls every plug-in, and
            // PluginService.Uninstall skips any plug-in that is not installed.
            foreach (var plugin in this._plugins.Where(p => systemName == null || p.SystemName == systemName))
            {
                this._pluginService.Uninstall(plugin);
            }

            return this.Redirect("/Admin");
        }

        /// <summary>
        /// Renders the components of the installed, active widget plug-ins that list the zone.
        /// </summary>
        private IActionResult WidgetZone(string widgetZone)
        {
            // Three conditions must all hold for a plug-in: it is installed, its system name is in
            // WidgetSettings.ActiveWidgetSystemNames, and its GetWidgetZones lists this zone. For
            // example, an installed widget plug-in that is missing from the active list renders
            // nothing. The cast in Select holds because the Where keeps only IWidgetPlugin
            // instances.
            var components = this.InstalledPlugins
                .Where(p => p is IWidgetPlugin widget && this._widgetSettings.ActiveWidgetSystemNames.Contains(p.SystemName) && widget.GetWidgetZones().Contains(widgetZone))
                .Select(p => ((IWidgetPlugin)p).GetWidgetViewComponentName(widgetZone));
            this.ViewBag.WidgetZone = widgetZone;
            // ToList runs the filters before the view renders, so the view gets a fixed list with
            // one component name for each matching plug-in.
            return this.View("WidgetZone", components.ToList());
        }
    }
}

/*
 * Acts as the plugin's entry point. It passes the admin menu, folder and store URL to the base
 * widget plugin, returns the configuration page URL and names the single view component used for
 * every widget zone. On install it sets up conditions, mappings and scheduling for the plugin's
 * entity type, then makes sure the widget is active. Uninstall removes those three entity setups
 * and does not touch the active widget list.
 */
using System.Collections.Generic;

using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;

using ObneRia.Nop.Framework.Plugin;
using ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants;
using ObneRia.Nop.Conditions.Services;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Scheduling.Services;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure
{
    public class SaleOfTheDayPlugin : BaseAdminWidgetPlugin7Spikes
    {
        private readonly WidgetSettings _widgetSettings;
        private readonly ISettingService _settingService;
        private readonly IConditionsInstallerService _conditionInstallerService;
        private readonly IMappingInstallerService _mappingInstallerService;
        private readonly ISchedulingInstallerService _schedulingInstallerService;
        /// <summary>
        /// This list is static because it is passed to the base constructor, and instance members
        /// cannot be used there.
        /// </summary>
        private static readonly List<MenuItem7Spikes> MenuItems = new List<MenuItem7Spikes>
                                                                     {
                                                                         new MenuItem7Spikes
                                                                         {
                                                                             // The relative paths lead to the Settings and List
                                                                             // actions of the SaleOfTheDayAdmin controller;
                                                                             // Settings is also the page that
                                                                             // GetConfigurationPageUrl returns.
                                                                             SubMenuName = "ObneRia.SaleOfTheDay.Admin.Submenus.Settings",
                                                                             SubMenuRelativePath = "SaleOfTheDayAdmin/Settings",
                                                                         },
                                                                         new MenuItem7Spikes
                                                                         {
                                                                             SubMenuName = "ObneRia.SaleOfTheDay.Admin.Submenus.ManageOffers",
                                                                             SubMenuRelativePath = "SaleOfTheDayAdmin/List",
                                                                         },
                                                                     };

        /// <summary>
        /// This is always false and is passed to the base constructor as its trial flag.
        /// </summary>
        private static bool IsTrialVersion
        {
            get
            {
                return false;
            }
        }

        public SaleOfTheDayPlugin(
            WidgetSettings widgetSettings,
            ISettingService settingService,
            IConditionsInstallerService conditionInstallerService,
            IMappingInstallerService mappingInstallerService,
            ISchedulingInstallerService schedulingInstallerService)
            : base(
            MenuItems,
            "ObneRia.Plugins.SaleOfTheDay.Admin.Menu.MenuName",
            Plugin.FolderName,
            SaleOfTheDayPlugin.IsTrialVersion,
            Plugin.UrlInStore)
        {
            this._widgetSettings = widgetSettings;
            this._settingService = settingService;
            this._conditionInstallerService = conditionInstallerService;
            this._mappingInstallerService = mappingInstallerService;
            this._schedulingInstallerService = schedulingInstallerService;
        }

        public override string GetConfigurationPageUrl()
        {
            // No separator is added between the two parts, so StoreLocation must already end with
            // a slash for the URL to be valid.
            return $"{this.StoreLocation}Admin/SaleOfTheDayAdmin/Settings";
        }

        /// <summary>
        /// The zone is ignored here, so every zone gets the same component; offers are filtered by
        /// zone later, in the service's widget-zone query.
        /// </summary>
        public override string GetWidgetViewComponentName(string widgetZone)
        {
            return "SaleOfTheDay";
        }

        protected override void InstallAdditionalSettings()
        {
            // These three calls install the entity's conditions, mappings and scheduling before
            // the widget is activated.
            this._conditionInstallerService.InstallConditionsForEntity(Plugin.EntityType);
            this._mappingInstallerService.InstallMappingsForEntity(Plugin.EntityType);
            this._schedulingInstallerService.InstallSchedulingForEntity(Plugin.EntityType);

            // The Contains check stops a reinstall from adding the name twice, and the settings
            // are saved only when the list actually changes.
            if (!this._widgetSettings.ActiveWidgetSystemNames.Contains(Plugin.SystemName))
            {
                this._widgetSettings.ActiveWidgetSystemNames.Add(Plugin.SystemName);
                this._settingService.SaveSetting(this._widgetSettings);
            }
        }

        protected override void UninstallAdditionalSettings()
        {
            // Undoes the three entity installs in the same order. The system name added at install
            // stays in ActiveWidgetSystemNames.
            this._conditionInstallerService.UnInstallConditionsForEntity(Plugin.EntityType);
            this._mappingInstallerService.UnInstallMappingsForEntity(Plugin.EntityType);
            this._schedulingInstallerService.UnInstallSchedulingForEntity(Plugin.EntityType);
        }
    }
}

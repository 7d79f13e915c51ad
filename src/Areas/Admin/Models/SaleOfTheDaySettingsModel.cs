/*
 * Flat form model for the settings page: each _OverrideForStore flag pairs with the setting before
 * it and says whether that setting is saved for the store in ActiveStoreScopeConfiguration, where
 * 0 means all stores.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using ObneRia.Nop.Framework.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using Nop.Web.Framework.Models;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models
{
	public class SaleOfTheDaySettingsModel
	{
		public bool IsTrialVersion { get; set; }

		[NopResourceDisplayName("ObneRia.SaleOfTheDay.Admin.Settings.Enabled")]
		public bool Enabled { get; set; }

		public bool Enabled_OverrideForStore { get; set; }

		[NopResourceDisplayName("obneria.SaleOfTheDay.admin.Settings.ShowSpecialPriceCountdownTimer")]
		public bool ShowSpecialPriceCountdownTimer { get; set; }

		public bool ShowSpecialPriceCountdownTimer_OverrideForStore { get; set; }

		public SelectList SupportedWidgetZones { get; set; }

		public int ActiveStoreScopeConfiguration { get; set; }
	}
}

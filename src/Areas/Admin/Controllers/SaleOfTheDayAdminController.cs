/*
 * Serves the plugin's admin pages: a settings form that stores per-store settings and registers
 * the plugin as an active widget, and an offer list, create, edit and delete flow backed by
 * ISaleOfTheDayService. Models and entities are converted through the MappingExtensions ToModel
 * and ToEntity methods, and offer titles are kept per language through the localized entity
 * service. The offer grid posts to List, which loads every offer and pages it in memory. Create
 * and Edit share a save-continue button that decides between returning to the list or reopening
 * the edit page.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Framework;
using ObneRia.Nop.Framework.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Extensions;
using ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using System;
using System.Linq;
using ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes;
using ObneRia.Nop.Framework.Areas.Admin.Helpers;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Services.Catalog;
using System.Collections.Generic;
using Nop.Web.Framework.Models.Extensions;
using Nop.Services.Media;
using Nop.Core.Infrastructure;
using ObneRia.Nop.Framework;
using ObneRia.Nop.Plugins.SaleOfTheDay.Services;
using Nop.Services.Security;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Controllers
{
	[ManagePluginsAdminAuthorize("ObneRia.Nop.Plugins.SaleOfTheDay", false)]
	public class SaleOfTheDayAdminController : BasenorveRiaAdminController
	{
		#region Fields

		private readonly ILocalizationService _localizationService;

		private readonly ILocalizedEntityService _localizedEntityService;
		private readonly ILanguageService _languageService;
		private readonly ISettingService _settingService;
		private readonly ISaleOfTheDayService _saleOfTheDayService;
		private readonly IStaticCacheManager _cacheManager;

		private readonly IWorkContext _workContext;
		private readonly WidgetSettings _widgetSettings;
		/// <summary>
		/// Not readonly because the settings POST maps the submitted model onto this instance.
		/// </summary>
		private SaleOfTheDaySettings _saleOfTheDaySettings;

		private IEnumerable<string> SupportedWidgetZones
		{
			get
			{
				// Resolved from the engine container on every read, so each Create or Edit request
				// asks the install helper afresh for the zones registered under this plugin's
				// system name.
				return EngineContext.Current.Resolve<IInstallHelper>().GetSupportedWidgetZones("ObneRia.Nop.Plugins.SaleOfTheDay");
			}
		}

		#endregion

		#region Constructors

		public SaleOfTheDayAdminController(
			ISettingService settingService,
			ILocalizationService localizationService,
			IStaticCacheManager cacheManager,
			IWorkContext workContext,
			WidgetSettings widgetSettings,
			SaleOfTheDaySettings saleOfTheDaySettings,
			ISaleOfTheDayService saleOfTheDayService,
			ILanguageService languageService,
			ILocalizedEntityService localizedEntityService)
		{
			this._settingService = settingService;
			this._localizationService = localizationService;
			this._workContext = workContext;
			this._widgetSettings = widgetSettings;
			this._saleOfTheDaySettings = saleOfTheDaySettings;
			this._saleOfTheDayService = saleOfTheDayService;
			this._languageService = languageService;
			this._localizedEntityService = localizedEntityService;
			this._cacheManager = cacheManager;
		}
		#endregion

		#region Methods

		#region Settings

		public ActionResult Settings()
		{
			var activeStoreScopeConfiguration = StoreContext.ActiveStoreScopeConfiguration;
			var saleOfTheDaySettings = _settingService.LoadSetting<SaleOfTheDaySettings>(activeStoreScopeConfiguration);
			var model = saleOfTheDaySettings.ToModel();
			// Shown as enabled only when the stored flag is on and the plugin's system name is
			// also among the active widgets; a stored true with the widget deactivated displays
			// false.
			model.Enabled = model.Enabled && _widgetSettings.ActiveWidgetSystemNames.Contains("ObneRia.Nop.Plugins.SaleOfTheDay");
			model.ActiveStoreScopeConfiguration = activeStoreScopeConfiguration;

			// A scope of 0 means all stores, where no override checkboxes apply; for a specific
			// store each flag records whether that setting has a store-level value.
			if (activeStoreScopeConfiguration > 0)
			{
				var storeDependingSettingHelper = new StoreScopeSettingsHelper<SaleOfTheDaySettings>(saleOfTheDaySettings, activeStoreScopeConfiguration, _settingService);
				model.Enabled_OverrideForStore = storeDependingSettingHelper.SettingExists(x => x.Enabled);

				model.ShowSpecialPriceCountdownTimer_OverrideForStore = storeDependingSettingHelper.SettingExists(x => x.ShowSpecialPriceCountdownTimer);
			}
			
			model.IsTrialVersion = false;

			return View("Settings", model);
		}

		[HttpPost]
		public ActionResult Settings(SaleOfTheDaySettingsModel model)
		{
			if (!ModelState.IsValid)
			{
				return RedirectToAction("Settings");
			}

			// Enabling registers the plugin as an active widget once and saves the widget
			// settings; unchecking Enabled does not remove the name here.
			if (model.Enabled && !_widgetSettings.ActiveWidgetSystemNames.Contains("ObneRia.Nop.Plugins.SaleOfTheDay"))
			{
				_widgetSettings.ActiveWidgetSystemNames.Add("ObneRia.Nop.Plugins.SaleOfTheDay");
				this._settingService.SaveSetting(_widgetSettings);
			}

			// This operation is done in order to keep the settings for the widget zone as they not part of the model
			this._saleOfTheDaySettings = model.ToEntity(this._saleOfTheDaySettings);

			var activeStoreScopeConfiguration = StoreContext.ActiveStoreScopeConfiguration;
			// A fresh entity built only from the model feeds the store helper, which is given each
			// setting together with its override flag for the current scope.
			var saleOfTheDaySettings = model.ToEntity();
			var storeDependingSettingHelper = new StoreScopeSettingsHelper<SaleOfTheDaySettings>(saleOfTheDaySettings, activeStoreScopeConfiguration, _settingService);

			storeDependingSettingHelper.SaveStoreSetting(model.Enabled_OverrideForStore, x => x.Enabled);

			storeDependingSettingHelper.SaveStoreSetting(model.ShowSpecialPriceCountdownTimer_OverrideForStore, x => x.ShowSpecialPriceCountdownTimer);

			// Both caches are cleared after saving so later reads of settings and of entries
			// cached under the plugin's prefix reflect the new values.
			this._settingService.ClearCache();

			this._cacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");

			SuccessNotification(this._localizationService.GetResource("Admin.Configuration.Updated"));

			return RedirectToAction("Settings");
		}

		#endregion

		#region Offers

		public ActionResult List()
		{
			var model = new SaleOfTheDaySettingsModel();

			return View("List", model);
		}

		[HttpPost]
		public ActionResult List(SaleOfTheDayOfferAdminSearchModel searchModel)
		{
			var offers = this.PrepareListModel();

			// The grid's page is 1-based while PagedList takes a 0-based index: Page 2 with
			// PageSize 15 yields offers 15 to 29 of the full in-memory list.
			var pagedList = new PagedList<SaleOfTheDayOfferAdminModel>(offers, searchModel.Page - 1, searchModel.PageSize);

			var gridModel = new SaleOfTheDayOfferAdminListModel().PrepareToGrid(searchModel, pagedList, () => { return pagedList; });

			return Json(gridModel);
		}

		public ActionResult Create()
		{
			var model = new SaleOfTheDayOfferAdminModel();

			model.SaleOfTheDaySettings.SupportedWidgetZones = new SelectList(this.SupportedWidgetZones);

			this.AddLocales(this._languageService, model.Locales);

			return View("Create", model);
		}

		[HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
		public ActionResult Create(SaleOfTheDayOfferAdminModel model, bool continueEditing)
		{
			// Invalid input is dropped and the user returns to the list without a message.
			if (!ModelState.IsValid)
			{
				return RedirectToAction("List");
			}

			var offer = model.ToEntity();
			// The offer is created before its locales are written, and the continue redirect reads
			// offer.Id from this same instance.
			this._saleOfTheDayService.CreateOffer(offer);
			UpdateLocales(offer, model);

			SuccessNotification(_localizationService.GetResource("ObneRia.SaleOfTheDay.Admin.Offer.Created"));

			if (!continueEditing)
			{
				return RedirectToAction("List");
			}

			return RedirectToAction("Edit", new { id = offer.Id });
		}

		public ActionResult Edit(int id)
		{
			var offer = this._saleOfTheDayService.GetOfferById(id);
			if (offer == null)
			{
				// A missing offer is reported by throwing rather than returning a not-found
				// result.
				throw new NullReferenceException("No offer found with the specified id");
			}

			var model = offer.ToModel();
			model.SaleOfTheDaySettings.SupportedWidgetZones = new SelectList(SupportedWidgetZones);

			this.AddLocales(this._languageService, model.Locales, (locale, languageId) =>
			{
				// Passing false for both flags leaves a language's title empty when it has no
				// localized value, instead of filling it with the default title.
				locale.Title = _localizationService.GetLocalized(offer, x => x.Title, languageId, false, false);
			});

			this.PrepareStoresMappingModel(model.MappingToStores, offer, false);

			model.SaleOfTheDaySettings.IsTrialVersion = false;
			return View("Edit", model);
		}

		[HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
		public ActionResult Edit(SaleOfTheDayOfferAdminModel model, bool continueEditing)
		{
			var offer = this._saleOfTheDayService.GetOfferById(model.Id);

			if (offer == null)
			{
				throw new NullReferenceException("No offer found with the specified id");
			}

			// When validation fails nothing is saved and no message is shown, yet the redirect
			// still follows the continueEditing choice.
			if (ModelState.IsValid)
			{
				// Mapping onto the loaded offer keeps members the model does not carry; store
				// mappings, the offer itself and then its locales are saved in that order.
				offer = model.ToEntity(offer);

				this.SaveStoreMappings(offer, model.MappingToStores);

				this._saleOfTheDayService.UpdateOffer(offer);

				this.UpdateLocales(offer, model);

				SuccessNotification(this._localizationService.GetResource("ObneRia.SaleOfTheDay.Admin.Offer.Updated"));
			}

			if (!continueEditing)
			{
				return RedirectToAction("List");
			}

			return RedirectToAction("Edit", new { id = offer.Id });
		}

		/// <summary>
		/// Ajax delete from the grid: returns empty JSON so the grid can reload, with no
		/// notification.
		/// </summary>
		[HttpPost, ValidateAntiForgeryToken]
		public ActionResult DeleteOffer(int id, SaleOfTheDayOfferAdminSearchModel searchModel)
		{
			var offer = this._saleOfTheDayService.GetOfferById(id);

			if (offer == null)
			{
				throw new NullReferenceException("No offer found with the specified id.");
			}

			this._saleOfTheDayService.DeleteOffer(offer);

			return this.EmptyJson;
		}

		/// <summary>
		/// Exposed under the action name Delete; unlike the grid delete it shows a notification and
		/// redirects to the list.
		/// </summary>
		[HttpPost]
		[ActionName("Delete")]
		public ActionResult DeleteConfirmed(int id)
		{
			var offer = this._saleOfTheDayService.GetOfferById(id);

			if (offer == null)
			{
				throw new NullReferenceException("No offer found with the specified id.");
			}

			this._saleOfTheDayService.DeleteOffer(offer);

			this.SuccessNotification(this._localizationService.GetResource("ObneRia.SaleOfTheDay.Admin.Offers.Deleted"));

			return RedirectToAction("List");
		}

		/// <summary>
		/// Builds one row per offer from all offers; the title falls back to the default value when
		/// the current language has none.
		/// </summary>
		private IList<SaleOfTheDayOfferAdminModel> PrepareListModel()
		{
			var offers = this._saleOfTheDayService.GetAllOffers();

			var models = new List<SaleOfTheDayOfferAdminModel>();

			foreach (var offer in offers)
			{
				var model = new SaleOfTheDayOfferAdminModel()
				{
					Id = offer.Id,
					Title = _localizationService.GetLocalized(offer, x => x.Title, returnDefaultValue: true),
					Published = offer.Published
				};

				models.Add(model);
			}

			return models;
		}

		/// <summary>
		/// Passes the Title of every locale entry, empty or not, to the localized entity service
		/// under that entry's LanguageId.
		/// </summary>
		[NonAction]
		private void UpdateLocales(SaleOfTheDayOffer offer, SaleOfTheDayOfferAdminModel model)
		{
			foreach (var localizedOffer in model.Locales)
			{
				this._localizedEntityService.SaveLocalizedValue(
					offer,
					x => x.Title,
					localizedOffer.Title,
					localizedOffer.LanguageId);
			}
		}

		#endregion

		#endregion
	}
}

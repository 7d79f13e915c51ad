/*
 * Converts settings and offers to and from their admin models through one shared AutoMapper
 * configuration. The overloads without a destination create a new object; those taking a
 * destination map onto the given instance, so members the mapping leaves out keep their values,
 * which the controller relies on when saving settings and editing a loaded offer.
 */
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Extensions
{
	public static class MappingExtensions
	{
		#region Settings Mapping Extensions

		public static SaleOfTheDaySettingsModel ToModel(this SaleOfTheDaySettings entity)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDaySettings, SaleOfTheDaySettingsModel>(entity);
		}

		public static SaleOfTheDaySettings ToEntity(this SaleOfTheDaySettingsModel model)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDaySettingsModel, SaleOfTheDaySettings>(model);
		}

		/// <summary>
		/// Returns the mapped destination, which the settings POST stores back into its settings
		/// field.
		/// </summary>
		public static SaleOfTheDaySettings ToEntity(this SaleOfTheDaySettingsModel model, SaleOfTheDaySettings destination)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDaySettingsModel, SaleOfTheDaySettings>(model, destination);
		}

		#endregion

		#region Offer Mapping Extensions

		public static SaleOfTheDayOfferAdminModel ToModel(this SaleOfTheDayOffer entity)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDayOffer, SaleOfTheDayOfferAdminModel>(entity);
		}

		public static SaleOfTheDayOffer ToEntity(this SaleOfTheDayOfferAdminModel model)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDayOfferAdminModel, SaleOfTheDayOffer>(model);
		}

		public static SaleOfTheDayOffer ToEntity(this SaleOfTheDayOfferAdminModel model, SaleOfTheDayOffer destination)
		{
			return AutoMapperConfigurationnorveRia
				.MapTo<SaleOfTheDayOfferAdminModel, SaleOfTheDayOffer>(model, destination);
		}

		#endregion
	}
}

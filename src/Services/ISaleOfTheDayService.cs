/*
 * Offer storage contract: lookup, create, update and delete for offers, plus a query for published
 * offers by widget zone.
 */
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using System.Collections.Generic;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Services
{
	public interface ISaleOfTheDayService
	{
		IList<SaleOfTheDayOffer> GetAllOffers();

		SaleOfTheDayOffer GetOfferById(int id);

		void CreateOffer(SaleOfTheDayOffer offer);

		void UpdateOffer(SaleOfTheDayOffer offer);

		void DeleteOffer(SaleOfTheDayOffer offer);

		IList<SaleOfTheDayOffer> GetAllPublishedOffersByWidgetZone(string widgetZone);
	}
}

/*
 * Clears every cached entry whose key starts with the sale-of-the-day prefix when a product or
 * offer is inserted, updated or deleted, or when a matching setting is updated. The event
 * publisher calls the HandleEvent overload that fits each entity event. All handlers share one
 * static cache manager and the same prefix, so any single event drops the whole group of cached
 * models, not one entry.
 */
using System;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Events;
using Nop.Services.Events;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Cache
{
	public class SaleOfTheDayModelCacheEventConsumer :
		IConsumer<EntityInsertedEvent<Product>>,
		IConsumer<EntityUpdatedEvent<Product>>,
		IConsumer<EntityDeletedEvent<Product>>,
		IConsumer<EntityInsertedEvent<SaleOfTheDayOffer>>,
		IConsumer<EntityUpdatedEvent<SaleOfTheDayOffer>>,
		IConsumer<EntityDeletedEvent<SaleOfTheDayOffer>>,
		IConsumer<EntityUpdatedEvent<Setting>>
	{
		private readonly IStaticCacheManager _staticCacheManager;

		public SaleOfTheDayModelCacheEventConsumer(IStaticCacheManager staticCacheManager)
		{
			this._staticCacheManager = staticCacheManager;
		}

		public void HandleEvent(EntityInsertedEvent<Product> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityUpdatedEvent<Product> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityDeletedEvent<Product> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityInsertedEvent<SaleOfTheDayOffer> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityUpdatedEvent<SaleOfTheDayOffer> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityDeletedEvent<SaleOfTheDayOffer> eventMessage)
		{
			this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
		}

		public void HandleEvent(EntityUpdatedEvent<Setting> eventMessage)
		{
			// Setting names begin with the settings class name, so "saleofthedaysettings.enabled"
			// matches under this case-insensitive check, while updates to unrelated settings leave
			// the cache intact.
			if (eventMessage.Entity.Name.StartsWith(typeof(SaleOfTheDaySettings).Name,
					StringComparison.InvariantCultureIgnoreCase))
			{
				this._staticCacheManager.RemoveByPrefix("nop.pres.norveria.saleoftheday");
			}
		}
	}
}

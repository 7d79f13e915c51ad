/*
 * Provides create, read, update and delete for offers through the repository, and publishes an
 * entity event after each write. It also lists the published offers mapped to a widget zone: it
 * joins offers to the shared widget mapping table and then filters by store.
 */
using System.Collections.Generic;
using System.Linq;
using Nop.Data;
using Nop.Services.Events;
using Nop.Services.Stores;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure.Constants;
using ObneRia.Nop.Mappings.Domain;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Services
{
    public class SaleOfTheDayService : ISaleOfTheDayService
    {
        private readonly IEventPublisher _eventPublisher;
        private readonly IRepository<SaleOfTheDayOffer> _saleOfTheDayOfferRepository;
        private readonly IRepository<EntityWidgetMapping> _entityWidgetMappingRepository;
        private readonly IStoreMappingService _storeMappingService;

        public SaleOfTheDayService(
            IEventPublisher eventPublisher,
            IRepository<SaleOfTheDayOffer> saleOfTheDayOfferRepository,
            IRepository<EntityWidgetMapping> entityWidgetMappingRepository,
            IStoreMappingService storeMappingService)
        {
            this._eventPublisher = eventPublisher;
            this._saleOfTheDayOfferRepository = saleOfTheDayOfferRepository;
            this._entityWidgetMappingRepository = entityWidgetMappingRepository;
            this._storeMappingService = storeMappingService;
        }

        public IList<SaleOfTheDayOffer> GetAllOffers()
        {
            // Returns every offer with no filter, including unpublished ones and those limited to
            // other stores.
            return this._saleOfTheDayOfferRepository.Table.ToList();
        }

        public SaleOfTheDayOffer GetOfferById(int id)
        {
            return this._saleOfTheDayOfferRepository.GetById(id);
        }

        public void CreateOffer(SaleOfTheDayOffer offer)
        {
            // Each write method throws on null before the repository or the event publisher is
            // called.
            if (offer == null)
            {
                throw new System.ArgumentNullException(nameof(offer));
            }

            this._saleOfTheDayOfferRepository.Insert(offer);
            // The event is published only after the insert succeeds; if Insert throws, subscribers
            // are never told.
            this._eventPublisher.EntityInserted<SaleOfTheDayOffer>(offer);
        }

        public void UpdateOffer(SaleOfTheDayOffer offer)
        {
            if (offer == null)
            {
                throw new System.ArgumentNullException("offer");
            }

            this._saleOfTheDayOfferRepository.Update(offer);
            this._eventPublisher.EntityUpdated<SaleOfTheDayOffer>(offer);
        }

        public void DeleteOffer(SaleOfTheDayOffer offer)
        {
            if (offer == null)
            {
                throw new System.ArgumentNullException("offer");
            }

            this._saleOfTheDayOfferRepository.Delete(offer);
            this._eventPublisher.EntityDeleted<SaleOfTheDayOffer>(offer);
        }

        public IList<SaleOfTheDayOffer> GetAllPublishedOffersByWidgetZone(string widgetZone)
        {
            // The first ToList runs the join, the type, zone and Published filters and the
            // ordering in the database. The store check runs in memory afterwards, keeping that
            // order. For example, with offer A at DisplayOrder 2 and offer B at DisplayOrder 1 but
            // limited to another store, only A is returned. An offer with two mappings in the same
            // zone appears twice.
            var query = (from offer in this._saleOfTheDayOfferRepository.Table
                         join entityWidgetMapping in this._entityWidgetMappingRepository.Table on offer.Id equals entityWidgetMapping.EntityId
                         where entityWidgetMapping.EntityType == Plugin.EntityType &&
                               entityWidgetMapping.WidgetZone == widgetZone &&
                               offer.Published
                         orderby entityWidgetMapping.DisplayOrder
                         select offer).ToList()
                         .Where(x => !x.LimitedToStores || this._storeMappingService.Authorize(x));

            // Materializes the filtered sequence again so the caller gets an IList.
            return query.ToList();
        }
    }
}

/*
 * Registers the plugin's model-to-entity mappings and its offer service with the container.
 */
using Autofac;
using ObneRia.Nop.Framework.DependancyRegistrar;
using ObneRia.Nop.Plugins.SaleOfTheDay.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;
using ObneRia.Nop.Plugins.SaleOfTheDay.Models;
using ObneRia.Nop.Plugins.SaleOfTheDay.Services;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Infrastructure
{
    public class DependancyRegistrar : BaseDependancyRegistrar7Spikes
    {
        protected override void CreateModelMappings()
        {
            // Both the admin and the public offer and list models map to the same entity type, and
            // the extension methods in MappingExtensions rely on these maps.
            this.CreateMvcModelMap<SaleOfTheDayOfferAdminModel, SaleOfTheDayOffer>();
            this.CreateMvcModelMap<SaleOfTheDayListAdminModel, SaleOfTheDayOffer>();
            this.CreateMvcModelMap<SaleOfTheDayOfferModel, SaleOfTheDayOffer>();
            this.CreateMvcModelMap<SaleOfTheDayListModel, SaleOfTheDayOffer>();
            this.CreateMvcModelMap<SaleOfTheDaySettingsModel, SaleOfTheDaySettings>();
        }

        protected override void RegisterPluginServices(ContainerBuilder builder)
        {
            // The service is resolved as ISaleOfTheDayService, and one instance is shared within
            // each lifetime scope.
            builder.RegisterType<SaleOfTheDayService>().As<ISaleOfTheDayService>().InstancePerLifetimeScope();
        }
    }
}

// Maker framework replacement: the shared plug-in framework's base classes and helpers that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Autofac;
using AutoMapper;
using FluentMigrator;
using FluentMigrator.Builders;
using FluentMigrator.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data.Migrations;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;
using ObneRia.Nop.Conditions.Helpers;
using ObneRia.Nop.Conditions.Services;
using ObneRia.Nop.Framework.Areas.Admin.Helpers;
using ObneRia.Nop.Framework.Areas.Admin.Models;
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Scheduling.Helpers;
using ObneRia.Nop.Scheduling.Services;

namespace ObneRia.Nop.Framework.AutoMapper
{
    /// <summary>
    /// Copies between types whose maps were added by the dependency registrars.
    /// </summary>
    public static class AutoMapperConfigurationnorveRia
    {
        private static readonly HashSet<(Type, Type)> Maps = new HashSet<(Type, Type)>();
        private static IMapper mapper;

        private static IMapper Mapper
        {
            get
            {
                lock (Maps)
                {
                    return mapper ??= new MapperConfiguration(configuration =>
                    {
                        foreach (var (source, destination) in Maps)
                        {
                            configuration.CreateMap(source, destination);
                        }
                    }).CreateMapper();
                }
            }
        }

        public static void AddMap(Type source, Type destination)
        {
            lock (Maps)
            {
                if (Maps.Add((source, destination)))
                {
                    mapper = null;
                }
            }
        }

        public static TDestination MapTo<TSource, TDestination>(this TSource source)
        {
            return Mapper.Map<TSource, TDestination>(source);
        }

        public static TDestination MapTo<TSource, TDestination>(this TSource source, TDestination destination)
        {
            return Mapper.Map(source, destination);
        }
    }
}

namespace ObneRia.Nop.Framework.DependancyRegistrar
{
    public abstract class BaseDependancyRegistrar7Spikes : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder)
        {
            this.CreateModelMappings();
            this.RegisterPluginServices(builder);
        }

        protected abstract void CreateModelMappings();

        protected abstract void RegisterPluginServices(ContainerBuilder builder);

        /// <summary>
        /// Maps the model to the entity and back.
        /// </summary>
        protected void CreateMvcModelMap<TModel, TEntity>()
        {
            AutoMapperConfigurationnorveRia.AddMap(typeof(TModel), typeof(TEntity));
            AutoMapperConfigurationnorveRia.AddMap(typeof(TEntity), typeof(TModel));
        }
    }
}

namespace ObneRia.Nop.Framework.Infrastructure
{
    /// <summary>
    /// Registers the framework's condition, mapping, scheduling and install services.
    /// </summary>
    public class FrameworkDependencyRegistrar : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder)
        {
            foreach (var type in new[] { typeof(ConditionService), typeof(ConditionChecker), typeof(MappingService), typeof(SchedulingService), typeof(SchedulingChecker), typeof(InstallHelper) })
            {
                builder.RegisterType(type).AsImplementedInterfaces().InstancePerLifetimeScope();
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Plugin
{
    public class MenuItem7Spikes
    {
        /// <summary>
        /// Resource key of the submenu's title.
        /// </summary>
        public string SubMenuName { get; set; }

        /// <summary>
        /// Path under the admin area.
        /// </summary>
        public string SubMenuRelativePath { get; set; }
    }

    /// <summary>
    /// A widget plug-in with an admin menu of its own; Install and Uninstall call the plug-in's
    /// additional hooks.
    /// </summary>
    public abstract class BaseAdminWidgetPlugin7Spikes : BasePlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        private readonly IList<MenuItem7Spikes> _menuItems;
        private readonly string _menuName;
        private readonly string _pluginFolderName;

        protected BaseAdminWidgetPlugin7Spikes(IList<MenuItem7Spikes> menuItems, string menuName, string pluginFolderName, bool isTrialVersion, string urlInStore)
        {
            this._menuItems = menuItems;
            this._menuName = menuName;
            this._pluginFolderName = pluginFolderName;
        }

        protected string StoreLocation => EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation();

        public override void Install()
        {
            this.InstallAdditionalSettings();
        }

        public override void Uninstall()
        {
            this.UninstallAdditionalSettings();
        }

        public IList<string> GetWidgetZones()
        {
            return EngineContext.Current.Resolve<IInstallHelper>().GetSupportedWidgetZones(this._pluginFolderName).ToList();
        }

        public abstract string GetWidgetViewComponentName(string widgetZone);

        /// <summary>
        /// Adds a node with the plug-in's menu name and one child per menu item.
        /// </summary>
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var pluginNode = new SiteMapNode { Title = localizationService.GetResource(this._menuName) };
            foreach (var menuItem in this._menuItems)
            {
                pluginNode.ChildNodes.Add(new SiteMapNode
                {
                    Title = localizationService.GetResource(menuItem.SubMenuName),
                    Url = $"{this.StoreLocation}Admin/{menuItem.SubMenuRelativePath}"
                });
            }

            rootNode.ChildNodes.Add(pluginNode);
        }

        protected abstract void InstallAdditionalSettings();

        protected abstract void UninstallAdditionalSettings();
    }
}

namespace ObneRia.Nop.Framework.Routing
{
    /// <summary>
    /// Maps the plug-in's admin controllers at Admin/{controller}/{action}/{id?} in the Admin area.
    /// </summary>
    public abstract class BaseRouteProvider : IRouteProvider
    {
        private readonly bool _hasAdminRoutes;

        protected BaseRouteProvider(bool hasAdminRoutes)
        {
            this._hasAdminRoutes = hasAdminRoutes;
        }

        protected abstract string PluginSystemName { get; }

        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            if (this._hasAdminRoutes)
            {
                endpointRouteBuilder.MapAreaControllerRoute($"{this.PluginSystemName}.Admin", "Admin", "Admin/{controller}/{action}/{id?}");
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Migrations
{
    public abstract class BasenorveRiaSchemaMigration : Migration
    {
        protected BasenorveRiaSchemaMigration(IMigrationManager migrationManager)
        {
            this.MigrationManager = migrationManager;
        }

        protected IMigrationManager MigrationManager { get; }

        /// <summary>
        /// Creates the table from T's properties (Id as the identity key, the rest nullable), or
        /// adds the columns that an existing table lacks.
        /// </summary>
        protected void CreateOrUpdateTableIfExist<T>(string tableName) where T : BaseEntity
        {
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).OrderBy(p => p.Name != nameof(BaseEntity.Id));
            if (!this.Schema.Table(tableName).Exists())
            {
                var table = this.Create.Table(tableName);
                foreach (var property in properties)
                {
                    var column = AsType(table.WithColumn(property.Name), property.PropertyType);
                    if (property.Name == nameof(BaseEntity.Id))
                    {
                        column.PrimaryKey().Identity();
                    }
                    else
                    {
                        column.Nullable();
                    }
                }
            }
            else
            {
                foreach (var property in properties.Where(p => !this.Schema.Table(tableName).Column(p.Name).Exists()))
                {
                    AsType(this.Alter.Table(tableName).AddColumn(property.Name), property.PropertyType).Nullable();
                }
            }
        }

        protected void DeleteTablesIfExist(IEnumerable<string> tableNames)
        {
            foreach (var tableName in tableNames.Where(name => this.Schema.Table(name).Exists()))
            {
                this.Delete.Table(tableName);
            }
        }

        private static TNext AsType<TNext>(IColumnTypeSyntax<TNext> column, Type type) where TNext : IFluentSyntax
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
            {
                return column.AsBoolean();
            }

            if (type == typeof(int) || type.IsEnum)
            {
                return column.AsInt32();
            }

            if (type == typeof(decimal))
            {
                return column.AsDecimal(18, 4);
            }

            return type == typeof(DateTime) ? column.AsDateTime() : column.AsString();
        }
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.Models
{
    public class StoreMappingModel
    {
        public IList<int> SelectedStoreIds { get; set; } = new List<int>();

        public IList<SelectListItem> AvailableStores { get; set; } = new List<SelectListItem>();
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.Controllers
{
    [Area("Admin")]
    public abstract class BasenorveRiaAdminController : BaseController
    {
        protected IStoreContext StoreContext => EngineContext.Current.Resolve<IStoreContext>();

        protected ActionResult EmptyJson => this.Json(new { });

        /// <summary>
        /// Kept for the next page, which shows it.
        /// </summary>
        protected void SuccessNotification(string message)
        {
            this.TempData["SuccessNotification"] = message;
        }

        /// <summary>
        /// Lists every store, with the entity's mapped stores selected unless excludeProperties is set.
        /// </summary>
        protected void PrepareStoresMappingModel<T>(StoreMappingModel model, T entity, bool excludeProperties) where T : BaseEntity, IStoreMappingSupported
        {
            if (entity != null && !excludeProperties)
            {
                model.SelectedStoreIds = EngineContext.Current.Resolve<IStoreMappingService>().GetStoreMappings(entity).Select(m => m.StoreId).ToList();
            }

            model.AvailableStores = EngineContext.Current.Resolve<IStoreService>().GetAllStores()
                .Select(store => new SelectListItem(store.Name, store.Id.ToString(), model.SelectedStoreIds.Contains(store.Id))).ToList();
        }

        /// <summary>
        /// Adds and removes the entity's store mappings to match the selected stores.
        /// </summary>
        protected void SaveStoreMappings<T>(T entity, StoreMappingModel model) where T : BaseEntity, IStoreMappingSupported
        {
            var storeMappingService = EngineContext.Current.Resolve<IStoreMappingService>();
            var storeMappings = storeMappingService.GetStoreMappings(entity);
            foreach (var store in EngineContext.Current.Resolve<IStoreService>().GetAllStores())
            {
                var storeMapping = storeMappings.FirstOrDefault(m => m.StoreId == store.Id);
                if (model.SelectedStoreIds.Contains(store.Id))
                {
                    if (storeMapping == null)
                    {
                        storeMappingService.InsertStoreMapping(entity, store.Id);
                    }
                }
                else if (storeMapping != null)
                {
                    storeMappingService.DeleteStoreMapping(storeMapping);
                }
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes
{
    /// <summary>
    /// Answers 403 unless the current customer may manage plug-ins.
    /// </summary>
    public class ManagePluginsAdminAuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        private readonly bool _ignore;

        public ManagePluginsAdminAuthorizeAttribute(string pluginSystemName, bool ignore)
        {
            this._ignore = ignore;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!this._ignore && !context.HttpContext.RequestServices.GetRequiredService<IPermissionService>().Authorize("ManagePlugins"))
            {
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.Helpers
{
    public interface IInstallHelper
    {
        IList<string> GetSupportedWidgetZones(string pluginSystemName);
    }

    /// <summary>
    /// The plug-ins' widgets may show in every public widget zone of the host.
    /// </summary>
    public class InstallHelper : IInstallHelper
    {
        public IList<string> GetSupportedWidgetZones(string pluginSystemName)
        {
            return PublicWidgetZones.All;
        }
    }

    /// <summary>
    /// Reads and writes one settings class's values for the admin's store scope.
    /// </summary>
    public class StoreScopeSettingsHelper<T> where T : ISettings, new()
    {
        private readonly T _settings;
        private readonly int _storeScope;
        private readonly ISettingService _settingService;

        public StoreScopeSettingsHelper(T settings, int storeScope, ISettingService settingService)
        {
            this._settings = settings;
            this._storeScope = storeScope;
            this._settingService = settingService;
        }

        public bool SettingExists<TPropType>(Expression<Func<T, TPropType>> keySelector)
        {
            return this._settingService.SettingExists(this._settings, keySelector, this._storeScope);
        }

        /// <summary>
        /// Saves the value for the scope when it is overridden or the scope is all stores; else
        /// deletes the store's own value, so the store falls back to the all-stores value.
        /// </summary>
        public void SaveStoreSetting<TPropType>(bool overrideForStore, Expression<Func<T, TPropType>> keySelector)
        {
            if (overrideForStore || this._storeScope == 0)
            {
                this._settingService.SaveSetting(this._settings, keySelector, this._storeScope, false);
            }
            else
            {
                this._settingService.DeleteSetting(this._settings, keySelector, this._storeScope);
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Components
{
    public abstract class BasenorveRiaComponent : ViewComponent
    {
        protected ICacheKeyService CacheKeyService => EngineContext.Current.Resolve<ICacheKeyService>();
    }
}

namespace ObneRia.Nop.Framework.Theme
{
    public static class ThemeHelper
    {
        /// <summary>
        /// The theme that the plug-in's views use; the host stand-in has one theme.
        /// </summary>
        public static string GetPluginTheme(string pluginSystemName)
        {
            return "DefaultClean";
        }
    }
}

namespace ObneRia.Nop.Framework.Domain.Enums
{
    /// <summary>
    /// The owner type of condition, mapping and schedule rows.
    /// </summary>
    public enum EntityType
    {
        _7S_SaleOfTheDay = 1
    }
}

// Host stand-in: the shop platform's web framework (models, grid paging, filters, base controller, routes, menu, sign-in, service registration).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autofac;
using LinqToDB.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Factories;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Models
{
    public class BaseNopModel
    {
    }

    public class BaseNopEntityModel : BaseNopModel
    {
        public int Id { get; set; }
    }

    public interface ILocalizedModel<TLocalizedModel>
    {
        IList<TLocalizedModel> Locales { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    /// <summary>
    /// One page of grid rows with the grid's draw counter and the row totals.
    /// </summary>
    public class BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }

        public string Draw { get; set; }

        public int RecordsFiltered { get; set; }

        public int RecordsTotal { get; set; }
    }

    /// <summary>
    /// The grid's request: Start is the first row, Length the rows per page.
    /// </summary>
    public class BaseSearchModel : BaseNopModel
    {
        public int Start { get; set; }

        public int Length { get; set; } = 10;

        public string Draw { get; set; }

        /// <summary>
        /// 1-based page number.
        /// </summary>
        public int Page => (this.Start / this.Length) + 1;

        public int PageSize => this.Length;
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel>
            where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList.TotalCount;
            listModel.RecordsFiltered = objectList.TotalCount;

            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Display name read from the localization resources.
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _resourceKey;

        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            this._resourceKey = resourceKey;
        }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResource(this._resourceKey);
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Sets the action argument to whether the posted form holds the named field (a button's name).
    /// </summary>
    public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
    {
        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
        {
            this._formKeyName = formKeyName;
            this._actionParameterName = actionParameterName;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            context.ActionArguments[this._actionParameterName] = request.HasFormContentType && request.Form.ContainsKey(this._formKeyName);
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Adds one locale model per language, each filled by configure when it is given.
        /// </summary>
        protected virtual void AddLocales<TLocalizedModelLocal>(ILanguageService languageService, IList<TLocalizedModelLocal> locales, Action<TLocalizedModelLocal, int> configure = null)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in languageService.GetAllLanguages(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                configure?.Invoke(locale, language.Id);
                locales.Add(locale);
            }
        }
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public IList<SiteMapNode> ChildNodes { get; } = new List<SiteMapNode>();
    }

    public interface IAdminMenuPlugin
    {
        void ManageSiteMap(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    /// <summary>
    /// The widget zones that the host's storefront pages render.
    /// </summary>
    public static class PublicWidgetZones
    {
        public const string HomepageTop = "home_page_top";
        public const string ProductDetailsTop = "productdetails_top";
        public const string CategoryDetailsTop = "categorydetails_top";
        public const string ManufacturerDetailsTop = "manufacturerdetails_top";

        public static readonly IList<string> All = new[] { HomepageTop, ProductDetailsTop, CategoryDetailsTop, ManufacturerDetailsTop };
    }

    /// <summary>
    /// The host's own services, one instance per lifetime scope unless shared by all.
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder)
        {
            builder.Register(c => new DataConnection(c.Resolve<NopEngine>().DataOptions)).AsSelf().InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(EntityRepository<>)).As(typeof(IRepository<>)).InstancePerLifetimeScope();
            builder.RegisterType<MemoryCacheManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MigrationManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<PluginService>().AsSelf().InstancePerLifetimeScope();
            foreach (var type in new[]
                     {
                         typeof(WebContext), typeof(SettingService), typeof(EventPublisher), typeof(LocalizationService), typeof(StoreMappingService),
                         typeof(CatalogService), typeof(PictureService), typeof(PermissionService), typeof(ProductModelFactory)
                     })
            {
                builder.RegisterType(type).AsImplementedInterfaces().InstancePerLifetimeScope();
            }
        }
    }
}

namespace Nop.Web.Framework
{
    /// <summary>
    /// Sign-in stand-in: the current customer, store and working language come from the customerId,
    /// storeId and languageId cookies, else the first row; the admin store scope from the storeScope
    /// cookie, else 0.
    /// </summary>
    public class WebContext : IWorkContext, IStoreContext, IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<Store> _storeRepository;

        public WebContext(
            IHttpContextAccessor httpContextAccessor,
            IRepository<Customer> customerRepository,
            IRepository<Language> languageRepository,
            IRepository<Store> storeRepository)
        {
            this._httpContextAccessor = httpContextAccessor;
            this._customerRepository = customerRepository;
            this._languageRepository = languageRepository;
            this._storeRepository = storeRepository;
        }

        public Customer CurrentCustomer => this.FromCookie(this._customerRepository, "customerId");

        public Language WorkingLanguage => this.FromCookie(this._languageRepository, "languageId");

        public Store CurrentStore => this.FromCookie(this._storeRepository, "storeId");

        public int ActiveStoreScopeConfiguration => int.TryParse(this.Cookie("storeScope"), out var storeId) ? storeId : 0;

        public string GetStoreLocation()
        {
            var request = this._httpContextAccessor.HttpContext?.Request;
            return request == null ? "/" : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }

        public bool IsCurrentConnectionSecured()
        {
            // This stub checks only Request.IsHttps. The host's real helper can also read the
            // X-Forwarded-Proto header when it is set to run behind a proxy.
            return this._httpContextAccessor.HttpContext?.Request.IsHttps == true;
        }

        private string Cookie(string name)
        {
            return this._httpContextAccessor.HttpContext?.Request.Cookies[name];
        }

        private T FromCookie<T>(IRepository<T> repository, string cookie) where T : BaseEntity
        {
            var entity = int.TryParse(this.Cookie(cookie), out var id) ? repository.GetById(id) : null;
            // When the cookie is missing, cannot be parsed or names no row, this stub falls back
            // to the row with the lowest Id, or null if the table is empty. The host's real work
            // context instead finds the customer from the signed-in user or a guest cookie, and
            // creates a guest customer when none exists.
            return entity ?? repository.Table.OrderBy(e => e.Id).FirstOrDefault();
        }
    }
}

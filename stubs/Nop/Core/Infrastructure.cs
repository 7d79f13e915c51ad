// Host stand-in: the engine that joins plug-ins to the host as the shop platform does (types, registrars, settings, startups, routes, MVC).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Data.Mapping;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);

        void Configure(IApplicationBuilder application);

        int Order { get; }
    }

    /// <summary>
    /// The platform's registrar also takes a type finder and configuration and has an Order that
    /// sorts the registrars. Here the registrar gets the builder alone, and registrars run in
    /// type-scan order.
    /// </summary>
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder);
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static NopEngine Create()
        {
            return Current = new NopEngine();
        }
    }

    /// <summary>
    /// Finds the host's and the plug-ins' types and joins them: dependency registrars, event
    /// consumers, settings classes, startups in order, route providers, plug-ins and MVC parts.
    /// </summary>
    public class NopEngine
    {
        private IServiceProvider _serviceProvider;
        private List<Type> _types;

        public string ConnectionString { get; private set; }

        public DataOptions DataOptions { get; private set; }

        /// <summary>
        /// The platform loads plug-ins from its Plugins folder through their descriptors. Here any
        /// assembly in the application folder whose file name matches *.Plugins.*.dll is loaded.
        /// </summary>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Plug-ins are the assemblies named *.Plugins.*; every assembly built on the host is scanned.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.Plugins.*.dll"))
            {
                Assembly.Load(AssemblyName.GetAssemblyName(file));
            }

            var host = typeof(NopEngine).Assembly;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == host || a.GetReferencedAssemblies().Any(r => r.Name == host.GetName().Name)).ToList();
            this._types = assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToList();

            var mapping = new FluentMappingBuilder(new MappingSchema());
            foreach (var nameCompatibility in this.Instances<INameCompatibility>())
            {
                foreach (var table in nameCompatibility.TableNames)
                {
                    mapping.HasAttribute(table.Key, new TableAttribute(table.Value) { IsColumnAttributeRequired = false });
                }

                foreach (var column in nameCompatibility.ColumnName)
                {
                    mapping.HasAttribute(column.Key.Item1.GetProperty(column.Key.Item2), new ColumnAttribute(column.Value));
                }
            }

            mapping.Build();
            this.ConnectionString = configuration.GetConnectionString("DefaultConnection");
            this.DataOptions = new DataOptions().UseSQLite(this.ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(mapping.MappingSchema);

            services.AddHttpContextAccessor();
            services.AddControllersWithViews().ConfigureApplicationPartManager(manager =>
            {
                foreach (var assembly in assemblies.Where(a => !manager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == a)))
                {
                    foreach (var part in ApplicationPartFactory.GetApplicationPartFactory(assembly).GetApplicationParts(assembly))
                    {
                        manager.ApplicationParts.Add(part);
                    }
                }
            });

            foreach (var startup in this.Instances<INopStartup>().OrderBy(s => s.Order))
            {
                startup.ConfigureServices(services, configuration);
            }
        }

        public void RegisterDependencies(ContainerBuilder builder)
        {
            builder.RegisterInstance(this);

            foreach (var registrar in this.Instances<IDependencyRegistrar>())
            {
                registrar.Register(builder);
            }

            foreach (var consumer in this._types.Where(t => t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>))))
            {
                builder.RegisterType(consumer).AsImplementedInterfaces().InstancePerLifetimeScope();
            }

            // Each settings class is loaded for the current store once per lifetime scope.
            foreach (var settings in this._types.Where(t => typeof(ISettings).IsAssignableFrom(t)))
            {
                builder.RegisterComponent(RegistrationBuilder
                    .ForDelegate(settings, (c, _) => c.Resolve<ISettingService>().LoadSetting(settings, c.Resolve<IStoreContext>().CurrentStore?.Id ?? 0))
                    .As(settings).InstancePerLifetimeScope().CreateRegistration());
            }

            foreach (var plugin in this._types.Where(t => typeof(BasePlugin).IsAssignableFrom(t)))
            {
                builder.RegisterType(plugin).As<BasePlugin>().AsSelf().InstancePerLifetimeScope();
            }
        }

        /// <summary>
        /// Creates the host's tables when missing, then runs the startups and maps the routes.
        /// </summary>
        public void ConfigureRequestPipeline(IApplicationBuilder application)
        {
            this._serviceProvider = application.ApplicationServices;

            using (var scope = application.ApplicationServices.CreateScope())
            {
                var dataConnection = scope.ServiceProvider.GetRequiredService<DataConnection>();
                dataConnection.CreateTable<Setting>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Store>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<StoreMapping>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Language>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<LocalizedProperty>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<LocaleStringResource>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Customer>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Product>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Category>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Manufacturer>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<TierPrice>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<Picture>(tableOptions: TableOptions.CreateIfNotExists);
                dataConnection.CreateTable<ProductPicture>(tableOptions: TableOptions.CreateIfNotExists);
            }

            application.UseRouting();
            foreach (var startup in this.Instances<INopStartup>().OrderBy(s => s.Order))
            {
                startup.Configure(application);
            }

            application.UseEndpoints(endpoints =>
            {
                foreach (var routeProvider in this.Instances<IRouteProvider>())
                {
                    routeProvider.RegisterRoutes(endpoints);
                }

                endpoints.MapControllers();
            });
        }

        /// <summary>
        /// Resolves from the current request's scope, else from the application's.
        /// </summary>
        public T Resolve<T>()
        {
            var httpContext = this._serviceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext;
            return (httpContext?.RequestServices ?? this._serviceProvider).GetRequiredService<T>();
        }

        private IEnumerable<T> Instances<T>()
        {
            return this._types.Where(t => typeof(T).IsAssignableFrom(t)).Select(t => (T)Activator.CreateInstance(t, true));
        }
    }
}

// Host stand-in: the shop platform's data layer (linq2db repositories over SQLite, table names, FluentMigrator migrations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }

        TEntity GetById(int id);

        /// <summary>
        /// Stores the entity and sets its Id.
        /// </summary>
        void Insert(TEntity entity);

        void Update(TEntity entity);

        void Delete(TEntity entity);
    }

    /// <summary>
    /// Works on the lifetime scope's one data connection, so repositories of a scope can be joined
    /// in one query.
    /// </summary>
    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataConnection _dataConnection;

        public EntityRepository(DataConnection dataConnection)
        {
            this._dataConnection = dataConnection;
        }

        public IQueryable<TEntity> Table => this._dataConnection.GetTable<TEntity>();

        public TEntity GetById(int id)
        {
            return this.Table.FirstOrDefault(e => e.Id == id);
        }

        public void Insert(TEntity entity)
        {
            entity.Id = this._dataConnection.InsertWithInt32Identity(entity);
        }

        public void Update(TEntity entity)
        {
            this._dataConnection.Update(entity);
        }

        public void Delete(TEntity entity)
        {
            this._dataConnection.Delete(entity);
        }
    }
}

namespace Nop.Data.Mapping
{
    /// <summary>
    /// Table and column names that differ from the entity's class and property names.
    /// </summary>
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }

        Dictionary<(Type, string), string> ColumnName { get; }
    }
}

namespace Nop.Data.Migrations
{
    /// <summary>
    /// A FluentMigrator migration whose version is the ticks of the given date
    /// (yyyy/MM/dd HH:mm:ss:fffffff).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }

    public interface IMigrationManager
    {
        void ApplyUpMigrations(Assembly assembly);

        void ApplyDownMigrations(Assembly assembly);
    }

    /// <summary>
    /// Runs an assembly's migrations on the host's database through FluentMigrator.
    /// </summary>
    public class MigrationManager : IMigrationManager
    {
        private readonly string _connectionString;

        public MigrationManager(NopEngine engine)
        {
            this._connectionString = engine.ConnectionString;
        }

        public void ApplyUpMigrations(Assembly assembly)
        {
            this.Run(assembly, runner => runner.MigrateUp());
        }

        public void ApplyDownMigrations(Assembly assembly)
        {
            this.Run(assembly, runner => runner.MigrateDown(0));
        }

        private void Run(Assembly assembly, Action<IMigrationRunner> migrate)
        {
            using (var provider = new ServiceCollection()
                       .AddFluentMigratorCore()
                       .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(this._connectionString).ScanIn(assembly).For.Migrations())
                       .AddSingleton<IMigrationManager>(this)
                       .BuildServiceProvider())
            {
                migrate(provider.GetRequiredService<IMigrationRunner>());
            }
        }
    }
}

// Maker framework replacement: widget zone mappings and entity mappings of the plug-ins' entities.
using System.Collections.Generic;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using Nop.Core;
using ObneRia.Nop.Framework.Domain.Enums;
using ObneRia.Nop.Mappings.Domain;

namespace ObneRia.Nop.Mappings.Domain
{
    /// <summary>
    /// Shows the entity in a widget zone.
    /// </summary>
    public class EntityWidgetMapping : BaseEntity
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public string WidgetZone { get; set; }

        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// Maps another entity (such as a product) to the entity.
    /// </summary>
    public class EntityMapping : BaseEntity
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public int MappedEntityId { get; set; }

        public int DisplayOrder { get; set; }
    }
}

namespace ObneRia.Nop.Mappings.Services
{
    public interface IEntityWidgetMappingService
    {
        IList<EntityWidgetMapping> GetAllEntityWidgetMappingsByEntityType(EntityType entityType);
    }

    public interface IEntityMappingService
    {
        IList<EntityMapping> GetAllMappingsByEntityType(EntityType entityType);
    }

    public interface IMappingInstallerService
    {
        void InstallMappingsForEntity(EntityType entityType);

        void UnInstallMappingsForEntity(EntityType entityType);
    }

    public class MappingService : IEntityWidgetMappingService, IEntityMappingService, IMappingInstallerService
    {
        private readonly DataConnection _dataConnection;

        public MappingService(DataConnection dataConnection)
        {
            this._dataConnection = dataConnection;
        }

        public IList<EntityWidgetMapping> GetAllEntityWidgetMappingsByEntityType(EntityType entityType)
        {
            return this._dataConnection.GetTable<EntityWidgetMapping>().Where(m => m.EntityType == entityType).OrderBy(m => m.DisplayOrder).ToList();
        }

        public IList<EntityMapping> GetAllMappingsByEntityType(EntityType entityType)
        {
            return this._dataConnection.GetTable<EntityMapping>().Where(m => m.EntityType == entityType).OrderBy(m => m.DisplayOrder).ToList();
        }

        public void InstallMappingsForEntity(EntityType entityType)
        {
            this._dataConnection.CreateTable<EntityWidgetMapping>(tableOptions: TableOptions.CreateIfNotExists);
            this._dataConnection.CreateTable<EntityMapping>(tableOptions: TableOptions.CreateIfNotExists);
        }

        public void UnInstallMappingsForEntity(EntityType entityType)
        {
            this._dataConnection.GetTable<EntityWidgetMapping>().Where(m => m.EntityType == entityType).Delete();
            this._dataConnection.GetTable<EntityMapping>().Where(m => m.EntityType == entityType).Delete();
        }
    }
}

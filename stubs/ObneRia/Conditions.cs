// Maker framework replacement: conditions (statements on the customer and the page's entities) and their checker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using ObneRia.Nop.Conditions.Domain;
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.Conditions.Domain
{
    public enum ConditionType
    {
        Customer,
        Product,
        Manufacturer,
        Category,
        Cart
    }

    public enum CustomerConditionProperty
    {
        Country,
        Language,
        Currency,
        DayOfWeek,
        CustomerRole,
        Store
    }

    public enum ProductConditionProperty
    {
        IsNew,
        Name,
        ProductSpecification,
        Price,
        SKU,
        ProductType,
        StockQuantity,
        ProductTag,
        ProductTemplate,
        Sales,
        PublishingDate,
        ProductVariant_Price,
        ProductVariant_SKU,
        ProductVariant_StockQuantity
    }

    public enum ManufacturerConditionProperty
    {
        ManufacturerId,
        ManufacturerTemplate
    }

    public enum CategoryConditionProperty
    {
        CategoryId,
        CategoryTemplate
    }

    /// <summary>
    /// The condition of one entity; it holds when all its statements hold.
    /// </summary>
    public class Condition : BaseEntity
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        [NotColumn]
        public IList<ConditionStatement> Statements { get; set; } = new List<ConditionStatement>();
    }

    /// <summary>
    /// Compares a property of the entity of ConditionType (Property is a member name of that type's
    /// condition property enum) with Value.
    /// </summary>
    public class ConditionStatement : BaseEntity
    {
        public int ConditionId { get; set; }

        public ConditionType ConditionType { get; set; }

        public string Property { get; set; }

        public string Value { get; set; }
    }
}

namespace ObneRia.Nop.Conditions.Domain.FakeEntity
{
    /// <summary>
    /// A product's specification, checked as an entity of its own.
    /// </summary>
    public class ProductSpecification : BaseEntity
    {
        public ProductSpecification(Product product)
        {
            this.Id = product.Id;
            this.Product = product;
        }

        public Product Product { get; }
    }
}

namespace ObneRia.Nop.Conditions.Services
{
    public interface IConditionService
    {
        Condition GetConditionByEntityTypeAndEntityId(EntityType entityType, int entityId, bool loadStatements);
    }

    public interface IConditionsInstallerService
    {
        void InstallConditionsForEntity(EntityType entityType);

        void UnInstallConditionsForEntity(EntityType entityType);
    }

    public class ConditionService : IConditionService, IConditionsInstallerService
    {
        private readonly DataConnection _dataConnection;

        public ConditionService(DataConnection dataConnection)
        {
            this._dataConnection = dataConnection;
        }

        public Condition GetConditionByEntityTypeAndEntityId(EntityType entityType, int entityId, bool loadStatements)
        {
            var condition = this._dataConnection.GetTable<Condition>().FirstOrDefault(c => c.EntityType == entityType && c.EntityId == entityId);
            if (condition != null && loadStatements)
            {
                condition.Statements = this._dataConnection.GetTable<ConditionStatement>().Where(s => s.ConditionId == condition.Id).ToList();
            }

            return condition;
        }

        public void InstallConditionsForEntity(EntityType entityType)
        {
            this._dataConnection.CreateTable<Condition>(tableOptions: TableOptions.CreateIfNotExists);
            this._dataConnection.CreateTable<ConditionStatement>(tableOptions: TableOptions.CreateIfNotExists);
        }

        public void UnInstallConditionsForEntity(EntityType entityType)
        {
            var conditions = this._dataConnection.GetTable<Condition>().Where(c => c.EntityType == entityType);
            this._dataConnection.GetTable<ConditionStatement>().Where(s => conditions.Any(c => c.Id == s.ConditionId)).Delete();
            conditions.Delete();
        }
    }
}

namespace ObneRia.Nop.Conditions.Helpers
{
    public interface IConditionChecker
    {
        bool Check(Condition condition, IEnumerable<BaseEntity> entities);
    }

    /// <summary>
    /// A statement holds when an entity of its type is given and that entity's property (or, for
    /// TypeId, its Id) equals the statement's value; a statement without such an entity fails.
    /// </summary>
    public class ConditionChecker : IConditionChecker
    {
        public bool Check(Condition condition, IEnumerable<BaseEntity> entities)
        {
            return condition.Statements.All(statement =>
            {
                var entity = entities.FirstOrDefault(e => e?.GetType().Name == statement.ConditionType.ToString());
                var property = entity?.GetType().GetProperty(statement.Property);
                var value = property != null ? property.GetValue(entity) : statement.Property == $"{statement.ConditionType}Id" ? entity?.Id : null;
                return value != null && string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), statement.Value, StringComparison.OrdinalIgnoreCase);
            });
        }
    }
}

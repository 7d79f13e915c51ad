// Host stand-in: the shop platform's entities and settings classes that the plug-in and the host pages use.
using System;
using System.Collections.Generic;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity, ILocalizedEntity, IStoreMappingSupported
    {
        public string Name { get; set; }

        public decimal Price { get; set; }

        public bool Published { get; set; }

        public bool Deleted { get; set; }

        public DateTime? AvailableStartDateTimeUtc { get; set; }

        public DateTime? AvailableEndDateTimeUtc { get; set; }

        public bool LimitedToStores { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A special price from Quantity on; StoreId 0 means every store.
    /// </summary>
    public class TierPrice : BaseEntity
    {
        public int ProductId { get; set; }

        public int StoreId { get; set; }

        public int Quantity { get; set; }

        public decimal Price { get; set; }

        public DateTime? StartDateTimeUtc { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        /// <summary>
        /// "Administrators" may manage plug-ins.
        /// </summary>
        public string CustomerRole { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public class Picture : BaseEntity
    {
        public string TitleAttribute { get; set; }

        public string AltAttribute { get; set; }
    }

    public class ProductPicture : BaseEntity
    {
        public int ProductId { get; set; }

        public int PictureId { get; set; }

        public int DisplayOrder { get; set; }
    }

    public class MediaSettings : ISettings
    {
        public int AssociatedProductPictureSize { get; set; } = 220;

        public int ProductDetailsPictureSize { get; set; } = 550;

        public int ProductThumbPictureSizeOnProductDetailsPage { get; set; } = 100;
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        /// <summary>
        /// System names of the widget plug-ins that render in the widget zones.
        /// </summary>
        public List<string> ActiveWidgetSystemNames { get; set; } = new List<string>();
    }
}

namespace Nop.Core.Domain.Configuration
{
    /// <summary>
    /// One setting value; StoreId 0 is the value for all stores.
    /// </summary>
    public class Setting : BaseEntity
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    /// <summary>
    /// Marks an entity whose properties may have a value per language.
    /// </summary>
    public interface ILocalizedEntity
    {
    }

    public class Language : BaseEntity
    {
        public string Name { get; set; }

        public string LanguageCulture { get; set; }

        public bool Published { get; set; }

        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// The value of one entity property in one language; LocaleKeyGroup is the entity's type name.
    /// </summary>
    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }

        public int LanguageId { get; set; }

        public string LocaleKeyGroup { get; set; }

        public string LocaleKey { get; set; }

        public string LocaleValue { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }

        public string ResourceName { get; set; }

        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    /// <summary>
    /// An entity that may be limited to the stores it is mapped to.
    /// </summary>
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; set; }
    }

    public class Store : BaseEntity
    {
        public string Name { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }

        public string EntityName { get; set; }

        public int StoreId { get; set; }
    }
}

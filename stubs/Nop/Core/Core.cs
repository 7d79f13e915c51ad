// Host stand-in: the shop platform's core types (entities, contexts, paging, caching, events, settings marker).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LinqToDB.Mapping;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>
    /// Base of every stored entity; Id is the table's identity key.
    /// </summary>
    public abstract class BaseEntity
    {
        [PrimaryKey, Identity]
        public int Id { get; set; }
    }

    public interface IWorkContext
    {
        Customer CurrentCustomer { get; }

        Language WorkingLanguage { get; }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }

        /// <summary>
        /// The store whose settings the admin edits; 0 means all stores.
        /// </summary>
        int ActiveStoreScopeConfiguration { get; }
    }

    public interface IWebHelper
    {
        /// <summary>
        /// The store's base URL, ending with a slash.
        /// </summary>
        string GetStoreLocation();

        bool IsCurrentConnectionSecured();
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    /// <summary>
    /// One page of a list; pageIndex is 0-based.
    /// </summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize)
        {
            this.TotalCount = source.Count;
            this.AddRange(source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int TotalCount { get; }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            this.Key = key;
            this.Prefixes = prefixes;
        }

        public string Key { get; }

        public string[] Prefixes { get; }
    }

    public interface IStaticCacheManager
    {
        T Get<T>(CacheKey key, Func<T> acquire);

        void RemoveByPrefix(string prefix);
    }

    public interface ICacheKeyService
    {
        /// <summary>
        /// Fills the key's format placeholders with the given values.
        /// </summary>
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] keyObjects);
    }

    /// <summary>
    /// In-memory cache shared by the whole application.
    /// </summary>
    public class MemoryCacheManager : IStaticCacheManager, ICacheKeyService
    {
        private readonly ConcurrentDictionary<string, (CacheKey Key, object Value)> _entries = new ConcurrentDictionary<string, (CacheKey, object)>();

        public T Get<T>(CacheKey key, Func<T> acquire)
        {
            return (T)this._entries.GetOrAdd(key.Key, _ => (key, acquire())).Value;
        }

        public void RemoveByPrefix(string prefix)
        {
            foreach (var entry in this._entries.Values.Where(e => e.Key.Key.StartsWith(prefix) || e.Key.Prefixes.Any(p => p.StartsWith(prefix))))
            {
                this._entries.TryRemove(entry.Key.Key, out _);
            }
        }

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] keyObjects)
        {
            return new CacheKey(string.Format(CultureInfo.InvariantCulture, cacheKey.Key, keyObjects), cacheKey.Prefixes);
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a class whose properties are stored as settings named typename.propertyname.
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }
}

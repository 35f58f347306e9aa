/*
 * Stand-in for the CMS's dynamic data store, kept in memory. LoadAll hands out copies; saving an
 * object that was loaded or saved before replaces its record, anything else adds a record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LormeVexServer.Data
{
    /// <summary>
    /// The key of a stored record.
    /// </summary>
    public class Identity
    {
    }
}

namespace LormeVexServer.Data.Dynamic
{
    public class DynamicDataStoreFactory
    {
        private readonly Dictionary<Type, DynamicDataStore> _stores = new Dictionary<Type, DynamicDataStore>();

        public static DynamicDataStoreFactory Instance { get; } = new DynamicDataStoreFactory();

        public DynamicDataStore GetStore(Type type)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(type, out var store))
                {
                    _stores[type] = store = new DynamicDataStore();
                }
                return store;
            }
        }
    }

    public class DynamicDataStore
    {
        private readonly List<KeyValuePair<Identity, object>> _records = new List<KeyValuePair<Identity, object>>();
        private readonly ConditionalWeakTable<object, Identity> _known = new ConditionalWeakTable<object, Identity>();

        public IEnumerable<T> LoadAll<T>()
        {
            lock (_records)
            {
                return _records.Select(record =>
                {
                    var copy = Copy(record.Value);
                    _known.Add(copy, record.Key);
                    return (T)copy;
                }).ToList();
            }
        }

        public Identity Save(object value)
        {
            lock (_records)
            {
                var index = _known.TryGetValue(value, out var id) ? _records.FindIndex(r => r.Key == id) : -1;
                if (index < 0)
                {
                    id = new Identity();
                    _known.Remove(value);
                    _known.Add(value, id);
                    _records.Add(new KeyValuePair<Identity, object>(id, Copy(value)));
                }
                else
                {
                    _records[index] = new KeyValuePair<Identity, object>(id, Copy(value));
                }
                return id;
            }
        }

        public void Delete(Identity id)
        {
            lock (_records)
            {
                _records.RemoveAll(r => r.Key == id);
            }
        }

        private static object Copy(object value)
        {
            var copy = Activator.CreateInstance(value.GetType());
            foreach (var property in value.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(copy, property.GetValue(value));
            }
            return copy;
        }
    }
}

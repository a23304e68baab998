// Stand-in for the Enterprise Library caching block, which is not served by any package registry:
// one in-memory cache manager with only the members that the library calls.
using System.Collections.Concurrent;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
  public static class CacheFactory
  {
    private static readonly CacheManager _cacheManager = new CacheManager();

    /// <summary>
    /// Returns the process's one cache manager.
    /// </summary>
    public static CacheManager GetCacheManager()
    {
      return _cacheManager;
    }
  }

  public class CacheManager
  {
    private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

    public int Count
    {
      get { return _items.Count; }
    }

    /// <summary>
    /// Adds the item, replacing any item already stored under the key.
    /// </summary>
    public void Add(string key, object value)
    {
      _items[key] = value;
    }

    public object GetData(string key)
    {
      object value;
      return _items.TryGetValue(key, out value) ? value : null;
    }

    public bool Contains(string key)
    {
      return _items.ContainsKey(key);
    }

    public void Remove(string key)
    {
      object removed;
      _items.TryRemove(key, out removed);
    }

    public void Flush()
    {
      _items.Clear();
    }
  }
}

/*
 * Caches each property's custom attributes in one shared instance so that reflection runs once per
 * property key. A lookup holds an upgradeable read lock and takes the write lock only to store a
 * new entry. The generic overload filters that cached sequence by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Csla.Linq
{
  internal class PropertyCache
  {
    private Dictionary<string, Attribute[]> attributeCache = new Dictionary<string, Attribute[]>();
    private object syncKey = new object();
    private ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

    private static readonly PropertyCache cache = new PropertyCache();
    public static PropertyCache Instance
    {
      get { return cache; }
    }

    public IEnumerable<T> GetCustomAttributes<T>(PropertyInfo property)
      where T : Attribute
    {
      // Lazy query: no lookup happens until the result is enumerated.
      var result = from item in GetCustomAttributes(property)
                   where item is T
                   select (T)item;

      return result;
    }

    /// <summary>
    /// Iterator method: the lock is taken only when enumeration starts, and it is released before
    /// any item is yielded.
    /// </summary>
    public IEnumerable<Attribute> GetCustomAttributes(PropertyInfo property)
    {
      Attribute[] result;
      // Only one thread can hold the upgradeable lock at a time, so the check and the insert below
      // cannot race.
      rwLock.EnterUpgradeableReadLock();
      try
      {
        // For example, "Shop.Customer:Name".
        string key = property.DeclaringType.FullName + ":" + property.Name;
        if (!attributeCache.ContainsKey(key))
        {
          // Passing true includes attributes inherited from base declarations (PropertyInfo's own
          // GetCustomAttributes ignores that flag); the array is stored once per key and later
          // calls return the same array.
          result = Attribute.GetCustomAttributes(property, true);
          rwLock.EnterWriteLock();
          attributeCache[key] = result;
          rwLock.ExitWriteLock();
        }
        else
        {
          result = attributeCache[key];
        }
      }
      finally
      {
        rwLock.ExitUpgradeableReadLock();
      }
      foreach (var item in result)
        yield return item;
    }
  }
}

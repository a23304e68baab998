/*
 * Keeps process-wide cached data on top of the Enterprise Library cache manager, steered by
 * cache-control rows and system parameters. IsCacheable and IsUserCacheable answer from the rows
 * whether a name may be cached, the Add overloads store entries and Get reads them back. Cache
 * keys are upper-cased, apart from the user-name suffix of per-user keys. Three ArrayLists track
 * what was stored under plain, per-user and criteria keys with a record count, and GetCollection
 * merges them into the control rows. Clear flushes the cache and drops the manager, rows, tracking
 * lists and Enabled flag so each is rebuilt on next access; Enable and Disable save the switch and
 * then clear.
 */
using System;

namespace Csla
{
    public static class CSLACache
    {
        /// <summary>
        /// Built on first use from the library's default cache manager configuration. The setter
        /// lets the instance be replaced, and Clear sets the field back to null so the next access
        /// builds a new one.
        /// </summary>
        internal static Microsoft.Practices.EnterpriseLibrary.Caching.CacheManager CacheManager
        {
            get
            {
                if (_CacheManager == null)
                {
                    _CacheManager = Microsoft.Practices.EnterpriseLibrary.Caching.CacheFactory.GetCacheManager();
                }
                return _CacheManager;
            }
            set
            {
                _CacheManager = value;
            }
        }
        private static Microsoft.Practices.EnterpriseLibrary.Caching.CacheManager _CacheManager = null;

        /// <summary>
        /// Cache-control rows fetched once through GetList and kept until Clear nulls the field.
        /// IsCacheable, IsUserCacheable, Load and GetCollection all read this same instance.
        /// </summary>
        private static SystemCacheControlReadOnlyCollection SystemCacheControlReadOnlyCollection
        {
            get
            {
                if (_SystemCacheControlReadOnlyCollection == null)
                {
                    _SystemCacheControlReadOnlyCollection = SystemCacheControlReadOnlyCollection.GetList();
                }
                return _SystemCacheControlReadOnlyCollection;
            }
            set
            {
                _SystemCacheControlReadOnlyCollection = value;
            }
        }
        private static SystemCacheControlReadOnlyCollection _SystemCacheControlReadOnlyCollection = null;

        /// <summary>
        /// Created on first read and, unlike the other lazy values, not reset by Clear.
        /// </summary>
        public static Csla.MemoryUsage MemoryUsage
        {
            get
            {
                if (_MemoryUsage == null)
                {
                    _MemoryUsage = new Csla.MemoryUsage();
                }
                return _MemoryUsage;
            }
        }
        private static Csla.MemoryUsage _MemoryUsage = null;


        #region Add

        /// <summary>
        /// Keys the object by its upper-cased full type name, so a type named Csla.OrderList is
        /// stored as CSLA.ORDERLIST; no tracking row is added for it.
        /// </summary>
        internal static void Add(object cslaBusinessObject)
        {
            string key = cslaBusinessObject.GetType().FullName.ToUpper();
            CacheManager.Add(key, cslaBusinessObject);
        }

        /// <summary>
        /// Stores under the upper-cased key and records a tracking row under the key as passed. The
        /// duplicate check compares that original text case-sensitively, so keys differing only in
        /// case share one cache entry but get separate rows. A repeated key keeps the count
        /// recorded by its first Add.
        /// </summary>
        public static void Add(string key, object itemToCache)
        {
            CacheManager.Add(key.ToUpper(), itemToCache);
            bool exists = false;
            for (int i = 0; i < _NonCslaCacheItems.Count; i++)
            {
                if (((NonCslaCachedItem)_NonCslaCacheItems[i]).Name == key)
                {
                    exists = true;
                }
            }
            if (!exists)
            {
                // An IList records its Count, so a list of 12 items records 12. Any other object
                // fails the cast and null fails on Count; in both cases the catch records 1.
                try
                {
                    _NonCslaCacheItems.Add(new NonCslaCachedItem(key, ((System.Collections.IList)itemToCache).Count));
                }
                catch
                {
                    _NonCslaCacheItems.Add(new NonCslaCachedItem(key, 1));
                }
            }
        }

        internal static void Add(string key, string userName, object itemToCache)
        {
            // Stored as the upper-cased key plus a suffix holding the user name unchanged, so key
            // orders and user user1 give ORDERS.[user1]. Remove rebuilds this same form from each
            // tracking row.
            CacheManager.Add(key.ToUpper() + ".[" + userName + "]", itemToCache);
            bool exists = false;
            // A row counts as a duplicate only when both the key and the user name match exactly,
            // so each user gets its own row for the same key.
            for (int i = 0; i < _UserCslaCacheItems.Count; i++)
            {
                if (((UserCslaCachedItem)_UserCslaCacheItems[i]).Key == key && ((UserCslaCachedItem)_UserCslaCacheItems[i]).UserName == userName)
                {
                    exists = true;
                }
            }
            if (!exists)
            {
                try
                {
                    _UserCslaCacheItems.Add(new UserCslaCachedItem(key, userName, ((System.Collections.IList)itemToCache).Count));
                }
                catch
                {
                    _UserCslaCacheItems.Add(new UserCslaCachedItem(key, userName, 1));
                }
            }
        }

        /// <summary>
        /// Only key becomes the cache entry name. The cacheKey and criteriaKey values are kept on
        /// the tracking row, and the duplicate check looks at key alone.
        /// </summary>
        public static void Add(string key, string cacheKey, string criteriaKey, object itemToCache)
        {
            CacheManager.Add(key.ToUpper(), itemToCache);
            bool exists = false;
            for (int i = 0; i < _CriteriaCslaCacheItems.Count; i++)
            {
                if (((CriteriaCslaCachedItem)_CriteriaCslaCacheItems[i]).Key == key)
                {
                    exists = true;
                }
            }
            if (!exists)
            {
                try
                {
                    _CriteriaCslaCacheItems.Add(new CriteriaCslaCachedItem(key, cacheKey, criteriaKey, ((System.Collections.IList)itemToCache).Count));
                }
                catch
                {
                    _CriteriaCslaCacheItems.Add(new CriteriaCslaCachedItem(key, cacheKey, criteriaKey, 1));
                }
            }
        }

        #endregion

        #region Get

        /// <summary>
        /// Looks up the upper-cased key, so a lookup ignores case for entries stored through the
        /// Add overloads, which upper-case their keys too.
        /// </summary>
        public static object Get(string key)
        {
            return CacheManager.GetData(key.ToUpper());
        }

        #endregion

        #region Remove

        public static void Remove(string key)
        {
            // Per-user entries are cached as "KEY.[user]", so each is removed with its tracking row.
            CacheManager.Remove(key.ToUpper());
            // Matching uses the key as passed, case-sensitively. Each removal shifts later rows
            // down one slot, so i-- makes the loop re-examine the slot that just received the next
            // row.
            for (int i = 0; i < _UserCslaCacheItems.Count; i++)
            {
                if (((UserCslaCachedItem)_UserCslaCacheItems[i]).Key == key)
                {
                    CacheManager.Remove(key.ToUpper() + ".[" + ((UserCslaCachedItem)_UserCslaCacheItems[i]).UserName + "]");
                    _UserCslaCacheItems.Remove(_UserCslaCacheItems[i]);
                    i--;
                }
            }
            // Plain tracking rows are matched by Name exactly as it was passed to Add.
            for (int i = 0; i < _NonCslaCacheItems.Count; i++)
            {
                if (((NonCslaCachedItem)_NonCslaCacheItems[i]).Name == key)
                {
                    _NonCslaCacheItems.Remove(_NonCslaCacheItems[i]);
                }
            }
            for (int i = 0; i < _CriteriaCslaCacheItems.Count; i++)
            {
                if (((CriteriaCslaCachedItem)_CriteriaCslaCacheItems[i]).Key == key)
                {
                    _CriteriaCslaCacheItems.Remove(_CriteriaCslaCacheItems[i]);
                }
            }
        }

        #endregion

        #region Enable/Disable/Clear

        /// <summary>
        /// Persists the switch as the text True in the caching system parameter, then calls Clear.
        /// Clear also resets the cached Enabled value, so the next read picks up the saved setting.
        /// </summary>
        public static void Enable()
        {
            SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_SYSTEMPARAMETERID);
            systemParameter.Value = "True";
            systemParameter = systemParameter.Save();
            Clear();
        }

        /// <summary>
        /// Same sequence as Enable with the text False; entries already cached are flushed by
        /// Clear.
        /// </summary>
        public static void Disable()
        {
            SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_SYSTEMPARAMETERID);
            systemParameter.Value = "False";
            systemParameter = systemParameter.Save();
            Clear();
        }

        /// <summary>
        /// Flushes the cache before dropping the manager reference, then resets the control rows,
        /// the three tracking lists and Enabled so each is rebuilt on next access. The clear date
        /// is saved as a system parameter and also kept in memory, so LastClearDate needs no fetch
        /// afterwards.
        /// </summary>
        public static void Clear()
        {
            CacheManager.Flush();
            _CacheManager = null;
            _SystemCacheControlReadOnlyCollection = null;

            _NonCslaCacheItems = new System.Collections.ArrayList();
            _UserCslaCacheItems = new System.Collections.ArrayList();
            _CriteriaCslaCacheItems = new System.Collections.ArrayList();

            _Enabled = null;

            //Last Clear Date
            SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_LASTCLEARDATE_SYSTEMPARAMETERID);
            // Formatted as a two-digit day, an abbreviated month name and a four-digit year, with
            // month names from the current culture.
            systemParameter.Value = DateTime.Now.ToString("dd-MMM-yyyy");
            systemParameter = systemParameter.Save();
            _LastClearDate = systemParameter.Value;
        }

        #endregion

        #region Load

        /// <summary>
        /// Load and Caches ReadOnlyCollections
        /// NOTE - ReadOnlyCollections must implement STATIC GETLIST()
        /// </summary>
        public static void Load()
        {
            string readOnlyCollection = string.Empty;
            string readOnlyCollectionAssembly = string.Empty;
            string staticMethod = "GETLIST";

            // When caching is disabled nothing is loaded, but the last load date below is still
            // written.
            if (Enabled)
            {
                for (int i = 0; i < SystemCacheControlReadOnlyCollection.Count; i++)
                {
                    if (SystemCacheControlReadOnlyCollection[i].ActiveIndicator)
                    {
                        readOnlyCollection = SystemCacheControlReadOnlyCollection[i].CSLABusinessObjectName;
                        // The assembly name is everything before the last dot of the type name, so
                        // a row naming App.Lists.CountryList loads assembly App.Lists. The
                        // assembly must therefore carry the type's namespace as its name, or
                        // Assembly.Load throws and ends the loop. A name with no dot makes
                        // LastIndexOf return -1, and Substring throws.
                        readOnlyCollectionAssembly = readOnlyCollection.Substring(0, readOnlyCollection.LastIndexOf('.'));
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(readOnlyCollectionAssembly);
                        // The lookup ignores case and returns null instead of throwing, so an
                        // unknown type is skipped.
                        Type objType = assembly.GetType(readOnlyCollection, false, true);
                        if (objType != null)
                        {
                            foreach (System.Reflection.MethodInfo methodInfo in objType.GetMethods())
                            {
                                // Every public method named GetList in any casing with no
                                // parameters is invoked with a null target, which succeeds only
                                // for a static method. The result is discarded, so any caching has
                                // to happen inside GetList itself.
                                if (methodInfo.Name.ToUpper().Equals(staticMethod) && methodInfo.GetParameters().GetLength(0) == 0)
                                {
                                    methodInfo.Invoke(null, null);
                                }
                            }
                        }
                    }
                }
            }

            //Last Load Date
            SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_LASTLOADDATE_SYSTEMPARAMETERID);
            systemParameter.Value = DateTime.Now.ToString("dd-MMM-yyyy");
            systemParameter = systemParameter.Save();
            // Kept in memory so LastLoadDate returns it without another fetch.
            _LastLoadDate = systemParameter.Value;
        }

        #endregion

        #region Properties and functions

        /// <summary>
        /// Number of entries in the cache manager, per-user entries included, rather than the
        /// number of tracking rows.
        /// </summary>
        public static int Count
        {
            get
            {
                return CacheManager.Count;
            }
        }

        /// <summary>
        /// Resets the calculated values on each control row before merging in the current tracking
        /// lists. It then returns the shared instance itself, so anything a caller changes on it is
        /// seen by this class too.
        /// </summary>
        public static SystemCacheControlReadOnlyCollection GetCollection()
        {
            for (int i = 0; i < SystemCacheControlReadOnlyCollection.Count; i++)
            {
                SystemCacheControlReadOnlyCollection[i].ResetCalcProperties();
            }
            SystemCacheControlReadOnlyCollection.AddNonCslaCachedItems(NonCslaCachedItems);
            SystemCacheControlReadOnlyCollection.AddUserCslaCachedItems(UserCslaCachedItems);
            SystemCacheControlReadOnlyCollection.AddCriteriaCslaCachedItems(CriteriaCslaCachedItems);
            return SystemCacheControlReadOnlyCollection;
        }

        /// <summary>
        /// Read once from the caching system parameter and held until Clear. Any value other than
        /// true, in any casing, counts as disabled.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                if (_Enabled == null)
                {
                    SystemParameterReadOnly systemParameterReadOnly = SystemParameterReadOnly.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_SYSTEMPARAMETERID);
                    _Enabled = (systemParameterReadOnly.Value.ToUpper() == "TRUE");
                }
                return (bool)_Enabled;
            }
        }
        private static bool? _Enabled = null;

        /// <summary>
        /// An empty string marks the value as not yet loaded, so a stored value that is itself
        /// empty is fetched again on every read.
        /// </summary>
        public static string LastClearDate
        {
            get
            {
                if (_LastClearDate == string.Empty)
                {
                    SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_LASTCLEARDATE_SYSTEMPARAMETERID);
                    _LastClearDate = systemParameter.Value;
                }
                return _LastClearDate;
            }
        }
        private static string _LastClearDate = string.Empty;

        public static string LastLoadDate
        {
            get
            {
                if (_LastLoadDate == string.Empty)
                {
                    SystemParameter systemParameter = SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_CACHING_LASTLOADDATE_SYSTEMPARAMETERID);
                    _LastLoadDate = systemParameter.Value;
                }
                return _LastLoadDate;
            }
        }
        private static string _LastLoadDate = string.Empty;

        /// <summary>
        /// The cache-control and system-parameter types are never reported as cacheable, whatever
        /// the rows say. Any other key must equal a row's business object name exactly, and that
        /// row must be active. The excluded names are compared upper-cased, while the row names are
        /// compared as stored.
        /// </summary>
        public static bool IsCacheable(string cacheKey)
        {
            if (cacheKey == typeof(SystemCacheControlReadOnlyCollection).ToString().ToUpper()) { return false; }
            if (cacheKey == typeof(SystemCacheControlReadOnly).ToString().ToUpper()) { return false; }
            if (cacheKey == typeof(SystemCacheControls).ToString().ToUpper()) { return false; }
            if (cacheKey == typeof(SystemCacheControl).ToString().ToUpper()) { return false; }
            if (cacheKey == typeof(SystemParameterReadOnly).ToString().ToUpper()) { return false; }
            if (cacheKey == typeof(SystemParameter).ToString().ToUpper()) { return false; }
            
            for (int i = 0; i < SystemCacheControlReadOnlyCollection.Count; i++)
            {
                if (SystemCacheControlReadOnlyCollection[i].CSLABusinessObjectName == cacheKey && SystemCacheControlReadOnlyCollection[i].ActiveIndicator)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the user-cache flag is checked here, not the active flag. The name match is the
        /// same exact comparison that IsCacheable uses.
        /// </summary>
        public static bool IsUserCacheable(string cacheKey)
        {
            for (int i = 0; i < SystemCacheControlReadOnlyCollection.Count; i++)
            {
                if (SystemCacheControlReadOnlyCollection[i].CSLABusinessObjectName == cacheKey && SystemCacheControlReadOnlyCollection[i].UserCacheIndicator)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Other

        /// <summary>
        /// Tracking rows for entries stored with Add(key, item). Clear replaces this list with a
        /// new one, so a reference taken earlier from NonCslaCachedItems keeps the old rows.
        /// </summary>
        private static System.Collections.ArrayList _NonCslaCacheItems = new System.Collections.ArrayList();
        /// <summary>
        /// Temp Collection before Whole CachedItem Collection is Created
        /// </summary>
        internal static System.Collections.ArrayList NonCslaCachedItems
        {
            get
            {
                return _NonCslaCacheItems;
            }
        }

        /// <summary>
        /// Tracking rows for per-user entries; Remove uses them to find every user suffix stored
        /// under a key.
        /// </summary>
        private static System.Collections.ArrayList _UserCslaCacheItems = new System.Collections.ArrayList();
        /// <summary>
        /// Temp Collection before Whole CachedItem Collection is Created
        /// </summary>
        internal static System.Collections.ArrayList UserCslaCachedItems
        {
            get
            {
                return _UserCslaCacheItems;
            }
        }

        /// <summary>
        /// Tracking rows for criteria entries; GetCollection hands all three lists to the control
        /// rows.
        /// </summary>
        private static System.Collections.ArrayList _CriteriaCslaCacheItems = new System.Collections.ArrayList();
        /// <summary>
        /// Temp Collection before Whole CachedItem Collection is Created
        /// </summary>
        internal static System.Collections.ArrayList CriteriaCslaCachedItems
        {
            get
            {
                return _CriteriaCslaCacheItems;
            }
        }

        #endregion

    }

    #region NonCslaCachedItem

    /// <summary>
    /// Summary description for CachedItem.
    /// </summary>
    public class NonCslaCachedItem
    {

        #region Public Functions and Properties

        internal NonCslaCachedItem()
        {
        }

        /// <summary>
        /// Name holds the key exactly as passed to Add, before upper-casing, and the count is the
        /// list length or 1.
        /// </summary>
        internal NonCslaCachedItem(string name, int numberOfRecords)
        {
            _Name = name;
            _NumberOfRecords = numberOfRecords;
        }

        internal string Name
        {
            get
            {
                return _Name;
            }
        }

        internal int NumberOfRecords
        {
            get
            {
                return _NumberOfRecords;
            }
        }

        #endregion

        #region Data Elements

        private int _NumberOfRecords;
        private string _Name = string.Empty;

        #endregion

    }

    #endregion

    #region UserCslaCachedItem

    /// <summary>
    /// Summary description for CachedItem.
    /// </summary>
    public class UserCslaCachedItem
    {

        #region Public Functions and Properties

        internal UserCslaCachedItem()
        {
        }

        /// <summary>
        /// Key and user name are kept as passed, which lets Remove rebuild the per-user cache key.
        /// </summary>
        internal UserCslaCachedItem(string key, string userName, int numberOfRecords)
        {
            _Key = key;
            _UserName = userName;
            _NumberOfRecords = numberOfRecords;
        }

        internal string Key
        {
            get
            {
                return _Key;
            }
        }

        internal string UserName
        {
            get
            {
                return _UserName;
            }
        }

        internal int NumberOfRecords
        {
            get
            {
                return _NumberOfRecords;
            }
        }

        #endregion

        #region Data Elements

        private int _NumberOfRecords;
        private string _Key = string.Empty;
        private string _UserName = string.Empty;

        #endregion

    }

    #endregion

    #region CriteriaCslaCachedItem

    /// <summary>
    /// Summary description for CachedItem.
    /// </summary>
    public class CriteriaCslaCachedItem
    {

        #region Public Functions and Properties

        internal CriteriaCslaCachedItem()
        {
        }

        /// <summary>
        /// The name parameter receives the cacheKey argument from CSLACache.Add, not the entry key.
        /// </summary>
        internal CriteriaCslaCachedItem(string key, string name, string criteriaKey, int numberOfRecords)
        {
            _Key = key;
            _Name = name;
            _CriteriaKey = criteriaKey;
            _NumberOfRecords = numberOfRecords;
        }

        internal string Key
        {
            get
            {
                return _Key;
            }
        }

        internal string Name
        {
            get
            {
                return _Name;
            }
        }

        internal string CriteriaKey
        {
            get
            {
                return _CriteriaKey;
            }
        }

        internal int NumberOfRecords
        {
            get
            {
                return _NumberOfRecords;
            }
        }

        #endregion

        #region Data Elements

        private int _NumberOfRecords;
        private string _Key = string.Empty;
        private string _Name = string.Empty;
        private string _CriteriaKey = string.Empty;

        #endregion

    }

    #endregion

}

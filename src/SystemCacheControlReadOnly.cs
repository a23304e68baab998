/*
 * Describes one row of a cache-control grid. The row is either a setting read from the system
 * database, or an entry built in memory from a non-CSLA cached item, a per-user cached item or a
 * per-criteria cached item. GetObject sends a Criteria through the data portal to
 * DataPortal_Fetch. DataPortal_Fetch picks the Oracle package procedure or the SQL Server
 * procedure and hands the reader to the matching PopulateProperties overload. IsCached and
 * NumberofRecordsCached are looked up in CSLACache on first read and kept in nullable fields. The
 * in-memory constructors preset IsCached to true, so those rows skip the Contains lookup.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Csla;
using Csla.Data;
using Csla.Security;
using Csla.Validation;
using System.Security.Principal;


namespace Csla
{
    /// <summary>
    /// This class is a simple object used to CSLA cache controlling purposes. 
    /// It stores both readonly field settings and context sensitive fields per user session displayed in a grid from ReadOnlyCollection
    /// </summary>
    [Serializable()] 
    public class SystemCacheControlReadOnly : ReadOnlyBase<SystemCacheControlReadOnly>
    {
        #region Attributes
        
        /// <summary>
        /// Key of the setting. It is uppercased for every CSLACache lookup and is also the row's id
        /// and ToString text. It stays empty on rows built from user or criteria items.
        /// </summary>
        private string _CSLABusinessObjectName = string.Empty;
        private string _DisplayName = string.Empty;
        /// <summary>
        /// Comes from the database on fetched rows and is forced to true on rows built from user or
        /// criteria items.
        /// </summary>
        private bool _UserCacheIndicator;
        /// <summary>
        /// The collection treats a non-empty value as marking a row built from a user item and
        /// removes such rows before adding a fresh set.
        /// </summary>
        private string _UserName = string.Empty;
        /// <summary>
        /// The collection treats a non-empty value as marking a row built from a criteria item and
        /// removes such rows before adding a fresh set.
        /// </summary>
        private string _CriteriaKey = string.Empty;
        private bool _ActiveIndicator;
        private string _Description = string.Empty;
        /// <summary>
        /// Null means the cache has not been asked yet. The first read of IsCached fills it and
        /// ResetCalcProperties clears it again.
        /// </summary>
        private Nullable<bool> _IsCached = null;
        private Nullable<Int32> _NumberofRecordsCached = null;
        private bool _IsCslaBusinessObject;
        /// <summary>
        /// Filled only by the SQL Server read path; the Oracle overload leaves it unset.
        /// </summary>
        private byte[] _RowVersion;
        
        #endregion

        #region Private Constructor

        /// <summary>
        /// Parameterless constructor for the data portal, which creates the instance before calling
        /// DataPortal_Fetch.
        /// </summary>
        private SystemCacheControlReadOnly()
        { }
        /// <summary>
        /// Used by the collection's SQL Server path, one call per result row.
        /// </summary>
        internal SystemCacheControlReadOnly (SafeDataReader dr)
		{
			PopulateProperties(dr);
		}
        /// <summary>
        /// Used by the collection's Oracle path; the reader must already be positioned on a row.
        /// </summary>
        internal SystemCacheControlReadOnly(System.Data.Common.DbDataReader dr)
        {
            PopulateProperties(dr);
        }
        /// <summary>
        /// Fixed labels mark this as a non-CSLA entry. Setting IsCslaBusinessObject to false is how
        /// AddNonCslaCachedItems finds and removes these rows on the next merge.
        /// </summary>
        internal SystemCacheControlReadOnly(NonCslaCachedItem nonCslaCachedItem)
        {
            _CSLABusinessObjectName = "Not a CSLA Business Object";
            _DisplayName = nonCslaCachedItem.Name;
            _UserCacheIndicator = false;
            _ActiveIndicator = true;
            _Description = "Non CSLA cached item";
            _IsCached = true;
            _NumberofRecordsCached = nonCslaCachedItem.NumberOfRecords;
            _IsCslaBusinessObject = false;
        }
        /// <summary>
        /// The display name and comment come from the collection, taken from the fetched setting
        /// whose name matches the item's key. The business object name stays empty.
        /// </summary>
        internal SystemCacheControlReadOnly(UserCslaCachedItem userCslaCachedItem, string displayName, string comment)
        {
            _CSLABusinessObjectName = string.Empty;
            _DisplayName = displayName;
            _UserCacheIndicator = true;
            _UserName = userCslaCachedItem.UserName;
            _ActiveIndicator = true;
            _Description = comment;
            _IsCached = true;
            _NumberofRecordsCached = userCslaCachedItem.NumberOfRecords;
            _IsCslaBusinessObject = true;
        }
        /// <summary>
        /// UserName is explicitly empty so that AddUserCslaCachedItems does not remove this row.
        /// The non-empty CriteriaKey is what AddCriteriaCslaCachedItems removes on.
        /// </summary>
        internal SystemCacheControlReadOnly(CriteriaCslaCachedItem criteriaCslaCachedItem, string displayName, string comment)
        {
            _CSLABusinessObjectName = string.Empty;
            _DisplayName = displayName;
            _UserCacheIndicator = true;
            _UserName = string.Empty;
            _CriteriaKey = criteriaCslaCachedItem.CriteriaKey;
            _ActiveIndicator = true;
            _Description = comment;
            _IsCached = true;
            _NumberofRecordsCached = criteriaCslaCachedItem.NumberOfRecords;
            _IsCslaBusinessObject = true;
        }
        #endregion

        #region Properties


        public string CSLABusinessObjectName
        {
            get { return _CSLABusinessObjectName; }
        }
        public string DisplayName
        {
            get { return _DisplayName; }
        }
        public bool UserCacheIndicator
        {
            get { return _UserCacheIndicator; }
        }
        internal string UserName
        {
            get { return _UserName; }
        }

        internal string CriteriaKey
        {
            get { return _CriteriaKey; }
        }
        public bool ActiveIndicator
        {
            get { return _ActiveIndicator; }
        }

        public string Description
        {
            get { return _Description; }
        }

        public bool IsCached
        {
            get
            {
                // Looked up once. Later reads return the stored answer until ResetCalcProperties
                // sets the field back to null.
                if (_IsCached == null)
                {
                    _IsCached = CSLACache.CacheManager.Contains(this._CSLABusinessObjectName.ToUpper());
                }
                return (bool)_IsCached;
            }
        }

        public int NumberofRecordsCached
        {
            get 
            {
                if (_NumberofRecordsCached == null)
                {
                    // The count is only filled when the entry is cached and its value can be cast
                    // to IBindingList. Otherwise the field stays null and the count reads 0.
                    if (IsCached)
                    {
                        // Uses the same uppercased key as the Contains check, so a name such as
                        // "Customer" is looked up as "CUSTOMER" in both places.
                        object cachedObject = CSLACache.Get(this._CSLABusinessObjectName.ToUpper());

                        // exception handling is required as we are going to display a CSLA object from an Assembly which might be
                        // out of data, hence we might run into Deserialization exceptions
                        // since it is something minor we do not want to prevent the user from seeing other objects

                        try
                        {
                            _NumberofRecordsCached = ((IBindingList)cachedObject).Count;
                        }
                        catch
                        { }
                    }
                }
                return _NumberofRecordsCached ?? 0; 
            }
        }

        [Browsable(false)]
        public bool IsCslaBusinessObject
        {
            get { return _IsCslaBusinessObject; }
        }

        [Browsable(false)]
        public byte[] RowVersion
        {
            get { return _RowVersion; }
        }
        #endregion

        #region Default Method Overrides
        /// <summary>
        /// The id is the business object name, so every row built from a user or criteria item
        /// returns the same empty id.
        /// </summary>
        public override object GetIdValue()
        {
            return _CSLABusinessObjectName;
        }
        public override string ToString()
        {
            return this._CSLABusinessObjectName;
        }
        #endregion

        #region Authorization Rules

        protected override void AddAuthorizationRules()
        {
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Always returns true, so the guard in GetObject never throws.
        /// </summary>
        public static bool CanGetObject()
        {
            return true;
        }

        /// <summary>
        /// Uses the business object name to retrieve a single SystemCacheControlReadOnly.
        /// </summary>
        /// <param name="cSLABusinessObjectName">Name of the business object to find.</param>
        public static SystemCacheControlReadOnly GetObject(string cSLABusinessObjectName)
        {
            if (!CanGetObject())
                throw new System.Security.SecurityException("User not authorized to view a SystemCacheControl");

            // The Criteria carries the name through the data portal to DataPortal_Fetch.
            return DataPortal.Fetch<SystemCacheControlReadOnly>(new Criteria(cSLABusinessObjectName));
        }
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Both branches pass the current principal's name, or the operating-system account name
        /// when no CSLA principal is set. Only the Oracle branch also passes the application code.
        /// Only the first row of the result is read.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            Database database = DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
            if (GlobalConfigurationSettings.IsOracle)
            {
                DbCommand command = database.GetStoredProcCommand("pk_adf.pSystemCacheControlRead");
                database.AddInParameter(command, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
                database.AddInParameter(command, "p_CSLABusinessObjectName", DbType.String, criteria.CSLABusinessObjectName);
                if (ApplicationContext.User == null)
                    database.AddInParameter(command, "p_UserName", DbType.String, System.Environment.UserName);
                else
                    database.AddInParameter(command, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);
                // The Oracle reader is read by column position, through the DbDataReader overload
                // of PopulateProperties.
                using (System.Data.Common.DbDataReader dataReader = (System.Data.Common.DbDataReader)database.ExecuteReader(command))
                {
                    dataReader.Read();
                    this.PopulateProperties(dataReader);
                }
            }
            else
            {
                DbCommand command = database.GetStoredProcCommand("pSystemCacheControlRead");
                database.AddInParameter(command, "@CSLABusinessObjectName", DbType.String, criteria.CSLABusinessObjectName);
                if (ApplicationContext.User == null)
                    database.AddInParameter(command, "@UserName", DbType.String, System.Environment.UserName);
                else
                    database.AddInParameter(command, "@UserName", DbType.String, ApplicationContext.User.Identity.Name);

                // SafeDataReader lets the named Get calls return default values for database
                // nulls.
                using (SafeDataReader dataReader = new SafeDataReader(database.ExecuteReader(command)))
                {
                    dataReader.Read();
                    this.PopulateProperties(dataReader);
				}
			}
		}

        /// <summary>
        /// Reads the SQL Server result by column name. IsCslaBusinessObject is set to true so that
        /// AddNonCslaCachedItems keeps fetched rows.
        /// </summary>
        private void PopulateProperties(SafeDataReader dr)
		{
			_CSLABusinessObjectName = dr.GetString("CSLABusinessObjectName");
			_DisplayName = dr.GetString("DisplayName");
			_UserCacheIndicator = dr.GetBoolean("UserCacheIndicator");
			_ActiveIndicator = dr.GetBoolean("ActiveIndicator");
			_Description = dr.GetString("Description");
			_IsCslaBusinessObject = true;
			_RowVersion = (byte[])dr.GetValue("RowVersion");
		}

        /// <summary>
        /// The ordinals of these members are the column positions of the Oracle result, so the
        /// order here and the procedure's column order must stay in step.
        /// </summary>
        enum eSystemCacheControlReadOnly { CSLABusinessObjectName, DisplayName, UserCacheIndicator, ActiveIndicator, Description , RowVersion }
        /// <summary>
        /// Oracle returns the two flags as text. Only "1" gives true, so "0", "Y" or an empty
        /// string all give false. RowVersion is left unset on this path.
        /// </summary>
        private void PopulateProperties(System.Data.Common.DbDataReader dr)
        {
            this._CSLABusinessObjectName = dr.GetString((int)eSystemCacheControlReadOnly.CSLABusinessObjectName);
            this._DisplayName = dr.GetString((int)eSystemCacheControlReadOnly.DisplayName);
            this._UserCacheIndicator = dr.GetString((int)eSystemCacheControlReadOnly.UserCacheIndicator) == "1";
            this._ActiveIndicator = dr.GetString((int)eSystemCacheControlReadOnly.ActiveIndicator) == "1";
            this._Description = dr.GetString((int)eSystemCacheControlReadOnly.Description);
            this._IsCslaBusinessObject = true;
        }

        /// <summary>
        /// After this call the next IsCached read queries the cache again. The count is set to 0,
        /// which is not null, so NumberofRecordsCached returns 0 without a lookup until the field
        /// is set again.
        /// </summary>
        internal void ResetCalcProperties()
        {
            _IsCached = null;
            _NumberofRecordsCached = 0;
        }

        #endregion

        #region Nested Criteria Class
        
        /// <summary>
        /// Serializable so that it can cross the data portal.
        /// </summary>
        [Serializable()] 
        private class Criteria
		{
			private string _CSLABusinessObjectName;
            public string CSLABusinessObjectName { get { return _CSLABusinessObjectName; } }

            public Criteria(string cSLABusinessObjectName)
			{
                _CSLABusinessObjectName = cSLABusinessObjectName;
			}
        }
        #endregion
    }
}

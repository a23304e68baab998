/*
 * Represents one editable cache-control row: the business object name that identifies it, a
 * display name, the user-cache and active flags, a description and a row version. Factory methods
 * check the Can methods and go through the data portal, which calls the DataPortal_ methods; a
 * parent SystemCacheControls list calls Insert, Update and DeleteSelf directly instead. Each
 * database call runs a stored procedure in one of two forms chosen by IsOracle. One form passes
 * the application code and sends flags as 0 or 1; the other passes booleans and carries the row
 * version. The acting user name goes with every call.
 */
using System;

namespace Csla
{
    /// <summary>
    /// Summary description for SystemCacheControl.
    /// </summary>
    [Serializable()]
    public class SystemCacheControl : BusinessBase<SystemCacheControl>
    {

        #region Business Methods

        /// <summary>
        /// Column positions of the <see cref="SystemCacheControl"/> data.
        /// </summary>
        private enum eSystemCacheControl
        {
            /// <summary>
            /// The SafeDataReader path reads columns by these names through nameof, while the
            /// DbDataReader path casts them to ordinals 0 to 5. Member order must therefore match
            /// the column order of the result set.
            /// </summary>
            CSLABusinessObjectName,
            DisplayName,
            UserCacheIndicator,
            ActiveIndicator,
            Description,
            RowVersion
        }

        #region Data

        /// <summary>
        /// A new object's name is empty and so differs from any non-empty delete criteria, which
        /// makes DataPortal_Delete fetch the row first.
        /// </summary>
        private string _CSLABusinessObjectName = string.Empty;
        private string _DisplayName = string.Empty;
        private bool _UserCacheIndicator;
        private bool _ActiveIndicator;
        private string _Description = string.Empty;
        /// <summary>
        /// Null until a fetch through SafeDataReader, an insert or an update supplies it.
        /// </summary>
        private byte[] _RowVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the data portal or the two reader constructors.
        /// </summary>
        private SystemCacheControl()
        { /* require use of factory methods */ }

        /// <summary>
        /// For a reader already positioned on a row. The SafeDataReader overload fills every field,
        /// row version included, and marks the object old.
        /// </summary>
        internal SystemCacheControl(Data.SafeDataReader dr)
        {
            PopulateProperties(dr);
        }

        /// <summary>
        /// The DbDataReader overload fills only the five columns read by position. The row version
        /// stays null and the object is not marked old.
        /// </summary>
        internal SystemCacheControl(System.Data.Common.DbDataReader dr)
        {
            PopulateProperties(dr);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the SystemCacheControl's business object Name. 
        /// </summary>
        /// <value>The business object Name.</value>
        public string CSLABusinessObjectName
        {
            // NoInlining keeps each accessor as its own stack frame. This matters because the
            // framework's parameterless PropertyHasChanged looks up the calling property on the
            // stack to learn which property changed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _CSLABusinessObjectName;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Only a real change calls PropertyHasChanged, so assigning the same value leaves
                // the object clean. The other setters follow the same pattern.
                if (value != _CSLABusinessObjectName)
                {
                    _CSLABusinessObjectName = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets the SystemCacheControl's DisplayName. 
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _DisplayName;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets the SystemCacheControl's UserCacheable Indicator. 
        /// </summary>
        public bool UserCacheIndicator
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _UserCacheIndicator;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (value != _UserCacheIndicator)
                {
                    _UserCacheIndicator = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets the SystemCacheControl's Active Indicator. 
        /// </summary>
        public bool ActiveIndicator
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _ActiveIndicator;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (value != _ActiveIndicator)
                {
                    _ActiveIndicator = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets the SystemCacheControl's Description. 
        /// </summary>
        /// <value>The business object description.</value>
        public string Description
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _Description;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets the SystemCacheControl's Row Version. 
        /// </summary>
        /// <value>The business object Row Version.</value>
        [System.ComponentModel.Browsable(false)]
        public byte[] RowVersion
        {
            // Read-only here; it changes only through a fetch, insert or update. Browsable(false)
            // keeps it out of designer property grids.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _RowVersion;
            }
        }

        #endregion

        /// <summary>
        /// The business object name is the identity the framework uses to compare instances, so two
        /// objects with the same name count as equal.
        /// </summary>
        public override object GetIdValue()
        {
            return _CSLABusinessObjectName;
        }

        /// <summary>
        /// Returns the same name that identifies the object.
        /// </summary>
        public override string ToString()
        {
            return _CSLABusinessObjectName;
        }

        #endregion

        #region Validation Rules

        /// <summary>
        /// Add business validation rules.
        /// </summary>
        protected override void AddBusinessRules()
        {
        }

        #endregion

        #region Authorization Rules

        protected override void AddAuthorizationRules()
        {
        }

        /// <summary>
        /// Each Can method returns true, so the security checks in the factories and in Save never
        /// throw.
        /// </summary>
        public static bool CanAddObject()
        {
            return true;
        }

        public static bool CanGetObject()
        {
            return true;
        }

        public static bool CanDeleteObject()
        {
            return true;
        }

        public static bool CanEditObject()
        {
            return true;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="SystemCacheControl"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="SystemCacheControl"/> object.</returns>
        public static SystemCacheControl NewObject()
        {
            if (!CanAddObject())
            {
                throw new System.Security.SecurityException("User not authorized to add a SystemCacheControl");
            }
            // DataPortal.Create runs DataPortal_Create, which is marked RunLocal and so stays in
            // the calling process.
            return DataPortal.Create<SystemCacheControl>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="SystemCacheControl"/> object, based on given parameters.
        /// </summary>
        /// <param name="cSLABusinessObjectName">The CSLABusinessObjectName parameter of the SystemCacheControl to fetch.</param>
        /// <returns>A reference to the SystemCacheControl object.</returns>
        public static SystemCacheControl GetObject(string cSLABusinessObjectName)
        {
            if (!CanGetObject())
            {
                throw new System.Security.SecurityException("User not authorized to view a SystemCacheControl");
            }
            // The name travels inside a Criteria object, and the portal matches that criteria type
            // to the private DataPortal_Fetch(Criteria).
            return DataPortal.Fetch<SystemCacheControl>(new Criteria(cSLABusinessObjectName));
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="SystemCacheControl"/> object, based on given parameters.
        /// </summary>
        /// <param name="cSLABusinessObjectName">The CSLABusinessObjectName of the SystemCacheControl to delete.</param>
        public static void DeleteObject(string cSLABusinessObjectName)
        {
            if (!CanDeleteObject())
            {
                throw new System.Security.SecurityException("User not authorized to remove a SystemCacheControl");
            }
            // The portal calls DataPortal_Delete on a fresh instance. For any non-empty name, that
            // instance's empty name differs from the criteria, so the row is fetched before the
            // delete.
            DataPortal.Delete(new Criteria(cSLABusinessObjectName));
        }

        /// <summary>
        /// Factory method. Saves a <see cref="SystemCacheControl"/> object, based on given parameters.
        /// </summary>
        /// <returns>The saved <see cref="SystemCacheControl"/> object.</returns>
        public override SystemCacheControl Save()
        {
            // Deleted objects are checked against delete rights and new ones against add rights.
            // The edit check then applies to every save, deletes and inserts included.
            if (IsDeleted && !CanDeleteObject())
            {
                throw new System.Security.SecurityException("User not authorized to remove a SystemCacheControl");
            }
            else if (IsNew && !CanAddObject())
            {
                throw new System.Security.SecurityException("User not authorized to add a SystemCacheControl");
            }
            if (!CanEditObject())
            {
                throw new System.Security.SecurityException("User not authorized to update a SystemCacheControl");
            }
            // base.Save sends the object through the portal, which chooses insert, update or
            // delete from its IsNew and IsDeleted state.
            return base.Save();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads default values for the <see cref="SystemCacheControl"/> object properties, processing business rules.
        /// </summary>
        /// <remarks>Used for Object Initialisation</remarks>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // AddBusinessRules registers no rules, so this leaves a new object valid with its
            // default field values.
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Loads a <see cref="SystemCacheControl"/> object, based on the given parameters.
        /// </summary>
        /// <param name="criteria">The CSLABusinessObjectName parameter of the SystemCacheControl to fetch.</param>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // The connection comes from the configured system database; the branch below picks
            // which stored procedure form to run.
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
            if (GlobalConfigurationSettings.IsOracle)
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pk_adf.pSystemCacheControlRead");
                database.AddInParameter(dbCommand, "p_ApplicationCode", System.Data.DbType.String, GlobalConfigurationSettings.ApplicationCode);
                database.AddInParameter(dbCommand, "p_CSLABusinessObjectName", System.Data.DbType.String, criteria.CSLABusinessObjectName);
                // Without an application principal, the operating-system account name is sent
                // instead. Every data method below makes the same choice.
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                // This form's reader is used as returned and goes to the positional DbDataReader
                // overload.
                using (System.Data.Common.DbDataReader dataReader = (System.Data.Common.DbDataReader)database.ExecuteReader(dbCommand))
                {
                    // Only the first row returned is used.
                    dataReader.Read();
                    PopulateProperties(dataReader);
                }
            }
            else
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pSystemCacheControlRead");
                database.AddInParameter(dbCommand, "@CSLABusinessObjectName", System.Data.DbType.String, criteria.CSLABusinessObjectName);
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                // SafeDataReader turns database nulls into default values. Its overload reads
                // columns by name and marks the object old.
                using (Csla.Data.SafeDataReader dataReader = new Csla.Data.SafeDataReader(database.ExecuteReader(dbCommand)))
                {
                    dataReader.Read();
                    PopulateProperties(dataReader);
                }
            }
        }

        /// <summary>
        /// Inserts a new <see cref="SystemCacheControl"/> object in the database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
            if (GlobalConfigurationSettings.IsOracle)
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pk_adf.pSystemCacheControlInsert");
                database.AddInParameter(dbCommand, "p_ApplicationCode", System.Data.DbType.String, GlobalConfigurationSettings.ApplicationCode);
                database.AddInParameter(dbCommand, "p_CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                database.AddInParameter(dbCommand, "p_DisplayName", System.Data.DbType.String, _DisplayName);
                // Flags go through Convert.ToInt32 as 0 or 1 with a fixed-length string type. This
                // matches the text 1 that the positional PopulateProperties compares against when
                // reading.
                database.AddInParameter(dbCommand, "p_UserCacheIndicator", System.Data.DbType.StringFixedLength, Convert.ToInt32(_UserCacheIndicator));
                database.AddInParameter(dbCommand, "p_ActiveIndicator", System.Data.DbType.StringFixedLength, Convert.ToInt32(_ActiveIndicator));
                database.AddInParameter(dbCommand, "p_Description", System.Data.DbType.String, _Description);
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                database.ExecuteNonQuery(dbCommand);
                // Closes the connection explicitly if it is still open after the call.
                if (dbCommand.Connection.State != System.Data.ConnectionState.Closed) { dbCommand.Connection.Close(); }
            }
            else
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pSystemCacheControlInsert");
                database.AddInParameter(dbCommand, "@CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                database.AddInParameter(dbCommand, "@DisplayName", System.Data.DbType.String, _DisplayName);
                database.AddInParameter(dbCommand, "@UserCacheIndicator", System.Data.DbType.Boolean, _UserCacheIndicator);
                database.AddInParameter(dbCommand, "@ActiveIndicator", System.Data.DbType.Boolean, _ActiveIndicator);
                database.AddInParameter(dbCommand, "@Description", System.Data.DbType.String, _Description);
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                // The procedure returns the new row version in this 8-byte output parameter. The
                // value is kept so that later updates and deletes can pass it back.
                database.AddOutParameter(dbCommand, "@RowVersion", System.Data.DbType.Binary, 8);
                database.ExecuteNonQuery(dbCommand);
                _RowVersion = (byte[])database.GetParameterValue(dbCommand, "@RowVersion");
            }
        }

        /// <summary>
        /// Updates the <see cref="SystemCacheControl"/> object in the database.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // A clean object makes no database call at all, whichever form is in use.
            if (base.IsDirty)
            {
                Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
                if (GlobalConfigurationSettings.IsOracle)
                {
                    System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pk_adf.pSystemCacheControlUpdate");
                    database.AddInParameter(dbCommand, "p_ApplicationCode", System.Data.DbType.String, GlobalConfigurationSettings.ApplicationCode);
                    database.AddInParameter(dbCommand, "p_CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                    database.AddInParameter(dbCommand, "p_DisplayName", System.Data.DbType.String, _DisplayName);
                    database.AddInParameter(dbCommand, "p_UserCacheIndicator", System.Data.DbType.StringFixedLength, Convert.ToInt32(_UserCacheIndicator));
                    database.AddInParameter(dbCommand, "p_ActiveIndicator", System.Data.DbType.StringFixedLength, Convert.ToInt32(_ActiveIndicator));
                    database.AddInParameter(dbCommand, "p_Description", System.Data.DbType.String, _Description);
                    if (ApplicationContext.User == null)
                    {
                        database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, System.Environment.UserName);
                    }
                    else
                    {
                        database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                    }
                    database.ExecuteNonQuery(dbCommand);
                    if (dbCommand.Connection.State != System.Data.ConnectionState.Closed) { dbCommand.Connection.Close(); }
                }
                else
                {
                    System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pSystemCacheControlUpdate");
                    database.AddInParameter(dbCommand, "@CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                    database.AddInParameter(dbCommand, "@DisplayName", System.Data.DbType.String, _DisplayName);
                    database.AddInParameter(dbCommand, "@UserCacheIndicator", System.Data.DbType.Boolean, _UserCacheIndicator);
                    database.AddInParameter(dbCommand, "@ActiveIndicator", System.Data.DbType.Boolean, _ActiveIndicator);
                    database.AddInParameter(dbCommand, "@Description", System.Data.DbType.String, _Description);
                    if (ApplicationContext.User == null)
                    {
                        database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, System.Environment.UserName);
                    }
                    else
                    {
                        database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                    }
                    // Sent in and read back: the held version goes to the procedure, and the
                    // version the procedure returns replaces it. The parameter is declared
                    // non-nullable with size 8.
                    database.AddParameter(dbCommand, "@RowVersion", System.Data.DbType.Binary, 8, System.Data.ParameterDirection.InputOutput, false, 0, 0, string.Empty, System.Data.DataRowVersion.Default, _RowVersion);
                    database.ExecuteNonQuery(dbCommand);
                    // Assigned only after the procedure succeeds; if ExecuteNonQuery throws, the
                    // old version stays.
                    _RowVersion = (byte[])database.GetParameterValue(dbCommand, "@RowVersion");
                }
            }
        }

        /// <summary>
        /// Self Deletes the <see cref="SystemCacheControl"/> object from database.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            // Deletes by the object's own name, so DataPortal_Delete skips its fetch.
            DataPortal_Delete(new Criteria(_CSLABusinessObjectName));
        }

        /// <summary>
        /// Deletes the <see cref="SystemCacheControl"/> object from database.
        /// </summary>
        /// <param name="criteria">The delete criteria.</param>
        private void DataPortal_Delete(Criteria criteria)
        {
            // When the criteria name differs from this object's name, the row is fetched first so
            // that the name and row version passed below come from the database. DeleteObject with
            // a non-empty name on a fresh instance takes this path.
            if (criteria.CSLABusinessObjectName != _CSLABusinessObjectName)
            {
                DataPortal_Fetch(criteria);
            }
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
            if (GlobalConfigurationSettings.IsOracle)
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pk_adf.pSystemCacheControlDelete");
                database.AddInParameter(dbCommand, "p_ApplicationCode", System.Data.DbType.String, GlobalConfigurationSettings.ApplicationCode);
                database.AddInParameter(dbCommand, "p_CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "p_UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                database.ExecuteNonQuery(dbCommand);
                if (dbCommand.Connection.State != System.Data.ConnectionState.Closed) { dbCommand.Connection.Close(); }
            }
            else
            {
                System.Data.Common.DbCommand dbCommand = database.GetStoredProcCommand("pSystemCacheControlDelete");
                database.AddInParameter(dbCommand, "@CSLABusinessObjectName", System.Data.DbType.String, _CSLABusinessObjectName);
                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, System.Environment.UserName);
                }
                else
                {
                    database.AddInParameter(dbCommand, "@UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);
                }
                // The row version held by the object goes to the delete procedure; the other form
                // sends none.
                database.AddInParameter(dbCommand, "@RowVersion", System.Data.DbType.Binary, _RowVersion);
                database.ExecuteNonQuery(dbCommand);
            }
        }

        /// <summary>
        /// Called by the parent list for new children. A clean new child is skipped, and after the
        /// insert MarkOld makes the next save an update.
        /// </summary>
        internal void Insert(SystemCacheControls parent)
        {
            if (!IsDirty) return;
            DataPortal_Insert();
            MarkOld();
        }

        /// <summary>
        /// Calls DataPortal_Update, which skips clean objects itself, and then marks the child old.
        /// </summary>
        internal void Update(SystemCacheControls parent)
        {
            DataPortal_Update();
            MarkOld();
        }

        /// <summary>
        /// Clean children are skipped, and so are new ones because no row exists for them. After
        /// the delete, MarkNew flags the object as having no row, so saving it again would take the
        /// insert path.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty) return;
            if (this.IsNew) return;

            DataPortal_Delete(new Criteria(_CSLABusinessObjectName));
            MarkNew();
        }

        private void PopulateProperties(Data.SafeDataReader dr)
        {
            // Reads each column by the enum member's name, so the column names in the result set
            // must equal those member names.
            _CSLABusinessObjectName = dr.GetString(nameof(eSystemCacheControl.CSLABusinessObjectName));
            _DisplayName = dr.GetString(nameof(eSystemCacheControl.DisplayName));
            _UserCacheIndicator = dr.GetBoolean(nameof(eSystemCacheControl.UserCacheIndicator));
            _ActiveIndicator = dr.GetBoolean(nameof(eSystemCacheControl.ActiveIndicator));
            _Description = dr.GetString(nameof(eSystemCacheControl.Description));
            _RowVersion = (byte[])dr.GetValue(nameof(eSystemCacheControl.RowVersion));
            // A loaded row exists and is clean, so saving its list updates it rather than
            // inserting it again.
            MarkOld();
        }

        /// <summary>
        /// Reads by ordinal, so columns must arrive in enum order. A flag counts as set only when
        /// its column text is exactly 1, and the row version at position 5 is not read.
        /// </summary>
        private void PopulateProperties(System.Data.Common.DbDataReader dr)
        {
            _CSLABusinessObjectName = dr.GetString((int)eSystemCacheControl.CSLABusinessObjectName);
            _DisplayName = dr.GetString((int)eSystemCacheControl.DisplayName);
            _UserCacheIndicator = dr.GetString((int)eSystemCacheControl.UserCacheIndicator) == "1";
            _ActiveIndicator = dr.GetString((int)eSystemCacheControl.ActiveIndicator) == "1";
            _Description = dr.GetString((int)eSystemCacheControl.Description);
        }

        #region CriteriaFields

        /// <summary>
        /// Serializable so the criteria can cross the data portal along with the call.
        /// </summary>
        [Serializable()]
        private class Criteria
        {
            private string _CSLABusinessObjectName;
            public string CSLABusinessObjectName
            {
                get
                {
                    return _CSLABusinessObjectName;
                }
            }

            public Criteria(string cSLABusinessObjectName)
            {
                _CSLABusinessObjectName = cSLABusinessObjectName;
            }
        }

        #endregion

        #endregion

    }

}

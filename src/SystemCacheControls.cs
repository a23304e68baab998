/*
 * Holds an editable root list of cache control entries that is loaded and saved through the CSLA
 * DataPortal. GetList builds a Criteria, with or without a business object name, and
 * DataPortal.Fetch routes it to DataPortal_Fetch. That method picks a stored procedure by filter
 * type and database vendor, adds the current user name, and turns each result row into a
 * SystemCacheControl. The Oracle procedures sit in the pk_adf package, take p_ parameters and also
 * receive the application code; the others take @ parameters. Saving runs DataPortal_Update, which
 * deletes removed children first and then inserts or updates the rest.
 */
namespace Csla
{
	using System;
	using System.Data;
	using Microsoft.Practices.EnterpriseLibrary.Data;
	using System.Data.Common;
	using Csla.Data;

	/// <summary>
	/// List of cache control entries, as an editable root list. Saving it deletes, inserts and
	/// updates the children in one DataPortal_Update.
	/// </summary>
	[Serializable]
    public class SystemCacheControls : BusinessListBase<SystemCacheControls, SystemCacheControl>
	{
		#region Constructors and Methods
        //prevent direct creation
        private SystemCacheControls() { }
        
        /// <summary>
        /// All four permission checks return true, so the checks in GetList do not throw.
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

        /// <summary>
        /// Creates an empty list directly, without the DataPortal, so nothing is read from the
        /// database.
        /// </summary>
        public static SystemCacheControls NewCollection()
        {
            return new SystemCacheControls();
        }

        public static SystemCacheControls GetList()
        {
            if (!CanGetObject())
            {
                throw new System.Security.SecurityException("User not authorized to view SystemCacheControls");
            }

            // With NoFilter criteria, DataPortal_Fetch reads every entry the procedure returns for
            // this application and user.
            return DataPortal.Fetch<SystemCacheControls>(new Criteria());
        }

        public static SystemCacheControls GetList(String cSLABusinessObjectName)
        {
            if (!CanGetObject())
            {
                throw new System.Security.SecurityException("User not authorized to view SystemCacheControls");
            }

            // The name is stored unchanged in Criteria and sent as the business object name
            // parameter of the stored procedure.
            return DataPortal.Fetch<SystemCacheControls>(new Criteria(cSLABusinessObjectName));
        }
        
		#endregion
		
		#region Data Access

		/// <summary>
		/// The parameter type of DataPortal_Fetch ties the fetch to this class, and FilterType then
		/// chooses the query.
		/// </summary>
		[Serializable]
		private class Criteria
		{
			private FilterTypes _FilterType;
			public FilterTypes FilterType
			{
				get { return _FilterType; }
			}
			public enum FilterTypes
			{
				/// <summary>
				/// Neither constructor produces FilterBy_UNKNOWN_. The default branch in
				/// DataPortal_Fetch throws NotImplementedException for any such value.
				/// </summary>
				NoFilter, FilterByCSLABusinessObjectName, FilterBy_UNKNOWN_
			}	

			private String _CSLABusinessObjectName;
			public String CSLABusinessObjectName
			{
				get { return _CSLABusinessObjectName; }
			}

			public Criteria()
			{
				_FilterType = FilterTypes.NoFilter;
			}

			public Criteria(String cSLABusinessObjectName)
			{
				this._CSLABusinessObjectName = cSLABusinessObjectName;
				_FilterType = FilterTypes.FilterByCSLABusinessObjectName;
			}
		}

        private void DataPortal_Fetch(Criteria criteria)
        {
            // SystemDatabase throws ConfigurationErrorsException before any command is built if
            // the SystemDatabase connection is absent.
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);

            DbCommand cm = null;
            switch (criteria.FilterType)
            {
                case Criteria.FilterTypes.NoFilter:

                    if (GlobalConfigurationSettings.IsOracle)
                    {
                        cm = database.GetStoredProcCommand("pk_adf.pSystemCacheControlReadAll");
                        database.AddInParameter(cm, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);

                        // When ApplicationContext holds no principal, the environment user name of
                        // the process is sent instead of the identity name.
                        if (ApplicationContext.User == null)
                        {
                            database.AddInParameter(cm, "p_UserName", DbType.String, Environment.UserName);
                        }
                        else
                        {
                            database.AddInParameter(cm, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);
                        }

                    }
                    else
                    {
                        cm = database.GetStoredProcCommand("pSystemCacheControlReadAll");                       

                        if (ApplicationContext.User == null)
                        {
                            database.AddInParameter(cm, "@UserName", DbType.String, Environment.UserName);
                        }
                        else
                        {
                            database.AddInParameter(cm, "@UserName", DbType.String, ApplicationContext.User.Identity.Name);
                        }
                    }
                    break;
                case Criteria.FilterTypes.FilterByCSLABusinessObjectName:

                    if (GlobalConfigurationSettings.IsOracle)
                    {
                        cm = database.GetStoredProcCommand("pk_adf.pSystemCacheControlRead");
                        database.AddInParameter(cm, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
                        database.AddInParameter(cm, "p_CSLABusinessObjectName", DbType.String, criteria.CSLABusinessObjectName);

                        if (ApplicationContext.User == null)
                        {
                            database.AddInParameter(cm, "p_UserName", DbType.String, Environment.UserName);
                        }
                        else
                        {
                            database.AddInParameter(cm, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);
                        }
                    }
                    else
                    {
                        cm = database.GetStoredProcCommand("pSystemCacheControlRead");
                        database.AddInParameter(cm, "@CSLABusinessObjectName", DbType.String, criteria.CSLABusinessObjectName);

                        if (ApplicationContext.User == null)
                        {
                            database.AddInParameter(cm, "@UserName", DbType.String, Environment.UserName);
                        }
                        else
                        {
                            database.AddInParameter(cm, "@UserName", DbType.String, ApplicationContext.User.Identity.Name);
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("");
            }       



            // Oracle rows reach SystemCacheControl as a plain DbDataReader. Other vendors' rows
            // are wrapped in the CSLA SafeDataReader, so the two paths use different
            // SystemCacheControl constructors.
            if (GlobalConfigurationSettings.IsOracle)
            {
                using (DbDataReader dr = (DbDataReader)database.ExecuteReader(cm))
                {
                    // ListChanged events are turned off during the bulk add so bound controls are
                    // not notified once per row, then switched back on after the last row.
                    RaiseListChangedEvents = false;
                    while (dr.Read())
                    {
                        SystemCacheControl obj = new SystemCacheControl(dr);
                        this.Add(obj);
                    }
                    RaiseListChangedEvents = true;
                }                        
            }
            else
            {
                using (SafeDataReader dr = new SafeDataReader(database.ExecuteReader(cm)))
                {

                    RaiseListChangedEvents = false;
                    while (dr.Read())
                    {
                        SystemCacheControl obj = new SystemCacheControl(dr);
                        this.Add(obj);
                    }
                    RaiseListChangedEvents = true;
                }            
            }
        }


        /// <summary>
        /// Events stay off for the whole save. Deletes run first, and DeletedList is then cleared
        /// so a repeated save does not delete the same items again.
        /// </summary>
        protected override void DataPortal_Update()
        {
            RaiseListChangedEvents = false;
            
			// Update (delete) any deleted child objects
            foreach (SystemCacheControl obj in DeletedList)
            {
                obj.DeleteSelf();
            }

            // Now that they are deleted, remove them from memory too
            DeletedList.Clear();
			
            // Add/Update any current child objects
            foreach (SystemCacheControl obj in this)
            {
                // IsNew chooses Insert or Update for each remaining child, and the list itself is
                // passed as the parent.
                if (obj.IsNew)
                {
                    obj.Insert(this);                            
                }
                else
                {
                    obj.Update(this);                            
                }
            }
            RaiseListChangedEvents = true;
		}
		#endregion
	}
}

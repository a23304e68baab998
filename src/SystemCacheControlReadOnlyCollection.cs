/*
 * Holds the rows of the cache-control grid. GetList fetches the settings for the current user
 * through the data portal and builds one SystemCacheControlReadOnly per result row. The three
 * Add...CachedItems methods then merge in-memory rows for non-CSLA, per-user and per-criteria
 * cached entries. Each merge first removes the rows carrying its own marker, then appends the new
 * ones, so repeating it with a fresh list replaces rather than accumulates. Each method that
 * changes the list lifts IsReadOnly and list-change events while it works and restores both at the
 * end.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Csla;
using Csla.Data;
using Csla.Validation;

namespace Csla
{
	/// <summary>
	/// Read-Only /Info Collection class for the "SYSTEMCacheControl" CSLA Business Object.
	/// </summary>
	[Serializable()]
	public class SystemCacheControlReadOnlyCollection : ReadOnlyListBase<SystemCacheControlReadOnlyCollection, SystemCacheControlReadOnly>
	{
		#region Private Constructors
		private SystemCacheControlReadOnlyCollection()
		{ /* Require use of factory methods */ }
		#endregion

		#region Object Authorization
		/// <summary>
		/// Always returns true, so GetList never throws SecurityException.
		/// </summary>
		public static bool CanGetObject()
		{
			return true;
		}
		#endregion

		#region Nested Criteria Class
		/// <summary>
		/// NoFilter is the only filter type, and it is what the constructor sets. The switch in
		/// DataPortal_Fetch throws for any other value.
		/// </summary>
		[Serializable()]
		private class Criteria
		{
			private FilterTypes _FilterType;

			/// <summary>
			/// Enum Types of Filtration this Criteria can have used to identify the property to filter with.
			/// </summary>
			/// <remarks>
			/// NoFilter will return all records from the database 
			/// </remarks>
			public enum FilterTypes { NoFilter };

			public FilterTypes FilterType
			{
				get { return _FilterType; }
			}

			public Criteria()
			{
				this._FilterType = FilterTypes.NoFilter;
			}
		}
		#endregion

		#region Factory Methods
		public static SystemCacheControlReadOnlyCollection GetList()
		{
			if (!CanGetObject())
				throw new System.Security.SecurityException("User not authorized to view SystemCacheControls");

			return DataPortal.Fetch<SystemCacheControlReadOnlyCollection>(new Criteria());
		}
		#endregion

		#region Data Access Portal

		/// <summary>
		/// Builds the command for the configured database first, then reads the rows with the
		/// reader type that suits that database.
		/// </summary>
		private void DataPortal_Fetch(Criteria criteria)
		{
			Database database = DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);

			System.Data.Common.DbCommand command = null;

			switch (criteria.FilterType)
			{
				case Criteria.FilterTypes.NoFilter:
					if (GlobalConfigurationSettings.IsOracle)
					{
						command = database.GetStoredProcCommand("pk_adf.pSystemCacheControlReadAll");
						database.AddInParameter(command, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
						// Falls back to the operating-system account name when no CSLA principal
						// is set.
						if (ApplicationContext.User == null)
							database.AddInParameter(command, "p_UserName", DbType.String, System.Environment.UserName);
						else
							database.AddInParameter(command, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);

					}
					else
					{
						command = database.GetStoredProcCommand("pSystemCacheControlReadAll");
						if (ApplicationContext.User == null)
							database.AddInParameter(command, "@UserName", DbType.String, System.Environment.UserName);
						else
							database.AddInParameter(command, "@UserName", DbType.String, ApplicationContext.User.Identity.Name);

					}
					break;
				// Reached only if FilterType holds a value outside the enum.
				default:
					throw new NotSupportedException("");
			}

			if (GlobalConfigurationSettings.IsOracle)
			{
				using (System.Data.Common.DbDataReader dataReader = (System.Data.Common.DbDataReader)database.ExecuteReader(command))
				{
					// Events are off so that bound grids get no notice per added row. IsReadOnly
					// is lifted because the read-only list refuses Add while it is set. Both are
					// restored after the loop.
					this.RaiseListChangedEvents = false;
					this.IsReadOnly = false;

					while (dataReader.Read())
					{
						SystemCacheControlReadOnly info = new SystemCacheControlReadOnly(dataReader);
						this.Add(info);
					}

					IsReadOnly = true;
					this.RaiseListChangedEvents = true;
				}
			}
			else
			{
				using (SafeDataReader dataReader = new SafeDataReader(database.ExecuteReader(command)))
				{
					this.RaiseListChangedEvents = false;
					this.IsReadOnly = false;

					while (dataReader.Read())
					{
						SystemCacheControlReadOnly info = new SystemCacheControlReadOnly(dataReader);
						this.Add(info);
					}

					IsReadOnly = true;
					this.RaiseListChangedEvents = true;
				}
			}
		}

		internal void AddNonCslaCachedItems(System.Collections.ArrayList nonCslaCachedItems)
		{
			this.RaiseListChangedEvents = false;
			this.IsReadOnly = false;

			// RemoveAt shifts later rows down, so x is stepped back to check the same index again.
			// For rows [N1, N2, C], x=0 removes N1, x becomes -1 then 0, and N2 is checked next.
			for (int x = 0; x < this.Count; x++)
			{
				if (this[x].IsCslaBusinessObject == false)
				{
					this.RemoveAt(x);
					x--;
				}
			}

			// Each element must be a NonCslaCachedItem, or the cast throws InvalidCastException.
			for (int i = 0; i < nonCslaCachedItems.Count; i++)
			{
				SystemCacheControlReadOnly info = new SystemCacheControlReadOnly(((NonCslaCachedItem)(nonCslaCachedItems[i])));
				this.Add(info);
			}
			IsReadOnly = true;
			this.RaiseListChangedEvents = true;
		}

		internal void AddUserCslaCachedItems(System.Collections.ArrayList userCslaCachedItems)
		{
			this.RaiseListChangedEvents = false;
			this.IsReadOnly = false;

			// clean Up previous user settings
			for (int x = 0; x < this.Count; x++)
			{
				// Rows fetched from the database never set UserName, so only rows added from user
				// items are removed here.
				if (this[x].UserName != string.Empty)
				{
					this.RemoveAt(x);
					x--;
				}
			}

			for (int i = 0; i < userCslaCachedItems.Count; i++)
			{
				string displayName = string.Empty;
				string comment = string.Empty;

				// Scans every row, including user rows already added in this loop. The last row
				// whose business object name equals the item's Key supplies the display name, and
				// the comment is that row's description, " - " and the user name. With no match
				// both stay empty.
				foreach (SystemCacheControlReadOnly setting in this.Items)
				{
					if (((UserCslaCachedItem)(userCslaCachedItems[i])).Key == setting.CSLABusinessObjectName)
					{
						displayName = setting.DisplayName;
						comment = setting.Description + " - " + ((UserCslaCachedItem)(userCslaCachedItems[i])).UserName;
					}
				}
				SystemCacheControlReadOnly info = new SystemCacheControlReadOnly(((UserCslaCachedItem)(userCslaCachedItems[i])), displayName, comment);
				this.Add(info);
			}
			IsReadOnly = true;
			this.RaiseListChangedEvents = true;
		}

		internal void AddCriteriaCslaCachedItems(System.Collections.ArrayList criteriaCslaCachedItems)
		{
			this.RaiseListChangedEvents = false;
			this.IsReadOnly = false;

			// clean Up previous user settings
			for (int x = 0; x < this.Count; x++)
			{
				// Fetched rows and user rows keep CriteriaKey empty, so only rows added from
				// criteria items are removed.
				if (this[x].CriteriaKey != string.Empty)
				{
					this.RemoveAt(x);
					x--;
				}
			}

			for (int i = 0; i < criteriaCslaCachedItems.Count; i++)
			{
				string displayName = string.Empty;
				string comment = string.Empty;

				foreach (SystemCacheControlReadOnly setting in this.Items)
				{
					// Criteria items match on Name, unlike user items, which match on Key. The
					// comment ends with the criteria key.
					if (((CriteriaCslaCachedItem)(criteriaCslaCachedItems[i])).Name == setting.CSLABusinessObjectName)
					{
						displayName = setting.DisplayName;
						comment = setting.Description + " - " + ((CriteriaCslaCachedItem)(criteriaCslaCachedItems[i])).CriteriaKey;
					}
				}
				SystemCacheControlReadOnly info = new SystemCacheControlReadOnly(((CriteriaCslaCachedItem)(criteriaCslaCachedItems[i])), displayName, comment);
				this.Add(info);
			}
			IsReadOnly = true;
			this.RaiseListChangedEvents = true;
		}

		#endregion

	}
}

/*
 * Loads and updates one system parameter. GetObject fetches it through the data portal into
 * DataPortal_Fetch, which picks the Oracle or SQL Server procedure. The matching
 * PopulateProperties overload fills the fields and marks the object as existing. Only Value can
 * change: its setter marks the object dirty, and the rules require it non-empty, at most 250
 * characters and, for the Boolean data type, matching the True_Or_False pattern. Save reaches
 * DataPortal_Update, which writes Value and, on SQL Server, swaps the row version. Creating or
 * deleting a parameter throws NotSupportedException.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Csla;
using Csla.Data;
using Csla.Validation;
using System.Security.Principal;

namespace Csla
{
	/// <summary>
	/// Used to maintain system parameters.
	/// </summary>
	[Serializable()] 
	internal class SystemParameter : BusinessBase<SystemParameter>
	{
		#region Attributes

		/// <summary>
		/// Key for fetching and updating, and the value returned by GetIdValue.
		/// </summary>
		private int _SystemParameterID;
		private string _Component = String.Empty;
		private string _Name = String.Empty;
		private string _Value = String.Empty;
		/// <summary>
		/// Decides whether the extra format rule on Value is added.
		/// </summary>
		private string _DataType = String.Empty;
		private string _Description = String.Empty;
		/// <summary>
		/// Set only on the SQL Server path. It is sent with each update and replaced by the value
		/// the procedure returns.
		/// </summary>
		private byte[] _RowVersion;

		#endregion

		#region Private Constructor

		/// <summary>
		/// Parameterless constructor for the data portal, which creates the instance before calling
		/// DataPortal_Fetch.
		/// </summary>
		private SystemParameter()
		{ }
		internal SystemParameter(SafeDataReader dr)
		{
			PopulateProperties(dr);
		}
		internal SystemParameter(System.Data.Common.DbDataReader dr)
		{
			PopulateProperties(dr);
		}

		#endregion

		#region Properties

		public int SystemParameterID
		{
			// Every accessor carries NoInlining, which keeps the JIT from inlining it so it always
			// runs as its own stack frame.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get	{ return _SystemParameterID; }
		}

		public string Component
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get	{ return _Component; }
		}

		public string Name
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get	{ return _Name; }
		}

		public string Value
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get { return _Value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			set 
			{ 
				// Assigning the same text does nothing, so IsDirty stays false and
				// DataPortal_Update skips the write. A real change calls PropertyHasChanged, which
				// marks the object dirty.
				if (value != _Value)
				{
					_Value = value;
					PropertyHasChanged();
				} 
			}
		}

		public string DataType
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get	{ return _DataType; }
		}

		public string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get	{ return _Description; }
		}

		[Browsable(false)]
		public byte[] RowVersion
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get { return _RowVersion; }
		}
		#endregion

		#region Default Method Overrides

		public override object GetIdValue()
		{
			return _SystemParameterID;
		}

		public override string ToString()
		{
			return this._Name;
		}
		#endregion

		#region Validation Rules

		protected override void AddBusinessRules()
		{
			// Value must be non-empty and at most 250 characters, so a 251-character value breaks
			// the rule.
			ValidationRules.AddRule(CommonRules.StringRequired, "Value");
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("Value", 250));

			//            'NOTE: we cannot have properties validation based on the value of the other property on the object.
			//            'therefore we are getting the value from the database.

			switch (_DataType)
			{
				// Boolean is the only data type with an extra rule; any other type gets only the
				// two rules above.
				case "Boolean":	// Validation for Boolean
					ValidationRules.AddInstanceRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs("Value", CommonRules.RegExPatterns.True_Or_False));
					break;
			}
		}


		protected override void AddAuthorizationRules()
		{
		}

		#endregion

		#region Object Authorization

		/// <summary>
		/// All four Can methods return true, so none of the checks in GetObject or Save throws.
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
		/// Parameters cannot be created; they can only be fetched and updated.
		/// </summary>
		public static SystemParameter NewObject()
		{
			throw new NotSupportedException("Cannot create new system parameters.");
		}

		/// <summary>
		/// Uses the criteria ID to retrieve a single value.
		/// </summary>
		/// <param name="systemParameterID">Identity of system to find.</param>
		public static SystemParameter GetObject(int systemParameterID)
		{
			if (!CanGetObject())
				throw new System.Security.SecurityException("User not authorized to view a SystemParameter");

			return DataPortal.Fetch<SystemParameter>(new Criteria(systemParameterID));
		}

		public static void DeleteObject(int systemParameterID)
		{
			throw new NotSupportedException("Cannot delete system parameters.");
		}

		/// <summary>
		/// The checks run in order: deleted, then new, then edit. The first failing condition
		/// throws, and an object that passes all three goes on to base.Save.
		/// </summary>
		public override SystemParameter Save()
		{
			// We want to perform different "CAN" action depending on the object state. This saves the developer the overhead of doing these checks within the .ASPX locations. 
			// A typical application is to hide UnsavedChanges menu options when the user does not have the permissions (based on user's group and object state)

			if (this.IsDeleted && !CanDeleteObject())
				throw new System.Security.SecurityException("User not authorized to remove a SystemParameter");
			else if (this.IsNew && !CanAddObject())
				throw new System.Security.SecurityException("User not authorized to add a SystemParameter");
			else if (!CanEditObject())
				throw new System.Security.SecurityException("User not authorized to update a SystemParameter");

			return base.Save();
		}

		#endregion

		#region Data Access

		#region Create

		/// <summary>
		/// RunLocal runs this method where it is called instead of on a data portal server. It only
		/// runs the validation rules.
		/// </summary>
		[RunLocal()]
		protected override void DataPortal_Create()
		{
			ValidationRules.CheckRules();
		}

		#endregion

		#region Fetch

		/// <summary>
		/// Both branches send the principal's name, or the operating-system account name when there
		/// is none. Only the first row is read before the fields are filled.
		/// </summary>
		void DataPortal_Fetch(Criteria criteria)
		{
			Microsoft.Practices.EnterpriseLibrary.Data.Database database =
			  Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
			if (GlobalConfigurationSettings.IsOracle)
			{
				System.Data.Common.DbCommand command = database.GetStoredProcCommand("pk_adf.pSystemParameterRead");
				database.AddInParameter(command, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
				database.AddInParameter(command, "p_SystemParameterID", DbType.Int32, criteria.SystemParameterID);
				if (ApplicationContext.User == null)
					database.AddInParameter(command, "p_UserName", DbType.String, System.Environment.UserName);
				else
					database.AddInParameter(command, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);

				using (System.Data.Common.DbDataReader dataReader = (System.Data.Common.DbDataReader)database.ExecuteReader(command))
				{
					dataReader.Read();
					this.PopulateProperties(dataReader);
				}
			}
			else
			{
				System.Data.Common.DbCommand command = database.GetStoredProcCommand("pSystemParameterRead");
				database.AddInParameter(command, "@SystemParameterID", System.Data.DbType.Int32, criteria.SystemParameterID);
				if (ApplicationContext.User == null)
					database.AddInParameter(command, "@UserName", System.Data.DbType.String, System.Environment.UserName);
				else
					database.AddInParameter(command, "@UserName", System.Data.DbType.String, ApplicationContext.User.Identity.Name);

				using (SafeDataReader dataReader = new SafeDataReader(database.ExecuteReader(command)))
				{
					dataReader.Read();
					this.PopulateProperties(dataReader);
				}
			}
			// The rules were added before the data type was loaded, so its format rule is added here.
			if (_DataType == "Boolean")
				ValidationRules.AddInstanceRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs("Value", CommonRules.RegExPatterns.True_Or_False));
		}

		#endregion

		#region Insert

		protected override void DataPortal_Insert()
		{
			throw new NotSupportedException("This functionality is not implemented since we will not allow creation of System Parameters.");
		}
		#endregion

		#region Update

		protected override void DataPortal_Update()
		{
			// Clean objects skip the database entirely, so saving an unchanged parameter sends no
			// command.
			if (this.IsDirty)
			{
				Database database = 
				  DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
				if (GlobalConfigurationSettings.IsOracle)
				{
					System.Data.Common.DbCommand command = database.GetStoredProcCommand("pk_adf.pSystemParameterUpdate");
					database.AddInParameter(command, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
					database.AddInParameter(command, "p_SystemParameterID", DbType.Int32, this._SystemParameterID);
					database.AddInParameter(command, "p_Value", DbType.String, this._Value);
					database.AddInParameter(command, "p_UserName", DbType.String, Csla.ApplicationContext.User == null ? System.Environment.UserName : Csla.ApplicationContext.User.Identity.Name);
					database.ExecuteNonQuery(command);
					// The connection is closed here if ExecuteNonQuery left it open.
					if (command.Connection.State != System.Data.ConnectionState.Closed)
						command.Connection.Close();
				}
				else
				{
					System.Data.Common.DbCommand command = database.GetStoredProcCommand("pSystemParameterUpdate");
					database.AddInParameter(command, "@SystemParameterID", DbType.Int32, this._SystemParameterID);
					database.AddInParameter(command, "@Value", DbType.String, this._Value);
					database.AddInParameter(command, "@UserName", DbType.String, Csla.ApplicationContext.User == null ? System.Environment.UserName : Csla.ApplicationContext.User.Identity.Name);
					// The 8-byte row version goes in as InputOutput so that the procedure can
					// compare it and send back the new one.
					database.AddParameter(command, "@RowVersion", DbType.Binary, 8, ParameterDirection.InputOutput, false, 0, 0, string.Empty, DataRowVersion.Default, this._RowVersion);
					database.ExecuteNonQuery(command);
					// The returned value is kept so that the next update sends the current
					// version.
					_RowVersion = (byte[])database.GetParameterValue(command, "@RowVersion");
				}
			}
		}
		#endregion

		#region SelfDelete

		protected override void DataPortal_DeleteSelf()
		{
			throw new NotSupportedException("This functionality is not implemented since we will not allow deletion of System Parameters.");
		}
		#endregion

		#region Delete

		void DataPortal_Delete(Criteria criteria)
		{
			throw new NotSupportedException("This functionality is not implemented since we will not allow deletion of System Parameters.");
		}

		internal void DeleteSelf()
		{
			// Returns early when the object is clean or new; otherwise it passes its id to
			// DataPortal_Delete.
			if (!this.IsDirty)
				return;

			if (this.IsNew)
				return;

			DataPortal_Delete(new Criteria(this._SystemParameterID));

			// Turning the object to an unmodified, new state
			MarkNew();
		}
		#endregion

		#region Populate Business Object Properties

		/// <summary>
		/// Reads the SQL Server result by column name, including RowVersion.
		/// </summary>
		private void PopulateProperties(SafeDataReader dr)
		{
			_SystemParameterID = dr.GetInt32("SystemParameterID");
			_Component = dr.GetString("Component");
			_Name = dr.GetString("Name");
			_Value = dr.GetString("Value");
			_DataType = dr.GetString("DataType");
			_Description = dr.GetString("Description");
			_RowVersion = (byte[])dr.GetValue("RowVersion");
			// MarkOld flags the object as existing and clean, so a later Save goes to
			// DataPortal_Update rather than Insert.
			MarkOld();
		}

		/// <summary>
		/// The ordinals of these members are the column positions of the Oracle result and must
		/// follow the procedure's column order.
		/// </summary>
		enum eSystemParameter { SystemParameterID, Component, Name, Value, DataType, Description, RowVersion }
		private void PopulateProperties(System.Data.Common.DbDataReader dr)
		{
			// Convert.ToInt32 accepts whatever numeric type the provider returns, so a decimal 42
			// becomes 42. RowVersion is not read on this path.
			this._SystemParameterID = Convert.ToInt32(dr.GetValue((int)eSystemParameter.SystemParameterID));
			this._Component = dr.GetString((int)eSystemParameter.Component);
			this._Name = dr.GetString((int)eSystemParameter.Name);
			this._Value = dr.GetString((int)eSystemParameter.Value);
			this._DataType = dr.GetString((int)eSystemParameter.DataType);
			this._Description = dr.GetString((int)eSystemParameter.Description);
			MarkOld();
		}
		#endregion

		#region Criteria

		/// <summary>
		/// Serializable so that it can cross the data portal, carrying the id to DataPortal_Fetch.
		/// </summary>
		[Serializable()]
		private class Criteria
		{
			private int _SystemParameterID;
			public int SystemParameterID { get { return _SystemParameterID; } }

			public Criteria(int systemParameterID)
			{
				_SystemParameterID = systemParameterID;
			}
		}
		#endregion

		#endregion
	}
}

/*
 * Loads one system parameter row by ID as a read-only CSLA object. GetObject wraps the ID in a
 * Criteria, and DataPortal.Fetch calls DataPortal_Fetch. On Oracle that method runs the pk_adf
 * package procedure with the application code, otherwise the plain procedure, passing the current
 * user name either way, and then reads the first row. Two PopulateProperties overloads fill the
 * fields. The SafeDataReader overload reads columns by name and includes RowVersion; the
 * DbDataReader overload reads by the ordinals in eSystemParameterReadOnly and leaves RowVersion
 * unset.
 */
namespace Csla
{
	using System;
	using System.Data;
	using Csla.Data;
	using System.Data.Common;

	/// <summary>
	/// Parameters that govern the application, read-only. Instances come only from GetObject or
	/// from the internal constructors that take a reader.
	/// </summary>
	[Serializable]
	internal class SystemParameterReadOnly : ReadOnlyBase<SystemParameterReadOnly>
	{
		#region Constructors, Properties and Methods

		int _SystemParameterID;
		string _Component = string.Empty;
		string _Name = string.Empty;
		string _Value = string.Empty;
		string _DataType = string.Empty;
		string _Description = string.Empty;

		/// <summary>
		/// Stays null for objects filled from a DbDataReader, which includes everything fetched on
		/// Oracle.
		/// </summary>
		byte[] _RowVersion;
		
		private SystemParameterReadOnly()
		{
            //prevent direct creation
		}
		
		/// <summary>
		/// These constructors do not call Read, so the reader must already be positioned on a row.
		/// </summary>
		internal SystemParameterReadOnly(SafeDataReader dr)
		{ 
			PopulateProperties(dr); 
		}
		
		internal SystemParameterReadOnly(DbDataReader dr)
		{ 
			PopulateProperties(dr); 
		}
		
		public int SystemParameterID 
		{ 
			get { return _SystemParameterID; }
		}
		
		public string Component 
		{ 
			get { return _Component; }
		}
		
		public string Name 
		{ 
			get { return _Name; }
		}
		
		public string Value 
		{ 
			get { return _Value; }
		}
		
		public string DataType 
		{ 
			get { return _DataType; }
		}
		
		/// <summary>
		/// Narrative description of the SystemParameter.
		/// </summary>
		public string Description 
		{ 
			get { return _Description; }
		}
		
		
		[System.ComponentModel.Browsable(false)]
		public byte[] RowVersion 
		{ 
			get { return _RowVersion; }
		}
		

		/// <summary>
		/// CSLA uses this ID as the identity of the object for equality.
		/// </summary>
		public override object GetIdValue()
		{
			return _SystemParameterID;
		}

		public override string ToString()
		{
			return _Name;
		}
		
		protected override void AddAuthorizationRules()
		{
		}
        
		public static bool CanGetObject()
		{
			return true;
		}
		
		/// <summary>
		/// CanGetObject returns true, so only the fetch itself can fail.
		/// </summary>
		public static SystemParameterReadOnly GetObject(Int32 systemParameterID) 
		{ 
			if (! CanGetObject()){
				throw new System.Security.SecurityException("User not authorized to view a SystemParameter");
			}
								
			return DataPortal.Fetch<SystemParameterReadOnly>(new Criteria(systemParameterID));
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GlobalConfigurationSettings.SystemDatabase);
			
            if (GlobalConfigurationSettings.IsOracle)
            {
                DbCommand cm = database.GetStoredProcCommand("pk_adf.pSystemParameterRead");

                database.AddInParameter(cm, "p_ApplicationCode", DbType.String, GlobalConfigurationSettings.ApplicationCode);
                database.AddInParameter(cm, "p_SystemParameterID", DbType.Int32, criteria.SystemParameterID);

                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(cm, "p_UserName", DbType.String, Environment.UserName);
                }
                else
                {
                    database.AddInParameter(cm, "p_UserName", DbType.String, ApplicationContext.User.Identity.Name);
                }

                
                using (DbDataReader dr = (DbDataReader)database.ExecuteReader(cm))
                {

                    // The result of Read is not checked. If the procedure returns no row, the
                    // field reads in PopulateProperties throw instead of leaving defaults.
                    dr.Read();
                    PopulateProperties(dr);

                }
            }
            else
            {
                DbCommand cm = database.GetStoredProcCommand("pSystemParameterRead");

                database.AddInParameter(cm, "@SystemParameterID", DbType.Int32, criteria.SystemParameterID);

                if (ApplicationContext.User == null)
                {
                    database.AddInParameter(cm, "@UserName", DbType.String, Environment.UserName);
                }
                else
                {
                    database.AddInParameter(cm, "@UserName", DbType.String, ApplicationContext.User.Identity.Name);
                }

                using (SafeDataReader dr = new SafeDataReader(database.ExecuteReader(cm)))
                {

                    dr.Read();
                    PopulateProperties(dr);


                }
            
            }
            

		}
		#endregion
		
		#region Data Access
		private void PopulateProperties(SafeDataReader dr)
		{
			// SafeDataReader returns defaults, such as an empty string, for database nulls, so
			// this overload tolerates null columns.
			_SystemParameterID = dr.GetInt32("SystemParameterID");
			_Component = dr.GetString("Component");
			_Name = dr.GetString("Name");
			_Value = dr.GetString("Value");
			_DataType = dr.GetString("DataType");
			_Description = dr.GetString("Description");
			_RowVersion = (byte[])dr.GetValue("RowVersion");
		}

        private void PopulateProperties(DbDataReader dr)
        {
            // Convert.ToInt32 accepts whichever numeric type the provider returns for the ID. The
            // remaining reads rely on the column order of the result set matching the enum, and
            // DbDataReader.GetString throws on a null column.
            _SystemParameterID = Convert.ToInt32(dr.GetValue((int)eSystemParameterReadOnly.SystemParameterID));
            _Component = dr.GetString((int)eSystemParameterReadOnly.Component);
            _Name = dr.GetString((int)eSystemParameterReadOnly.Name);
            _Value = dr.GetString((int)eSystemParameterReadOnly.Value);
            _DataType = dr.GetString((int)eSystemParameterReadOnly.DataType);
            _Description = dr.GetString((int)eSystemParameterReadOnly.Description);
        }
		

		#endregion

		#region Nested classes

		/// <summary>
		/// The values are column ordinals 0 to 6. RowVersion (6) is not read by the DbDataReader
		/// overload.
		/// </summary>
		enum eSystemParameterReadOnly
		{

			SystemParameterID,			
			Component,			
			Name,			
			Value,			
			DataType,			
			Description,			
			RowVersion			
		}

		/// <summary>
		/// Its type selects the DataPortal_Fetch overload, and it carries only the ID.
		/// </summary>
		[Serializable]
		private class Criteria
		{
			private Int32 _SystemParameterID;
			public Int32 SystemParameterID 
			{ 
				get {return _SystemParameterID;}
			}

			public Criteria(Int32 systemParameterID)
			{
				this._SystemParameterID = systemParameterID;
			}
		}
		#endregion
	}
}

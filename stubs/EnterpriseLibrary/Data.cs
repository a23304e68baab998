// Stand-in for the Enterprise Library data access block, which is not served by any package
// registry: a database over a named connection string and its ADO.NET provider, with only the
// members that the library calls.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
  public static class DatabaseFactory
  {
    /// <summary>
    /// Opens the database of the connection string of that name, through the provider its
    /// providerName registers with DbProviderFactories.
    /// </summary>
    public static Database CreateDatabase(string name)
    {
      ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
      if (settings == null)
        throw new ConfigurationErrorsException("No connection string named '" + name + "'.");
      return new Database(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
    }
  }

  public class Database
  {
    private readonly string _connectionString;
    private readonly DbProviderFactory _factory;

    public Database(string connectionString, DbProviderFactory factory)
    {
      _connectionString = connectionString;
      _factory = factory;
    }

    public DbCommand GetStoredProcCommand(string storedProcedureName)
    {
      DbCommand command = _factory.CreateCommand();
      command.CommandType = CommandType.StoredProcedure;
      command.CommandText = storedProcedureName;
      return command;
    }

    public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
    {
      AddParameter(command, name, dbType, 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, value);
    }

    public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
    {
      AddParameter(command, name, dbType, size, ParameterDirection.Output, true, 0, 0, string.Empty, DataRowVersion.Default, DBNull.Value);
    }

    public void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction,
      bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
    {
      DbParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.DbType = dbType;
      parameter.Size = size;
      parameter.Direction = direction;
      parameter.IsNullable = nullable;
      parameter.Precision = precision;
      parameter.Scale = scale;
      parameter.SourceColumn = sourceColumn;
      parameter.SourceVersion = sourceVersion;
      parameter.Value = value ?? DBNull.Value;
      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Runs the command on a new connection, which closes when the reader does.
    /// </summary>
    public IDataReader ExecuteReader(DbCommand command)
    {
      command.Connection = OpenConnection();
      try
      {
        return command.ExecuteReader(CommandBehavior.CloseConnection);
      }
      catch
      {
        command.Connection.Close();
        throw;
      }
    }

    /// <summary>
    /// Runs the command on a new connection and closes it; output parameters keep their values.
    /// </summary>
    public int ExecuteNonQuery(DbCommand command)
    {
      using (command.Connection = OpenConnection())
        return command.ExecuteNonQuery();
    }

    public object GetParameterValue(DbCommand command, string name)
    {
      return command.Parameters[name].Value;
    }

    private DbConnection OpenConnection()
    {
      DbConnection connection = _factory.CreateConnection();
      connection.ConnectionString = _connectionString;
      connection.Open();
      return connection;
    }
  }
}

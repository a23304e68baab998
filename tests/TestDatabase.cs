using System.Configuration;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Csla.Tests
{
  /// <summary>
  /// Reads and writes the system database directly, beside the library, to set up and check rows.
  /// </summary>
  internal static class TestDatabase
  {
    public static object Scalar(string sql, params object[] values)
    {
      using (MySqlCommand command = Command(sql, values))
        return command.ExecuteScalar();
    }

    public static void Execute(string sql, params object[] values)
    {
      using (MySqlCommand command = Command(sql, values))
        command.ExecuteNonQuery();
    }

    public static string Parameter(int id)
    {
      return (string)Scalar("SELECT Value FROM SystemParameter WHERE SystemParameterID = @p0", id);
    }

    /// <summary>
    /// Removes the cache control rows that tests add, all named Csla.Tests.*, and adds the given ones.
    /// </summary>
    public static void ResetCacheControls(params string[] names)
    {
      Execute("DELETE FROM SystemCacheControl WHERE CSLABusinessObjectName LIKE 'Csla.Tests.%'");
      foreach (string name in names)
        Execute("INSERT INTO SystemCacheControl VALUES (@p0, @p1, 0, 1, 'Test row', fNewRowVersion())", name, name.Substring(11));
    }

    private static MySqlCommand Command(string sql, object[] values)
    {
      var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["SystemDatabase"].ConnectionString);
      connection.Open();
      var command = new MySqlCommand(sql, connection);
      command.Disposed += (sender, e) => connection.Dispose();
      for (int i = 0; i < values.Length; i++)
        command.Parameters.AddWithValue("@p" + i, values[i]);
      return command;
    }
  }
}

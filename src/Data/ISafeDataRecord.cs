using System;

namespace Csla.Data
{
  /// <summary>
  /// Used to safely retrieve data from a data source, returning
  /// default values for null fields.
  /// </summary>
  public interface ISafeDataRecord
  {
    /// <summary>
    /// Returns a string from the data source.
    /// </summary>
    /// <param name="fieldName">
    /// Name of the column from which to retrieve the data.
    /// </param>
    string GetString(string fieldName);

    /// <summary>
    /// Returns an int from the data source.
    /// </summary>
    /// <param name="fieldName">
    /// Name of the column from which to retrieve the data.
    /// </param>
    int GetInt32(string fieldName);

    /// <summary>
    /// Returns a Guid value from the data source.
    /// </summary>
    /// <param name="fieldName">
    /// Name of the column from which to retrieve the data.
    /// </param>
    Guid GetGuid(string fieldName);

    /// <summary>
    /// Returns a bool value from the data source.
    /// </summary>
    /// <param name="fieldName">
    /// Name of the column from which to retrieve the data.
    /// </param>
    bool GetBoolean(string fieldName);
  }
}

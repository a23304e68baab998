using System;
using System.Data;

namespace Csla.Data
{
  /// <summary>
  /// Used to safely retrieve data from a data source, returning
  /// default values for null fields.
  /// </summary>
  public class SafeDataRecord : ISafeDataRecord
  {
    /// <summary>
    /// Create an instance of the object, setting it to 
    /// reference the provided source object.
    /// </summary>
    /// <param name="source">Source IDataRecord object.</param>
    public SafeDataRecord(IDataRecord source)
    {
      _record = source;
    }

    /// <summary>
    /// Returns a string from the data source.
    /// </summary>
    /// <param name="fieldName">Name of the column from which to retrieve the data.</param>
    /// <remarks>
    /// If the value from the database was null then this method will
    /// return an empty string.
    /// </remarks>
    public virtual string GetString(string fieldName)
    {
      // GetOrdinal on a name that is not among the columns is left to the underlying record; the
      // following check only covers a negative ordinal.
      int pos = _record.GetOrdinal(fieldName);
      // A null column yields an empty string rather than null, so callers never need a null check
      // on the result.
      return (pos >= 0 && !_record.IsDBNull(pos)) ? _record.GetString(pos) : "";
    }

    /// <summary>
    /// Returns an int from the data source.
    /// </summary>
    /// <param name="fieldName">Name of the column from which to retrieve the data.</param>
    /// <remarks>
    /// If the value from the database was null then this method will
    /// return 0 (zero).
    /// </remarks>
    public virtual int GetInt32(string fieldName)
    {
      int pos = _record.GetOrdinal(fieldName);
      // A database null and a stored zero both come back as 0 and cannot be told apart here.
      return (pos >= 0 && !_record.IsDBNull(pos)) ? _record.GetInt32(pos) : 0;
    }

    /// <summary>
    /// Returns a Guid value from the data source.
    /// </summary>
    /// <param name="fieldName">Name of the column from which to retrieve the data.</param>
    /// <remarks>
    /// If the value from the database was null then this method will
    /// return Guid.Empty.
    /// </remarks>
    public virtual Guid GetGuid(string fieldName)
    {
      int pos = _record.GetOrdinal(fieldName);
      // A null column returns Guid.Empty, so an empty Guid may mean either a missing value or a
      // stored empty one.
      return (pos >= 0 && !_record.IsDBNull(pos)) ? _record.GetGuid(pos) : Guid.Empty;
    }

    /// <summary>
    /// Returns a bool value from the data source.
    /// </summary>
    /// <param name="fieldName">Name of the column from which to retrieve the data.</param>
    /// <remarks>
    /// If the value from the database was null then this method will
    /// return false.
    /// </remarks>
    public virtual bool GetBoolean(string fieldName)
    {
      int pos = _record.GetOrdinal(fieldName);
      // A null column reads as false, so a null flag and a stored false look the same to callers.
      return (pos >= 0 && !_record.IsDBNull(pos)) ? _record.GetBoolean(pos) : false;
    }

    private IDataRecord _record;
  }
}

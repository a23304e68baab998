// Stand-in for the business-object framework's null-safe data reader, which is not in this
// repository and not served by any package registry. Only the members that the library calls,
// written from those callers.
using System;
using System.Data;

namespace Csla.Data
{
  /// <summary>
  /// Reads columns by name; a null column gives "", 0 or false, and GetValue gives null.
  /// </summary>
  public class SafeDataReader : IDisposable
  {
    private readonly IDataReader _reader;

    public SafeDataReader(IDataReader dataReader)
    {
      _reader = dataReader;
    }

    public bool Read()
    {
      return _reader.Read();
    }

    public string GetString(string name)
    {
      int i = _reader.GetOrdinal(name);
      return _reader.IsDBNull(i) ? string.Empty : _reader.GetString(i);
    }

    public int GetInt32(string name)
    {
      int i = _reader.GetOrdinal(name);
      return _reader.IsDBNull(i) ? 0 : _reader.GetInt32(i);
    }

    public bool GetBoolean(string name)
    {
      int i = _reader.GetOrdinal(name);
      return !_reader.IsDBNull(i) && _reader.GetBoolean(i);
    }

    public object GetValue(string name)
    {
      int i = _reader.GetOrdinal(name);
      return _reader.IsDBNull(i) ? null : _reader.GetValue(i);
    }

    public void Dispose()
    {
      _reader.Dispose();
    }
  }
}

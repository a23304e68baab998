using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;
using System.Runtime.Serialization.Formatters.Binary;

namespace Csla
{
  /// <summary>
  /// Provides static methods to allow data to be compressed
  /// and decompressed.
  /// </summary>
  public static class Compression
  {
    #region Stream compress/decompress

    private const int _bufferSize = 32768; //32k buffer

    /// <summary>
    /// Compress an input stream into an output stream.
    /// </summary>
    public static MemoryStream CompressStream(Stream inputStream)
    {
      int size = 0;
      byte[] writeData = new byte[_bufferSize];

      var outputStream = new MemoryStream();

      // Rewinds so a stream that was just written by a serializer is compressed from its start. A
      // non-seekable stream is read from wherever it currently is.
      if (inputStream.CanSeek)
        inputStream.Seek(0, SeekOrigin.Begin);

      GZipOutputStream outStream = new GZipOutputStream(outputStream);
      while ((size = inputStream.Read(writeData, 0, _bufferSize)) > 0)
        outStream.Write(writeData, 0, size);
      // The input stream is closed here, so callers cannot read it afterwards. Disposing it again
      // in a using block is harmless.
      inputStream.Close();

      // Finish writes the gzip trailer without closing outStream. Closing it would also close
      // outputStream before it is returned.
      outStream.Finish();

      // Rewinds so the caller reads the result from the first byte.
      outputStream.Seek(0, SeekOrigin.Begin);

      return outputStream;
    }

    /// <summary>
    /// Decompress an input stream into an output stream.
    /// </summary>
    public static MemoryStream DecompressStream(Stream inputStream)
    {
      int size = 0;
      byte[] writeData = new byte[_bufferSize];

      MemoryStream outputStream = new MemoryStream();

      if(inputStream.CanSeek)
        inputStream.Seek(0, SeekOrigin.Begin);

      using (GZipInputStream input = new GZipInputStream(inputStream))
      {
        while ((size = input.Read(writeData, 0, _bufferSize)) > 0)
          outputStream.Write(writeData, 0, size);
        input.Close();
      }
      // Like CompressStream, this closes the caller's input stream.
      inputStream.Close();

      outputStream.Seek(0, SeekOrigin.Begin);

      return outputStream;
    }

    #endregion

    #region Object serialize/deserialize/compress/decompress

    /// <summary>
    /// Serializes and compresses an object.
    /// </summary>
    public static byte[] SerializeAndCompress(object source)
    {
      byte[] data = null;
      // A null source yields null rather than an empty array. DecompressAndDeserialize maps null
      // back to null.
      if (source != null)
      {
        using (var buffer = new MemoryStream())
        {
          System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
          formatter.Serialize(buffer, source);
          using (MemoryStream comp = CompressStream(buffer))
          {
            // ToArray copies the whole buffer regardless of Position, so the array holds the
            // complete gzip stream.
            data = comp.ToArray();
          }
        }
      }
      return data;
    }

    /// <summary>
    /// Decompresses and deserializes an object. A server passes a binder that refuses the types it
    /// does not trust.
    /// </summary>
    public static object DecompressAndDeserialize(byte[] source, System.Runtime.Serialization.SerializationBinder binder = null)
    {
      if (source != null)
      {
        using (MemoryStream compressed = new MemoryStream(source))
        {
          using (MemoryStream buffer = DecompressStream(compressed))
          {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = binder;
            return formatter.Deserialize(buffer);
          }
        }
      }
      return null;
    }

    #endregion
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Csla.Tests
{
  public class CompressionTests
  {
    [Fact]
    public void SerializeAndCompressRoundTripsAnObject()
    {
      var source = new List<string>(Enumerable.Repeat("cache control row", 200));

      byte[] compressed = Compression.SerializeAndCompress(source);
      var copy = (List<string>)Compression.DecompressAndDeserialize(compressed);

      Assert.Equal(source, copy);
      Assert.Equal(new byte[] { 0x1f, 0x8b }, compressed.Take(2));
      Assert.True(compressed.Length < 200 * "cache control row".Length / 4);
    }
  }
}

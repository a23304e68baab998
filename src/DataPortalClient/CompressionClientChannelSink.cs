using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Csla.DataPortalClient
{
  /// <summary>
  /// Client channel sink that compresses each request
  /// and decompresses each reply.
  /// </summary>
  internal class CompressionClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
  {
    private IClientChannelSink _next;

    public CompressionClientChannelSink(IClientChannelSink next)
    {
      _next = next;
    }

    public IClientChannelSink NextChannelSink
    {
      get { return _next; }
    }

    public void ProcessMessage(IMessage msg,
      ITransportHeaders requestHeaders, Stream requestStream,
      out ITransportHeaders responseHeaders, out Stream responseStream)
    {
      _next.ProcessMessage(msg, requestHeaders, Compression.CompressStream(requestStream),
        out responseHeaders, out responseStream);
      responseStream = Compression.DecompressStream(responseStream);
    }

    public void AsyncProcessRequest(IClientChannelSinkStack sinkStack,
      IMessage msg, ITransportHeaders headers, Stream stream)
    {
      sinkStack.Push(this, null);
      _next.AsyncProcessRequest(sinkStack, msg, headers, Compression.CompressStream(stream));
    }

    public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack,
      object state, ITransportHeaders headers, Stream stream)
    {
      sinkStack.AsyncProcessResponse(headers, Compression.DecompressStream(stream));
    }

    /// <summary>
    /// The request must be compressed as a whole, so the
    /// formatter writes it to a stream of its own.
    /// </summary>
    public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
    {
      return null;
    }
  }
}

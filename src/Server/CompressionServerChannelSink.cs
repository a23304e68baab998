/*
 * Decompresses each request stream before the next sink in a remoting server chain sees it, and
 * compresses the reply that sink produces, both for replies returned at once and for those
 * completed later through the sink stack.
 */
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Csla.Server
{
  /// <summary>
  /// Server channel sink that decompresses each request
  /// and compresses each reply.
  /// </summary>
  public class CompressionServerChannelSink : BaseChannelSinkWithProperties, IServerChannelSink
  {
    private IServerChannelSink _next;

    public CompressionServerChannelSink(IServerChannelSink next)
    {
      _next = next;
    }

    public IServerChannelSink NextChannelSink
    {
      get { return _next; }
    }

    public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack,
      IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
      out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
    {
      // Registered before the call so that a reply finished asynchronously comes back through
      // AsyncProcessResponse and is compressed there.
      sinkStack.Push(this, null);
      ServerProcessing processing = _next.ProcessMessage(sinkStack, requestMsg,
        requestHeaders, Compression.DecompressStream(requestStream),
        out responseMsg, out responseHeaders, out responseStream);
      // Only a Complete call has its reply stream at this point; an Async reply is compressed in
      // AsyncProcessResponse, and a one-way call has no reply.
      if (processing == ServerProcessing.Complete)
        responseStream = Compression.CompressStream(responseStream);
      // An Async call must leave this sink on the stack for its later reply; any other result
      // removes it here.
      if (processing != ServerProcessing.Async)
        sinkStack.Pop(this);
      return processing;
    }

    public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack,
      object state, IMessage msg, ITransportHeaders headers, Stream stream)
    {
      sinkStack.AsyncProcessResponse(msg, headers, Compression.CompressStream(stream));
    }

    /// <summary>
    /// The reply must be compressed as a whole, so the
    /// formatter writes it to a stream of its own.
    /// </summary>
    public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack,
      object state, IMessage msg, ITransportHeaders headers)
    {
      return null;
    }
  }
}

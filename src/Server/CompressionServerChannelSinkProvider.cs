using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Csla.Server
{
  /// <summary>
  /// Server counterpart of CompressionClientChannelSinkProvider. It builds one
  /// CompressionServerChannelSink for each sink chain.
  /// </summary>
  public class CompressionServerChannelSinkProvider : IServerChannelSinkProvider
  {
    private IServerChannelSinkProvider _next;

    /// <summary>
    ///  Provider ctor
    /// </summary>
    public CompressionServerChannelSinkProvider()
    {
      // This provider doesn't participate in URL-to-channel negotiation.
      // It creates sinks to process messages, but doesn't participate
      // in creating the channel.
    }

    /// <summary>
    /// Provider ctor
    /// </summary>
    public CompressionServerChannelSinkProvider(
      IDictionary properties, ICollection providerData)
    {
      // the properties come from configuration.
    }

    /// <summary>
    /// Create a sink chain to process messages.
    /// </summary>
    /// <remarks>
    /// First calls to the next sink provider in the chain so that the
    /// sinks are chained from client to server. Once the entire chain
    /// is created, then creates a simple sink and returns it.
    /// </remarks>
    /// <param name="channel">
    ///   The channel requesting the sink chain.
    /// </param>
    public IServerChannelSink CreateSink(IChannelReceiver channel)
    {
      IServerChannelSink nextSink = null;
      if (_next != null)
      {
        nextSink = _next.CreateSink(channel);
        // If the next provider produces no sink, the whole chain is abandoned by returning null.
        if (nextSink == null)
          return null;
      }

      // create the sink, passing in the next sink in the chain
      return new CompressionServerChannelSink(nextSink);
    }

    /// <summary>
    /// Gets the dispatch channel that is closest to the application
    ///   sinks. This is used by SinkProviders that force the remoting
    ///   architecture into creating multiple formatters.
    /// </summary>
    public void GetChannelData(IChannelDataStore channelData)
    {
    }

    /// <summary>
    /// Holds the provider after this one in the configured chain. A null value makes this the last
    /// sink.
    /// </summary>
    public IServerChannelSinkProvider Next
    {
      get { return _next; }
      set { _next = value; }
    }
  }
}

using System;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using Csla.Server;

namespace Csla.DataPortalClient
{ 
  /// <summary>
  /// Implements a client-side DataPortal for
  /// Remoting with HTTP and binary serialization
  /// with compression.
  /// </summary>
  public class CompressedRemotingProxy : RemotingProxyBase
  {
    /// <summary>
    /// Registers the compressed HTTP remoting channel.
    /// </summary>
    static CompressedRemotingProxy()
    {
      // Runs once per AppDomain, before the type is first used. A second channel registered with
      // this name would make RegisterChannel throw.
      Hashtable properties = new Hashtable();
      properties["name"] = "HttpCompressedBinary";
      // Default credentials are used only when no UserName is configured. Otherwise
      // RemotingProxyBase attaches explicit credentials to each proxy.
      if (ApplicationContext.AuthenticationType == "Windows" || AlwaysImpersonate)
        properties["useDefaultCredentials"] = (UserName == String.Empty);

      BinaryClientFormatterSinkProvider formatter =
        new BinaryClientFormatterSinkProvider();
      // The formatter serializes first, and the compression sink then works on the serialized
      // bytes. The server channel needs the matching compression sink to read them.
      formatter.Next = new CompressionClientChannelSinkProvider();

      // create a channel using the specified properties and formatters
      ChannelServices.RegisterChannel(
        new System.Runtime.Remoting.Channels.Http.HttpChannel(
        properties, formatter, null), EncryptChannel);
    }
  }

  /// <summary>
  /// Builds one CompressionClientChannelSink for each sink chain the channel creates.
  /// </summary>
  internal class CompressionClientChannelSinkProvider : IClientChannelSinkProvider
  {
    private IClientChannelSinkProvider _next;

    public CompressionClientChannelSinkProvider()
    {
      // This provider doesn't participate in URL-to-channel negotiation.
      // It creates sinks to process messages, but doesn't participate
      // in creating the channel.
    }

    /// <summary>
    /// This overload is used when the provider comes from remoting configuration. Its arguments are
    /// ignored.
    /// </summary>
    public CompressionClientChannelSinkProvider(
      IDictionary properties, ICollection contextData)
    {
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
    /// The channel requesting the sink chain
    /// </param>
    /// <param name="url">
    /// URL of the object being remotely invoked
    /// </param>
    /// <param name="remoteChannelData">
    /// Information from the server channel about which we have
    /// to be concerned.
    /// </param>
    public IClientChannelSink CreateSink(
      IChannelSender channel, string url, object remoteChannelData)
    {
      IClientChannelSink next = null;
      if (_next != null)
      {
        next = _next.CreateSink(channel, url, remoteChannelData);
        // If the rest of the chain cannot be built for this url, the whole chain is abandoned
        // rather than returning a sink with no successor.
        if (next == null)
          return null;
      }
      // With no next provider, the sink is created with a null next sink.
      return new CompressionClientChannelSink(next);
    }

    public IClientChannelSinkProvider Next
    {
      get { return _next; }
      set { _next = value; }
    }
  }
}

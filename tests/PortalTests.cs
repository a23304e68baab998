using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.ServiceModel;
using System.Threading;
using Csla.CompressedWcfPortalClient;
using Csla.DataPortalClient;
using Csla.Server;
using Csla.Server.Hosts;
using Xunit;

namespace Csla.Tests
{
  /// <summary>
  /// Does the host's part: serves the compressed remoting portal and the compressed WCF portal on
  /// the loopback addresses of the test settings.
  /// </summary>
  public sealed class PortalServers : IDisposable
  {
    private readonly HttpServerChannel _channel;
    private readonly ServiceHost _host;

    public PortalServers()
    {
      Uri remoting = new Uri(ConfigurationManager.AppSettings["RemotingPortalUrl"]);
      var formatter = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
      var properties = new Hashtable { ["name"] = "CompressedPortal", ["port"] = remoting.Port, ["bindTo"] = remoting.Host };
      _channel = new HttpServerChannel(properties, new CompressionServerChannelSinkProvider { Next = formatter });
      ChannelServices.RegisterChannel(_channel, false);
      RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingPortal), remoting.Segments[1], WellKnownObjectMode.SingleCall);

      Uri wcf = new Uri(ConfigurationManager.AppSettings["WcfPortalUrl"]);
      _host = new ServiceHost(typeof(CompressedWcfPortal), wcf);
      _host.AddServiceEndpoint(typeof(IWcfPortal), CompressedWcfPortalProxy.GetBinding(wcf.ToString()), "");
      // Mono's ServiceHost.Open leaves a transaction scope on the thread that calls it, which
      // would enlist the tests' database work; a thread of its own keeps it away from them.
      var open = new Thread(() => _host.Open());
      open.Start();
      open.Join();
    }

    public void Dispose()
    {
      _host.Close();
      ChannelServices.UnregisterChannel(_channel);
    }
  }

  public class PortalTests : IClassFixture<PortalServers>, IDisposable
  {
    public static readonly TheoryData<Type, string> Portals = new TheoryData<Type, string>
    {
      { typeof(CompressedRemotingProxy), "RemotingPortalUrl" },
      { typeof(CompressedWcfPortalProxy), "WcfPortalUrl" },
    };

    [Theory]
    [MemberData(nameof(Portals))]
    public void ObjectsAreSavedAndFetchedThroughThePortal(Type proxy, string urlSetting)
    {
      TestDatabase.ResetCacheControls();
      UsePortal(proxy, urlSetting);
      Assert.Equal("Hello World!", ((IDataPortalProxy)Activator.CreateInstance(proxy)).HelloWorld());
      SystemCacheControl row = SystemCacheControl.NewObject();
      row.CSLABusinessObjectName = "Csla.Tests.Remote";
      row = row.Save();
      Assert.False(row.IsNew);
      row.DisplayName = "Remote";
      row.Save();

      SystemCacheControls list = SystemCacheControls.GetList();
      Assert.Contains(list, r => r.CSLABusinessObjectName == "Csla.Tests.Remote" && r.DisplayName == "Remote");
      SystemCacheControl.DeleteObject("Csla.Tests.Remote");
      Assert.Empty(SystemCacheControls.GetList("Csla.Tests.Remote"));
    }

    [Theory]
    [MemberData(nameof(Portals))]
    public void AServerErrorReachesTheCaller(Type proxy, string urlSetting)
    {
      Type local = Assert.ThrowsAny<Exception>(() => SystemCacheControl.GetObject("Csla.Tests.Missing")).GetType();
      UsePortal(proxy, urlSetting);
      Assert.IsType(local, Record.Exception(() => SystemCacheControl.GetObject("Csla.Tests.Missing")));
    }

    [Fact]
    public void AnUpdateIsNotSentAgainAfterAWebError()
    {
      // A server that reads each request and drops the connection unanswered.
      var server = new TcpListener(IPAddress.Loopback, 0);
      server.Start();
      int requests = 0;
      var serve = new Thread(() =>
      {
        try
        {
          while (true)
            using (TcpClient client = server.AcceptTcpClient())
            {
              requests++;
              client.GetStream().Read(new byte[65536], 0, 65536);
            }
        }
        catch (SocketException) { }
      });
      serve.Start();
      ApplicationContext.DataPortalProxy = typeof(CompressedRemotingProxy).AssemblyQualifiedName;
      ApplicationContext.DataPortalUrl = new Uri("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/RemotingPortal.rem");

      Assert.ThrowsAny<Exception>(() => new Tool { Name = "Saw" }.Save());
      server.Stop();
      serve.Join();
      Assert.Equal(1, requests);
    }

    public void Dispose()
    {
      ApplicationContext.DataPortalProxy = null;
      ApplicationContext.DataPortalUrl = null;
      TestDatabase.ResetCacheControls();
    }

    private static void UsePortal(Type proxy, string urlSetting)
    {
      ApplicationContext.DataPortalProxy = proxy.AssemblyQualifiedName;
      ApplicationContext.DataPortalUrl = new Uri(ConfigurationManager.AppSettings[urlSetting]);
    }
  }
}

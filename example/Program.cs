using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.ServiceModel;
using System.Threading;
using Csla;
using Csla.CompressedWcfPortalClient;
using Csla.DataPortalClient;
using Csla.Server;
using Csla.Server.Hosts;

namespace CslaExample
{
  /// <summary>
  /// The example's own list: the cache loads it through its static GetList, which adds it to the cache.
  /// </summary>
  public class CountryList : List<string>
  {
    public static CountryList GetList()
    {
      var list = new CountryList { "Norway", "Chile", "Japan" };
      CSLACache.Add(typeof(CountryList).FullName, list);
      return list;
    }
  }

  /// <summary>
  /// Lists the cache control rows, adds one for <see cref="CountryList"/>, loads the cache and
  /// prints it, through the local data portal or a compressed one that it hosts on loopback.
  /// Usage: CslaExample.exe [local|remoting|wcf]
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      string portal = args.Length > 0 ? args[0] : "local";
      try
      {
        if (portal == "remoting")
          HostRemoting(new Uri(ConfigurationManager.AppSettings["RemotingPortalUrl"]));
        else if (portal == "wcf")
          HostWcf(new Uri(ConfigurationManager.AppSettings["WcfPortalUrl"]));
        else if (portal != "local")
          throw new ArgumentException("The portal is local, remoting or wcf, not " + portal + ".");
        Run(portal);
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error: " + ex.Message);
        return 1;
      }
    }

    private static void HostRemoting(Uri url)
    {
      var formatter = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
      var properties = new Hashtable { ["name"] = "CompressedPortal", ["port"] = url.Port, ["bindTo"] = url.Host };
      ChannelServices.RegisterChannel(new HttpServerChannel(properties, new CompressionServerChannelSinkProvider { Next = formatter }), false);
      RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingPortal), url.Segments[1], WellKnownObjectMode.SingleCall);
      UsePortal(typeof(CompressedRemotingProxy), url);
    }

    private static void HostWcf(Uri url)
    {
      var host = new ServiceHost(typeof(CompressedWcfPortal), url);
      host.AddServiceEndpoint(typeof(IWcfPortal), CompressedWcfPortalProxy.GetBinding(url.ToString()), "");
      // Mono's ServiceHost.Open leaves a transaction scope on the thread that calls it, which would
      // enlist the example's database work; a thread of its own keeps it away.
      var open = new Thread(() => host.Open());
      open.Start();
      open.Join();
      UsePortal(typeof(CompressedWcfPortalProxy), url);
    }

    private static void UsePortal(Type proxy, Uri url)
    {
      ApplicationContext.DataPortalProxy = proxy.AssemblyQualifiedName;
      ApplicationContext.DataPortalUrl = url;
      Console.WriteLine("Hosting the {0} portal at {1}", proxy.Name, url);
    }

    private static void Run(string portal)
    {
      Console.WriteLine("Data portal: " + portal);
      Console.WriteLine("Cache control rows: " + SystemCacheControls.GetList().Count);

      string name = typeof(CountryList).FullName;
      SystemCacheControl row = SystemCacheControl.NewObject();
      row.CSLABusinessObjectName = name;
      row.DisplayName = "Countries";
      row.Description = "The example's country list";
      row.ActiveIndicator = true;
      row.Save();
      Console.WriteLine("Added the cache control row " + name);
      try
      {
        CSLACache.Enable();
        CSLACache.Load();
        Console.WriteLine("Loaded the cache on " + CSLACache.LastLoadDate + ":");
        foreach (SystemCacheControlReadOnly item in CSLACache.GetCollection())
          Console.WriteLine("  {0} | {1} | cached: {2} | records: {3}",
            item.CSLABusinessObjectName, item.DisplayName, item.IsCached, item.NumberofRecordsCached);
      }
      finally
      {
        SystemCacheControl.DeleteObject(name);
        CSLACache.Disable();
        Console.WriteLine("Removed the row and disabled caching again");
      }
    }
  }
}

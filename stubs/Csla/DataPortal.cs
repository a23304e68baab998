// Stand-in for the business-object framework's data portal (client and server side) and its
// application context, which are not in this repository and not served by any package registry.
// Only the members that the library calls, written from those callers.
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using Csla.DataPortalClient;
using Csla.Server;

namespace Csla
{
  /// <summary>
  /// Marks a DataPortal_Xyz method that always runs in the caller's process.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RunLocalAttribute : Attribute
  {
  }

  public static class ApplicationContext
  {
    private static string _dataPortalProxy;
    private static Uri _dataPortalUrl;

    public static IPrincipal User
    {
      get { return Thread.CurrentPrincipal; }
      set { Thread.CurrentPrincipal = value; }
    }

    public static string AuthenticationType
    {
      get { return ConfigurationManager.AppSettings["CslaAuthentication"] ?? "Csla"; }
    }

    /// <summary>
    /// The proxy type name from appSetting CslaDataPortalProxy ("Local" when absent), unless a
    /// program sets another at run time.
    /// </summary>
    public static string DataPortalProxy
    {
      get { return _dataPortalProxy ?? ConfigurationManager.AppSettings["CslaDataPortalProxy"] ?? "Local"; }
      set { _dataPortalProxy = value; }
    }

    /// <summary>
    /// The server address from appSetting CslaDataPortalUrl, unless a program sets another at
    /// run time.
    /// </summary>
    public static Uri DataPortalUrl
    {
      get { return _dataPortalUrl ?? new Uri(ConfigurationManager.AppSettings["CslaDataPortalUrl"]); }
      set { _dataPortalUrl = value; }
    }
  }

  /// <summary>
  /// Client side of the data portal: hands each call to the configured proxy.
  /// </summary>
  public static class DataPortal
  {
    private static readonly IDataPortalProxy _localProxy = new LocalProxy();
    private static readonly object _lock = new object();
    private static IDataPortalProxy _proxy;
    private static string _proxyName;

    public static T Create<T>()
    {
      return (T)GetProxy(IsRunLocal(typeof(T), "DataPortal_Create")).Create(typeof(T), null, Context()).ReturnObject;
    }

    public static T Fetch<T>(object criteria)
    {
      return (T)GetProxy(false).Fetch(criteria, Context()).ReturnObject;
    }

    public static object Update(object obj)
    {
      return GetProxy(false).Update(obj, Context()).ReturnObject;
    }

    public static void Delete(object criteria)
    {
      GetProxy(false).Delete(criteria, Context());
    }

    private static DataPortalContext Context()
    {
      // With Windows authentication the server runs as its own user, so no principal is sent.
      return new DataPortalContext(ApplicationContext.AuthenticationType == "Windows" ? null : ApplicationContext.User);
    }

    private static bool IsRunLocal(Type objectType, string methodName)
    {
      MethodInfo method = objectType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      return method != null && method.IsDefined(typeof(RunLocalAttribute), true);
    }

    private static IDataPortalProxy GetProxy(bool runLocal)
    {
      string name = ApplicationContext.DataPortalProxy;
      if (runLocal || name == "Local")
        return _localProxy;
      lock (_lock)
      {
        if (name != _proxyName)
        {
          _proxy = (IDataPortalProxy)Activator.CreateInstance(Type.GetType(name, true));
          _proxyName = name;
        }
        return _proxy;
      }
    }
  }
}

namespace Csla.DataPortalClient
{
  public interface IDataPortalProxy : IDataPortalServer
  {
    bool IsServerRemote { get; }
  }

  /// <summary>
  /// Runs the server side of the data portal in the caller's process.
  /// </summary>
  public class LocalProxy : Server.DataPortal, IDataPortalProxy
  {
    public bool IsServerRemote
    {
      get { return false; }
    }
  }
}

namespace Csla.Server
{
  public interface IDataPortalServer
  {
    DataPortalResult Create(Type objectType, object criteria, DataPortalContext context);
    DataPortalResult Fetch(object criteria, DataPortalContext context);
    DataPortalResult Update(object obj, DataPortalContext context);
    DataPortalResult Delete(object criteria, DataPortalContext context);
    string HelloWorld();
  }

  /// <summary>
  /// What the client sends with each call: the caller's principal.
  /// </summary>
  [Serializable]
  public class DataPortalContext
  {
    private readonly IPrincipal _principal;

    public DataPortalContext(IPrincipal principal)
    {
      _principal = principal;
    }

    public IPrincipal Principal
    {
      get { return _principal; }
    }
  }

  [Serializable]
  public class DataPortalResult
  {
    private readonly object _returnObject;

    public DataPortalResult(object returnObject)
    {
      _returnObject = returnObject;
    }

    public object ReturnObject
    {
      get { return _returnObject; }
    }
  }

  /// <summary>
  /// Server side of the data portal: creates the business object and calls its DataPortal_Xyz
  /// method. The object type is the type that declares the criteria class.
  /// </summary>
  public class DataPortal : IDataPortalServer
  {
    public DataPortalResult Create(Type objectType, object criteria, DataPortalContext context)
    {
      SetUser(context);
      object obj = Activator.CreateInstance(objectType, true);
      Invoke(obj, "DataPortal_Create", criteria == null ? new object[0] : new[] { criteria });
      return new DataPortalResult(obj);
    }

    public DataPortalResult Fetch(object criteria, DataPortalContext context)
    {
      SetUser(context);
      object obj = Activator.CreateInstance(criteria.GetType().DeclaringType, true);
      Invoke(obj, "DataPortal_Fetch", criteria);
      Core.BusinessBase root = obj as Core.BusinessBase;
      if (root != null)
        root.MarkOld();
      return new DataPortalResult(obj);
    }

    public DataPortalResult Update(object obj, DataPortalContext context)
    {
      SetUser(context);
      Core.BusinessBase bo = obj as Core.BusinessBase;
      if (bo == null)
        Invoke(obj, "DataPortal_Update");
      else if (bo.IsDeleted)
      {
        if (!bo.IsNew)
          Invoke(obj, "DataPortal_DeleteSelf");
        bo.MarkNew();
      }
      else
      {
        Invoke(obj, bo.IsNew ? "DataPortal_Insert" : "DataPortal_Update");
        bo.MarkOld();
      }
      return new DataPortalResult(obj);
    }

    public DataPortalResult Delete(object criteria, DataPortalContext context)
    {
      SetUser(context);
      object obj = Activator.CreateInstance(criteria.GetType().DeclaringType, true);
      Invoke(obj, "DataPortal_Delete", criteria);
      return new DataPortalResult(null);
    }

    public string HelloWorld()
    {
      return "Hello World!";
    }

    private static void SetUser(DataPortalContext context)
    {
      if (ApplicationContext.AuthenticationType == "Csla" && context.Principal != null)
        ApplicationContext.User = context.Principal;
    }

    /// <summary>
    /// Calls the named method whose parameters take the arguments; an exception it throws
    /// reaches the caller as it is.
    /// </summary>
    private static void Invoke(object target, string methodName, params object[] args)
    {
      MethodInfo method = target.GetType()
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length
          && m.GetParameters().Select((p, i) => p.ParameterType.IsInstanceOfType(args[i])).All(fits => fits));
      if (method == null)
        throw new NotSupportedException(target.GetType().Name + " has no " + methodName + " method for these arguments.");
      try
      {
        method.Invoke(target, args);
      }
      catch (TargetInvocationException ex)
      {
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
      }
    }
  }
}

namespace Csla.Server.Hosts
{
  /// <summary>
  /// Serves the data portal over .NET remoting.
  /// </summary>
  public class RemotingPortal : MarshalByRefObject, IDataPortalServer
  {
    private readonly Server.DataPortal _portal = new Server.DataPortal();

    public DataPortalResult Create(Type objectType, object criteria, DataPortalContext context) { return _portal.Create(objectType, criteria, context); }
    public DataPortalResult Fetch(object criteria, DataPortalContext context) { return _portal.Fetch(criteria, context); }
    public DataPortalResult Update(object obj, DataPortalContext context) { return _portal.Update(obj, context); }
    public DataPortalResult Delete(object criteria, DataPortalContext context) { return _portal.Delete(criteria, context); }
    public string HelloWorld() { return _portal.HelloWorld(); }
  }
}

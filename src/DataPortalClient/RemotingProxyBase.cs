using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Csla.Server;
using Csla.Server.Hosts;

namespace Csla.DataPortalClient
{
  /// <summary>
  /// Implements a remote <see cref="IDataPortalProxy">data portal proxy</see> for
  /// Remoting.
  /// </summary>
  public class RemotingProxyBase : IDataPortalProxy, Csla.Server.IDataPortalServer
  {
    #region DataPortalServer stuff

    /// <summary>
    /// The cached remoting proxy is reused until DataPortalUrl changes.
    /// </summary>
    private IDataPortalServer _portal;
    /// <summary>
    /// Gets the remote data portal (<see cref="IDataPortalServer">Server</see>).
    /// </summary>
    private IDataPortalServer Portal
    {
      get
      {
        // The address is compared as a string, so a url changed at runtime gets a new proxy. The
        // first access always builds one because LastPortalAddr starts empty.
        if (LastPortalAddr != ApplicationContext.DataPortalUrl.ToString())
        {
          LastPortalAddr = ApplicationContext.DataPortalUrl.ToString();
          // GetObject builds a proxy without contacting the server. Connection errors appear on
          // the first call.
          _portal = (IDataPortalServer)Activator.GetObject(
              typeof(RemotingPortal), ApplicationContext.DataPortalUrl.ToString());
          // Explicit credentials are attached to this proxy's sink only when UserName is set. This
          // matches useDefaultCredentials being false in the compressed channel.
          if (UserName != String.Empty)
          {
            NetworkCredential netCred = new NetworkCredential(
              UserName, Password, Domain);
            System.Collections.IDictionary sinkProperties =
              ChannelServices.GetChannelSinkProperties(_portal);
            sinkProperties["credentials"] = netCred;
          }
        }
        return _portal;
      }
    }

    /// <summary>
    /// Create a new object.
    /// </summary>
    /// <param name="objectType">Type of business object to create.</param>
    /// <param name="criteria">Criteria that should be used to create the object.</param>
    /// <param name="context">Context data from the client.</param>
    public DataPortalResult Create(Type objectType, object criteria, DataPortalContext context)
    {
      try
      {
        return Portal.Create(objectType, criteria, context);
      }
      catch (WebException)
      {
        // Sent once more after a WebException. A second failure propagates to the caller.
        return Portal.Create(objectType, criteria, context);
      }
    }

    /// <summary>
    /// Get an existing object.
    /// </summary>
    /// <param name="criteria">Criteria that should be used to get the object.</param>
    /// <param name="context">Context data from the client.</param>
    public DataPortalResult Fetch(object criteria, DataPortalContext context)
    {
      try
      {
        return Portal.Fetch(criteria, context);
      }
      catch (WebException)
      {
        // Sent once more after a WebException, as in Create.
        return Portal.Fetch(criteria, context);
      }
    }

    /// <summary>
    /// Update an existing object.
    /// </summary>
    /// <param name="obj">Business object to update to the database.</param>
    /// <param name="context">Context data from the client.</param>
    public DataPortalResult Update(object obj, DataPortalContext context)
    {
      // Not sent again after a web error: the server may already have applied the update.
      return Portal.Update(obj, context);
    }

    /// <summary>
    /// Delete an object from the database.
    /// </summary>
    /// <param name="criteria">Criteria that should be used to delete the object.</param>
    /// <param name="context">Context data from the client.</param>
    public DataPortalResult Delete(object criteria, DataPortalContext context)
    {
      try
      {
        return Portal.Delete(criteria, context);
      }
      catch (WebException)
      {
        // Sent once more after a WebException, as in Create.
        return Portal.Delete(criteria, context);
      }
    }

    /// <summary>
    /// Gets a value indicating whether
    /// the data portal server is remote.
    /// </summary>
    public bool IsServerRemote
    {
      get { return true; }
    }
    /// <summary>
    /// Gets the last address used for the Portal
    /// </summary>
    private string LastPortalAddr = String.Empty;

    #endregion

    /// <summary>
    /// Test the connection to the server.
    /// </summary>
    public string HelloWorld()
    {
      return Portal.HelloWorld();
    }

    #region Client-side Security

    /// <summary>
    /// These fields are static, so every proxy in the AppDomain shares them. A loaded value is
    /// cached for later reads.
    /// </summary>
    private static string _userName = String.Empty;
    private static string _password = String.Empty;
    private static string _domain = String.Empty;

    /// <summary>
    /// Gets a value indicating whether the portal should
    /// always force impersonation for Windows credentials.
    /// </summary>
    /// <remarks>
    /// Default is <see langword="false"/>.<br/>
    /// The value is loaded from the AlwaysImpersonate
    /// application setting.
    /// </remarks>
    protected static bool AlwaysImpersonate
    {
      get
      {
        // Only the exact lowercase string "true" enables this. "True" counts as false.
        return ConfigurationManager.AppSettings["AlwaysImpersonate"] == "true";
      }
    }

    /// <summary>
    /// Indicates if communication between client and
    /// server should be encrypted.
    /// </summary>
    protected static bool EncryptChannel
    {
      get
      {
        // Same exact "true" rule. It is read when the compressed channel is registered.
        return ConfigurationManager.AppSettings["CslaEncryptRemoting"] == "true";
      }
    }

    /// <summary>
    /// Gets the user name for client-side
    /// RemotingPrincipal credentials.
    /// </summary>
    /// <remarks>
    /// The value is loaded from the UserName
    /// application setting.
    /// </remarks>
    protected static string UserName
    {
      get
      {
        // An empty string means not yet loaded. A missing setting stores null, which stops further
        // reloads.
        if (_userName == String.Empty)
          _userName = ConfigurationManager.AppSettings["UserName"];
        // A missing setting is reported as String.Empty, so callers can compare against it.
        if (_userName != null)
          return _userName;
        return String.Empty;
      }
    }

    /// <summary>
    /// Gets the password for client-side
    /// RemotingPrincipal credentials.
    /// </summary>
    /// <remarks>
    /// This is used only with IIS.
    /// 
    /// The value is loaded from the Password
    /// application setting.
    /// </remarks>
    protected static string Password
    {
      get
      {
        if (_password == string.Empty)
        {

          // Unlike UserName, a missing setting is cached and returned as null.
          _password = ConfigurationManager.AppSettings["Password"];

        }
        return _password;
      }
    }

    /// <summary>
    /// Gets the Windows domain for client-side
    /// RemotingPrincipal credentials.
    /// </summary>
    /// <remarks>
    /// This is used only with IIS.
    /// 
    /// The value is loaded from the Domain
    /// application setting.
    /// </remarks>
    protected static string Domain
    {
      get
      {
        if (_domain == string.Empty)
        {

          // Unlike UserName, a missing setting is cached and returned as null.
          _domain = ConfigurationManager.AppSettings["Domain"];

        }
        return _domain;
      }
    }

    #endregion
  }
}

/*
 * Client side of the compressed WCF data portal. Each of the four operations packs its arguments
 * into the matching CompressedWcfPortal request class, serializes and gzips it through
 * Compression.SerializeAndCompress, sends the bytes over a fresh WcfPortalClient, and decompresses
 * the reply. The server replies with either a DataPortalResult or the Exception it caught, so each
 * operation rethrows an exception locally and casts anything else. GetBinding builds the
 * binary-encoded HTTP or HTTPS binding that GetClient uses against
 * ApplicationContext.DataPortalUrl.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Csla.Server;
using Csla.Server.Hosts;
using Csla;
using Csla.Data;

namespace Csla.DataPortalClient
{
  public class CompressedWcfPortalProxy : IDataPortalProxy, Server.IDataPortalServer
  {
    /// <summary>
    /// Reads the portal URL on every call, so a changed ApplicationContext.DataPortalUrl takes
    /// effect on the next operation. The caller's using block owns and disposes the returned
    /// client.
    /// </summary>
    private Csla.CompressedWcfPortalClient.WcfPortalClient GetClient()
    {
      string uri = ApplicationContext.DataPortalUrl.ToString();

      Binding bind = GetBinding(uri);
      EndpointAddress endpointAdd = new System.ServiceModel.EndpointAddress(uri);
      return new Csla.CompressedWcfPortalClient.WcfPortalClient(bind, endpointAdd);
    }

    #region Data Access

    /// <summary>
    /// Create a new object.
    /// </summary>
    /// <param name="objectType">Type of business object to create.</param>
    /// <param name="criteria">Criteria that should be used to create the object.</param>
    /// <param name="context">Context data from the client.</param>
    public Server.DataPortalResult Create(Type objectType, object criteria, Server.DataPortalContext context)
    {
      object result;
      CompressedWcfPortal.CreateRequest request = new CompressedWcfPortal.CreateRequest() { ObjectType = objectType, Criteria = criteria, Context = context };
      using (CompressedWcfPortalClient.WcfPortalClient client = GetClient())
      {
        byte[] requestData = Compression.SerializeAndCompress(request);
        // The reply is decompressed while the client is still open, before the using block
        // disposes it. No binder is passed here, so the formatter resolves the reply's types
        // without one.
        result = Compression.DecompressAndDeserialize(client.Create(requestData));
      }


      // Null reply bytes come back from DecompressAndDeserialize as null, which is not an
      // Exception, so the cast yields a null DataPortalResult.
      if (result is Exception)
        throw (Exception)result;
      else
        return (Server.DataPortalResult)result;
    }

    /// <summary>
    /// Get an existing object.
    /// </summary>
    /// <param name="criteria">Criteria that should be used to get the object.</param>
    /// <param name="context">Context data from the client.</param>
    public Server.DataPortalResult Fetch(object criteria, Server.DataPortalContext context)
    {
      object result;
      CompressedWcfPortal.FetchRequest request = new CompressedWcfPortal.FetchRequest() { Criteria = criteria, Context = context };
      using (CompressedWcfPortalClient.WcfPortalClient client = GetClient())
      {
        byte[] requestData = Compression.SerializeAndCompress(request);
        result = Compression.DecompressAndDeserialize(client.Fetch(requestData));
      }


      if (result is Exception)
        throw (Exception)result;
      else
        return (Server.DataPortalResult)result;
    }

    /// <summary>
    /// Update an existing object.
    /// </summary>
    /// <param name="obj">Business object to update to the database.</param>
    /// <param name="context">Context data from the client.</param>
    public Server.DataPortalResult Update(object obj, Server.DataPortalContext context)
    {
      object result;
      CompressedWcfPortal.UpdateRequest request = new CompressedWcfPortal.UpdateRequest() { Object = obj, Context = context };
      using (CompressedWcfPortalClient.WcfPortalClient client = GetClient())
      {
        byte[] requestData = Compression.SerializeAndCompress(request);
        result = Compression.DecompressAndDeserialize(client.Update(requestData));
      }


      if (result is Exception)
        throw (Exception)result;
      else
        return (Server.DataPortalResult)result;
    }

    /// <summary>
    /// Delete an object from the database.
    /// </summary>
    /// <param name="criteria">Criteria that should be used to delete the object.</param>
    /// <param name="context">Context data from the client.</param>
    public Server.DataPortalResult Delete(object criteria, Server.DataPortalContext context)
    {
      object result;
      CompressedWcfPortal.DeleteRequest request = new CompressedWcfPortal.DeleteRequest() { Criteria = criteria, Context = context };
      using (CompressedWcfPortalClient.WcfPortalClient client = GetClient())
      {
        byte[] requestData = Compression.SerializeAndCompress(request);
        result = Compression.DecompressAndDeserialize(client.Delete(requestData));
      }


      if (result is Exception)
        throw (Exception)result;
      else
        return (Server.DataPortalResult)result;
    }

    #endregion

    public bool IsServerRemote
    {
      get { return true; }
    }

    /// <summary>
    /// Answers locally with a fixed string and does not contact the server.
    /// </summary>
    public string HelloWorld()
    {
      return "Hello World!";
    }

    /// <summary>
    /// Returns null for a null or empty URI. Otherwise it returns a CustomBinding of binary message
    /// encoding over HTTP or HTTPS, with timeouts defaulting to 30 seconds for open and close and
    /// 300 seconds (five minutes) for send and receive.
    /// </summary>
    public static System.ServiceModel.Channels.Binding GetBinding(
      string absoluteUri,
      int openTimeoutSeconds = 30,
      int closeTimeoutSeconds = 30,
      int sendTimeoutSeconds = 300,
      int receiveTimeoutSeconds = 300
    )
    {
      System.ServiceModel.Channels.Binding ret = null;

      if (!string.IsNullOrEmpty(absoluteUri))
      {
        bool useHTTPS = absoluteUri.ToLower().StartsWith("https");

        List<BindingElement> bindingElements = new List<BindingElement>();

        BinaryMessageEncodingBindingElement encoding = new BinaryMessageEncodingBindingElement();
        // The compressed payload travels as a single byte array, so MaxArrayLength must cover its
        // full length; the name table stays at 16384 characters.
        encoding.ReaderQuotas.MaxArrayLength = int.MaxValue;
        encoding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
        encoding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
        encoding.ReaderQuotas.MaxNameTableCharCount = 16384;
        // The encoding element goes in before the transport, because CustomBinding needs the
        // transport element last.
        bindingElements.Add(encoding);

        if (useHTTPS)
        {
          // Both transports raise the message size limits to int.MaxValue so that large compressed
          // results are not rejected on receipt.
          bindingElements.Add(new HttpsTransportBindingElement() { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });
        }
        else
        {
          bindingElements.Add(new HttpTransportBindingElement() { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });
        }

        ret = new CustomBinding(bindingElements)
        {
          OpenTimeout = TimeSpan.FromSeconds(openTimeoutSeconds),
          CloseTimeout = TimeSpan.FromSeconds(closeTimeoutSeconds),
          SendTimeout = TimeSpan.FromSeconds(sendTimeoutSeconds),
          ReceiveTimeout = TimeSpan.FromSeconds(receiveTimeoutSeconds)
        };
      }

      return ret;
    }
  }
}

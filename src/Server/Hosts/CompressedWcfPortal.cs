/*
 * Server side of the compressed WCF contract. Each operation decompresses and deserializes the
 * request bytes with SafeBinder.CMBinder as binder, casts them to its request class, and hands the
 * fields to a new DataPortal. Whatever comes back, or the exception caught instead, is serialized
 * and gzipped as the reply, which the client proxy either rethrows or casts to DataPortalResult.
 * The four nested request classes are the serializable carriers both sides build, and their
 * Dispose drops every field reference.
 */
using System;
using System.ServiceModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Csla.Server;
using Csla.CompressedWcfPortalClient;

namespace Csla.Server.Hosts
{
  public class CompressedWcfPortal : IWcfPortal
  {
    public byte[] Create(byte[] requestData)
    {
      // The binder is passed to DecompressAndDeserialize so that type resolution for the incoming
      // graph goes through it. The cast sits outside the try, so an InvalidCastException from
      // bytes holding another class escapes the method instead of becoming the reply.
      CreateRequest request = (CreateRequest)Compression.DecompressAndDeserialize(requestData, SafeBinder.CMBinder);
      DataPortal portal = new DataPortal();

      object result;
      try
      {
        // If requestData was null, request is null. Reading its property then throws
        // NullReferenceException inside the try, and that exception becomes the reply.
        result = portal.Create(request.ObjectType, request.Criteria, request.Context);
        request.Dispose();
      }
      catch (Exception e)
      {
        // Every exception is caught and returned as the result, so the client receives a server
        // failure as a deserialized object rather than a failed call.
        result = e;
      }
      request = null;

      // The result is serialized before Dispose runs, so the reply bytes are fixed before the
      // result's own Dispose can change it.
      byte[] returnData = Compression.SerializeAndCompress(result);
      if (result is IDisposable)
        ((IDisposable)result).Dispose();

      return returnData;
    }

    public byte[] Fetch(byte[] requestData)
    {
      FetchRequest request = (FetchRequest)Compression.DecompressAndDeserialize(requestData, SafeBinder.CMBinder);
      DataPortal portal = new DataPortal();

      object result;
      try
      {
        result = portal.Fetch(request.Criteria, request.Context);
        request.Dispose();
      }
      catch (Exception e)
      {
        result = e;
      }
      request = null;

      byte[] returnData = Compression.SerializeAndCompress(result);
      if (result is IDisposable)
        ((IDisposable)result).Dispose();
      result = null;

      return returnData;
    }

    public byte[] Update(byte[] requestData)
    {
      UpdateRequest request = (UpdateRequest)Compression.DecompressAndDeserialize(requestData, SafeBinder.CMBinder);
      DataPortal portal = new DataPortal();

      object result;
      try
      {
        result = portal.Update(request.Object, request.Context);
        request.Dispose();
      }
      catch (Exception e)
      {
        result = e;
      }
      request = null;

      byte[] returnData = Compression.SerializeAndCompress(result);
      if (result is IDisposable)
        ((IDisposable)result).Dispose();
      result = null;

      return returnData;
    }

    public byte[] Delete(byte[] requestData)
    {
      DeleteRequest request = (DeleteRequest)Compression.DecompressAndDeserialize(requestData, SafeBinder.CMBinder);
      DataPortal portal = new DataPortal();

      object result;
      try
      {
        result = portal.Delete(request.Criteria, request.Context);
        request.Dispose();
      }
      catch (Exception e)
      {
        result = e;
      }
      request = null;

      byte[] returnData = Compression.SerializeAndCompress(result);
      if (result is IDisposable)
        ((IDisposable)result).Dispose();
      result = null;

      return returnData;
    }

    /// <summary>
    /// The client proxy builds these same classes, and BinaryFormatter needs the [Serializable]
    /// marking to carry them across the wire.
    /// </summary>
    [Serializable()]
    public class CreateRequest : IDisposable
    {
      private Type _objectType;
      /// <summary>
      /// Gets or sets the business object type.
      /// </summary>
      /// <value>The business object type.</value>
      public Type ObjectType
      {
        get { return _objectType; }
        set { _objectType = value; }
      }

      private object _criteria;
      /// <summary>
      /// Gets or sets the criteria parameter value.
      /// </summary>
      public object Criteria
      {
        get { return _criteria; }
        set { _criteria = value; }
      }

      private DataPortalContext _context;
      /// <summary>
      /// Gets or sets the DataPortalContext for the request.
      /// </summary>
      public DataPortalContext Context
      {
        get { return _context; }
        set { _context = value; }
      }

      /// <summary>
      /// Clears the references so that the type, criteria and context can be collected while the
      /// request object is still reachable. It is called only after the portal call returns without
      /// throwing.
      /// </summary>
      public void Dispose()
      {
        _objectType = null;
        _criteria = null;
        _context = null;
      }
    }

    [Serializable()]
    public class FetchRequest : IDisposable
    {
      private object _criteria;
      /// <summary>
      /// Gets or sets the criteria parameter value.
      /// </summary>
      public object Criteria
      {
        get { return _criteria; }
        set { _criteria = value; }
      }

      private DataPortalContext _context;
      /// <summary>
      /// Gets or sets the DataPortalContext for the request.
      /// </summary>
      public DataPortalContext Context
      {
        get { return _context; }
        set { _context = value; }
      }

      public void Dispose()
      {
        _criteria = null;
        _context = null;
      }
    }

    /// <summary>
    /// Carries the whole business object for Update, where the other requests carry criteria.
    /// </summary>
    [Serializable()]
    public class UpdateRequest : IDisposable
    {
      private object _object;
      /// <summary>
      /// Gets or sets the BusinessBase object.
      /// </summary>
      public object Object
      {
        get { return _object; }
        set { _object = value; }
      }

      private DataPortalContext _context;
      /// <summary>
      /// Gets or sets the DataPortalContext for the request.
      /// </summary>
      public DataPortalContext Context
      {
        get { return _context; }
        set { _context = value; }
      }

      public void Dispose()
      {
        _object = null;
        _context = null;
      }
    }

    [Serializable()]
    public class DeleteRequest : IDisposable
    {
      private object _criteria;
      /// <summary>
      /// Gets or sets the criteria parameter value.
      /// </summary>
      public object Criteria
      {
        get { return _criteria; }
        set { _criteria = value; }
      }

      private DataPortalContext _context;
      /// <summary>
      /// Gets or sets the DataPortalContext for the request.
      /// </summary>
      public DataPortalContext Context
      {
        get { return _context; }
        set { _context = value; }
      }

      public void Dispose()
      {
        _criteria = null;
        _context = null;
      }
    }
  }
}

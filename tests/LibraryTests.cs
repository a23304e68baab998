using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Csla.Data;
using Csla.Linq;
using Csla.Security;
using Csla.Server.Hosts;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Xunit;

namespace Csla.Tests
{
  [Serializable]
  public class Tool : ExtendedBusinessBase<Tool>
  {
    private string _name = string.Empty;

    public string LastCall { get; private set; }

    public string Name
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _name; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _name = value; PropertyHasChanged(); }
    }

    public override object GetIdValue() { return _name; }
    protected override void DataPortal_Insert() { LastCall = "Insert"; }
    protected override void DataPortal_Update() { LastCall = "Update"; }
  }

  public class ToolList : BusinessListLightBase<ToolList, Tool> { }

  public class ToolNames : ReadOnlyListLightBase<ToolNames, string> { }

  public class CacheControlBox : ExtendedBusinessListBase<CacheControlBox, SystemCacheControl> { }

  public class Fruit
  {
    public string Name { get; set; }
  }

  public class Widget
  {
    [Description("size")]
    public virtual int Size { get; set; }
  }

  public class LabelledWidget : Widget
  {
    [Category("Layout")]
    public override int Size { get; set; }
  }

  [Serializable]
  public class TrustedNote
  {
    public string Text = "note";
  }

  public class LibraryTests
  {
    [Fact]
    public void CompressStreamRoundTripsAndNullObjectsStayNull()
    {
      byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("stream ", 100)));
      using (MemoryStream compressed = Compression.CompressStream(new MemoryStream(data)))
      {
        Assert.True(compressed.Length < data.Length);
        Assert.Equal(data, Compression.DecompressStream(compressed).ToArray());
      }
      Assert.Null(Compression.SerializeAndCompress(null));
      Assert.Null(Compression.DecompressAndDeserialize(null));
    }

    [Fact]
    public void SafeDataRecordGivesValuesAndDefaultsForNulls()
    {
      var table = new DataTable();
      table.Columns.Add("Name", typeof(string));
      table.Columns.Add("Count", typeof(int));
      table.Columns.Add("Id", typeof(Guid));
      table.Columns.Add("Active", typeof(bool));
      Guid id = Guid.NewGuid();
      table.Rows.Add("Drill", 3, id, true);
      table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

      using (IDataReader reader = table.CreateDataReader())
      {
        var record = new SafeDataRecord(reader);
        reader.Read();
        Assert.Equal(new object[] { "Drill", 3, id, true }, new object[] { record.GetString("Name"), record.GetInt32("Count"), record.GetGuid("Id"), record.GetBoolean("Active") });
        reader.Read();
        Assert.Equal(new object[] { "", 0, Guid.Empty, false }, new object[] { record.GetString("Name"), record.GetInt32("Count"), record.GetGuid("Id"), record.GetBoolean("Active") });
      }
    }

    [Fact]
    public void FiltersFindTheirPropertyAndDefaultToStartsWith()
    {
      FilterProvider any = (item, filter) => true;
      var filters = new Filters<Fruit>();
      filters.AddFilter("Name", "Ap", null);
      filters.AddFilter("Colour", "red", any);
      Assert.Equal(2, filters.Count);

      Filter byName = filters.GetFilter(0);
      Assert.Equal("Name", byName.Property.Name);
      Assert.True(byName.Provider("Apple", byName.FilterValue));
      Assert.False(byName.Provider("Pear", byName.FilterValue));
      Assert.Null(filters.GetFilter(1).Property);
      Assert.Same(any, filters.GetFilter(1).Provider);

      filters.ClearFilters();
      Assert.Equal(0, filters.Count);
    }

    [Fact]
    public void LightListsAreNeverBusyAndKeepNoHandlers()
    {
      var tools = new ToolList();
      tools.BusyChanged += (sender, e) => { };
      tools.UnhandledAsyncException += (sender, e) => { };
      FieldInfo handlers = typeof(BusinessListBase<ToolList, Tool>).GetField("BusyChanged", BindingFlags.Instance | BindingFlags.NonPublic);
      Assert.Null(handlers.GetValue(tools));
      Assert.False(tools.IsBusy || tools.IsSelfBusy);

      var names = new ToolNames();
      Assert.False(names.IsBusy || names.IsSelfBusy);
    }

    [Fact]
    public void ExtendedObjectsStartAsChildrenAndSaveAsUpdatesOnceMarkedOld()
    {
      var tool = new Tool();
      Assert.True(tool.IsChild);
      tool.Name = "Drill";
      Assert.Equal("Insert", tool.Save().LastCall);

      var known = new Tool();
      known.MarkAsOldObject();
      known.Name = "Saw";
      Assert.Equal("Update", known.Save().LastCall);
    }

    [Fact]
    public void ExtendedListsAllowEditNewAndRemove()
    {
      var box = new CacheControlBox();
      Assert.True(box.AllowEdit && box.AllowNew && box.AllowRemove);
    }

    [Fact]
    public void SafeBinderRefusesAndLogsUntrustedTypes()
    {
      var formatter = new BinaryFormatter { Binder = SafeBinder.CMBinder };
      var trusted = new ArrayList { "a", 1 };
      Assert.Equal(trusted, (ArrayList)formatter.Deserialize(Serialize(trusted)));

      var log = new StringWriter();
      var listener = new TextWriterTraceListener(log);
      Trace.Listeners.Add(listener);
      try
      {
        Exception refused = Assert.ThrowsAny<Exception>(() => formatter.Deserialize(Serialize(new Version(1, 2))));
        Assert.Equal("Untrusted type encountered: System.Version", refused.Message);
      }
      finally
      {
        Trace.Listeners.Remove(listener);
      }
      Assert.Contains("Untrusted type encountered: System.Version", log.ToString());

      // Untrusted type arguments, delegates and reflection members are refused; built-in arguments pass.
      Assert.Empty((Dictionary<string, int>)formatter.Deserialize(Serialize(new Dictionary<string, int>())));
      foreach (object untrusted in new object[] { new Dictionary<string, Version>(), new Comparison<string>(string.Compare), typeof(string).GetMethod("Trim", Type.EmptyTypes) })
        Assert.StartsWith("Untrusted type encountered", Assert.ThrowsAny<Exception>(() => formatter.Deserialize(Serialize(untrusted))).Message);
      // The WCF portal host reads requests through the binder.
      Assert.Equal("Untrusted type encountered: System.Version", Assert.ThrowsAny<Exception>(() =>
        new CompressedWcfPortal().Fetch(Compression.SerializeAndCompress(new Version(1, 2)))).Message);
    }

    [Fact]
    public void LoadTrustedTypesAddsTheConfiguredNamespaces()
    {
      var binder = new SafeBinder();
      var formatter = new BinaryFormatter { Binder = binder };
      Assert.ThrowsAny<Exception>(() => formatter.Deserialize(Serialize(new TrustedNote())));

      binder.LoadTrustedTypes();
      Assert.IsType<TrustedNote>(formatter.Deserialize(Serialize(new TrustedNote())));
      Assert.ThrowsAny<Exception>(() => formatter.Deserialize(Serialize(new Version(1, 2))));
    }

    [Fact]
    public void SafeBinderRefusesNothingWhenTrustedDeserializationIsOff()
    {
      Assert.Equal(new Version(1, 2), AlternateDomain.Run(() =>
        new BinaryFormatter { Binder = SafeBinder.CMBinder }.Deserialize(Serialize(new Version(1, 2)))));
    }

    [Fact]
    public void SignedDataVerifiesAndTamperedDataDoesNot()
    {
      byte[] data = Encoding.UTF8.GetBytes("portal payload");
      byte[] signed = WSDataPortalVerifier.SignData(data);
      Assert.Equal(4 + BitConverter.ToInt32(signed, 0) + data.Length, signed.Length);

      byte[] verified;
      Assert.True(WSDataPortalVerifier.VerifyData(signed, out verified));
      Assert.Equal(data, verified);
      signed[signed.Length - 1] ^= 1;
      Assert.False(WSDataPortalVerifier.VerifyData(signed, out verified));

      // The same key in the traditional "RSA PRIVATE KEY" form signs too.
      var traditional = new StringWriter();
      new PemWriter(traditional).WriteObject((AsymmetricKeyParameter)new PemReader(File.OpenText("signing-key.pem")).ReadObject());
      Assert.StartsWith("-----BEGIN RSA PRIVATE KEY-----", traditional.ToString());
      byte[] signature = WSDataPortalVerifier.GetRSAProviderFromPem(traditional.ToString(), null).SignData(data, SHA256.Create());
      Assert.True(WSDataPortalVerifier.VerifySignedHash(data, signature, "signing-cert.pem"));
    }

    [Fact]
    public void UnconfiguredSigningPassesDataThrough()
    {
      Assert.Equal(Encoding.UTF8.GetBytes("portal payload"), AlternateDomain.Run(() =>
      {
        byte[] verified;
        byte[] signed = WSDataPortalVerifier.SignData(Encoding.UTF8.GetBytes("portal payload"));
        return WSDataPortalVerifier.VerifyData(signed, out verified) ? verified : null;
      }));
    }

    [Fact]
    public void PropertyCacheReturnsInheritedAttributesAndFiltersByType()
    {
      PropertyInfo size = typeof(LabelledWidget).GetProperty("Size");

      var all = PropertyCache.Instance.GetCustomAttributes(size).ToList();
      Assert.Equal(2, all.Count);
      Assert.Equal("size", PropertyCache.Instance.GetCustomAttributes<DescriptionAttribute>(size).Single().Description);
      Assert.Equal(all, PropertyCache.Instance.GetCustomAttributes(size));
    }

    internal static MemoryStream Serialize(object graph)
    {
      var stream = new MemoryStream();
      new BinaryFormatter().Serialize(stream, graph);
      stream.Position = 0;
      return stream;
    }
  }
}

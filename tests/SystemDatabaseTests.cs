using System;
using System.Linq;
using System.Security.Principal;
using Csla.Validation;
using Xunit;

namespace Csla.Tests
{
  public class SystemDatabaseTests : IDisposable
  {
    public void Dispose()
    {
      TestDatabase.ResetCacheControls();
    }

    [Fact]
    public void SystemParameterSaveWritesTheValue()
    {
      string value = DateTime.Now.Ticks.ToString();

      SystemParameter parameter = SystemParameter.GetObject(520);
      parameter.Value = value;
      parameter = parameter.Save();

      Assert.False(parameter.IsDirty);
      Assert.Equal(value, TestDatabase.Parameter(520));
      Assert.Equal(value, SystemParameterReadOnly.GetObject(520).Value);
      Assert.Equal(TestDatabase.Scalar("SELECT RowVersion FROM SystemParameter WHERE SystemParameterID = 520"), parameter.RowVersion);

      // Saved again with no principal at all.
      AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.NoPrincipal);
      ApplicationContext.User = null;
      try
      {
        parameter.Value = "20";
        parameter.Save();
      }
      finally
      {
        AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.UnauthenticatedPrincipal);
      }
      Assert.Equal("20", TestDatabase.Parameter(520));
    }

    [Fact]
    public void SystemParameterRulesRefuseBadValuesAndWriteNothing()
    {
      string pageSize = TestDatabase.Parameter(520);
      SystemParameter parameter = SystemParameter.GetObject(520);
      parameter.Value = "";
      Assert.Throws<ValidationException>(() => parameter.Save());
      parameter.Value = new string('9', 251);
      Assert.Throws<ValidationException>(() => parameter.Save());
      parameter.Value = "not a flag";
      Assert.True(parameter.IsValid);
      Assert.Equal(pageSize, TestDatabase.Parameter(520));

      string caching = TestDatabase.Parameter(500);
      SystemParameter flag = SystemParameter.GetObject(500);
      flag.Value = "maybe";
      Assert.Throws<ValidationException>(() => flag.Save());
      flag.Value = "tRUE";
      Assert.True(flag.IsValid);
      Assert.Equal(caching, TestDatabase.Parameter(500));
    }

    [Fact]
    public void SystemCacheControlInsertsUpdatesAndDeletesItsRow()
    {
      TestDatabase.ResetCacheControls();
      SystemCacheControl row = SystemCacheControl.NewObject();
      row.CSLABusinessObjectName = "Csla.Tests.Tools";
      row.DisplayName = "Tools";
      row.ActiveIndicator = true;
      row = row.Save();
      Assert.False(row.IsNew);
      Assert.Equal(8, row.RowVersion.Length);

      SystemCacheControl fetched = SystemCacheControl.GetObject("Csla.Tests.Tools");
      Assert.Equal("Tools", fetched.DisplayName);
      Assert.True(fetched.ActiveIndicator);
      fetched.DisplayName = "All tools";
      fetched.UserCacheIndicator = true;
      fetched.Save();
      Assert.Equal("All tools", TestDatabase.Scalar("SELECT DisplayName FROM SystemCacheControl WHERE CSLABusinessObjectName = 'Csla.Tests.Tools'"));

      SystemCacheControl.DeleteObject("Csla.Tests.Tools");
      Assert.Null(TestDatabase.Scalar("SELECT DisplayName FROM SystemCacheControl WHERE CSLABusinessObjectName = 'Csla.Tests.Tools'"));
    }

    [Fact]
    public void SavingTheCacheControlListDeletesInsertsAndUpdatesRows()
    {
      TestDatabase.ResetCacheControls("Csla.Tests.Kept", "Csla.Tests.Removed");
      Assert.Single(SystemCacheControls.GetList("Csla.Tests.Kept"));
      SystemCacheControls list = SystemCacheControls.GetList();
      list.Single(r => r.CSLABusinessObjectName == "Csla.Tests.Kept").DisplayName = "Changed";
      list.Remove(list.Single(r => r.CSLABusinessObjectName == "Csla.Tests.Removed"));
      SystemCacheControl added = SystemCacheControl.NewObject();
      added.CSLABusinessObjectName = "Csla.Tests.Added";
      list.Add(added);

      list = list.Save();

      var rows = SystemCacheControlReadOnlyCollection.GetList()
        .Where(r => r.CSLABusinessObjectName.StartsWith("Csla.Tests."))
        .Select(r => r.CSLABusinessObjectName + "=" + r.DisplayName);
      Assert.Equal(new[] { "Csla.Tests.Added=", "Csla.Tests.Kept=Changed" }, rows);
      Assert.All(list, r => Assert.False(r.IsDirty));
    }

    [Fact]
    public void ReadOnlyCacheControlsReturnWhatTheTableHolds()
    {
      TestDatabase.ResetCacheControls("Csla.Tests.ReadOnly");
      TestDatabase.Execute("UPDATE SystemCacheControl SET UserCacheIndicator = 1 WHERE CSLABusinessObjectName = 'Csla.Tests.ReadOnly'");

      SystemCacheControlReadOnly row = SystemCacheControlReadOnly.GetObject("Csla.Tests.ReadOnly");
      Assert.Equal("ReadOnly", row.DisplayName);
      Assert.Equal("Test row", row.Description);
      Assert.True(row.UserCacheIndicator && row.ActiveIndicator && row.IsCslaBusinessObject);
      Assert.False(row.IsCached);
      Assert.Equal(0, row.NumberofRecordsCached);

      SystemCacheControlReadOnlyCollection all = SystemCacheControlReadOnlyCollection.GetList();
      Assert.Equal(Convert.ToInt32(TestDatabase.Scalar("SELECT COUNT(*) FROM SystemCacheControl")), all.Count);
      Assert.Contains(all, r => r.CSLABusinessObjectName == "Csla.Tests.ReadOnly");
    }
  }
}

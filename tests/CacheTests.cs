using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Csla.Tests
{
  /// <summary>
  /// A caller's list that the cache loads: its GetList adds it to the cache.
  /// </summary>
  public class CachedCountryList : List<string>
  {
    public static CachedCountryList GetList()
    {
      var list = new CachedCountryList { "Norway", "Chile" };
      CSLACache.Add(typeof(CachedCountryList).FullName, list);
      return list;
    }
  }

  public class CacheTests : IDisposable
  {
    private static readonly string Today = DateTime.Now.ToString("dd-MMM-yyyy");

    public void Dispose()
    {
      TestDatabase.ResetCacheControls();
      CSLACache.Disable();
    }

    [Fact]
    public void ItemsAreAddedFetchedAndRemovedByCaseInsensitiveKeys()
    {
      var colours = new List<string> { "Red" };
      int count = CSLACache.Count;

      CSLACache.Add("Csla.Tests.Colours", colours);
      Assert.Same(colours, CSLACache.Get("CSLA.TESTS.COLOURS"));
      Assert.Equal(count + 1, CSLACache.Count);

      CSLACache.Remove("Csla.Tests.Colours");
      Assert.Null(CSLACache.Get("csla.tests.colours"));
      Assert.Equal(count, CSLACache.Count);

      CSLACache.Add("Csla.Tests.Mine", "jo", colours);
      Assert.True(CSLACache.CacheManager.Contains("CSLA.TESTS.MINE.[jo]"));
      CSLACache.Remove("Csla.Tests.Mine");
      Assert.False(CSLACache.CacheManager.Contains("CSLA.TESTS.MINE.[jo]"));
    }

    [Fact]
    public void EnableAndDisableSaveTheSwitchAndClearTheCache()
    {
      CSLACache.Add("Csla.Tests.Stale", "stale");
      CSLACache.Enable();
      Assert.Equal("True", TestDatabase.Parameter(500));
      Assert.True(CSLACache.Enabled);
      Assert.Null(CSLACache.Get("Csla.Tests.Stale"));

      CSLACache.Disable();
      Assert.Equal("False", TestDatabase.Parameter(500));
      Assert.False(CSLACache.Enabled);
    }

    [Fact]
    public void ClearEmptiesTheCacheAndStampsTheDate()
    {
      TestDatabase.Execute("UPDATE SystemParameter SET Value = 'never' WHERE SystemParameterID = 501");
      CSLACache.Add("Csla.Tests.Stale", "stale");

      CSLACache.Clear();

      Assert.Equal(0, CSLACache.Count);
      Assert.DoesNotContain(CSLACache.GetCollection(), r => !r.IsCslaBusinessObject);
      Assert.Equal(Today, TestDatabase.Parameter(501));
      Assert.Equal(Today, CSLACache.LastClearDate);
    }

    [Fact]
    public void LoadCachesTheActiveListsOnlyWhenEnabledAndStampsTheDate()
    {
      string name = typeof(CachedCountryList).FullName;
      TestDatabase.ResetCacheControls(name);
      CSLACache.Enable();
      TestDatabase.Execute("UPDATE SystemParameter SET Value = 'never' WHERE SystemParameterID = 502");
      CSLACache.Load();
      Assert.IsType<CachedCountryList>(CSLACache.Get(name));
      Assert.Equal(Today, TestDatabase.Parameter(502));
      Assert.Equal(Today, CSLACache.LastLoadDate);

      CSLACache.Disable();
      TestDatabase.Execute("UPDATE SystemParameter SET Value = 'never' WHERE SystemParameterID = 502");
      CSLACache.Load();
      Assert.Null(CSLACache.Get(name));
      Assert.Equal(Today, TestDatabase.Parameter(502));
    }

    [Fact]
    public void OnlyActiveOrUserRowsAreCacheableAndNeverTheSystemTypes()
    {
      TestDatabase.ResetCacheControls("Csla.Tests.Active", "Csla.Tests.Inactive");
      TestDatabase.Execute("UPDATE SystemCacheControl SET ActiveIndicator = 0, UserCacheIndicator = 1 WHERE CSLABusinessObjectName = 'Csla.Tests.Inactive'");
      TestDatabase.Execute("INSERT INTO SystemCacheControl VALUES ('CSLA.SYSTEMPARAMETER', 'Parameters', 1, 1, '', fNewRowVersion())");
      CSLACache.Clear();
      TestDatabase.Execute("DELETE FROM SystemCacheControl WHERE CSLABusinessObjectName = 'CSLA.SYSTEMPARAMETER'");

      Assert.True(CSLACache.IsCacheable("Csla.Tests.Active"));
      Assert.False(CSLACache.IsCacheable("Csla.Tests.Inactive"));
      Assert.False(CSLACache.IsCacheable("Csla.Tests.Unknown"));
      Assert.False(CSLACache.IsCacheable("CSLA.SYSTEMPARAMETER"));
      Assert.True(CSLACache.IsUserCacheable("Csla.Tests.Inactive"));
      Assert.False(CSLACache.IsUserCacheable("Csla.Tests.Active"));
    }

    [Fact]
    public void GetCollectionListsControlRowsAndTrackedItemsOnce()
    {
      string name = typeof(CachedCountryList).FullName;
      TestDatabase.ResetCacheControls(name);
      CSLACache.Clear();
      CachedCountryList countries = CachedCountryList.GetList();
      CSLACache.Add("Csla.Tests.Tools", "jo", new List<int> { 1, 2, 3 });
      CSLACache.Add("Csla.Tests.ByRegion", name, "Europe", countries);

      CSLACache.GetCollection();
      SystemCacheControlReadOnlyCollection rows = CSLACache.GetCollection();

      Assert.True(rows.Single(r => r.CSLABusinessObjectName == name).IsCached);
      Assert.Equal(2, rows.Single(r => !r.IsCslaBusinessObject && r.DisplayName == name).NumberofRecordsCached);
      Assert.Equal(3, rows.Single(r => r.UserName == "jo").NumberofRecordsCached);
      SystemCacheControlReadOnly byRegion = rows.Single(r => r.CriteriaKey == "Europe");
      Assert.Equal("CachedCountryList", byRegion.DisplayName);
      Assert.Equal(2, byRegion.NumberofRecordsCached);
    }

    [Fact]
    public void MemoryUsageGivesProcessFiguresAndTheStoredLimits()
    {
      MemoryUsage memory = CSLACache.MemoryUsage;

      Assert.True(memory.TotalMemory > 0 && memory.CurrentUsedMemory > 0);
      Assert.InRange(memory.CurrentFreeMemory + memory.CurrentUsedMemory, memory.TotalMemory * 0.95, memory.TotalMemory * 1.05);
      Assert.InRange(memory.CurrentFreeMemoryPercentage + memory.CurrentUsedMemoryPercentage, 95, 105);
      Assert.Equal(long.Parse(TestDatabase.Parameter(530)), memory.MaximumCacheMemorySizeInMb);
      Assert.Equal(long.Parse(TestDatabase.Parameter(531)), memory.MaximumCacheSizeAsAPercentageofTotalMemory);
      Assert.Equal(long.Parse(TestDatabase.Parameter(532)), memory.MaximumCacheUsedMemoryPercentageThreshold);
    }
  }
}

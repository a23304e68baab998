/*
 * Reports process memory figures from System.Diagnostics.Process and cache limits read from system
 * parameters. Every getter recomputes on each call and writes its result into its backing field,
 * which only holds the last value returned. The free and percentage figures are built from
 * TotalMemory and CurrentUsedMemory, and each of those samples the process again. So one
 * percentage combines readings taken at slightly different moments.
 */
namespace Csla
{
    using System;

    /// <summary>
    /// Indicates the current memory usage of the process.
    /// </summary>
    public class MemoryUsage
    {
        #region Constructors, Properties and Methods

        double _MemoryUsedByCache = 0;

        double _TotalMemory = 0;
        double _CurrentFreeMemory = 0;
        double _CurrentFreeMemoryPercentage = 0;
        double _CurrentUsedMemory = 0;
        double _CurrentUsedMemoryPercentage = 0;

        long _MaximumCacheMemorySizeInMb = 0;
        long _MaximumCacheSizeAsAPercentageofTotalMemory = 0;
        long _MaximumCacheUsedMemoryPercentageThreshold = 0;

        public double MemoryUsedByCache
        {
            get
            {
                return _MemoryUsedByCache;
            }
        }


        public double TotalMemory
        {
            get
            {
                // The base is peak virtual memory, not installed memory. The long division happens
                // before widening to double, so the fraction is dropped: 1,234,567 bytes gives
                // 1234.
                _TotalMemory = System.Diagnostics.Process.GetCurrentProcess().PeakVirtualMemorySize64 / 1000;
                return _TotalMemory;
            }
        }

        public double CurrentFreeMemory
        {
            get
            {
                // Example: a total of 2,000,000 and a used figure of 500,000 give 1,500,000 free.
                _CurrentFreeMemory = this.TotalMemory - this.CurrentUsedMemory;
                return _CurrentFreeMemory;

            }
        }

        public double CurrentFreeMemoryPercentage
        {
            get
            {
                // Continuing the example, 1,500,000 / 2,000,000 * 100 = 75. A total of zero would
                // give NaN or Infinity from double division rather than an exception.
                _CurrentFreeMemoryPercentage = (this.CurrentFreeMemory / this.TotalMemory) * 100;
                return _CurrentFreeMemoryPercentage;
            }
        }
        
        public double CurrentUsedMemory
        {
            get
            {
                // Private bytes of the process, in the same thousand-byte unit as TotalMemory.
                _CurrentUsedMemory = System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / 1000;
                return _CurrentUsedMemory;
            }
        }
        
        public double CurrentUsedMemoryPercentage
        {
            get
            {
                // With the same figures, 500,000 / 2,000,000 * 100 = 25, so this and
                // CurrentFreeMemoryPercentage add to about 100.
                _CurrentUsedMemoryPercentage = (this.CurrentUsedMemory / this.TotalMemory) * 100;
                return _CurrentUsedMemoryPercentage;
            }
        }


        
        public long MaximumCacheMemorySizeInMb
        {
            get
            {
                // Parameter 530 is fetched from the data source on every read; nothing is cached
                // here.
                Csla.SystemParameter sysParam = Csla.SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_MAXIMUM_CACHE_MEMORY_SIZEINMB);
                _MaximumCacheMemorySizeInMb = Convert.ToInt64(sysParam.Value);
                return _MaximumCacheMemorySizeInMb;
            }
        }

        public long MaximumCacheSizeAsAPercentageofTotalMemory
        {
            get
            {
                Csla.SystemParameter sysParam = Csla.SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_MAXIMUM_CACHE_SIZE_AS_PERCENTAGE_OF_TOTAL_MEMORY);
                _MaximumCacheSizeAsAPercentageofTotalMemory = Convert.ToInt64(sysParam.Value);
                return _MaximumCacheSizeAsAPercentageofTotalMemory;
            }
        }
        
        public long MaximumCacheUsedMemoryPercentageThreshold
        {
            get
            {
                Csla.SystemParameter sysParam = Csla.SystemParameter.GetObject(GlobalConfigurationSettings.APPLICATION_MAXIMUM_CACHE_USED_MEMORY_THRESHOLD);
                _MaximumCacheUsedMemoryPercentageThreshold = Convert.ToInt64(sysParam.Value);
                return _MaximumCacheUsedMemoryPercentageThreshold;
            }
        }

        #endregion
    }
}

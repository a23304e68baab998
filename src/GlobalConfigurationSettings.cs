/*
 * Reads settings from the app config: whether a connection string named SystemDatabase exists,
 * whether the DatabaseVendor setting is Oracle, and the ApplicationCode setting. The connection
 * check and the application code are cached in static fields after the first read, so later config
 * changes are not picked up. The integer fields are system parameter IDs that other classes pass
 * to fetch methods, as MemoryUsage does with 530 to 532.
 */
namespace Csla
{
	using System;    

    internal static class GlobalConfigurationSettings
	{
        /// <summary>
        /// Null means not yet checked; IsValidConfigFile fills it once.
        /// </summary>
        private static Boolean? _IsValidConfigFile = null;
        /// <summary>
        /// Empty means not yet loaded. A missing ApplicationCode key stores null, which no longer
        /// equals Empty, so the getter then returns null without reading again.
        /// </summary>
        private static string _ApplicationCode = string.Empty;

        internal static int APPLICATION_CACHING_SYSTEMPARAMETERID = 500;
        internal static int APPLICATION_CACHING_LASTCLEARDATE_SYSTEMPARAMETERID = 501;
        internal static int APPLICATION_CACHING_LASTLOADDATE_SYSTEMPARAMETERID = 502;
        internal static int APPLICATION_WEB_DEFAULTPAGESIZE_SYSTEMPARAMETERID = 520;
        internal static int APPLICATION_MAXIMUM_CACHE_MEMORY_SIZEINMB = 530;
        internal static int APPLICATION_MAXIMUM_CACHE_SIZE_AS_PERCENTAGE_OF_TOTAL_MEMORY = 531;
        internal static int APPLICATION_MAXIMUM_CACHE_USED_MEMORY_THRESHOLD = 532;
                

        /// <summary>
        /// Returns the connection name, which callers hand to DatabaseFactory.CreateDatabase. It
        /// throws ConfigurationErrorsException on every access while no such connection exists.
        /// </summary>
        internal static string SystemDatabase
        {
            get
            {
                if (IsValidConfigFile)
                {
                    return "SystemDatabase";
                }
                else
                {
                    throw new System.Configuration.ConfigurationErrorsException("Severe error. App config must contain a connection for 'SystemDatabase'. See ADF core documentation for more information.");
                }
            }
        }

        internal static Boolean IsOracle
        {
            get
            {
                // Exact, case-sensitive match. A missing key yields null and therefore false,
                // which selects the non-Oracle stored procedures.
                return (System.Configuration.ConfigurationManager.AppSettings["DatabaseVendor"] == "Oracle");
            }
        }

        internal static string ApplicationCode
        {
            get
            {
                if (_ApplicationCode == string.Empty)
                {
                    _ApplicationCode = System.Configuration.ConfigurationManager.AppSettings["ApplicationCode"];
                }
                return _ApplicationCode;
            }
        }



		private static Boolean IsValidConfigFile
		{
           get 
	       {
				if (_IsValidConfigFile == null)
                {
                    // Defaults to false, so a config with no matching entry is recorded as invalid
                    // and is not scanned again.
                    _IsValidConfigFile = false;
                    for (int i = 0; i < System.Configuration.ConfigurationManager.ConnectionStrings.Count; i++)
                    {
                        if (System.Configuration.ConfigurationManager.ConnectionStrings[i].Name == "SystemDatabase")
                        {
                            _IsValidConfigFile = true;
                            break;
                        }
                    }
                }
                return (Boolean)_IsValidConfigFile;
            }
        }
	}
}

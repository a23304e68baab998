/*
 * A SerializationBinder that rejects a type during deserialization unless its full name starts
 * with one of a list of trusted prefixes. The list begins with built-in prefixes and can be
 * extended with comma-separated entries from the TrustedDeserializationList app setting. The
 * TrustedDeserialization setting can switch the check off. One shared instance is created lazily
 * under a lock and loaded once. BindToType only checks: it throws for an untrusted name and
 * otherwise returns null, which leaves the runtime to resolve the type by default. A generic type
 * is checked for each of its type arguments as well.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using Csla.Server.Hosts;

namespace Csla.Server.Hosts
{
    public class SafeBinder : SerializationBinder
    {

        private bool? _isTrustedTypeEnabled;
        private bool IsTrustedTypesEnabled 
        { 
            get
            {
                if (!_isTrustedTypeEnabled.HasValue)
                {
                    // A missing or empty setting counts as "true". Only "true", in any case,
                    // enables the check, so "false", "1" or "yes" all disable it. The result is
                    // read once per instance.
                    _isTrustedTypeEnabled = Boolean.TrueString.Equals(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TrustedDeserialization"])
                          ? ConfigurationManager.AppSettings["TrustedDeserialization"] : "true", StringComparison.OrdinalIgnoreCase);
                }
                
              return _isTrustedTypeEnabled.Value;
            } 
        }

        /// <summary>
        /// Extra prefixes are added only when LoadTrustedTypes is called. CMBinder calls it once,
        /// and each further call on the same instance appends the entries again.
        /// </summary>
        public void LoadTrustedTypes()
        {
            try
            {
                if (IsTrustedTypesEnabled && ConfigurationManager.AppSettings["TrustedDeserializationList"] != null)
                {
                    // Example: " A.B , ,C" yields "A.B" and "C". Blank entries are dropped after
                    // trimming.
                    string[] trustedNS = ConfigurationManager.AppSettings["TrustedDeserializationList"].Split(',')
                        .Select(ns => ns.Trim()).Where(ns => ns.Length > 0).ToArray();
                    trustedTypes.AddRange(trustedNS);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and leaves the built-in list in place.
                Utilities.Logger.Error(ex);
            }
        }

        /// <summary>
        /// An entry admits every type name that begins with it, ignoring case. For example,
        /// "System.Collections" also covers "System.Collections.Generic.List`1". Repeated entries
        /// only cost an extra comparison.
        /// </summary>
        List<string> trustedTypes = new List<string>()
        {            
             "Csla.WORMapper","Csla.Core.FieldManager","Csla.NameValueListBase"
            ,"Csla.Server.DataPortalContext","Csla.Server.Hosts","Csla.Validation"
            ,"Wilson.ORMapper","ValviVik.CPPNativeProxy","ValviVik.CribMaster.BOL"
            , "ValviVik.CribMaster.Crystal","ValviVik.CribMaster.Data","System.Collections"
            ,"System.Guid","System.UnitySerializationHolder","System.Text.StringBuilder"
            , "System.IO.FileInfo", "System.Globalization", "System.IntPtr"
            , "ADOXBridge", "CmAgent", "CmAgentPrint", "CMMobileConsole", "CMSchemaUpdate", "CMSchemaUpdate.Properties"
            , "CommonResources", "CribMaster.Remote", "CribMaster.Remote.Properties", "Csla.Core"
            , "Csla.Core.FieldManager", "Csla.Core.TypeConverters", "Csla.Data", "Csla.DataPortalClient"
            , "Csla.Linq", "Csla.Properties", "Csla.Reflection", "Csla.Security", "Csla.Serialization", "Csla.Server"
            , "Csla.Server.Hosts", "Csla.Server.Hosts.WcfChannel", "Csla.Validation", "Csla.Web", "Csla.Web.Design"
            , "Csla.WebServiceHost", "Csla.Windows", "Csla.Workflow", "Csla.WORMapper", "Csla.WORMapper.Config"
            , "Csla.SystemCacheControl", "Csla.SystemParameter"
            , "Csla.WORMapper.DataPortalClient", "Csla.WORMapper.Internals", "Csla.WORMapper.Properties", "Csla.WORMapper.Util"
            , "Csla.WORMapper.Util.Schema", "Csla.WORMapper.Validation", "Csla.Wpf", "Wilson.ORMapper"
            , "Wilson.ORMapper.Internals", "Wilson.ORMapper.Internals.Providers", "Wilson.ORMapper.Query"
            , "ValviVik.CmAgentImpl", "ValviVik.CmAgentImpl.Properties", "ValviVik.CribMaster.App", "ValviVik.CribMaster.App.Properties"
            , "ValviVik.CribMaster.BOL", "ValviVik.CribMaster.BOL.API", "ValviVik.CribMaster.BOL.ATR", "ValviVik.CribMaster.BOL.Diagnostics"
            , "ValviVik.CribMaster.BOL.Filtering", "ValviVik.CribMaster.BOL.Importing", "ValviVik.CribMaster.BOL.Managers"
            , "ValviVik.CribMaster.BOL.Managers.BinManager", "ValviVik.CribMaster.BOL.Managers.CrossReferenceChecking"
            , "ValviVik.CribMaster.BOL.Managers.InventryManager", "ValviVik.CribMaster.BOL.Managers.IssueManager"
            , "ValviVik.CribMaster.BOL.Managers.KitManager", "ValviVik.CribMaster.BOL.Managers.ProstockManager"
            , "ValviVik.CribMaster.BOL.Managers.Receiving", "ValviVik.CribMaster.BOL.Managers.ReportDesigner"
            , "ValviVik.CribMaster.BOL.Managers.Requests", "ValviVik.CribMaster.BOL.Managers.Rework"
            , "ValviVik.CribMaster.BOL.Managers.SerialItemManager", "ValviVik.CribMaster.BOL.Mobile", "ValviVik.CribMaster.BOL.MobileView"
            , "ValviVik.CribMaster.BOL.MqttMessaging", "ValviVik.CribMaster.BOL.MqttMessaging.Models"
            , "ValviVik.CribMaster.BOL.Options", "ValviVik.CribMaster.BOL.Properties", "ValviVik.CribMaster.BOL.Ranger"
            , "ValviVik.CribMaster.BOL.Util", "ValviVik.CribMaster.BOL.ViewTechnologies", "ValviVik.CribMaster.BOL.WxUser"
            , "ValviVik.CribMaster.Crystal", "ValviVik.CribMaster.Data", "ValviVik.CribMaster.Data.Custom"
            , "ValviVik.CribMaster.Data.DW", "ValviVik.CribMaster.Data.NameValueLists", "ValviVik.CribMaster.Data.Options"
            , "ValviVik.CribMaster.Data.PM", "ValviVik.CribMaster.Data.Properties", "ValviVik.CribMaster.Data.Query"
            , "ValviVik.CribMaster.Data.Ranger", "ValviVik.CribMaster.Data.Schema", "ValviVik.CribMaster.Data.Security"
            , "ValviVik.CribMaster.Data.Util", "ValviVik.CribMaster.Data.Validation", "ValviVik.CribMaster.DataPortalSecurity"
            , "ValviVik.CribMaster.Localization", "ValviVik.CribMaster.Mobile", "ValviVik.CribMaster.Mobile.Util"
            , "ValviVik.CribMaster.RFIDPrinting", "ValviVik.CribMaster.Updater", "ValviVik.CribMaster.Util"
            , "ValviVik.CribMaster.Util.Communication", "ValviVik.CribMaster.Util.Extensions", "ValviVik.Crystal.Crystal2008"
            , "ValviVik.Crystal.Interface", "ValviVik.Diagnostics"
        };

        static object locker = new  object();
        static SafeBinder _cmBinder = null;
        public static SafeBinder CMBinder 
        { 
            get
            {
                // The lock ensures that concurrent first calls create and load a single instance.
                // The instance is stored only after its list is loaded inside the lock.
                lock (locker)
                {
                    if (_cmBinder == null)
                    {
                        _cmBinder = new SafeBinder();
                        _cmBinder.LoadTrustedTypes();

                    }
                }

                return _cmBinder;
            } 
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // When the check is disabled, every type name passes.
            if (IsTrustedTypesEnabled)
            {
                if (!IsValidType(typeName))
                {
                    var msg = string.Format("Untrusted type encountered: {0}", typeName);
                    Utilities.Logger.Info(msg);
                    // Throwing aborts the deserialization in progress.
                    throw new Exception(msg);
                }
                
            }
            return null;
        }

        protected bool IsValidType(string typeName)
        {
            bool isValid = false;
            foreach (var tt in trustedTypes)
            {
                if (typeName.StartsWith(tt, StringComparison.OrdinalIgnoreCase))
                {
                    isValid = true;
                    break;
                }
            }
            // The runtime resolves the type arguments of a generic type without asking the binder,
            // so each must be trusted too, or be a built-in type such as string or int.
            int arguments = typeName.IndexOf("[[", StringComparison.Ordinal);
            // Arguments are examined only when the outer name already passed, and each bracket
            // segment is checked, including those of nested generics.
            if (isValid && arguments > 0)
            {
                foreach (var argument in typeName.Substring(arguments).Split('['))
                {
                    string name = argument.Split(',', ']')[0].Trim();
                    if (name.Length > 0 && !IsValidType(name))
                    {
                        // Type.GetType with a bare name resolves core-library types. A TypeCode
                        // other than Object marks primitives, string, decimal, DateTime and
                        // DBNull, which pass along with object itself. Unresolved names and other
                        // classes fail.
                        Type builtIn = Type.GetType(name);
                        if (builtIn == null || (Type.GetTypeCode(builtIn) == TypeCode.Object && builtIn != typeof(object)))
                            isValid = false;
                    }
                }
            }
            return isValid;
        }
    }
}

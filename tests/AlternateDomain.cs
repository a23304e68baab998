using System;
using System.IO;

namespace Csla.Tests
{
  /// <summary>
  /// Runs code in a second app domain that reads Alternate.config instead of the tests' App.config.
  /// </summary>
  internal static class AlternateDomain
  {
    public static object Run(Func<object> code)
    {
      string directory = Path.GetDirectoryName(new Uri(typeof(AlternateDomain).Assembly.CodeBase).LocalPath);
      var setup = new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = Path.Combine(directory, "Alternate.config") };
      AppDomain domain = AppDomain.CreateDomain("Alternate", null, setup);
      try
      {
        domain.SetData("code", code);
        domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("result", ((Func<object>)AppDomain.CurrentDomain.GetData("code"))()));
        return domain.GetData("result");
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }
  }
}

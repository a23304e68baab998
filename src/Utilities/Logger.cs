using System;
using System.Diagnostics;

namespace Csla.Utilities
{
  /// <summary>
  /// Writes the library's log entries to the configured trace listeners.
  /// </summary>
  internal static class Logger
  {
    public static void Info(string message)
    {
      Trace.TraceInformation(message);
    }

    public static void Error(Exception ex)
    {
      Trace.TraceError(ex.ToString());
    }
  }
}

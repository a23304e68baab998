// Stand-in for the business-object framework's filter delegate and its default filter, which are
// not in this repository and not served by any package registry. Only the members that the
// library calls, written from those callers.
namespace Csla
{
  /// <summary>
  /// Returns true when <paramref name="item"/> passes <paramref name="filter"/>.
  /// </summary>
  public delegate bool FilterProvider(object item, object filter);

  public static class DefaultFilter
  {
    /// <summary>
    /// An item passes when its text starts with the filter's text; no filter passes everything.
    /// </summary>
    public static bool FilterByStartsWith(object item, object filter)
    {
      return filter == null || (item != null && item.ToString().StartsWith(filter.ToString()));
    }
  }
}

/*
 * Filters<T> keeps an ordered list of Filter entries, each pairing a property of T (found by name
 * through TypeDescriptor) with a value and a FilterProvider. Callers read the entries back by
 * index, up to Count.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Csla
{
  public class Filters<T>
  {
    List<Filter> _filters;
    public Filters()
    {
      _filters = new List<Filter>();
    }
    public void AddFilter(string propertyName, object filterValue, FilterProvider provider)
    {
      PropertyDescriptor prop = null;
      
      // The name match is exact and case-sensitive. If no property matches, prop stays null and
      // the filter is still added with a null Property.
      foreach (PropertyDescriptor prop2 in TypeDescriptor.GetProperties(typeof(T)))
      {
        if (prop2.Name == propertyName)
        {
          prop = prop2;
          break;
        }
      }

      _filters.Add(new Filter(prop, filterValue, provider));
    }

    public void ClearFilters()
    {
      _filters = new List<Filter>();
    }

    public int Count {
      get { return _filters.Count; }
    }

    public Filter GetFilter(int i)
    {
      return _filters[i];
    }
  }

  public class Filter
  {
    public Filter(PropertyDescriptor property, object filterValue, FilterProvider provider)
    {
      _property = property;
      _filterValue = filterValue;
      _provider = provider;
    }

    PropertyDescriptor _property;
    public PropertyDescriptor Property {
      get { return _property; }
    }

    object _filterValue;
    public object FilterValue {
      get { return _filterValue; }
    }

    FilterProvider _provider;
    public FilterProvider Provider {
      get {
        // With no provider given, each read returns a new FilterProvider for
        // DefaultFilter.FilterByStartsWith.
        if (_provider != null) return _provider;
        return new FilterProvider(DefaultFilter.FilterByStartsWith);
      }
    }
  }
}

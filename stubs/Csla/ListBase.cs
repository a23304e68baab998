// Stand-in for the business-object framework's editable and read-only list base classes, which are
// not in this repository and not served by any package registry. Only the members that the
// library calls, written from those callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Csla
{
  /// <summary>
  /// Base class of editable lists. A removed child is marked deleted and kept in
  /// <see cref="DeletedList"/> until the list is saved.
  /// </summary>
  [Serializable]
  public abstract class BusinessListBase<T, C> : BindingList<C>
    where T : BusinessListBase<T, C>
    where C : Core.IEditableBusinessObject
  {
    private readonly List<C> _deletedList = new List<C>();

    protected BusinessListBase()
    {
      Initialize();
    }

    protected virtual void Initialize() { }

    protected List<C> DeletedList
    {
      get { return _deletedList; }
    }

    /// <summary>
    /// This list runs no asynchronous operations, so it is never busy.
    /// </summary>
    public virtual bool IsBusy
    {
      get { return false; }
    }

    public virtual bool IsSelfBusy
    {
      get { return false; }
    }

    [field: NonSerialized]
    public virtual event Core.BusyChangedEventHandler BusyChanged;

    protected override void RemoveItem(int index)
    {
      C child = this[index];
      child.DeleteChild();
      _deletedList.Add(child);
      base.RemoveItem(index);
    }

    /// <summary>
    /// Sends the list through the data portal, which calls its DataPortal_Update.
    /// </summary>
    public virtual T Save()
    {
      return (T)DataPortal.Update(this);
    }

    protected virtual void DataPortal_Update()
    {
      throw new NotSupportedException("Update is not implemented.");
    }
  }

  /// <summary>
  /// Base class of read-only lists: items can be added or removed only while
  /// <see cref="IsReadOnly"/> is false.
  /// </summary>
  [Serializable]
  public abstract class ReadOnlyListBase<T, C> : BindingList<C>
    where T : ReadOnlyListBase<T, C>
  {
    private bool _isReadOnly = true;

    protected bool IsReadOnly
    {
      get { return _isReadOnly; }
      set { _isReadOnly = value; }
    }

    public virtual bool IsBusy
    {
      get { return false; }
    }

    public virtual bool IsSelfBusy
    {
      get { return false; }
    }

    protected override void InsertItem(int index, C item)
    {
      if (_isReadOnly)
        throw new NotSupportedException("The list is read only.");
      base.InsertItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
      if (_isReadOnly)
        throw new NotSupportedException("The list is read only.");
      base.RemoveItem(index);
    }
  }
}

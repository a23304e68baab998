// Stand-in for the business-object framework's editable and read-only object base classes, which
// are not in this repository and not served by any package registry. Only the members that the
// library calls, written from those callers.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Csla.Validation;

namespace Csla.Core
{
  /// <summary>
  /// A child object that an editable list can hold.
  /// </summary>
  public interface IEditableBusinessObject
  {
    /// <summary>
    /// Marks the child deleted when its list removes it.
    /// </summary>
    void DeleteChild();
  }

  public delegate void BusyChangedEventHandler(object sender, EventArgs e);

  public class ErrorEventArgs : EventArgs
  {
  }

  /// <summary>
  /// State and rules of an editable object, shared by every <see cref="Csla.BusinessBase{T}"/>.
  /// </summary>
  [Serializable]
  public abstract class BusinessBase : IEditableBusinessObject
  {
    private bool _isNew = true;
    private bool _isDirty = true;
    private bool _isDeleted;
    private bool _isChild;
    [NonSerialized]
    private ValidationRules _validationRules;

    protected BusinessBase()
    {
      AddAuthorizationRules();
      _validationRules = new ValidationRules(this);
      AddBusinessRules();
    }

    public bool IsNew { get { return _isNew; } }
    public bool IsDirty { get { return _isDirty; } }
    public bool IsDeleted { get { return _isDeleted; } }
    public bool IsChild { get { return _isChild; } }
    public bool IsValid { get { return ValidationRules.IsValid; } }

    /// <summary>
    /// A new object gets its rules when it is constructed; a deserialized one, whose rules are not
    /// serialized, gets them again on first use.
    /// </summary>
    protected ValidationRules ValidationRules
    {
      get
      {
        if (_validationRules == null)
        {
          _validationRules = new ValidationRules(this);
          AddBusinessRules();
        }
        return _validationRules;
      }
    }

    public abstract object GetIdValue();

    protected virtual void AddBusinessRules() { }

    protected virtual void AddAuthorizationRules() { }

    /// <summary>
    /// Marks the object dirty and checks the rules of the property whose setter called it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void PropertyHasChanged()
    {
      string caller = new StackTrace().GetFrame(1).GetMethod().Name;
      _isDirty = true;
      ValidationRules.CheckRules(caller.StartsWith("set_") ? caller.Substring(4) : caller);
    }

    protected internal void MarkOld()
    {
      _isNew = false;
      _isDirty = false;
    }

    protected internal void MarkNew()
    {
      _isNew = true;
      _isDirty = true;
      _isDeleted = false;
    }

    protected void MarkAsChild()
    {
      _isChild = true;
    }

    void IEditableBusinessObject.DeleteChild()
    {
      _isDeleted = true;
      _isDirty = true;
    }

    protected virtual void DataPortal_Create() { throw new NotSupportedException("Create is not implemented."); }
    protected virtual void DataPortal_Insert() { throw new NotSupportedException("Insert is not implemented."); }
    protected virtual void DataPortal_Update() { throw new NotSupportedException("Update is not implemented."); }
    protected virtual void DataPortal_DeleteSelf() { throw new NotSupportedException("Delete is not implemented."); }
  }
}

namespace Csla
{
  /// <summary>
  /// Base class of editable root and child objects.
  /// </summary>
  [Serializable]
  public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
  {
    /// <summary>
    /// Refuses an invalid object, returns a clean one unchanged, and otherwise sends it through
    /// the data portal, which inserts, updates or deletes it by its state.
    /// </summary>
    public virtual T Save()
    {
      if (!IsValid)
        throw new ValidationException("Object is not valid and can not be saved: " + ValidationRules.BrokenRulesText);
      if (!IsDirty)
        return (T)this;
      return (T)DataPortal.Update(this);
    }
  }

  /// <summary>
  /// Base class of read-only objects.
  /// </summary>
  [Serializable]
  public abstract class ReadOnlyBase<T> where T : ReadOnlyBase<T>
  {
    protected ReadOnlyBase()
    {
      AddAuthorizationRules();
    }

    public abstract object GetIdValue();

    protected virtual void AddAuthorizationRules() { }
  }
}

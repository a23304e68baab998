using System;

namespace Csla
{
  /// <summary>
  /// An abstract base class for editable lists that never report
  /// themselves as busy.
  /// </summary>
  /// <typeparam name="T">Type of the actual business object.</typeparam>
  /// <typeparam name="C">Type of the child objects contained in the collection.</typeparam>
  [Serializable]
  public abstract class BusinessListLightBase<T, C> : BusinessListBase<T, C>
    where T : BusinessListLightBase<T, C>
    where C : Core.IEditableBusinessObject
  {

    /// <summary>
    /// Event raised when the busy status changes; never raised by this class.
    /// </summary>
    public override event Core.BusyChangedEventHandler BusyChanged
    {
      // Handlers are discarded rather than stored, so subscribing holds no reference to the
      // subscriber and no busy notification can ever arrive.
      add {}
      remove {}
    }

    /// <summary>
    /// Gets a value indicating whether this object or any child object is busy.
    /// </summary>
    /// <value>This value is always <c>false</c>.</value>
    public override bool IsBusy
    {
      get
      {
        // Returning a constant skips any check of child objects, so callers waiting for the list
        // to become idle proceed at once.
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this object is busy.
    /// </summary>
    /// <value>This value is always <c>false</c>.</value>
    public override bool IsSelfBusy
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Event for unhandled asynchronous exceptions; never raised by this class.
    /// </summary>
    public event EventHandler<Core.ErrorEventArgs> UnhandledAsyncException
    {
      // Both accessors are empty, so subscribers are never stored and the event can never fire.
      add { }
      remove { }
    }
  }
}

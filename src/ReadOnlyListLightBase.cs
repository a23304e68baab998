namespace Csla
{
  /// <summary>
  /// An abstract base class for read-only lists that never report
  /// themselves as busy.
  /// </summary>
  /// <typeparam name="T">Type of the actual business object.</typeparam>
  /// <typeparam name="C">Type of the child objects contained in the collection.</typeparam>
  public abstract class ReadOnlyListLightBase<T, C> : ReadOnlyListBase<T, C>
    where T : ReadOnlyListBase<T, C>
  {

    /// <summary>
    /// Gets a value indicating whether this object or any child object is busy.
    /// </summary>
    /// <value>This value is always <c>false</c>.</value>
    public override bool IsBusy
    {
      get
      {
        // A constant false means the busy state of child objects is never consulted.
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
        // This is also constant, so no operation on this list is ever reported as running.
        return false;
      }
    }
  }
}

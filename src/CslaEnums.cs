namespace Csla
{
  #region Enums

  /// <summary>
  /// Represents the supported logging
  /// event types.
  /// </summary>
  public enum LogTypes
  {
    /// <summary>
    /// Indicates that logging occurs during
    /// the Add (Insert) method.
    /// </summary>
    Add,
    /// <summary>
    /// Indicates that logging occurs during
    /// the Edit (Update) method.
    /// </summary>
    Edit,
    /// <summary>
    /// Indicates that logging occurs during
    /// the Delete method.
    /// </summary>
    Delete
  }

  /// <summary>
  /// Represents the set of filter modes that can be applied
  /// to the sifter.
  /// </summary>
  public enum MultiFilterMode
  {
    /// <summary>
    /// Indicates that multiple filters should be applied in an and relationship.
    /// </summary>
    AND,
    /// <summary>
    /// Indicates that multiple filters should be applied in an or relationship.
    /// </summary>
    OR
  }

  #endregion
}

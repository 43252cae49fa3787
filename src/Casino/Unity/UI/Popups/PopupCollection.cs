namespace Wellezo.Casino.Unity.UI.Popups
{
  /// <summary>
  /// A group of popups that share a collectionTag. Each subclass decides the order inside the
  /// group, and GetAndRemoveNext consumes what it returns.
  /// </summary>
  public abstract class PopupCollection : Behavior
  {
    /// <summary>
    /// The unique tag to identify this Collection.
    /// </summary>
    public string collectionTag;

    /// <summary>
    /// The priority of this popup (higher values will be shown first).
    /// </summary>
    public int collectionPriority;
        
    /// <summary>
    /// Grabs the next Popup in this collection sorted by it's internal priority.
    /// Also removes it from the collection.
    /// </summary>
    /// <returns>A popup.</returns>
    public abstract Popup GetAndRemoveNext();

    /// <summary>
    /// Adds the specified popup.
    /// </summary>
    /// <param name="popup">The popup to be added.</param>
    public abstract void Add(Popup popup);
  }
}

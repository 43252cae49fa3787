/*
 * Declares the callbacks for watching UserData properties. Each one takes the UserData that
 * changed, the property's key, and the previous and current value in the property's own type. A
 * listener subscribes with the delegate that matches the type of the property it watches.
 */
namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Raised by UserData setters with the property's key and its old and new value, one delegate
    /// per value type.
    /// </summary>
    public delegate void PlayerStringInfoChangedHandler(UserData userData, string propertyName, string oldValue, string newValue);

    public delegate void PlayerBoolInfoChangedHandler(UserData userData, string propertyName, bool oldValue, bool newValue);

    public delegate void PlayerIntInfoChangedHandler(UserData userData, string propertyName, int oldValue, int newValue);

    /// <summary>
    /// Each unsigned and 64-bit type has its own delegate, so old and new values keep their full
    /// range and are not narrowed to int.
    /// </summary>
    public delegate void PlayerUnsignedIntInfoChangedHandler(UserData userData, string propertyName, uint oldValue, uint newValue);

    public delegate void PlayerLongInfoChangedHandler(UserData userData, string propertyName, long oldValue, long newValue);

    public delegate void PlayerUnsignedLongInfoChangedHandler(UserData userData, string propertyName, ulong oldValue, ulong newValue);

    public delegate void PlayerFloatInfoChangedHandler(UserData userData, string propertyName, float oldValue, float newValue);

    public delegate void PlayerDoubleInfoChangedHandler(UserData userData, string propertyName, double oldValue, double newValue);
}

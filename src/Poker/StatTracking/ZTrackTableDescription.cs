/*
 * An immutable pair of a value string and its description, both set only by the constructor.
 */
namespace Wellezo.Poker.StatTracking
{
  public class ZTrackTableDescription
  {
    public ZTrackTableDescription(string value, string description)
    {
      this.value = value;
      this.description = description;
    }

    public string value { get; private set; }
    public string description { get; private set; }
  }
}

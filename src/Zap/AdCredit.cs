namespace Zap
{
    /// <summary>
    /// The reward an ad earned the player: its kind and amount as the ad server names them.
    /// </summary>
    public class AdCredit
    {
        public AdCredit(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; private set; }

        public string Value { get; private set; }
    }
}

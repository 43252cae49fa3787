namespace Economy
{
    /// <summary>
    /// A message of the store for the player, such as why a purchase did not go through. The
    /// server is told the codes of the messages the player has seen.
    /// </summary>
    public class PlayerMessage
    {
        public PlayerMessage(int code, string text)
        {
            Code = code;
            Text = text;
        }

        public int Code { get; private set; }

        public string Text { get; private set; }
    }
}

namespace Zap
{
    /// <summary>
    /// One ad chosen for an ad slot: the slot it fills, how its creative is drawn and the address
    /// a click on it opens.
    /// </summary>
    public class Ad
    {
        public Ad(string slotName, AdCreativeType creativeType, string redirectUrl)
        {
            SlotName = slotName;
            CreativeType = creativeType;
            RedirectUrl = redirectUrl;
        }

        public string SlotName { get; private set; }

        public AdCreativeType CreativeType { get; private set; }

        public string RedirectUrl { get; private set; }
    }
}

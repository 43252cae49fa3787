using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.IncentivizedInvites
{
    /// <summary>
    /// A friend who joined the game through the player's invite, earning the player the bounty
    /// until it is claimed: their Facebook id, first name and picture.
    /// </summary>
    public class InviteReward
    {
        public const string IdKey = "id";
        public const string FirstNameKey = "firstName";
        public const string PictureUrlKey = "pictureUrl";

        public InviteReward(CheckableDictionary data)
        {
            id = data.GetString(IdKey, string.Empty);
            firstName = data.GetString(FirstNameKey, string.Empty);
            pictureUrl = data.GetString(PictureUrlKey, string.Empty);
        }

        public string id { get; private set; }
        public string firstName { get; private set; }
        public string pictureUrl { get; private set; }
    }
}

/*
 * Base for avatar records: an id, a selection flag and three image paths, which only subclasses
 * can set as they read server data.
 */
namespace Wellezo.Poker.Features.Avatar
{
    public abstract class AvatarBase
    {
        public int avatarId {get; protected set; }
        public bool selected {get; protected set; }
        public string imageBig {get; protected set; }
        public string imageMedium {get; protected set; }
        public string imageSmall {get; protected set; }
   }
}

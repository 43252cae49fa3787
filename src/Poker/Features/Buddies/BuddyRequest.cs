/*
 * Holds one incoming poker buddy request: the sender's identity, display details and send time,
 * plus a status that starts as Pending. Only status can be changed after construction, which lets
 * the feature mark a cached request accepted or rejected in place.
 */
using Wellezo.Casino.Auth;

namespace Wellezo.Poker.Features.Buddies {
  public sealed class BuddyRequest {
    public enum Status {
      Pending = 0,
      Accepted = 1,
      Rejected = 2
    }

    public BuddyRequest(int snid, string uid, string firstName,
      string lastName, string pictureUrl, long timestamp) {
      this.snid = snid;
      this.uid = uid;
      this.firstName = firstName;
      this.lastName = lastName;
      this.pictureUrl = pictureUrl;
      this.timestamp = timestamp;
      this.status = Status.Pending;
    }

    public int snid {
      get;
      private set;
    }

    public string uid {
      get;
      private set;
    }

    public long timestamp {
      get;
      private set;
    }

    public string firstName {
      get;
      private set;
    }

    public string lastName {
      get;
      private set;
    }

    public string pictureUrl {
      get;
      private set;
    }

    public Status status {
      get;
      set;
    }
  }
}

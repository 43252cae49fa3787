/*
 * Checks that a zid of the form "network:uid" splits into a Snid and a Uid and joins back
 * unchanged, and that malformed zids fail with both outputs left null. It also checks that the two
 * join methods give a secure guest different network numbers.
 */
using Wellezo.Casino.Auth;
using Xunit;

namespace Tests.Users
{
    public class SnidUidTests
    {
        [Fact]
        public void ZidsSplitIntoSnidAndUidAndJoinBack()
        {
            Snid snid;
            Uid uid;
            Assert.True(SnidUid.SnidUidFromZid("1:10001", out snid, out uid));
            Assert.Equal(SNID.Facebook, (SNID)snid.snid);
            Assert.Equal("10001", uid.uid);
            Assert.Equal("1:10001", SnidUid.CreateSnidUidString(snid, uid));
            // Fresh instances compare equal here, so == compares by value.
            Assert.True(new Snid(SNID.Facebook) == snid);
            Assert.True(new Uid("10001") == uid);

            // Only the first ':' separates, so the uid keeps the rest.
            Assert.Equal("a:b", SnidUid.UidFromZid("29:a:b").uid);

            // Cases: null, empty, no colon, empty network, empty uid and a non-numeric network.
            foreach (string bad in new[] { null, "", "10001", ":10001", "1:", "x:10001" })
            {
                Assert.False(SnidUid.SnidUidFromZid(bad, out snid, out uid));
                Assert.Null(snid);
                Assert.Null(uid);
            }
        }

        [Fact]
        public void SecureGuestsAreNamedToTheServersUnderTheGuestLoginNetwork()
        {
            Uid uid = new Uid("42");
            Assert.Equal("29:42", SnidUid.CreateSnidUidString(new Snid(SNID.SecureGuest), uid));
            // The "true" form writes a secure guest as 18 where the plain form wrote 29, while
            // Facebook stays 1 in both.
            Assert.Equal("18:42", SnidUid.CreateTrueSnidUidString(new Snid(SNID.SecureGuest), uid));
            Assert.Equal("1:42", SnidUid.CreateTrueSnidUidString(new Snid(SNID.Facebook), uid));
        }
    }
}

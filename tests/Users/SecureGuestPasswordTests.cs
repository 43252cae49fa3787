/*
 * Checks ValidatePassword's rules for a password and its confirmation, plus the stat name reported
 * for one failure.
 */
using Wellezo.Casino.Utility;
using Xunit;
using Status = Wellezo.Casino.Utility.SecureGuestPasswordHelper.PasswordStatus;

namespace Tests.Users
{
    /// <summary>
    /// J06/J08: the password rules checked before a secure guest signs up or changes password.
    /// </summary>
    public class SecureGuestPasswordTests
    {
        [Fact]
        public void PasswordsMustMatchHaveTheLengthAndUsePrintableCharacters()
        {
            Assert.Equal(Status.OK, SecureGuestPasswordHelper.ValidatePassword("Secret#12", "Secret#12"));
            // OK and Success must hold the same value for both asserts to pass.
            Assert.Equal(Status.Success, SecureGuestPasswordHelper.ValidatePassword("Secret#12", "Secret#12"));

            Assert.Equal(Status.FAILED_COMPARISON, SecureGuestPasswordHelper.ValidatePassword("Secret#12", "secret#12"));
            // A null confirmation is a comparison failure, not an exception.
            Assert.Equal(Status.FAILED_COMPARISON, SecureGuestPasswordHelper.ValidatePassword("Secret#12", null));

            Assert.Equal(Status.FAILED_LENGTH, SecureGuestPasswordHelper.ValidatePassword("abc12", "abc12"));
            // Five characters fail and six pass, so six is the shortest length allowed.
            Assert.Equal(Status.OK, SecureGuestPasswordHelper.ValidatePassword("abc123", "abc123"));
            string longest = new string('a', SecureGuestPasswordHelper.MaximumLength);
            // MaximumLength itself passes and one more character fails: the upper bound is
            // inclusive.
            Assert.Equal(Status.OK, SecureGuestPasswordHelper.ValidatePassword(longest, longest));
            Assert.Equal(Status.FAILED_LENGTH, SecureGuestPasswordHelper.ValidatePassword(longest + "a", longest + "a"));

            // A space and a non-ASCII letter each fail the character check.
            Assert.Equal(Status.FAILED_CHARACTER_CHECK, SecureGuestPasswordHelper.ValidatePassword("two words", "two words"));
            Assert.Equal(Status.FAILED_CHARACTER_CHECK, SecureGuestPasswordHelper.ValidatePassword("pässwort", "pässwort"));

            Assert.Equal("password_length", SecureGuestPasswordHelper.GetStatNameForPasswordStatus(Status.FAILED_LENGTH));
        }
    }
}

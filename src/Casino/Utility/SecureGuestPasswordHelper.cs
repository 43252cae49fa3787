namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// The password rules of secure guest accounts, checked before a password goes to the server:
    /// the confirmation must repeat it, it must be MinimumLength to MaximumLength characters long,
    /// and it may hold only printable ASCII characters other than the space.
    /// </summary>
    public static class SecureGuestPasswordHelper
    {
        /// <summary>
        /// Success is the same value as OK; the screens use either name.
        /// </summary>
        public enum PasswordStatus
        {
            OK = 0,
            Success = OK,
            FAILED_COMPARISON,
            FAILED_LENGTH,
            FAILED_CHARACTER_CHECK
        }

        public const int MinimumLength = 6;
        public const int MaximumLength = 20;

        private const char FirstAllowedCharacter = '!';
        private const char LastAllowedCharacter = '~';

        /// <summary>
        /// Returns the first rule broken, in the order comparison, length, characters. A null
        /// password counts as empty.
        /// </summary>
        public static PasswordStatus ValidatePassword(string password, string confirmationPassword)
        {
            password = password ?? string.Empty;
            confirmationPassword = confirmationPassword ?? string.Empty;

            if (!string.Equals(password, confirmationPassword, System.StringComparison.Ordinal))
            {
                return PasswordStatus.FAILED_COMPARISON;
            }

            if (password.Length < MinimumLength || password.Length > MaximumLength)
            {
                return PasswordStatus.FAILED_LENGTH;
            }

            foreach (char character in password)
            {
                if (character < FirstAllowedCharacter || character > LastAllowedCharacter)
                {
                    return PasswordStatus.FAILED_CHARACTER_CHECK;
                }
            }

            return PasswordStatus.OK;
        }

        /// <summary>
        /// The name under which the auth flow tracking reports a password check.
        /// </summary>
        public static string GetStatNameForPasswordStatus(PasswordStatus status)
        {
            switch (status)
            {
                case PasswordStatus.FAILED_COMPARISON:
                    return "password_match";
                case PasswordStatus.FAILED_LENGTH:
                    return "password_length";
                case PasswordStatus.FAILED_CHARACTER_CHECK:
                    return "password_characters";
                default:
                    return "ok";
            }
        }
    }
}

/*
 * Pairs a key with a token, settable only in the constructor, and reports validity and a key=token
 * text form.
 */
namespace Wellezo.Casino.Auth {
    public class AuthCredential {
        public AuthCredential(string key, string token) {
            this.key = key;
            this.token = token;
        }

        public string key { get; private set; }

        public string token { get; private set; }

        /// <summary>
        /// Both must be non-null and non-empty.
        /// </summary>
        public bool IsValid() {
            return !(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(token));
        }

        public override string ToString() {
            return string.Format("{0}={1}", key ?? "(null)", token ?? "(null)");
        }
    }
}

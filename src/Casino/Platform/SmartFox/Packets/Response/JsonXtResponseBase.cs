using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{	
	/// <summary>
	/// Represents a response to JSON formatted messages
	/// </summary>
	public abstract class JsonXtResponseBase : JsonResponseBase
	{
        private const string CMD_RESPONSE = "xt";

        /// <summary>
        /// The message response action key.
        /// </summary>
        public override string actionKey
        {
            get 
            {
                string command = commandKey;
                // The action key is "xt-" plus the command, for example "xt-login". An empty or
                // null command gives plain "xt". This prefix differs from the "xtRes" used by
                // string and XML replies.
                return string.IsNullOrEmpty(command) == false ? string.Format( "{0}-{1}", CMD_RESPONSE, command) : CMD_RESPONSE;
            }
        }
		
		/// <summary>
		/// Create a new response.
		/// </summary>
		public JsonXtResponseBase()
			:base()
		{
		}
	}
}

using Wellezo.Casino.Network;
using Wellezo.Core.Util;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
	// handles calling the validate endpoint for the recaptcha service
	public class ReCaptchaValidationRequest :  AjaxRequest
	{
		/// <summary>
		/// Sends the token unchanged under the usertoken key with the ReCaptchaFlow_Validation
		/// request.
		/// </summary>
		public ReCaptchaValidationRequest(string token) : base ( "ReCaptchaFlow_Validation" ) 
		{
			AddParameter( UserTokenKey, token);				
		}

		public const string UserTokenKey = "usertoken";
	}
}

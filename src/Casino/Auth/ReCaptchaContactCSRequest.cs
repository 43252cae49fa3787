/*
 * Builds the ReCaptchaFlow_ContactCS ajax request, sending the given email under the parameter key
 * e.
 */
using Wellezo.Core.Util;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Auth
{
	public class ReCaptchaContactCSRequest :  AjaxRequest
	{
		public ReCaptchaContactCSRequest( string email ) : base( "ReCaptchaFlow_ContactCS"  ) 
		{
			AddParameter( UserEmailKey, email );
		}
		
		public const string UserEmailKey = "e";
	}
}

using Wellezo.Casino.Network;

namespace Wellezo.Poker.Profile
{
	/// <summary>
	/// <para>Gets a list of valid abuse categories.</para>
	/// <para>X-AH-API: GetAbuseCategory</para>
	/// </summary>
	/// <example>GetAbuseCategoryAjaxRequest</example>
	public class GetAbuseCategoryAjaxRequest : AjaxRequest
	{
		/// <summary>
		/// Sends no parameters; the API name alone identifies the call.
		/// </summary>
		public GetAbuseCategoryAjaxRequest() : base("GetAbuseCategory")
		{
		}
	}
}

// Stands in for the server side of the localization override (OverrideLocFeature): the pre-auth
// config carries locOverrideData, {so: whether to override, olfp: URL of the file to lay over the
// baked texts}. The file itself is served from wherever the URL points (a CDN).
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// URL of the localization file clients are told to use; null or empty sends no override.
        /// The environment variable LOC_OVERRIDE_URL sets it at the start.
        /// </summary>
        public static string locOverrideFilePath = System.Environment.GetEnvironmentVariable("LOC_OVERRIDE_URL");

        private static JsonObject LocOverrideData()
        {
            return new JsonObject
            {
                ["so"] = !string.IsNullOrEmpty(locOverrideFilePath),
                ["olfp"] = locOverrideFilePath ?? string.Empty
            };
        }
    }
}

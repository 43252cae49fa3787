/*
 * Reads the standard AJAX envelope (action, requestData, responseSuccess, responseCode,
 * responseMessage, responseData) from a JSON dictionary into read-only properties, with defaults
 * for missing fields.
 */
using Wellezo.Casino.Utility;


namespace Wellezo.Casino.Network
{
    public class AjaxResponse
    {
        private string rawJson;
        public string action { get; private set; }
        public CheckableDictionary requestData { get; private set; }
        public int code { get; private set; }
        public string message { get; private set; }
        public CheckableDictionary responseData { get; private set; }
        public bool success { get; private set; }

        public AjaxResponse() : this(new JSONDictionary()) { }

        /// <summary>
        /// The chained constructor runs first and sets rawJson from the dictionary; this assignment
        /// then keeps the original text for ToString.
        /// </summary>
        public AjaxResponse(string json) : this(new JSONDictionary(json))
        {
            rawJson = json;
        }

        /// <summary>
        /// Missing fields fall back to "UnknownAction", false, -1 and "No Message", so the
        /// parameterless constructor yields an unsuccessful response with code -1.
        /// </summary>
        public AjaxResponse(CheckableDictionary data)
        {
            this.action = data.GetString("action", "UnknownAction");
            this.requestData = data.GetDictionaryCheckable<JSONDictionary> ("requestData");
            this.success = data.GetBool("responseSuccess", false);
            this.code = data.GetInt("responseCode", -1);
            this.message = data.GetString("responseMessage", "No Message");
            this.responseData = data.GetDictionaryCheckable<JSONDictionary> ("responseData");
            rawJson = data.ToString();
        }

        public override string ToString()
        {
            return rawJson;
        }

        /// <summary>
        /// Stricter than a bare success check: responseData must also hold at least one entry.
        /// </summary>
        public static bool IsResponseSuccessfulDataNotNullOrEmpty(AjaxResponse response)
        {
            return response != null && response.success && response.responseData != null
                && 0 < response.responseData.Count;
        }

    }
  
}

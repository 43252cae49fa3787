/*
 * Builds a URL by keeping a base URL and a dictionary of query parameters, and joining them only
 * when ToString is called. Values are percent-escaped with Uri.EscapeDataString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Builds a url from a base url and a set of query parameters, escaping the parameter values.
    /// </summary>
    public class UrlBuilder
    {
        private string baseUrl;
        private Dictionary<string, string> keyValueParameters;

        public UrlBuilder()
        {
            InitializeUrlBuilder(string.Empty);
        }

        public UrlBuilder(string baseUrl)
        {
            InitializeUrlBuilder(baseUrl);
        }

        private void InitializeUrlBuilder(string baseUrl)
        {
            keyValueParameters = new Dictionary<string, string>();
            this.baseUrl = baseUrl;
        }

        public void SetBaseUrl(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public string GetBaseUrl()
        {
            return baseUrl;
        }

        public void SetUrlParameter(string key, string value)
        {
            // Assigning by index replaces any earlier value for the same key, so each key appears
            // only once in the output.
            keyValueParameters[key] = value;
        }

        public string GetUrlParameter(string key)
        {
            string v = null;
            keyValueParameters.TryGetValue(key, out v);
            // Returns null when the key was never set.
            return v;
        }

        public override string ToString()
        {
            string baseUrl = this.baseUrl ?? string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append(baseUrl);
            // If the base URL already has a query, the parameters continue it with '&'; otherwise
            // '?' starts a new one.
            if (baseUrl.IndexOf('?') != -1)
            {
                sb.Append('&');
            }
            else
            {
                sb.Append('?');
            }

            foreach (KeyValuePair<string, string> keyValue in keyValueParameters)
            {
                string key = keyValue.Key ?? string.Empty;
                string value = keyValue.Value ?? string.Empty;
                sb.Append(key).Append('=').Append(Uri.EscapeDataString(value)).Append('&');
            }

            // Drops the last separator. With no parameters, this removes the lone '?' or '&', so
            // the result is just the base URL. Example: base "a?x=1" with b="c d" gives
            // "a?x=1&b=c%20d".
            sb.Length--;

            return sb.ToString();
        }
    }
}

using System;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Network
{
    public class EPResponse
    {
        /// <summary>
        /// errorCode 0 makes wasSuccessful false. This is the response used for transport failures.
        /// </summary>
        public EPResponse()
        {
            payload = new CheckableDictionary();
            errorCode = 0;
        }

        public EPResponse(CheckableDictionary data)
        {
            payload = data;
            if (payload == null)
            {
                payload = new CheckableDictionary();
            }
            // A missing "err" reads as 0, so a reply without it counts as a failure.
            errorCode = payload.GetInt("err", 0);

            // Unknown codes are only logged; the response is still built and handled normally.
            if (!Enum.IsDefined(typeof(EPErrorCode), errorCode))
            {
                Singleton<Log>.instance.Error("Encountered unsupported EP response error code=" + errorCode);
            }
        }

        public int errorCode { get; private set; }
        /// <summary>
        /// Only a positive err counts as success. For example, err=1 succeeds, while err=0 and
        /// err=-1 fail.
        /// </summary>
        public bool wasSuccessful { get { return errorCode > 0; } }
        public CheckableDictionary payload { get; private set; }

        public CheckableDictionary GetResultDictionary()
        {
            return payload.GetDictionaryCheckable<CheckableDictionary>("res");
        }

        /// <summary>
        /// Default check for validator callbacks.
        /// Validates response data to make sure the request was successful, and response payload is not null, and has a valid count.
        /// </summary>
        /// <param name="response">Response object containing result data from the EP call.</param>
        /// <returns>True if the response was successful and payloads not null and count is not 0. Else false.</returns>
        public static bool IsResponseSuccessfulDataNotNullOrEmpty(EPResponse response)
        {
            // Stricter than the default validator: the payload must also contain at least one
            // entry.
            return ((response != null)
                && response.wasSuccessful
                && (response.payload != null)
                && (0 < response.payload.Count));
        }
    }
}

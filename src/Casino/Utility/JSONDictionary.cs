using System.Collections.Generic;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// A CheckableDictionary read from JSON text. Text that is not a JSON object gives an empty
    /// dictionary, so the response checks that follow (Count, Contains) see no data.
    /// </summary>
    public class JSONDictionary : CheckableDictionary
    {
        public JSONDictionary()
        {
        }

        public JSONDictionary(IDictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public JSONDictionary(string json) : base(Json.Deserialize(json) as Dictionary<string, object>)
        {
        }
    }
}

/*
 * Builds one challenge destination from a server entry, made of the key it was stored under plus a
 * dictionary holding a localized name and an RGB color list. A null or empty destinationType logs
 * an error and returns at once, which leaves destinationName empty and color null.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    //Challenge Destination
    public class ChallengeDestination
    {
        public string destinationType = string.Empty;        // Key passed from server
        public List<int> color;                              // Destination color (RGB) values
        public string destinationName = string.Empty;        // Destination localized name

        public const string LocalizedDestinationNameKey = "locName";
        public const string ColorMapListKey = "DestinationColor";
        public const int NumberOfValuesInRGB = 3;
        public const float RGBMaxValue = 255f;

        public ChallengeDestination(string destinationType, CheckableDictionary destinationInfo)
        {
            if (string.IsNullOrEmpty(destinationType))
            {
                Log.instance.Error("{0} Null destinationType while trying to initialize a new instance of ChallengeDestinations.", "ChallengesError:");
                return;
            }

            this.destinationType = destinationType;
            // destinationInfo is read without a null check, so it must be non-null once
            // destinationType passes; missing keys fall back to an empty name and an empty list.
            destinationName = destinationInfo.GetString(LocalizedDestinationNameKey, string.Empty);
            color = destinationInfo.GetListInt(ColorMapListKey, new List<int>());
        }
    }
}

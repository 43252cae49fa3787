using System;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Sets up the correct slider mapping based on an animation curve
    /// dragging the slider to a point on a curve which affects the value proportion to the slider.  Begin vertices and end
    /// vertices on the curve are the maximum and minimum point.
    /// </summary>
    public class SliderRawToScaledValue : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// Stands in for a flat tangent, whose reciprocal would be infinite. It becomes a slope of
        /// 100 on the inverse curve.
        /// </summary>
        private const float MinimumTangentValue = 0.01f;

        [SerializeField] private AnimationCurve rawToScaledCurve;
        private AnimationCurve scaledToRawCurve;
        private bool isInitialized;

        #region UnityMethods

        /// <summary>
        /// Generates a curve that evaluates percentages when the curve is animated from the start point to the
        /// end point.  Defaults to linear values on [0,0] to [1,1] which is equivalent to raw values of a slider
        /// unaffected by this class
        /// </summary>
        private void Awake()
        {
            // The inverse curve is the serialized curve mirrored on the diagonal, with each key's
            // time and value swapped. It only inverts correctly while the curve rises steadily
            // from start to end.
            scaledToRawCurve = new AnimationCurve();
            
            // keys returns a copy, so editing frames leaves rawToScaledCurve unchanged.
            Keyframe[] frames = rawToScaledCurve.keys;
            
            for (int i = 0, count = frames.Length; i < count; i++)
            {
                // swap out for the reverse effect
                float time = frames[i].time;
                frames[i].time = frames[i].value;
                frames[i].value = time;

                float inTangentValue = frames[i].inTangent;
                if(inTangentValue == 0)
                {
                    Singleton<Log>.instance.Error("[SliderRawToScaledValue] - Tangent Values of 0 cannot be reverse-mapped");
                    inTangentValue = MinimumTangentValue;
                }
                
                float outTangentValue = frames[i].outTangent;
                if(outTangentValue == 0)
                {
                    Singleton<Log>.instance.Error("[SliderRawToScaledValue] - Tangent Values of 0 cannot be reverse-mapped");
                    outTangentValue = MinimumTangentValue;
                }
                
                // Mirroring turns a slope dy/dx into dx/dy. Example: a tangent of 2 becomes 0.5.
                frames[i].inTangent = 1 / inTangentValue;
                frames[i].outTangent = 1 / outTangentValue;
                
                scaledToRawCurve.AddKey(frames[i]);
            }
            
            isInitialized = true;
        }
        #endregion // UnityMethods
        
        /// <summary>
        /// Gets the scaled value from raw value according to the curve provided in this file.
        /// </summary>
        /// <param name="rawValue">
        /// A <see cref="System.Single"/> The raw data value on a 0 to 1 scale.
        /// </param>
        /// <returns>
        /// A <see cref="System.Single"/> The scaled value as rendered on a curve
        /// </returns>
        public float GetScaledValueFromRaw(float rawValue)
        {
            // Before Awake, both mappings are the identity.
            if(isInitialized)
            {
                return rawToScaledCurve.Evaluate(rawValue);
            }
            
            return rawValue;
        }
        
        /// <summary>
        /// Gets the raw value from provided the scaled value according to the curve setting
        /// </summary>
        /// <param name="scaledValue">
        /// A <see cref="System.Single"/> the value from which the scaled curve had remapped
        /// </param>
        /// <returns>
        /// A <see cref="System.Single"/>
        /// </returns>
        public float GetRawValueFromScaled(float scaledValue)
        {
            if(isInitialized)
            {
                return scaledToRawCurve.Evaluate(scaledValue);
            }

            return scaledValue;
        }
    }
}

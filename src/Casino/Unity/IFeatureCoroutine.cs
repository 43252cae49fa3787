using System.Collections;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// A feature request a coroutine can yield on: it runs until the request is answered, then
    /// holds the feature and whether it loaded.
    /// </summary>
    public interface IFeatureCoroutine<TFeature> : IEnumerator where TFeature : Feature
    {
        TFeature feature { get; }
        bool success { get; }
    }
}

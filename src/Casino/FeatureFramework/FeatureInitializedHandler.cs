namespace Wellezo.Casino.FeatureFramework
{
    /// <summary>
    /// Called once when a feature has finished loading, successfully or not.
    /// </summary>
    public delegate void FeatureInitializedHandler(Feature feature, string name, bool successful);
}

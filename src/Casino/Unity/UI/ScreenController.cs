/*
 * Declares six parameterless void delegate types used as callbacks for screen load, transition
 * completion, load cancellation, and feature load success or failure.
 */
using Wellezo.Casino.Unity.Localization;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI
{
	public delegate void OnScreenLoadedHandler();
	public delegate void OnDoneTransitioningHandler();
	public delegate void OnTransitionsDoneHandler();
	public delegate void ScreenLoadCanceledHandler();
	public delegate void OnFeaturesLoadedHandler();
	public delegate void OnFeatureFailedToLoadHandler();
}

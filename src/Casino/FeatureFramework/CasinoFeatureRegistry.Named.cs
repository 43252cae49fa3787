using System;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.FeatureFramework
{
    /// <summary>
    /// The calls by feature name with a FeatureInitializedHandler that the older callers use. The
    /// handler gets (feature, name, true) once the feature has initialized, or (null, name, false)
    /// when it fails or the name is unknown; RemoveInitializationHandlerForFeature cancels the
    /// requests of that handler that have not answered yet.
    /// </summary>
    public sealed partial class CasinoFeatureRegistry
    {
        private sealed class NamedHandlerRequest
        {
            public string name;
            public FeatureInitializedHandler handler;
            public ICancelable request;
        }

        private readonly List<NamedHandlerRequest> namedHandlerRequests = new List<NamedHandlerRequest>();

        /// <summary>
        /// forceNew builds a new instance (a refresh). Answers come on a later frame, as Request's do.
        /// </summary>
        public void Request<TFeature>(string name, FeatureInitializedHandler handler, bool forceNew = false) where TFeature : Feature
        {
            NamedHandlerRequest entry = new NamedHandlerRequest { name = name, handler = handler };
            namedHandlerRequests.Add(entry);
            entry.request = Request<TFeature>(name,
                feature => FinishNamedHandlerRequest(entry, feature, true),
                () => FinishNamedHandlerRequest(entry, null, false),
                forceNew);
        }

        public void RemoveInitializationHandlerForFeature(string name, FeatureInitializedHandler handler)
        {
            for (int i = namedHandlerRequests.Count - 1; i >= 0; i--)
            {
                NamedHandlerRequest entry = namedHandlerRequests[i];
                if (entry.name == name && entry.handler == handler)
                {
                    namedHandlerRequests.RemoveAt(i);
                    entry.request.Cancel();
                }
            }
        }

        /// <summary>
        /// Runs at once: callback with the initialized feature of that name, otherwise a warning
        /// and failureCallback.
        /// </summary>
        public void InvokeOnLoadedFeature<TFeature>(string name, Action<TFeature> callback, Action failureCallback = null) where TFeature : Feature
        {
            TFeature feature = GetCached<TFeature>(name);
            if (feature != null)
            {
                callback(feature);
                return;
            }

            Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"InvokeOnLoadedFeature\" msg=\"Feature is not loaded\" name=\"{0}\"", name);
            if (failureCallback != null)
            {
                failureCallback();
            }
        }

        /// <summary>
        /// As above; without the feature, the failure callback's result, or the default.
        /// </summary>
        public TResult InvokeOnLoadedFeature<TFeature, TResult>(string name, Func<TFeature, TResult> callback, Func<TResult> failureCallback = null) where TFeature : Feature
        {
            TFeature feature = GetCached<TFeature>(name);
            if (feature != null)
            {
                return callback(feature);
            }

            Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"InvokeOnLoadedFeature\" msg=\"Feature is not loaded\" name=\"{0}\"", name);
            return failureCallback != null ? failureCallback() : default(TResult);
        }

        private void FinishNamedHandlerRequest(NamedHandlerRequest entry, Feature feature, bool successful)
        {
            namedHandlerRequests.Remove(entry);
            if (entry.handler != null)
            {
                entry.handler(feature, entry.name, successful);
            }
        }
    }
}

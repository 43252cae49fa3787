/*
 * Keeps one shared instance per registered feature type and hands it to callers through callbacks
 * once it has initialized. RegisterTypes turns feature attributes into registry, typesByName and
 * per-feature variant maps. Every Request overload ends in RequestInternal, which either serves an
 * initialized cached instance through InvokeOnNextFrame or creates the configured variant, queues
 * the caller's handle and starts initialization. When initialization completes, the queued handles
 * for that type are drained, and subscribers added through RequestAndSubscribe hear each later
 * initialization result of the same instance. ClearCached, ClearAllCached and Refresh dispose
 * instances so that the next request builds a fresh one.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.FeatureFramework
{
    public sealed partial class CasinoFeatureRegistry : TypeRegistry<Feature, FeatureAttribute>
    {
        // Map from feature type to its config.
        private readonly IDictionary<Type, FeatureConfig> registry = new Dictionary<Type, FeatureConfig>();
        // Map from CasinoFeatureAttribute name to feature type.
        private readonly IDictionary<string, Type> typesByName = new Dictionary<string, Type>();
        /// <summary>
        /// Holds one live instance per base feature type, whether it has finished initializing or
        /// not. GetCached only returns entries whose isInitialized is true, but RequestInternal
        /// reuses any entry, so a second request made during initialization joins the same
        /// instance.
        /// </summary>
        private readonly IDictionary<Type, Feature> cache = new Dictionary<Type, Feature>();
        /// <summary>
        /// Pending request handles waiting for a feature's initialization. They are grouped by base
        /// type together with the TFeature the caller asked for, because draining a queue casts
        /// every handle in it to InvokeOnFeatureInitializedHandle of that one TFeature.
        /// </summary>
        private readonly IDictionary<HandleKey, Queue<CallbackHandle>> callbackHandles =
            new Dictionary<HandleKey, Queue<CallbackHandle>>();
        /// <summary>
        /// Long-lived listeners added by RequestAndSubscribe, keyed by base feature type.
        /// SubscriptionHandle.Cancel removes an entry once its last subscription is canceled.
        /// </summary>
        private readonly IDictionary<Type, IList<Subscription>> subscriptionsByType =
            new Dictionary<Type, IList<Subscription>>();

        public delegate void AllFeaturesRefreshedHandler(FeatureRefreshReason reason);
        /// <summary>
        /// Raised at the end of Refresh, after the instances that asked to be destroyed have been
        /// disposed and removed. A handler that requests one of those features again gets a new
        /// instance.
        /// </summary>
        public event AllFeaturesRefreshedHandler FeaturesRefreshed;

        /// <summary>
        /// These overloads differ only in which callbacks they pass, and absent ones become null.
        /// The no-argument failure callback runs when the feature is disabled or fails to
        /// initialize. The typed failure callback runs only after a failed initialization and
        /// receives the instance.
        /// </summary>
        public ICancelable Request<TFeature>(Action<TFeature> callback,
                                             Action noArgFailureCallback,
                                             Action<TFeature> failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            return RequestInternal(callback, noArgFailureCallback, failureCallback, refresh, typeof(TFeature));
        }

        public ICancelable Request<TFeature>(Action<TFeature> callback,
                                             Action failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            return RequestInternal(callback, failureCallback, (Action<TFeature>) null, refresh, typeof(TFeature));
        }

        public ICancelable Request<TFeature>(Action<TFeature> callback,
                                             Action<TFeature> failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            return RequestInternal(callback, (Action) null, failureCallback, refresh, typeof(TFeature));
        }

        public ICancelable Request<TFeature>(Action<TFeature> callback,
                                             bool refresh = false) where TFeature : Feature
        {
            return RequestInternal(callback, (Action) null, (Action<TFeature>) null, refresh, typeof(TFeature));
        }

        /// <summary>
        /// With no callbacks this only starts or reuses initialization, so a later GetCached can
        /// find the instance.
        /// </summary>
        public ICancelable Request<TFeature>(bool refresh = false) where TFeature : Feature
        {
            return RequestInternal((Action<TFeature>) null, (Action) null, (Action<TFeature>) null, refresh, typeof(TFeature));
        }

        public ICancelable Request<TFeature>(string typeName,
                                             Action<TFeature> callback,
                                             Action failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            return Request(typeName, callback, failureCallback, (Action<TFeature>) null, refresh);
        }

        public ICancelable Request<TFeature>(string typeName,
                                             Action<TFeature> callback,
                                             bool refresh = false) where TFeature : Feature
        {
            return Request(typeName, callback, (Action) null, (Action<TFeature>) null, refresh);
        }

        public ICancelable Request<TFeature>(string typeName,
                                             bool refresh = false) where TFeature : Feature
        {
            return Request<TFeature>(typeName, (Action<TFeature>) null, (Action) null, (Action<TFeature>) null, refresh);
        }

        public ICancelable Request<TFeature>(string typeName,
                                             Action<TFeature> callback,
                                             Action<TFeature> failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            return Request(typeName, callback, (Action) null, failureCallback, refresh);
        }

        /// <summary>
        /// Resolves typeName to a registered type and requires TFeature to be that type or a base
        /// of it. For example, TFeature = Feature accepts any registered name. An unknown name or a
        /// mismatched TFeature is logged and reported through the failure path instead of throwing.
        /// </summary>
        public ICancelable Request<TFeature>(string typeName,
                                             Action<TFeature> callback,
                                             Action noArgFailureCallback,
                                             Action<TFeature> failureCallback,
                                             bool refresh = false) where TFeature : Feature
        {
            Type type;
            if (typesByName.TryGetValue(typeName, out type) &&
                typeof(TFeature).IsAssignableFrom(type))
            {
                return RequestInternal(callback, noArgFailureCallback, failureCallback, refresh, type);
            }

            Log.instance.Error("class=\"CasinoFeatureRegistry\" method=\"Request\" msg=\"Either incorrect type name or requested type (TFeature) for the feature specified is incorrect.\" typeName=\"{0}\" requestedType=\"{1}\"",
                               typeName, typeof(TFeature));
            // The failure callback is deferred through InvokeOnNextFrame, and the returned handle
            // can cancel it. With no callback there is nothing to cancel, so the shared
            // EmptyCancelable is returned.
            return noArgFailureCallback != null ? InvokeOnNextFrame(noArgFailureCallback) : EmptyCancelable.Instance;
        }

        /// <summary>
        /// These overloads deliver the first result like Request, then keep the callbacks
        /// registered for later initializations of the same feature. All of them end in
        /// RequestAndSubscribeInternal.
        /// </summary>
        public ICancelable RequestAndSubscribe<TFeature>(Action<TFeature> callback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(callback, (Action) null, (Action<TFeature>) null, refresh);
        }

        public ICancelable RequestAndSubscribe<TFeature>(Action<TFeature> callback,
                                                         Action noArgFailureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(callback, noArgFailureCallback, (Action<TFeature>) null, refresh);
        }

        public ICancelable RequestAndSubscribe<TFeature>(Action<TFeature> callback,
                                                         Action<TFeature> failureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(callback, (Action) null, failureCallback, refresh);
        }

        public ICancelable RequestAndSubscribe<TFeature>(Action<TFeature> callback,
                                                         Action noArgFailureCallback,
                                                         Action<TFeature> failureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribeInternal(
                callback, noArgFailureCallback, failureCallback, refresh, typeof(TFeature));
        }

        public ICancelable RequestAndSubscribe<TFeature>(string typeName,
                                                         Action<TFeature> callback,
                                                         Action noArgFailureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(typeName, callback, noArgFailureCallback, (Action<TFeature>) null, refresh);
        }

        public ICancelable RequestAndSubscribe<TFeature>(string typeName,
                                                         Action<TFeature> callback,
                                                         Action<TFeature> failureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(typeName, callback, (Action) null, failureCallback, refresh);
        }

        public ICancelable RequestAndSubscribe<TFeature>(string typeName,
                                                         Action<TFeature> callback,
                                                         bool refresh = false) where TFeature : Feature
        {
            return RequestAndSubscribe(typeName, callback, (Action) null, (Action<TFeature>) null, refresh);
        }

        /// <summary>
        /// Uses the same name resolution and assignability check as the string Request overload, so
        /// an invalid name fails before any subscription object is created.
        /// </summary>
        public ICancelable RequestAndSubscribe<TFeature>(string typeName,
                                                         Action<TFeature> callback,
                                                         Action noArgFailureCallback,
                                                         Action<TFeature> failureCallback,
                                                         bool refresh = false) where TFeature : Feature
        {
            Type type;
            if (typesByName.TryGetValue(typeName, out type) &&
                typeof(TFeature).IsAssignableFrom(type))
            {
                return RequestAndSubscribeInternal(callback, noArgFailureCallback, failureCallback, refresh, type);
            }

            Log.instance.Error("class=\"CasinoFeatureRegistry\" method=\"RequestAndSubscribe\" msg=\"Either incorrect type name or requested type (TFeature) for the feature specified is incorrect.\" typeName=\"{0}\" requestedType=\"{1}\"",
                               typeName, typeof(TFeature));
            return noArgFailureCallback != null ? InvokeOnNextFrame(noArgFailureCallback) : EmptyCancelable.Instance;
        }

        private ICancelable RequestAndSubscribeInternal<TFeature>(
            Action<TFeature> callback,
            Action noArgFailureCallback,
            Action<TFeature> failureCallback,
            bool refresh,
            Type type) where TFeature : Feature
        {
            var subscription = new Subscription<TFeature>(
                callback, noArgFailureCallback, failureCallback);
            // The success and no-argument failure callbacks are wrapped so the subscription is
            // added only after the request's first outcome. The wrappers are never null, so the
            // subscription joins on success, on the disabled-feature path and after a failed
            // initialization (whose handle calls the unwrapped typed failureCallback first). It
            // does not join when the type is unregistered and RequestInternal returns
            // EmptyCancelable.
            ICancelable requestHandle = RequestInternal(
                SubscribeAfterCallback(callback, subscription, type),
                SubscribeAfterCallback(noArgFailureCallback, subscription, type),
                failureCallback, refresh, type);
            // The returned handle cancels both the pending request and the subscription, and it
            // shares this registry's subscriptionsByType dictionary to do so.
            return new SubscriptionHandle<TFeature>(requestHandle, subscription, type, subscriptionsByType);
        }

        /// <summary>
        /// Runs the caller's callback, if there is one, then adds the subscription. The returned
        /// delegate is non-null even when callback is null, which is what lets a null callback
        /// still lead to a subscription.
        /// </summary>
        private Action<TFeature> SubscribeAfterCallback<TFeature>(Action<TFeature> callback,
                                                                  Subscription<TFeature> subscription,
                                                                  Type type)
            where TFeature : Feature
        {
            return feature =>
            {
                if (callback != null)
                {
                    callback(feature);
                }
                Subscribe(subscription, type);
            };
        }

        /// <summary>
        /// Non-generic counterpart used to wrap the no-argument failure callback.
        /// </summary>
        private Action SubscribeAfterCallback(Action callback, Subscription subscription, Type type)
        {
            return () =>
            {
                if (callback != null)
                {
                    callback();
                }
                Subscribe(subscription, type);
            };
        }

        private void Subscribe(Subscription subscription, Type type)
        {
            IList<Subscription> subscriptions;
            if (!subscriptionsByType.TryGetValue(type, out subscriptions))
            {
                subscriptions = new List<Subscription>();
                subscriptionsByType[type] = subscriptions;
            }
            subscriptions.Add(subscription);
        }

        /// <summary>
        /// Works in three stages. An unregistered type stops with an error and EmptyCancelable.
        /// Next, refresh disposes an initialized cached instance; otherwise an initialized instance
        /// goes to the callback through InvokeOnNextFrame. Last, the feature must be registered,
        /// its lever named config.name must be true (the default is false) and its appName must
        /// appear in the client.fallbackApps lever. If so, the cached or new instance is
        /// initialized while the caller's handle waits. If any of these checks fails, the
        /// no-argument failure callback is scheduled.
        /// </summary>
        private ICancelable RequestInternal<TFeature>(Action<TFeature> callback,
                                                      Action noArgFailureCallback,
                                                      Action<TFeature> failureCallback,
                                                      bool refresh,
                                                      Type type) where TFeature : Feature
        {
            if (!EnsureFeatureType(type, "RequestInternal"))
            {
                return EmptyCancelable.Instance;
            }

            if (refresh)
            {
                // ClearCached skips an instance that is still initializing, so a refresh during
                // initialization joins the pending instance instead of starting another.
                ClearCached(type);
            }
            else
            {
                Feature cachedFeature = GetCached(type);
                if (cachedFeature != null)
                {
                    // A cache hit with no callback returns EmptyCancelable and schedules nothing.
                    return callback != null ? InvokeOnNextFrame(callback, (TFeature)cachedFeature) : EmptyCancelable.Instance;
                }
            }

            var app = CasinoApp.instance;
            FeatureConfig config;
            if (registry.TryGetValue(type, out config) &&
                app.levers.Get(config.name, false) &&
                IsInAppPath(app, config.appName))
            {
                Feature feature;
                if (!cache.TryGetValue(type, out feature))
                {
                    // The variant number is the experiment value named after the feature, cast to
                    // int. CreateFeature falls back to variant 0 when no type is registered for
                    // that number.
                    feature = CreateFeature(config, (int)app.experiments.Get(config.name), type);
                    // The instance is cached before initialization so that concurrent requests
                    // reuse it. GetCached still hides it until isInitialized is true.
                    cache[type] = feature;
                }

                return InvokeOnCachedFeatureInitialized(
                    feature, type, callback, noArgFailureCallback, failureCallback);
            }

            return noArgFailureCallback != null ? InvokeOnNextFrame(noArgFailureCallback) : EmptyCancelable.Instance;
        }

        /// <summary>
        /// The handle is both the scheduled requester and the returned ICancelable, so Cancel can
        /// identify the pending invocation by reference.
        /// </summary>
        private ICancelable InvokeOnNextFrame<TFeature>(Action<TFeature> callback, TFeature feature)
        {
            var handle = new InvokeOnNextFrameHandle<TFeature>(callback, feature);
            handle.InvokeOnNextFrame();
            return handle;
        }

        private ICancelable InvokeOnNextFrame(Action callback)
        {
            var handle = new InvokeOnNextFrameHandle(callback);
            handle.InvokeOnNextFrame();
            return handle;
        }

        /// <summary>
        /// The instance reaching here is either new or not yet initialized, because RequestInternal
        /// has already served or cleared any initialized one.
        /// </summary>
        private ICancelable InvokeOnCachedFeatureInitialized<TFeature>(
            Feature feature,
            Type type,
            Action<TFeature> callback,
            Action noArgFailureCallback,
            Action<TFeature> failureCallback) where TFeature : Feature
        {
            var handle = new InvokeOnFeatureInitializedHandle<TFeature>(callback, noArgFailureCallback, failureCallback);
            Queue<CallbackHandle> callbacks;
            var handleKey = new HandleKey(type, typeof(TFeature));
            if (!callbackHandles.TryGetValue(handleKey, out callbacks))
            {
                callbacks = new Queue<CallbackHandle>();
                callbackHandles[handleKey] = callbacks;
            }
            callbacks.Enqueue(handle);

            // The handle is enqueued before Initialize is called, so if Initialize reports
            // completion at once, the handle is already waiting in the queue that the completion
            // drains.
            feature.Initialize((f, name, successful) =>
                OnFeatureInitialized<TFeature>(f, name, successful, type));
            return handle;
        }

        /// <summary>
        /// Looks up the variant type in the config. An unknown number, for example 3 when only 0
        /// and 1 are registered, logs a warning and builds the base type stored as variant 0.
        /// Activator.CreateInstance needs a parameterless constructor. FeatureInitialized is wired
        /// with the base type, so subscribers keyed by base type hear whichever variant runs.
        /// </summary>
        private Feature CreateFeature(FeatureConfig config, int variant, Type type)
        {
            Type variantType;
            if (!config.featureVariants.TryGetValue(variant, out variantType))
            {
                Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"CacheAndInvokeOnFeatureInitialized\" msg=\"Configured feature variant was not found. Falling back to variant 0\" targetVariant={0} feature=\"{1}\"",
                                     variant, type);
                variantType = config.featureVariants[0];
            }
            var feature = (Feature) Activator.CreateInstance(variantType);
            feature.FeatureInitialized += (f, name, successful) => NotifyFeatureSubscriptions(f, successful, type);
            return feature;
        }

        /// <summary>
        /// Completion callback for one (type, TFeature) queue. A failure is logged and the queued
        /// failure callbacks run. The failed instance stays in the cache, and the next request that
        /// passes the checks calls Initialize on it again.
        /// </summary>
        private void OnFeatureInitialized<TFeature>(Feature feature, string name, bool successful, Type type) where TFeature : Feature
        {
            if (!successful)
            {
                Log.instance.Error("class=\"CasinoFeatureRegistry\" method=\"OnFeatureInitialized\" msg=\"Failed to initialize feature; calling failure callback(s). This feature will not be available until it is requested again and successfully initialized.\" feature=\"{0}\"", type);
            }

            Queue<CallbackHandle> callbacks;
            var handleKey = new HandleKey(type, typeof(TFeature));
            if (callbackHandles.TryGetValue(handleKey, out callbacks))
            {
                Action<CallbackHandle, Feature> onInitialized = successful
                    ? new Action<CallbackHandle, Feature>(OnSuccess<TFeature>)
                    : OnFailure<TFeature>;

                // The queue is drained fully before its key is removed. Canceled handles are still
                // dequeued, but their flag suppresses the callbacks. If an earlier completion has
                // already drained and removed this key, nothing runs.
                OnFeatureInitialized(callbacks, feature, onInitialized);
                callbackHandles.Remove(handleKey);
            }
        }

        /// <summary>
        /// A callback that requests the same feature and TFeature during the drain enqueues onto
        /// this same queue object, because the key has not been removed yet. That handle is then
        /// served by this loop with the current result.
        /// </summary>
        private void OnFeatureInitialized(
            Queue<CallbackHandle> callbacks,
            Feature feature,
            Action<CallbackHandle, Feature> onInitialized)
        {
            while (callbacks.Count > 0)
            {
                onInitialized(callbacks.Dequeue(), feature);
            }
        }

        /// <summary>
        /// These casts hold because each queue contains only handles created with this TFeature,
        /// and the feature's type was checked to be assignable to TFeature when it was requested.
        /// </summary>
        private void OnSuccess<TFeature>(CallbackHandle callbackHandle, Feature feature) where TFeature : Feature
        {
            ((InvokeOnFeatureInitializedHandle<TFeature>) callbackHandle).OnSuccess((TFeature) feature);
        }

        private void OnFailure<TFeature>(CallbackHandle callbackHandle, Feature feature) where TFeature : Feature
        {
            ((InvokeOnFeatureInitializedHandle<TFeature>) callbackHandle).OnFailure((TFeature) feature);
        }

        /// <summary>
        /// Runs for every FeatureInitialized event of an instance, independently of any pending
        /// requests. Each subscription casts the feature to its own TFeature.
        /// </summary>
        private void NotifyFeatureSubscriptions(Feature feature, bool successful, Type type)
        {
            IList<Subscription> subscriptions;
            if (!subscriptionsByType.TryGetValue(type, out subscriptions))
            {
                return;
            }

            if (successful)
            {
                for (int i = 0; i < subscriptions.Count; i++)
                {
                    subscriptions[i].OnSuccess(feature);
                }
            }
            else
            {
                for (int i = 0; i < subscriptions.Count; i++)
                {
                    subscriptions[i].OnFailure(feature);
                }
            }
        }

        private static readonly string[] DefaultAppPath = new string[0];
        /// <summary>
        /// A feature is available only when its appName equals an entry of the client.fallbackApps
        /// lever. The comparison uses ordinal, case-sensitive string equality. When the lever is
        /// unset, the empty default makes every feature unavailable. For example, the path {"a",
        /// "b"} admits appName "b" but not "B".
        /// </summary>
        private bool IsInAppPath(CasinoApp app, string targetAppName)
        {
            string[] appPath = app.levers.Get("client.fallbackApps", DefaultAppPath);
            foreach (string curAppName in appPath)
            {
                if (curAppName == targetAppName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only registered base types pass EnsureFeatureType, so asking for a variant class
        /// directly logs an error and returns null.
        /// </summary>
        public TFeature GetCached<TFeature>() where TFeature : Feature
        {
            if (!EnsureFeatureType(typeof(TFeature), "GetCached"))
            {
                return null;
            }
            return (TFeature) GetCached(typeof(TFeature));
        }

        /// <summary>
        /// Returns null without a warning when the name is unknown or nothing initialized is
        /// cached. A warning is logged only when an initialized instance exists but is not a
        /// TFeature.
        /// </summary>
        public TFeature GetCached<TFeature>(string typeName) where TFeature : Feature
        {
            Type type;
            if (typesByName.TryGetValue(typeName, out type))
            {
                var feature = GetCached(type);
                if (feature is TFeature)
                {
                    return (TFeature) feature;
                }
                if (feature != null)
                {
                    Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"GetCached\" msg=\"Requested feature type was incorrect.\" requestedType=\"{0}\" typeName=\"{1}\"",
                                         typeof(TFeature), typeName);
                }
            }
            return null;
        }

        /// <summary>
        /// The initialized feature registered under the feature name, or null (as GetCached).
        /// </summary>
        public TFeature GetLoadedFeature<TFeature>(string name) where TFeature : Feature { return GetCached<TFeature>(name); }

        /// <summary>
        /// An instance that is still initializing counts as absent.
        /// </summary>
        private Feature GetCached(Type type)
        {
            Feature feature;
            if (cache.TryGetValue(type, out feature) && feature.isInitialized)
            {
                return feature;
            }
            return null;
        }

        public void ClearCached<TFeature>() where TFeature : Feature
        {
            if (!EnsureFeatureType(typeof(TFeature), "ClearCached"))
            {
                return;
            }
            ClearCached(typeof(TFeature));
        }

        public void ClearCached(string typeName)
        {
            Type type;
            if (typesByName.TryGetValue(typeName, out type))
            {
                ClearCached(type);
            }
        }

        /// <summary>
        /// Disposes and removes only an initialized instance. One that is still initializing is
        /// kept so its queued requests can still complete.
        /// </summary>
        private void ClearCached(Type type)
        {
            Feature feature;
            if (cache.TryGetValue(type, out feature) && feature.isInitialized)
            {
                feature.Dispose();
                cache.Remove(type);
            }
        }

        /// <summary>
        /// Unlike ClearCached, this disposes every instance, including ones still initializing. It
        /// leaves any queued handles in callbackHandles untouched.
        /// </summary>
        public void ClearAllCached()
        {
            foreach (Feature feature in cache.Values)
            {
                feature.Dispose();
            }
            cache.Clear();
        }

        /// <summary>
        /// Calls the callback synchronously, and only when an initialized instance exists;
        /// otherwise it logs and calls failureCallback if one is given. Unlike Request, it never
        /// starts initialization. An unregistered type returns without calling either callback.
        /// </summary>
        public void InvokeOnCached<TFeature>(Action<TFeature> callback, Action failureCallback = null) where TFeature : Feature
        {
            if (!EnsureFeatureType(typeof(TFeature), "InvokeOnCached"))
            {
                return;
            }

            TFeature feature = GetCached<TFeature>();
            if (feature == null)
            {
                Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"InvokeOnCached\" msg=\"InvokeOnCached called when feature is not cached\" feature=\"{0}\"",
                                     typeof(TFeature));
                if (failureCallback != null)
                {
                    failureCallback();
                }
            }
            else
            {
                callback(feature);
            }
        }

        /// <summary>
        /// Same as above, but returns a result. It returns default(TResult), for example null or 0,
        /// when the type is unregistered or when nothing is cached and no failure callback is
        /// given.
        /// </summary>
        public TResult InvokeOnCached<TFeature, TResult>(
            Func<TFeature, TResult> callback,
            Func<TResult> failureCallback = null) where TFeature : Feature
        {
            if (!EnsureFeatureType(typeof(TFeature), "InvokeOnCached"))
            {
                return default(TResult);
            }

            TFeature feature = GetCached<TFeature>();
            if (feature == null)
            {
                Log.instance.Warning("class=\"CasinoFeatureRegistry\" method=\"InvokeOnCached\" msg=\"InvokeOnCached called when feature is not cached\" feature=\"{0}\"",
                                     typeof(TFeature));
                if (failureCallback != null)
                {
                    return failureCallback();
                }
                return default(TResult);
            }

            return callback(feature);
        }

        /// <summary>
        /// Types are collected first and removed in a second loop, because removing from a
        /// Dictionary while enumerating its keys throws InvalidOperationException. Every cached
        /// instance, initialized or not, decides for itself through ShouldDestroyOnRefresh.
        /// </summary>
        public void Refresh(FeatureRefreshReason reason)
        {
            var destroyed = new List<Type>();
            foreach (Type type in cache.Keys)
            {
                if (cache[type].ShouldDestroyOnRefresh(reason))
                {
                    destroyed.Add(type);
                }
            }
            foreach (Type type in destroyed)
            {
                cache[type].Dispose();
                cache.Remove(type);
            }

            if (FeaturesRefreshed != null)
            {
                FeaturesRefreshed(reason);
            }
        }

        /// <summary>
        /// Base types must be registered before variants, because variant registration looks up
        /// each base config in registry.
        /// </summary>
        protected override void RegisterTypes(IDictionary<Type, FeatureAttribute[]> types)
        {
            RegisterBaseFeatureTypes(types);
            RegisterVariantFeatureTypes(types);
        }

        /// <summary>
        /// A type's first CasinoFeatureAttribute makes it a base feature, and the break ignores any
        /// later ones. An abstract type or a name already in use throws, which stops registration.
        /// </summary>
        private void RegisterBaseFeatureTypes(IDictionary<Type, FeatureAttribute[]> types)
        {
            foreach (Type type in types.Keys)
            {
                var attributes = types[type];
                foreach (FeatureAttribute attribute in attributes)
                {
                    var casinoFeature = attribute as CasinoFeatureAttribute;
                    if (casinoFeature != null)
                    {
                        if (Reflection.IsAbstract(type))
                        {
                            throw new InvalidOperationException(string.Format(
                                "class=\"CasinoFeatureRegistry\" method=\"RegisterBaseFeatureTypes\" msg=\"An abstract class has a CasinoFeatureAttribute. Only concrete classes can have a CasinoFeatureAttribute.\" type=\"{0}\"",
                                type));
                        }
                        if (typesByName.ContainsKey(casinoFeature.name))
                        {
                            throw new InvalidOperationException(string.Format(
                                "class=\"CasinoFeatureRegistry\" method=\"RegisterBaseFeatureTypes\" msg=\"More than one feature class share the same name. Feature classes must have unique names.\" type=\"{0}\" name=\"{1}\"",
                                type, casinoFeature.name));
                        }

                        registry[type] = new FeatureConfig(type, casinoFeature.name, casinoFeature.appName);
                        typesByName[casinoFeature.name] = type;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A variant attribute names its base type and a variant number. Attributes whose base type
        /// is not registered are skipped silently. The variant must derive from the type stored as
        /// variant 0. If two types claim the same number, the later one in iteration order
        /// overwrites the earlier.
        /// </summary>
        private void RegisterVariantFeatureTypes(IDictionary<Type, FeatureAttribute[]> types)
        {
            foreach (Type type in types.Keys)
            {
                var attributes = types[type];
                foreach (FeatureAttribute attribute in attributes)
                {
                    var variantFeature = attribute as FeatureVariantAttribute;
                    FeatureConfig config;
                    if (variantFeature != null && registry.TryGetValue(variantFeature.type, out config))
                    {
                        Type baseFeatureType = config.featureVariants[0];
                        if (!baseFeatureType.IsAssignableFrom(type))
                        {
                            throw new InvalidOperationException(string.Format(
                                "class=\"CasinoFeatureRegistry\" method=\"RegisterVariantFeatureTypes\" msg=\"Feature variant type does not derive from given base feature type.\" baseType=\"{0}\" variantType=\"{1}\"",
                                baseFeatureType, type));
                        }
                        config.featureVariants[variantFeature.variant] = type;
                    }
                }
            }
        }

        /// <summary>
        /// Only base types are keys of registry; variant types are reachable only through a
        /// FeatureConfig.
        /// </summary>
        private bool EnsureFeatureType(Type type, string method)
        {
            if (!registry.ContainsKey(type))
            {
                Log.instance.Error("class=\"CasinoFeatureRegistry\" method=\"{0}\" msg=\"Requested type is not a registered feature.\" type=\"{1}\"",
                                   method, type);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Variant 0 is the base type unless a variant attribute with number 0 replaces it.
        /// </summary>
        private sealed class FeatureConfig
        {
            public readonly string name;
            public readonly string appName;
            public readonly IDictionary<int, Type> featureVariants = new Dictionary<int, Type>();

            public FeatureConfig(Type featureType, string name, string appName)
            {
                this.name = name;
                featureVariants[0] = featureType;
                this.appName = appName;
            }
        }

        /// <summary>
        /// Key with value equality over both types, hashed by combining them with 17 and 31. For
        /// example, Request&lt;Feature&gt;("x") and Request&lt;X&gt;() for the same type X produce
        /// different keys and therefore separate queues.
        /// </summary>
        private struct HandleKey
        {
            private readonly Type type;
            private readonly Type requestedType;

            public HandleKey(Type type, Type requestedType)
            {
                this.type = type;
                this.requestedType = requestedType;
            }

            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 31 + type.GetHashCode();
                hash = hash * 31 + requestedType.GetHashCode();
                return hash;
            }

            public override bool Equals(object other)
            {
                if (!(other is HandleKey))
                {
                    return false;
                }
                var otherKey = (HandleKey) other;
                return this.type.Equals(otherKey.type) && this.requestedType.Equals(otherKey.requestedType);
            }
        }

        /// <summary>
        /// Captures the feature at request time, so the scheduled lambda passes that same instance
        /// even if the cache is cleared before it runs.
        /// </summary>
        private sealed class InvokeOnNextFrameHandle<TFeature> : ICancelable
        {
            private readonly Action<TFeature> callback;
            private readonly TFeature feature;

            public InvokeOnNextFrameHandle(Action<TFeature> callback, TFeature feature)
            {
                this.callback = callback;
                this.feature = feature;
            }

            public void InvokeOnNextFrame()
            {
                CasinoUtility.InvokeOnNextFrame(this, () => callback(feature));
            }

            public void Cancel()
            {
                CasinoUtility.CancelInvokeByRequester(this);
            }
        }

        // This handle is required to cancel the CasinoUtility.InvokeOnNextFrame(noArgFailureCallback) request.
        private sealed class InvokeOnNextFrameHandle : ICancelable
        {
            private readonly Action callback;

            public InvokeOnNextFrameHandle(Action callback)
            {
                this.callback = callback;
            }

            public void InvokeOnNextFrame()
            {
                CasinoUtility.InvokeOnNextFrame(this, () => callback());
            }

            public void Cancel()
            {
                CasinoUtility.CancelInvokeByRequester(this);
            }
        }

        /// <summary>
        /// Cancel only sets a flag. The handle stays queued until the completion drains it, and
        /// then neither callback runs. On failure, the typed callback runs before the no-argument
        /// one.
        /// </summary>
        private sealed class InvokeOnFeatureInitializedHandle<TFeature> :
            CallbackHandle, ICancelable
            where TFeature : Feature
        {
            private readonly Action<TFeature> successCallback;
            private readonly Action<TFeature> failureCallback;
            private readonly Action noArgFailureCallback;
            private bool canceled;

            public InvokeOnFeatureInitializedHandle(Action<TFeature> successCallback,
                                                    Action noArgFailureCallback,
                                                    Action<TFeature> failureCallback)
            {
                this.successCallback = successCallback;
                this.failureCallback = failureCallback;
                this.noArgFailureCallback = noArgFailureCallback;
            }

            public void OnSuccess(TFeature feature)
            {
                if (!canceled && successCallback != null)
                {
                    successCallback(feature);
                }
            }

            public void OnFailure(TFeature feature)
            {
                if (!canceled)
                {
                    if (failureCallback != null)
                    {
                        failureCallback(feature);
                    }
                    if (noArgFailureCallback != null)
                    {
                        noArgFailureCallback();
                    }
                }
            }

            public void Cancel()
            {
                canceled = true;
            }
        }

        private interface Subscription
        {
            void OnSuccess(Feature feature);
            void OnFailure(Feature feature);
        }

        /// <summary>
        /// Unlike the request handle, OnFailure calls the no-argument callback first and skips the
        /// typed one when the feature is null.
        /// </summary>
        private sealed class Subscription<TFeature> : Subscription
            where TFeature : Feature
        {
            private readonly Action<TFeature> callback;
            private readonly Action noArgFailureCallback;
            private readonly Action<TFeature> failureCallback;

            public Subscription(Action<TFeature> callback, Action noArgFailureCallback, Action<TFeature> failureCallback)
            {
                this.callback = callback;
                this.noArgFailureCallback = noArgFailureCallback;
                this.failureCallback = failureCallback;
            }

            public void OnSuccess(Feature feature)
            {
                if (callback != null)
                {
                    callback((TFeature) feature);
                }
            }

            public void OnFailure(Feature feature)
            {
                if (noArgFailureCallback != null)
                {
                    noArgFailureCallback();
                }
                if (failureCallback != null && feature != null)
                {
                    failureCallback((TFeature) feature);
                }
            }
        }

        /// <summary>
        /// Cancel stops the pending request first; for an initialization handle, the canceled flag
        /// keeps the wrapped callback from running, so the subscription is not added afterwards. It
        /// then removes the subscription and drops the list once it is empty.
        /// </summary>
        private sealed class SubscriptionHandle<TFeature> : ICancelable
            where TFeature : Feature
        {
            private readonly ICancelable requestHandle;
            private readonly Subscription<TFeature> subscription;
            private readonly Type featureType;
            private readonly IDictionary<Type, IList<Subscription>> subscriptionsByType;

            public SubscriptionHandle(ICancelable requestHandle, Subscription<TFeature> subscription, Type featureType, IDictionary<Type, IList<Subscription>> subscriptionsByType)
            {
                this.requestHandle = requestHandle;
                this.subscription = subscription;
                this.featureType = featureType;
                this.subscriptionsByType = subscriptionsByType;
            }

            public void Cancel()
            {
                requestHandle.Cancel();

                IList<Subscription> subscriptions;
                if (subscriptionsByType.TryGetValue(featureType, out subscriptions))
                {
                    subscriptions.Remove(subscription);
                    if (subscriptions.Count == 0)
                    {
                        subscriptionsByType.Remove(featureType);
                    }
                }
            }
        }
    }
}

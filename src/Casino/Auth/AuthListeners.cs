/*
 * Runs callbacks when the app's current user completes login. One-shot callbacks wait in a queue
 * until the next loginCompleted event and are then drained in order. Persistent callbacks run on
 * every such event. The single private instance subscribes to userChanged and to the present
 * user's loginCompleted, and moves that subscription when the user object is replaced.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Casino.Auth {
    public sealed class AuthListeners {
        private static readonly AuthListeners Instance = new AuthListeners();
        private readonly Queue<Action<User>> loggedInCallbacks = new Queue<Action<User>>();

        private AuthListeners() {
            CasinoApp.instance.userChanged += OnUserChanged;

            var user = CasinoApp.instance.user;
            if (user != null) {
                user.loginCompleted += OnLoginCompleted;
            }
        }

        private event Action<User> alwaysOnLoggedInCallback;

        public static void OnLoggedIn(Action<User> callback) {
            // The callback runs immediately only when a user exists and is logged in; otherwise it
            // waits for the next login.
            if (CasinoApp.instance.user == null) {
                Instance.loggedInCallbacks.Enqueue(callback);
            } else if (CasinoApp.instance.user.IsLoggedIn()) {
                callback(CasinoApp.instance.user);
            } else {
                Instance.loggedInCallbacks.Enqueue(callback);
            }
        }

        public static void AlwaysOnLoggedIn(Action<User> callback) {
            // Runs now if already logged in, and again on every later login.
            if (CasinoApp.instance.user != null && CasinoApp.instance.user.IsLoggedIn()) {
                callback(CasinoApp.instance.user);
            }

            Instance.alwaysOnLoggedInCallback += callback;
        }

        private void OnLoginCompleted(User user) {
            DoOnLoggedIn(user);
        }

        // Listening in case the user object changes. Swap registrations of OnLoginCompleted.
        private void OnUserChanged(User oldUser, User newUser) {
            if (oldUser != null) {
                oldUser.loginCompleted -= OnLoginCompleted;
            }

            if (newUser != null) {
                newUser.loginCompleted += OnLoginCompleted;
            }
        }

        private void DoOnLoggedIn(User user) {
            // Each queued callback is dequeued before it is invoked, so it runs once.
            while (loggedInCallbacks.Count > 0) {
                loggedInCallbacks.Dequeue()(user);
            }

            if (alwaysOnLoggedInCallback != null) {
                alwaysOnLoggedInCallback(user);
            }
        }
    }
}

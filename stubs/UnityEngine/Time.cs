// Stands in for the Unity engine's Time: game time moves by the deltaTime the host gives each
// frame (EngineHost.RunFrame), scaled by timeScale; realtimeSinceStartup is the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double gameTime, unscaledGameTime, levelLoadTime;
        static float scale = 1f;
        static float lastDelta, lastUnscaledDelta, smoothDelta;
        static double fixedGameTime;

        public static float time { get { return (float)gameTime; } }
        internal static double timeAsDouble { get { return gameTime; } }
        public static float deltaTime { get { return lastDelta; } }
        public static float unscaledTime { get { return (float)unscaledGameTime; } }
        public static float unscaledDeltaTime { get { return lastUnscaledDelta; } }
        public static float smoothDeltaTime { get { return smoothDelta; } }
        public static float timeSinceLevelLoad { get { return (float)(gameTime - levelLoadTime); } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static int frameCount { get; private set; }
        internal static float fixedDeltaTime = 0.02f;

        public static float fixedTime
        {
            get { return (float)fixedGameTime; }
            internal set { fixedGameTime = value; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            lastUnscaledDelta = unscaledDelta;
            lastDelta = unscaledDelta * scale;
            smoothDelta = frameCount == 1 ? lastDelta : smoothDelta + (lastDelta - smoothDelta) * 0.2f;
            unscaledGameTime += unscaledDelta;
            gameTime += lastDelta;
            // FixedUpdate steps catch up with game time, at most a third of a second a frame.
            if (gameTime - fixedGameTime > 0.3333333)
                fixedGameTime = gameTime - 0.3333333;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = gameTime;
        }
    }
}

// Stands in for the Unity engine's scene loading. There are no scene files: loading a scene
// destroys the root objects not kept by DontDestroyOnLoad, names the new active scene and asks the
// host (EngineHost.SceneLoader) to create its objects. LoadSceneAsync does this at the start of a
// later frame, once allowSceneActivation is true, and then its AsyncOperation is done.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName ?? string.Empty; }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }
    }

    public static class SceneManager
    {
        static string activeScene = string.Empty;
        static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

        public static Scene GetActiveScene()
        {
            return new Scene(activeScene);
        }

        public static void LoadScene(string sceneName)
        {
            Engine.DestroyRoots(false);
            activeScene = sceneName;
            Time.LevelLoaded();
            Action<string> loader = EngineHost.SceneLoader;
            if (loader != null)
                loader(sceneName);
            else
                Debug.Log("SceneManager: no scene loader set for scene " + sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        /// <summary>Loads the scenes asked for by LoadSceneAsync whose activation is allowed (called at the start of a frame).</summary>
        internal static void RunPendingLoads()
        {
            while (pending.Count > 0 && pending[0].Value.allowSceneActivation)
            {
                KeyValuePair<string, AsyncOperation> next = pending[0];
                pending.RemoveAt(0);
                LoadScene(next.Key);
                next.Value.Complete();
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            activeScene = string.Empty;
        }
    }
}

// Stands in for the Unity engine's scene loading. There are no scene files: loading a scene
// destroys the root objects not kept by DontDestroyOnLoad, names the new active scene and asks the
// host (EngineHost.SceneLoader) to create its objects. LoadSceneAsync does this at the start of the
// next frame once allowSceneActivation is true, and then its AsyncOperation is done.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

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

        public bool isLoaded
        {
            get { return sceneName != null; }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.AllGameObjects())
                if (ReferenceEquals(go.transform.parent, null))
                    roots.Add(go);
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        static string activeScene = string.Empty;
        static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(activeScene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroyRoots(false);
                activeScene = sceneName;
                Time.LevelLoaded();
            }
            Action<string> loader = EngineHost.SceneLoader;
            if (loader != null)
                loader(sceneName);
            else
                Debug.Log("SceneManager: no scene loader set for scene " + sceneName);
            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
                handler(new Scene(sceneName), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            op.sceneMode = mode;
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
                LoadScene(next.Key, next.Value.sceneMode);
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

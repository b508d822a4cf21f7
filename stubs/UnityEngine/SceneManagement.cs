// Stands in for the Unity engine: scenes and the scene manager over the build list that host/ registers.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        readonly Engine.SceneData data;

        internal Scene(Engine.SceneData data) { this.data = data; }

        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;

        internal Engine.SceneData Data => data;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => Engine.loadedScenes.Count;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static Scene GetSceneAt(int index) => new Scene(Engine.loadedScenes[index]);

        public static Scene GetSceneByName(string name) => new Scene(Engine.loadedScenes.FirstOrDefault(s => s.name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.Data;
            return true;
        }

        // Single mode, at the end of the frame: only objects kept by DontDestroyOnLoad stay.
        // An index that is not in the build list is logged and loads nothing.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.buildList.Count)
            {
                Debug.Log($"Scene with build index {sceneBuildIndex} is not in the build list");
                return;
            }
            Engine.singleLoad = sceneBuildIndex;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Engine.BuildIndex(sceneName);
            if (index < 0)
            {
                Debug.Log($"Scene '{sceneName}' is not in the build list");
                return null;
            }
            // Unlike Unity, which returns an AsyncOperation for a single-mode load, this stub
            // returns null and defers to LoadScene.
            if (mode == LoadSceneMode.Single)
            {
                LoadScene(index);
                return null;
            }
            var operation = new AsyncOperation { sceneIndex = index };
            Engine.sceneOperations.Add(operation);
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var operation = new AsyncOperation { unload = scene.Data };
            Engine.sceneOperations.Add(operation);
            return operation;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

// Stand-in for the Unity engine: scenes built by the host's registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static int active = -1;

        // Build index = registration order.
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        public static Scene GetActiveScene() =>
            new Scene { buildIndex = active };

        public static void LoadScene(string sceneName)
        {
            int index = scenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
            else
                LoadScene(index);
        }

        // Inside a frame the load happens at the frame's end, as Unity loads on the next frame; outside one, at once.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
            else if (Engine.InFrame)
                Engine.pendingScene = sceneBuildIndex;
            else
                LoadNow(sceneBuildIndex);
        }

        // Destroys what is not DontDestroyOnLoad, then builds the scene with Awake/OnEnable held until the builder returns.
        internal static void LoadNow(int index)
        {
            Engine.Loading = true;
            try
            {
                Engine.UnloadScene();
                active = index;
                scenes[index].build();
            }
            finally
            {
                Engine.Loading = false;
            }
        }
    }
}

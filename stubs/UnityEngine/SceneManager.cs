// Stand-in for the Unity engine: the scenes in build order, and the active scene's root objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Each scene's name and the code that builds it, in build order
        public static List<(string name, Action build)> scenes = new List<(string name, Action build)>();
        public static List<GameObject> roots = new List<GameObject>();
        public static string activeScene;
        internal static int pending = -1;

        // Takes effect at the end of the frame
        public static void LoadScene(int sceneBuildIndex)
        {
            pending = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            pending = scenes.FindIndex(s => s.name == sceneName);
        }
    }
}

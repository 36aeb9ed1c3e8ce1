// Stand-in for Unity's SceneManagement: a build list of host-registered scene builders, LoadScene, the active scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public int buildIndex;
    }

    /// <summary>How a scene is loaded.</summary>
    public enum LoadSceneMode
    {
        /// <summary>Replaces the loaded scene.</summary>
        Single,
        /// <summary>Adds to the loaded scenes (treated as Single here).</summary>
        Additive
    }

    /// <summary>A loaded scene.</summary>
    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) => this.data = data;

        /// <summary>The scene's name.</summary>
        public string name => data?.name;

        /// <summary>Index in the build list (-1 when not in it).</summary>
        public int buildIndex => data?.buildIndex ?? -1;

        /// <summary>A handle unique to the loaded scene.</summary>
        public int handle => data?.handle ?? 0;

        /// <summary>Same scene.</summary>
        public override bool Equals(object other) => other is Scene s && s.data == data;

        /// <summary>Hash by handle.</summary>
        public override int GetHashCode() => handle;
    }

    /// <summary>Loads scenes from the build list; the host registers a builder per scene.</summary>
    public static class SceneManager
    {
        static readonly List<(string name, Action builder)> build = new List<(string, Action)>();
        static int nextHandle = 1;
        static int pendingIndex = -1;
        internal static SceneData Active = NewScene("Untitled", -1);
        internal static SceneData DontDestroyScene = NewScene("DontDestroyOnLoad", -1);

        /// <summary>Raised after a scene's objects got Awake/OnEnable, before their Start.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host API: adds a scene to the build list (index = registration order); builder creates its objects.</summary>
        public static void Register(string name, Action builder) => build.Add((name, builder));

        /// <summary>The active scene.</summary>
        public static Scene GetActiveScene() => new Scene(Active);

        /// <summary>Loads the scene by name (at the end of the frame when called during one).</summary>
        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));

        /// <summary>Loads the scene by build index (at the end of the frame when called during one).</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Check(sceneBuildIndex))
            {
                if (Engine.inFrame)
                {
                    pendingIndex = sceneBuildIndex;
                }
                else
                {
                    Load(sceneBuildIndex);
                }
            }
        }

        static SceneData NewScene(string name, int index) => new SceneData { handle = nextHandle++, name = name, buildIndex = index };

        static int IndexOf(string name)
        {
            int i = build.FindIndex(b => b.name == name);
            if (i < 0)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return -2;
            }
            return i;
        }

        static bool Check(int index)
        {
            if (index >= 0 && index < build.Count)
            {
                return true;
            }
            if (index != -2)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it is not in the build settings.");
            }
            return false;
        }

        // End of frame: runs a pending load.
        internal static void EndOfFrame()
        {
            if (pendingIndex < 0)
            {
                return;
            }
            int index = pendingIndex;
            pendingIndex = -1;
            Load(index);
        }

        static void Load(int index)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parentTr, null) && !go.isPrefabAsset && go.sceneData != DontDestroyScene)
                {
                    Engine.DestroyNow(go);
                }
            }
            Active = NewScene(build[index].name, index);
            Engine.RunDeferred(build[index].builder);
            var scene = new Scene(Active);
            Engine.Guard(() => sceneLoaded?.Invoke(scene, LoadSceneMode.Single));
        }

        internal static void Reset()
        {
            build.Clear();
            pendingIndex = -1;
            sceneLoaded = null;
            Active = NewScene("Untitled", -1);
            DontDestroyScene = NewScene("DontDestroyOnLoad", -1);
        }
    }
}

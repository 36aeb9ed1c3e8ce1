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
        public bool loaded;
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

        /// <summary>Whether loading has finished.</summary>
        public bool isLoaded => data != null && data.loaded;

        /// <summary>A handle unique to the loaded scene.</summary>
        public int handle => data?.handle ?? 0;

        /// <summary>Whether this names a scene.</summary>
        public bool IsValid() => data != null;

        /// <summary>The scene's root objects, active or not.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.objects)
            {
                if (data != null && !go.destroyed && ReferenceEquals(go.transform.parentTr, null) && go.sceneData == data && !go.isPrefabAsset)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        /// <summary>Same scene.</summary>
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;

        /// <summary>Different scenes.</summary>
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;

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
        static AsyncOperation pendingOp;
        internal static SceneData Active = NewScene("Untitled", -1);
        internal static SceneData DontDestroyScene = NewScene("DontDestroyOnLoad", -1);

        /// <summary>Raised after a scene's objects got Awake/OnEnable, before their Start.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Number of scenes in the build list.</summary>
        public static int sceneCountInBuildSettings => build.Count;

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
                    pendingOp = null;
                }
                else
                {
                    Load(sceneBuildIndex);
                }
            }
        }

        /// <summary>Loads the scene by name at the end of the frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName));

        /// <summary>Loads the scene by build index at the end of the frame.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!Check(sceneBuildIndex))
            {
                return null;
            }
            pendingIndex = sceneBuildIndex;
            pendingOp = new AsyncOperation { progress = 0.9f };
            return pendingOp;
        }

        static SceneData NewScene(string name, int index) => new SceneData { handle = nextHandle++, name = name, buildIndex = index, loaded = true };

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

        // End of frame: runs a pending load (an async one only once activation is allowed).
        internal static void EndOfFrame()
        {
            if (pendingIndex < 0 || (pendingOp != null && !pendingOp.allowSceneActivation))
            {
                return;
            }
            var op = pendingOp;
            int index = pendingIndex;
            pendingIndex = -1;
            pendingOp = null;
            Load(index);
            op?.Finish();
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
            Active.loaded = false;
            Time.levelLoadTime = Time.time;
            Engine.RunDeferred(build[index].builder);
            Active.loaded = true;
            var scene = new Scene(Active);
            Engine.Guard(() => sceneLoaded?.Invoke(scene, LoadSceneMode.Single));
        }

        internal static void Reset()
        {
            build.Clear();
            pendingIndex = -1;
            pendingOp = null;
            sceneLoaded = null;
            Active = NewScene("Untitled", -1);
            DontDestroyScene = NewScene("DontDestroyOnLoad", -1);
        }
    }
}

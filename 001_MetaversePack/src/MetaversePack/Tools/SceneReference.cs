using System;

namespace MetaversePack.Tools
{
    /// <summary>
    /// A scene picked in the inspector, kept as its asset path.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        /// <summary>
        /// Asset path of the scene, e.g. "Assets/Scenes/MetaClass_Default.unity".
        /// </summary>
        public string ScenePath;
    }
}

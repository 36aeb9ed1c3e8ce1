// Stand-in for Unity's AssetBundle: only Unload, as the app calls it.
namespace UnityEngine
{
    /// <summary>A loaded asset bundle.</summary>
    public class AssetBundle : Object
    {
        /// <summary>Unloads the bundle: the bundle object is destroyed.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            DestroyImmediate(this);
        }
    }
}

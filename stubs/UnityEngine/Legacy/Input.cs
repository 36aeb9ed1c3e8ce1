// Stand-in for Unity's legacy Input class: key state comes from the Input System stand-in's devices.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>
    /// The old input manager's key queries.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// True while the named key is held.
        /// </summary>
        public static bool GetKey(string name)
        {
            return InputHost.IsHeld(name);
        }
    }
}

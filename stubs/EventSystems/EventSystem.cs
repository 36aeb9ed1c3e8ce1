// Stand-in for Unity UI's EventSystem, UIBehaviour and BaseInputModule: selection state and the current system.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; Unity's messages are protected virtual here.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>Unity message: the component became enabled.</summary>
        protected virtual void OnEnable()
        {
        }

        /// <summary>Unity message: the component became disabled.</summary>
        protected virtual void OnDisable()
        {
        }
    }

    /// <summary>Base of input modules (the XR and Input System modules derive from it).</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>Keeps the selected object; the first enabled system is <see cref="current"/>.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;

        static EventSystem()
        {
            Engine.ResetHooks += () => systems.Clear();
        }

        /// <summary>The active event system: the first one enabled that is still enabled.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        /// <summary>The selected object, or null.</summary>
        public GameObject currentSelectedGameObject => selected;

        /// <summary>The enabled input module on this object, or null.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                var module = GetComponent<BaseInputModule>();
                return module != null && module.enabled ? module : null;
            }
        }

        /// <summary>Selects an object (null clears the selection); the host selects a button before clicking it, as a pointer press does.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        /// <inheritdoc/>
        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        /// <inheritdoc/>
        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }
}

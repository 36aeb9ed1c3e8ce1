// Stand-in for Unity's Component, Behaviour and MonoBehaviour (lifecycle state, coroutines).
using System.Collections;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, running, started, startQueued;
        internal int seq;

        /// <summary>The GameObject this is attached to.</summary>
        public GameObject gameObject => go;

        /// <summary>The GameObject's Transform.</summary>
        public Transform transform => go.transform;

        internal override string GetName() => go.name;

        internal override void SetName(string value) => go.name = value;

        internal virtual bool IsEnabled => true;

        /// <summary>Whether the GameObject's tag matches.</summary>
        public bool CompareTag(string tag) => go.tag == tag;

        /// <summary>First component of type T on the GameObject.</summary>
        public T GetComponent<T>() => go.GetComponent<T>();

        /// <summary>Gets the component of the type if there is one.</summary>
        public bool TryGetComponent(System.Type type, out Component component) => go.TryGetComponent(type, out component);

        /// <summary>All components of type T on the GameObject.</summary>
        public T[] GetComponents<T>() => go.GetComponents<T>();

        /// <summary>First T on the GameObject or its children.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);

        /// <summary>All T on the GameObject and its children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        /// <summary>First T on the GameObject or its parents.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

        /// <summary>Calls the named method on every script of the GameObject.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        bool isEnabled = true;

        /// <summary>Enabled flag; toggling it runs OnEnable/OnDisable when the object is active.</summary>
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (!destroyed && !ReferenceEquals(go, null) && go.activeApplied && awoken)
                {
                    if (value)
                    {
                        Engine.Activate(this);
                    }
                    else
                    {
                        Engine.Deactivate(this);
                    }
                }
            }
        }

        internal override bool IsEnabled => isEnabled;

        /// <summary>Enabled and on an active GameObject.</summary>
        public bool isActiveAndEnabled => isEnabled && !ReferenceEquals(go, null) && go.activeInHierarchy;
    }

    /// <summary>Base of scripts: messages by name, coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Starts a coroutine; it runs to its first yield at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (ReferenceEquals(routine, null))
            {
                return null;
            }
            if (destroyed || !go.activeApplied)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        /// <summary>Stops the coroutine started with this enumerator.</summary>
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine, null);

    }
}

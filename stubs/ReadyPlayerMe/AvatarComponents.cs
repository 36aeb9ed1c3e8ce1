// Stand-in for Ready Player Me's avatar helpers (ReadyPlayerMe.Core): AvatarMeshHelper.TransferMesh,
// EyeAnimationHandler and VoiceHandler, as plain components and state.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    /// <summary>Moves a loaded avatar's meshes onto a template avatar.</summary>
    public static class AvatarMeshHelper
    {
        /// <summary>
        /// Each source renderer's mesh and material go to the template renderer of the same name
        /// (made when missing), with its bones matched by name in the template; template renderers
        /// with no source counterpart are left without a mesh.
        /// </summary>
        public static void TransferMesh(GameObject source, GameObject target)
        {
            var used = new List<SkinnedMeshRenderer>();
            foreach (var from in source.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (from.rootBone != null && Find(target, from.rootBone.name) == null)
                {
                    // The template has no skeleton of its own: the source's is moved over.
                    var armature = from.rootBone;
                    while (armature.parent != null && armature.parent != source.transform)
                    {
                        armature = armature.parent;
                    }
                    armature.SetParent(target.transform, false);
                }
                var to = target.GetComponentsInChildren<SkinnedMeshRenderer>(true).FirstOrDefault(r => r.name == from.name && !used.Contains(r));
                if (to == null)
                {
                    var holder = new GameObject(from.name);
                    holder.transform.SetParent(target.transform, false);
                    to = holder.AddComponent<SkinnedMeshRenderer>();
                }
                used.Add(to);
                to.sharedMesh = from.sharedMesh;
                to.sharedMaterial = from.sharedMaterial;
                to.bones = (from.bones ?? new Transform[0]).Select(b => Find(target, b.name) ?? b).ToArray();
                to.rootBone = from.rootBone != null ? Find(target, from.rootBone.name) : null;
            }
            foreach (var renderer in target.GetComponentsInChildren<SkinnedMeshRenderer>(true).Except(used))
            {
                renderer.sharedMesh = null;
            }
        }

        private static Transform Find(GameObject root, string name)
        {
            return root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
        }
    }

    /// <summary>Blinks the avatar's eyes (no blend shapes in this stand-in: a marker component).</summary>
    public class EyeAnimationHandler : MonoBehaviour
    {
    }

    /// <summary>Where VoiceHandler takes its audio from.</summary>
    public enum AudioProviderType
    {
        /// <summary>The microphone.</summary>
        Microphone,
        /// <summary>The AudioSource's clip.</summary>
        AudioClip
    }

    /// <summary>Moves the mouth with the voice; keeps its source and provider.</summary>
    public class VoiceHandler : MonoBehaviour
    {
        /// <summary>The audio provider.</summary>
        public AudioProviderType AudioProvider = AudioProviderType.Microphone;

        /// <summary>The audio source read for the mouth; one is added on Awake when not set.</summary>
        public AudioSource AudioSource;

        private void Awake()
        {
            if (AudioSource == null)
            {
                AudioSource = GetComponent<AudioSource>();
            }
            if (AudioSource == null)
            {
                AudioSource = gameObject.AddComponent<AudioSource>();
            }
        }
    }
}

/*
 * Holds serialized parent, prefab and offset settings plus an activate flag on a component that
 * also runs in edit mode; the class declares no methods.
 */
using UnityEngine;

namespace MetaversePack.Tools
{
    [ExecuteInEditMode]
    public class SwapMassiveObjects : MonoBehaviour
    {
        [SerializeField] Transform toSwapParent;
        [SerializeField] GameObject prefabSwapped;
        [SerializeField] Transform newParent;
        [SerializeField] Vector3 positionOffset;
        [SerializeField] Vector3 RotationOffset;

        public bool activate;
    }
}

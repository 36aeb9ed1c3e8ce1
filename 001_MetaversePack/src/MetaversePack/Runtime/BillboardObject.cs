/*
 * Each LateUpdate points the object at the main camera, then turns it 180 degrees about Y. X and Z
 * tilt are zero unless locked to the start rotation. Errors, such as a missing camera, are
 * swallowed.
 */
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class BillboardObject : MonoBehaviour
    {
        private Transform cameraTrans;
        [SerializeField] private bool lockXAxis = false;
        [SerializeField] private bool lockZAxis = false;
        Vector3 startRotation;

        void Start()
        {
            cameraTrans = Camera.main.transform;
            startRotation = this.transform.rotation.eulerAngles;
        }

        private void LateUpdate()
        {
            try
            {
                transform.LookAt(cameraTrans.position);
                transform.rotation = Quaternion.Euler(lockXAxis ? startRotation.x : 0, transform.rotation.eulerAngles.y + 180, lockZAxis ? startRotation.z : 0);
            }
            catch
            {
                //Skipping
            }
        }
    }
}

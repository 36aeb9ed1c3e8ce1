/*
 * Sets the "Opened" bool on this object's Animator to true or false through two public methods,
 * caching the Animator at startup.
 */
using UnityEngine;

namespace MetaversePack.Runtime
{
   public class AnimatorFunctions : MonoBehaviour
    {
        private Animator animator;

        void Start()
        {
            // Cached once here, so calls to the open or close methods before Start runs find it
            // unassigned.
            animator = GetComponent<Animator>();
        }
        public void SetAnimatorStateOpen()
        {
            animator.SetBool("Opened", true);

        }

        public void SetAnimatorStateClose()
        {
            animator.SetBool("Opened", false);

        }

    }
}

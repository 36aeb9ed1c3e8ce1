namespace MetaversePack.Runtime
{
    using UnityEngine;
    using Cinemachine;

    /// <summary>
    /// Custom IInputAxisSource for Cinemachine that implements the IInputAxisProvider interface.
    /// This class will provide input values from custom sources.
    /// </summary>
    public class CinemachineInputProvider : MonoBehaviour, AxisState.IInputAxisProvider
    {
        private float yaw;
        private float pitch;

        public float GetAxisValue(int axis)
        {
            // While this component is disabled, the camera receives zero on both axes and the
            // stored values are kept.
            if (!enabled)
                return 0f;

            switch (axis)
            {
                // Cinemachine asks for axis 0 as horizontal and axis 1 as vertical. Any other
                // index returns zero.
                case 0: return yaw; // Yaw (Horizontal)
                case 1: return pitch; // Pitch (Vertical)
                default: return 0f;
            }
        }

        // Method to set yaw value externally (e.g., from a custom input system)
        public void SetYaw(float value)
        {
            // The value is held until the next call. It is not cleared after it is read, so
            // callers must send zero to stop turning.
            yaw = value;
        }

        // Method to set pitch value externally (e.g., from a custom input system)
        public void SetPitch(float value)
        {
            pitch = value;
        }
    }
}

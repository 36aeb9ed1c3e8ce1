// Stand-in for Cinemachine's AxisState: only the input-provider interface the project implements.
namespace Cinemachine
{
    /// <summary>A camera input axis.</summary>
    public struct AxisState
    {
        /// <summary>Supplies axis values (0 horizontal, 1 vertical) to Cinemachine.</summary>
        public interface IInputAxisProvider
        {
            /// <summary>The current value of the axis.</summary>
            float GetAxisValue(int axis);
        }
    }
}

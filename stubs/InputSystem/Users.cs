// Stand-in for Unity's Input System users (InputUser: device pairing and the unpaired-device event),
// InputEventPtr and the UI input module.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.Users
{
    /// <summary>A user with the devices paired to it.</summary>
    public class InputUser
    {
        private static readonly List<InputUser> users = new List<InputUser>();
        private readonly List<InputDevice> devices = new List<InputDevice>();

        /// <summary>While above zero, use of a device no user has raises onUnpairedDeviceUsed.</summary>
        public static int listenForUnpairedDeviceActivity { get; set; }

        /// <summary>A control of an unpaired device was actuated.</summary>
        public static event Action<InputControl, InputEventPtr> onUnpairedDeviceUsed;

        /// <summary>Adds a user with no devices.</summary>
        public static InputUser CreateUserWithoutPairedDevices()
        {
            var user = new InputUser();
            users.Add(user);
            return user;
        }

        /// <summary>Pairs the device to the user (a new user when none is given).</summary>
        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = null)
        {
            user ??= CreateUserWithoutPairedDevices();
            if (!user.devices.Contains(device))
            {
                user.devices.Add(device);
            }
            return user;
        }

        /// <summary>Unpairs all devices of the user.</summary>
        public void UnpairDevices() => devices.Clear();

        /// <summary>Unpairs all devices and removes the user.</summary>
        public void UnpairDevicesAndRemoveUser()
        {
            devices.Clear();
            users.Remove(this);
        }

        internal static void DeviceUsed(InputControl control)
        {
            if (listenForUnpairedDeviceActivity <= 0 || onUnpairedDeviceUsed == null || users.Exists(u => u.devices.Contains(control.device)))
            {
                return;
            }
            foreach (Action<InputControl, InputEventPtr> h in onUnpairedDeviceUsed.GetInvocationList())
            {
                try
                {
                    h(control, new InputEventPtr());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Reset()
        {
            users.Clear();
            listenForUnpairedDeviceActivity = 0;
            onUnpairedDeviceUsed = null;
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>The input event behind a device use (no content here).</summary>
    public struct InputEventPtr
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The Input System's UI input module (a plain module here).</summary>
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
    }
}

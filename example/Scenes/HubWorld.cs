// The host's part: the "HubWorld" scene (build index 2), the hub where every login lands.
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        static void HubWorld()
        {
            Transform hud = Room();
            HubPortal(hud);
            HubInfobox(hud);
            HubGuide(hud);
            HubComponents(hud);
        }

        /// <summary>The portal to the other venue.</summary>
        static partial void HubPortal(Transform hud);

        /// <summary>The infoboxes and their panel.</summary>
        static partial void HubInfobox(Transform hud);

        /// <summary>The ChatGPT guide NPC and the AI rooms.</summary>
        static partial void HubGuide(Transform hud);

        /// <summary>The smaller components placed in the hub.</summary>
        static partial void HubComponents(Transform hud);
    }
}

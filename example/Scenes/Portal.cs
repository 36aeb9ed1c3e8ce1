// The host's part: a portal (PortalToLevel) with its sign, as the hub and venue scenes place it.
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static partial void HubPortal(Transform hud)
        {
            Portal("Venue_Museo", new Vector3(10, 1.5f, 10));
        }

        /// <summary>A trigger that travels to the venue whose InfoSede asset is named target.</summary>
        static void Portal(string target, Vector3 position)
        {
            var box = Obj<BoxCollider>("Portal" + target);
            box.transform.position = position;
            box.size = new Vector3(2, 3, 1);
            box.isTrigger = true;
            var title = Label("Title", box.transform);
            var logo = Obj<Image>("Logo", box.transform);
            box.gameObject.AddComponent<PortalToLevel>()
                .Set("levelInfoSede", Resources.Load<InfoSede>("InfoSede/" + target))
                .Set("levelTitleText", title).Set("levelLogoImage", logo);
        }
    }
}

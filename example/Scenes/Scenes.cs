// The host's part: the build's scene list, its prefabs and its addressable content, as Unity's
// build settings and asset catalogue would provide them.
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Registers the scenes in build order, the prefabs under Resources and the addressable keys.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>PlayerSpawner's prefix; the player prefab is "&lt;prefix&gt; Me".</summary>
        public const string PlayerPrefix = "ZallaTra";

        /// <summary>Resources name of the player prefab.</summary>
        public static string PlayerPrefabName => PlayerPrefix + " Me";

        /// <summary>Download size of each venue's content, in bytes.</summary>
        public const long VenueDownloadSize = 25_000_000;

        /// <summary>Build list, prefabs and catalogue; called on every start.</summary>
        public static void Register()
        {
            SceneManager.Register("MainMenu", MainMenu);
            SceneManager.Register("AvatarCustomization", AvatarCustomization);
            SceneManager.Register("HubWorld", HubWorld);
            SceneManager.Register("MetaClass_Default", MetaClassDefault);
            SceneManager.Register("Venue_Museo", VenueMuseo);
            SceneManager.Register("MetaClass_Laboratorio", MetaClassDefault);

            Resources.Register(PlayerPrefabName, PlayerPrefab());
            Resources.Register("Chat line", ChatLinePrefab());
            RegisterHubContent();

            Addressables.RegisterKey("HubWorld", VenueDownloadSize);
            Addressables.RegisterKey("Venue_Museo", VenueDownloadSize);
            Addressables.RegisterKey("MetaClass_Default", VenueDownloadSize);
            Addressables.RegisterKey("MetaClass_Laboratorio", VenueDownloadSize);
            // A phone on mobile data: the login asks before downloading and shows the size.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        }
    }
}

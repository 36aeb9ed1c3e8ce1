namespace Example
{
    public static partial class Scenes
    {
        static void AvatarCustomization() { }
        static void HubWorld() { }
        static void MetaClassDefault() { }
        static void VenueMuseo() { }
        static UnityEngine.GameObject PlayerPrefab() => UnityEngine.Engine.NewPrefab(PlayerPrefabName);
    }
}

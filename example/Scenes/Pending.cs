namespace Example
{
    public static partial class Scenes
    {
        static void MetaClassDefault() { }
        static void VenueMuseo() { }
    }
}

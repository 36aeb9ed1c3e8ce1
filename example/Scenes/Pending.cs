namespace Example
{
    public static partial class Scenes
    {
    }
}

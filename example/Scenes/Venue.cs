// The host's part: the "Venue_Museo" scene (build index 4), the second venue, with a portal back
// to the hub.
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        static void VenueMuseo()
        {
            Room();
            Portal("HubWorld", new Vector3(-10, 1.5f, 10));
        }
    }
}

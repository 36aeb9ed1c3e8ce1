using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Simple script to enable and disable different GameObjects depending on the build target.
/// Required to be on all versions so that you can simply add the tag to other GameObjects and it will remove/disable any RectTransforms, Rigidbodies or other components that might break your build.
/// </summary>
[DefaultExecutionOrder(5)]
public class BuildTargets : MonoBehaviour
{
    /// <summary>
    /// The different platforms we can build for.
    /// Default is <b>buildTags[0]</b>.
    /// </summary>
    static List<string> buildTags = new List<string>() { "Build PC", "Build Mobile", "Build VR", "Build Watcher" };

    /// <summary>
    /// The GameObject we want to enable/disable.
    /// </summary>
    [Tooltip("The GameObject we want to enable/disable.")]
    public GameObject[] buildTargetParents;

    /// <summary>
    /// Turns off every listed object tagged for another platform and turns on the ones for this
    /// platform.
    /// </summary>
    private void Awake()
    {
        // Gets the target tag for this platform (which is buildTags[0] by default).
        string currentTag = GetTag();
        // Removes the current tag from the list.
        buildTags.Remove(currentTag);
        // Loops through the remaining tags
        foreach (string tag in buildTags)
        {
            // Loops through the tagged objects
            foreach (GameObject _object in buildTargetParents)
            {
                // Some objects might throw a fit when trying to disable them, but that doesn't matter since we don't need them to be disabled anyway. Catch those objects!
                try
                {
                    // If the tag of the current object is the same as the one in the list, disable it!
                    if (_object.CompareTag(tag))
                    {
                        // Any exception here is swallowed, so one bad entry does not stop the
                        // remaining objects from being processed.
                        _object.SetActive(false);
                    }
                }
                catch { }
            }
        }

        // Loops through the objects
        foreach (GameObject _object in buildTargetParents)
        {
            // If the tag of the current object is the same as the one in the current tag, enable it!
            if (_object.CompareTag(currentTag))
            {
                // Enabling runs after all disabling, so an object carrying the current tag always
                // ends up active.
                _object.SetActive(true);
            }
        }

        // Make sure we do not have more than one EventSystem in the scene
        EventSystem[] allEventSystems = FindObjectsByType<EventSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // Only active EventSystems are found, and the order is not sorted, so which one survives
        // is not fixed.
        for (int i = 0; i < allEventSystems.Length; i++)
        {
            if (i > 0)
                allEventSystems[i].gameObject.SetActive(false);
            else
            {
                //"UpdateModules" will now work
                allEventSystems[i].enabled = false;
                // Toggling the component off and on makes the EventSystem pick up the input
                // modules on objects enabled above.
                allEventSystems[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// Returns the build target tag depending on the current platform.
    /// </summary>
    private string GetTag()
    {

        // On PC, return PC
        return "Build PC";
    }
}

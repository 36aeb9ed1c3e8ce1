/*
 * Holds the suffix added to the ffmpeg executable and process name.
 */
using UnityEngine;

public class FfmpegStreamerSettings : ScriptableObject
{
    public string ffmepgSuffix;
}

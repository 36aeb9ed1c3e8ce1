using ReadyPlayerMe.Core;
using UnityEngine;

/// <summary>
/// Predefined configurations that can be used for loading avatars
/// </summary>
[CreateAssetMenu(fileName = "AvatarLoaderConfig", menuName = "ScriptableObjects/AvatarLoaderConfig", order = 1)]
public class AvatarLoaderConfig : ScriptableObject
{
    public AvatarConfig[] localConfigs;
    public AvatarConfig[] remoteConfigs;
    public AvatarConfig[] vrLocalConfigs;
    public AvatarConfig[] vrRemoteConfigs;
}

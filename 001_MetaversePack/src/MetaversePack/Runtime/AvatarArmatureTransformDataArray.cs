/*
 * Serializable pose records for a transform hierarchy: each AvatarArmatureTransformData holds one
 * transform's path, local position and local rotation. The wrapper class exists because Unity's
 * JsonUtility needs an object, not a bare array, at the top level.
 */
using UnityEngine;

namespace MetaversePack.Runtime
{
    [System.Serializable]
    public class AvatarArmatureTransformDataArray
    {

        public AvatarArmatureTransformData[] _armatureTransformDatas;

        public AvatarArmatureTransformDataArray(AvatarArmatureTransformData[] armatureTransformDatas)
        {
            _armatureTransformDatas = armatureTransformDatas;
        }

    }

    [System.Serializable]
    public class AvatarArmatureTransformData
    {
        public string _path;
        public Vector3 _localPosition;
        public Quaternion _localRotation;

        public AvatarArmatureTransformData(string path, Vector3 localPosition, Quaternion localRotation)
        {
            _path = path;
            _localPosition = localPosition;
            _localRotation = localRotation;
        }
    }
}

/*
 * An empty MonoBehaviour with no fields or methods, so it does nothing.
 */
using ReadyPlayerMe.Core;
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class CustomizationCharRotate : MonoBehaviour
    {
    }
}

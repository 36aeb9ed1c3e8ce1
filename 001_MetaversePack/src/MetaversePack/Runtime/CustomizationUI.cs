/*
 * An empty component that declares no members and adds no behaviour.
 */
using ReadyPlayerMe.Core;
using TMPro;
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class CustomizationUI : MonoBehaviour
    {
    }
}

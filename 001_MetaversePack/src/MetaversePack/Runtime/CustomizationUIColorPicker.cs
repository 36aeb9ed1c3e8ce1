/*
 * A MonoBehaviour with an empty body, so it has no behaviour.
 */
using ReadyPlayerMe.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class CustomizationUIColorPicker : MonoBehaviour
    {
    }
}

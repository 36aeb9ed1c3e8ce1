// Stand-in for the XR Interaction Toolkit's XRUIInputModule: the UI input module of XR controllers.
using UnityEngine.EventSystems;

namespace UnityEngine.XR.Interaction.Toolkit.UI
{
    /// <summary>Input module driving the UI from XR controllers (none here: it only exists).</summary>
    public class XRUIInputModule : BaseInputModule
    {
    }
}

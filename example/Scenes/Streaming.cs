// The host's part: the classroom's record window as the scene file wires it (rec and stop, desktop
// audio on and off, the monitor list, the classroom screen and the fullscreen view), the
// material the screen shows while no stream plays, and the infobox panel's loader.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void StreamingControls(ScreenRecordControls record, Transform window)
        {
            void Wire(string name, UnityAction onClick) => window.Find(name).gameObject.AddComponent<Button>().onClick.AddListener(onClick);
            Wire("StartRec", () => record.SwitchRec(true));
            Wire("StopRec", () => record.SwitchRec(false));
            Wire("StartAudio", () => record.SwitchStreamAudio(true));
            Wire("StopAudio", () => record.SwitchStreamAudio(false));
            Wire("SceneMonitor", record.SwitchSceneMonitorActive);
            Wire("FullScreenButton", record.SwitchFullscreen);
            window.Find("Monitors").GetComponent<TMP_Dropdown>().onValueChanged.AddListener(record.OnMonitorChange);
            Object.FindObjectOfType<MetaClassManager>().Set("defaultScreenMaterial", new Material { name = "ScreenOff" });
            // The menu's infobox panel carries its loader in every room (SwitchFullscreen asks whether it is open).
            record.transform.parent.Find("InfoboxPanel").gameObject.AddComponent<MetaversePack.Runtime.InfoboxLoader>();
        }
    }
}

// The host's part: what every room scene (hub, venues, classrooms) holds, as the scene files lay it
// out: floor, spawn point with the out-of-map trigger, camera, network and voice managers, the HUD
// with the in-game menu and the chat.
using MetaversePack.Runtime;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The parts every room shares; returns the HUD canvas.</summary>
        static Transform Room()
        {
            var floor = Obj<BoxCollider>("Floor");
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.size = new Vector3(200, 1, 200);

            var spawner = Obj<PlayerSpawner_ZallaTra>("PlayerSpawner").Set("playerPrefabPrefix", PlayerPrefix);
            var outOfMap = Obj<BoxCollider>("OutOfMap", spawner.transform);
            outOfMap.transform.position = new Vector3(0, -30, 0);
            outOfMap.size = new Vector3(1000, 10, 1000);
            outOfMap.isTrigger = true;
            outOfMap.gameObject.AddComponent<OutOfMapManager>();

            var camera = Obj<Camera>("Main Camera");
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<AudioListener>();

            Obj<NetworkCommunication_ZallaTra>("NetworkCommunication");
            Obj<AvatarLoaderUtility>("AvatarLoaderUtility");
            Obj<EventSystem>("EventSystem");
            var voice = Obj<Recorder>("VoiceManager");
            voice.gameObject.AddComponent<VoiceManager>();

            Transform hud = Obj<Canvas>("HUD").transform;
            var interactionText = Label("InteractionText", hud);
            Obj<InteractionManager>("InteractionManager", hud).Set("_interactionText", interactionText);

            GameObject mic = Obj("Mic", hud);
            var micImage = mic.AddComponent<Image>();
            var micLock = Obj("MicLock", mic.transform, false);
            mic.AddComponent<VoiceUIManager>().Set("micImage", micImage)
                .Set("micOnSprite", Sprite("MicOn")).Set("micOffSprite", Sprite("MicOff")).Set("micLockImage", micLock);

            Chat(hud);
            Menu(hud);
            Hints(hud);
            return hud;
        }

        static Sprite Sprite(string name)
        {
            var texture = new Texture2D(1, 1) { name = name };
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}

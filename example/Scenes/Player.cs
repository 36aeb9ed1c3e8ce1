// The host's part: the player prefab "<prefix> Me" that PlayerSpawner instantiates through Photon,
// as the prefab asset lays it out.
using MetaversePack.Runtime;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the player prefab under PlayerPrefabName. The root's PhotonView,
        /// CharacterController and Player_ZallaTra drive the avatar, and a separate Head object
        /// carries a second view.
        /// </summary>
        static GameObject PlayerPrefab()
        {
            GameObject root = Engine.NewPrefab(PlayerPrefabName);
            Transform cameraOffset = Obj("CameraOffset", root.transform).transform;
            // CameraOffset, FakeCamera and Head all sit at a height of 1.6, and the nameplate sits
            // 0.5 above them at 2.1.
            cameraOffset.localPosition = new Vector3(0, 1.6f, 0);
            GameObject avatar = Obj("Avatar", root.transform);
            avatar.AddComponent<Animator>();
            Obj("FakeCamera", avatar.transform).transform.localPosition = new Vector3(0, 1.6f, 0);

            GameObject plate = Obj("Nameplate", root.transform);
            plate.transform.localPosition = new Vector3(0, 2.1f, 0);
            var nickname = Label("Nickname", plate.transform);
            GameObject micOn = Obj("MicOn", plate.transform, false);
            GameObject tutor = Obj("Coach", plate.transform, false);
            plate.AddComponent<PlayerUIManager_ZallaTra>().Set("nicknameText", nickname)
                .Set("micOnImage", micOn).Set("tutorImage", tutor);

            // The head shares the camera's rotation on a view of its own.
            GameObject head = Obj("Head", root.transform);
            head.transform.localPosition = new Vector3(0, 1.6f, 0);
            // When spawned through PhotonNetwork.Spawn, this view gets its own ViewID next to the
            // root's, numbered actor * 1000 + a counter.
            head.AddComponent<PhotonView>();
            head.AddComponent<PlayerHeadCamRot>();

            var speaker = Obj<Speaker>("Speaker", root.transform);
            speaker.gameObject.AddComponent<AudioSource>();

            root.AddComponent<PhotonView>();
            var controller = root.AddComponent<CharacterController>();
            // A height of 1.8 with its center at 0.9 puts the capsule's bottom at the root's
            // origin (0.9 − 0.9 = 0).
            controller.height = 1.8f;
            controller.radius = 0.3f;
            controller.center = new Vector3(0, 0.9f, 0);
            // Set returns the component itself, which lets cameraOffsetTransform be assigned in
            // the same statement.
            root.AddComponent<Player_ZallaTra>().Set("templateAvatar", avatar).cameraOffsetTransform = cameraOffset;
            root.AddComponent<AvatarAnimatorManager>();
            root.AddComponent<AIRoomsActor>();
            return root;
        }
    }
}

/*
 * Tests the local and remote players: moving, jumping and respawning, remote avatars loaded from
 * an avatar URL custom property, and the gamepad cursor during an interaction. EnterHub logs in,
 * downloads the hub and closes the tutorial, then returns the local player object.
 */
using System.Reflection;
using Example;
using MetaversePack.Runtime;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class PlayerTests : AppTest
    {
        const string Models = "https://models.readyplayer.me/";

        GameObject EnterHub()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
            Do("key t"); // closes the tutorial that opens on first use
            return GameObject.Find("MainPlayer");
        }

        // The loaded avatar's mesh on the template, with its LOD group.
        static string AvatarMesh(GameObject player) =>
            player.GetComponentInChildren<LODGroup>() ? player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name : null;

        [Fact]
        public void PlayerMovesJumpsRespawnsAndSeesRemotePlayers()
        {
            GameObject me = EnterHub();
            Assert.True(Until(() => AvatarMesh(me) != null));
            // The connection keeps a reference to the local Player.
            Assert.Same(me.GetComponent<Player>(), ConnectionStabilizer.player);
            Vector3 spawn = me.transform.position;
            Animator animator = me.GetComponentInChildren<Animator>();

            // Holding w for a second moves the player more than 1 unit along z and raises the
            // Movement blend.
            Do("key w 1", "wait 1");
            Assert.True(me.transform.position.z > spawn.z + 1);
            Assert.True(animator.GetFloat("Movement") > 0);
            // Releasing w and then jumping lifts the player and sends the Jump trigger to the
            // others by RPC.
            Do("key w 0", "key space");
            Assert.True(me.transform.position.y > spawn.y + 0.2f);
            Assert.Contains("Jump", animator.TriggerHistory);
            Assert.Contains("ReceiveAnimatorTrigger Others Jump", PhotonHost.SentRpcs);

            // A remote player joins with an avatar URL set as a custom property.
            Do($"remote prop Luigi AvatarURL {Models}6512f0a1b2c3d4e5f6a7b8c9.glb", "remote join Luigi");
            GameObject luigi = GameObject.Find("RemotePlayer");
            Assert.Equal("Luigi", Text("RemotePlayer/Nameplate/Nickname"));
            Assert.True(Until(() => AvatarMesh(luigi) == "6512_Body"));
            // Reads the private static view that outgoing RPCs use.
            var view = (PhotonView)typeof(NetworkCommunication).GetField("LocalPhotonView", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Same(me, view.gameObject); // the senders' view stays the local player's
            Do("remote rpc Luigi ReceiveAnimatorTrigger Jump");
            Assert.Contains("Jump", luigi.GetComponentInChildren<Animator>().TriggerHistory);

            // Luigi walks forward at a steady pace: his avatar's blend settles at half his speed, as mine does.
            Animator luigiAnimator = luigi.GetComponentInChildren<Animator>();
            // Until serves only as a frame loop here: the condition never holds, so it runs to its
            // limit of 2 while the remote player moves 0.05 per frame, and the ratio must then lie
            // within a tenth of 0.5.
            Until(() => { luigi.transform.position += Vector3.forward * 0.05f; return false; }, 2);
            Assert.InRange(luigiAnimator.GetFloat("SpeedY") / (luigiAnimator.GetFloat("Movement") * 24), 0.45f, 0.55f);

            Do("goto OutOfMap");
            // Falling out of the map takes the player below -20, and the player then respawns at
            // the spawn point.
            Assert.True(me.transform.position.y < -20);
            Assert.True(Until(() => Vector3.Distance(me.transform.position, spawn) < 0.1f));
        }

        [Fact]
        public void ReleasedStickStopsTheCursorDuringAnInteraction()
        {
            EnterHub();
            Do("goto InfoboxHub", "wait 0.5", "key e", "key t", "key t"); // the tutorial opens and closes over the infobox
            // The stick is pushed right for 0.2 and then released, after which the cursor must
            // stay still.
            Do("key gamepad/leftStick 0.5,0", "wait 0.2", "key gamepad/leftStick 0,0");
            Vector2 cursor = Mouse.current.position.ReadValue();
            Do("wait 0.5");
            Assert.Equal(cursor, Mouse.current.position.ReadValue());
        }

        [Fact]
        public void UnknownAvatarUrlFallsBackToTheDefaultAvatar()
        {
            EnterHub();
            Do($"remote prop Toad AvatarURL {Models}0123456789abcdef01234567.glb", "remote join Toad");
            GameObject toad = GameObject.Find("RemotePlayer");
            Assert.True(Until(() => AvatarMesh(toad) != null));
            // An avatar URL with no model behind it falls back to the default avatar's mesh.
            Assert.Equal("6425_Body", AvatarMesh(toad));
        }
    }
}

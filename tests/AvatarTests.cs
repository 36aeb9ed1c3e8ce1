/*
 * Drives the avatar editor and remote avatar loading through scripted UI steps, then checks the
 * saved PlayerPrefs value and the Photon player property that carry the chosen avatar. Each test
 * chains Do commands with Until polls or direct asserts, so every assert reads the state left by
 * the steps before it.
 */
using Example;
using MetaversePack.Runtime;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class AvatarTests : AppTest
    {
        /// <summary>
        /// The default is null, so a test can tell a value that was never saved (null) from one
        /// that was set to any string.
        /// </summary>
        static string AvatarUrl => PlayerPrefs.GetString("AvatarUrl", null);

        [Fact]
        public void ValidShortCodeBecomesTheAvatarUrl()
        {
            Do("click EditAvatar", "type AvatarCode ABC123", "click Confirm");
            // Waiting for the return to the main menu first means the save and the player property
            // update have run before they are checked.
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "MainMenu"));
            Assert.Equal("ABC123", AvatarUrl);
            Assert.Equal("ABC123", PhotonNetwork.LocalPlayer.CustomProperties["AvatarURL"]);

            // Choosing the default overwrites the saved code with the loader's default URL rather
            // than clearing it.
            Do("click EditAvatar", "click UseDefault");
            Assert.Equal(AvatarLoaderUtility.defaultAvatarUrl, AvatarUrl);
        }

        [Fact]
        public void AvatarLoadingStopsWhenTheNetworkIsDown()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));

            // With the network down, a remote player's avatar is tried ten times, then the default
            // avatar once, and loading stops.
            Do("remote prop Luigi AvatarURL https://models.readyplayer.me/LUIGI1.glb");
            // The web host stops only after the remote property is set and the local player is in,
            // so only the remote avatar's loads fail.
            Host.Web.Stop();
            string log = Printed(() => Do("remote join Luigi", "wait 5"));
            // Ten attempts plus one default attempt give 11 failure lines in the captured output.
            Assert.Equal(11, System.Text.RegularExpressions.Regex.Matches(log, "Avatar load failed").Count);
        }

        [Fact]
        public void UnknownOrShortCodeShowsTheError()
        {
            Do("click EditAvatar", "type AvatarCode ZZZ999", "click Confirm");
            Assert.True(Until(() => Text("ErrorArea/ErrorText") == "Inserire uno shortcode valido (lo shortcode inserito non corrisponde a nessun avatar)"));
            // A code rejected by the server leaves nothing saved.
            Assert.Null(AvatarUrl);

            // This code and the next fail the six-alphanumeric format check: one has a hyphen and
            // a lowercase letter, the other has five characters. Both give the same message,
            // asserted without polling.
            Do("type AvatarCode AB-12c", "click Confirm");
            Assert.Equal("Inserire uno shortcode valido (lo shortcode è composto da 6 caratteri alfanumerici)", Text("ErrorArea/ErrorText"));

            Do("type AvatarCode ABCDE", "click Confirm");
            Assert.Equal("Inserire uno shortcode valido (lo shortcode è composto da 6 caratteri alfanumerici)", Text("ErrorArea/ErrorText"));
            Assert.Null(AvatarUrl);
        }
    }
}

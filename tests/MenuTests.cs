/*
 * Covers travel and settings from the in-game menu, and how disconnects show on the login screen.
 * Enter waits for either the download screen or arrival and downloads only when asked, so the same
 * helper serves first visits and content already downloaded. Arrival means that the Photon room,
 * the active scene and the local player all match.
 */
using Example;
using MetaversePack.Runtime;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Player = MetaversePack.Runtime.Player;

namespace Tests
{
    public class MenuTests : AppTest
    {
        const string Error = "ErrorPopup/ErrorText";

        /// <summary>
        /// False when the object is missing, because of the ?. together with == true.
        /// </summary>
        static bool Shown(string path) => ConsolePlayer.Find(path)?.activeInHierarchy == true;

        static bool InRoom(string room, string scene) =>
            PhotonNetwork.CurrentRoom?.Name == room && SceneManager.GetActiveScene().name == scene && GameObject.Find("MainPlayer") != null;

        // Continue on the login screen, downloading the content when asked.
        void Enter(string room = "Hub", string scene = "HubWorld")
        {
            Assert.True(Until(() => Shown("BundleDownload") || InRoom(room, scene)));
            if (Shown("BundleDownload"))
                Do("click StartDownload");
            Assert.True(Until(() => InRoom(room, scene)));
        }

        void Login()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Enter();
        }

        [Fact]
        public void VenueCardTravelsToTheOtherVenue_PortalTravelsBack()
        {
            Login();
            // The card for the current venue cannot be used to travel.
            Assert.False(ConsolePlayer.Find("Hub/Go").GetComponent<Button>().interactable);
            Do("key escape", "click OpenVenues", "click Museo/Go");
            // Travel passes through the MainMenu scene before the venue loads.
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "MainMenu"));
            Enter("Museo", "Venue_Museo");

            // The new scene's menu still follows screen resizes (16:9 to 4:3).
            var window = ConsolePlayer.Find("SettingsWindow").GetComponent<RectTransform>();
            Screen.width = 1440;
            // The window's height must update to the new aspect within the wait.
            Assert.True(Until(() => Mathf.Abs(window.sizeDelta.y + 918.95f) < 0.1f, 2));

            Do("goto PortalHubWorld");
            Enter();
            Do("key escape", "click ReturnMainMenu");
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "MainMenu" && Shown("Access")));
            // Returning to the main menu also disconnects from Photon.
            Assert.False(PhotonNetwork.IsConnected);
        }

        [Fact]
        public void SettingsAreSavedAndApplied()
        {
            Login();
            // Each change is applied and saved at once, while the menu stays open.
            Do("key escape", "click OpenSettings", "click InvertYOn", "click InvertXOn", "slide Sensitivity 20", "slide Smoothness 0.8");
            Assert.True(InGameMenu.isMenuOpen);
            Assert.True(Player.invertControlsY && Player.invertControlsX);
            Assert.Equal(1, PlayerPrefs.GetInt("InvertControlsY"));
            Assert.Equal(20f, PlayerPrefs.GetFloat("CameraSensitivity"));
            // The applied smoothness differs from the slider's 0.8, which is the value the slider
            // shows again after the restart.
            Assert.Equal(0.25f, Player.rotationSmoothness, 3);

            // Turning the HUD off closes the menu and hides the menu group.
            Do("click HUDOff");
            Assert.False(InGameMenu.isMenuOpen);
            Assert.Equal(0, ConsolePlayer.Find("AllMenu").GetComponent<CanvasGroup>().alpha);

            Restart();
            // Saved settings are applied once the player is back in the hub, not on the login
            // screen.
            Assert.False(Player.invertControlsY);
            Do("click Continue");
            Enter();
            Assert.True(Player.invertControlsY && Player.invertControlsX);
            Assert.Equal(20f, Player.cameraSensitivity);
            Assert.Equal(0.8f, ConsolePlayer.Find("Smoothness").GetComponent<Slider>().value, 3);
        }

        [Fact]
        public void DisconnectsAndJoinFailuresShowOnTheLoginScreen()
        {
            Login();
            // Each disconnect cause is paired with the message the popup must show for it; None
            // falls back to a generic text that carries the cause name.
            var causes = new (DisconnectCause, string)[]
            {
                (DisconnectCause.DnsExceptionOnConnect, "Non è possibile raggiungere il server. (Probabilmente la connessione a internet è assente)"),
                (DisconnectCause.ServerTimeout, "Il server non è al momento disponibile, ti invitiamo a riprovare più tardi"),
                (DisconnectCause.Exception, "Non è possibile raggiungere il server."),
                (DisconnectCause.None, "Errore indefinito. (None)"),
            };
            // Every cause is tried twice, once while in a room and once while joining, and the
            // player enters again after each drop.
            foreach (var (cause, message) in causes)
            {
                // Dropped in a room, then on the login screen while joining.
                PhotonHost.Drop(cause);
                Assert.True(Until(() => Text(Error) == message && Shown("Access")));
                ConsolePlayer.Find("Continue").GetComponent<Button>().onClick.Invoke();
                // The drop is delivered only once the client is in the Joining state.
                Assert.True(Until(() => PhotonNetwork.NetworkClientState == ClientState.Joining));
                PhotonHost.Drop(cause);
                Assert.True(Until(() => Text(Error) == message && Shown("Access")));
                Do("click Continue");
                Enter();
            }

            // A closed venue: the join fails.
            PhotonHost.CreateRoom("Anna", "Museo").IsOpen = false;
            Do("key escape", "click OpenVenues", "click Museo/Go");
            Assert.True(Until(() => Shown("BundleDownload")));
            Do("click StartDownload");
            Assert.True(Until(() => Text(Error) == "Si è verificato un errore sconosciuto, riprova" && Shown("Access")));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}

/*
 * Exercises the login screen: the field checks on Continue, the first content download and join of
 * the hub, the prefilled fields after a restart, recovery when a venue is missing from the
 * catalogue, and messages sent by the server. Results are read from the error popup text, the
 * active scene, Photon state and the server's SQLite entries table.
 */
using System.Linq;
using Example;
using Microsoft.Data.Sqlite;
using MetaversePack.Runtime;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LoginTests : AppTest
    {
        const string Error = "ErrorPopup/ErrorText";

        [Fact]
        public void ContinueRejectsInvalidEmailAndNickname()
        {
            // With both fields empty, the email is checked first.
            Do("click Continue");
            Assert.Equal("Inserisci una email valida prima di proseguire", Text(Error));

            // An address with nothing after the @ counts as invalid.
            Do("type Email mario@", "type Nickname Mario", "click Continue");
            Assert.Equal("Inserisci una email valida prima di proseguire", Text(Error));

            Do("type Email mario.rossi@scuola.it", "type Nickname ", "click Continue");
            Assert.Equal("Inserisci un nickname valido prima di proseguire", Text(Error));

            Do("type Nickname watcher", "click Continue");
            // The reserved nickname is rejected, and the message shows it with its first letter
            // upper-cased.
            Assert.Equal("Il nickname \"Watcher\" non è utilizzabile", Text(Error));

            // Corrected, the download screen opens without the old message.
            Do("type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            // A successful Continue clears the popup text to empty.
            Assert.Equal("", Text(Error));
        }

        [Fact]
        public void LoginDownloadsTheHubThenJoinsIt_SecondStartSkipsTheDownload()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            // The download screen states the content size before starting.
            Assert.Contains("25.00 MB", Text("AvvisoDescription"));

            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
            Assert.Equal("HubWorld", SceneManager.GetActiveScene().name);
            Assert.Equal("Hub", PhotonNetwork.CurrentRoom.Name);
            Assert.Equal("Mario", PhotonNetwork.NickName);
            // The server records one entry for the login, counted by Entries.
            Assert.True(Until(() => Entries() == 1));

            // After a restart, both fields are prefilled and Continue enters the hub without the
            // download screen.
            Restart();
            Assert.Equal("mario.rossi@scuola.it", ConsolePlayer.Find("Email").GetComponent<TMPro.TMP_InputField>().text);
            Assert.Equal("Mario", ConsolePlayer.Find("Nickname").GetComponent<TMPro.TMP_InputField>().text);
            Do("click Continue");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
        }

        [Fact]
        public void VenueMissingFromTheCatalog_ContinueStaysUsable_ThePopupGoesBackOnce()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));

            // A portal to a venue whose content is not in the build's catalogue.
            var closed = ScriptableObject.CreateInstance<InfoSede>();
            // The portal is pointed at this venue by writing its private levelInfoSede field.
            closed.Init("Venue_Chiuso", "Chiuso", "Via Roma 1");
            Object.FindObjectOfType<PortalToLevel>().Set("levelInfoSede", closed);
            Do("key t", "goto PortalVenue_Museo");
            // The ?. together with == true keeps the wait false while the popup has no text.
            Assert.True(Until(() => Text(Error)?.StartsWith("Si è verificato un errore con il caricamento della scena") == true));

            // Continue meets the same missing venue and stays usable.
            Do("click Continue", "wait 1");
            Assert.True(ConsolePlayer.Find("Continue").GetComponent<Button>().interactable);
            // The popup takes the user back to the last room, on wifi without asking, fetching the
            // settings once.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // Printed returns what was written during the clicks, and exactly one settings request
            // must appear in it.
            string wire = Printed(() => Do("click ErrorPopup", "wait 2"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(wire, "POST /serverSettings.php"));
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "HubWorld" && GameObject.Find("MainPlayer") != null));
        }

        long Entries()
        {
            // Counts the rows in the server's entries table through a fresh SQLite connection that
            // is disposed on return; SQLite's COUNT comes back as a 64-bit integer, hence the cast
            // to long.
            using var db = new SqliteConnection($"Data Source={Host.Web.DatabasePath}");
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM entries";
            return (long)cmd.ExecuteScalar();
        }

        [Fact]
        public void ServerMessagesShowOnTheLoginScreen()
        {
            // A start notice set on the server shows when the login screen starts.
            Host.Web.StartNotice = "Manutenzione alle 18";
            // Reloading scene 0 restarts the login screen, which then shows the notice.
            SceneManager.LoadScene(0);
            Assert.True(Until(() => Text(Error) == "Manutenzione alle 18"));

            // A build whose prefix the app server does not know gets no settings.
            Object.FindObjectOfType<ConnectionStabilizer>().Set("_databasePrefix", "xyz_");
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => Text(Error) == "Non è possibile raggiungere il server, riprova più tardi"));

            // An outdated version is told to update when the login screen comes back.
            Application.version = "0.1";
            Host.Web.MinVersion = "0.2";
            SceneManager.LoadScene(0);
            Assert.True(Until(() => Text(Error) == "Aggiorna l'applicazione all'ultima versione per accedere"));
            Application.version = "1.0.0";
        }
    }
}

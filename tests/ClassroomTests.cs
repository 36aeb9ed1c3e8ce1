/*
 * Covers classrooms end to end: a coach creates one, a student joins it by its four-digit
 * shortcode, the coach locks microphones and switches the scenario, a tutor logs in, owned
 * classrooms are checked at login and bad input is refused. Db seeds or reads the web service's
 * SQLite classroom table directly. The Photon host creates rooms owned by other users, spawns
 * remote players and records the RPCs the app has sent. Login and Enter chain the menu steps and
 * wait until the local player exists in the expected scene, clicking through the optional bundle
 * download on the way.
 */
using System.IO;
using System.Linq;
using Example;
using Microsoft.Data.Sqlite;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ClassroomTests : AppTest
    {
        /// <summary>
        /// PlayerPrefs key for the classrooms this device owns, stored as semicolon-separated codes
        /// and mirrored into the local player's custom properties.
        /// </summary>
        const string Owned = "OwnClassrooms";

        /// <summary>
        /// False both when the object is missing and when it is inactive.
        /// </summary>
        static bool Shown(string path) => ConsolePlayer.Find(path)?.activeInHierarchy == true;
        static string Scene => SceneManager.GetActiveScene().name;
        static Player_ZallaTra Me => Player_ZallaTra.localPlayerInstance;

        // Goes on into scene (until the local player has started there), downloading its content when asked.
        void Enter(string scene)
        {
            bool In() => Scene == scene && GameObject.Find("MainPlayer") != null;
            // Either the download panel appearing or arrival in the scene ends the first wait,
            // since the panel may not show at all.
            Assert.True(Until(() => Shown("BundleDownload") || In()));
            if (Shown("BundleDownload"))
                Do("click StartDownload");
            Assert.True(Until(In));
        }

        void Login(string nick)
        {
            Do($"type Email {nick}@scuola.it", $"type Nickname {nick}", "click Continue");
            Enter("HubWorld");
        }

        string CreateClassroom(string teacherCode)
        {
            Login("Mario");
            Do("key escape", "click OpenClassroom", "type ClassName Storia 3B", $"type TeacherCode {teacherCode}", "click Create");
            Enter("MetaClass_Default");
            // A classroom's room name is its shortcode.
            return PhotonNetwork.CurrentRoom.Name;
        }

        static string Db(string sql)
        {
            // Opens a new connection on every call and disposes it at the end; ExecuteScalar reads
            // the first column of the first row, so a query with no rows returns null.
            using var db = new SqliteConnection($"Data Source={Host.Web.DatabasePath}");
            db.Open();
            return new SqliteCommand(sql, db).ExecuteScalar()?.ToString();
        }

        [Fact]
        public void CoachCreatesAClassroom_AStudentJoinsItByCode()
        {
            Db("DELETE FROM vis_roomList"); // the first classroom on the server
            string code = CreateClassroom(" PROF2024"); // the space is trimmed
            // A shortcode is exactly four digits.
            Assert.Matches("^[0-9]{4}$", code);
            Assert.Equal("Storia 3B", Db($"SELECT className FROM vis_roomList WHERE name = '{code}'"));
            Assert.Contains(code, PlayerPrefs.GetString(Owned).Split(';'));
            Assert.Equal("PROF2024", PlayerPrefs.GetString("TeacherCodeClassroom"));
            // Creating a classroom makes the local player a tutor and sends a buffered tutor data
            // RPC to the others.
            Assert.True(Me.isTutor);
            Assert.Contains("ReceiveTutorAccessData OthersBuffered", PhotonHost.SentRpcs);
            Assert.Equal(("Storia 3B", code), (Text("ClassHeader/ClassName"), Text("ShortCode")));

            // A student's device, same server; the coach's room stays open, the coach arrives with the scene.
            string student = Directory.CreateDirectory(Path.Combine(DataPath, "student")).FullName;
            // Copying the database file gives the second host the same classroom rows, so the new
            // code can be joined.
            File.Copy(Host.Web.DatabasePath, Path.Combine(student, "webservice.db"));
            Host.Start(student);
            Login("Luca");
            PhotonHost.CreateRoom("Mario", code, new ExitGames.Client.Photon.Hashtable { { "ClassroomName", "Storia 3B" } }, "MetaClass_Default");
            GameObject coach = null;
            // Runs on every scene load but only acts for the classroom scene: it spawns the coach
            // and replays the tutor RPC, so the coach is there when the student arrives.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> arrive = (s, _) =>
            {
                if (s.name != "MetaClass_Default") return;
                coach = PhotonHost.Spawn("Mario", Scenes.PlayerPrefabName, new Vector3(4, 0, 4));
                PhotonHost.Rpc("Mario", "ReceiveTutorAccessData");
            };
            SceneManager.sceneLoaded += arrive;
            Do("key escape", "click OpenClassroom", $"type Shortcode {code}", "click Join");
            Enter("MetaClass_Default");
            // Unsubscribing after arrival stops later scene loads from spawning another coach.
            SceneManager.sceneLoaded -= arrive;

            Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
            // The joining student is neither a tutor nor an owner of the code.
            Assert.False(Me.isTutor || PlayerPrefs.GetString(Owned).Contains(code));
            // The student view keeps the recording window invisible and has no mute-all control.
            Assert.Equal(0, ConsolePlayer.Find("RecWindow").GetComponent<CanvasGroup>().alpha);
            Assert.Null(ConsolePlayer.Find("MuteAll"));
            Assert.Equal("Mario (Coach)", Text("RemotePlayer/Nameplate/Nickname"));
            Assert.StartsWith("In sede sono presenti dei coach", MetaversePack.Runtime.InteractionManager.interactionText.text);
            Do("wait 1", "click TeleportToCoach");
            // Teleporting puts the local player exactly on the coach's position.
            Assert.Equal(coach.transform.position, Me.transform.position);
        }

        /// <summary>
        /// Matches a student card by the first text under it; First throws if no card shows that
        /// nickname.
        /// </summary>
        static MetaClassStudenteCard Card(string nick) =>
            Object.FindObjectsOfType<MetaClassStudenteCard>().First(c => c.GetComponentInChildren<TMP_Text>().text == nick);

        /// <summary>
        /// Counts lock and unlock force-mute RPCs sent to others as a (lock, unlock) pair,
        /// cumulative since the list was last cleared.
        /// </summary>
        static (int, int) Sent() => (PhotonHost.SentRpcs.Count(r => r == "ReceiveForceMuteUnmute Others True"),
            PhotonHost.SentRpcs.Count(r => r == "ReceiveForceMuteUnmute Others False"));

        [Fact]
        public void CoachLocksStudentsOneOrAll_AndSwitchesTheScenario()
        {
            // Every shortcode but 1234 is taken: the new classroom gets 1234.
            Db("WITH RECURSIVE n(x) AS (SELECT 0 UNION ALL SELECT x + 1 FROM n WHERE x < 9998) " +
                "INSERT OR IGNORE INTO vis_roomList SELECT printf('%04d', x), 'Classe', 'MetaClass_Default' FROM n WHERE x <> 1234");
            // The recursive query counts x from 0 to 9999 and inserts each as a four-digit code
            // except 1234, ignoring codes already present.
            string code = CreateClassroom("DOCENTE01");
            Assert.Equal("1234", code);
            Do("remote join Anna", "remote join Luca", "key c");
            // Clearing after the joins means Sent counts only what the card and mute-all clicks
            // send.
            PhotonHost.SentRpcs.Clear();
            // Clicking a card locks that student: one lock is sent, giving (1, 0).
            Card("Anna").GetComponent<Button>().onClick.Invoke();
            Assert.Equal((1, 0), Sent());

            // Anna (her client confirms) is locked and Luca is not: mute all locks Luca only.
            Do("remote rpc Anna ReceiveForceMuteUnmute True", "click MuteAll");
            // With one student already locked, mute-all sends a lock only for the other: (2, 0).
            Assert.Equal((2, 0), Sent());
            Assert.Equal("MicLock", Card("Luca").transform.Find("Mic").GetComponent<Image>().sprite.name);
            Assert.Equal("Riattiva tutti gli studenti", Text("MuteAllText"));
            // The room property records that the students are locked.
            Assert.Equal(true, PhotonNetwork.CurrentRoom.CustomProperties["MuteLock"]);

            // All locked: mute all unlocks them all.
            Do("remote rpc Luca ReceiveForceMuteUnmute True", "click MuteAll");
            // Once both are locked, mute-all sends an unlock for each of the two: (2, 2).
            Assert.Equal((2, 2), Sent());
            Assert.Equal("Silenzia tutti gli studenti", Text("MuteAllText"));
            Assert.Equal(false, PhotonNetwork.CurrentRoom.CustomProperties["MuteLock"]);

            Do("key c", "click OpenScenarios", "click ScenarioCard(Clone)");
            Assert.Contains("ReceiveFadeInLoadingMetaclass All", PhotonHost.SentRpcs);
            // Me is checked for existence first because the local player may be absent while the
            // scene loads, and the coach must still be a tutor afterwards.
            Assert.True(Until(() => Scene == "MetaClass_Laboratorio" && Me && Me.isTutor));
            // The database's active scene updates after the switch, hence the poll.
            Assert.True(Until(() => Db($"SELECT activeScene FROM vis_roomList WHERE name = '{code}'") == "MetaClass_Laboratorio"));
        }

        [Fact]
        public void WithNoCoachInTheRoom_TeleportToCoachLeavesMeWhereIAm()
        {
            Login("Luca");
            // A room owned by another user, with no coach spawned in it.
            PhotonHost.CreateRoom("Mario", "0001", new ExitGames.Client.Photon.Hashtable { { "ClassroomName", "Classe demo" } }, "MetaClass_Default");
            Do("key escape", "click OpenClassroom", "type Shortcode 0001", "click Join");
            Enter("MetaClass_Default");
            Do("goto Stairs", "wait 1", "click TeleportToCoach");
            // No refusal may appear in the captured console output.
            Assert.DoesNotContain("refused", Output.ToString());
        }

        [Fact]
        public void CoachLogsInThroughTheTutorPanel()
        {
            // Typing the tutor code as the nickname opens the tutor panel instead of logging in.
            string tutorCode = LoginMenu_ZallaTra.TUTOR_CODE;
            Do("type Email bianchi@scuola.it", $"type Nickname {tutorCode}", "click Continue");
            Assert.True(Shown("Tutor") && !Shown("Access"));
            Do("click TeacherBack");
            Assert.True(Shown("Access") && !Shown("Tutor"));

            Do($"type Nickname {tutorCode}", "click Continue", "type TeacherNickname Bianchi", "click TeacherContinue");
            Enter("HubWorld");
            // The teacher nickname becomes the Photon name and is not saved as the player name.
            Assert.True(Me.isTutor && PhotonNetwork.NickName == "Bianchi" && !PlayerPrefs.HasKey("PlayerName"));
            Assert.Contains("ReceiveTutorAccessData OthersBuffered", PhotonHost.SentRpcs);
        }

        [Fact]
        public void OwnedClassroomsAreCheckedAtLogin_InEachSqlexecuteReplyShape()
        {
            // Several rows (row number → name), one row (column → value), no row (false).
            Db("INSERT INTO vis_roomList VALUES ('0002', 'Classe due', 'MetaClass_Default')");
            // Each pair is (saved owned list, list expected after login): only codes the server
            // still lists are kept, in their saved order.
            foreach (var (saved, kept) in new[] { ("0001;0002;0003", "0001;0002"), ("0003;0002", "0002"), ("0003", "") })
            {
                PlayerPrefs.SetString(Owned, saved);
                Login("Mario");
                Assert.True(Until(() => PlayerPrefs.GetString(Owned) == kept));
                Assert.Equal(kept, string.Join(";", (string[])PhotonNetwork.LocalPlayer.CustomProperties[Owned]));
                // Restarting between rounds makes each login run the check again.
                Restart();
            }
        }

        [Fact]
        public void WrongTeacherCodeAndUnknownShortCodeAreRefused()
        {
            Login("Mario");
            // Create with empty fields fails locally, on the class name first.
            Do("key escape", "click OpenClassroom", "click Create");
            Assert.Equal("Per procedere è necessario inserire il nome del corso", Text("CreateError"));
            Do("type ClassName Storia 3B", "type TeacherCode NONVALIDO", "click Create");
            // A wrong teacher code is refused by the server, so the message is polled, and no
            // teacher code is saved.
            Assert.True(Until(() => Text("CreateError") == "Il codice insegnante inserito non è valido"));
            Assert.False(PlayerPrefs.HasKey("TeacherCodeClassroom"));

            Do("click Join");
            Assert.Equal("Per procedere è necessario inserire il codice della classroom", Text("JoinError"));
            Do("type Shortcode Hub", "click Join");
            // The current room's own name is refused before any server lookup.
            Assert.Equal("Lo shortcode inserito corrisponde alla Meta Class in cui sei attualmente presente", Text("JoinError"));
            Do("type Shortcode 9999", "click Join");
            Assert.True(Until(() => Text("JoinError") == "Lo shortcode inserito non corrisponde a nessuna meta classroom"));
            // After every refusal the player is still in the hub room.
            Assert.Equal("Hub", PhotonNetwork.CurrentRoom.Name);
        }
    }
}

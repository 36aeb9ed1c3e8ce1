/*
 * Checks the classroom's whiteboard, projector and stairs end to end. Each test logs in, passes
 * through the hub, creates a classroom and waits for its avatar there. It then drives the scene
 * with scripted key and mouse input and inspects the stroke objects under "Strokes", the sent-RPC
 * log and the SQLite brushes table. Persistence is checked by counting saved rows for the
 * classroom scene and, after a restart, comparing the reloaded points with the drawn ones. Some
 * tests hook SceneManager.sceneLoaded before entering, so they can change the scene as it loads.
 */
using System.Linq;
using System.Reflection;
using Example;
using Microsoft.Data.Sqlite;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class WhiteboardTests : AppTest
    {
        static Transform Strokes => ConsolePlayer.Find("Strokes").transform;
        /// <summary>
        /// Stroke i is the i-th child under Strokes.
        /// </summary>
        static LineRenderer Line(int i) => Strokes.GetChild(i).GetComponent<LineRenderer>();
        // The colour and width of the last stroke sent.
        static string SentBrush => PhotonHost.SentRpcs.LastOrDefault(r => r.StartsWith("ReceiveBrush Others ["))?.Split("] ")[1];

        // The coach creates a classroom (MetaClass_Default) and waits for their avatar there.
        void EnterClassroom()
        {
            Do("type Email mario@scuola.it", "type Nickname Mario", "click Continue");
            Enter("HubWorld");
            // The classroom form is filled and submitted from the hub before waiting for the
            // classroom scene.
            Do("key escape", "click OpenClassroom", "type ClassName Storia 3B", "type TeacherCode PROF2024", "click Create");
            Enter("MetaClass_Default");
        }

        /// <summary>
        /// Waits until either the download button is shown or the scene is already in place, and
        /// clicks download only in the first case. The same helper therefore works whether or not a
        /// download is offered.
        /// </summary>
        void Enter(string scene)
        {
            // True only when the active scene has the expected name and the main player exists.
            bool In() => SceneManager.GetActiveScene().name == scene && GameObject.Find("MainPlayer") != null;
            Assert.True(Until(() => ConsolePlayer.Find("StartDownload")?.activeInHierarchy == true || In()));
            if (!In())
                Do("click StartDownload");
            Assert.True(Until(In));
        }

        // Walks to the board, enters draw mode and draws one stroke.
        void Draw() => Do("goto Whiteboard", "key e", "key mouse/position 900,500", "key mouse/leftButton 1",
            "key mouse/position 1000,600", "key mouse/leftButton 0");

        /// <summary>
        /// Opens a new connection to the server database for each call and disposes it on return.
        /// It yields the brushes row count for the classroom scene as text, so Until can poll it
        /// against "1" or "0".
        /// </summary>
        static string Saved()
        {
            using var db = new SqliteConnection($"Data Source={Host.Web.DatabasePath}");
            db.Open();
            return new SqliteCommand("SELECT COUNT(*) FROM brushes WHERE sede = 'MetaClass_Default'", db).ExecuteScalar().ToString();
        }

        [Fact]
        public void DrawnStrokeIsSentAndSaved_AndReloadedOnANewStart()
        {
            EnterClassroom();
            Draw();
            // While drawing, the whiteboard camera is the main camera.
            Assert.Same(Camera.main, ConsolePlayer.Find("WhiteboardCamera").GetComponent<Camera>());
            Assert.Equal("000000 0.02", SentBrush); // the default colour, black
            Vector3[] drawn = Enumerable.Range(0, Line(0).positionCount).Select(Line(0).GetPosition).ToArray();
            // More than two points shows the drag was sampled between its two mouse positions, and
            // every point must lie in the narrow depth band 8.9 < z < 9.
            Assert.True(drawn.Length > 2 && drawn.All(p => p.z > 8.9f && p.z < 9));
            // Saving is polled rather than checked once.
            Assert.True(Until(() => Saved() == "1"));

            // After the restart and re-entry, the single stroke must come back with the same point
            // count and every point within 1e-5 of the drawn one.
            Restart();
            EnterClassroom();
            Assert.True(Until(() => Strokes.childCount == 1));
            Assert.Equal(drawn.Length, Line(0).positionCount);
            Assert.All(drawn.Select((p, i) => Vector3.Distance(p, Line(0).GetPosition(i))), d => Assert.True(d < 1e-5f));
        }

        [Fact]
        public void RemoteBrushIsDrawn_AndTheirAvatarLeavesMyDrawModeAlone()
        {
            EnterClassroom();
            // The received brush has two points, colour FF0000 and width 0.05, and the asserts
            // expect point 1 at (1.2, 1.4, 8.94) with a red first colour key.
            Do("remote join Luca", "remote rpc Luca ReceiveBrush (1,1.2,8.94);(1.2,1.4,8.94) FF0000 0.05");
            Assert.Equal(2, Line(0).positionCount);
            Assert.Equal(new Vector3(1.2f, 1.4f, 8.94f), Line(0).GetPosition(1));
            Assert.Equal((new Color(1, 0, 0), 0.05f), (Line(0).colorGradient.colorKeys[0].color, Line(0).startWidth));

            // Luca's avatar joined after mine: leaving draw mode gives my controls back.
            Do("goto Whiteboard", "key e", "key escape");
            Assert.Equal("Main Camera", Camera.main.name);
            // The board's canvas stays active after leaving draw mode.
            Assert.True(ConsolePlayer.Find("Whiteboard/Canvas").activeSelf);
        }

        [Fact]
        public void ClearAllClearsTheBoard_AndSendsClearBrushes()
        {
            EnterClassroom();
            Draw();
            Assert.True(Until(() => Saved() == "1"));
            // Clear-all asks first: the warning opens, and confirming hides it, sends the clear
            // RPC to All, empties Strokes and drops the saved count to 0.
            Do("click EraseButton(Clone)");
            Assert.True(ConsolePlayer.Find("ClearAllWarning").activeSelf);
            Do("click ConfirmClearAll");
            Assert.Contains("ReceiveWhiteboardClearAll All", PhotonHost.SentRpcs);
            Assert.False(ConsolePlayer.Find("ClearAllWarning").activeSelf);
            Assert.Equal(0, Strokes.childCount);
            Assert.True(Until(() => Saved() == "0"));
        }

        [Fact]
        public void WithNoDefaultColour_TheFirstStrokeTakesTheFirstColour()
        {
            // Runs on every scene load for the rest of the test but acts only where a colour
            // selector exists. It uses reflection to clear defaultColor on each entry of the
            // private whiteboardColors array, so the first stroke is sent with FF0000.
            SceneManager.sceneLoaded += (s, _) =>
            {
                var selector = Object.FindObjectOfType<WhiteboardColorSelector>();
                if (selector)
                    foreach (var c in (WhiteboardColor[])typeof(WhiteboardColorSelector).GetField("whiteboardColors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(selector))
                        c.defaultColor = false;
            };
            EnterClassroom();
            Draw();
            Assert.Equal("FF0000 0.02", SentBrush);
        }

        [Fact]
        public void LeavingDrawModeLeavesASecondBoardIdle()
        {
            // Copies the board 20 units back on any scene load that finds one, so two boards
            // exist; leaving draw mode on one must still give back Main Camera.
            SceneManager.sceneLoaded += (s, _) =>
            {
                var board = GameObject.Find("Whiteboard");
                if (board)
                    Object.Instantiate(board, new Vector3(0, 0, -20), Quaternion.identity);
            };
            EnterClassroom();
            Do("goto Whiteboard", "key e", "key escape");
            Assert.Equal("Main Camera", Camera.main.name);
        }

        [Fact]
        public void PropFallingThroughClassroomTriggersRaisesNoErrors()
        {
            EnterClassroom();
            // Through the board, the projector and the stairs.
            Assert.DoesNotContain("error:", PropThrough("Whiteboard", "Projector", "Stairs"));
        }

        /// <summary>
        /// Returns the name of the texture in the projector screen material's "_BackGround_Texture"
        /// slot.
        /// </summary>
        static string Background() =>
            ConsolePlayer.Find("ProjectorScreen").GetComponent<MeshRenderer>().material.GetTexture("_BackGround_Texture").name;

        [Fact]
        public void ProjectorSwitchIsShownAndSent_AndAppliedWhenReceived()
        {
            EnterClassroom();
            Assert.Equal("Logo", Background());
            // One interaction moves from Logo to Mappa, fires the ButtonPress trigger and sends
            // index 0 as OthersBuffered.
            Do("goto Projector", "key e");
            Assert.Equal("Mappa", Background());
            Assert.Contains("ButtonPress", ConsolePlayer.Find("Projector").GetComponent<Animator>().TriggerHistory);
            Assert.Contains("ReceiveProjectorSwitchInput OthersBuffered 0", PhotonHost.SentRpcs);

            // Receiving index 1 shows Lavagna, and Single shows that applying a received switch
            // does not send it again.
            Do("remote join Luca", "remote rpc Luca ReceiveProjectorSwitchInput 1");
            Assert.Equal("Lavagna", Background());
            Assert.Single(PhotonHost.SentRpcs, r => r.StartsWith("ReceiveProjectorSwitchInput"));
        }

        [Fact]
        public void StairsMoveMeToTheUpperFloor()
        {
            EnterClassroom();
            // The stairs text appears at alpha 1, the player ends at (-6, 3, -10), and then the
            // text fades back to 0.
            Do("goto Stairs", "key e");
            Assert.Equal(1, ConsolePlayer.Find("StairsText").GetComponent<CanvasGroup>().alpha);
            Assert.True(Until(() => GameObject.Find("MainPlayer").transform.position == new Vector3(-6, 3, -10)));
            Assert.True(Until(() => ConsolePlayer.Find("StairsText").GetComponent<CanvasGroup>().alpha == 0));
        }
    }
}

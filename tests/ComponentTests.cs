/*
 * Checks the PC platform setup, input handling, the download retry and two geometry helpers.
 * EnterHub walks through login and the download, can make the next Addressables download fail with
 * a given message, and then closes the first-use tutorial. The geometry test calls OrbitRenderer
 * and LineSmoother directly, without entering a scene.
 */
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class ComponentTests : AppTest
    {
        void EnterHub(string downloadError = null)
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            if (downloadError != null)
                Addressables.FailNextDownload(downloadError); // the hub's own download, after the venue's
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
            Do("key t"); // closes the tutorial that opens on first use
        }

        [Fact]
        public void PcBuildKeepsPcObjectsAndTheGamepadCursorStaysInTheWindow()
        {
            EnterHub();
            // A PC build keeps only the PC input objects active and exactly one active event
            // system.
            Assert.True(ConsolePlayer.Find("PC Input").activeSelf);
            Assert.False(ConsolePlayer.Find("Mobile Input").activeSelf);
            Assert.False(ConsolePlayer.Find("VR Rig").activeSelf);
            Assert.Single(Object.FindObjectsOfType<EventSystem>(), e => e.isActiveAndEnabled);

            // The extinguisher's particles hitting the campfire put it out.
            Do("particles Extinguisher Campfire");
            Assert.True(Object.FindObjectOfType<ExtinguishableFire>().isExtinguished);

            // Once the stick is released, the mouse brings the keyboard hint art back.
            Do("key gamepad/leftStick 1,0");
            Assert.True(ConsolePlayer.Find("InfoboxHub/InteractionPanel/Hint/Gamepad").activeSelf);
            // Moving the mouse after the stick returns to rest switches the hint back.
            Do("key gamepad/leftStick 0,0", "key mouse/position 500,500");
            Assert.True(ConsolePlayer.Find("InfoboxHub/InteractionPanel/Hint/Keyboard").activeSelf);

            // After escape, the left stick moves the mouse cursor; held toward a corner long
            // enough, it stops at the screen edge, bottom-right and then top-left, rather than
            // leaving the window.
            Do("key escape", "key mouse/position 1800,500", "key gamepad/leftStick 1,-1", "wait 1");
            Assert.Equal(new Vector2(Screen.width, 0), Mouse.current.position.ReadValue());
            Do("key gamepad/leftStick -1,1", "wait 3");
            Assert.Equal(new Vector2(0, Screen.height), Mouse.current.position.ReadValue());
        }

        [Fact]
        public void DownloadErrorShowsTheMessageAndRetryLoadsTheExhibition()
        {
            EnterHub("No Internet Connection");
            Assert.True(Until(() => ConsolePlayer.Find("Exhibition/Loading/Retry").activeSelf));
            Assert.StartsWith("È richiesta una connessione Internet", Text("Exhibition/Loading/Info"));

            // Retry hides the button and restarts the download at once, and the loading panel
            // fades to alpha 0 after the content is instantiated.
            Do("click Retry");
            Assert.StartsWith("Download in corso...", Text("Exhibition/Loading/Info"));
            Assert.False(ConsolePlayer.Find("Exhibition/Loading/Retry").activeSelf);
            Assert.True(Until(() => ConsolePlayer.Find("Exhibition/ExhibitionContent(Clone)") != null));
            Assert.True(Until(() => ConsolePlayer.Find("Exhibition/Loading").GetComponent<CanvasGroup>().alpha == 0));
        }

        [Fact]
        public void OrbitEllipseAndSmoothedLine()
        {
            var line = new GameObject("Orbit").AddComponent<LineRenderer>();
            // An ellipse with semi-axes 4 on x and 2 on z, sampled as 101 points so the last point
            // repeats the first and closes the loop.
            new OrbitRenderer().CalculateEllipse(new SolarObject { xAxis = 4, zAxis = 2 }, line);
            Assert.Equal(101, line.positionCount);
            Assert.Equal(line.GetPosition(0), line.GetPosition(100));
            // Points are spread by quarter turns: point 25 is at (4, 0, 0) and point 50 at (0, 0,
            // -2).
            Assert.True(Vector3.Distance(new Vector3(4, 0, 0), line.GetPosition(25)) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(0, 0, -2), line.GetPosition(50)) < 1e-4f);
            for (int i = 0; i < 101; i++)
            {
                Vector3 p = line.GetPosition(i);
                // Every point satisfies x²/16 + z²/4 = 1 to four decimal places.
                Assert.Equal(1f, p.x * p.x / 16 + p.z * p.z / 4, 4);
            }

            // An even straight line stays straight, cut into segmentSize steps.
            Vector3[] straight = LineSmoother.SmoothLine(new[] { Vector3.zero, Vector3.right, 2 * Vector3.right }, 0.25f);
            // Two unit gaps at a step of 0.25 give nine points, from 0 to 2.
            Assert.Equal(Enumerable.Range(0, 9).Select(i => new Vector3(i * 0.25f, 0, 0)), straight);
            // A corner keeps its input points; a gap under two segments adds none.
            Vector3[] corner = LineSmoother.SmoothLine(new[] { Vector3.zero, Vector3.right, new Vector3(1, 1, 0), new Vector3(1, 1.4f, 0) }, 0.25f);
            // The input points sit at indexes 0, 4, 8 and 9: each unit gap adds three points, and
            // the 0.4 gap, shorter than two 0.25 segments, adds none.
            Assert.Equal(10, corner.Length);
            Assert.Equal(new[] { Vector3.zero, Vector3.right, new Vector3(1, 1, 0), new Vector3(1, 1.4f, 0) }, new[] { corner[0], corner[4], corner[8], corner[9] });
        }
    }
}

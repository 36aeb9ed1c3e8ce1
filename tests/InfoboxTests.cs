/*
 * Checks the infobox panels, the hint bar and the tooltip after logging into the hub. Walking to
 * an infobox and pressing its key opens a panel with a title, a description and either a scrolling
 * image gallery or a video, and closing it gives movement back. Gallery contents are compared by
 * image pixel width or by sprite name.
 */
using System.Linq;
using DanielLochner.Assets.SimpleScrollSnap;
using Example;
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests
{
    public class InfoboxTests : AppTest
    {
        const string Title = "InfoboxPanel/Title";
        const string Description = "InfoboxPanel/Text/Description";

        /// <summary>
        /// Looked up on every access, so each read sees the gallery currently in the scene.
        /// </summary>
        SimpleScrollSnap Gallery => ConsolePlayer.Find("Gallery").GetComponent<SimpleScrollSnap>();

        void EnterHub()
        {
            // The login screen is ready once its popup shows the notice the server is set to.
            Assert.True(Until(() => Text("ErrorPopup/ErrorText") == Host.Web.StartNotice));
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
        }

        static float Alpha(string path) => ConsolePlayer.Find(path).GetComponent<CanvasGroup>().alpha;

        // Pixel widths of the gallery's images, in order.
        int[] Widths() => Gallery.Content.GetComponentsInChildren<Image>().Select(i => i.sprite.texture.width).ToArray();

        [Fact]
        public void InfoboxShowsWebContentAndGallery_CloseKeyGivesControlsBack_VideoPlays()
        {
            EnterHub();
            Do("goto InfoboxHub", "wait 0.5");
            Assert.Equal(1, Alpha("InfoboxHub/InteractionPanel/Hint"));

            // Opening with the gamepad's west button switches the hint from keyboard to gamepad
            // icons.
            Do("key gamepad/buttonWest");
            Assert.True(ConsolePlayer.Find("InfoboxHub/InteractionPanel/Hint/Gamepad").activeSelf);
            Assert.False(ConsolePlayer.Find("InfoboxHub/InteractionPanel/Hint/Keyboard").activeSelf);
            Assert.True(Until(() => Gallery.NumberOfPanels == 2));
            Assert.Equal("Benvenuti nell'Hub", Text(Title));
            Assert.StartsWith("Da qui si raggiungono le sedi", Text(Description));
            // The widths of the two images served for this infobox, in gallery order.
            Assert.Equal(new[] { 4, 2 }, Widths());
            Assert.Equal(1, Alpha("InfoboxPanel"));
            Assert.False(Player.localPlayerInstance.controlsEnabled);

            // Left alone, the gallery moves on to its second panel, index 1, within six seconds.
            Do("wait 6");
            Assert.Equal(1, Gallery.CurrentPanel);

            Do("key escape");
            Assert.Equal(0, Alpha("InfoboxPanel"));
            Assert.True(Player.localPlayerInstance.controlsEnabled);
            Assert.True(ConsolePlayer.Find("InfoboxHub/InteractionPanel").activeSelf);

            Do("goto InfoboxVideo", "wait 0.5", "key e");
            var video = ConsolePlayer.Find("Video").GetComponent<VideoPlayer>();
            Assert.True(video.isPlaying);
            // Kept to check that reopening releases this texture.
            Texture firstTexture = video.GetComponent<RawImage>().texture;
            Assert.Equal("http://127.0.0.1/files/video/hub.mp4", video.url);
            Assert.Equal("Il metaverso in un video", Text(Title));
            Do("click Close");
            Assert.False(video.isPlaying);
            Assert.True(Player.localPlayerInstance.controlsEnabled);
            Do("key e", "key escape"); // the close key stops it too
            Assert.False(video.isPlaying);
            // Uses Unity's == rather than Assert.Null, because a destroyed UnityEngine.Object
            // still has a C# reference but compares equal to null.
            Assert.True(firstTexture == null); // the second open released the first one's texture
        }

        [Fact]
        public void FailedUrlShowsLocalTexts_NextInfoboxGalleryHoldsOnlyItsImages()
        {
            EnterHub();
            Do("goto InfoboxSedi", "wait 0.5", "key e");
            // The URL fails, so the title and description fall back to the texts stored locally.
            Assert.True(Until(() => Text(Title) == "Le sedi ITS"));
            Assert.Equal("Dal menu, alla voce Sedi, si raggiungono le sedi ITS.", Text(Description));
            Assert.Equal(new[] { "Sede1", "Sede2", "Sede3", "Sede4" },
                Gallery.Content.GetComponentsInChildren<Image>().Select(i => i.sprite.name));

            Do("click Close", "goto InfoboxHub", "wait 0.5", "key e");
            Assert.True(Until(() => Text(Title) == "Benvenuti nell'Hub"));
            // Reopening the hub infobox shows only its own two images and none of the four from
            // before.
            Assert.Equal(new[] { 4, 2 }, Widths());
        }

        [Fact]
        public void HintBarShowsAndHides_TooltipHidesByItselfAfterItsTime()
        {
            EnterHub();
            // ShowHintBar fades in, so the test waits for full alpha, while HideHintBar hides the
            // bar at once.
            InteractionManager.interactionText.text = "Premi E per usare le scale";
            InteractionManager.ShowHintBar();
            Assert.True(Until(() => Alpha("HintBar") == 1, 3));
            InteractionManager.HideHintBar();
            Assert.Equal(0, Alpha("HintBar"));

            // Shown for 2: visible after half a second and gone by 2.5.
            TooltipScreenSpaceUI.instance.ShowTooltip("Microfono disattivato", 2);
            Do("wait 0.5");
            Assert.Equal("Microfono disattivato", Text("Tooltip/Background/Text"));
            Assert.Equal(1, Alpha("Tooltip"));
            Do("wait 2");
            Assert.Equal(0, Alpha("Tooltip"));
        }

        [Fact]
        public void PropFallingThroughTriggersRaisesNoErrors()
        {
            EnterHub();
            // Through an infobox, a portal and out of the map.
            Assert.DoesNotContain("error:", PropThrough("InfoboxHub", "PortalVenue_Museo", "OutOfMap"));
        }
    }
}

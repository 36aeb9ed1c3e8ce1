using System.Linq;
using System.Reflection;
using ChatGptNpc;
using Example;
using MetaversePack.Runtime;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GuideTests : AppTest
    {
        ChatBotNpcInteractions npc;

        bool Loading => ConsolePlayer.Find("GuidePanel/Loading").GetComponent<Animator>().TriggerHistory.LastOrDefault() == "StartAnim";

        static float Alpha(string path) => ConsolePlayer.Find(path).GetComponent<CanvasGroup>().alpha;

        static string[] Lines() => ConsolePlayer.Find("ChatContent").transform.Cast<Transform>()
            .Select(l => l.Find("Speaker").GetComponent<TMPro.TMP_Text>().text + " " + l.Find("Text").GetComponent<TMPro.TMP_Text>().text.Trim())
            .ToArray();

        void OpenGuide()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
            npc = Object.FindObjectOfType<ChatBotNpcInteractions>();
            Do("goto Sofia", "key e");
            Assert.True(Until(() => Lines().Length == 1 && !Loading));
        }

        void Ask(string words)
        {
            Do("click Record", "say " + words);
            Assert.True(Until(() => !Loading));
        }

        [Fact]
        public void GuideAnswersBySpeech_TourFollowsAndNarratesTheRoom()
        {
            OpenGuide();
            Assert.Equal(1, Alpha("GuidePanel"));
            Assert.True(npc.botCamera.enabled);
            Assert.Equal(0, Alpha("AllMenu"));
            Assert.True(Player.localPlayerInstance.forceMicMuteState);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());

            Ask("Dove si trova la biblioteca?");
            Assert.Equal(new[] { "Sofia: [start]", "Tu: Dove si trova la biblioteca?", "Sofia: Dove si trova la biblioteca?" }, Lines());
            var voice = npc.GetComponent<AudioSource>();
            Assert.True(Until(() => voice.isPlaying));
            Assert.Equal(28 * 0.06f, voice.clip.length, 2);

            Ask("[tour]");
            Assert.True(AIRoomsManager.Instance.tourActive);
            Assert.Equal(0, Alpha("GuidePanel"));
            Assert.True(Player.localPlayerInstance.controlsEnabled);
            Assert.False(Player.localPlayerInstance.forceMicMuteState);
            Transform agent = ConsolePlayer.Find("Agent").transform, me = Player.localPlayerInstance.transform;
            Do("goto PlayerSpawner");
            Assert.True(Until(() => Vector3.Distance(agent.position, me.position) < 2, 60));

            Do("goto Biblioteca");
            Assert.True(Until(() => Lines().Contains("Sofia: [room]") && Vector3.Distance(agent.position, me.position) < 0.1f, 60));
            var package = (PayloadPackage)typeof(ChatGptHandler).GetField("currentPackage", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(npc.GetComponent<ChatGptHandler>());
            Assert.Contains("La biblioteca raccoglie i libri", package.messages[0].content);

            Do("key e");
            Assert.Equal(1, Alpha("GuidePanel"));
            Do("key escape", "wait 0.1");
            Assert.Equal(0, Alpha("GuidePanel"));
            Assert.True(Player.localPlayerInstance.controlsEnabled);
        }

        [Fact]
        public void KeywordRepliesSwitchMode()
        {
            OpenGuide();
            var handler = npc.GetComponent<ChatGptHandler>();
            Ask("[quiz]");
            Assert.Equal("QuizContext", handler.CurrentContextInfo.name);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());

            Ask("[stop]");
            Assert.Equal("DefaultContext", handler.CurrentContextInfo.name);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());
        }

        [Fact]
        public void WithoutStream_ReplyIsSpoken_AndHttpErrorEndsLoading()
        {
            // The payload URL fails, so the local payload with the config's stream=false is used.
            Resources.Load<ChatGptConfig>("ChatBotConfig").stream = false;
            Resources.Load<ChatGptContextInfo>("DefaultContext").urlPayload = "http://127.0.0.1/files/chatgpt/missing.json";
            OpenGuide();
            Ask("Dove si trova la biblioteca?");
            Assert.Equal("Sofia: Dove si trova la biblioteca?", Lines().Last());
            Assert.True(Until(() => npc.GetComponent<AudioSource>().isPlaying));

            string error = null;
            npc.GetComponent<ChatGptHandler>().onResponseError += e => error = e;
            Ask("[error]");
            Assert.Contains("server_error", error);
            Do("click Record");
            Assert.True(ConsolePlayer.Find("StopRecord").activeInHierarchy);
        }
    }
}

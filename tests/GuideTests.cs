/*
 * Drives the guide NPC through UI commands: OpenGuide logs in, downloads content, walks to the
 * guide and opens its chat, and each test asks by recorded speech and then checks chat rows,
 * spoken audio and panel state. The request being sent is read by reflection from the handler's
 * private package, whose first message holds the system context.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ChatGptNpc;
using Example;
using MetaversePack.Runtime;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GuideTests : AppTest
    {
        /// <summary>
        /// Set by OpenGuide once the player exists, so the helpers that read it need OpenGuide to
        /// have run first.
        /// </summary>
        ChatBotNpcInteractions npc;

        /// <summary>
        /// True while the last trigger on the loading animator is StartAnim; an empty history gives
        /// null, so the guide counts as idle.
        /// </summary>
        bool Loading => ConsolePlayer.Find("GuidePanel/Loading").GetComponent<Animator>().TriggerHistory.LastOrDefault() == "StartAnim";

        PayloadPackage Package => (PayloadPackage)typeof(ChatGptHandler).GetField("currentPackage", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(npc.GetComponent<ChatGptHandler>());

        static float Alpha(string path) => ConsolePlayer.Find(path).GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// One string per chat row, in child order: the label, a space, then the trimmed text, so
        /// the label 'X:' with the text ' hi ' reads 'X: hi'.
        /// </summary>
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
            // Ready once the greeting is the only row and loading has stopped.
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
            // While the chat is open, the HUD is hidden and the microphone is forced mute.
            Assert.Equal(0, Alpha("AllMenu"));
            Assert.True(Player.localPlayerInstance.forceMicMuteState);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());

            Ask("Dove si trova la biblioteca?");
            // The question and the reply each add a row, and the reply repeats the question.
            Assert.Equal(new[] { "Sofia: [start]", "Tu: Dove si trova la biblioteca?", "Sofia: Dove si trova la biblioteca?" }, Lines());
            var voice = npc.GetComponent<AudioSource>();
            Assert.True(Until(() => voice.isPlaying));
            Assert.Equal(28 * 0.06f, voice.clip.length, 2);

            // The tour keyword hands control back: the panel fades out, movement is enabled and
            // the forced mute is lifted.
            Ask("[tour]");
            Assert.True(AIRoomsManager.Instance.tourActive);
            Assert.Equal(0, Alpha("GuidePanel"));
            Assert.True(Player.localPlayerInstance.controlsEnabled);
            Assert.False(Player.localPlayerInstance.forceMicMuteState);
            Transform agent = ConsolePlayer.Find("Agent").transform, me = Player.localPlayerInstance.transform;
            Do("goto PlayerSpawner");
            Assert.True(Until(() => Vector3.Distance(agent.position, me.position) < 2, 60));

            Do("goto Biblioteca");
            // Arriving in a room makes the guide narrate it, with the agent within 0.1 of the
            // player, and puts the room's description into the system message.
            Assert.True(Until(() => Lines().Contains("Sofia: [room]") && Vector3.Distance(agent.position, me.position) < 0.1f, 60));
            Assert.Contains("La biblioteca raccoglie i libri", Package.messages[0].content);

            Do("key e");
            Assert.Equal(1, Alpha("GuidePanel"));
            Do("key escape", "wait 0.1");
            Assert.Equal(0, Alpha("GuidePanel"));
            Assert.True(Player.localPlayerInstance.controlsEnabled);
        }

        [Fact]
        public void KeywordRepliesSwitchMode()
        {
            // The local payload, with replies cut at three words.
            Resources.Load<ChatGptContextInfo>("DefaultContext").urlPayload = null;
            // Replies are cut at three words, so the last reply keeps only the question's first
            // three words.
            Resources.Load<ChatGptConfig>("ChatBotConfig").maxTokens = 3;
            OpenGuide();
            var handler = npc.GetComponent<ChatGptHandler>();
            Ask("[quiz]");
            Assert.Equal("QuizContext", handler.CurrentContextInfo.name);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());

            Ask("[stop]");
            Assert.Equal("DefaultContext", handler.CurrentContextInfo.name);
            Assert.Equal(new[] { "Sofia: [start]" }, Lines());
            // After switching to the quiz and back, the quiz instruction appears in the system
            // message exactly once.
            Assert.Single(Regex.Matches(Package.messages[0].content, "Se l'utente chiede un quiz"));

            Ask("Dove si trova la biblioteca?");
            Assert.Equal("Sofia: Dove si trova", Lines().Last());
        }

        [Fact]
        public void WithoutStream_ReplyIsSpoken_AndHttpErrorEndsLoading()
        {
            // The payload URL fails, so the local payload with the config's stream=false is used.
            Resources.Load<ChatGptConfig>("ChatBotConfig").stream = false;
            Resources.Load<ChatGptContextInfo>("DefaultContext").urlPayload = "http://127.0.0.1/files/chatgpt/missing.json";
            Resources.Load<ChatGptContextInfo>("DefaultContext").maxPayloadMessageHistory = 4;
            OpenGuide();
            Ask("Dove si trova la biblioteca?");
            Assert.Equal("Sofia: Dove si trova la biblioteca?", Lines().Last());
            Assert.Equal(PayloadMessage.RoleType.system, Package.messages[0].roleMessage);
            var voice = npc.GetComponent<AudioSource>();
            Assert.True(Until(() => voice.isPlaying));
            Ask("Ricerca & sviluppo");
            Assert.True(Until(() => voice.isPlaying));

            string error = null;
            // Subscribed before the failing question so that its error text is caught.
            npc.GetComponent<ChatGptHandler>().onResponseError += e => error = e;
            Ask("[error]");
            Assert.Contains("server_error", error);
            // Record works again after the error, so the failure left the guide ready for input.
            Do("click Record");
            Assert.True(ConsolePlayer.Find("StopRecord").activeInHierarchy);
        }

        [Fact]
        public void ClosingTheGuide_DropsThePendingVoice_AndLeavesTheKeyOutsideItsArea()
        {
            OpenGuide();
            Do("click Record", "say Dove si trova la biblioteca?");
            // Waits on the private sendingSpeechRequest flag so that escape lands while the spoken
            // reply is still pending.
            Assert.True(Until(() => (bool)typeof(ChatBotNpc).GetField("sendingSpeechRequest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(npc)));
            Do("key escape", "wait 1");
            Assert.False(npc.GetComponent<AudioSource>().isPlaying);

            // Opened, left by walking off, then closed: the key pressed away from the guide opens
            // nothing.
            Do("key e", "goto PlayerSpawner", "key escape", "key e");
            Assert.Equal(0, Alpha("GuidePanel"));
        }
    }
}

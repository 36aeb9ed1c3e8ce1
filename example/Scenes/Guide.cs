// The host's part: the hub's ChatGPT guide NPC (ChatBotNpcInteractions and its ChatGptHandler, the
// walking agent, the bot camera), its chat panel, the speech services, the AI rooms of the tour,
// and the "Chat line" prefab of the panel.
using System.Collections.Generic;
using ChatGptNpc;
using FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static partial void HubGuide(Transform hud)
        {
            GameObject speech = Obj("SpeechServices");
            // Both speech services live on one scene object apart from the NPC.
            speech.AddComponent<GCStreamingSpeechRecognition>();
            speech.AddComponent<GCTextToSpeech>();

            // The NPC: its trigger follows the walking agent below it.
            GameObject npc = Obj("Sofia");
            npc.transform.position = new Vector3(4, 0, 6);
            var agent = Obj<NavMeshAgent>("Agent", npc.transform);
            // The agent stops 1.5 units short of its destination.
            agent.stoppingDistance = 1.5f;
            agent.gameObject.AddComponent<Animator>();
            agent.gameObject.AddComponent<NavAgentLookAt>();
            agent.gameObject.AddComponent<LocomotionSimpleAgent>();
            var camera = Obj<Camera>("BotCamera", npc.transform);
            // The bot camera sits 1.6 units up and 2 units along local z from the NPC.
            camera.transform.localPosition = new Vector3(0, 1.6f, 2);
            // The hint CanvasGroup is built with alpha 0. It shows E for keyboard, and its gamepad
            // X label starts inactive.
            var hint = Group("Hint", Obj("HintCanvas", npc.transform).AddComponent<Canvas>().transform, true, 0);
            hint.gameObject.AddComponent<Image>();
            Label("Keyboard", hint.transform, "E");
            Label("Gamepad", hint.transform, "X").gameObject.SetActive(false);
            var bubble = Label("SpeechText", npc.transform);
            var area = npc.AddComponent<BoxCollider>();
            // The trigger volume is 3 by 2 by 3 units, centred on the NPC's position.
            area.size = new Vector3(3, 2, 3);
            area.isTrigger = true;
            npc.AddComponent<AudioSource>();
            npc.AddComponent<ChatGptHandler>();
            var bot = npc.AddComponent<ChatBotNpcInteractions>();

            // The panel.
            var panel = Group("GuidePanel", hud);
            Transform content = Obj("ChatContent", panel.transform).transform;
            // Both record buttons call StartStopRecordButton, with true and false. StopRecord
            // starts inactive, and both objects are handed to the bot below as startRecText and
            // endRecText.
            var record = Button("Record", panel.transform, () => bot.StartStopRecordButton(true));
            var stop = Button("StopRecord", panel.transform, () => bot.StartStopRecordButton(false));
            stop.gameObject.SetActive(false);
            var loading = Obj<Animator>("Loading", panel.transform);
            var mic = Obj<Image>("MicIcon", panel.transform);
            Button("Close", panel.transform, bot.OpenCloseMenu);

            // The chat mode's context is loaded from Resources, while the quiz context is built in
            // code from a single system message.
            var chatContext = Resources.Load<ChatGptContextInfo>("DefaultContext");
            var quizPayload = ScriptableObject.CreateInstance<ChatGptPayload>();
            quizPayload.messages = new[] { new PayloadMessage(PayloadMessage.RoleType.system,
                "Fai a {username} un quiz sulla sede, una domanda alla volta. Quando l'utente dice [stop], rispondi solo [stop].") };
            var quizContext = ScriptableObject.CreateInstance<ChatGptContextInfo>();
            // The quiz context binds the reply "[stop]" to a UnityEvent with no listeners. The
            // same "{username}" token used in the payload text is passed to Init.
            quizContext.Init("QuizContext", new List<ChatGptResponseAction> { new ChatGptResponseAction("[stop]", new UnityEvent()) },
                new[] { "{username}" });
            quizContext.localPayload = quizPayload;

            // Fields are set by name through chained Set calls on the interactions component,
            // ending with a direct assignment of botCamera.
            bot.Set("speechRecognitionContextWords", "biblioteca,aula,sede,quiz,tour")
                .Set("totalText", bubble).Set("ttsVoiceGender", SsmlVoiceGender.FEMALE).Set("ttsLanguageCode", "it-IT")
                .Set("ttsName", "it-IT-Wavenet-A")
                .Set("canvasGroup", panel).Set("hintButtonCG", hint).Set("chatContentContainerTrans", content)
                .Set("tourModeEnabled", true).Set("quizModeEnabled", true)
                .Set("chatModeContextInfo", chatContext).Set("quizModeContextInfo", quizContext)
                .Set("chatModeActionsDirectives", "Se l'utente chiede un quiz rispondi solo [quiz]; se chiede un giro della sede rispondi solo [tour].")
                .Set("tourModeActionsDirectives", "Accompagni l'utente nella sede. Se vuole finire il giro rispondi solo [tour-stop].")
                .Set("startRecText", record.gameObject).Set("endRecText", stop.gameObject)
                .Set("loadingButtonAnimator", loading).Set("micImage", mic)
                .botCamera = camera;

            // The AI rooms: tagged trigger areas, each with the infobox data the guide narrates.
            var room = Obj<BoxCollider>("Biblioteca");
            room.transform.position = new Vector3(0, 0, 25);
            room.gameObject.tag = "AIRoom";
            // A centre at y 1.5 with height 3 makes the 8 by 3 by 8 box span from the room's
            // ground level up to 3 units.
            room.center = new Vector3(0, 1.5f, 0);
            room.size = new Vector3(8, 3, 8);
            room.isTrigger = true;
            var data = ScriptableObject.CreateInstance<InfoboxData>()
                .Set("description", "La biblioteca raccoglie i libri e le riviste dei corsi; ha trenta posti di studio.");
            data.title = "Biblioteca";
            // The manager shares the NPC's chat context and gets one room that pairs the tagged
            // trigger box with its infobox data.
            Obj<AIRoomsManager>("AIRoomsManager").Set("sedeContextInfo", chatContext)
                .Set("aiRooms", new[] { new AIRoom { roomArea = room, roomData = data } });
        }

        /// <summary>The guide panel's "Chat line" prefab (ChatGptUILine).</summary>
        static GameObject ChatLinePrefab()
        {
            // The speaker and text labels are created before the root gets its RectTransform and
            // layout group. The line component is then given that layout group and both labels.
            GameObject root = Engine.NewPrefab("Chat line");
            var speaker = Label("Speaker", root.transform);
            var text = Label("Text", root.transform);
            root.AddComponent<RectTransform>();
            root.AddComponent<ChatGptUILine>().Set("fatherLayoutGroup", root.AddComponent<HorizontalLayoutGroup>())
                .Set("textSpeaker", speaker).Set("textContent", text);
            return root;
        }
    }
}

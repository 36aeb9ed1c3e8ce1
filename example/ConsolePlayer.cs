// The console player: a stand-in for Unity's window and input. It reads one command a line, runs
// frames between commands, and prints what a user would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition;
using MetaversePack.Runtime;
using Photon.Chat;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// Plays console commands against the running app (see the README for the list).
    /// </summary>
    public class ConsolePlayer
    {
        /// <summary>Game seconds run after each command.</summary>
        public const float StepSeconds = 0.1f;

        /// <summary>
        /// Every listing, refusal and unknown-command message goes to this writer, and to no other
        /// output.
        /// </summary>
        readonly TextWriter output;
        /// <summary>
        /// Passed to each Engine.RunFor call, both for the wait command and for the step that
        /// follows every command.
        /// </summary>
        readonly bool realTime;

        /// <summary>Prints to the given writer; with realTime, frames keep pace with the wall clock as in Unity's window.</summary>
        public ConsolePlayer(TextWriter output, bool realTime = false)
        {
            this.output = output;
            this.realTime = realTime;
        }

        /// <summary>Runs commands until `quit`, the end of input, or Application.Quit.</summary>
        public void Run(TextReader input)
        {
            string line;
            // QuitRequested is checked before each read, so no line is consumed once the app has
            // quit. A null from ReadLine ends the loop at the end of input.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                // quit is handled here rather than in Execute, so it stops the loop without
                // running any trailing frames.
                if (line.Trim() == "quit")
                    break;
                Execute(line);
            }
        }

        /// <summary>Runs one command, then frames for StepSeconds.</summary>
        public void Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines that start with # return before any frames run.
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            // Only the first space splits: "type Email a b" gives the command "type" and the rest
            // "Email a b", so arguments keep their inner spaces.
            string[] words = line.Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            // Any exception from a handler, including a failed number parse, prints as a refusal
            // and the frames still run. Only an unknown command returns early and runs no frames.
            try
            {
                switch (words[0])
                {
                    case "type": Type(rest); break;
                    case "submit": Submit(rest); break;
                    case "click": Click(rest); break;
                    case "select": Select(rest); break;
                    case "slide": Slide(rest); break;
                    case "key": Key(rest); break;
                    // The seconds are parsed with the invariant culture, so "0.5" works in every
                    // locale. The usual StepSeconds of frames still follows.
                    case "wait": Engine.RunFor(float.Parse(rest, CultureInfo.InvariantCulture), realTime); break;
                    case "goto": Goto(rest); break;
                    case "say": Say(rest); break;
                    case "particles": Particles(rest); break;
                    case "drag": Drag(rest); break;
                    case "remote": Remote(rest); break;
                    case "show": Show(rest); break;
                    default: output.WriteLine($"unknown command: {words[0]}"); return;
                }
            }
            catch (Exception e)
            {
                output.WriteLine($"refused: {e.Message}");
            }
            // Every known command, refused or not, is followed by StepSeconds of frames so its
            // effects settle before the next line.
            Engine.RunFor(StepSeconds, realTime);
        }

        /// <summary>
        /// Splits off the first word: "Email a b" gives ("Email", "a b"), and a single word gives
        /// (word, "").
        /// </summary>
        static (string, string) Split(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            return (parts[0], parts.Length > 1 ? parts[1] : "");
        }

        void Type(string rest)
        {
            var (name, text) = Split(rest);
            // Only the text is set; no submit or end-edit event fires, which is what the submit
            // command adds.
            Need<TMP_InputField>(name).text = text;
        }

        void Submit(string rest)
        {
            // The field is looked up first, so a missing one throws before enter is pressed. Then
            // onSubmit and onEndEdit fire in that order with the field's current text.
            var field = Need<TMP_InputField>(rest);
            InputHost.Press("enter");
            field.onSubmit.Invoke(field.text);
            field.onEndEdit.Invoke(field.text);
        }

        void Click(string rest)
        {
            // Find prefers an active match, so an inactive object is used only when no active one
            // has the name, and the check below then refuses it.
            GameObject go = Find(rest) ?? throw new ArgumentException($"no object {rest}");
            var button = go.GetComponent<Button>() ?? throw new ArgumentException($"{rest} is not a button");
            // An inactive or non-interactable button prints a refusal instead of throwing, and its
            // click listeners never run.
            if (!go.activeInHierarchy || !button.IsInteractable())
            {
                output.WriteLine($"refused: {rest} is {(go.activeInHierarchy ? "not interactable" : "not active")}");
                return;
            }
            // The button is selected before onClick fires. The ?. skips the selection when there
            // is no current EventSystem.
            EventSystem.current?.SetSelectedGameObject(go);
            button.onClick.Invoke();
        }

        void Select(string rest)
        {
            var (name, index) = Split(rest);
            // The index is an option number parsed with the current culture and assigned through
            // the dropdown's value setter.
            Need<TMP_Dropdown>(name).value = int.Parse(index);
        }

        void Slide(string rest)
        {
            var (name, value) = Split(rest);
            // For example "slide Volume 0.5" sets 0.5 through the slider's value setter, parsed
            // with the invariant culture.
            Need<Slider>(name).value = float.Parse(value, CultureInfo.InvariantCulture);
        }

        static void Key(string rest)
        {
            // With no value the control is pressed. An "x,y" value sets a 2D value, and anything
            // else sets one float; "key leftStick 0,1" sets (0, 1).
            var (control, value) = Split(rest);
            if (value == "")
                InputHost.Press(control);
            else if (value.Contains(','))
            {
                // Only the first two comma parts are read; any further parts are ignored.
                string[] xy = value.Split(',');
                InputHost.Set(control, new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
            }
            else
                InputHost.Set(control, float.Parse(value, CultureInfo.InvariantCulture));
        }

        void Goto(string rest)
        {
            // The target is resolved before the player, so a missing target is reported first; the
            // local player then takes the target's world position.
            GameObject target = Find(rest) ?? throw new ArgumentException($"no object {rest}");
            // Only a Player whose photonView IsMine is moved; with none, the command is refused.
            Player player = UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.photonView.IsMine)
                ?? throw new ArgumentException("no local player");
            player.transform.position = target.transform.position;
        }

        void Say(string text)
        {
            // A false result prints a refusal without throwing, so the frames still run.
            if (!GCStreamingSpeechRecognition.Say(text))
                output.WriteLine("refused: speech recognition is not listening");
        }

        // A pointer drag on the object through its event handlers: down, a move of dx (Pointer.current.delta), up.
        void Drag(string rest)
        {
            var (name, dx) = Split(rest);
            GameObject go = Find(name) ?? throw new ArgumentException($"no object {name}");
            if (!go.activeInHierarchy)
                throw new ArgumentException($"{name} is not active");
            // One event data object is shared by down, move and up, so the handlers all see the
            // same instance.
            var data = new PointerEventData();
            // Only handlers on this object run, not those on its parents or children.
            foreach (var handler in go.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(data);
            // The delta is set before the move handlers run, with y always 0.
            InputHost.Set("mouse/delta", new Vector2(float.Parse(dx, CultureInfo.InvariantCulture), 0));
            foreach (var handler in go.GetComponents<IPointerMoveHandler>())
                handler.OnPointerMove(data);
            foreach (var handler in go.GetComponents<IPointerUpHandler>())
                handler.OnPointerUp(data);
        }

        // The engine's particle collision: the particles of a system hit an object.
        void Particles(string rest)
        {
            var (system, target) = Split(rest);
            // The system is resolved before the target, so a missing system is reported first.
            Need<ParticleSystem>(system).Collide(Find(target) ?? throw new ArgumentException($"no object {target}"));
        }

        void Remote(string rest)
        {
            // The second word is the remote nick. For example "remote chat ann hi all" gives verb
            // chat, nick ann and text "hi all".
            var (verb, args) = Split(rest);
            var (nick, more) = Split(args);
            switch (verb)
            {
                case "join":
                    // The newcomer spawns at the PlayerSpawner, or at the origin when there is
                    // none, and is announced on the chat channel named after the active scene.
                    PhotonHost.Spawn(nick, Scenes.PlayerPrefabName, SpawnPoint());
                    ChatHost.Publish(nick, SceneManager.GetActiveScene().name, $"{nick} joined the server");
                    break;
                case "leave":
                    ChatHost.Unsubscribe(nick, SceneManager.GetActiveScene().name);
                    Engine.Tick(); // their chat leave arrives before their room leave
                    PhotonHost.Leave(nick);
                    break;
                case "rpc":
                    var (method, values) = Split(more);
                    // No values gives an empty array; otherwise each space-separated value goes
                    // through Parse, so "true 3" passes a bool and an int.
                    object[] parsed = values.Length == 0 ? new object[0] : values.Split(' ').Select(Parse).ToArray();
                    // A nick written as nick@object targets the PhotonView on that object; a plain
                    // nick goes through Rpc.
                    string[] on = nick.Split('@');
                    if (on.Length > 1)
                        PhotonHost.RpcOn(on[0], Need<PhotonView>(on[1]), method, parsed);
                    else
                        PhotonHost.Rpc(nick, method, parsed);
                    break;
                case "prop":
                    var (key, value) = Split(more);
                    // The property is sent as a one-entry Hashtable whose value goes through
                    // Parse.
                    PhotonHost.SetProps(nick, new Hashtable { { key, Parse(value) } });
                    break;
                case "chat":
                    ChatHost.Publish(nick, SceneManager.GetActiveScene().name, $"{nick}: {more}");
                    break;
                default:
                    throw new ArgumentException($"unknown remote command {verb}");
            }
        }

        static Vector3 SpawnPoint()
        {
            var spawner = UnityEngine.Object.FindObjectOfType<PlayerSpawner>();
            // A Unity object that is missing tests false here, which gives Vector3.zero.
            return spawner ? spawner.transform.position : Vector3.zero;
        }

        static object Parse(string value)
        {
            // Checks run in order: any ';' gives a string[] ("a;b" gives ["a","b"]), exactly three
            // commas give a Quaternion, then bool, int and invariant float. Anything else stays a
            // string, so "1,5" stays text.
            if (value.Contains(';')) return value.Split(';'); // a string[]
            if (value.Count(c => c == ',') == 3) // x,y,z,w: a rotation
            {
                float[] q = value.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                return new Quaternion(q[0], q[1], q[2], q[3]);
            }
            if (bool.TryParse(value, out bool b)) return b;
            // int is tried before float, so "3" becomes an int and "3.0" becomes a float.
            if (int.TryParse(value, out int i)) return i;
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            return value;
        }

        void Show(string rest)
        {
            // With an argument, only that object's subtree is printed; without one, the scene,
            // network state and visible texts are printed.
            if (rest != "")
            {
                GameObject go = Find(rest) ?? throw new ArgumentException($"no object {rest}");
                ShowTree(go.transform, "");
                return;
            }
            output.WriteLine($"scene: {SceneManager.GetActiveScene().name}");
            // The room shows as "-" outside a room.
            output.WriteLine($"photon: {PhotonNetwork.NetworkClientState} room={(PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "-")} nick={PhotonNetwork.NickName}");
            if (PhotonNetwork.CurrentRoom != null)
            {
                output.WriteLine($"room props: {Props(PhotonNetwork.CurrentRoom.CustomProperties)}");
                // The local player is listed first, then the others.
                output.WriteLine($"players: {string.Join(", ", new[] { PhotonNetwork.LocalPlayer }.Concat(PhotonNetwork.PlayerListOthers).Select(p => p.NickName))}");
            }
            if (PhotonNetwork.LocalPlayer != null)
                output.WriteLine($"my props: {Props(PhotonNetwork.LocalPlayer.CustomProperties)}");
            // Under a transparent CanvasGroup nothing can be seen.
            foreach (var go in All().Where(g => g.activeInHierarchy && g.GetComponentsInParent<CanvasGroup>().All(c => c.alpha > 0)))
            {
                // An input field's text takes priority over a text component's; objects with no
                // text or empty text are skipped.
                string text = go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>()?.text;
                if (!string.IsNullOrEmpty(text))
                    output.WriteLine($"{PathOf(go.transform)}: {text}");
            }
        }

        static string Props(Hashtable props)
        {
            return string.Join(", ", props.Select(p => $"{p.Key}={Value(p.Value)}"));
        }

        static string Value(object value)
        {
            // Arrays print as [a;b], null prints as "null", and anything else prints by ToString.
            return value is Array array ? "[" + string.Join(";", array.Cast<object>()) + "]" : value?.ToString() ?? "null";
        }

        void ShowTree(Transform t, string indent)
        {
            var go = t.gameObject;
            // Transform is left out of the list; stopped particle systems and playing video
            // players are marked as such.
            var parts = go.GetComponents<Component>().Where(c => !(c is Transform))
                .Select(c => c is ParticleSystem ps && !ps.isPlaying ? "ParticleSystem(stopped)" : c is VideoPlayer v && v.isPlaying ? "VideoPlayer(playing)" : c.GetType().Name);
            string text = go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>()?.text;
            string sprite = go.GetComponent<Image>()?.sprite?.name;
            string texture = go.GetComponent<MeshRenderer>()?.material?.mainTexture?.name;
            output.WriteLine($"{indent}{go.name} [{(go.activeSelf ? "on" : "off")}] {string.Join(" ", parts)}"
                + (text != null ? $" \"{text}\"" : "") + (sprite != null ? $" sprite={sprite}" : "") + (texture != null ? $" texture={texture}" : "") + $" at {t.position}"
                + (Quaternion.Angle(t.rotation, Quaternion.identity) > 0.01f ? $" rotation {t.rotation}" : ""));
            foreach (Transform child in t)
                ShowTree(child, indent + "  ");
        }

        /// <summary>Every GameObject in the loaded scenes, depth first.</summary>
        public static IEnumerable<GameObject> All()
        {
            // Roots are pushed reversed and children last to first, so pops come out in forward
            // order: root A before B, and A's first child right after A.
            var stack = new Stack<Transform>(Engine.AllRoots().Select(g => g.transform).Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                // Destroyed transforms test false and are skipped together with their children.
                if (!t)
                    continue;
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--)
                    stack.Push(t.GetChild(i));
            }
        }

        /// <summary>An object by name or by the end of its path ("Canvas/Access/Continue"), active ones first.</summary>
        public static GameObject Find(string spec)
        {
            // Both sides get a leading slash, so only whole names match: "Access/Continue" matches
            // "Canvas/Access/Continue" but not "Canvas/MyAccess/Continue".
            var matches = All().Where(g => spec.Contains('/') ? ("/" + PathOf(g.transform)).EndsWith("/" + spec) : g.name == spec).ToList();
            // Matches keep depth-first order; the first active one wins, otherwise the first
            // inactive one, otherwise null.
            return matches.FirstOrDefault(g => g.activeInHierarchy) ?? matches.FirstOrDefault();
        }

        static T Need<T>(string spec) where T : Component
        {
            GameObject go = Find(spec) ?? throw new ArgumentException($"no object {spec}");
            // Throwing instead of returning null lets Execute turn a missing object or component
            // into a refusal.
            return go.GetComponent<T>() ?? throw new ArgumentException($"{spec} has no {typeof(T).Name}");
        }

        /// <summary>Names from the root down, joined by '/'.</summary>
        public static string PathOf(Transform t)
        {
            // Recurses up to the root: Continue under Access under Canvas gives
            // "Canvas/Access/Continue".
            return t.parent ? PathOf(t.parent) + "/" + t.name : t.name;
        }
    }
}

/*
 * Runs the tutor's streaming panel: starting and stopping the recorder process, desktop-audio
 * sharing, monitor choice, the in-room screen mesh, fullscreen view and the scenario picker. Awake
 * publishes a static instance, so other components can read StreamAudio and recording. Start loads
 * the scenario list once, using the server with a fallback to local assets, builds the cards, and
 * then brings local state in line with the room properties for audio, active stream and screen
 * visibility. Each toggle writes its result back to room or network state, and audio sharing is
 * kept in step with the all-room student mute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MetaversePack.Runtime;
using Newtonsoft.Json;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScreenRecordControls : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other components see.
    /// </summary>
    public static ScreenRecordControls instance;
    public Animator animator;
    /// <summary>
    /// Found once in Awake. recording, the monitor list and every stream call depend on it.
    /// </summary>
    private FfmpegProcessRecorder recorderProcess;
    /// <summary>
    /// Changed only through SwitchStreamAudio, which also updates the panels and the room flag.
    /// </summary>
    public bool StreamAudio { get; private set; }

    [Header("Recording Panel")] 
    [SerializeField] private GameObject startRecPanel;
    [SerializeField] private GameObject stopRecPanel, startRecAudioPanel, stopRecAudioPanel;
    
    #region Scene monitor

    [Header("Scene Monitor Switch")]
    [SerializeField] private Image sceneMonitorImage;
    [SerializeField] private Sprite sceneMonitorOnIcon, sceneMonitorOffIcon;
    [SerializeField] private TMP_Text sceneMonitorText;

    private SrsPlayerServerInherit srsPlayerServer;
    /// <summary>
    /// Usable only after Start has assigned srsPlayerServer.
    /// </summary>
    private GameObject sceneMonitorGameobject => srsPlayerServer.defaultScreenMeshRenderer.gameObject;
    
    /// <summary>
    /// On means the mesh is on any layer other than IgnoreRender. SwitchSceneMonitorActive only
    /// ever sets IgnoreRender or Default.
    /// </summary>
    public bool sceneMonitorIsOn => sceneMonitorGameobject && sceneMonitorGameobject.layer != LayerMask.NameToLayer("IgnoreRender");
    
    #endregion

    #region Menu options

    [Header("Monitor Panel")]
    [SerializeField] private TMP_Dropdown monitorDropdown;
    
    [Header("Fullscreen Options")]
    [SerializeField] private CanvasGroup fullScreenCG;
    [SerializeField] private Image fullScreenButtonImage;
    [SerializeField] private Sprite goToFullScreenIcon, reduceFullScreenIcon;

    [Header("Skin options")]
    [SerializeField] private CanvasGroup scenarioMenuCG;
    [SerializeField] private Transform scenarioContentTransform;
    [SerializeField] private GameObject scenarioCardPrefab;

    [SerializeField] private CanvasGroup screenRecOptionCG;

    #endregion

    private CanvasGroup menuCG;
    /// <summary>
    /// Holds the running fade so the next toggle can stop it.
    /// </summary>
    private IEnumerator skinMenuFade;
    private MenuTutorSelection menuTutorSelection;

    /// <summary>
    /// True only while a recorder exists and reports that its stream has started.
    /// </summary>
    public bool recording => recorderProcess && recorderProcess.streamStarted;

    #region Monobehaviour

    private void Awake()
    {
        instance = this;
        recorderProcess = FindObjectOfType<FfmpegProcessRecorder>();
        menuCG = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// async void: Unity does not wait for it, so other calls can reach this panel before the
    /// awaited list arrives.
    /// </summary>
    private async void Start()
    {
        srsPlayerServer = FindObjectOfType<SrsPlayerServerInherit>();
        
        //Caricamento della lista delle sedi
        if (ConnectionStabilizer_ZallaTra.MetaclassScenarioList == null
            || ConnectionStabilizer_ZallaTra.MetaclassScenarioList.Count == 0)
        {
            // The list lives in a static field, so it is fetched only when it is still null or
            // empty. Later panels reuse it.
            ConnectionStabilizer_ZallaTra.MetaclassScenarioList = await GetMetaclassScenarioFromServer();
        }

        // Clears any existing cards. Destroy takes effect at the end of the frame, so removing
        // children while iterating them does not disturb the loop.
        foreach (Transform child in scenarioContentTransform)
        {
            try
            {
                Destroy(child.gameObject);
            }
            catch
            {
                // ignored
            }
        }

        foreach (var metaclassScenario in ConnectionStabilizer_ZallaTra.MetaclassScenarioList)
        {
            Instantiate(scenarioCardPrefab, scenarioContentTransform).GetComponent<MetaclassScenarioCard>()
                .Init(metaclassScenario);
        }

        // The coroutine waits until the recorder has detected monitors.
        StartCoroutine(PopulateDropdownMonitorList());
        // Applies the room's audio flag. SwitchStreamAudio also writes it back and restarts a
        // running stream.
        SwitchStreamAudio(NetworkCommunication_ZallaTra.GetRoomMetaclassStreamingAudioActive());

        // The coach joining their own room that is already streaming restarts the stream locally.
        if (NetworkCommunication_ZallaTra.GetRoomMetaclassStreamingActive() && !recording
            && ConnectionStabilizer_ZallaTra.GetOwnRoomsList().Contains(PhotonNetwork.CurrentRoom.Name))
        {
            SwitchRec(true);
        }

        menuTutorSelection = FindObjectOfType<MenuTutorSelection>();


        //Logica per aprire su schermo l'aula se è attiva
        if (NetworkCommunication_ZallaTra.GetRoomMetaclassMonitorActive() != sceneMonitorIsOn) SwitchSceneMonitorActive();
    }

    private void OnEnable()
    {
        // One handler serves both enter and exit, because the animator trigger toggles the window.
        InGameMenu.OnMenuEnter += OpenCloseRecWindow;
        InGameMenu.OnMenuExit += OpenCloseRecWindow;

        InGameMenu.OnSwitchHUD += OnSwitchHUD;

        // Input actions can be bound only once the local player exists, so binding waits for its
        // load event.
        Player_ZallaTra.OnMainPlayerLoaded += SubscribePlayerInputActions;
    }

    private void OnDisable()
    {
        InGameMenu.OnMenuEnter -= OpenCloseRecWindow;
        InGameMenu.OnMenuExit -= OpenCloseRecWindow;

        InGameMenu.OnSwitchHUD -= OnSwitchHUD;

        // Unbinds from the current local player before dropping the load event; a missing player
        // is tolerated.
        UnsubscribePlayerInputActions(Player_ZallaTra.localPlayerInstance);
        Player_ZallaTra.OnMainPlayerLoaded -= SubscribePlayerInputActions;
    }

    #endregion

    #region Player And Menu Action

    private void OpenCloseRecWindow()
    {
        // While fullscreen or the scenario picker blocks the menu, a menu event only closes the
        // picker if it is open.
        if (InGameMenu.dontOpenMenu)
        {
            if (scenarioMenuCG.interactable) OpenCloseClassroomSkinsMenu();

            return;
        }

        animator.SetTrigger("OpenCloseWindow");
        // Reads isMenuOpen after the menu has changed, so the options take clicks only while the
        // menu is open.
        screenRecOptionCG.blocksRaycasts = InGameMenu.isMenuOpen;
    }

    private IEnumerator PopulateDropdownMonitorList()
    {
        // Polls every frame until the recorder reports at least one monitor.
        while (recorderProcess.MonitorCount == 0)
        {
            yield return null;
        }

        monitorDropdown.ClearOptions();
        for (int i = 0; i < recorderProcess.MonitorCount; i++)
        {
            // Labels are 1-based while indices are 0-based: MonitorCount 2 gives "Monitor 1" at
            // index 0 and "Monitor 2" at index 1.
            monitorDropdown.AddOptions(new List<string> { $"Monitor {i + 1}" });
        }

        var currentMonitor = NetworkCommunication_ZallaTra.GetLocalClientMetaclassStreamingMonitor();
        // -1 means no stored choice, so the dropdown keeps its first entry.
        if(currentMonitor != -1)
        {
            monitorDropdown.value = currentMonitor;
        }
    }

    private void SubscribePlayerInputActions(Player_ZallaTra player)
    {
        // Only the client that owns the tutor view reacts to recorder failures.
        if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
        {
            recorderProcess.OnErrorExitProcess += RecordProcessError;
        }

        // UIInteraction1 toggles fullscreen, while CloseChatOpenMenu can only leave it.
        player.inputActions.Player.UIInteraction1.performed += SwitchFullscreenAction;
        player.inputActions.Player.CloseChatOpenMenu.performed += CloseFullscreenAction;
    }

    private void UnsubscribePlayerInputActions(Player_ZallaTra player)
    {
        if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
        {
            recorderProcess.OnErrorExitProcess -= RecordProcessError;
        }

        // There may be no player at teardown. The recorder handler above is still removed.
        if (!player) return;
        
        player.inputActions.Player.UIInteraction1.performed -= SwitchFullscreenAction;
        player.inputActions.Player.CloseChatOpenMenu.performed -= CloseFullscreenAction;
    }

    #endregion

    #region Event callers

    private void SwitchFullscreenAction(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        SwitchFullscreen();
    }

    private void CloseFullscreenAction(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Acts only in fullscreen, where alpha is exactly 1, so the menu key never enters
        // fullscreen.
        if (fullScreenCG.alpha != 1) return;

        SwitchFullscreen();
    }

    private void OnSwitchHUD(bool enable)
    {
        // Hides the whole panel and stops it taking input.
        menuCG.alpha = enable ? 1 : 0;
        menuCG.blocksRaycasts = enable;
        menuCG.interactable = enable;
    }

    #endregion

    #region Extracted Functions

    /// <summary>
    /// Posts {"prefix": appPrefix} as JSON. Put supplies the raw body, and the method is then
    /// changed to POST.
    /// </summary>
    private async Task<List<MetaclassScenarioInfo>> GetMetaclassScenarioFromServer()
    {
        var gatherInfoDictionary = new Dictionary<string, object>
        {
            { "prefix", ConnectionStabilizer.appPrefix }
        };

        var postParmeter = JsonConvert.SerializeObject(gatherInfoDictionary);
        
        using UnityWebRequest request =
            UnityWebRequest.Put("http://www.metaclass-api.example/connectionInfo.php/GetSedi", postParmeter);
        request.method = "POST";
        request.SetRequestHeader("Authorization", "Bearer YOUR_API_KEY");

        var asyncRes = request.SendWebRequest();

        // Polls each frame. On Unity's main thread, Task.Yield resumes there.
        while (!asyncRes.isDone)
        {
            await Task.Yield();
        }

        // Loaded before the result is checked, so every fallback and the default thumbnail come
        // from the same filtered list.
        var localMetaclassScenarioList = Resources.LoadAll<MetaclassScenarioInfo>("Metaclass Scenarios")
            .Where(scenarioInfo => !scenarioInfo.excludeFromList).ToList();
        //Thumb di default (che abbiamo chiamato "MetaClass_Default") presa dalla lista di sedi attive
        var defaultThumb =
            localMetaclassScenarioList.FirstOrDefault(sede => sede.scenarioName == "MetaClass_Default")
                ?.scenarioPreview;
        // Any failed request (no connection, an HTTP error page) returns the local list.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("POST Gather info sedi failed: " + request.error);
            return localMetaclassScenarioList.ToList();
        }

        var serverGatherResult =
            JsonConvert.DeserializeObject<Dictionary<string, object>>(request.downloadHandler.text) ?? new Dictionary<string, object>();
        // Success needs a ResultCode that parses to 0, for example 0 or "0". Any other code, or
        // one that is missing, falls through to the error message.
        if (serverGatherResult.TryGetValue("ResultCode", out var resultCode) &&
            int.TryParse(resultCode.ToString(), out var resultCodeValue) && resultCodeValue == 0)
        {
            if (serverGatherResult.TryGetValue("Data", out var data))
            {
                var dataArray =
                    JsonConvert.DeserializeObject<Dictionary<string, string>[]>(data.ToString());

                var metaclassScenarioList = new List<MetaclassScenarioInfo>();
                // Keeps only entries whose sceneType is "metaclass". In a kept entry, a missing
                // bundleName, nomeSede or thumbnail key throws KeyNotFoundException.
                foreach (var d in dataArray.Where(dictionary =>
                             dictionary.TryGetValue("sceneType", out var sceneType) && sceneType == "metaclass"))
                {
                    //Dati scena
                    var newScenario = ScriptableObject.CreateInstance<MetaclassScenarioInfo>();
                    newScenario.scenarioScene = new();
                    // Built so that MetaclassScenarioCard can recover the bundle name: "Aula2"
                    // gives "Assets/Scenes/Aula2.unity", which gives back "Aula2".
                    newScenario.scenarioScene.ScenePath = "Assets/Scenes/" + d["bundleName"] + ".unity";

                    //Dati UI
                    newScenario.scenarioName = d["nomeSede"];
                    // Thumbnails download one after another. A bad URL or a failed download falls
                    // back to the default thumbnail.
                    newScenario.scenarioPreview = await GetTextureFromURL(d["thumbnail"]) ?? defaultThumb;

                    metaclassScenarioList.Add(newScenario);
                }

                // A success with no matching entries is treated like a failure.
                if (metaclassScenarioList.Count > 0)
                {
                    return metaclassScenarioList;
                }
                return localMetaclassScenarioList.ToList();
            }
        }

        //Mostro le informazioni del fallimento della gather info se disponibili
        if (serverGatherResult.TryGetValue("Message", out var errorMessage))
        {
            Debug.LogError(errorMessage);
        }

        // Fallback to local scenarios if server request fails
        return localMetaclassScenarioList.ToList();
    }

    /// <summary>
    /// async void. A start while already recording does nothing, false stops, and the default case
    /// starts a stream.
    /// </summary>
    public async void SwitchRec(bool enable)
    {
        switch (enable)
        {
            case true when recording:
                return;
            case false:
                recorderProcess.EndStream();
                startRecPanel.SetActive(true);
                stopRecPanel.SetActive(false);

                // Only the owner of the tutor view tells the room that the stream has ended.
                if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
                {
                    NetworkCommunication_ZallaTra.SetMetaclassEndStream(MetaClassManager.tutorPlayer.photonView);
                }
                
                // Stopping an audio stream while the room is muted toggles the mute back,
                // releasing the students.
                if (StreamAudio && NetworkCommunication.GetAllRoomMute())
                    menuTutorSelection.MuteUnmuteAllStudents();

                break;
            default:
            {
                if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
                {
                    // Announced before the recorder starts. If the start fails, the update at the
                    // end publishes recording as false.
                    NetworkCommunication_ZallaTra.SetMetaclassStartStream(MetaClassManager.tutorPlayer.photonView);
                }
                
                // The dropdown index is passed as the monitor id.
                var started = await recorderProcess.StartStreamAsync(StreamAudio, monitorDropdown.value);
                // On failure the panels stay unchanged and the room update below publishes it.
                if (!started) break;

                startRecPanel.SetActive(false);
                stopRecPanel.SetActive(true);

                //Apertura visualizzazione monitor all'avvio della registrazione
                if (sceneMonitorIsOn == false)
                    SwitchSceneMonitorActive();

                // Mutes every student when an audio stream starts and the room is not already
                // muted.
                if(StreamAudio && !NetworkCommunication.GetAllRoomMute())
                    menuTutorSelection.MuteUnmuteAllStudents();
                break;
            }
        }

        // Publishes the real state after both branches. Only the early return skips it.
        NetworkCommunication_ZallaTra.SetRoomMetaclassStreamingActive(recording);
    }

    public void SwitchStreamAudio(bool streamAudio)
    {
        StreamAudio = streamAudio;
        startRecAudioPanel.SetActive(!streamAudio);
        stopRecAudioPanel.SetActive(streamAudio);

        if (recording)
        {
            // Keeps the mute equal to the audio choice. For example, audio true with the room
            // unmuted differs, so it toggles to muted.
            if(streamAudio != NetworkCommunication.GetAllRoomMute())
                menuTutorSelection.MuteUnmuteAllStudents();
            
            // A running stream is restarted to apply the new audio setting. The start is not
            // awaited, so the panels and room flag do not reflect whether it succeeded.
            recorderProcess.EndStream();
            _ = recorderProcess.StartStreamAsync(streamAudio, monitorDropdown.value);
        }
        
        // Written every time, including from Start with the room's own value.
        NetworkCommunication_ZallaTra.SetRoomMetaclassStreamingAudioActive(streamAudio);
    }

    public void SwitchFullscreen()
    {
        // Closes the menu, info box and tutorial first, so none of them stays above the fullscreen
        // view.
        if (InGameMenu.isMenuOpen)
            InGameMenu.instance.MenuCloseAction();

        if (InGameMenu.isInfoboxPanelOpen)
            InGameMenu.instance.InfoboxPanelClose();

        if (InGameMenu.isTutorialPanelOpen)
            InGameMenu.instance.TutorialPanelClose();

        // Alpha 1 marks fullscreen. Leaving it restores the main canvas, menu access and player
        // controls, and entering it takes them away.
        if (fullScreenCG.alpha == 1)
        {
            fullScreenCG.alpha = 0;
            fullScreenButtonImage.sprite = goToFullScreenIcon;

            InGameMenu.instance.SetMainCanvasGroup(1, true);
            InGameMenu.dontOpenMenu = false;

            //Riattivo controllo player
            Player.localPlayerInstance?.ToggleControls(true);
        }
        else
        {
            fullScreenCG.alpha = 1;
            fullScreenButtonImage.sprite = reduceFullScreenIcon;

            InGameMenu.instance.SetMainCanvasGroup(0, false);
            InGameMenu.dontOpenMenu = true;

            //Disattivo controllo player
            Player.localPlayerInstance?.ToggleControls(false);
        }
    }

    /// <summary>
    /// Switcha lo stato dello schermo in aula. (Attiva se disabilitato, disattiva se abilitato)
    /// </summary>
    public void SwitchSceneMonitorActive()
    {
        // Aula schermo visibile
        if (sceneMonitorIsOn)
        {
            // Hidden by moving it to the IgnoreRender layer rather than deactivating it;
            // sceneMonitorIsOn reads the layer.
            sceneMonitorGameobject.layer = LayerMask.NameToLayer("IgnoreRender");

            sceneMonitorImage.sprite = sceneMonitorOffIcon;
            sceneMonitorText.text = "Schermo in aula disattivo";

            // Only the owner of the tutor view broadcasts the change, so on other clients the
            // switch is local.
            if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
            {
                NetworkCommunication_ZallaTra.SendMetaclassSceneMonitorActive(false, MetaClassManager.tutorPlayer.photonView);
            }
        }
        // Aula schermo NON visibile
        else
        {
            sceneMonitorGameobject.layer = LayerMask.NameToLayer("Default");

            sceneMonitorImage.sprite = sceneMonitorOnIcon;
            sceneMonitorText.text = "Schermo in aula attivo";

            if (MetaClassManager.tutorPlayer && MetaClassManager.tutorPlayer.photonView.IsMine)
            {
                NetworkCommunication_ZallaTra.SendMetaclassSceneMonitorActive(true, MetaClassManager.tutorPlayer.photonView);
            }
        }
    }
    
    public void OpenCloseClassroomSkinsMenu()
    {
        // A fade still running is stopped, so it cannot pull against the new one.
        if (skinMenuFade != null) StopCoroutine(skinMenuFade);
        // interactable serves as the picker's open flag.
        if (scenarioMenuCG.interactable)
        {
            scenarioMenuCG.interactable = false;
            scenarioMenuCG.blocksRaycasts = false;
            // The menu is unblocked only when this fade-out reaches zero.
            StartCoroutine(skinMenuFade = FadeSkinMenuCanvasGroup(0));

            Player.localPlayerInstance.ToggleControls(true);
        }
        else
        {
            // Opening closes the in-game menu, then blocks it from reopening until the picker has
            // faded out.
            InGameMenu.instance.MenuCloseAction();
            scenarioMenuCG.interactable = true;
            scenarioMenuCG.blocksRaycasts = true;
            StartCoroutine(skinMenuFade = FadeSkinMenuCanvasGroup(1));

            Player.localPlayerInstance.ToggleControls(false);
            InGameMenu.dontOpenMenu = true;
        }
    }

    public void OnMonitorChange(int value)
    {
        // Applies the choice to the recorder and stores it per client, where
        // PopulateDropdownMonitorList reads it back.
        recorderProcess.SetMonitorActiveId(value);
        NetworkCommunication_ZallaTra.SetLocalClientMetaclassStreamingMonitor(value);
    }

    public void OnPointerEnterSwitchSoundButton(BaseEventData eventData)
    {
        TooltipScreenSpaceUI.instance.ShowTooltip("Attivare la condivisione dell'audio disattiverà il microfono a\ntutti gli studenti finchè la condivisione rimarra attiva", 15);
    }

    public void OnPointerExitSwitchSoundButton(BaseEventData eventData)
    {
        TooltipScreenSpaceUI.instance.HideTooltip();
    }

    #endregion
    
    #region Private Func

    private void RecordProcessError()
    {
        // A recorder failure stops the stream as if the user had stopped it, which updates the
        // panels and the room.
        SwitchRec(false);
    }
    
    #endregion
    
    #region Utilty

    private static async Task<Sprite> GetTextureFromURL(string url)
    {
        // Only absolute http or https URLs are requested. Anything else returns null at once.
        bool reqIsUri = Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        if (!reqIsUri) return null;

        using UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url);
        uwr.SendWebRequest();

        while (!uwr.isDone)
        {
            await Task.Yield();
        }

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(uwr.error);
        }
        else
        {
            var texture = DownloadHandlerTexture.GetContent(uwr);
            // Covers the whole texture, with the pivot at the centre and 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f),100.0f);
        }

        return null;
    }
    
    private IEnumerator FadeSkinMenuCanvasGroup(float target)
    {
        // Each frame moves 20% of the remaining gap. From 0 to 1 this gives 0.2, 0.36, 0.49 and so
        // on, reaching 0.914 on the 11th frame, where the gap is below 0.1, and then it snaps. The
        // speed depends on frame rate.
        while (Mathf.Abs(scenarioMenuCG.alpha - target) >= 0.1f)
        {
            scenarioMenuCG.alpha = Mathf.Lerp(scenarioMenuCG.alpha, target, 0.2f);
            yield return null;
        }

        scenarioMenuCG.alpha = target;

        // Only a completed fade-out lets the menu open again.
        if (target == 0)
        {
            InGameMenu.dontOpenMenu = false;
        }
    }

    #endregion
}

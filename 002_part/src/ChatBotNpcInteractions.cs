/*
 * Runs a networked NPC's voice chat panel. When the local avatar enters the trigger, the
 * interaction input is armed, and it toggles the panel through OpenCloseBotMenu, which locks
 * player controls and HUD while the panel is open. Interim and final speech transcripts become a
 * user line, streamed chat replies become a bot line, and a loading spinner runs from the final
 * transcript to the reply end. Response action keys on the context infos switch between chat, quiz
 * and tour modes; during a tour the NPC follows the local player through LocomotionSimpleAgent.
 * Each subscription made on enable, trigger enter or menu open is undone by its counterpart.
 */
#pragma warning disable 618
using Photon.Pun;
using NormelorUtility;
using Debug = UnityEngine.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using Google.Cloud.Speech.V1;
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static NormelorUtility.Utility;

public sealed class ChatBotNpcInteractions : ChatGptNpc.ChatBotNpc
{
    [Header("Inherit")]
    [Header("Other")]
    [SerializeField]
    private CanvasGroup canvasGroup;
    
    // usato solo per pc
    [SerializeField, Tooltip("Solo per PC")]
    private CanvasGroup hintButtonCG;
    [SerializeField]
    private CanvasGroup botUICG;

    [SerializeField]
    private Transform chatContentContainerTrans;

    [SerializeField]
    private bool tourModeEnabled;
    /// <summary>
    /// FormerlySerializedAs keeps values that scenes saved under the old field name
    /// chatModeEnabled. When this flag is set, OnEnable wires the [quiz] and [stop] reply actions.
    /// </summary>
    [FormerlySerializedAs("chatModeEnabled")]
    [SerializeField]
    private bool quizModeEnabled;

    [SerializeField]
    private ChatGptContextInfo chatModeContextInfo;
    [SerializeField]
    private ChatGptContextInfo quizModeContextInfo;
    
    /// <summary>
    /// Passed with the chat-mode [start] request, and added again as the "custom" system info when
    /// a tour ends.
    /// </summary>
    [SerializeField, TextArea]
    private string chatModeActionsDirectives;
    /// <summary>
    /// Added as the "tour" system info for the whole tour, and sent with the [tour-end] request.
    /// </summary>
    [SerializeField, TextArea]
    private string tourModeActionsDirectives;
    [SerializeField]
    public Camera botCamera;

    [SerializeField]
    private TMPro.TMP_Text chatHistory;

    [Header("Record Text")]
    [SerializeField]
    private GameObject startRecText;
    [SerializeField]
    private GameObject endRecText;
    [SerializeField]
    private Animator loadingButtonAnimator;

    [Space]
    [SerializeField]
    private Image micImage;

    public enum BotMode
    {
        Chat,
        Quiz,
    }

    private bool menuOpen;

    /// <summary>
    /// Backing field for recording; assign through the property so the microphone and the
    /// start/stop labels stay in step.
    /// </summary>
    private bool _recording;
    /// <summary>
    /// True from the first streamed chunk of a reply until its end, so later chunks append to the
    /// same bot line.
    /// </summary>
    private bool botReplyStarted;

    /// <summary>
    /// Last interim transcript of the utterance in progress; null or empty means no user line
    /// exists for it yet, and the final result resets it to null.
    /// </summary>
    private string speechToTextResult;

    private GameObject chatLinePrefab;
    private ChatGptUILine chatLine;
    
    private Image switchModeImage;

    private BotMode currentBotMode;

    private IEnumerator loadingAnimation;
    /// <summary>
    /// True while a reply is awaited after a final transcript or a mode start; the record button is
    /// ignored meanwhile.
    /// </summary>
    private bool animationLoading;

    private IEnumerator followTargetCoroutine;

    /// <summary>
    /// Whether the local player is inside the trigger, so closing the menu re-arms the input only there.
    /// </summary>
    private bool playerInTrigger;
    
    bool quizModeActive;

    private bool recording
    {
        get => _recording;

        // Every assignment calls StartRecording or StopRecording, even when the value does not
        // change, and the stored flag is updated afterwards.
        set
        {
            if (value)
            {
                StartRecording();
                startRecText.SetActive(false);
                endRecText.SetActive(true);
            }
            else
            {
                StopRecording();
                startRecText.SetActive(true);
                endRecText.SetActive(false);
            }

            _recording = value;
        }
    }

    private void Awake()
    {
        // Without tour mode the NPC never walks, so the child locomotion and look-at components
        // are destroyed; FixedUpdate still reads a NavMeshAgent among the children.
        if (!tourModeEnabled)
        {
            LocomotionSimpleAgent agent = GetComponentInChildren<LocomotionSimpleAgent>();
            
            if(agent)
                Destroy(agent);

            NavAgentLookAt navAgentLookAt = GetComponentInChildren<NavAgentLookAt>();

            if (navAgentLookAt)
                Destroy(navAgentLookAt);
        }
    }

    protected override void Start()
    {
        base.Start();

        botCamera.enabled = false;
        SetCanvasGroup(canvasGroup, false);

        // Prefab for every chat line, user and bot alike, loaded from Resources under the name
        // "Chat line".
        chatLinePrefab = Resources.Load("Chat line") as GameObject;

        ButtonHintManager.instance.SubscribeToEvent(hintButtonCG.gameObject);
        Utility.FadeCanvasGroup(hintButtonCG, 0, 0.1f, this);

        // Adds a system-info entry keyed "sede" that names the current Photon room, so
        // PhotonNetwork.CurrentRoom must already exist by Start.
        chatGptHandler.AddNewSystemInfo("sede",
            "In questo momento, tu e l'utente vi trovate nella sede di " + PhotonNetwork.CurrentRoom.Name);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        VoiceManager.MicrophoneUsed += SetMicrophone;

        speechRecognition.StreamingRecognitionStartedEvent += SpeechRecognitionStarted;
        speechRecognition.StreamingRecognitionEndedEvent += SpeechRecognitionEnded;

        speechRecognition.FinalResultDetectedEvent += GetSpeechToTextResult;
        speechRecognition.InterimResultDetectedEvent += GetInterimSpeechResult;

        chatGptHandler.onResponseSuccess += OnChatGptResult;
        chatGptHandler.onResponseEnd += OnChatGptEndResult;

        SpeechQueueEmpty += OnSpeechQueueEmpty;

        // OnDisable dropped the close input; an open menu gets it back.
        if (menuOpen)
            InteractionManager.CloseActiveInteraction += OpenBotMenu;

        // A reply action is attached only when the context info already declares its key, so a
        // missing key leaves that mode switch unwired; quizModeContextInfo may be unassigned,
        // hence its null check.
        if (quizModeEnabled)
        {
            if (chatModeContextInfo.ResponseActionExists("[quiz]"))
            {
                chatModeContextInfo.AddResponseAction("[quiz]", StartQuizMode);
            }

            if (quizModeContextInfo && quizModeContextInfo.ResponseActionExists("[stop]"))
            {
                quizModeContextInfo.AddResponseAction("[stop]", StartChatMode);
            }
        }

        if (tourModeEnabled)
        {
            if(chatModeContextInfo.ResponseActionExists("[tour]"))
                chatModeContextInfo.AddResponseAction("[tour]", StartTour);
            
            if(chatModeContextInfo.ResponseActionExists("[tour-stop]"))
                chatModeContextInfo.AddResponseAction("[tour-stop]", EndTour);
        }
    }

    protected override void OnDisable()
    {
        VoiceManager.MicrophoneUsed -= SetMicrophone;

        speechRecognition.StreamingRecognitionStartedEvent -= SpeechRecognitionStarted;
        speechRecognition.StreamingRecognitionEndedEvent -= SpeechRecognitionEnded;

        speechRecognition.FinalResultDetectedEvent -= GetSpeechToTextResult;
        speechRecognition.InterimResultDetectedEvent -= GetInterimSpeechResult;

        chatGptHandler.onResponseSuccess -= OnChatGptResult;
        chatGptHandler.onResponseEnd -= OnChatGptEndResult;

        SpeechQueueEmpty -= OnSpeechQueueEmpty;

        // The static inputs must not call a disabled or destroyed NPC; a trigger enter re-arms them.
        InteractionManager.ActivateInteraction -= OpenBotMenu;
        InteractionManager.CloseActiveInteraction -= OpenBotMenu;
        // Cleared together with the input, so closing the menu later does not re-arm
        // ActivateInteraction until a new trigger enter.
        playerInTrigger = false;

        if (quizModeEnabled)
        {
            if (chatModeContextInfo.ResponseActionExists("[quiz]"))
            {
                chatModeContextInfo.RemoveResponseAction("[quiz]", StartQuizMode);
            }

            if (quizModeContextInfo && quizModeContextInfo.ResponseActionExists("[stop]"))
            {
                quizModeContextInfo.RemoveResponseAction("[stop]", StartChatMode);
            }
        }

    if (tourModeEnabled)
        {
            if(chatModeContextInfo.ResponseActionExists("[tour]"))
                chatModeContextInfo.RemoveResponseAction("[tour]", StartTour);
            
            if(chatModeContextInfo.ResponseActionExists("[tour-stop]"))
                chatModeContextInfo.RemoveResponseAction("[tour-stop]", EndTour);
        }
        
        base.OnDisable();
    }

    /// <summary>
    /// Only the local player's own avatar shows the hint and subscribes to the interaction input.
    /// Each enter with the menu closed adds one subscription and the matching exit removes one.
    /// </summary>
    void OnTriggerEnter(Collider other)     // Solo PC o non VR
    {
        // analizziamo se il player che sta attraversando il trigger è il nostro
        if (other.TryGetComponent(typeof(PhotonView), out Component component))
        {
            if (((PhotonView) component).IsMine)
            {
                // se è il nostro giocatore, azioniamo il nostro menu di domanda
                FadeCanvasGroup(hintButtonCG, 1f, 0.2f, this);
                playerInTrigger = true;
                // With the menu open, the activate handler is left out; OpenCloseBotMenu adds it
                // on close if playerInTrigger is still true.
                if (!menuOpen)
                    InteractionManager.ActivateInteraction += OpenBotMenu;
            }
        }
    }

    /// <summary>
    /// Each physics step moves the trigger box to the walking agent's centre, which is the agent's
    /// local position raised by half its height. For example, a 1.8 m agent at local y 0 gives a
    /// centre at y 0.9.
    /// </summary>
    private void FixedUpdate() {
        UnityEngine.AI.NavMeshAgent agent = GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();

        Vector3 localPosition = agent.transform.localPosition;
        localPosition.y += agent.height / 2;
        GetComponent<BoxCollider>().center = localPosition;
    }

    void OnTriggerExit(Collider other)      // Solo PC o non VR
    {
        // analizziamo se il player che sta attraversando il trigger è il nostro
        if (other.TryGetComponent(typeof(PhotonView), out Component component))
        {
            if (((PhotonView) component).IsMine)
            {
                // se è il nostro giocatore, annulliamo il nostro menu di domanda
                FadeCanvasGroup(hintButtonCG, 0f, 0.2f, this);
                playerInTrigger = false;
                InteractionManager.ActivateInteraction -= OpenBotMenu;
            }
        }
    }

    /// <summary>
    /// Toggles rather than only opens, because the same method is bound to both the activate and
    /// the close inputs.
    /// </summary>
    void OpenBotMenu()
    {
        StartCoroutine(OpenCloseBotMenu());
    }

    public void OpenCloseMenu()
    {
        OpenBotMenu();
    }

    public void StartStopRecordButton(bool value)
    {
        if (animationLoading)
            return;
        recording = value;
    }

    private void OnSpeechQueueEmpty()
    {
    }

    /// <summary>
    /// Trims whitespace from whichever line was written last, user or bot.
    /// </summary>
    private void SpeechRecognitionStarted()
    {
        if (chatLine)
            chatLine.SetTextContent(chatLine.GetTextContent().Trim());
    }

    /// <summary>
    /// A stream that ends on its own flips the record toggle back, which stops recording and
    /// restores the start label.
    /// </summary>
    private void SpeechRecognitionEnded()
    {
        recording = false;
    }

    /// <summary>
    /// Interim transcripts rewrite the live user line in place. The first non-blank one creates the
    /// line. Each later one finds the last case-insensitive occurrence of the previous interim text
    /// and swaps it out: with previous text "what is" and new transcript "what is the time", the
    /// line "what is" becomes "what is the time". If the previous text is not found, the line stays
    /// as it is but the stored text still advances.
    /// </summary>
    private void GetInterimSpeechResult(SpeechRecognitionAlternative interimResult)
    {
        // A blank interim before any text of this utterance creates no empty line.
        if (String.IsNullOrEmpty(interimResult.Transcript.Trim()) && String.IsNullOrEmpty(speechToTextResult))
            return;

        if (String.IsNullOrEmpty(speechToTextResult))
        {
            chatLine = Instantiate(chatLinePrefab, chatContentContainerTrans).GetComponent<ChatGptUILine>();
            chatLine.SetLineType(ChatGptUILine.ChatGptLineType.Client);
            chatLine.SetTextContent(interimResult.Transcript);
        }
        else
        {
            int startPosition;
            if ((startPosition = chatLine.GetTextContent().LastIndexOf(speechToTextResult,
                StringComparison.InvariantCultureIgnoreCase)) > -1)
            {
                String current = chatLine.GetTextContent().Remove(startPosition, speechToTextResult.Length);
                chatLine.SetTextContent(current.Insert(startPosition, interimResult.Transcript));
            }
        }

        speechToTextResult = interimResult.Transcript;
    }

    /// <summary>
    /// The final transcript replaces the last interim text in the same way, then clears the stored
    /// text so the next utterance opens a new line. It also starts the loading spinner that
    /// OnChatGptEndResult stops. A blank final result is dropped before any of this.
    /// </summary>
    private void GetSpeechToTextResult(SpeechRecognitionAlternative result)
    {
        if (String.IsNullOrEmpty(result.Transcript.Trim()))
            return;

        if (String.IsNullOrEmpty(speechToTextResult))
        {
            chatLine = Instantiate(chatLinePrefab, chatContentContainerTrans).GetComponent<ChatGptUILine>();
            chatLine.SetLineType(ChatGptUILine.ChatGptLineType.Client);
            chatLine.SetTextContent(result.Transcript);
        }
        else
        {
            int startPosition;
            if ((startPosition =
                    chatLine.GetTextContent().LastIndexOf(speechToTextResult, StringComparison.InvariantCultureIgnoreCase))
                > -1)
            {
                String current = chatLine.GetTextContent().Remove(startPosition, speechToTextResult.Length);
                chatLine.SetTextContent(current.Insert(startPosition, result.Transcript));
            }
        }

        speechToTextResult = null;

        loadingButtonAnimator.SetTrigger("StartAnim");
        animationLoading = true;

        micImage.CrossFadeColor(new Color(255, 255, 255, 0), 0.4f, true, true);
        
        loadingAnimation = LoadingAnimation();
        StartCoroutine(loadingAnimation);
    }

    /// <summary>
    /// Spins the loading button about world Z at 10 degrees per second; it never ends by itself and
    /// must be stopped.
    /// </summary>
    private IEnumerator LoadingAnimation()
    {
        Transform loadingTrans = loadingButtonAnimator.transform;

        while (true)
        {
            loadingTrans.Rotate(new Vector3(0, 0, 1), Time.deltaTime * 10, Space.World);
            yield return null;
        }
    }

    /// <summary>
    /// Handles streamed reply chunks: the first opens a bot line and the rest are appended to it,
    /// until OnChatGptEndResult resets botReplyStarted.
    /// </summary>
    private void OnChatGptResult(String result)
    {
        if (botReplyStarted)
        {
            chatLine.SetTextContent(chatLine.GetTextContent() + result);
        }
        else
        {
            chatLine = Instantiate(chatLinePrefab, chatContentContainerTrans).GetComponent<ChatGptUILine>();
            chatLine.SetLineType(ChatGptUILine.ChatGptLineType.Bot);
            chatLine.SetTextContent(result);

            botReplyStarted = true;
        }
    }

    private void OnChatGptEndResult()
    {
        botReplyStarted = false;

        // A reply whose whole text is a response action key of the current context is removed from
        // the panel; a failed first request has no line yet.
        if (chatLine && chatGptHandler.CurrentContextInfo.ResponseActionExists(chatLine.GetTextContent().TrimEnd('\n')))
        {
            Destroy(chatLine.gameObject);
        }

        // Spinner and mic icon are restored at every reply end, even when no spinner was started.
        loadingButtonAnimator.SetTrigger("EndAnim");
        micImage.CrossFadeColor(new Color(255, 255, 255, 1), 0.4f, true, true);

        try
        {
            StopCoroutine(loadingAnimation);
            animationLoading = false;
        }
        catch (NullReferenceException)
        {
        }

        loadingButtonAnimator.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Runs as the [quiz] reply action. Clears the panel and the cached payload, switches to the
    /// quiz context and sends "[start]", showing the spinner until the reply ends.
    /// </summary>
    private void StartQuizMode()
    {
        if (!quizModeEnabled)
            return;

        foreach (Transform child in chatContentContainerTrans)
            Destroy(child.gameObject);

        chatGptHandler.ClearPayloadCache();
        chatGptHandler.SwitchContextInfo(quizModeContextInfo);
        chatGptHandler.SendQuestion("[start]", false, null, null);

        loadingButtonAnimator.SetTrigger("StartAnim");
        animationLoading = true;

        micImage.CrossFadeColor(new Color(255, 255, 255, 0), 0.4f, true, true);
        
        loadingAnimation = LoadingAnimation();
        StartCoroutine(loadingAnimation);

        quizModeActive = true;
    }

    /// <summary>
    /// Runs as the quiz context's [stop] action and on the first menu open; during a tour it
    /// resumes the tour instead of restarting chat.
    /// </summary>
    private void StartChatMode()
    {
        quizModeActive = false;

        foreach (Transform child in chatContentContainerTrans)
            Destroy(child.gameObject);
        
        if (AIRoomsManager.Instance.tourActive)
        {
            StartTour();
            return;
        }

        chatGptHandler.SwitchContextInfo(chatModeContextInfo);
        chatGptHandler.ClearPayloadCache();
        
        chatGptHandler.SendQuestion("[start]", false, null, chatModeActionsDirectives);

        loadingButtonAnimator.SetTrigger("StartAnim");
        animationLoading = true;

        micImage.CrossFadeColor(new Color(255, 255, 255, 0), 0.4f, true, true);
        
        loadingAnimation = LoadingAnimation();
        StartCoroutine(loadingAnimation);
    }

    /// <summary>
    /// Starts a tour, either as the [tour] reply action or when a quiz closes mid-tour.
    /// quizModeActive is cleared before the menu closes, so the close path does not call StartTour
    /// again.
    /// </summary>
    public void StartTour()
    {
        if (!tourModeEnabled)
            return;

        quizModeActive = false;

        // OpenBotMenu toggles, so this closes an open panel and gives the player back their
        // controls.
        if (menuOpen)
            OpenBotMenu();
        
        foreach (Transform child in chatContentContainerTrans)
            Destroy(child.gameObject);
        
        AIRoomsManager.Instance.StartTour();
        
        chatGptHandler.SwitchContextInfo(chatModeContextInfo);
        chatGptHandler.ClearPayloadCache();
        
        // The tour directives stay as system info until EndTour removes them.
        chatGptHandler.AddNewSystemInfo("tour", tourModeActionsDirectives);

        chatGptHandler.SendQuestion("[tour-start]", false, null, null);

        // FollowTarget's destinations are ignored until UnlockMovement below sets canMove. A tour
        // started again (after a quiz) replaces the earlier follow loop.
        if (followTargetCoroutine != null)
            StopCoroutine(followTargetCoroutine);
        followTargetCoroutine = FollowTarget(Player.localPlayerInstance.transform);
        StartCoroutine(followTargetCoroutine);

        // The NPC keeps looking at the player during the tour; UnlockMovement restores the agent's
        // stopping distance.
        LocomotionSimpleAgent.Instance.SetLockForLooking(Player.localPlayerInstance.transform);
        LocomotionSimpleAgent.Instance.UnlockMovement();
    }

    /// <summary>
    /// Runs as the [tour-stop] reply action. Closes an open panel, stops the follow loop, sends
    /// "[tour-end]" and walks the NPC home. It then restores the chat context with the chat
    /// directives as "custom" system info and clears the panel.
    /// </summary>
    public void EndTour()
    {
        if (!tourModeEnabled)
            return;
        
        Debug.Log(menuOpen);
        
        if (menuOpen)
            OpenBotMenu();
        
        StopCoroutine(followTargetCoroutine);
        
        chatGptHandler.RemoveSystemInfo("tour");
        chatGptHandler.SendQuestion("[tour-end]", false, null, tourModeActionsDirectives);
        
        LocomotionSimpleAgent.Instance.BackToHome();
        AIRoomsManager.Instance.EndTour();
        
        chatGptHandler.SwitchContextInfo(chatModeContextInfo);
        chatGptHandler.ClearPayloadCache();
        
        chatGptHandler.AddNewSystemInfo("custom", chatModeActionsDirectives);
        
        foreach (Transform child in chatContentContainerTrans)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// Points the NPC at the player's position every 0.2 s until stopped.
    /// </summary>
    private IEnumerator FollowTarget(Transform target)
    {
        while (true)
        {
            LocomotionSimpleAgent.Instance.SetNewAgentPosition(target.position);
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void SetCanvasGroup(CanvasGroup cg, bool enable)
    {
        cg.alpha = enable ? 1 : 0;
        cg.blocksRaycasts = enable;
        cg.interactable = enable;
    }

    private void SetMicrophone(string mic)
    {
        recording = false;
        speechRecognition.SetMicrophoneDevice(mic);
    }

    /// <summary>
    /// Lets only the first open outside a tour start chat mode; later opens keep the existing
    /// conversation.
    /// </summary>
    bool firstInteraction = true;

    /// <summary>
    /// Flips menuOpen at once and applies the UI change immediately. The player-control part waits
    /// until the local Player_ZallaTra exists, then for the end of the frame. Closing frees the
    /// player, releases the forced mic mute and moves the input from close back to activate.
    /// Opening does the reverse and may start chat mode.
    /// </summary>
    IEnumerator OpenCloseBotMenu()
    {
        menuOpen = !menuOpen;
        if (!menuOpen)
        {
            StopAnswer();

            SetCanvasGroup(canvasGroup, false);

            botCamera.enabled = false;

            recording = false;
            // Resets eventual locks
            InGameMenu.OnSwitchHUD?.Invoke(true);

            while (!Player_ZallaTra.localPlayerInstance)
            {
                yield return null;
            }

            yield return new WaitForEndOfFrame();

            InteractionManager.interactionActive = false;
            Player_ZallaTra.localPlayerInstance.ToggleControls(true);

            Player_ZallaTra.localPlayerInstance.forceMicMuteState = false;

            // Sottoscriviamo il listener e de-sottoscriviamo i pulsanti
            if (playerInTrigger)
                InteractionManager.ActivateInteraction += OpenBotMenu;

            try
            {
                InteractionManager.CloseActiveInteraction -= OpenBotMenu;
            }
            catch (NullReferenceException e)
            {
                Debug.LogError(e);
            }

            // Closing a quiz panel during a tour returns to the tour.
            if (AIRoomsManager.Instance.tourActive && quizModeActive)
            {
                StartTour();
            }
        }
        else
        {
            SetCanvasGroup(canvasGroup, true);

            botCamera.enabled = true;
            InGameMenu.OnSwitchHUD?.Invoke(false);

            while (!Player_ZallaTra.localPlayerInstance)
            {
                yield return null;
            }

            yield return new WaitForEndOfFrame();

            Player_ZallaTra.localPlayerInstance.ToggleControls(false);

            Player_ZallaTra.localPlayerInstance.forceMicMuteState = true;

            InteractionManager.interactionActive = true;

            // Sottoscriviamo i pulsanti e de-sottoscriviamo il listener
            try
            {
                InteractionManager.ActivateInteraction -= OpenBotMenu;
            }
            catch (NullReferenceException e)
            {
                Debug.LogError(e);
            }

            InteractionManager.CloseActiveInteraction += OpenBotMenu;

            if (!AIRoomsManager.Instance || !AIRoomsManager.Instance.tourActive)
            {
                if (firstInteraction)
                {
                    firstInteraction = false;
                    StartChatMode();
                }
            }
        }
    }
}

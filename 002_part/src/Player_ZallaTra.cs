/*
 * Extends the base player with tutor status, whiteboard and projector links, and the RPC receivers
 * that NetworkCommunication_ZallaTra targets. Awake and Start find the scene's Painting and
 * ProjectorBGSwitch. Start decides whether the owning client is the tutor before base.Start runs,
 * then announces it with a buffered RPC that makes other clients mark the same player as tutor.
 * Input handlers route the chat and interaction keys through whiteboard, interaction, tutor panel
 * and menu state in a fixed priority, and the remote handlers dereference _whiteboard and
 * _projectorBgSwitch, so those scene objects must exist when calls arrive.
 */
using Photon.Pun;
using Photon.Realtime;
using ReadyPlayerMe.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = System.Random;

public class Player_ZallaTra : MetaversePack.Runtime.Player
{
    /// <summary>
    /// Assigned only by an instance whose photonView is mine, so it holds the local client's
    /// player; the last such Awake wins.
    /// </summary>
    public static Player_ZallaTra localPlayerInstance;
    /// <summary>
    /// Raised at the end of Start for the local player only, after tutor setup and base.Start.
    /// </summary>
    public static System.Action<Player_ZallaTra> OnMainPlayerLoaded;

    private Painting _whiteboard;
    private ProjectorBGSwitch _projectorBgSwitch;

    /// <summary>
    /// Set in Start on the owning client and on remote copies by ReceiveTutorAccessData.
    /// </summary>
    public bool isTutor;

    protected override void Awake()
    {
        base.Awake();

        _whiteboard = FindObjectOfType<Painting>();
        // Only the owned player is handed to the whiteboard, so drawing is tied to the local
        // client.
        if (_whiteboard && photonView.IsMine)
        {
            _whiteboard.player = this;
        }

        if (photonView.IsMine)
        {
            localPlayerInstance = this;
        }
    }

    protected override void Start()
    {
        _projectorBgSwitch = FindObjectOfType<ProjectorBGSwitch>();
        
        if (photonView.IsMine)
        {
            // Numeric room names go through the own-rooms check: a listed room makes this client
            // tutor and master client. Non-numeric rooms fall back to
            // ConnectionStabilizer.tutorAccess and leave the master client unchanged.
            if (int.TryParse(PhotonNetwork.CurrentRoom.Name, out _))
            {
                if (ConnectionStabilizer_ZallaTra.GetOwnRoomsList().Contains(PhotonNetwork.CurrentRoom.Name))
                {
                    isTutor = true;
                    
                    NetworkCommunication_ZallaTra.SendTutorAccessData(photonView);
                    PhotonNetwork.SetMasterClient(photonView.Owner);
                }
                else
                {
                    // hide scene monitor controls
                    var screenMonitorControls = FindObjectOfType<ScreenRecordControls>();
                    
                    // Non-tutors in a numeric room keep the recording controls but have them
                    // hidden and non-interactive through the CanvasGroup; this requires a
                    // ScreenRecordControls in the scene.
                    var screenMonitorControlsCanvasGroup = screenMonitorControls.animator.GetComponent<CanvasGroup>();
                    
                    screenMonitorControlsCanvasGroup.alpha = 0;
                    screenMonitorControlsCanvasGroup.interactable = false;
                    screenMonitorControlsCanvasGroup.blocksRaycasts = false;
                }
            }
            else if (MetaversePack.Runtime.ConnectionStabilizer.tutorAccess)
            {
                isTutor = true;

                NetworkCommunication_ZallaTra.SendTutorAccessData(photonView);
            }
        }
        
        base.Start();

        if (photonView.IsMine)
        {
            // Runs after base.Start, so it replaces whatever forceMicMuteState the base setup left
            // for tutors.
            if (isTutor) forceMicMuteState = false;
            
            OnMainPlayerLoaded?.Invoke(this);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribing here and unsubscribing in OnDisable keep the handler paired, so re-enabling
        // does not attach it twice.
        inputActions.Player.OpenCoach.performed += OnTutorPanelSwitch;
    }

    protected override void OnDisable()
    {
        inputActions.Player.OpenCoach.performed -= OnTutorPanelSwitch;
        base.OnDisable();
    }

    public void OnTutorPanelSwitch(InputAction.CallbackContext context)
    {
        // Acts as a toggle: an open tutor panel is closed, otherwise it is opened.
        if (InGameMenu_ZallaTra.isTutorPanelOpen)
        {
            InGameMenu_ZallaTra.OnTutorPanelExit?.Invoke();   
            return;
        }
        
        InGameMenu_ZallaTra.OnTutorPanelEnter?.Invoke();
    }
    
    // This method is inherited from the base class and is called when a chat input is performed.
    // It determines the appropriate action to open a menu based on the current state of the game.
    // It also handles the whiteboard exit event.
    public override void OnChatCloseOpenMenu(InputAction.CallbackContext context)
    {
        // Priority order: leave whiteboard drawing, else close an active interaction, else close
        // an open menu, else open the menu. Each branch returns, so one key press does exactly one
        // thing.
        if (_whiteboard && _whiteboard.enableDrawing)
        {
            InGameMenu_ZallaTra.OnWhiteboardExit?.Invoke();
            return;
        }
        
        if (MetaversePack.Runtime.InteractionManager.interactionActive)
        {
            MetaversePack.Runtime.InteractionManager.CloseActiveInteraction?.Invoke();
            return;
        }
        
        if (MetaversePack.Runtime.InGameMenu.isMenuOpen)
        {
            try
            {
                // Controls come back only when not drawing. With no whiteboard the access throws
                // and is caught, so the menu still closes.
                if (!_whiteboard.enableDrawing)
                {
                    ToggleControls(true);
                }
            }
            catch{}

            MetaversePack.Runtime.InGameMenu.OnMenuExit?.Invoke();
            return;
        }

        MetaversePack.Runtime.InGameMenu.OnMenuEnter?.Invoke();
    }

    // This method is inherited from the base class and is called when interaction is performed.
    // It determines the appropriate action to perform an interaction based on the current state of the game.
    protected override void OnTriggerInteraction(InputAction.CallbackContext context)
    {
        // Interaction fires only for the owner and only while neither the base menu nor the tutor
        // panel is open.
        if (photonView.IsMine && !MetaversePack.Runtime.InGameMenu.isMenuOpen && !InGameMenu_ZallaTra.isTutorPanelOpen)
        {
            MetaversePack.Runtime.InteractionManager.ButtonPressed();
        }
    }
    
    [PunRPC]
    protected override void UpdateSpeakerSwitch(bool state)
    {
        base.UpdateSpeakerSwitch(state);
    }
    
    [PunRPC]
    protected override void ReceiveStreamData(byte[] bytes, PhotonMessageInfo info)
    {
        base.ReceiveStreamData(bytes, info);
    }
    
    [PunRPC]
    public override void SendOculusUserID(string id, bool oculusUser, PhotonMessageInfo info)
    {
        base.SendOculusUserID(id, oculusUser, info);
    }

    [PunRPC]
    private void ReceiveBrush(string[] brush, string colorHEX, float brushWidth)
    {
        // Runs on other clients' copies of the sender's player, since SendBrush targets
        // RpcTarget.Others.
        _whiteboard.CreateBrushFromRemote(brush, colorHEX, brushWidth);
    }
    
    [PunRPC]
    private void ReceiveProjectorSwitchInput(int backgroundNum)
    {
        _projectorBgSwitch.ExtSwitchBackground(backgroundNum);
    }
    
    [PunRPC]
    private void ReceiveWhiteboardClearAll()
    {
        _whiteboard.ClearAll();
    }
    
    [PunRPC]
    private void ReceiveTutorAccessData()
    {
        // Also runs for late joiners because the call is buffered. It sets the first child
        // AudioSource to fully 2D (spatialBlend 0) and hands the player to MetaClassManager when
        // the scene has one.
        isTutor = true;
        GetComponentInChildren<AudioSource>().spatialBlend = 0;
        
        var metaClassManager = FindObjectOfType<MetaClassManager>();
        if (metaClassManager)
        {
            metaClassManager.AttachPunStreamView(this);
        }
    }

    [PunRPC]
    private void ReceiveMetaclassSceneMonitorActive(bool monitorActive)
    {
        // The comparison makes the handler idempotent: a message that matches the current monitor
        // state does nothing.
        if (ScreenRecordControls.instance.sceneMonitorIsOn != monitorActive)
        {
            ScreenRecordControls.instance.SwitchSceneMonitorActive();
        }
    }
    
    [PunRPC]
    private void ReceiveFadeInLoadingMetaclass()
    {
        MetaversePack.Runtime.InGameMenu.OnLoadingPanelEnter?.Invoke();
    }
    
    [PunRPC]
    private void ReceiveMetaclassStartStream()
    {
        // Delegates to the SrsPlayerServerInherit singleton, which waits for its server to
        // initialize before starting.
        SrsPlayerServerInherit.instance.SetStreamingOn();
    }
    
    [PunRPC]
    private void ReceiveMetaclassEndStream()
    {
        SrsPlayerServerInherit.instance.SetStreamingOff();
    }
}

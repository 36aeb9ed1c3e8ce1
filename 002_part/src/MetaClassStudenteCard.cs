/*
 * Shows one student in the tutor's list with a name, a mic icon and a button that locks or
 * releases that student's microphone over the network. LoadInfo must run first: it binds the card
 * to a player, enables the button only in the tutor's own room and subscribes to that player's
 * mic-switch event, which OnDestroy removes. Lock outranks mute and unmute, so while the player
 * reports Lock, live mic switches leave the icon alone.
 */
using MetaversePack.Runtime;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaClassStudenteCard : MonoBehaviour
{
    [SerializeField] private Image micStateImage;
    [SerializeField] private Sprite micLockSprite, micMuteSprite, micUnmuteSprite;
    [SerializeField] private TMP_Text studenteNameText;
    private Player studentePlayer;

    private MenuTutorSelection menuTutorSelection;

    /// <summary>
    /// Read live from the bound player each time; the card keeps no copy of the state.
    /// </summary>
    public Player.MicrophoneStates micState => studentePlayer.micState;

    private void Start()
    {
        menuTutorSelection = GetComponentInParent<MenuTutorSelection>();
    }

    private void OnDestroy()
    {
        // Unity's null check is also true for a destroyed player object, and then there is no
        // event left to unsubscribe from.
        if (!studentePlayer) return;

        studentePlayer.GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch -= SetMicMuteUnmuteState;
    }

    public void LoadInfo(Player player, string nickname, bool ownRoom)
    {
        studenteNameText.text = nickname;
        studentePlayer = player;
        GetComponent<Button>().interactable = ownRoom;
        studentePlayer.GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch += SetMicMuteUnmuteState;
        // Sets the first icon from the current state, before any mic-switch event arrives.
        LockUnlockPlayer(micState);
    }

    public void MuteUnmutePlayerAction()
    {
        // A card whose player has left removes itself when it is clicked.
        if (studentePlayer == null)
        {
            Destroy(gameObject);
            return;
        }

        // A locked student cannot be released while desktop audio is being recorded.
        if (ScreenRecordControls.instance.StreamAudio && ScreenRecordControls.instance.recording && micState == Player.MicrophoneStates.Lock)
        {
            TooltipScreenSpaceUI.instance.ShowTooltip(
                "Non è possibile riattivare lo studente perchè è attiva la registrazione dell'audio del desktop.\nDisattivare l'audio del desktop per riattivare automaticamente gli studenti.", 6);
            return;
        }
        
        // Sends true to lock when the state is not Lock, and false to release. The icon then shows
        // the expected result: Lock gives the Mute icon, and anything else gives the Lock icon.
        NetworkCommunication.SendForceMuteUnmute(micState != Player.MicrophoneStates.Lock, studentePlayer.photonView);
        LockUnlockPlayer(micState == Player.MicrophoneStates.Lock
            ? Player.MicrophoneStates.Mute
            : Player.MicrophoneStates.Lock);

        // micState is read from the player again after the send.
        if (micState == Player.MicrophoneStates.Lock) menuTutorSelection.UnlockMute();
    }

    private void LockUnlockPlayer(Player.MicrophoneStates state)
    {
        micStateImage.sprite = state switch
        {
            Player.MicrophoneStates.Lock => micLockSprite,
            Player.MicrophoneStates.Mute => micMuteSprite,
            Player.MicrophoneStates.Unmute => micUnmuteSprite,
            _ => micStateImage.sprite
        };
    }

    private void SetMicMuteUnmuteState(bool state)
    {
        // While locked, a mic switch by the student changes nothing on the card; for example,
        // state true gives the unmute icon only when not locked.
        if (micState == Player.MicrophoneStates.Lock) return;

        micStateImage.sprite = state ? micUnmuteSprite : micMuteSprite;
    }
}

/*
 * Fills a panel list with cards, either tutors or students, depending on whether the current
 * Photon room has the classroom custom property. Awake fixes that mode and whether the local
 * player owns the room. OnEnable then subscribes one of two list builders to the tutor-panel-enter
 * event, and OnDisable removes the same one. In classroom mode the room owner also keeps a
 * mute-all button, whose sprite and label follow the room-wide mute flag held by
 * NetworkCommunication. Pressing it rebuilds the student list, waits a frame, and then toggles the
 * cards.
 */
using MetaversePack.Runtime;
using Photon.Pun;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuTutorSelection : MonoBehaviour
{
    [Header("Lista coach")]
    [SerializeField] private GameObject tutorCardPrefab;
    [SerializeField] private Transform tutorListParent;
    [SerializeField] private GameObject noTutorOnlineText;

    [Header("Studenti")]
    [SerializeField] private GameObject muteUnmuteAllButton;
    [SerializeField] private Image muteLockUnlockImage;
    [SerializeField] private TMP_Text muteLockUnlockText;
    [SerializeField] private Sprite muteLockSprite;
    [SerializeField] private Sprite muteUnlockSprite;

    Button callTutorButton;

    float timer;
    bool metaClassroomLogic;
    private bool ownRoom;

    private void Awake()
    {
        // Classroom mode is read once here, so the component must wake while already in a Photon
        // room.
        metaClassroomLogic = PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(InGameMenu_ZallaTra.CUSTOM_ROOM_PROP_CLASSROOM_NAME);
        // True when the current room name is in the local list of own rooms; it decides whether
        // the mute-all button stays and is passed to each student card.
        ownRoom = ConnectionStabilizer_ZallaTra.GetOwnRoomsList().Contains(PhotonNetwork.CurrentRoom.Name);
    }

    private void Start()
    {
        if (!metaClassroomLogic)
        {
            return;
        }

        // The label always offers the opposite of the current room-wide mute flag.
        if (NetworkCommunication.GetAllRoomMute())
        {
            muteLockUnlockImage.sprite = muteLockSprite;
            muteLockUnlockText.text = "Riattiva tutti gli studenti";
        }
        else
        {
            muteLockUnlockImage.sprite = muteUnlockSprite;
            muteLockUnlockText.text = "Silenzia tutti gli studenti";
        }

        // In a classroom the owner is the coach (Player_ZallaTra.Start sets isTutor later); the others lose the button.
        if (!ownRoom)
        {
            Destroy(muteUnmuteAllButton.gameObject);
        }
    }

    private void OnEnable()
    {
        if (metaClassroomLogic)
        {
            // The early return keeps exactly one builder subscribed, matching the removal in
            // OnDisable.
            InGameMenu_ZallaTra.OnTutorPanelEnter += GetActiveStudents;
            return;
        }
        InGameMenu_ZallaTra.OnTutorPanelEnter += GetActiveTutors;
    }

    private void OnDisable()
    {
        if (metaClassroomLogic)
        {
            InGameMenu_ZallaTra.OnTutorPanelEnter -= GetActiveStudents;
            return;
        }
        InGameMenu_ZallaTra.OnTutorPanelEnter -= GetActiveTutors;
    }

    /// <summary>
    /// Cerca nella scena tutti i player assistenti e gestisce gli eventi dei relativi pulsanti
    /// </summary>
    private void GetActiveTutors()
    {
        //cleanup
        foreach (Transform child in tutorListParent)
        {
            Destroy(child.gameObject);
        }

        // i counts the cards in the current row and wraps after three, so a new row object is made
        // whenever it is back at 0.
        uint i = 0;
        var currentParent = tutorListParent;
        var count = 0;

        //chatbot
        var chatBotNpc = FindFirstObjectByType<ChatBotNpcInteractions>();
        // When a chatbot is in the scene, its card opens the first row, so only two tutors can
        // join that row.
        if (chatBotNpc)
        {
            count++;
            var parent = new GameObject();
            parent.transform.SetParent(tutorListParent);
            parent.AddComponent<RectTransform>();
            parent.transform.localPosition = Vector3.zero;
            parent.transform.localRotation = Quaternion.identity;
            parent.transform.localScale = Vector3.one;
            var layoutGroup = parent.AddComponent<HorizontalLayoutGroup>();
            layoutGroup.childAlignment = TextAnchor.UpperLeft;
            layoutGroup.spacing = 24.07f;
            layoutGroup.childControlHeight = true;
            layoutGroup.childControlWidth = true;
            layoutGroup.childForceExpandHeight = true;
            layoutGroup.childForceExpandWidth = true;
            currentParent = parent.transform;

            var card = Instantiate(tutorCardPrefab, currentParent).GetComponent<TutorCard>();
            card.LoadInfo("Assistente Virtuale", chatBotNpc.transform);
            i++;
        }

        //ass virtuale
        var assVirtual = FindObjectsOfType<Player_ZallaTra>().Where(player => player.isTutor && !player.photonView.IsMine);
        foreach (var player in assVirtual)
        {
            count++;
            if (i == 0)
            {
                var parent = new GameObject();
                parent.transform.SetParent(tutorListParent);
                parent.AddComponent<RectTransform>();
                parent.transform.localPosition = Vector3.zero;
                parent.transform.localRotation = Quaternion.identity;
                parent.transform.localScale = Vector3.one;
                var layoutGroup = parent.AddComponent<HorizontalLayoutGroup>();
                layoutGroup.childAlignment = TextAnchor.UpperLeft;
                layoutGroup.spacing = 24.07f;
                layoutGroup.childControlHeight = true;
                layoutGroup.childControlWidth = true;
                layoutGroup.childForceExpandHeight = true;
                layoutGroup.childForceExpandWidth = true;
                currentParent = parent.transform;
            }
            var card = Instantiate(tutorCardPrefab, currentParent).GetComponent<TutorCard>();
            card.LoadInfo(player.GetComponent<PhotonView>().Owner.NickName, player.transform);
            i++;
            // Without the chatbot, tutors A, B and C fill row one (i goes 1, 2, 3 and then 0), and
            // D opens row two.
            if (i > 2)
                i = 0;

        }

        // count includes the chatbot, so the empty-list text shows only when there is neither a
        // chatbot nor a remote tutor.
        if (count > 0) noTutorOnlineText.SetActive(false); else noTutorOnlineText.SetActive(true);
    }
    private void GetActiveStudents()
    {
        //cleanup
        foreach (Transform child in tutorListParent)
        {
            Destroy(child.gameObject);
        }

        bool canEnable = false;

        // Students are remote players without the tutor flag, and they go straight under the list
        // parent with no rows.
        var studentsAva = FindObjectsOfType<Player_ZallaTra>().Where(player => !player.isTutor && !player.photonView.IsMine);
        foreach (var player in studentsAva)
        {
            canEnable = true;

            var card = Instantiate(tutorCardPrefab, tutorListParent).GetComponent<MetaClassStudenteCard>();
            var photonView = player.photonView;
            card.LoadInfo(player, photonView.Owner.NickName, ownRoom);
        }
        noTutorOnlineText.SetActive(!canEnable);
    }

    public void MuteUnmuteAllStudents()
    {
        StartCoroutine(CO_MuteUnmuteAllStudents());
    }
    /// <summary>
    /// The block applies only when the room is already muted, so the click would unmute while
    /// desktop audio is both streamed and recorded. Muting always proceeds.
    /// </summary>
    public void MuteAllStudentsButton()
    {
        //se l'audio del desktop è in registrazione non si può riabilitare gli studenti
        if (ScreenRecordControls.instance.StreamAudio && ScreenRecordControls.instance.recording && NetworkCommunication.GetAllRoomMute())
        {
            TooltipScreenSpaceUI.instance.ShowTooltip("Non è possibile riattivare gli studenti perchè è attiva la registrazione dell'audio del desktop.\nDisattivare l'audio del desktop per riattivare automaticamente gli studenti.",6);
            return;
        }

        // Reached when no desktop audio is being recorded or the room is not muted, so muting is never blocked.
        MuteUnmuteAllStudents();
    }

    /// <summary>
    /// Clears the room-wide flag and resets the button to its silence-all state without calling any
    /// card.
    /// </summary>
    public void UnlockMute()
    {
        muteLockUnlockImage.sprite = muteUnlockSprite;
        muteLockUnlockText.text = "Silenzia tutti gli studenti";
        NetworkCommunication.SetAllRoomMute(false);
    }

    /// <summary>
    /// Disattiva o riattiva l'audio di tutti gli studenti in private chat. 
    /// Se ce ne sono contemporaneamente con audio attivo e paudio disattivato, silenzia tutti.
    /// </summary>
    /// <returns></returns>
    private IEnumerator CO_MuteUnmuteAllStudents()
    {
        //forza un controllo immediato di tutti i client
        GetActiveStudents();

        // Destroy takes effect only after the current frame's update, so waiting keeps the cards
        // just torn down out of the lookup below.
        yield return new WaitForEndOfFrame();
        var studCard = tutorListParent.GetComponentsInChildren<MetaClassStudenteCard>();
        // Anything other than Lock counts as mic on.
        var studentsWithMicOn = studCard.Where(card => card.micState != Player.MicrophoneStates.Lock).ToArray();

        // Uniform case: for example, 3 cards with 0 or 3 mics on toggle every card, while 1 of 3
        // on goes to the else branch.
        if (studentsWithMicOn.Length == 0 || studentsWithMicOn.Length == studCard.Length)
        {
            //se tutti con mic disattivo o tutti con mic attivo, mutua tutti
            foreach (var card in studCard)
            {
                card.MuteUnmutePlayerAction();
            }

            if (studCard.Length != 0)
            {
                // The labels assume each toggle flipped its card. If no mic was on, all are now
                // unmuted and the button offers silencing. The flag is true only when all mics
                // were on.
                muteLockUnlockImage.sprite = studentsWithMicOn.Length == 0 ? muteUnlockSprite : muteLockSprite;
                muteLockUnlockText.text = studentsWithMicOn.Length == 0 ? "Silenzia tutti gli studenti" : "Riattiva tutti gli studenti";
                NetworkCommunication.SetAllRoomMute(studentsWithMicOn.Length == studCard.Length);
            }
            else
            {
                //se non ci sono studenti, toggla il tasto
                if (muteLockUnlockImage.sprite == muteUnlockSprite)
                {
                    muteLockUnlockImage.sprite = muteLockSprite;
                    muteLockUnlockText.text = "Riattiva tutti gli studenti";
                }
                else
                {
                    muteLockUnlockImage.sprite = muteUnlockSprite;
                    muteLockUnlockText.text = "Silenzia tutti gli studenti";
                }
                NetworkCommunication.SetAllRoomMute(muteLockUnlockImage.sprite == muteLockSprite);
            }
        }
        else
        {
            //silenzia quelli con il microfono attivo
            foreach (var card in studentsWithMicOn)
            {
                // Only cards with a mic on are toggled, so the locked ones stay as they are and
                // the room ends up muted.
                card.MuteUnmutePlayerAction();
            }
            muteLockUnlockImage.sprite = muteLockSprite;
            muteLockUnlockText.text = "Riattiva tutti gli studenti";
            NetworkCommunication.SetAllRoomMute(true);
        }
    }
}

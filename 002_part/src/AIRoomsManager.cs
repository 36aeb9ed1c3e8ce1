/*
 * A singleton that maps trigger colliders to room info and, while the tour flag is set, turns
 * entering a room into a chat-bot request. It stops any current answer, fetches the room
 * description, pins the agent to the room's position, adds the description as system info under
 * the key "room" and sends a "[room]" trigger question. StopReply undoes the movement and gaze
 * locks, removes that key and clears the payload cache. Instance is assigned in Awake, so other
 * scripts must not use it before then.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class AIRoomsManager : MonoBehaviour
{
    public static AIRoomsManager Instance;

    [SerializeField] private ChatGptContextInfo sedeContextInfo;
    [SerializeField] private AIRoom[] aiRooms;
    [HideInInspector] public bool tourActive = false;

    private ChatGptNpc.ChatBotNpc chatBotNpc;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        chatBotNpc = ChatGptNpc.ChatGptHandler.Instance.GetComponent<ChatGptNpc.ChatBotNpc>();
    }

    private AIRoom GetRoomFromCollider(Collider collider)
    {
        // Matches by reference and returns null when no configured room uses this collider, which
        // the caller reports as false.
        return aiRooms.FirstOrDefault(room => room.roomArea == collider);
    }

    public async Task<bool> FireRoomPromptIfExists(Collider collider)
    {
        // With no tour running this returns true without acting, so only an unmatched collider
        // yields false.
        if (!tourActive)
        {
            return true;
        }

        var aiRoom = GetRoomFromCollider(collider);

        if (aiRoom == null)
        {
            return false;
        }

        chatBotNpc.StopAnswer();
        var data = await aiRoom.roomData.GetDescriptionData(true);
        var prompt = $"Ecco le informazioni sulla stanza in cui ti trovi tu e l'utente: {data.description}";

        LocomotionSimpleAgent.Instance.LockOnPosition(collider.transform.position);
        ChatGptNpc.ChatGptHandler.Instance.AddNewSystemInfo("room", prompt);
        ChatGptNpc.ChatGptHandler.Instance.SendQuestion("[room]", true, null, "Quando l'utente dice [room], tu spieghi la stanza in cui vi trovate. Non specificare il nome della sede, parla solo della stanza.");
        return true;
    }

    public void StopReply()
    {
        LocomotionSimpleAgent.Instance.UnlockMovement();
        LocomotionSimpleAgent.Instance.ReleaseLockForLooking();
        ChatGptNpc.ChatGptHandler.Instance.RemoveSystemInfo("room");
        ChatGptNpc.ChatGptHandler.Instance.ClearPayloadCache();
    }

    public void StartTour()
    {
        tourActive = true;
    }

    public void EndTour()
    {
        tourActive = false;
    }
}

[System.Serializable]
public class AIRoom
{
    public Collider roomArea;
    public MetaversePack.Runtime.InfoboxData roomData;
}

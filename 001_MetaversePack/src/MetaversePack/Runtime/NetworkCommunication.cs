using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace MetaversePack.Runtime
{
    /// <summary>
    /// Questa classe permette la comunicazione fra due player attraverso PhotonView RPC richieste
    /// </summary>
    public class NetworkCommunication : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// The index order is used throughout the class: 0 is the mic switch, 1 is the avatar URL
        /// and 2 is the mute lock.
        /// </summary>
        private static readonly string[] CUSTOM_PROPERTIES_KEYS = new[] { "MicSwitch", "AvatarURL", "MuteLock"};
        private static readonly string[] CUSTOM_ROOM_PROPERTIES_KEYS = new[] { "MuteLockedPlayers"};

        protected static PhotonView LocalPhotonView;
        
        protected void Awake()
        {
            // Missing keys are seeded with null in the local table only. This does not send them
            // to other players.
            foreach (var key in CUSTOM_PROPERTIES_KEYS)
            {
                if (!PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
                {
                    PhotonNetwork.LocalPlayer.CustomProperties.Add(key, null);
                }
            }
        }

        public static void SetPhotonView(PhotonView photonView)
        {
            LocalPhotonView = photonView;
        }

        /// <summary>
        /// Invia le coordinate di una mano agli altri giocatori
        /// </summary>
        /// <param name="rightHand">Se vero, mano destra, se falso, mano sinistra</param>
        /// <param name="lastPos">Ultima posizione della mano</param>
        public static void sendHandPosInfo(bool rightHand, Vector3 lastPos, PhotonView photonView)
        {
            // Sending is forced right away instead of waiting for the next network tick, so hand
            // positions arrive with less delay.
            photonView.RpcSecure("UpdateHandInfo", RpcTarget.Others, true, rightHand, lastPos, photonView.Owner.UserId);
            PhotonNetwork.SendAllOutgoingCommands();
        }

        /// <summary>
        /// Invia lo stato del proprio microfono agli altri giocatori
        /// </summary>
        /// <param name="state">Se vero, mute, se falso unmute</param>
        public static void SendSpeakerSwitch(bool state, PhotonView photonView)
        {
            // The mic state is stored as a player property for players who join later. It is also
            // sent as an RPC so players already in the room get it at once.
            SetLocalClientMicSwitch(state);
            photonView.RpcSecure("UpdateSpeakerSwitch", RpcTarget.Others, true, state);
            PhotonNetwork.SendAllOutgoingCommands();
        }

        /// <summary>
        /// Imposta il valore della chiave mutato di tutti gli utenti nella stanza
        /// </summary>
        public static void SetAllRoomMute(bool state)
        {
            var room = PhotonNetwork.CurrentRoom;
            var hash = new Hashtable();
            // The room-wide mute uses the same "MuteLock" key as the player properties, but it is
            // written to the room's properties.
            hash.Add(CUSTOM_PROPERTIES_KEYS[2], state);
            room.SetCustomProperties(hash);
        }

        /// <summary>
        /// Se true la stanza è bloccata al mute, se false chiunque può parlare
        /// </summary>
        public static bool GetAllRoomMute()
        {
            // A missing key counts as not muted. A value that is not a bool would throw on the
            // cast.
            return PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS[2], out var propertyValue) && (bool)propertyValue;
        }

        /// <summary>
        /// Imposta lo stato del proprio microfono come visibile agli altri giocatori
        /// </summary>
        public static void SetLocalClientMicSwitch(bool state)
        {
            var client = PhotonNetwork.LocalPlayer;
            var hash = new Hashtable();
            hash.Add(CUSTOM_PROPERTIES_KEYS[0], state);
            client.SetCustomProperties(hash);
        }
        
        /// <summary>
        /// Recupera lo stato del proprio microfono come visibile agli altri giocatori
        /// </summary>
        public static bool GetLocalClientMicSwitch()
        {
            return PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS[0], out var propertyValue) && propertyValue is true;
        }

        public static bool GetClientMicSwitch(Photon.Realtime.Player player)
        {
            return player.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS[0], out var propertyValue) && propertyValue is true;
        }

        /// <summary>
        /// Imposta lo stato locale forzato del proprio microfono per la stanza corrente
        /// </summary>
        public static void SetLocalClientMicLockSwitch(bool state)
        {
            //Salviamo nel local storage che in questa stanza il mute è forzato
            if (!int.TryParse(PhotonNetwork.CurrentRoom.Name, out var roomId))
            {
                return;
            }

            //Ottieni il dizionario completo dal PlayerPrefs
            Dictionary<string, bool> currentValues;
            if (PlayerPrefs.HasKey(CUSTOM_PROPERTIES_KEYS[2]))
            {
                // The stored format is what string.Join gives for a dictionary's pairs, for
                // example "[12, True];[40, False]". The brackets are removed and the text is split
                // on commas. Trim removes the space before the value. Two entries with the same
                // room key would throw in ToDictionary.
                currentValues = PlayerPrefs.GetString(CUSTOM_PROPERTIES_KEYS[2]).Split(";", System.StringSplitOptions.RemoveEmptyEntries).Select(part => part.Replace("[", "").Replace("]", "").Split(",", System.StringSplitOptions.RemoveEmptyEntries)).ToDictionary(split => split[0], split => split[1].ToUpper().Trim() == "TRUE");

                // Modifica il valore associato all'ID desiderato
                currentValues[PhotonNetwork.CurrentRoom.Name] = state;

                // Salva nuovamente il dizionario in PlayerPrefs come stringa
                var serializedData = string.Join(";", currentValues);
                PlayerPrefs.SetString(CUSTOM_PROPERTIES_KEYS[2], serializedData);
            }
            else
            {
                Dictionary<string, bool> currentValuesTemp = new Dictionary<string, bool>
                {
                    [PhotonNetwork.CurrentRoom.Name] = state
                };

                // Salva nuovamente il dizionario in PlayerPrefs come stringa
                var serializedData = string.Join(";", currentValuesTemp);
                PlayerPrefs.SetString(CUSTOM_PROPERTIES_KEYS[2], serializedData);
            }

        }

        public static bool GetLocalClientMicLockSwitch(string userId)
        {
            return GetRoomMuteLockPlayer(userId);
        }

        /// <summary>
        /// Imposta le chiavi di tutti gli utenti nei proprietà della stanza
        /// </summary>
        public static void SetRoomMuteLockPlayers(Dictionary<string, bool> newValues)
        {
            // The mute-lock map is kept only for rooms with numeric names, the same as the local
            // storage.
            if (!int.TryParse(PhotonNetwork.CurrentRoom.Name, out var roomId))
            {
                return;
            }

            if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_ROOM_PROPERTIES_KEYS[0],
                    out var mutesState))
            {
                // A copy of the stored dictionary is merged with the new entries and then written
                // back whole, only while the room still holds the map that was read, so a
                // concurrent write by another player is not overwritten. New values overwrite
                // existing entries for the same user ID.
                var dictionary = new Dictionary<string, bool>((Dictionary<string, bool>)mutesState);
                foreach (var key in newValues.Keys)
                {
                    dictionary[key] = newValues[key];
                }

                var room = PhotonNetwork.CurrentRoom;
                var hash = new Hashtable();
                hash.Add(CUSTOM_ROOM_PROPERTIES_KEYS[0], dictionary);
                room.SetCustomProperties(hash, new Hashtable { { CUSTOM_ROOM_PROPERTIES_KEYS[0], mutesState } });
            }
            else
            {
                var room = PhotonNetwork.CurrentRoom;
                var hash = new Hashtable();
                hash.Add(CUSTOM_ROOM_PROPERTIES_KEYS[0], newValues);
                room.SetCustomProperties(hash);
            }

        }

        public static bool GetRoomMuteLockPlayer(string userId)
        {
            // In rooms whose name is not numeric, no player is ever reported as locked.
            if (!int.TryParse(PhotonNetwork.CurrentRoom.Name, out var roomId))
            {
                return false;
            }

            if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_ROOM_PROPERTIES_KEYS[0],
                    out var mutesState))
            {
                var dictionary = (Dictionary<string, bool>)mutesState;

                if (dictionary.TryGetValue(userId, out bool isMuted))
                {
                    return isMuted;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Invia agli altri giocatori della sala l'evento forzato di mute
        /// </summary>
        public static void SendForceMuteUnmute(bool state, PhotonView photonView)
        {
            // The RPC acts at once for players in the room. The room property below keeps the lock
            // for players who join later.
            photonView.RpcSecure("ReceiveForceMuteUnmute", RpcTarget.Others, true, state);

            var ownerMuteLock = new Dictionary<string, bool>()
            {
                {photonView.Owner.UserId, state}
            };
            SetRoomMuteLockPlayers(ownerMuteLock);
        }

        /// <summary>
        /// Metodo per inviare le informazioni dell'avatar agli altri giocatori
        /// </summary>   
        public static void SendAvatarArmatureData(byte[] data, PhotonView photonView)
        {
            photonView.RpcSecure("ReceiveAvatarArmatureData", RpcTarget.Others, true, data);
        }

        /// <summary>
        /// Metodo per inviare le informazioni animator del proprio avatar
        /// </summary>
        public static void SendAvatarAnimatorInfo(Hashtable data, PhotonView photonView)
        {
            photonView.RpcSecure("ReceiveAvatarAnimatorInfo", RpcTarget.Others, true, data);
        } 


        public static void SendArmatureState(Quaternion headRotation, PhotonView photonView)
        {
            photonView.RpcSecure("ReceiveArmatureState", RpcTarget.Others, true, headRotation);
        }

        /// <summary>
        /// Metodo per inviare il nome di un trigger per l'animazione
        /// </summary>
        public static void SendAnimatorTrigger(string triggerName)
        {
            // This uses the view registered through SetPhotonView, so it must have been called
            // before this.
            LocalPhotonView.RpcSecure("ReceiveAnimatorTrigger", RpcTarget.Others, true, triggerName);
        }

        public static void SaveAvatarURL(string url)
        {
            var client = PhotonNetwork.LocalPlayer;
            var hash = new Hashtable();
            hash.Add(CUSTOM_PROPERTIES_KEYS[1], url);
            client.SetCustomProperties(hash);
        }

        public static string GetAvatarURL(Photon.Realtime.Player user)
        {
            // A player who never saved a URL (or has only the null that Awake seeds) gets the
            // default avatar.
            if (!user.CustomProperties.ContainsKey(CUSTOM_PROPERTIES_KEYS[1]))
            {
                return AvatarLoaderUtility.defaultAvatarUrl;
            }
            else
            {
                return user.CustomProperties[CUSTOM_PROPERTIES_KEYS[1]]?.ToString() ?? AvatarLoaderUtility.defaultAvatarUrl;
            }
        }
    }
}

using Photon.Pun;
using UnityEngine;

namespace MetaversePack.Runtime
{
    /// <summary>
    /// Classe che gestisce la presenza del giocatore in spazi fuori dalla mappa, in questo caso riporta il player all'inizio.
    /// </summary>
    public class OutOfMapManager : MonoBehaviour
    {
        PlayerSpawner playerSpawner;
        void Start()
        {
            // The spawner is looked up once, so this object must sit under a PlayerSpawner.
            playerSpawner = GetComponentInParent<PlayerSpawner>();
        }
        private void OnTriggerEnter(Collider other)
        {
            // Only the local player's own avatar is respawned. Each client handles the avatar it
            // owns.
            if (other.GetComponent<PhotonView>()?.IsMine == true)
            {
                playerSpawner.Respawn();
            }
        }
    }
}

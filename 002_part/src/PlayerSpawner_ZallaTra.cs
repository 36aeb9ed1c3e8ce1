/*
 * After the base spawner creates playerObj, removes its PlayerUIManager_ZallaTra object and
 * registers its Player_ZallaTra with ConnectionStabilizer.
 */
using ReadyPlayerMe.Core;
using UnityEngine;

public class PlayerSpawner_ZallaTra : MetaversePack.Runtime.PlayerSpawner
{
    protected override void Start()
    {
        base.Start();
        Destroy(playerObj.GetComponentInChildren<PlayerUIManager_ZallaTra>().gameObject);
        
        MetaversePack.Runtime.ConnectionStabilizer.player = playerObj.GetComponent<Player_ZallaTra>();
    }
}

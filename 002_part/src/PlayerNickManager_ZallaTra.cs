/*
 * Skips saving the nickname when it equals the tutor code; any other nickname is saved by the
 * base.
 */
using MetaversePack.Runtime;
using Photon.Pun;
using UnityEngine;

public class PlayerNickManager_ZallaTra : PlayerNickManager
{
    public override void SavePlayerNickname()
    {
        if (nicknameField.text == LoginMenu_ZallaTra.TUTOR_CODE) 
        {
            return;
        }

        base.SavePlayerNickname();
    }
}

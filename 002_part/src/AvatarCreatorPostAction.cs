using MetaversePack.Runtime;
using Photon.Pun;
using ReadyPlayerMe.Samples.AvatarCreatorWizard;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Script che gestisce le azioni da fare al termine della creazione dell'avatar
/// </summary>
public class AvatarCreatorPostAction : MonoBehaviour
{
    [SerializeField] private AvatarCreatorStateMachine avatarCreatorStateMachine;

    void Start()
    {
        //Aggiunge a tutti i pulsanti e input_field il component per la gestione dell'hover per la vr
        var inputFields = FindObjectsByType<TMP_InputField>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // Includes inactive objects so hidden panels also get XR hover; objects created after
        // Start do not.
        foreach (var field in inputFields)
        {
            field.gameObject.AddComponent<HoverControllerXR>();
        }

        var buttons = FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var button in buttons)
        {
            button.gameObject.AddComponent<HoverControllerXR>();
        }
    }

    private void OnEnable()
    {
        avatarCreatorStateMachine.AvatarSaved += OnAvatarSaved;
    }

    private void OnDisable()
    {
        avatarCreatorStateMachine.AvatarSaved -= OnAvatarSaved;
    }

    private void OnAvatarSaved(string avatarId)
    {
        // The URL and message are set before disconnecting and reloading scene 0, so both already
        // exist when the first scene loads again.
        avatarCreatorStateMachine.gameObject.SetActive(false);

        //salva l'url del nuovo avatar e forza la disconnessione per il reload della scena
        AvatarLoaderUtility.SetNewAvatarURL($"https://models.readyplayer.me/{avatarId}.glb");
        ConnectionStabilizer.errorText = "Nuovo avatar impostato";
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene(0);

    }


}

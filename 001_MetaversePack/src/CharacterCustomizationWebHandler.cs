/*
 * Lets the user choose an avatar in one of three ways: enter a six-character short code, open the
 * external editor, or take the default avatar. Each successful path stores the avatar reference
 * through AvatarLoaderUtility and reloads scene 0. A typed code is checked by actually loading it,
 * and the input field and button stay locked until that load succeeds or fails.
 */
using MetaversePack.Runtime;
using TMPro;
using ReadyPlayerMe;
using UnityEngine;
using ReadyPlayerMe.Core;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class CharacterCustomizationWebHandler : MonoBehaviour
{
    GameObject avatar;
    [SerializeField] GameObject shortCodeUi;
    [SerializeField] GameObject errorArea;
    [SerializeField] TMP_InputField inputAvatarCode;
    [SerializeField] Button continueButton;

    void Start()
    {
        shortCodeUi.SetActive(true);
        // A previously linked code is prefilled only when it has six characters, the same length
        // SetShortCode accepts.
        if (AvatarLoaderUtility.IsAvatarLinked(out var code))
            if (code.Length == 6)
                GetComponentInChildren<TMP_InputField>().text = code;
    }

    // The character editor connects to this script via the OpenURL function and passes a custom parameter called id
    void OnAvatarCreated(string url)
    {
        AvatarLoaderUtility.SetNewAvatarURL(url);
        SceneManager.LoadScene(0);
    }


    public void SetShortCode(TMP_InputField input)
    {
        //Check if shortcode is correct

        inputAvatarCode.interactable = false;
        continueButton.interactable = false;

        // For example, "AB12CD" passes, while "ab12cd" or a five-character code goes straight to
        // the error branch without any load request.
        var shortCode = input.text;
        // Every character must be an uppercase letter or a digit.
        if (shortCode.Length == 6 && Regex.IsMatch(shortCode, @"^[A-Z0-9]+$"))
        {
            AvatarObjectLoader avatarLoader = new AvatarObjectLoader(true);
            avatarLoader.OnCompleted += (_, args) =>
            {
                // The loaded model only serves to prove the code resolves, so it is destroyed
                // before the scene reloads.
                Destroy(args.Avatar);

                AvatarLoaderUtility.SetNewAvatarURL(shortCode);
                SceneManager.LoadScene(0);
            };
            avatarLoader.OnFailed += (_, args) =>
            {
                // Only metadata and short-code failures show the message; any other failure type
                // just unlocks the input so the user can retry.
                switch (args.Type)
                {
                    case FailureType.MetadataDownloadError:
                    case FailureType.ShortCodeError:
                        errorArea.GetComponent<CanvasGroup>().alpha = 1;
                        errorArea.GetComponentInChildren<TMP_Text>().text = "Inserire uno shortcode valido (lo shortcode inserito non corrisponde a nessun avatar)";
                        break;
                }
                inputAvatarCode.interactable = true;
                continueButton.interactable = true;
            };
            avatarLoader.LoadAvatar(shortCode);
        }
        else
        {
            errorArea.GetComponent<CanvasGroup>().alpha = 1;
            errorArea.GetComponentInChildren<TMP_Text>().text = "Inserire uno shortcode valido (lo shortcode è composto da 6 caratteri alfanumerici)";
            inputAvatarCode.interactable = true;
            continueButton.interactable = true;
        }
    }


    public void OpenCharacterEditor()
    {
        Application.OpenURL("https://avatar-editor.example");
    }

    public void UseDefaultAvatar()
    {
        AvatarLoaderUtility.SetNewAvatarURL(AvatarLoaderUtility.defaultAvatarUrl);
        SceneManager.LoadScene(0);
    }

    public void BackToMenu()
    {
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene(0);
    }
}

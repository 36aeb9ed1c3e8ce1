/*
 * Drives the download UI for an Addressables bundle: a panel that holds an avviso stage and a
 * progress stage, with start and cancel buttons wired only while the component is enabled. A
 * caller shows the panel, sets a title and calls ShowDownloadDataCarrierNetworkRequest to put the
 * size prompt on screen. The start button runs StartDownload, which switches to the progress stage
 * and lets AddressablesUtility.DownloadBundle update the slider and the text. On failure the
 * avviso stage returns with the error and a retry label. On success
 * LoginMenu.Instance.ConnectToMaster is called, and the cancel button runs AbortDownload.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class AddressablesDownloadVisualHelper : MonoBehaviour
    {
        //Bundle Download
        [FormerlySerializedAs("bundleDownloadStage")]
        [Header("Pannelli")]
        [SerializeField] protected GameObject bundleDownloadPanel;
        /// <summary>
        /// Child stages toggled by SwitchPanel: after either stage is chosen, one of these is
        /// active and the other is hidden.
        /// </summary>
        [SerializeField] protected GameObject avvisoDownloadPanel;
        [SerializeField] protected GameObject downloadProgressionPanel;

        [Header("Avviso download")]
        [SerializeField] private TMP_Text bundleDownloadTitleText;
        /// <summary>
        /// Used both for the download-size prompt and for the error message after a failed
        /// download.
        /// </summary>
        [SerializeField] private TMP_Text avvisoDownloadTitleText;
        [SerializeField] private TMP_Text avvisoDownloadDescriptionText;
        /// <summary>
        /// Its child TMP_Text label is rewritten to a proceed or a retry wording; if there is no
        /// such child, the label stays as it was.
        /// </summary>
        [SerializeField] private Button startDownloadButton;
        [SerializeField] private Button cancelDownloadButton;

        [Header("Download slider")]
        [SerializeField] private Slider downloadProgressionSlider;
        [SerializeField] private TMP_Text downloadProgressionText;

        [Header("Other")]
        [Tooltip("Testo che appare quando il download è in corso. Inserire %p in corrispondenza della percentuale di download")] [TextArea]
        [SerializeField] private string downloadPercentageText;

        /// <summary>
        /// Set in Awake; with several instances, the last one awakened wins.
        /// </summary>
        public static AddressablesDownloadVisualHelper Instance { get; private set; }

        public enum DownloadStage
        {
            AvvisoDownload,
            DownloadProgression
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Listeners are added on enable and removed on disable, so a disable/enable cycle
            // never registers the handlers twice.
            startDownloadButton.onClick.AddListener(StartDownload);
            cancelDownloadButton.onClick.AddListener(AbortDownload);
        }

        private void OnDisable()
        {
            startDownloadButton.onClick.RemoveListener(StartDownload);
            cancelDownloadButton.onClick.RemoveListener(AbortDownload);
        }

        /// <summary>
        /// Show the download visual 
        /// </summary>
        public void ShowBundleDownload()
        {
            bundleDownloadPanel.SetActive(true);
        }

        public void HideBundleDownload()
        {
            bundleDownloadPanel.SetActive(false);
        }

        public void SetDownloadBundleTitle(string title)
        {
            bundleDownloadTitleText.text = title;
        }

        /// <summary>
        /// Shows one stage and hides the other. The default branch leaves both panels as they are.
        /// </summary>
        public void SwitchPanel(DownloadStage stage)
        {
            switch (stage)
            {
                case DownloadStage.AvvisoDownload:
                    avvisoDownloadPanel.SetActive(true);
                    downloadProgressionPanel.SetActive(false);
                    break;
                case DownloadStage.DownloadProgression:
                    avvisoDownloadPanel.SetActive(false);
                    downloadProgressionPanel.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Preliminary message when user is trying to enter in a room but is not connected to Wi-Fi
        /// </summary>
        /// <param name="downloadSize">Size in MB of the download</param>
        public void ShowDownloadDataCarrierNetworkRequest(float downloadSize)
        {
            // Sets a fixed title and a description with the size formatted to two decimals, so
            // 12.3456 MB shows as 12.35.
            avvisoDownloadTitleText.text = "Download richiesto";
            avvisoDownloadDescriptionText.text =
                $"Per accedere a questa stanza è necessario scaricare {downloadSize:F2} MB.\n" +
                $"Si consiglia di connettersi a una rete wifi prima di continuare. Avviare comunque il download?";
            // Puts the proceed wording back on the start button, replacing the retry label that
            // StartDownload sets after a failure.
            TMP_Text buttonText = startDownloadButton.GetComponentInChildren<TMP_Text>();
            if (buttonText != null)
            {
                buttonText.text = "Procedi";
            }

            SwitchPanel(DownloadStage.AvvisoDownload);
        }

        #region Resource Download (with start and stop)

        /// <summary>
        /// Download bundle from Addressables. Displays a visual of the download progression
        /// </summary>
        public async void StartDownload()
        {
            // The stage switch happens before the await, so the progress panel is visible while
            // DownloadBundle polls.
            SwitchPanel(DownloadStage.DownloadProgression);
            // Resets the text to the pattern each time, because DownloadBundle overwrites it with
            // percentages and reads it back as the pattern on the next call.
            downloadProgressionText.text = downloadPercentageText;
            AddressablesDownloadResult result =
                await AddressablesUtility.DownloadBundle(ConnectionStabilizer.activeSceneName, downloadProgressionText,
                    downloadProgressionSlider);
            // DownloadBundle leaves the handle open on success, so releasing its result here is
            // the caller's job.
            Addressables.Release(result.Result);
            if (!string.IsNullOrEmpty(result.Error))
            {
                SwitchPanel(DownloadStage.AvvisoDownload);
                avvisoDownloadTitleText.text = "Errore di caricamento";
                // An error text containing RemoteProviderException gets a generic try-again-later
                // message; any other error is shown verbatim.
                if (result.Error.Contains("RemoteProviderException"))
                {
                    avvisoDownloadDescriptionText.text =
                        "Si è verificato un errore nel download dei pacchetti. Riprovare più tardi.";
                }
                else
                {
                    avvisoDownloadDescriptionText.text = result.Error;
                }

                // Both buttons are reactivated, so the user can either run StartDownload again or
                // cancel.
                startDownloadButton.gameObject.SetActive(true);
                cancelDownloadButton.gameObject.SetActive(true);
                TMP_Text buttonText = startDownloadButton.GetComponentInChildren<TMP_Text>();
                if (buttonText != null)
                {
                    buttonText.text = "Riprova";
                }
            }
            else
            {
                LoginMenu.Instance.ConnectToMaster();
            }
        }

        public void AbortDownload()
        {
            // With a stored lastLevelInfo, the level is prepared again through LoginMenu.
            // Otherwise Photon is disconnected and the login screen goes back to Access.
            if (ConnectionStabilizer.lastLevelInfo != null)
            {
                LoginMenu.Instance.PrepareLevel(ConnectionStabilizer.lastLevelInfo);
            }
            else
            {
                Photon.Pun.PhotonNetwork.Disconnect();
                LoginMenu.Instance.SwitchLoginScreen(LoginScreen.Access);
            }
        }

        #endregion
    }
}

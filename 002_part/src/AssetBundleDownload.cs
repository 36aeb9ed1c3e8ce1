/*
 * Loads a GameObject through Addressables by asset name as soon as the component wakes and shows
 * progress or error text on a loading panel. On success it instantiates the result under this
 * transform and fades the panel out when that finishes. Any failure re-enables a retry button that
 * reruns DownloadAssetBundle, and OnDestroy releases the last handle. Web errors come from a
 * RemoteProviderException in the failure's exception chain. Two helpers read a bundle's value from
 * a line-based registry and add or replace entries in localCrcReg.txt under the persistent data
 * path.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using TMPro;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AssetBundleDownload : MonoBehaviour
{
    private string debugText;

    AssetBundle assetBundle;
    [SerializeField] string bundleName;
    [SerializeField] string assetName;

    [Header("Loading Panel")]
    [SerializeField] CanvasGroup panelCanvasGroup;
    [SerializeField] TMP_Text infoText;
    [SerializeField] GameObject buttonRetry;
    void Awake()
    {
        DownloadAssetBundle();
    }

    void OnDisable()
    {
        try
        {
            assetBundle.Unload(true);
        }
        catch { }
    }

    void OnDestroy()
    {
        Addressables.Release(opHandle);
    }

    void OnGUI()
    {
        // Draws debugText at the top-left in a 15-point font on every GUI pass, separate from the
        // panel's infoText.
        GUIStyle fattoGrande = new GUIStyle();
        fattoGrande.fontSize = 15;
        GUI.Label(new Rect(20, 20, 500, 600), debugText, fattoGrande);
    }

    private AsyncOperationHandle<GameObject> opHandle;
    /// <summary>
    /// Async void: exceptions are not observable by a caller; a retry releases the earlier handle
    /// before opHandle is replaced.
    /// </summary>
    public async void DownloadAssetBundle()
    {
        buttonRetry.SetActive(false);
        SetInfoText("Attesa download...");
        
        if (opHandle.IsValid()) Addressables.Release(opHandle);
        opHandle = Addressables.LoadAssetAsync<GameObject>(assetName);
        // Completed fires before the polling loop sees IsDone: a web error's message set here is
        // kept, and the Failed branch below covers the other failures.
        opHandle.Completed += (AsyncOperationHandle<GameObject> handle) =>
        {
            // This is null for a success or for a failure without a web request error, so those
            // cases leave the text set by the polling loop and the Failed branch.
            string error = RemoteProviderExceptionWebRequestResultError(opHandle);
            if (string.IsNullOrEmpty(error))
                return;

            switch (error)
            {
                case "Out of memory":
                    SetInfoText("Spazio disponibile del dispositivo esaurito. Liberare spazio nel dispositivo e riprovare.");
                    buttonRetry.SetActive(true);
                    break;
                case "No Internet Connection":
                    SetInfoText("È richiesta una connessione Internet per poter procedere. Collegarsi a una rete e riprovare.");
                    buttonRetry.SetActive(true);
                    break;

                default:
                    SetInfoText($"Si è verificato un errore di rete. Non è stato possibile scaricare l'asset. ({error})");
                    buttonRetry.SetActive(true);
                    break;
            }
        };

        while (!opHandle.IsDone)
        {
            // PercentComplete runs from 0 to 1, and the int cast truncates, so 0.457 shows as 45%.
            SetInfoText($"Download in corso... {(int)(opHandle.PercentComplete*100)}%");
            // Yields instead of blocking, so the progress text can refresh between polls.
            await System.Threading.Tasks.Task.Yield();
        }

        if (opHandle.Status == AsyncOperationStatus.Succeeded)
        {
            SetInfoText("Ultimi ritocchi...");
            // InstantiateAsync returns an AsyncOperation, and the panel fades out only once
            // instantiation completes, not when the download ends.
            InstantiateAsync(opHandle.Result, transform).completed += (AsyncOperation operation) => FadePanel(false);
        }
        else if (opHandle.Status == AsyncOperationStatus.Failed && string.IsNullOrEmpty(RemoteProviderExceptionWebRequestResultError(opHandle)))
        {
            SetInfoText("Si è verificato un errore di rete. Non è stato possibile scaricare l'asset.");
            buttonRetry.SetActive(true);
        }
    }
    internal static string RemoteProviderExceptionWebRequestResultError(AsyncOperationHandle fromHandle)
    {
        // Walks the inner-exception chain and returns the first RemoteProviderException's web
        // error. It returns null if the handle did not fail or no such exception is found.
        if (fromHandle.Status == AsyncOperationStatus.Failed)
        {
            Exception exception = fromHandle.OperationException;
            while(exception != null)
            {
                if(exception is UnityEngine.ResourceManagement.Exceptions.RemoteProviderException)
                {
                    UnityEngine.ResourceManagement.Exceptions.RemoteProviderException remoteException = exception as UnityEngine.ResourceManagement.Exceptions.RemoteProviderException;
                    return remoteException.WebRequestResult.Error;
                }
                exception = exception.InnerException;
            }
        }
        return null;
    }

    async Task<string> FindBundleInReg(string pathToReg, bool useWWW = false)
    {
        string regContent = "";

        // With useWWW the registry is fetched through UnityWebRequest and awaited by the
        // AsyncOperation extension. Otherwise pathToReg is read directly as a local file.
        if (useWWW)
        {
            using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(pathToReg))
            {
                await www.SendWebRequest();
                
                regContent = www.downloadHandler.text;
            }
        }
        else
        {
            System.IO.StreamReader streamReader = new System.IO.StreamReader(pathToReg);
            regContent = streamReader.ReadToEnd();
            streamReader.Close();
        }

        // Takes the text from the first occurrence of bundleName up to the next newline and
        // returns the part between the first and second colon. For example, "myBundle:1234\n"
        // yields "1234". It returns null when the name, or a newline after it, is missing.
        int startReg = regContent.IndexOf(bundleName, StringComparison.Ordinal);
        if (startReg != -1)
        {
            int endReg = regContent.IndexOf("\n", startReg, StringComparison.Ordinal);
            if (endReg != -1)
                return regContent.Substring(startReg, endReg - startReg).Split(":")[1];
        }
        return null;
    }

    void WriteNewToLocalCrcReg(string newValue, string oldValue = null)
    {
        // The file must already exist, because StreamReader throws when it is missing.
        var reader = new System.IO.StreamReader(Application.persistentDataPath + "/localCrcReg.txt");
        var data = reader.ReadToEnd();
        reader.Close();
        
        // Replaces every occurrence of oldValue with newValue when oldValue is given and present.
        // Otherwise newValue is appended as its own line, e.g. "a:1\n" becomes "a:1\nb:2\n".
        if (!string.IsNullOrEmpty(oldValue) && data.Contains(oldValue))
        {
            data = data.Replace(oldValue, newValue);
        }
        else
        {
            data = data + newValue + "\n";
        }

        // Passing false overwrites the file, since data already holds the complete updated
        // content.
        var writer = new System.IO.StreamWriter(Application.persistentDataPath + "/localCrcReg.txt", false);
        writer.Write(data);
        writer.Close();
    }

    private void SetInfoText(string text)
    {
        infoText.SetText(text);
    }

    private void FadePanel(bool fadeIn)
    {
        NormelorUtility.Utility.FadeCanvasGroup(panelCanvasGroup, fadeIn ? 1 : 0, 0.2f, this, false, fadeIn);
    }
}

/*
 * Wraps Addressables calls in awaitable tasks that poll each handle with Task.Yield until it is
 * done. Each call first initializes Addressables if no resource locator is registered yet.
 * AddressableResourceExists asks every locator for a key, IsDownloadRequired returns the download
 * size, and DownloadBundle downloads a key's dependencies while writing progress to an optional
 * text and slider. Failures are reported in the Error field of small result classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MetaversePack.Runtime
{
    public class AddressablesDownloadResult
    {
        /// <summary>
        /// Holds the download handle's Result on success, which the caller must release; it stays
        /// null on failure.
        /// </summary>
        public object Result;
        /// <summary>
        /// Null on success; on failure it holds the operation exception's ToString text.
        /// </summary>
        public string Error;
    }

    public class AddressablesDownloadInfo
    {
        /// <summary>
        /// Bytes reported by GetDownloadSizeAsync. It stays 0 when an error occurs, so
        /// DownloadRequired is then false.
        /// </summary>
        public long DownloadSize;
        public string Error;
        public bool DownloadRequired => DownloadSize > 0;
    }

    public class AddressablesUtility
    {
        /// <summary>
        /// Initializes addressables if needed
        /// </summary>
        public static async Task InitializeAddressables()
        {
            //Inizializzazione Addressables
            if (Addressables.ResourceLocators.ToArray().Length == 0)
            {
                // Initialization runs only while ResourceLocators is empty, so once a locator is
                // registered, later calls pass straight through.
                AsyncOperationHandle<IResourceLocator> initAddressablesOp = Addressables.InitializeAsync();
                while (!initAddressablesOp.IsDone)
                {
                    await Task.Yield();
                }
            }
        }

        /// <summary>
        /// Checks if a certain Addressables resource exists in the build
        /// </summary>
        ///<param name="key">Bundle Key or Address</param>
        public static async Task<bool> AddressableResourceExists(object key, Type type)
        {
            //Inizializzazione Addressables
            await InitializeAddressables();

            // Returns true at the first locator that finds the key for the given type; if no
            // locator matches, the result is false.
            foreach (IResourceLocator locator in Addressables.ResourceLocators)
            {
                if (locator.Locate(key, type, out IList<IResourceLocation> currentLocation))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves the download size for a certain key
        /// </summary>
        public static async Task<AddressablesDownloadInfo> IsDownloadRequired(object key)
        {
            //Inizializzazione Addressables
            await InitializeAddressables();

            AddressablesDownloadInfo downloadInfo = new AddressablesDownloadInfo();
            AsyncOperationHandle<long> sizeAsyncOp;
            try
            {
                // Wrapped so that an InvalidKeyException thrown when the operation starts becomes
                // an Error of "Invalid key".
                sizeAsyncOp = Addressables.GetDownloadSizeAsync(key);
            }
            catch (InvalidKeyException)
            {
                downloadInfo.Error = "Invalid key";
                return downloadInfo;
            }

            while (!sizeAsyncOp.IsDone)
            {
                await Task.Yield();
            }

            // A failed operation is logged and released, and DownloadSize is left at 0.
            if (sizeAsyncOp.Status == AsyncOperationStatus.Failed)
            {
                downloadInfo.Error = sizeAsyncOp.OperationException.ToString();
                Debug.LogError(sizeAsyncOp.OperationException);
                Addressables.Release(sizeAsyncOp);
                return downloadInfo;
            }

            downloadInfo.DownloadSize = sizeAsyncOp.Result;
            // The handle is released after its value is copied out, since nothing else holds it.
            Addressables.Release(sizeAsyncOp);

            return downloadInfo;
        }

        /// <summary>
        /// Download a bundle asset with the possibility of visualizing a progression panel
        /// </summary>
        /// <param name="key">the key associated to the asset bundle</param>
        /// <param name="percentage">percentage text visual</param>
        /// <param name="slidersPercentage">sliders percentage visual</param>
        /// <returns>object result</returns>
        public static async Task<AddressablesDownloadResult> DownloadBundle(object key, TMP_Text percentage = null,
            Slider slidersPercentage = null)
        {
            //Inizializzazione Addressables
            await InitializeAddressables();

            string percInfoPattern = "";
            if (percentage != null)
            {
                percInfoPattern = percentage.text;
                // The marker is appended when missing, so a pattern of "Loading" becomes "Loading
                // %p" and shows as "Loading 44%".
                if (!percInfoPattern.Contains("%p"))
                {
                    percInfoPattern += " %p";
                }
            }

            // The handle is not auto-released: a failed download releases it here, otherwise the
            // caller must release the result, as StartDownload does.
            AsyncOperationHandle downloadAsyncOp = Addressables.DownloadDependenciesAsync(key, false);
            // On each frame the percent from GetDownloadStatus, a value from 0 to 1, is written
            // twice: the text gets it times 100 and rounded, and the slider gets the raw fraction
            // without firing its onValueChanged listeners.
            while (!downloadAsyncOp.IsDone)
            {
                if (percentage)
                {
                    percentage.text = percInfoPattern.Replace("%p",
                        Mathf.RoundToInt(downloadAsyncOp.GetDownloadStatus().Percent * 100f) + "%");
                }

                if (slidersPercentage)
                {
                    slidersPercentage.SetValueWithoutNotify(downloadAsyncOp.GetDownloadStatus().Percent);
                }

                await Task.Yield();
            }

            AddressablesDownloadResult result = new AddressablesDownloadResult();

            if (downloadAsyncOp.Status == AsyncOperationStatus.Failed)
            {
                // The exception's full ToString text becomes Error, which StartDownload scans for
                // RemoteProviderException.
                result.Error = downloadAsyncOp.OperationException.ToString();
                Addressables.Release(downloadAsyncOp);
                return result;
            }

            result.Result = downloadAsyncOp.Result;
            return result;
        }
    }
}

using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace MetaversePack.Runtime
{
    public class AddressablesSceneInstanciate : MonoBehaviour
    {
        GameObject sceneAsset;
        GameObject sceneScriptAsset;

        /// <summary>
        /// The room name doubles as the Addressables key, so each room needs a scene asset and a "
        /// ScriptAssets Runtime" asset under matching addresses.
        /// </summary>
        async void Start()
        {
            InGameMenu.OnLoadingPanelEnter?.Invoke();
            var sceneOp = Addressables.InstantiateAsync(PhotonNetwork.CurrentRoom.Name, null, false, true);
            while (!sceneOp.IsDone)
                await System.Threading.Tasks.Task.Yield();
            sceneAsset = sceneOp.Result;
            // Destroyed while loading (the room was left): OnDestroy has already run, so what
            // finished since is released here and nothing more is loaded.
            if (!this)
            {
                OnDestroy();
                return;
            }
            // The script assets are instantiated only after the scene content, so they can find
            // what it spawned.
            sceneOp = Addressables.InstantiateAsync(PhotonNetwork.CurrentRoom.Name + " ScriptAssets Runtime", null, false, true);
            while (!sceneOp.IsDone)
                await System.Threading.Tasks.Task.Yield();
            sceneScriptAsset = sceneOp.Result;
            // The same while the script assets were loading.
            if (!this)
                OnDestroy();
            InGameMenu.OnLoadingPanelExit?.Invoke();
        }

        /// <summary>
        /// Only the instances created in Start are released; Start releases any that finish
        /// loading after this.
        /// </summary>
        void OnDestroy() 
        {
            if(sceneAsset)
                Addressables.ReleaseInstance(sceneAsset);
            if(sceneScriptAsset)
                Addressables.ReleaseInstance(sceneScriptAsset);
        }
    }
}

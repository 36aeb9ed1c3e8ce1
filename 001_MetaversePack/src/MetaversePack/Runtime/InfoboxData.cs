/*
 * Holds one infobox's settings as an asset and builds its display content. GetDescriptionData
 * first downloads JSON from textUrl and, unless onlyText is set, each image URL that JSON lists.
 * If that produces no content object, it falls back to the title, description and sprites stored
 * in the asset. Exceptions from the remote path are swallowed, so remote failures end in the local
 * fallback rather than reaching the caller.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

#endregion

namespace MetaversePack.Runtime {
    [CreateAssetMenu(fileName = "InfoboxData", menuName = "ScriptableObjects/InfoboxData", order = 2)]
    public class InfoboxData : ScriptableObject {
        /// <summary>
        /// Shape of the JSON at textUrl, read with JsonUtility, which matches fields by name.
        /// </summary>
        [Serializable]
        private class InfoboxDataTextLink {
            public string title;
            public string text;
            public string[] imagesUrls;
        }
        
        public enum BoxType {
            Info,
            Video,
        }

        public BoxType boxType;
     
        [Header("VideoBox")]
        public string videoUrl;

        [Header("Link type")] 
        public string textUrl;
        
        /// <summary>
        /// Used only when the remote text is unavailable.
        /// </summary>
        [Header("Local backup")]
        public string title;
        [TextArea] [SerializeField]
        private string description;
        public Sprite[] descriptionImages;
    

        public async Task<InfoboxDataInfoContent> GetDescriptionData(bool onlyText = false) {
            InfoboxDataInfoContent infoContent = null;
            try {
                // Null means the download failed or the title or text was empty. Malformed JSON
                // throws instead and is caught below.
                InfoboxDataTextLink textLink = await GetTextFromInfoboxDataLink(textUrl);
                if (textLink != null) {
                    infoContent = new InfoboxDataInfoContent(RemoveProblematicCharacters(textLink.title),
                        RemoveProblematicCharacters(textLink.text));
                    
                    // Once the remote text is in, the local backup is not used, even if no image
                    // download succeeds.
                    if (!onlyText && textLink.imagesUrls.Length > 0) {
                        Sprite[] availableSprites =
                            await GetImagesFromInfoboxDataLink(textLink.imagesUrls);

                        foreach (Sprite sprite in availableSprites) {
                            infoContent.images.Add(sprite);
                        }
                    }
                }
            }
            catch (Exception e) {
                
            }


            if (infoContent == null) {
                infoContent = new InfoboxDataInfoContent(title, description);
                // onlyText also leaves out the local sprites.
                if(!onlyText)
                    infoContent.images.AddRange(descriptionImages);
            }
            
            
            return infoContent;
        }

        private async Task<InfoboxDataTextLink> GetTextFromInfoboxDataLink(string url) {
            using UnityWebRequest request = (UnityWebRequest.Get(url));
            request.SetRequestHeader("Content-Type","application/json");
            UnityWebRequestAsyncOperation asyncOperation = request.SendWebRequest();

            // Polls the operation and yields between checks, so the caller is not blocked while
            // Unity completes the request.
            while (!asyncOperation.isDone) {
                await Task.Yield();
            }

            if (request.result != UnityWebRequest.Result.Success) return null;

            InfoboxDataTextLink link = JsonUtility.FromJson<InfoboxDataTextLink>(request.downloadHandler.text);
            // Both title and text must be non-empty for the remote result to count.
            if (link != null && !string.IsNullOrEmpty(link.text) && !string.IsNullOrEmpty(link.title))
                return link;

            return null;
            
        }
        
        private async Task<Sprite[]> GetImagesFromInfoboxDataLink(string[] urls) {
            List<Sprite> sprites = new List<Sprite>();

            // Downloads one after another; a failed URL is skipped and the rest still load.
            foreach (string url in urls) {
                using UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);

                UnityWebRequestAsyncOperation asyncOperation = request.SendWebRequest();

                while (!asyncOperation.isDone) {
                    await Task.Yield();
                }

                if (request.result == UnityWebRequest.Result.Success) {
                    Texture2D texture = DownloadHandlerTexture.GetContent(request);
                    sprites.Add(Create(texture));
                }
            }
            
            // Returns null, not an empty array, when no image loaded.
            if(sprites.Count > 0) return sprites.ToArray();

            return null;
        }

        internal static Sprite Create(Texture2D texture) {
            // Uses the whole texture with a centred pivot at 100 pixels per world unit.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }

        private string RemoveProblematicCharacters(string text) {
            // Drops carriage returns and tabs but keeps newlines: "a\r\nb\tc" becomes "a\nbc".
            return text.Replace("\r", "").Replace("\t", "");
        }
    }


    [Serializable]
    public class InfoboxDataInfoContent {
        public string title;
        public string description;
        public List<Sprite> images;

        public InfoboxDataInfoContent(string title, string description) {
            this.title = title;
            this.description = description;
            // Starts empty so callers can add images directly.
            images = new List<Sprite>();
        }
    }
        
}

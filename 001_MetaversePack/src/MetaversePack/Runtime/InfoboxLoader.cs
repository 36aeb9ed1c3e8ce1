/*
 * Drives an infobox panel. LoadInfobox wires the close button to the calling InfoboxTrigger, then
 * fills the panel with either a streamed video or a title, description and image carousel fetched
 * asynchronously from InfoboxData. While isOpen is set, Update turns the carousel pages
 * automatically. The RenderTexture lives in a static field, so all instances share it and each
 * video load replaces the previous one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DanielLochner.Assets.SimpleScrollSnap;
using UnityEngine.Video;


namespace MetaversePack.Runtime
{
    public class InfoboxLoader : MonoBehaviour
    {
        public GameObject infoboxPanelColliderVR = null;
        [Header("Graphic components")]
        public TMP_Text title;
        public TMP_Text description;
        public GameObject imagePrefab;
        public Button closeButton;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private SimpleScrollSnap scrollPanel;
        [field: SerializeField, Tooltip("Solo per PC")] public CanvasGroup hintButtonCG { get; private set; }
        private float timer = 0;

        [HideInInspector] public bool isOpen;

        [Header("Oculus Data")]

        [Header("Data")]
        [SerializeField] public InfoboxData infoboxData;

        [Header("Parent Objects")]
        [SerializeField] private GameObject buttonInteractionPanel;
        [SerializeField] private CanvasGroup infoboxPanel;
        [Header("")]
        [SerializeField] private Animator animator;

        private Transform cameraTransform;
        private float closeTimer = 0;
        /// <summary>
        /// Static, so a video load on any instance destroys the texture made by the last load,
        /// whichever instance made it.
        /// </summary>
        private static RenderTexture renderTexture;

        private void Awake()
        {
            // Instances on the Interaction layer lose this component, their Animator and the box
            // collider of their first child Button. Every instance then ends up on the Default
            // layer.
            if (gameObject.layer == LayerMask.NameToLayer("Interaction"))
            {
                Destroy(GetComponent<InfoboxLoader>());
                Destroy(GetComponent<Animator>());
                Destroy(GetComponentInChildren<Button>().GetComponent<BoxCollider>());
            }

            gameObject.layer = LayerMask.NameToLayer("Default");
        }

        protected virtual void Start()
        {
        }

        private void Update()
        {
            if (isOpen)
            {
                if (scrollPanel.Content.transform.childCount > 1 && infoboxData && infoboxData.boxType != InfoboxData.BoxType.Video)
                {

                    timer += Time.deltaTime;

                    // The timer resets only when a page turns, so it advances after more than 5
                    // summed seconds. For example, at 60 fps that is about 301 frames after the
                    // last turn.
                    if (timer > 5)
                    {
                        scrollPanel.GoToNextPanel();
                        timer = 0;
                    }
                }
            }
        }

        /// <summary>Stops the video player.</summary>
        internal void StopVideo() => videoPlayer.Stop();

        internal async void LoadInfobox(InfoboxData infoboxData = null, InfoboxTrigger infoboxTrigger = null)
        {
            // Clearing first stops listeners from earlier loads from stacking up. The video branch
            // adds a second listener so that closing also stops playback.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(infoboxTrigger.CloseInfobox);

            title.text = "";
            description.text = "";


            // Reads the parameter, not the field. The video branch returns before old carousel
            // pages are cleared or description data is fetched.
            if (infoboxData.boxType == InfoboxData.BoxType.Video)
            {
                videoPlayer.transform.parent.gameObject.SetActive(true);
                description.transform.parent.gameObject.SetActive(false);
                CreateAndAssignRenderTexture(infoboxData);
                closeButton.onClick.AddListener(videoPlayer.Stop);
                title.text = infoboxData.title;
                return;
            }

            videoPlayer.transform.parent.gameObject.SetActive(false);
            description.transform.parent.gameObject.SetActive(true);

            if (scrollPanel.NumberOfPanels != 0)
            {
                // Removes from the back once per existing panel, which empties the carousel before
                // the new images are added.
                for (int i = scrollPanel.NumberOfPanels; i > 0; i--)
                {
                    scrollPanel.RemoveFromBack();
                }
            }

            InfoboxDataInfoContent content = await infoboxData.GetDescriptionData(false);
            description.text = content.description;
            title.text = content.title;
            if (content.images.Count > 0)
            {
                foreach (Sprite sprite in content.images)
                {
                    // Sets the prefab's first child Image to each sprite just before passing the
                    // prefab to AddToBack, giving one page per sprite.
                    imagePrefab.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = sprite;
                    scrollPanel.AddToBack(imagePrefab);
                }
            }
        }

        private void CreateAndAssignRenderTexture(InfoboxData infoboxData)
        {
            Destroy(renderTexture);
            renderTexture = null;

            // 1280x720 with a 24-bit depth buffer. The same texture is both the player's target
            // and the RawImage's display texture.
            renderTexture = new RenderTexture(1280, 720, 24);

            videoPlayer.url = infoboxData.videoUrl;
            videoPlayer.targetTexture = renderTexture;
            videoPlayer.GetComponent<RawImage>().texture = renderTexture;
            videoPlayer.Play();
        }
    }
}

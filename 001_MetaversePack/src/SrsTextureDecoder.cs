/*
 * Shows the texture from the first SrsPlayer found in the scene on an optional RawImage and
 * MeshRenderer. It listens for that player's texture-ready event only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SrsTextureDecoder : MonoBehaviour
{
    /// <summary>
    /// The default of -1,-1 flips the mesh texture on both axes.
    /// </summary>
    [SerializeField] private Vector2 meshRendererTextureScale = new Vector2(-1, -1);
    
    private SrsPlayer srsPlayerServer;
    [field: SerializeField] public RawImage rawImage { get; private set; }
    [field: SerializeField] public MeshRenderer meshRenderer { get; private set; }

    private Texture texture;

    private void Awake()
    {
        srsPlayerServer = FindObjectOfType<SrsPlayer>();
    }

    private void OnEnable()
    {
        if (!srsPlayerServer) return;
        srsPlayerServer.OnTextureReadyEvent += ApplyTextureToObject;
    }
    private void OnDisable()
    {
        if (!srsPlayerServer) return;
        srsPlayerServer.OnTextureReadyEvent -= ApplyTextureToObject;
    }

    /// <summary>
    /// A null argument reapplies the last stored texture. Reading material gives this renderer its
    /// own material instance.
    /// </summary>
    public void ApplyTextureToObject(Texture tex = null)
    {
        if (tex != null)
            texture = tex;

        if (rawImage)
        {
            rawImage.texture = texture;
        }

        if (meshRenderer)
        {
            meshRenderer.material.SetTextureScale("_MainTex", meshRendererTextureScale);
            meshRenderer.material.mainTexture = texture;
        }
    }
}

// Stand-in for Unity's rendering types: Camera (perspective rays), Renderer, MeshRenderer,
// SkinnedMeshRenderer, Mesh, Material, Texture, Texture2D (size from PNG/JPEG headers),
// RenderTexture, Sprite, LODGroup and LOD. Nothing is drawn; they keep state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera: field of view, enable flag, screen rays.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;
        /// <summary>Texture rendered into instead of the screen.</summary>
        public RenderTexture targetTexture { get; set; }
        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>First enabled, active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        /// <summary>Ray from the near plane (0.3) through a screen point (pixels, origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = Math.Max(1, PixelWidth), h = Math.Max(1, PixelHeight);
            Vector3 local = new Vector3((2f * pos.x / w - 1f) * t * w / h, (2f * pos.y / h - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * 0.3f, dir);
        }
    }

    /// <summary>Base of renderers: enabled flag and materials.</summary>
    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        /// <summary>Whether the renderer draws.</summary>
        public bool enabled { get; set; } = true;

        /// <summary>The shared material.</summary>
        public Material sharedMaterial
        {
            get => shared;
            set
            {
                shared = value;
                instanced = false;
            }
        }

        /// <summary>This renderer's own material (copied from the shared one on first use).</summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    shared = shared != null ? new Material(shared) : new Material();
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = true;
            }
        }
    }

    /// <summary>Draws a mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Draws a skinned mesh over a bone hierarchy.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        /// <summary>The mesh drawn.</summary>
        public Mesh sharedMesh { get; set; }
        /// <summary>Bones of the skin.</summary>
        public Transform[] bones { get; set; } = new Transform[0];
        /// <summary>Root bone.</summary>
        public Transform rootBone { get; set; }
    }

    /// <summary>Mesh data (kept as an opaque asset).</summary>
    public class Mesh : Object
    {
    }

    /// <summary>A material: colour and textures by property name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        /// <summary>An empty material.</summary>
        public Material()
        {
        }

        /// <summary>A copy of another material.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        /// <summary>Main colour.</summary>
        public Color color { get; set; } = Color.white;

        /// <summary>Main texture ("_MainTex").</summary>
        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        /// <summary>Sets a texture property.</summary>
        public void SetTexture(string name, Texture value) => textures[name] = value;

        /// <summary>Gets a texture property (null when unset).</summary>
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;

        /// <summary>Sets a texture's tiling scale.</summary>
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;

    }

    /// <summary>Base of textures: a size.</summary>
    public class Texture : Object
    {
        /// <summary>Width in pixels.</summary>
        public virtual int width { get; set; }
        /// <summary>Height in pixels.</summary>
        public virtual int height { get; set; }
    }

    /// <summary>A texture whose size comes from its constructor or from loaded PNG/JPEG data.</summary>
    public class Texture2D : Texture
    {
        /// <summary>Creates a texture of the given size.</summary>
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from PNG or JPEG data; false when the data is neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!ImageSize(data, out int w, out int h))
            {
                return false;
            }
            width = w;
            height = h;
            return true;
        }

        // Image size from a PNG IHDR chunk or a JPEG SOFn marker.
        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null)
            {
                return false;
            }
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                byte m = d[i + 1];
                if (m == 0xFF || m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7))
                {
                    i += m == 0xFF ? 1 : 2;
                    continue;
                }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }
    }

    /// <summary>A texture a camera or video renders into.</summary>
    public class RenderTexture : Texture
    {
        /// <summary>Depth buffer bits.</summary>
        public int depth { get; set; }

        /// <summary>Creates a render texture.</summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    /// <summary>A rectangle of a texture used by UI images.</summary>
    public class Sprite : Object
    {
        /// <summary>Source texture.</summary>
        public Texture2D texture { get; private set; }
        /// <summary>Area of the texture, in pixels.</summary>
        public Rect rect { get; private set; }
        /// <summary>Pivot, relative to the rect.</summary>
        public Vector2 pivot { get; private set; }
        /// <summary>Pixels per world unit.</summary>
        public float pixelsPerUnit { get; private set; }

        /// <summary>Creates a sprite from an area of a texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    /// <summary>One level of detail: the height where it ends and its renderers.</summary>
    public struct LOD
    {
        /// <summary>Screen height fraction below which the next LOD is used.</summary>
        public float screenRelativeTransitionHeight;
        /// <summary>Renderers shown at this level.</summary>
        public Renderer[] renderers;

        /// <summary>Creates a level.</summary>
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    /// <summary>Groups renderers into levels of detail.</summary>
    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];

        /// <summary>Size of the group in local space.</summary>
        public float size { get; set; } = 1f;
        /// <summary>Centre of the group in local space.</summary>
        public Vector3 localReferencePoint { get; set; }

        /// <summary>Sets the levels.</summary>
        public void SetLODs(LOD[] scriptingLODs) => lods = (LOD[])scriptingLODs.Clone();

        /// <summary>Fits centre and size to the positions of the renderers.</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds b = default;
            foreach (LOD l in lods)
            {
                foreach (Renderer r in l.renderers ?? new Renderer[0])
                {
                    if (r == null)
                    {
                        continue;
                    }
                    Vector3 p = transform.InverseTransformPoint(r.transform.position);
                    if (!any)
                    {
                        b = new Bounds(p, Vector3.zero);
                        any = true;
                    }
                    b.Encapsulate(p);
                }
            }
            localReferencePoint = b.center;
            size = Math.Max(b.size.x, Math.Max(b.size.y, b.size.z));
        }
    }
}

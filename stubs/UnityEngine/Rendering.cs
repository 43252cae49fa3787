// Stands in for the Unity engine's rendering parts: renderers, materials, shaders, textures, meshes,
// line renderers, text meshes, fonts, cameras and quality settings. They hold their fields and do
// the plain math (bounds, camera projection); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        bool enabledFlag = true;
        [SerializeField]
        Material m_Material;
        bool materialInstanced;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public int sortingLayerID;

        public bool enabled
        {
            get { return enabledFlag; }
            set { enabledFlag = value; }
        }

        public bool isVisible
        {
            get { return enabledFlag && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                materialInstanced = false;
            }
        }

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!materialInstanced)
                {
                    m_Material = m_Material == null ? new Material((Shader)null) : (Material)Object.Instantiate(m_Material);
                    materialInstanced = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                materialInstanced = true;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_Material == null ? new Material[0] : new Material[] { m_Material }; }
            set { sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        }

        public Material[] materials
        {
            get { return new Material[] { material }; }
            set { material = value != null && value.Length > 0 ? value[0] : null; }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return base.bounds;
                Bounds local = filter.sharedMesh.bounds;
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        public int renderQueue = -1;
        [SerializeField]
        List<string> propertyNames = new List<string>();
        [SerializeField]
        List<Vector4> propertyValues = new List<Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            propertyNames.AddRange(source.propertyNames);
            propertyValues.AddRange(source.propertyValues);
        }

        Material()
        {
        }

        void SetProperty(string property, Vector4 value)
        {
            int i = propertyNames.IndexOf(property);
            if (i < 0)
            {
                propertyNames.Add(property);
                propertyValues.Add(value);
            }
            else
            {
                propertyValues[i] = value;
            }
        }

        public bool HasProperty(string property)
        {
            return property == "_Color" || property == "_MainTex" || propertyNames.Contains(property);
        }

        public void SetColor(string property, Color value)
        {
            if (property == "_Color")
                color = value;
            else
                SetProperty(property, value);
        }

        public Color GetColor(string property)
        {
            if (property == "_Color")
                return color;
            int i = propertyNames.IndexOf(property);
            return i < 0 ? Color.black : (Color)propertyValues[i];
        }

        public void SetFloat(string property, float value)
        {
            SetProperty(property, new Vector4(value, 0f, 0f, 0f));
        }

        public float GetFloat(string property)
        {
            int i = propertyNames.IndexOf(property);
            return i < 0 ? 0f : propertyValues[i].x;
        }

        public void SetTexture(string property, Texture texture)
        {
            if (property == "_MainTex")
                mainTexture = texture;
        }
    }

    public class Texture : Object
    {
        [SerializeField]
        protected int m_Width;
        [SerializeField]
        protected int m_Height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public float mipMapBias;
        public int anisoLevel = 1;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    /// <summary>A picture: LoadImage keeps the file's bytes and reads a PNG's (or JPEG's) size; nothing is decoded.</summary>
    public class Texture2D : Texture
    {
        [SerializeField]
        byte[] imageBytes;
        public TextureFormat format = TextureFormat.RGBA32;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
        }

        Texture2D()
        {
        }

        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
                return false;
            int w, h;
            if (!ImageSize(data, out w, out h))
                return false;
            imageBytes = data;
            m_Width = w;
            m_Height = h;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return imageBytes;
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Width and height of a PNG (IHDR) or baseline/progressive JPEG (SOF marker).</summary>
        internal static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    byte marker = d[i + 1];
                    int length = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices == null || vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            colors = new Color[0];
            uv = new Vector2[0];
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        Mesh m_Mesh;
        bool meshInstanced;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                meshInstanced = false;
            }
        }

        /// <summary>This filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (!meshInstanced)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : (Mesh)Object.Instantiate(m_Mesh);
                    meshInstanced = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                meshInstanced = true;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField]
        Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace = true;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public sealed class Font : Object
    {
        public Material material;
        public int fontSize;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
    }

    /// <summary>A camera: its projection maps points between world and screen (Screen's size); nothing is drawn.</summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in allCameras)
                {
                    if (c.gameObject.CompareTag("MainCamera"))
                        return c;
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        /// <summary>The camera being rendered: none outside of drawing, so the main one.</summary>
        public static Camera current
        {
            get { return main; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled)
                        list.Add(c);
                return list.ToArray();
            }
        }

        public static int allCamerasCount
        {
            get { return allCameras.Length; }
        }

        public int pixelWidth
        {
            get { return (int)(Screen.width * rect.width); }
        }

        public int pixelHeight
        {
            get { return (int)(Screen.height * rect.height); }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public Rect pixelRect
        {
            get { return new Rect(Screen.width * rect.x, Screen.height * rect.y, pixelWidth, pixelHeight); }
        }

        /// <summary>Half the view's height at distance z in front of the camera.</summary>
        float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (h * aspect) * 0.5f, 0.5f + local.y / h * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            Vector3 near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            if (orthographic)
                return new Ray(near, transform.forward);
            return new Ray(transform.position, near - transform.position);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ScreenPointToRay(ViewportToScreenPoint(position));
        }
    }

    public sealed class QualitySettings
    {
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = 3;

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
        }
    }
}

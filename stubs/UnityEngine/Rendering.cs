// Stands in for the Unity engine's rendering parts: renderers, materials, shaders, textures, meshes,
// line renderers, text meshes, fonts, cameras and quality settings. They hold their fields and do
// the plain math (bounds, an orthographic camera's projection); nothing is drawn.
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
                    m_Material = m_Material == null ? new Material(null) : (Material)Object.Instantiate(m_Material);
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
                Mesh mesh = filter == null ? null : filter.m_Mesh;
                if (mesh == null)
                    return base.bounds;
                Bounds local = mesh.bounds;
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
        public int renderQueue = -1;
        [SerializeField]
        List<string> floatNames = new List<string>();
        [SerializeField]
        List<float> floatValues = new List<float>();
        [SerializeField]
        List<string> colorNames = new List<string>();
        [SerializeField]
        List<Color> colorValues = new List<Color>();

        internal Material(Shader shader)
        {
            this.shader = shader;
        }

        Material()
        {
        }

        public void SetColor(string property, Color value)
        {
            if (property == "_Color")
            {
                color = value;
                return;
            }
            int i = colorNames.IndexOf(property);
            if (i < 0)
            {
                colorNames.Add(property);
                colorValues.Add(value);
            }
            else
            {
                colorValues[i] = value;
            }
        }

        public void SetFloat(string property, float value)
        {
            int i = floatNames.IndexOf(property);
            if (i < 0)
            {
                floatNames.Add(property);
                floatValues.Add(value);
            }
            else
            {
                floatValues[i] = value;
            }
        }

        public float GetFloat(string property)
        {
            int i = floatNames.IndexOf(property);
            return i < 0 ? 0f : floatValues[i];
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

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        Texture2D()
        {
        }

        public bool LoadImage(byte[] data)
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

        /// <summary>Width and height of a PNG (IHDR) or a JPEG (its SOF marker).</summary>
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
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        internal Mesh m_Mesh;
        bool meshInstanced;

        /// <summary>This filter's own copy of its mesh, made on first use.</summary>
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
        [SerializeField]
        Color m_StartColor = Color.white;
        [SerializeField]
        Color m_EndColor = Color.white;
        public bool useWorldSpace = true;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref m_Positions, Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public void SetColors(Color start, Color end)
        {
            m_StartColor = start;
            m_EndColor = end;
        }
    }

    public sealed class Font : Object
    {
    }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    /// <summary>A camera looking along its forward axis with an orthographic view of orthographicSize
    /// (half the view's height) over the whole screen (Screen's size); nothing is drawn.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in allCameras)
                {
                    if (c.gameObject.tag == "MainCamera")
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

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize;
            float vx = h == 0f ? 0.5f : 0.5f + local.x / (h * aspect) * 0.5f;
            float vy = h == 0f ? 0.5f : 0.5f + local.y / h * 0.5f;
            return new Vector3(vx * pixelWidth, vy * pixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = pixelWidth == 0 ? 0f : position.x / pixelWidth;
            float vy = pixelHeight == 0 ? 0f : position.y / pixelHeight;
            float h = orthographicSize;
            Vector3 local = new Vector3((vx - 0.5f) * 2f * h * aspect, (vy - 0.5f) * 2f * h, nearClipPlane);
            return new Ray(transform.position + transform.rotation * local, transform.forward);
        }
    }

    public sealed class QualitySettings
    {
        // The project's quality levels (its settings), as the start names them.
        static readonly string[] levelNames = { "HalfRezNoAA", "FullRezNoAA" };
        static int level = 1;

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
        }
    }
}

// Stand-in for the Unity engine: rendering types as plain value holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here, while Unity keeps it as the texture's depth buffer
        /// bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
    }

    public static class Graphics
    {
        /// <summary>
        /// Blit does nothing in this stub, while Unity copies the source into dest on the GPU.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
        }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        /// <summary>
        /// The submesh index is ignored and the whole triangle list is replaced, unlike Unity,
        /// which sets only that submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        /// <summary>
        /// Reading material hands back the shared material itself here, unlike Unity, which first
        /// replaces it with a copy owned by this renderer.
        /// </summary>
        public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material()); } set { sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[2];
        public Gradient colorGradient = new Gradient();
        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, aspect = 16f / 9f;

        // Perspective projection from the camera's transform: x, y in 0..1 across the view, z the depth.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2);
            if (System.Math.Abs(v.z) < 1e-6f) v.z = 1e-6f;
            return new Vector3(v.x / (v.z * t * aspect) * 0.5f + 0.5f, v.y / (v.z * t) * 0.5f + 0.5f, v.z);
        }
    }
}

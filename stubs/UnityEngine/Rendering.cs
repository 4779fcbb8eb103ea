// Stand-in for the Unity engine (UnityEngine): meshes, materials, textures and an orthographic camera
// as plain data; nothing is drawn. Written here from the game scripts' calls; not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.GetValueOrDefault(name); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// The channel is ignored, so every call fills uv, unlike Unity, where channel 1 and up
        /// fill the other UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh is ignored and bounds are left as they were, unlike Unity, which sets that
        /// submesh and by default recalculates the bounds.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) { triangles = inTriangles; }

        /// <summary>Each vertex gets the mean of the faces it belongs to (clockwise is the front).</summary>
        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]];
                Vector3 face = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                for (int j = i; j < i + 3; j++)
                    normals[triangles[j]] += face;
            }
            normals = normals.Select(n => n.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                for (int i = 0; i < 3; i++)
                {
                    min[i] = Mathf.Min(min[i], v[i]);
                    max[i] = Mathf.Max(max[i], v[i]);
                }
            }
            bounds = new Bounds { center = (min + max) / 2, extents = (max - min) / 2 };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        Material own;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material { get { return own ?? (own = new Material()); } }
    }

    public enum TransparencySortMode
    {
        Default,
        Perspective,
        Orthographic,
        CustomAxis
    }

    /// <summary>
    /// Orthographic: viewport x and y run 0 to 1 across the view, z is the distance along forward.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;
        /// <summary>
        /// The pixel size is fixed in this stub; in Unity it follows the screen or target texture.
        /// </summary>
        public int pixelWidth = 1280;
        public int pixelHeight = 720;
        public TransparencySortMode transparencySortMode;

        public float aspect { get { return pixelWidth / (float)pixelHeight; } }

        public static Camera main
        {
            get { return GameObject.Live<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera"); }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float height = orthographicSize * 2;
            return transform.position + transform.right * ((position.x - 0.5f) * height * aspect)
                + transform.up * ((position.y - 0.5f) * height) + transform.forward * position.z;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            float height = orthographicSize * 2;
            Vector3 d = position - transform.position;
            return new Vector3(Vector3.Dot(d, transform.right) / (height * aspect) + 0.5f,
                Vector3.Dot(d, transform.up) / height + 0.5f, Vector3.Dot(d, transform.forward));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}

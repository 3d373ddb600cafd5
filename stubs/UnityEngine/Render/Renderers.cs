// Stand-in for Unity's renderers and render assets (Renderer, MeshRenderer, MeshFilter, Mesh,
// Material, Skybox, Sprite, SpriteRenderer, LineRenderer, TrailRenderer, TextMesh): nothing is drawn,
// they keep what they are told.

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        /// <summary>
        /// Unity lets these five be set directly; in this stub only the three methods below change
        /// them.
        /// </summary>
        public int positionCount { get; private set; }
        public float startWidth { get; private set; } = 1f;
        public float endWidth { get; private set; } = 1f;
        public Color startColor { get; private set; } = Color.white;
        public Color endColor { get; private set; } = Color.white;

        public void SetVertexCount(int count) { positionCount = count; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
    }

    public sealed class Material : Object
    {
        /// <summary>Blank material (Resources.Load makes these for material assets).</summary>
        public Material() { }

        /// <summary>
        /// Unity's copy takes the source's shader and all its properties; this stub copies only the
        /// name and colour.
        /// </summary>
        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
                color = source.color;
            }
        }

        public Color color { get; set; } = Color.white;
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }
}

// Stand-in for the Unity engine: rendering as data (meshes, materials, shaders read from .shader files,
// renderers, lights, cameras, particles, gizmos). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];

        public Bounds bounds;
        /// <summary>
        /// Always reports the mesh as readable, unlike Unity, where a mesh imported without
        /// Read/Write enabled reports false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => verts.Length;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])weights.Clone(); set => weights = (BoneWeight[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])poses.Clone(); set => poses = (Matrix4x4[])value.Clone(); }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        /// <summary>Every submesh's triangles together; setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            // No check is made that the indices fall within the vertex count, unlike Unity, which
            // rejects triangles that reference vertices out of range.
            set => subMeshes = new List<int[]> { (int[])value.Clone() };
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public void SetTriangles(int[] tris, int submesh) => subMeshes[submesh] = (int[])tris.Clone();

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>
        /// Does nothing here. In Unity, it marks the mesh's buffers for frequent updates.
        /// </summary>
        public void MarkDynamic() { }

        public void Clear()
        {
            verts = new Vector3[0];
            uvs = new Vector2[0];
            subMeshes = new List<int[]> { new int[0] };
            weights = new BoneWeight[0];
        }

        internal override Object CloneObject()
        {
            var m = (Mesh)MemberwiseClone();
            m.subMeshes = new List<int[]>(subMeshes);
            return m;
        }
    }

    public sealed class Shader : Object
    {
        internal readonly HashSet<string> properties = new HashSet<string>();
        static Dictionary<string, Shader> found;

        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                names.Add(name);
                ids[name] = id = names.Count;
            }
            return id;
        }

        internal static string NameOf(int id) => names[id - 1];

        /// <summary>The shader that a .shader file beside the program declares under that name, else null.</summary>
        public static Shader Find(string name)
        {
            if (found == null)
            {
                found = new Dictionary<string, Shader>();
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
                {
                    string text = File.ReadAllText(file);
                    var decl = Regex.Match(text, "Shader\\s+\"([^\"]+)\"");
                    if (!decl.Success) continue;
                    var shader = new Shader { name = decl.Groups[1].Value };
                    int props = text.IndexOf("Properties", StringComparison.Ordinal);
                    if (props >= 0)
                    {
                        int open = text.IndexOf('{', props), close = text.IndexOf('}', open);
                        foreach (Match m in Regex.Matches(text.Substring(open, close - open), "(?m)^\\s*(?:\\[[^\\]]*\\]\\s*)*(_\\w+)\\s*\\("))
                            shader.properties.Add(m.Groups[1].Value);
                    }
                    found[shader.name] = shader;
                }
            }
            return found.TryGetValue(name, out var s) ? s : null;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// Here, a name counts once any Set call has stored it, even if the shader does not declare
        /// it. Unity checks only the shader's properties.
        /// </summary>
        public bool HasProperty(string n) =>
            (shader != null && shader.properties.Contains(n)) || colors.ContainsKey(n) || floats.ContainsKey(n) || offsets.ContainsKey(n);

        public void SetColor(string n, Color c) => colors[n] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.NameOf(id), c);
        public Color GetColor(string n) => colors.TryGetValue(n, out var c) ? c : Color.white;
        public void SetFloat(string n, float v) => floats[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => floats.TryGetValue(n, out var v) ? v : 0f;
        public void SetTextureOffset(string n, Vector2 offset) => offsets[n] = offset;
        public Vector2 GetTextureOffset(string n) => offsets.TryGetValue(n, out var v) ? v : Vector2.zero;

        internal override Object CloneObject() => new Material(this);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string n, Color c) => colors[n] = c;
        public Color GetColor(string n) => colors.TryGetValue(n, out var c) ? c : default;
        public void Clear() => colors.Clear();
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        Material[] shared = new Material[0];
        [NonSerialized] bool instanced;
        [NonSerialized] Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => shared = new[] { value };
        }

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }

        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Clear();
            if (blocks.TryGetValue(materialIndex, out var b))
                foreach (var pair in b.colors) dest.colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var copy = new MaterialPropertyBlock();
            foreach (var pair in properties.colors) copy.colors[pair.Key] = pair.Value;
            blocks[materialIndex] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] bool instanced;

        /// <summary>This filter's own copy of its mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh != null) sharedMesh = Object.Instantiate(sharedMesh);
                instanced = true;
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;

        /// <summary>Skins the mesh's vertices by its bones, bind poses and weights into this renderer's local space.</summary>
        public void BakeMesh(Mesh mesh)
        {
            Mesh src = sharedMesh;
            Vector3[] v = src.vertices;
            BoneWeight[] w = src.boneWeights;
            Matrix4x4[] poses = src.bindposes;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            var skin = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length && i < poses.Length; i++)
                if (bones[i] != null) skin[i] = toLocal * bones[i].localToWorldMatrix * poses[i];
            var baked = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                if (i >= w.Length || bones.Length == 0) { baked[i] = v[i]; continue; }
                BoneWeight b = w[i];
                baked[i] = skin[b.boneIndex0].MultiplyPoint3x4(v[i]) * b.weight0
                    + skin[b.boneIndex1].MultiplyPoint3x4(v[i]) * b.weight1
                    + skin[b.boneIndex2].MultiplyPoint3x4(v[i]) * b.weight2
                    + skin[b.boneIndex3].MultiplyPoint3x4(v[i]) * b.weight3;
            }
            // Only positions, UVs and submesh triangles reach the baked mesh. Blend shapes are not
            // applied and no normals are produced, unlike Unity's BakeMesh.
            mesh.Clear();
            mesh.vertices = baked;
            mesh.uv = src.uv;
            mesh.subMeshCount = src.subMeshCount;
            for (int s = 0; s < src.subMeshCount; s++) mesh.SetTriangles(src.GetTriangles(s), s);
            mesh.RecalculateBounds();
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float spotAngle = 30f;
        public float range = 10f;
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        /// <summary>
        /// Nothing in this stub invokes the callback, while Unity calls it before each camera
        /// culls.
        /// </summary>
        public static CameraCallback onPreCull;
        public DepthTextureMode depthTextureMode;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool playOnAwake = true;
        [NonSerialized] float startTime = float.NegativeInfinity;

        /// <summary>
        /// Counts as playing only for duration seconds after Play. Looping and particle lifetimes
        /// are not modelled, so a looping system stops reporting play here, unlike in Unity.
        /// </summary>
        public bool isPlaying => Time.time - startTime < duration;

        public void Play() => startTime = Time.time;

        internal override void EngineAwake() { if (playOnAwake) Play(); }
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Both draw methods do nothing, whereas Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
}

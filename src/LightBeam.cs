/*
 * Builds a hidden child with a cone mesh that matches the Spot Light's angle and range. Each
 * LateUpdate with an enabled Spot light raycasts along every rim direction, so the side and cap
 * stop at the nearest occluder. The material gets the light's color, its intensity and the cone
 * parameters, and a Camera.onPreCull hook tells the shader whether each camera sits inside the
 * cone. Build creates the object, material and mesh when they are missing; RebuildMesh remakes the
 * topology when angle, range or segments change, and otherwise UpdateRim moves the existing
 * vertices. OnDisable unhooks the callback and destroys what Build made.
 */
using UnityEngine;
using UnityEngine.Rendering;

// Spot Light につけると、光の筋を描く。
// 筋は壁に当たった所で止め、壁の中へは延ばさないようにする。
[RequireComponent(typeof(Light))]
[ExecuteAlways]
public class LightBeam : MonoBehaviour
{
    [Tooltip("光の筋の明るさ。ライトの Intensity に掛けて使う")]
    public float intensity = 0.3f;

    [Tooltip("先へ行くほど薄くなる度合い。大きいほど根元に光が集まる")]
    public float lengthFalloff = 1.5f;

    [Tooltip("縁のぼかし。大きいほど細く締まった筋になる")]
    public float edgeSharpness = 2f;

    [Tooltip("床や壁と接する所のぼかし。小さいほど柔らかく消える。0 で無効 (境目が硬い線になる)")]
    public float softness = 2f;

    [Tooltip("円周の分割数。多いほど滑らかで、壁の切り口も細かくなる")]
    public int segments = 32;

    [Tooltip("光を遮るもの。ここに当たった所で筋を止める")]
    public LayerMask occluders = ~0;

    [Tooltip("光の中から見たときのもやの付き方。視線が光の中を 1 / この値 (m) 通ると、外から見た筋と同じ濃さになる")]
    public float insideDensity = 1f;

    /// <summary>
    /// Serialized but hidden, so the shader found by name in Reset or OnValidate is stored with the
    /// component; Build searches again only while it is still null.
    /// </summary>
    [SerializeField, HideInInspector]
    private Shader beamShader;

    /// <summary>
    /// These IDs are resolved once for all instances, so the per-frame SetFloat and SetColor calls
    /// skip the name lookup.
    /// </summary>
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int IntensityId = Shader.PropertyToID("_Intensity");
    private static readonly int LengthFalloffId = Shader.PropertyToID("_LengthFalloff");
    private static readonly int EdgeSharpnessId = Shader.PropertyToID("_EdgeSharpness");
    private static readonly int SoftnessId = Shader.PropertyToID("_Softness");
    private static readonly int CosHalfId = Shader.PropertyToID("_CosHalf");
    private static readonly int SinHalfId = Shader.PropertyToID("_SinHalf");
    private static readonly int RangeId = Shader.PropertyToID("_Range");
    private static readonly int InsideDensityId = Shader.PropertyToID("_InsideDensity");
    private static readonly int CameraInsideId = Shader.PropertyToID("_CameraInside");
    private const string ShaderName = "Custom/VolumetricBeam";

    public Shader BeamShader
    {
        get { return beamShader; }
        set { beamShader = value; }
    }

    private Light spot;
    private GameObject beam;
    private MeshFilter filter;
    private Material material;
    private Mesh mesh;

    private Vector3[] vertices;
    private Vector2[] uvs;
    /// <summary>
    /// Unit directions in the light's local space; entry n repeats entry 0, so the last segment
    /// closes the circle.
    /// </summary>
    private Vector3[] rimDirections;
    private int segmentCount;
    private readonly RaycastHit[] hits = new RaycastHit[16];
    /// <summary>
    /// -1 marks that nothing is built yet; RebuildMesh stores the angle, range and segment count it
    /// used, and Cleanup puts back -1.
    /// </summary>
    private float builtAngle = -1f;
    private float builtRange = -1f;
    private int builtSegments = -1;

    /// <summary>
    /// Vertex index layout: root copies at 0 to n-1, side rim at n to 2n, cap center at 2n+1 and
    /// cap rim from 2n+2 to 3n+2. With n = 32 that is rim 32 to 64, center 65, cap rim 66 to 98 and
    /// 99 vertices in all.
    /// </summary>
    private int RimStart { get { return segmentCount; } }
    private int CapCenter { get { return RimStart + segmentCount + 1; } }
    private int CapRimStart { get { return CapCenter + 1; } }

    private void Reset()
    {
        // Reset runs when the component is added or reset in the Inspector, so the shader
        // reference is filled in before the first Build.
        beamShader = Shader.Find(ShaderName);
    }

    private void OnValidate()
    {
        if (beamShader == null)
        {
            beamShader = Shader.Find(ShaderName);
        }
    }

    private void OnEnable()
    {
        spot = GetComponent<Light>();
        // Called on every enable; HookDepthTexture itself adds its hook only once.
        HookDepthTexture();
        // Removed in OnDisable, so the static event keeps no reference to a disabled beam.
        Camera.onPreCull += SetCameraInside;
    }

    // カメラが光の中にいるかを調べて、シェーダーに渡す。
    // 外から見た固定色と、中から見たもやを切り替えるために使う。
    private void SetCameraInside(Camera cam)
    {
        // IsInside reads beam.transform and vertices, so cameras are skipped until the beam is
        // built and shown.
        if (material == null || beam == null || !beam.activeInHierarchy)
        {
            return;
        }

        material.SetFloat(CameraInsideId, IsInside(cam.transform.position) ? 1f : 0f);
    }

    // 指定した位置が光の中にあるか。
    // 先端の円形の面に対して、ローカル原点から延ばした視線が当たるかで決める。
    private bool IsInside(Vector3 worldPos)
    {
        Vector3 local = beam.transform.InverseTransformPoint(worldPos);
        // Measured in beam space, the same space as the vertices.
        float distance = local.magnitude;
        // A point at the apex has no direction, so it counts as inside.
        if (distance < 1e-4f)
        {
            return true;
        }

        Vector3 dir = local / distance;
        Vector3 capCenter = vertices[CapCenter];
        // Only cap triangles are tested: the ray from the apex through the point reaches the cap
        // only when the point's direction lies inside the cone, and the point is inside when it is
        // no farther than that crossing.
        for (int i = 0; i < segmentCount; i++)
        {
            float t;
            if (RayTriangle(dir, capCenter,
                vertices[CapRimStart + i], vertices[CapRimStart + i + 1], out t))
            {
                // The first cap triangle crossed decides the result; on an edge shared by two
                // triangles, both give the same t.
                return distance <= t;
            }
        }

        return false;
    }

    // 原点から dir 方向へ延ばした線と三角形の面の、交点までの距離。
    // 交点が線の先 (t が正) にあり、三角形の内側なら true。
    private static bool RayTriangle(Vector3 dir, Vector3 a, Vector3 b, Vector3 c, out float t)
    {
        t = 0f;
        Vector3 edge1 = b - a;
        Vector3 edge2 = c - a;
        Vector3 h = Vector3.Cross(dir, edge2);
        float det = Vector3.Dot(edge1, h);

        // A near-zero determinant means the ray runs parallel to the triangle's plane.
        if (Mathf.Abs(det) < 1e-8f)
        {
            return false;
        }

        float invDet = 1f / det;
        // The ray starts at the origin, so the vector from a to the origin is simply -a.
        Vector3 s = -a;
        // u and v are the barycentric weights of b and c; the crossing lies inside only when both
        // are at least 0 and their sum is at most 1.
        float u = Vector3.Dot(s, h) * invDet;
        if (u < 0f || u > 1f)
        {
            return false;
        }

        Vector3 q = Vector3.Cross(s, edge1);
        float v = Vector3.Dot(dir, q) * invDet;
        if (v < 0f || u + v > 1f)
        {
            return false;
        }

        t = Vector3.Dot(edge2, q) * invDet;
        // Crossings behind the origin, where t is zero or negative, are rejected.
        return t > 0f;
    }

    // もやを描くために、カメラに深度テクスチャを作らせる。
    private static bool depthHooked;
    private static void HookDepthTexture()
    {
        if (depthHooked)
        {
            return;
        }
        // The lambda is never removed, so from then on every camera keeps asking for a depth
        // texture.
        depthHooked = true;
        Camera.onPreCull += cam => cam.depthTextureMode |= DepthTextureMode.Depth;
    }

    private void OnDisable()
    {
        // Unhooks first; Cleanup then destroys the beam, material and mesh, and LateUpdate calls
        // Build again after the next enable.
        Camera.onPreCull -= SetCameraInside;
        Cleanup();
    }

    private void LateUpdate()
    {
        if (spot == null)
        {
            spot = GetComponent<Light>();
        }

        // 無効か Spot 以外なら、表示中のものは隠して終わる。
        if (!spot.enabled || spot.type != LightType.Spot)
        {
            if (beam != null)
            {
                beam.SetActive(false);
            }
            return;
        }

        // Build returns false when the shader is missing; in that case nothing is drawn and Build
        // is tried again next frame.
        if (beam == null && !Build())
        {
            return;
        }

        // Shown again here in case an earlier frame hid it while the light was off or not a Spot.
        beam.SetActive(true);

        // 光を載せたものの大きさがそのまま出るので、
        // 中の座標をメッシュと同じに保つように、大きさを打ち消しておく。
        Vector3 lossy = transform.lossyScale;
        // With a parent lossy scale of (2, 2, 2), the beam's local scale becomes 0.5 on each axis,
        // which gives it a world scale of 1; axes near zero are clamped to 1e-4 first.
        beam.transform.localScale = new Vector3(
            1f / Mathf.Max(Mathf.Abs(lossy.x), 1e-4f),
            1f / Mathf.Max(Mathf.Abs(lossy.y), 1e-4f),
            1f / Mathf.Max(Mathf.Abs(lossy.z), 1e-4f));

        // 角度・射程・分割数が変わったときだけ作り直す。
        if (!Mathf.Approximately(builtAngle, spot.spotAngle)
            || !Mathf.Approximately(builtRange, spot.range)
            || builtSegments != segments)
        {
            // RebuildMesh also runs UpdateRim, so both branches end with fresh rim raycasts.
            RebuildMesh();
        }
        else
        {
            // Rays are cast every frame, so an occluder moving into the light reshapes the beam
            // without a rebuild.
            UpdateRim();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            // Bounds follow the new rim lengths, since stale bounds could cull the beam while it
            // is on screen.
            mesh.RecalculateBounds();
        }

        material.SetColor(ColorId, spot.color);
        material.SetFloat(IntensityId, intensity * spot.intensity);
        material.SetFloat(LengthFalloffId, lengthFalloff);
        material.SetFloat(EdgeSharpnessId, edgeSharpness);
        material.SetFloat(SoftnessId, softness);

        // Same clamp as RebuildMesh, so the shader's cone matches the mesh: spotAngle 30 gives a
        // 15-degree half angle, and any spotAngle above 160 is held at an 80-degree half angle.
        float halfAngle = Mathf.Clamp(spot.spotAngle * 0.5f, 0.1f, 80f) * Mathf.Deg2Rad;
        material.SetFloat(CosHalfId, Mathf.Cos(halfAngle));
        material.SetFloat(SinHalfId, Mathf.Sin(halfAngle));
        material.SetFloat(RangeId, spot.range);
        material.SetFloat(InsideDensityId, insideDensity);
    }

    private bool Build()
    {
        if (beamShader == null)
        {
            beamShader = Shader.Find(ShaderName);
        }
        if (beamShader == null)
        {
            Debug.LogWarning("[LightBeam] シェーダ " + ShaderName + " が見つかりません。", this);
            return false;
        }

        beam = new GameObject("LightBeam");
        // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes, so it
        // exists only until Cleanup destroys it.
        beam.hideFlags = HideFlags.HideAndDontSave;
        // worldPositionStays false gives it the light's position and rotation, so its local +z is
        // the light's forward.
        beam.transform.SetParent(transform, false);

        filter = beam.AddComponent<MeshFilter>();
        MeshRenderer renderer = beam.AddComponent<MeshRenderer>();
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = LightProbeUsage.Off;
        renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

        material = new Material(beamShader);
        material.hideFlags = HideFlags.HideAndDontSave;
        renderer.sharedMaterial = material;

        RebuildMesh();
        return true;
    }

    private void RebuildMesh()
    {
        // Stored first so LateUpdate can tell when the light has changed since this build.
        builtAngle = spot.spotAngle;
        builtRange = spot.range;
        builtSegments = segments;

        // At least 3 segments, so a segments value of 0 or less still yields a closed three-sided
        // cone.
        int n = Mathf.Max(3, segments);
        float halfAngle = Mathf.Clamp(spot.spotAngle * 0.5f, 0.1f, 80f) * Mathf.Deg2Rad;
        float cosH = Mathf.Cos(halfAngle);
        float sinH = Mathf.Sin(halfAngle);
        segmentCount = n;

        // 頂点は根元の重複点 n 個、側面の縁 n+1 個、キャップ中心 1 個、キャップの縁 n+1 個。
        // uv.x が 0 なら側面、1 ならキャップ。
        vertices = new Vector3[CapRimStart + n + 1];
        uvs = new Vector2[vertices.Length];
        rimDirections = new Vector3[n + 1];

        // n セグメント x (側面 1 三角形 + キャップ 1 三角形)
        int[] triangles = new int[n * 6];

        // 根元 (スポットライトの位置) の重複点。
        for (int i = 0; i < n; i++)
        {
            // Each side triangle has its own copy of the apex, and all copies sit at the origin
            // with uv (0, 0).
            vertices[i] = Vector3.zero;
            uvs[i] = new Vector2(0f, 0f);
        }

        for (int i = 0; i <= n; i++)
        {
            float theta = (float)i / n * Mathf.PI * 2f;

            // ライトの前方 (+z) を軸に、spotAngle/2 だけ開いた縁の向き。
            rimDirections[i] = new Vector3(Mathf.Cos(theta) * sinH, Mathf.Sin(theta) * sinH, cosH);
            uvs[RimStart + i] = new Vector2(0f, 0f);     // 0 : 縁
            uvs[CapRimStart + i] = new Vector2(1f, 0f);  // 1 : キャップ
        }
        // キャップ中心は (1, 0)。
        uvs[CapCenter] = new Vector2(1f, 0f);

        for (int i = 0; i < n; i++)
        {
            int b = i * 6;
            int a0 = i;
            int a1 = RimStart + i;
            int a1n = RimStart + i + 1;
            int c0 = CapRimStart + i;
            int c1 = CapRimStart + i + 1;

            triangles[b] = a0; triangles[b + 1] = a1n; triangles[b + 2] = a1;
            triangles[b + 3] = CapCenter; triangles[b + 4] = c0; triangles[b + 5] = c1;
        }
        // UpdateRim sets the positions of both rims and the cap center before the mesh is filled.
        UpdateRim();

        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.name = "LightBeam";
            mesh.hideFlags = HideFlags.HideAndDontSave;
            mesh.MarkDynamic();
        }
        // Clear comes before the new arrays are assigned, so old triangle indices never refer past
        // a shorter vertex array.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        filter.sharedMesh = mesh;
    }

    private void UpdateRim()
    {
        int n = segmentCount;
        // Rays start at the light's world position and turn local directions into world ones
        // through the beam, so they follow the light's rotation.
        Vector3 lightPosition = beam.transform.position;
        Vector3 cap = Vector3.zero;
        for (int i = 0; i <= n; i++)
        {
            Vector3 local = rimDirections[i];
            // With no hit the distance is spot.range, so unblocked rim points lie on a sphere of
            // that radius around the light.
            float distance = CastDistance(lightPosition,
                beam.transform.TransformDirection(local), spot.range);
            Vector3 edge = local * distance;

            vertices[RimStart + i] = edge;
            // Side rim and cap rim share positions but are separate vertices, so their uv.x can
            // differ.
            vertices[CapRimStart + i] = edge;
            // Point n repeats point 0, so it is left out of the sum that becomes the cap center;
            // with every ray reaching range 10 and a 15-degree half angle, that center sits at
            // about (0, 0, 9.66).
            if (i < n)
            {
                cap += edge;
            }
        }

        // キャップの中心は縁の点の平均に置く。
        vertices[CapCenter] = cap / n;
    }

    // 指定した方向で最も近くにぶつかるまでの距離。occluders のレイヤーのみ判定し、自分の子とトリガーは無視する。
    private float CastDistance(Vector3 origin, Vector3 dir, float max)
    {
        int count = Physics.RaycastNonAlloc(origin, dir, hits, max,
            occluders, QueryTriggerInteraction.Ignore);
        // Starts at max, so the full range comes back when no hit is accepted.
        float nearest = max;
        for (int i = 0; i < count; i++)
        {
            // Colliders on this light's own object or its children are skipped, so they never cut
            // the beam short.
            if (!hits[i].collider.transform.IsChildOf(transform) && hits[i].distance < nearest)
            {
                nearest = hits[i].distance;
            }
        }

        return nearest;
    }

    private void Cleanup()
    {
        SafeDestroy(beam);
        SafeDestroy(material);
        SafeDestroy(mesh);
        beam = null;
        filter = null;
        material = null;
        mesh = null;
        builtAngle = -1f;
        builtRange = -1f;
        builtSegments = -1;
    }

    // 通常再生中と停止後のEditorの両方で確実に消す。
    private static void SafeDestroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            Destroy(obj);
        }
        else
        {
            // Destroy cannot be used outside play mode, so edit-mode cleanup uses
            // DestroyImmediate.
            DestroyImmediate(obj);
        }
    }
}

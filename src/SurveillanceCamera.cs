/*
 * A watch camera sweeps its head between leftAngle and rightAngle with a coroutine, pausing
 * waitTime at each end. Meanwhile Update looks for a tagged target inside a sphere-plus-angle view
 * and fires a bullet prefab at it when the cooldown allows. The optional view display is built
 * once in Awake as a child spot light plus a LightBeam that share the obstacle mask. CastDistance
 * serves the line-of-sight test and ignores this camera's own colliders and those with the target
 * tag. Sweep angles are applied on top of the rotation captured in Awake, so they are relative to
 * how the camera was placed.
 */
using System.Collections;
using UnityEngine;

// 監視カメラ。先端の方を左右の角度で首を振り続け、自分の視界 (扇形) に入った
// 相手を見つけると、光の筋を出しながら発射口から弾を撃つ。
public class SurveillanceCamera : MonoBehaviour
{
    [Header("首振り")]
    [Tooltip("回す部分。未指定ならこのオブジェクト自身")]
    public Transform head;

    [Tooltip("左の角度 (設置した向きからのローカル角度)")]
    public float leftAngle = -60f;

    [Tooltip("右の角度 (設置した向きからのローカル角度)")]
    public float rightAngle = 60f;

    [Tooltip("首を振る速さ (度 / 秒)")]
    public float turnSpeed = 20f;

    [Tooltip("端で止まっている秒数")]
    public float waitTime = 2f;

    // 光の筋の Shader。コンポーネントを選択すると自動で入る
    [Tooltip("光の筋のシェーダ。コンポーネントを選択すると自動で入る")]
    [SerializeField] Shader beamShader;

    [Header("視界")]
    [Tooltip("見つける相手のタグ")]
    public string targetTag = "Player";

    [Tooltip("視界の角度 (度)。この範囲の左右に入ると見つける")]
    public float viewAngle = 30f;

    [Tooltip("視界の距離")]
    public float viewDistance = 15f;

    [Tooltip("視線を遮るもの。ここに当たると見つけられない")]
    public LayerMask obstacleMask = ~0;

    [Header("視界の表示")]
    [Tooltip("ゲーム中に視界の範囲を表示する")]
    public bool showViewCone = true;

    [Tooltip("視界の色")]
    public Color viewConeColor = new Color(1f, 0.2f, 0.2f);

    [Tooltip("視界の明るさ")]
    public float viewLightIntensity = 3f;

    [Tooltip("空中の光の筋の明るさ")]
    public float beamIntensity = 0.3f;

    [Header("発射")]
    [Tooltip("弾の Prefab。当たり判定は TrapHit に任せる")]
    public GameObject bulletPrefab;

    [Tooltip("弾を出す位置。未指定なら head の位置")]
    public Transform muzzle;

    [Tooltip("次に撃てるようになるまでの秒数")]
    public float fireInterval = 2f;

    /// <summary>
    /// Head's local rotation captured at Awake; every sweep angle is multiplied onto it.
    /// </summary>
    Quaternion baseRotation;
    float currentAngle;
    float fireTimer;
    /// <summary>
    /// Reused buffer for RaycastNonAlloc, so only the first 16 hits of a ray are considered.
    /// </summary>
    readonly RaycastHit[] rayHits = new RaycastHit[16];

    void Awake()
    {
        if (head == null) head = transform;
        baseRotation = head.localRotation;

        if (showViewCone) BuildViewCone();
    }

    // 視界の範囲を、扇形の Light と空中の光の筋で表示する
    void BuildViewCone()
    {
        GameObject cone = new GameObject("ViewLight");
        cone.transform.SetParent(head, false);

        Light light = cone.AddComponent<Light>();
        light.type = LightType.Spot;
        // Spot angle is the full cone width, so the half-angle viewAngle is doubled: 30 gives 60.
        // Values above 89.5 are capped at 179.
        light.spotAngle = Mathf.Min(viewAngle * 2f, 179f);
        light.range = viewDistance;
        light.color = viewConeColor;
        light.intensity = viewLightIntensity;
        light.shadows = LightShadows.Hard;

        LightBeam beam = cone.AddComponent<LightBeam>();
        beam.BeamShader = beamShader;
        beam.intensity = beamIntensity;
        beam.occluders = obstacleMask;
    }

    void Reset()
    {
        // Reset fills in the shader when the component is added or reset; OnValidate refills it in
        // the editor if it has been cleared.
        beamShader = Shader.Find("Custom/VolumetricBeam");
    }

    void OnValidate()
    {
        if (beamShader == null) beamShader = Shader.Find("Custom/VolumetricBeam");
    }

    // その方向に遮るものがあったらそこまでの距離を返す (視界の長さに使う)
    float CastDistance(Vector3 worldDir)
    {
        // Hits are not returned in order, so the loop keeps the minimum distance instead of taking
        // the first hit.
        int count = Physics.RaycastNonAlloc(head.position, worldDir, rayHits, viewDistance,
            obstacleMask, QueryTriggerInteraction.Ignore);
        float nearest = viewDistance;
        for (int i = 0; i < count; i++)
        {
            Collider col = rayHits[i].collider;
            // 自分・子のオブジェクトと相手は遮りとして見ない
            if (col.transform.IsChildOf(transform)) continue;
            if (col.CompareTag(targetTag)) continue;

            if (rayHits[i].distance < nearest) nearest = rayHits[i].distance;
        }

        return nearest;
    }

    void OnEnable()
    {
        // Re-enabling restarts from the placed direction, and a zero timer allows a shot on the
        // first Update.
        currentAngle = 0f;
        fireTimer = 0f;
        ApplyAngle();

        // Stops any earlier SwingLoop so that only one sweep drives the head.
        StopAllCoroutines();
        StartCoroutine(SwingLoop());
    }

    // 左 → 待つ → 右 → 待つ、を繰り返す
    IEnumerator SwingLoop()
    {
        while (true)
        {
            yield return TurnTo(leftAngle);
            yield return new WaitForSeconds(waitTime);
            yield return TurnTo(rightAngle);
            yield return new WaitForSeconds(waitTime);
        }
    }

    IEnumerator TurnTo(float angle)
    {
        // MoveTowards lands exactly on the target angle, which ends the loop. At turnSpeed 20,
        // swinging from -60 to 60 takes 6 seconds.
        while (!Mathf.Approximately(currentAngle, angle))
        {
            currentAngle = Mathf.MoveTowards(currentAngle, angle, turnSpeed * Time.deltaTime);
            ApplyAngle();
            yield return null;
        }
    }

    void ApplyAngle()
    {
        head.localRotation = baseRotation * Quaternion.Euler(0f, currentAngle, 0f);
    }

    void Update()
    {
        fireTimer -= Time.deltaTime;
        // The timer counts down every frame, and the search only runs once it reaches 0. It is
        // reset to fireInterval only after a target is found, not after an empty search.
        if (fireTimer > 0f) return;

        Transform target = FindTargetInView();
        if (target == null) return;

        Fire(target);
        fireTimer = fireInterval;
    }

    // 視界 (球 + 扇形) の中にいる、遮るもののない相手を探す
    Transform FindTargetInView()
    {
        Collider[] hits = Physics.OverlapSphere(head.position, viewDistance);
        foreach (Collider col in hits)
        {
            if (!col.CompareTag(targetTag)) continue;

            Vector3 to = col.bounds.center - head.position;
            // Vector3.Angle is measured in 3D from head.forward, so viewAngle is a half-angle: 30
            // accepts targets up to 30 degrees off in any direction, including above or below.
            if (Vector3.Angle(head.forward, to) > viewAngle) continue;

            // 視線に遮るものがあったら見つけない
            if (CastDistance(to.normalized) < to.magnitude) continue;

            // Returns the first qualifying collider in OverlapSphere order, which is not
            // necessarily the closest one.
            return col.transform;
        }

        return null;
    }

    // 発射口から弾を撃つ
    void Fire(Transform target)
    {
        if (bulletPrefab == null) return;

        Transform firePoint = muzzle != null ? muzzle : head;
        Vector3 dir = (AimPoint(target) - firePoint.position).normalized;

        // This only places and orients the bullet toward the aim point; nothing here moves it.
        GameObject bullet = Instantiate(bulletPrefab, firePoint.position, Quaternion.LookRotation(dir));
        // Activated explicitly so that a prefab saved inactive still appears.
        bullet.SetActive(true);
    }

    // 狙う点。Animator の Chest を使い、なければ当たり判定の中心を使う
    static Vector3 AimPoint(Transform target)
    {
        // Animator は子の Model に付いていることが多いので子から探す
        Animator anim = target.GetComponentInChildren<Animator>();
        if (anim == null) anim = target.GetComponentInParent<Animator>();
        // The Chest bone exists only on humanoid rigs. Without it, the aim falls back to the
        // collider's bounds center, then to the transform position.
        Transform chest = anim != null && anim.isHuman ? anim.GetBoneTransform(HumanBodyBones.Chest) : null;
        if (chest != null) return chest.position;

        Collider col = target.GetComponent<Collider>();
        return col != null ? col.bounds.center : target.position;
    }

    void OnDrawGizmosSelected()
    {
        Transform origin = head != null ? head : transform;

        Gizmos.color = new Color(1f, 0.5f, 0f, 0.5f);
        Gizmos.DrawWireSphere(origin.position, viewDistance);

        // The gizmo draws only the horizontal edges of the view, but the actual test is a cone.
        Vector3 left = Quaternion.Euler(0f, -viewAngle, 0f) * origin.forward;
        Vector3 right = Quaternion.Euler(0f, viewAngle, 0f) * origin.forward;
        Gizmos.DrawLine(origin.position, origin.position + left * viewDistance);
        Gizmos.DrawLine(origin.position, origin.position + right * viewDistance);
    }
}

/*
 * A trap that fires when a collider enters this trigger and belongs to an avatar with
 * PlayerRagdoll or VRMAnimatedBoneColliders and an Animator. It spawns an effect at the avatar and
 * asks AvatarDismember.Split for physics pieces. If pieces come back, it switches off the original
 * avatar, reports the death to PlayerRetryManager, and pushes each piece and any nearby
 * non-kinematic body with an explosion impulse. If none come back, it switches on the avatar's
 * ragdoll instead. With oneShot off it can fire again.
 */
using UnityEngine;
using VRMSlice;

/// <summary>
/// 触れると爆発して、プレイヤーのアバターを四散させる罠。
///
/// PlayerRagdoll か VRMAnimatedBoneColliders を持つアバターに触れたときだけ作動する。
/// 四散は AvatarDismember.Split に任せる。
/// </summary>
[RequireComponent(typeof(Collider))]
public class ExplosionTrap : MonoBehaviour
{
    [Header("Effect")]
    [Tooltip("爆発エフェクトの Prefab")]
    public GameObject explosionPrefab;

    [Tooltip("エフェクトを破棄するまでの秒数 (0 以下なら破棄しない)")]
    public float effectLifetime = 3f;

    [Header("Blast")]
    public float blastRadius = 3f;
    public float blastForce = 900f;
    public float upwardsModifier = 0.6f;

    [Header("Gib Physics")]
    public float gibMass = 5f;
    public float gibDrag = 0.5f;
    public float gibAngularDrag = 3f;
    public float gibGravityMultiplier = 3f;

    [Header("Cross Section")]
    [Tooltip("切り口に張る断面のマテリアル。未指定なら断面ポリゴンを張らない (中空になる)")]
    public Material crossSectionMaterial;

    [Tooltip("各破片の切り口に出すエフェクトの Prefab (任意)")]
    public GameObject gibEffectPrefab;

    [Header("Behaviour")]
    [Tooltip("一度作動したら二度と作動しない")]
    public bool oneShot = true;

    bool triggered;

    void OnTriggerEnter(Collider other)
    {
        // triggered is set only once an avatar with an Animator is found, so unrelated colliders
        // never use up a one-shot trap.
        if (triggered && oneShot) return;

        GameObject avatar = FindAvatarRoot(other);
        if (avatar == null) return;

        Animator anim = avatar.GetComponentInChildren<Animator>();
        if (anim == null) return;

        triggered = true;

        // The blast is centred on the avatar rather than the trap, while the gizmo draws the
        // radius around the trap.
        Vector3 origin = avatar.transform.position;
        SpawnEffect(explosionPrefab, origin);

        var settings = new AvatarDismember.Settings
        {
            mass = gibMass,
            drag = gibDrag,
            angularDrag = gibAngularDrag,
            gravityMultiplier = gibGravityMultiplier,
            crossSectionMaterial = crossSectionMaterial
        };

        var parts = AvatarDismember.Split(avatar, anim, settings);

        // 分解できなかったときは PlayerRagdoll で崩すだけにする
        if (parts.Count == 0)
        {
            var ragdoll = avatar.GetComponentInChildren<PlayerRagdoll>();
            ragdoll?.Activate(true);
            return;
        }

        // 斥力を掛ける前に元のアバターを止めて消す
        DisableAvatar(avatar);

        PlayerRetryManager.Instance?.SetDead();
        Blast(parts, origin);
    }

    static GameObject FindAvatarRoot(Collider other)
    {
        // PlayerRagdoll is checked first, so an avatar with both components resolves to the
        // PlayerRagdoll's object.
        var ragdoll = other.GetComponentInParent<PlayerRagdoll>();
        if (ragdoll != null) return ragdoll.gameObject;

        var bones = other.GetComponentInParent<VRMAnimatedBoneColliders>();
        if (bones != null) return bones.gameObject;

        return null;
    }

    /// <summary>
    /// 四散させた元のアバターの表示・当たり判定・物理・スクリプト・Animator を止める。
    /// PlayerRetryManager と UI のスクリプトは止めない。
    /// </summary>
    static void DisableAvatar(GameObject avatar)
    {
        foreach (var renderer in avatar.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = false;
        }

        foreach (var collider in avatar.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = false;
        }

        foreach (var body in avatar.GetComponentsInChildren<Rigidbody>(true))
        {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.isKinematic = true;
        }

        foreach (var mb in avatar.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (mb == null) continue;
            if (mb is PlayerRetryManager) continue;
            // Types in the UnityEngine.UI namespace, such as Image or Text, stay enabled.
            if (mb.GetType().Namespace == "UnityEngine.UI") continue;
            mb.enabled = false;
        }

        foreach (var anim in avatar.GetComponentsInChildren<Animator>(true))
        {
            anim.enabled = false;
        }
    }

    void SpawnEffect(GameObject prefab, Vector3 position)
    {
        if (prefab == null) return;

        GameObject effect = Instantiate(prefab, position, Quaternion.identity);
        if (effectLifetime > 0f) Destroy(effect, effectLifetime);
    }

    void Blast(System.Collections.Generic.List<GameObject> pieces, Vector3 origin)
    {
        // The set gives each Rigidbody one impulse, even when pieces share a body or a piece is
        // also found by the sphere sweep.
        var pushed = new System.Collections.Generic.HashSet<Rigidbody>();

        foreach (var piece in pieces)
        {
            SpawnEffect(gibEffectPrefab, piece.transform.position);

            Rigidbody body = piece.GetComponent<Rigidbody>();
            if (body == null || !pushed.Add(body)) continue;

            // Impulse mode applies the push at once, and the force falls off with distance from
            // origin out to blastRadius.
            body.AddExplosionForce(blastForce, origin, blastRadius,
                                   upwardsModifier, ForceMode.Impulse);
        }

        // 周囲の Rigidbody も吹き飛ばす (トリガーは除く)
        Collider[] nearby = Physics.OverlapSphere(origin, blastRadius, Physics.AllLayers, QueryTriggerInteraction.Ignore);
        foreach (var hit in nearby)
        {
            Rigidbody body = hit.attachedRigidbody;
            if (body == null || body.isKinematic) continue;
            if (!pushed.Add(body)) continue;

            body.AddExplosionForce(blastForce, origin, blastRadius,
                                   upwardsModifier, ForceMode.Impulse);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.4f, 0f, 0.35f);
        Gizmos.DrawWireSphere(transform.position, blastRadius);
    }
}

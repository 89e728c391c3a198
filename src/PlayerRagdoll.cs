/*
 * Turns a character into a physics ragdoll, at most once per component. Activate marks it as
 * activated, may report the death to PlayerRetryManager, and starts a coroutine. The coroutine
 * disables the character's other scripts and Animator, then destroys its CharacterController,
 * Rigidbody and colliders. After waiting one frame, it collects the Animator's transforms for the
 * bones in RagdollBuilder.Bones and has RagdollBuilder build bodies and joints from the inspector
 * settings. It can then freeze the hips, give the built bones a stored starting velocity, and put
 * a following RagdollCamera on the main camera.
 */
using System.Collections;
using UnityEngine;

public class PlayerRagdoll : MonoBehaviour
{
    [Tooltip("重力倍率 (大きいほど素早く倒れる)")]
    public float gravityMultiplier = 3f;

    [Tooltip("ボーンの回転抵抗 (大きいほどぐにゃりにくい)")]
    public float boneAngularDrag = 5f;

    [Tooltip("ボーンの移動抵抗 (大きいほど揺れが収まりやすい)")]
    public float boneDrag = 0f;

    [Tooltip("関節の可動範囲 (度) (小さいほど硬い)")]
    public float jointSwingLimit = 40f;

    [Tooltip("関節のひねり可動範囲 (度)")]
    public float jointTwistLimit = 30f;

    [Tooltip("関節の解決回数。0 なら Unity の既定のまま。上げると震えが減る")]
    public int solverIterations = 0;

    [Tooltip("腰を完全に固定する。位置も向きも動かず、そこを支点に関節だけが揺れる")]
    public bool pinHips = false;

    [Tooltip("ラグドール化を死亡として PlayerRetryManager に通知する。演出用のキャラでは OFF にする")]
    public bool reportDeath = true;

    [Tooltip("ラグドールを追うカメラ (RagdollCamera) を Camera.main に付ける。演出用のキャラでは OFF にする。ON のままだとカメラ操作を奪われる")]
    public bool attachRagdollCamera = true;

    private Animator anim;
    /// <summary>
    /// Set by the first Activate call; later calls return at once, and nothing here clears it.
    /// </summary>
    private bool activated;

    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public void Activate(bool ignoreBoneCollisions, Vector3 impulse)
    {
        if (activated) return;
        // Stored before delegating so the coroutine can still read it after its one-frame wait.
        // Skipped when already activated, so a second call cannot replace it.
        pendingImpulse = impulse;
        Activate(ignoreBoneCollisions);
    }

    /// <summary>
    /// Zero unless the two-argument overload supplied a value; zero means no starting velocity.
    /// </summary>
    private Vector3 pendingImpulse;

    public void Activate(bool ignoreBoneCollisions = true)
    {
        if (activated) return;
        activated = true;
        if (reportDeath)
            PlayerRetryManager.Instance?.SetDead();
        StartCoroutine(ActivateCoroutine(ignoreBoneCollisions));
    }

    private IEnumerator ActivateCoroutine(bool ignoreBoneCollisions)
    {
        // 自分のスクリプトを止める。本体は消さない。
        // PlayerRetryManager は別システムなので残す。
        foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (mb == null || mb == this) continue;
            // These are left running on the ragdoll so the retry flow, HipsLink and pose holding
            // keep working. UI scripts are also skipped.
            if (mb is PlayerRetryManager || mb is HipsLink || mb is RagdollPoseHold) continue;
            if (mb.GetType().Namespace == "UnityEngine.UI") continue;
            mb.enabled = false;
        }
        // Animator を止めないとボーンが元の位置へ戻される
        if (anim != null) anim.enabled = false;

        var cc = GetComponent<CharacterController>();
        if (cc != null) Destroy(cc);
        // 元の剛体とコライダーを消してから作り直す。
        var ownRb = GetComponent<Rigidbody>();
        if (ownRb != null) Destroy(ownRb);
        foreach (var col in GetComponents<Collider>())
            if (col != null) Destroy(col);

        // 破棄が反映される 1 フレームを待つ。
        yield return null;

        // Without an Animator there are no bone transforms to build from, so the character stays
        // stripped but never becomes a ragdoll.
        if (anim == null) yield break;
        var transforms = new System.Collections.Generic.Dictionary<HumanBodyBones, Transform>();
        foreach (var b in RagdollBuilder.Bones)
        {
            var t = anim.GetBoneTransform(b.bone);
            if (t != null) transforms[b.bone] = t;
        }

        RagdollBuilder.Build(transforms, new RagdollBuilder.Settings
        {
            gravityMultiplier = gravityMultiplier,
            drag = boneDrag,
            angularDrag = boneAngularDrag,
            solverIterations = solverIterations,
            swingLimit = jointSwingLimit,
            twistLimit = jointTwistLimit,
            ignoreBoneCollisions = ignoreBoneCollisions,
        });

        // Freezing both position and rotation makes the hips a fixed anchor for the other joints.
        // This only happens if the hips bone was found.
        if (pinHips && transforms.TryGetValue(HumanBodyBones.Hips, out var hipsT))
        {
            var hipsRb = hipsT.GetComponent<Rigidbody>();
            if (hipsRb != null)
                hipsRb.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
        }

        // 初速。0 なら与えない。
        if (pendingImpulse != Vector3.zero)
        {
            foreach (var kv in transforms)
            {
                var rb = kv.Value.GetComponent<Rigidbody>();
                // Every bone gets the same velocity, so the body moves as one piece; for example,
                // (0, 5, 0) throws the whole ragdoll upward at 5 units per second.
                if (rb != null) rb.velocity = pendingImpulse;
            }
        }
        if (!attachRagdollCamera) yield break;
        var cam = Camera.main;
        if (cam != null)
        {
            var hipsBone = anim.GetBoneTransform(HumanBodyBones.Hips);
            var ragdollCam = cam.gameObject.AddComponent<RagdollCamera>();
            // Falls back to the character root when the rig has no hips bone.
            ragdollCam.target = hipsBone != null ? hipsBone : transform;
        }
    }
}

/*
 * Pulls the Hips bone of a humanoid Animator toward a point fixed in the target's local space
 * every frame, and can also ease the bone's rotation toward the target's. Awake resolves the bone
 * once, and LateUpdate does nothing while the bone or the target is missing.
 */
using UnityEngine;

// 一方のゲームオブジェクトの腰 (Hips) を、もう一方のゲームオブジェクトに
// 追従させる。Animator の後に動かすため LateUpdate で処理する。
public class HipsLink : MonoBehaviour
{
    [Tooltip("腰のボーンを持つ Animator。未指定なら自分と子から探す")]
    public Animator animator;

    [Tooltip("追従する相手")]
    public Transform target;

    [Tooltip("相手からの位置のずれ (相手のローカル基準)")]
    public Vector3 offset;

    [Tooltip("腰の向きも相手に合わせる")]
    public bool matchRotation;

    [Tooltip("追従の速さ。1 で即座、小さいほど遅れて付いていく")]
    [Range(0.01f, 1f)]
    public float follow = 0.2f;

    private Transform hipsBone;

    private void Awake()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (animator != null)
        {
            // If the bone cannot be resolved, hipsBone stays null and LateUpdate returns at once.
            hipsBone = animator.GetBoneTransform(HumanBodyBones.Hips);
        }
    }

    private void LateUpdate()
    {
        if (hipsBone == null || target == null)
        {
            return;
        }

        // The offset turns and scales with the target: offset (0, 1, 0) on a target scaled by 2
        // lands two world units along the target's local up.
        Vector3 desired = target.TransformPoint(offset);
        // Each frame covers the fraction follow of the remaining gap: with follow 0.2 and a 10 m
        // gap, the bone moves 2 m and 8 m remain.
        hipsBone.position = Vector3.Lerp(hipsBone.position, desired, follow);

        if (matchRotation)
        {
            hipsBone.rotation =
                Quaternion.Slerp(hipsBone.rotation, target.rotation, follow);
        }
    }
}

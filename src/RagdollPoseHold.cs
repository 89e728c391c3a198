/*
 * FixedUpdate keeps retrying Capture until at least one Animator bone has a Rigidbody. Capture
 * stores each such bone's body, parent and current local rotation. From then on, each physics step
 * finds the rotation still needed to return the body to its parent's rotation times the stored
 * local rotation. It applies a spring-damper angular acceleration about that axis.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ラグドールの各ボーンを、最初に記録した角度へトルクで戻す。
/// </summary>
public class RagdollPoseHold : MonoBehaviour
{
    [Tooltip("元の角度へ戻す強さ。大きいほど硬い")]
    public float stiffness = 300f;

    [Tooltip("揺れの収まりやすさ。小さいと振動する")]
    public float damping = 30f;

    [Tooltip("ボーンを取る Animator。未指定なら自分と子から探す")]
    public Animator animator;

    private struct Held
    {
        public Rigidbody body;
        public Transform parent;
        public Quaternion localRotation;
    }

    private readonly List<Held> held = new List<Held>();
    private bool captured;

    void Awake()
    {
        if (animator == null) animator = GetComponentInChildren<Animator>();
    }

    void FixedUpdate()
    {
        // 剛体が付くまで毎回記録を試みる
        if (!captured) { Capture(); return; }
        foreach (var h in held)
        {
            if (h.body == null) continue;

            var target = (h.parent != null ? h.parent.rotation * h.localRotation : h.localRotation)
                         * Quaternion.Inverse(h.body.rotation);
            target.ToAngleAxis(out var angle, out var axis);
            // Maps the angle into -180..180 so the torque turns the short way; 270 becomes -90.
            if (angle > 180f) angle -= 360f;
            if (Mathf.Abs(angle) < 0.01f) continue;
            // 軸が求まらないときは飛ばす
            if (float.IsInfinity(axis.x)) continue;

            // The spring term is the angle in radians times stiffness, minus angular velocity
            // times damping; 10 degrees at a stiffness of 300 gives about 52.
            var drive = axis.normalized * (angle * Mathf.Deg2Rad * stiffness) -
                        h.body.angularVelocity * damping;
            h.body.AddTorque(drive, ForceMode.Acceleration);
        }
    }

    void Capture()
    {
        if (animator == null) return;
        foreach (var b in RagdollBuilder.Bones)
        {
            var t = animator.GetBoneTransform(b.bone);
            if (t == null) continue;
            var rb = t.GetComponent<Rigidbody>();
            if (rb == null) continue;
            held.Add(new Held
            {
                body = rb,
                parent = t.parent,
                localRotation = t.localRotation,
            });
        }
        if (held.Count > 0) captured = true;
    }
}

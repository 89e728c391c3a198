/*
 * Bones lists each ragdoll bone with its parent and capsule radius, and ParentTable is derived
 * from it once to answer ParentOf. Build makes two passes over that list. The first pass gives
 * each supplied bone a Rigidbody, plus a capsule and a gravity scaler if colliderBones selects it.
 * The second joins each bone to its nearest ancestor that received a Rigidbody, so a child links
 * past any missing parent. Finally, if requested, every pair of the new colliders is told to
 * ignore each other.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 骨組みの各ボーンにコライダーと Rigidbody と CharacterJoint を足してラグドールにする。
/// </summary>
public static class RagdollBuilder
{
    // ボーン, 親ボーン, コライダーの半径
    // ラグドールに使う 13 のボーン
    public static readonly (HumanBodyBones bone, HumanBodyBones parent, float radius)[] Bones = new[]
    {
        (HumanBodyBones.Hips,          HumanBodyBones.LastBone,      0.12f),
        (HumanBodyBones.Spine,         HumanBodyBones.Hips,          0.10f),
        (HumanBodyBones.Chest,         HumanBodyBones.Spine,         0.10f),
        (HumanBodyBones.Neck,          HumanBodyBones.Chest,         0.06f),
        (HumanBodyBones.Head,          HumanBodyBones.Neck,          0.09f),
        (HumanBodyBones.LeftUpperArm,  HumanBodyBones.Chest,         0.06f),
        (HumanBodyBones.LeftLowerArm,  HumanBodyBones.LeftUpperArm,  0.05f),
        (HumanBodyBones.RightUpperArm, HumanBodyBones.Chest,         0.06f),
        (HumanBodyBones.RightLowerArm, HumanBodyBones.RightUpperArm, 0.05f),
        (HumanBodyBones.LeftUpperLeg,  HumanBodyBones.Hips,          0.09f),
        (HumanBodyBones.LeftLowerLeg,  HumanBodyBones.LeftUpperLeg,  0.08f),
        (HumanBodyBones.RightUpperLeg, HumanBodyBones.Hips,          0.09f),
        (HumanBodyBones.RightLowerLeg, HumanBodyBones.RightUpperLeg, 0.08f),
    };

    /// <summary>
    /// Hips maps to LastBone, which marks the root.
    /// </summary>
    private static Dictionary<HumanBodyBones, HumanBodyBones> BuildParentTable()
    {
        var table = new Dictionary<HumanBodyBones, HumanBodyBones>(Bones.Length);
        foreach (var (bone, parent, _) in Bones) table[bone] = parent;
        return table;
    }

    /// <summary>
    /// Static initializers run in source order, so this line must stay below Bones or it would read
    /// a null array.
    /// </summary>
    private static readonly Dictionary<HumanBodyBones, HumanBodyBones> ParentTable = BuildParentTable();

    public static HumanBodyBones ParentOf(HumanBodyBones bone)
    {
        // Hips, and any bone not in the list, yields LastBone, which ends the climb in
        // FindAncestorBody.
        return ParentTable.TryGetValue(bone, out var parent) ? parent : HumanBodyBones.LastBone;
    }

    public struct Settings
    {
        public float gravityMultiplier;
        public float drag;
        public float angularDrag;
        public int solverIterations;
        public float swingLimit;
        public float twistLimit;
        public bool ignoreBoneCollisions;

        /// <summary>
        /// Drag and solverIterations are left at 0, which means no linear drag and the engine's own
        /// solver counts.
        /// </summary>
        public static Settings Default => new Settings
        {
            gravityMultiplier = 3f,
            angularDrag = 5f,
            swingLimit = 40f,
            twistLimit = 30f,
            ignoreBoneCollisions = true,
        };
    }

    public static void Build(
        IDictionary<HumanBodyBones, Transform> boneTransforms,
        Settings s,
        ICollection<HumanBodyBones> colliderBones = null)
    {
        // colliderBones が null なら全ボーンに当たりを付ける。指定したボーンだけに絞れる。

        // Rigidbody を先に付けないと親を探せない
        var rbs = new Dictionary<HumanBodyBones, Rigidbody>();

        // ボーンのコライダー同士の衝突判定を切るための集合
        var colliders = new List<Collider>();

        foreach (var (bone, _, radius) in Bones)
        {
            // Missing or null transforms are skipped, so a rig without Neck, for example, still
            // builds every other bone.
            if (!boneTransforms.TryGetValue(bone, out var t) || t == null) continue;
            var withCollider = colliderBones == null || colliderBones.Contains(bone);

            // カプセルコライダーを付ける
            if (withCollider)
            {
                var col = t.gameObject.AddComponent<CapsuleCollider>();
                col.radius = radius;
                // The capsule is four radii tall; for example, the hips radius of 0.12 gives a
                // height of 0.48.
                col.height = radius * 4f;
                colliders.Add(col);
            }

            var rb = t.gameObject.AddComponent<Rigidbody>();
            // コライダーのない骨は軽くし、重力もかけない
            rb.mass = withCollider ? 1f : 0.01f;
            if (!withCollider) rb.useGravity = false;
            rb.drag = s.drag;
            rb.angularDrag = s.angularDrag;
            if (s.solverIterations > 0)
            {
                rb.solverIterations = s.solverIterations;
                // Velocity iterations are half the position iterations, with a minimum of 1: 8
                // gives 4, and 1 gives 0, which is raised to 1.
                rb.solverVelocityIterations = Mathf.Max(1, s.solverIterations / 2);
            }
            rb.constraints = RigidbodyConstraints.None;
            // 速く動く骨がコライダーをすり抜けないように
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            rbs[bone] = rb;
            // Only bones with colliders get a SlicedGravityScaler with the multiplier; bones
            // without colliders have gravity turned off above.
            if (withCollider) t.gameObject.AddComponent<SlicedGravityScaler>()
                .gravityMultiplier = s.gravityMultiplier;
        }

        // 関節を付ける
        foreach (var (bone, parent, _) in Bones)
        {
            if (!boneTransforms.TryGetValue(bone, out var t) || t == null) continue;
            // Climbing past bones without a body means that when Chest is absent, for example,
            // Neck joins Spine.
            var parentRb = FindAncestorBody(parent, rbs);
            // Hips has no ancestor, so it gets no joint and moves freely.
            if (parentRb == null) continue;

            var joint = t.gameObject.AddComponent<CharacterJoint>();
            joint.connectedBody = parentRb;
            joint.enableProjection = true;
            joint.lowTwistLimit  = new SoftJointLimit { limit = -s.twistLimit };
            joint.highTwistLimit = new SoftJointLimit { limit =  s.twistLimit };
            joint.swing1Limit    = new SoftJointLimit { limit =  s.swingLimit };
            // The second swing axis allows 70 percent of the first; 40 degrees gives 28.
            joint.swing2Limit    = new SoftJointLimit { limit =  s.swingLimit * 0.7f };
        }

        // 体パーツ間の衝突判定を切る
        if (s.ignoreBoneCollisions)
        {
            // Each collider is paired once with every later one, so n colliders make n(n-1)/2
            // calls, which is 78 for all 13 bones.
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    Physics.IgnoreCollision(colliders[i], colliders[j]);
        }
    }

    private static Rigidbody FindAncestorBody(HumanBodyBones bone, Dictionary<HumanBodyBones, Rigidbody> rbs)
    {
        // 親が付けてなければさらに上へ
        var cur = bone;
        while (cur != HumanBodyBones.LastBone)
        {
            if (rbs.TryGetValue(cur, out var rb)) return rb;
            cur = ParentOf(cur);
        }
        return null;
    }
}

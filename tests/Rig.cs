/*
 * Builds the humanoid rig the tests share. Humanoid creates Model with an Animator and one
 * transform per Layout entry at fixed world positions. Bone finds a bone through that Animator,
 * and AddSkin wraps the bones in a skinned tube mesh. Parallel test runs are turned off for the
 * assembly because the tests share one scene and static state that each test resets.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A humanoid rig for the tests: transforms named after the bones under an Animator.</summary>
static class Rig
{
    /// <summary>
    /// Each entry gives the bone, its parent and its world position; LastBone marks Hips as the
    /// root, and every parent comes before its children so Humanoid finds it already built.
    /// </summary>
    static readonly (HumanBodyBones bone, HumanBodyBones parent, Vector3 position)[] Layout =
    {
        (HumanBodyBones.Hips, HumanBodyBones.LastBone, new Vector3(0f, 1f, 0f)),
        (HumanBodyBones.Spine, HumanBodyBones.Hips, new Vector3(0f, 1.1f, 0f)),
        (HumanBodyBones.Chest, HumanBodyBones.Spine, new Vector3(0f, 1.3f, 0f)),
        (HumanBodyBones.Neck, HumanBodyBones.Chest, new Vector3(0f, 1.5f, 0f)),
        (HumanBodyBones.Head, HumanBodyBones.Neck, new Vector3(0f, 1.6f, 0f)),
        (HumanBodyBones.LeftUpperArm, HumanBodyBones.Chest, new Vector3(-0.2f, 1.45f, 0f)),
        (HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftUpperArm, new Vector3(-0.45f, 1.45f, 0f)),
        (HumanBodyBones.LeftHand, HumanBodyBones.LeftLowerArm, new Vector3(-0.7f, 1.45f, 0f)),
        (HumanBodyBones.RightUpperArm, HumanBodyBones.Chest, new Vector3(0.2f, 1.45f, 0f)),
        (HumanBodyBones.RightLowerArm, HumanBodyBones.RightUpperArm, new Vector3(0.45f, 1.45f, 0f)),
        (HumanBodyBones.RightHand, HumanBodyBones.RightLowerArm, new Vector3(0.7f, 1.45f, 0f)),
        (HumanBodyBones.LeftUpperLeg, HumanBodyBones.Hips, new Vector3(-0.1f, 0.95f, 0f)),
        (HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftUpperLeg, new Vector3(-0.1f, 0.5f, 0f)),
        (HumanBodyBones.LeftFoot, HumanBodyBones.LeftLowerLeg, new Vector3(-0.1f, 0.1f, 0f)),
        (HumanBodyBones.RightUpperLeg, HumanBodyBones.Hips, new Vector3(0.1f, 0.95f, 0f)),
        (HumanBodyBones.RightLowerLeg, HumanBodyBones.RightUpperLeg, new Vector3(0.1f, 0.5f, 0f)),
        (HumanBodyBones.RightFoot, HumanBodyBones.RightLowerLeg, new Vector3(0.1f, 0.1f, 0f)),
    };

    /// <summary>root (name) → "Model" with an Animator → Hips → ... ; the root stands at the origin.</summary>
    public static GameObject Humanoid(string name = "Avatar")
    {
        var root = new GameObject(name);
        var model = new GameObject("Model");
        model.transform.SetParent(root.transform, false);
        model.AddComponent<Animator>();
        var made = new Dictionary<HumanBodyBones, Transform>();
        foreach (var (bone, parent, position) in Layout)
        {
            var t = new GameObject(bone.ToString()).transform;
            // Hips, the only bone whose parent is not in the dictionary, goes under Model; the
            // world position is set after parenting so it is not disturbed by it.
            t.SetParent(made.TryGetValue(parent, out var p) ? p : model.transform, false);
            t.position = position;
            made[bone] = t;
        }
        return root;
    }

    /// <summary>
    /// Inactive children are searched too, so the bones of a disabled rig can still be found.
    /// </summary>
    public static Transform Bone(GameObject root, HumanBodyBones bone) =>
        root.GetComponentInChildren<Animator>(true).GetBoneTransform(bone);

    /// <summary>
    /// A child "Body" with a SkinnedMeshRenderer: for every bone with a parent, a four-sided tube from the parent
    /// (vertices weighted to the parent) to the bone (weighted to the bone).
    /// </summary>
    public static SkinnedMeshRenderer AddSkin(GameObject root)
    {
        var body = new GameObject("Body");
        body.transform.SetParent(root.transform, false);
        var bones = new List<Transform>();
        var verts = new List<Vector3>();
        var weights = new List<BoneWeight>();
        var tris = new List<int>();
        // Sixteen entries have a parent, giving sixteen tubes of 8 vertices and 8 triangles each;
        // a bone used by several tubes, such as Chest, keeps one bone index but gets its own ring
        // in each tube.
        foreach (var (bone, parent, _) in Layout)
        {
            if (parent == HumanBodyBones.LastBone) continue;
            Transform a = Bone(root, parent), b = Bone(root, bone);
            int ia = bones.IndexOf(a) >= 0 ? bones.IndexOf(a) : Add(bones, a);
            int ib = bones.IndexOf(b) >= 0 ? bones.IndexOf(b) : Add(bones, b);
            int start = verts.Count;
            foreach (var (t, index) in new[] { (a, ia), (b, ib) })
                for (int k = 0; k < 4; k++)
                {
                    // A ring of four points of radius 0.05 in the XZ plane, stored in Body's local
                    // space; the first four points belong to the parent and the next four to the
                    // bone.
                    float angle = k * Mathf.PI * 0.5f;
                    verts.Add(body.transform.InverseTransformPoint(t.position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.05f));
                    weights.Add(new BoneWeight { boneIndex0 = index, weight0 = 1f });
                }
            for (int k = 0; k < 4; k++)
            {
                // Side k joins points k and k+1 of both rings with two triangles; the modulo wraps
                // point 3 back to 0 to close the tube.
                int a0 = start + k, a1 = start + (k + 1) % 4, b0 = a0 + 4, b1 = a1 + 4;
                tris.AddRange(new[] { a0, b0, a1, b1, a1, b0 });
            }
        }
        var mesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray(), boneWeights = weights.ToArray() };
        var poses = new Matrix4x4[bones.Count];
        // Each bind pose maps Body's local space into the bone's space, so with the bones where
        // they are now, the skinned vertices land on their stored positions.
        for (int i = 0; i < poses.Length; i++) poses[i] = bones[i].worldToLocalMatrix * body.transform.localToWorldMatrix;
        mesh.bindposes = poses;
        var skin = body.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = mesh;
        skin.bones = bones.ToArray();
        skin.sharedMaterial = new Material((Shader)null) { name = "Skin" };
        return skin;
    }

    /// <summary>
    /// Appends the transform and returns its new index.
    /// </summary>
    static int Add(List<Transform> list, Transform t)
    {
        list.Add(t);
        return list.Count - 1;
    }
}

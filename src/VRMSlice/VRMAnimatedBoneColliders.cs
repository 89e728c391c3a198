/*
 * Makes an avatar cuttable and turns the cut halves into falling bodies. Start puts a capsule on
 * each humanoid bone listed in RagdollBuilder.Bones, then gives every capsule under the object a
 * trigger box child with a VRMHitBox pointing back here. FixNamesBeforeSlice and
 * CaptureSkinWeights build the name-keyed vertex-to-bone table that handleSlice passes to
 * SlicedPartRagdoll.TryBuild for each part; parts it cannot rig fall as one rigid body.
 * SetPhysicsConfig sets the values those bodies use, and SetSlicePlane only feeds the gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// VRM アバターのルートにアタッチして使用。
    /// 動くボーンに CapsuleCollider を付け、それぞれに切断判定用の VRMHitBox を作る。
    /// VRMSliceBlade に斬られると、TurboSlicer から渡された断片をラグドールにする。
    /// </summary>
    public class VRMAnimatedBoneColliders : AbstractSliceHandler
    {
        [Tooltip("アバターの Animator (未指定時は子から探す)")]
        public Animator animator;

        [Tooltip("断片をラグドールにするのに必要な最少ヒューマノイドボーン数")]
        public int minimumBones = 2;

        private Vector3 slicePlaneNormal;
        private Vector3 slicePlanePoint;
        private bool hasSlicePlane;

        /// <summary>
        /// Defaults that handleSlice uses until SetPhysicsConfig replaces them.
        /// </summary>
        private float slicedMass = 5f;
        private float slicedDrag = 0.5f;
        private float slicedAngularDrag = 3f;
        private float slicedGravityMultiplier = 3f;

        // メッシュのオブジェクト名 → 頂点位置 → 最も重いボーン名
        private readonly Dictionary<string, Dictionary<Vector3, string>> capturedSkinWeights =
            new Dictionary<string, Dictionary<Vector3, string>>();

        // Awake ではなく Start：TurboSlicer の複製は Start の前に handleSlice が止める
        void Start()
        {
            // With no Animator found no bone capsules are added, but capsules already under the
            // object still get hit boxes below.
            if (animator == null) animator = GetComponentInChildren<Animator>();

            // ボーンに付けるので、コライダーはアニメーションに付いて動く
            foreach (var (bone, _, radius) in RagdollBuilder.Bones)
            {
                Transform t = animator != null ? animator.GetBoneTransform(bone) : null;
                if (t == null) continue;
                var capsule = t.gameObject.AddComponent<CapsuleCollider>();
                capsule.radius = radius;
                // Height is four radii along the capsule's default Y axis, centred on the bone:
                // radius 0.05 gives a 0.2 capsule reaching 0.1 either way.
                capsule.height = radius * 4f;
            }

            // CapsuleCollider ごとに、それを包むトリガーの BoxCollider を子に作る
            foreach (CapsuleCollider capsule in GetComponentsInChildren<CapsuleCollider>(true))
            {
                var hitBox = new GameObject("HitBox");
                hitBox.transform.SetParent(capsule.transform, false);
                hitBox.transform.localPosition = capsule.center;

                float diameter = capsule.radius * 2f;
                Vector3 size = new Vector3(diameter, diameter, diameter);
                // direction 0, 1 or 2 picks x, y or z, so the long side follows the capsule; Max
                // keeps it no shorter than the diameter, e.g. radius 0.3 and height 0.2 give a 0.6
                // cube.
                size[capsule.direction] = Mathf.Max(capsule.height, diameter);

                var box = hitBox.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = size;
                hitBox.AddComponent<VRMHitBox>().owner = this;
            }
        }

        /// <summary>
        /// Nothing else in this class reads the plane.
        /// </summary>
        public void SetSlicePlane(Vector3 normal, Vector3 point)
        {
            slicePlaneNormal = normal;
            slicePlanePoint = point;
            hasSlicePlane = true;
        }

        /// <summary>
        /// Read when handleSlice runs, so bodies already built keep their old values.
        /// </summary>
        public void SetPhysicsConfig(float mass, float drag, float angularDrag, float gravityMultiplier)
        {
            slicedMass = mass;
            slicedDrag = drag;
            slicedAngularDrag = angularDrag;
            slicedGravityMultiplier = gravityMultiplier;
        }

        /// <summary>
        /// 断片はボーンとスキン重みに名前で対応付けるので、子の名前を重複しないようにする。
        /// </summary>
        public void FixNamesBeforeSlice()
        {
            var used = new HashSet<string>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                string name = t.name;
                // The first object with a name keeps it and later ones get _1, _2 and so on,
                // skipping names already taken: three objects called Hair become Hair, Hair_1 and
                // Hair_2.
                for (int i = 1; !used.Add(name); i++) name = t.name + "_" + i;
                t.name = name;
            }
        }

        /// <summary>
        /// 今のポーズで焼いた頂点の位置ごとに、最も重いボーンの名前を記録する。
        /// </summary>
        public void CaptureSkinWeights()
        {
            capturedSkinWeights.Clear();
            foreach (SkinnedMeshRenderer skinned in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skinned.sharedMesh == null) continue;
                Mesh baked = new Mesh();
                skinned.BakeMesh(baked);
                Vector3[] verts = baked.vertices;
                BoneWeight[] weights = skinned.sharedMesh.boneWeights;
                Transform[] bones = skinned.bones;

                var byPosition = new Dictionary<Vector3, string>();
                // Stops at the shorter of the vertex and weight arrays, so a mesh without bone
                // weights adds an empty table.
                for (int i = 0; i < verts.Length && i < weights.Length; i++)
                {
                    // boneIndex0 が最も重い (Unity は重みの大きい順に並べる)
                    Transform bone = weights[i].boneIndex0 < bones.Length ? bones[weights[i].boneIndex0] : null;
                    // Vertices at one position, as at UV seams, share one entry and the last of
                    // them wins.
                    if (bone != null) byPosition[verts[i]] = bone.name;
                }
                // A later renderer with the same object name replaces the earlier table.
                capturedSkinWeights[skinned.gameObject.name] = byPosition;
            }
        }

        /// <summary>
        /// 一振りで一度だけ斬れるように、切断判定を止める。
        /// </summary>
        public void DisableAllHitBoxes()
        {
            foreach (VRMHitBox hitBox in GetComponentsInChildren<VRMHitBox>(true))
            {
                // Only the Collider is switched off; the VRMHitBox component itself stays enabled.
                Collider c = hitBox.GetComponent<Collider>();
                if (c != null) c.enabled = false;
            }
        }

        public override void handleSlice(GameObject[] results)
        {
            // Gravity, drag and angular drag come from SetPhysicsConfig; mass keeps the default,
            // as slicedMass reaches only the single-body fallback.
            var settings = RagdollBuilder.Settings.Default;
            settings.gravityMultiplier = slicedGravityMultiplier;
            settings.drag = slicedDrag;
            settings.angularDrag = slicedAngularDrag;

            foreach (GameObject part in results)
            {
                // ラグドールにできない断片は、複製のスクリプトと Animator を止めて一つの剛体として落とす
                if (!SlicedPartRagdoll.TryBuild(part, animator, capturedSkinWeights, minimumBones, settings))
                {
                    // The part's copies of this handler and of every VRMHitBox are among the
                    // scripts switched off.
                    foreach (MonoBehaviour mb in part.GetComponentsInChildren<MonoBehaviour>(true)) if (mb != null) mb.enabled = false;
                    foreach (Animator anim in part.GetComponentsInChildren<Animator>(true)) anim.enabled = false;
                    var rb = part.AddComponent<Rigidbody>();
                    rb.mass = slicedMass;
                    rb.drag = slicedDrag;
                    rb.angularDrag = slicedAngularDrag;
                    part.AddComponent<SlicedGravityScaler>().gravityMultiplier = slicedGravityMultiplier;
                }
                // Added whether or not the part became a ragdoll.
                part.AddComponent<SeveredHeadPart>();
            }
        }

        void OnDrawGizmosSelected()
        {
            if (!hasSlicePlane) return;

            // 切断平面を四角と法線で描く
            Vector3 u = Vector3.Cross(slicePlaneNormal, Vector3.up);
            // For a unit normal, a cross product shorter than 0.1 means the normal is within about
            // 6 degrees of vertical, so right is used instead of up.
            if (u.sqrMagnitude < 0.01f) u = Vector3.Cross(slicePlaneNormal, Vector3.right);
            u = u.normalized * 0.5f;
            // For a unit normal, u and v are perpendicular with length 0.5, so the corners ±u±v
            // form a 1 by 1 square on the point, and the normal line is 0.3 long.
            Vector3 v = Vector3.Cross(slicePlaneNormal, u);
            Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
            Gizmos.DrawLine(slicePlanePoint + u + v, slicePlanePoint + u - v);
            Gizmos.DrawLine(slicePlanePoint + u - v, slicePlanePoint - u - v);
            Gizmos.DrawLine(slicePlanePoint - u - v, slicePlanePoint - u + v);
            Gizmos.DrawLine(slicePlanePoint - u + v, slicePlanePoint + u + v);
            Gizmos.DrawLine(slicePlanePoint, slicePlanePoint + slicePlaneNormal * 0.3f);
        }
    }
}

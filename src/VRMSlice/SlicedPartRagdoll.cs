using System.Collections.Generic;
using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// Turns a sliced-off part into a ragdoll of its own: rebinds the part's
    /// mesh onto the matching humanoid bones found under it, discards
    /// everything that was driving the source, and builds the collider +
    /// rigidbody skeleton for it to fall with. Bones are matched by name.
    /// </summary>
    public static class SlicedPartRagdoll
    {
        /// <summary>
        /// Cell size of the grid used to find the nearest already-weighted vertex.
        /// </summary>
        private const float NeighbourCellSize = 0.02f;

        /// <summary>
        /// Rebinds and ragdolls <paramref name="part"/>, which is expected to
        /// carry its geometry on plain MeshRenderers.
        /// </summary>
        /// <param name="part">The sliced part.</param>
        /// <param name="sourceAnimator">Animator on the source avatar, for looking up whichever of its humanoid bones exist among this part's descendants.</param>
        /// <param name="capturedSkinWeights">Original skin weights, by mesh object name then vertex position.</param>
        /// <param name="minimumBones">Fewest humanoid bones a part must contain to be turned into a ragdoll.</param>
        /// <param name="settings">Collider/rigidbody parameters for the ragdoll.</param>
        /// <returns>True if the part was turned into a ragdoll; false if it was too small or unsuitable and left as plain geometry.</returns>
        public static bool TryBuild(GameObject part, Animator sourceAnimator,
            Dictionary<string, Dictionary<Vector3, string>> capturedSkinWeights,
            int minimumBones, RagdollBuilder.Settings settings)
        {
            // Both rejections before StripDrivers leave the part untouched.
            if (part == null || sourceAnimator == null) return false;

            Dictionary<string, Transform> byName = new Dictionary<string, Transform>();
            // The part root itself is not collected, and a later descendant with a duplicate name
            // replaces an earlier one.
            CollectDescendants(part.transform, byName);

            Dictionary<HumanBodyBones, Transform> boneTransforms = new Dictionary<HumanBodyBones, Transform>();
            foreach (var bone in RagdollBuilder.Bones)
            {
                Transform sourceBone = sourceAnimator.GetBoneTransform(bone.bone);
                if (sourceBone == null) continue;
                // Humanoid bones not under this part are skipped, so a forearm piece finds only
                // the arm bones it holds.
                if (!byName.TryGetValue(sourceBone.name, out Transform partBone) || partBone == null) continue;
                boneTransforms[bone.bone] = partBone;
            }

            if (boneTransforms.Count < minimumBones) return false;

            if (!HasReskinnableMesh(part)) return false;

            // From here on the part is modified, so every rejection check must stay above this
            // call.
            StripDrivers(part);

            HashSet<HumanBodyBones> used = Reskin(part, boneTransforms, byName, capturedSkinWeights);

            // Only the bones the mesh is weighted to, plus their ancestors found
            // in this part, get a collider and rigidbody.
            Dictionary<HumanBodyBones, Transform> ragdollBones = new Dictionary<HumanBodyBones, Transform>();
            foreach (HumanBodyBones usedBone in used)
            {
                // The walk continues past ancestors missing from the part and ends at LastBone,
                // which ParentOf gives for the root.
                for (HumanBodyBones cur = usedBone; cur != HumanBodyBones.LastBone; cur = RagdollBuilder.ParentOf(cur))
                {
                    if (boneTransforms.TryGetValue(cur, out Transform t))
                        ragdollBones[cur] = t;
                }
            }

            // Passing used lets the builder tell weighted bones from ancestors added only to
            // connect them.
            RagdollBuilder.Build(ragdollBones, settings, used);
            return true;
        }

        private static bool HasReskinnableMesh(GameObject part)
        {
            foreach (MeshFilter filter in part.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null || !mesh.isReadable || mesh.vertexCount == 0) continue;
                if (filter.GetComponent<MeshRenderer>() == null) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebinds every readable mesh in <paramref name="part"/> onto
        /// <paramref name="boneTransforms"/> with one bone per vertex, and
        /// replaces its <see cref="MeshRenderer"/> with a
        /// <see cref="SkinnedMeshRenderer"/> so it follows the ragdoll.
        /// </summary>
        /// <param name="part">Root of the sliced part.</param>
        /// <param name="boneTransforms">Bone -> Transform under <paramref name="part"/>.</param>
        /// <param name="byName">Every transform under <paramref name="part"/>, by name.</param>
        /// <param name="capturedSkinWeights">Original skin weights, by mesh object name then vertex position.</param>
        /// <returns>The humanoid bones any of this part's meshes are actually weighted to.</returns>
        private static HashSet<HumanBodyBones> Reskin(GameObject part,
            Dictionary<HumanBodyBones, Transform> boneTransforms, Dictionary<string, Transform> byName,
            Dictionary<string, Dictionary<Vector3, string>> capturedSkinWeights)
        {
            HashSet<HumanBodyBones> reachedBones = new HashSet<HumanBodyBones>();

            // One bone array/order shared by every mesh of the part.
            List<HumanBodyBones> orderedBones = new List<HumanBodyBones>(boneTransforms.Keys);
            Transform[] bones = new Transform[orderedBones.Count];
            Dictionary<HumanBodyBones, int> boneIndex = new Dictionary<HumanBodyBones, int>(orderedBones.Count);
            Dictionary<Transform, int> indexOfT = new Dictionary<Transform, int>(orderedBones.Count);
            for (int i = 0; i < orderedBones.Count; i++)
            {
                bones[i] = boneTransforms[orderedBones[i]];
                boneIndex[orderedBones[i]] = i;
                indexOfT[bones[i]] = i;
            }
            // Without Hips the root is whichever bone comes first in that order.
            Transform rootBone = boneTransforms.TryGetValue(HumanBodyBones.Hips, out Transform hips) ? hips : bones[0];

            List<Segment> segments = BuildSegments(boneTransforms, boneIndex);
            // Shared by all meshes because a resolved name depends only on the part, not the mesh.
            Dictionary<string, int> nameToIndex = new Dictionary<string, int>();

            foreach (MeshFilter filter in part.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (mesh == null || renderer == null) continue;

                // Vertices of an unreadable mesh can't be rewritten; it stays as it is.
                if (!mesh.isReadable) continue;

                Transform t = filter.transform;
                Vector3[] verts = mesh.vertices;
                BoneWeight[] weights = new BoneWeight[verts.Length];

                // Precedence per vertex: the captured weight by position, else the
                // bone of the nearest vertex that got one, else the nearest bone
                // segment.
                Dictionary<Vector3, string> captured = null;
                // Keyed by object name, so meshes whose objects share a name read the same table.
                capturedSkinWeights?.TryGetValue(t.gameObject.name, out captured);

                // Fallbacks wait until every captured vertex is in the lookup, so they can borrow
                // from any of them, not only earlier ones.
                List<int> needsFallback = new List<int>();
                // Built in the mesh's local space; with 0.02-unit cells and at most 8 rings it
                // reaches about 0.16 units.
                NearestVertexLookup lookup = new NearestVertexLookup(NeighbourCellSize);
                for (int i = 0; i < verts.Length; i++)
                {
                    int resolved = -1;
                    // Dictionary lookup uses exact Vector3 equality, so only vertices whose local
                    // position is unchanged since capture match.
                    if (captured != null && captured.TryGetValue(verts[i], out string boneName))
                        resolved = ResolveBoneName(boneName, byName, indexOfT, nameToIndex);

                    if (resolved < 0)
                    {
                        needsFallback.Add(i);
                        continue;
                    }

                    // One bone at full weight, so each vertex moves rigidly with a single bone.
                    weights[i] = new BoneWeight { boneIndex0 = resolved, weight0 = 1f };
                    reachedBones.Add(orderedBones[resolved]);
                    lookup.Add(verts[i], resolved);
                }

                foreach (int i in needsFallback)
                {
                    if (!lookup.TryFindNearest(verts[i], out int best))
                        best = NearestSegmentBone(t.TransformPoint(verts[i]), segments);
                    weights[i] = new BoneWeight { boneIndex0 = best, weight0 = 1f };
                    reachedBones.Add(orderedBones[best]);
                }

                // Bind poses taken from the current pose, so the mesh stays where it is.
                Matrix4x4 localToWorld = t.localToWorldMatrix;
                Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
                for (int i = 0; i < bones.Length; i++)
                    bindPoses[i] = bones[i].worldToLocalMatrix * localToWorld;

                // Written into a copy, so another filter sharing the mesh keeps its own weights
                // and bind poses.
                mesh = Object.Instantiate(mesh);
                mesh.boneWeights = weights;
                mesh.bindposes = bindPoses;

                // Read before the renderer is destroyed.
                Material[] materials = renderer.sharedMaterials;
                // Immediate removal so the MeshRenderer is gone before a second renderer is added
                // to the same object.
                Object.DestroyImmediate(renderer);
                Object.DestroyImmediate(filter);
                SkinnedMeshRenderer rebound = t.gameObject.AddComponent<SkinnedMeshRenderer>();
                rebound.sharedMaterials = materials;
                rebound.bones = bones;
                rebound.rootBone = rootBone;
                rebound.sharedMesh = mesh;
                // Bounds are recomputed every frame, so culling follows the ragdoll as it falls
                // away from its start position.
                rebound.updateWhenOffscreen = true;
            }

            return reachedBones;
        }

        /// <summary>
        /// Looks a captured bone name back up to a bone index that still exists
        /// under this part. Walks up the named transform's parents through
        /// <paramref name="indexOfT"/> when the named bone itself is not one of
        /// the part's bones, and caches both hits and misses by name.
        /// </summary>
        private static int ResolveBoneName(string boneName, Dictionary<string, Transform> byName,
            Dictionary<Transform, int> indexOfT, Dictionary<string, int> cache)
        {
            // Misses are cached as -1 too, so an unmatched name is searched only once.
            if (cache.TryGetValue(boneName, out int cached)) return cached;

            int resolved = -1;
            if (byName.TryGetValue(boneName, out Transform t))
            {
                // Starts at the named transform itself; a finger bone outside the part's set
                // resolves to the nearest ancestor that is a part bone, such as the hand.
                for (var cur = t; cur != null; cur = cur.parent)
                {
                    if (indexOfT.TryGetValue(cur, out int i)) { resolved = i; break; }
                }
            }
            cache[boneName] = resolved;
            return resolved;
        }

        private struct Segment
        {
            public Vector3 a;
            public Vector3 b;
            public int boneIndex;
        }

        /// <summary>
        /// World-space segments: one per bone from its parent's position to its
        /// own, assigned to the parent, plus a zero-length point segment at every
        /// bone's own position.
        /// </summary>
        private static List<Segment> BuildSegments(Dictionary<HumanBodyBones, Transform> boneTransforms,
            Dictionary<HumanBodyBones, int> indexOf)
        {
            List<Segment> segments = new List<Segment>();
            foreach (var bone in RagdollBuilder.Bones)
            {
                // A bone without a parent gives no edge, only the point segment below.
                if (bone.parent == HumanBodyBones.LastBone) continue;
                if (!boneTransforms.TryGetValue(bone.bone, out Transform child)) continue;
                if (!boneTransforms.TryGetValue(bone.parent, out Transform parent)) continue;

                segments.Add(new Segment
                {
                    a = parent.position,
                    b = child.position,
                    boneIndex = indexOf[bone.parent],
                });
            }
            foreach (var pair in boneTransforms)
            {
                // Point segments let bones with no parent or child in the part still be chosen.
                segments.Add(new Segment { a = pair.Value.position, b = pair.Value.position, boneIndex = indexOf[pair.Key] });
            }
            return segments;
        }

        private static int NearestSegmentBone(Vector3 worldPoint, List<Segment> segments)
        {
            // Stays 0 when there are no segments.
            int best = 0;
            float bestDist = float.MaxValue;
            for (int i = 0; i < segments.Count; i++)
            {
                float d = SqrDistanceToSegment(worldPoint, segments[i].a, segments[i].b);
                if (d < bestDist) { bestDist = d; best = segments[i].boneIndex; }
            }
            return best;
        }

        private static float SqrDistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            // Lengths under 1e-4 count as points, avoiding division by near zero.
            if (len2 < 1e-8f) return (p - a).sqrMagnitude;
            // For example, a=(0,0,0), b=(0,1,0), p=(1,2,0) gives t=2, clamped to 1, so the
            // distance is to b, squared 1.
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return (p - (a + ab * t)).sqrMagnitude;
        }

        private static void StripDrivers(GameObject part)
        {
            // Everything that was driving or colliding this part is disabled or removed.
            foreach (MonoBehaviour mb in part.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Entries for missing scripts come back as null.
                if (mb == null) continue;
                mb.enabled = false;
            }

            foreach (Animator animator in part.GetComponentsInChildren<Animator>(true)) animator.enabled = false;

            foreach (CharacterController controller in part.GetComponentsInChildren<CharacterController>(true))
                Object.DestroyImmediate(controller);

            foreach (Rigidbody rb in part.GetComponentsInChildren<Rigidbody>(true))
                Object.DestroyImmediate(rb);

            foreach (Collider collider in part.GetComponentsInChildren<Collider>(true))
                Object.DestroyImmediate(collider);
        }

        private static void CollectDescendants(Transform t, Dictionary<string, Transform> result)
        {
            foreach (Transform child in t)
            {
                // Recursion visits children before later siblings, so on a name clash the last one
                // in depth-first order wins.
                result[child.name] = child;
                CollectDescendants(child, result);
            }
        }

        /// <summary>
        /// Nearest-point lookup: a hash grid over the added vertices, searched
        /// in growing cubes of cells until one of them holds a point.
        /// </summary>
        private sealed class NearestVertexLookup
        {
            private readonly float cellSize;
            private readonly Dictionary<Vector3Int, List<int>> cells = new Dictionary<Vector3Int, List<int>>();
            private readonly List<Vector3> points = new List<Vector3>();
            private readonly List<int> bones = new List<int>();

            public NearestVertexLookup(float cellSize) { this.cellSize = cellSize; }

            public void Add(Vector3 p, int boneIndex)
            {
                Vector3Int key = Key(p);
                if (!cells.TryGetValue(key, out List<int> list))
                    cells[key] = list = new List<int>();
                // Entries are indices into points and bones, which are always appended together.
                list.Add(points.Count);
                points.Add(p);
                bones.Add(boneIndex);
            }

            public bool TryFindNearest(Vector3 p, out int boneIndex)
            {
                boneIndex = -1;
                // An empty lookup returns false at once, sending the vertex to the segment
                // fallback.
                if (points.Count == 0) return false;
                Vector3Int origin = Key(p);
                // Ring 1 is a 3x3x3 block of cells; ring 8 is 17 cells per side.
                for (int ring = 1; ring <= 8; ring++)
                {
                    float best = float.MaxValue;
                    int bestBone = -1;
                    for (int x = -ring; x <= ring; x++)
                    for (int y = -ring; y <= ring; y++)
                    for (int z = -ring; z <= ring; z++)
                    {
                        Vector3Int key = new Vector3Int(origin.x + x, origin.y + y, origin.z + z);
                        if (!cells.TryGetValue(key, out List<int> list)) continue;
                        foreach (int i in list)
                        {
                            float d = (points[i] - p).sqrMagnitude;
                            if (d < best) { best = d; bestBone = bones[i]; }
                        }
                    }
                    // Stops at the first ring holding any point.
                    if (bestBone >= 0) { boneIndex = bestBone; return true; }
                }
                return false;
            }

            /// <summary>
            /// Floor rather than truncation keeps small negative coordinates out of cell 0: -0.01 /
            /// 0.02 = -0.5 gives cell -1.
            /// </summary>
            private Vector3Int Key(Vector3 p) => new Vector3Int(
                Mathf.FloorToInt(p.x / cellSize),
                Mathf.FloorToInt(p.y / cellSize),
                Mathf.FloorToInt(p.z / cellSize));
        }
    }
}

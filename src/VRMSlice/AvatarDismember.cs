using System.Collections.Generic;
using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// Blows an avatar apart: every skinned mesh is baked in its current
    /// pose and its triangles are shared out among the ragdoll body parts,
    /// each of which becomes a rigid piece of its own.
    /// </summary>
    public static class AvatarDismember
    {
        public struct Settings
        {
            public float mass;
            public float drag;
            public float angularDrag;
            public float gravityMultiplier;
            /// <summary>Material of the polygon that closes each cut; null leaves the pieces hollow.</summary>
            public Material crossSectionMaterial;
        }

        /// <summary>
        /// Splits <paramref name="avatar"/> into one piece per renderer and body part.
        /// </summary>
        /// <returns>The pieces; empty when the avatar has no active skinned mesh.</returns>
        public static List<GameObject> Split(GameObject avatar, Animator anim, Settings settings)
        {
            List<GameObject> pieces = new List<GameObject>();

            // Bone transform -> the body part it is.
            Dictionary<Transform, HumanBodyBones> partOfBone = new Dictionary<Transform, HumanBodyBones>();
            foreach (var bone in RagdollBuilder.Bones)
            {
                Transform t = anim.GetBoneTransform(bone.bone);
                if (t != null) partOfBone[t] = bone.bone;
            }

            foreach (SkinnedMeshRenderer skinned in avatar.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (skinned.sharedMesh == null) continue;
                Mesh baked = new Mesh();
                skinned.BakeMesh(baked);
                Vector3[] verts = baked.vertices;
                Vector2[] uv = baked.uv;
                BoneWeight[] weights = skinned.sharedMesh.boneWeights;
                Transform[] bones = skinned.bones;

                // Vertices at one position (split at UV seams) share one index, so edges are matched by place.
                Dictionary<Vector3, int> firstAt = new Dictionary<Vector3, int>();
                int[] weld = new int[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                {
                    if (!firstAt.TryGetValue(verts[i], out weld[i])) firstAt[verts[i]] = weld[i] = i;
                }

                // Each triangle goes to the body part of its first vertex's heaviest bone (boneIndex0).
                Dictionary<HumanBodyBones, List<int>[]> trianglesOf = new Dictionary<HumanBodyBones, List<int>[]>();
                Dictionary<long, HashSet<HumanBodyBones>> partsAtEdge = new Dictionary<long, HashSet<HumanBodyBones>>();
                List<(HumanBodyBones part, int a, int b)> edges = new List<(HumanBodyBones, int, int)>();
                for (int s = 0; s < baked.subMeshCount; s++)
                {
                    int[] tris = baked.GetTriangles(s);
                    for (int i = 0; i < tris.Length; i += 3)
                    {
                        int boneIndex = tris[i] < weights.Length ? weights[tris[i]].boneIndex0 : 0;
                        HumanBodyBones part = BodyPartOf(boneIndex < bones.Length ? bones[boneIndex] : null, partOfBone);

                        if (!trianglesOf.TryGetValue(part, out List<int>[] subMeshes))
                        {
                            trianglesOf[part] = subMeshes = new List<int>[baked.subMeshCount];
                            for (int k = 0; k < subMeshes.Length; k++) subMeshes[k] = new List<int>();
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            int a = tris[i + k], b = tris[i + (k + 1) % 3];
                            subMeshes[s].Add(a);
                            edges.Add((part, a, b));
                            long key = EdgeKey(weld[a], weld[b]);
                            if (!partsAtEdge.TryGetValue(key, out var parts)) partsAtEdge[key] = parts = new HashSet<HumanBodyBones>();
                            parts.Add(part);
                        }
                    }
                }

                Material[] materials = skinned.sharedMaterials;
                foreach (var entry in trianglesOf)
                {
                    Transform bone = anim.GetBoneTransform(entry.Key) ?? skinned.transform;
                    GameObject piece = new GameObject(skinned.name + "_" + entry.Key);
                    piece.transform.SetPositionAndRotation(bone.position, bone.rotation);

                    // Vertices move into the piece's own space; only the ones its triangles use are kept.
                    List<Vector3> pieceVerts = new List<Vector3>();
                    List<Vector2> pieceUv = new List<Vector2>();
                    Dictionary<int, int> newIndex = new Dictionary<int, int>();
                    int Index(int v)
                    {
                        if (newIndex.TryGetValue(v, out int n)) return n;
                        newIndex[v] = n = pieceVerts.Count;
                        pieceVerts.Add(piece.transform.InverseTransformPoint(skinned.transform.TransformPoint(verts[v])));
                        if (uv != null && uv.Length == verts.Length) pieceUv.Add(uv[v]);
                        return n;
                    }

                    List<int[]> subMeshes = new List<int[]>();
                    foreach (List<int> tris in entry.Value) subMeshes.Add(tris.ConvertAll(Index).ToArray());
                    List<Material> pieceMaterials = new List<Material>(materials);

                    // The cut is closed by joining every edge it left open to the centre of those edges.
                    if (settings.crossSectionMaterial != null)
                    {
                        List<(int a, int b)> open = new List<(int, int)>();
                        Vector3 centre = Vector3.zero;
                        foreach (var (part, a, b) in edges)
                        {
                            if (part != entry.Key || partsAtEdge[EdgeKey(weld[a], weld[b])].Count < 2) continue;
                            open.Add((Index(a), Index(b)));
                            centre += (pieceVerts[Index(a)] + pieceVerts[Index(b)]) * 0.5f;
                        }
                        int c = pieceVerts.Count;
                        pieceVerts.Add(centre / Mathf.Max(1, open.Count));
                        if (pieceUv.Count > 0) pieceUv.Add(Vector2.zero);
                        List<int> cap = new List<int>();
                        // Reversed, so the cap faces out of the piece.
                        foreach (var (a, b) in open) cap.AddRange(new[] { b, a, c });
                        subMeshes.Add(cap.ToArray());
                        pieceMaterials.Add(settings.crossSectionMaterial);
                    }

                    Mesh mesh = new Mesh { name = piece.name };
                    mesh.vertices = pieceVerts.ToArray();
                    if (pieceUv.Count > 0) mesh.uv = pieceUv.ToArray();
                    mesh.subMeshCount = subMeshes.Count;
                    for (int s = 0; s < subMeshes.Count; s++) mesh.SetTriangles(subMeshes[s], s);
                    mesh.RecalculateBounds();

                    piece.AddComponent<MeshFilter>().sharedMesh = mesh;
                    piece.AddComponent<MeshRenderer>().sharedMaterials = pieceMaterials.ToArray();
                    BoxCollider box = piece.AddComponent<BoxCollider>();
                    box.center = mesh.bounds.center;
                    box.size = mesh.bounds.size;
                    Rigidbody body = piece.AddComponent<Rigidbody>();
                    body.mass = settings.mass;
                    body.drag = settings.drag;
                    body.angularDrag = settings.angularDrag;
                    piece.AddComponent<SlicedGravityScaler>().gravityMultiplier = settings.gravityMultiplier;
                    piece.AddComponent<SeveredHeadPart>();
                    pieces.Add(piece);
                }
            }
            return pieces;
        }

        /// <summary>
        /// The body part that <paramref name="bone"/> is or lies under; Hips when none.
        /// </summary>
        private static HumanBodyBones BodyPartOf(Transform bone, Dictionary<Transform, HumanBodyBones> partOfBone)
        {
            for (Transform cur = bone; cur != null; cur = cur.parent)
            {
                if (partOfBone.TryGetValue(cur, out HumanBodyBones part)) return part;
            }
            return HumanBodyBones.Hips;
        }

        private static long EdgeKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
    }
}

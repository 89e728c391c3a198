// Stand-in for the Turbo Slicer asset: cuts an object in two along a plane, keeping whole triangles on each side.
using System.Collections.Generic;
using UnityEngine;

namespace NobleMuffins.TurboSlicer
{
    public class TurboSlicerSingleton
    {
        private static TurboSlicerSingleton instance;

        public static TurboSlicerSingleton Instance => instance ??= new TurboSlicerSingleton();

        /// <summary>
        /// Cuts <paramref name="subject"/> by the plane through the three world points. Returns the two
        /// copies (first: the side the plane's normal points to), or null when every triangle lies on one side.
        /// </summary>
        public GameObject[] SliceByTriangle(GameObject subject, Vector3[] triangle, bool destroyOriginal)
        {
            Vector3 normal = Vector3.Cross(triangle[1] - triangle[0], triangle[2] - triangle[0]);
            Vector3 point = triangle[0];

            int front = 0, total = 0;
            foreach (MeshFilter filter in subject.GetComponentsInChildren<MeshFilter>(true))
                if (filter.sharedMesh != null) Count(filter.sharedMesh, filter.transform, normal, point, ref front, ref total);
            foreach (SkinnedMeshRenderer skinned in subject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (skinned.sharedMesh != null) Count(Bake(skinned), skinned.transform, normal, point, ref front, ref total);
            if (front == 0 || front == total) return null;

            GameObject[] results = { Cut(subject, normal, point, true), Cut(subject, normal, point, false) };
            foreach (AbstractSliceHandler handler in subject.GetComponents<AbstractSliceHandler>())
                handler.handleSlice(results);
            if (destroyOriginal) Object.Destroy(subject);
            return results;
        }

        private static Mesh Bake(SkinnedMeshRenderer skinned)
        {
            Mesh baked = new Mesh();
            skinned.BakeMesh(baked);
            return baked;
        }

        private static bool IsFront(Vector3[] verts, int[] tris, int i, Transform t, Vector3 normal, Vector3 point)
        {
            Vector3 centre = (verts[tris[i]] + verts[tris[i + 1]] + verts[tris[i + 2]]) / 3f;
            return Vector3.Dot(t.TransformPoint(centre) - point, normal) > 0f;
        }

        private static void Count(Mesh mesh, Transform t, Vector3 normal, Vector3 point, ref int front, ref int total)
        {
            Vector3[] verts = mesh.vertices;
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                int[] tris = mesh.GetTriangles(s);
                for (int i = 0; i < tris.Length; i += 3, total++)
                    if (IsFront(verts, tris, i, t, normal, point)) front++;
            }
        }

        private static GameObject Cut(GameObject subject, Vector3 normal, Vector3 point, bool front)
        {
            GameObject copy = Object.Instantiate(subject, subject.transform.parent);
            foreach (MeshFilter filter in copy.GetComponentsInChildren<MeshFilter>(true))
                if (filter.sharedMesh != null) filter.sharedMesh = Keep(filter.sharedMesh, filter.transform, normal, point, front);

            // A skinned mesh is baked in its current pose and then drawn by a plain MeshRenderer.
            foreach (SkinnedMeshRenderer skinned in copy.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skinned.sharedMesh == null) continue;
                Mesh baked = Bake(skinned);
                Material[] materials = skinned.sharedMaterials;
                GameObject go = skinned.gameObject;
                Object.DestroyImmediate(skinned);
                go.AddComponent<MeshFilter>().sharedMesh = Keep(baked, go.transform, normal, point, front);
                go.AddComponent<MeshRenderer>().sharedMaterials = materials;
            }
            return copy;
        }

        /// <summary>
        /// A new mesh with the triangles on one side and only the vertices they use, unmoved.
        /// </summary>
        private static Mesh Keep(Mesh mesh, Transform t, Vector3 normal, Vector3 point, bool front)
        {
            Vector3[] verts = mesh.vertices;
            Vector2[] uv = mesh.uv;
            List<Vector3> keptVerts = new List<Vector3>();
            List<Vector2> keptUv = new List<Vector2>();
            Dictionary<int, int> newIndex = new Dictionary<int, int>();
            int[][] subMeshes = new int[mesh.subMeshCount][];
            for (int s = 0; s < subMeshes.Length; s++)
            {
                int[] tris = mesh.GetTriangles(s);
                List<int> kept = new List<int>();
                for (int i = 0; i < tris.Length; i += 3)
                {
                    if (IsFront(verts, tris, i, t, normal, point) != front) continue;
                    for (int k = i; k < i + 3; k++)
                    {
                        if (!newIndex.TryGetValue(tris[k], out int n))
                        {
                            newIndex[tris[k]] = n = keptVerts.Count;
                            keptVerts.Add(verts[tris[k]]);
                            if (uv != null && uv.Length == verts.Length) keptUv.Add(uv[tris[k]]);
                        }
                        kept.Add(n);
                    }
                }
                subMeshes[s] = kept.ToArray();
            }

            Mesh result = new Mesh { name = mesh.name };
            result.vertices = keptVerts.ToArray();
            if (keptUv.Count > 0) result.uv = keptUv.ToArray();
            result.subMeshCount = subMeshes.Length;
            for (int s = 0; s < subMeshes.Length; s++) result.SetTriangles(subMeshes[s], s);
            result.RecalculateBounds();
            return result;
        }
    }
}

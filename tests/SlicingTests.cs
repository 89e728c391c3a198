/*
 * Tests for mesh cutting: a plane cut of a plain mesh through TurboSlicerSingleton, a blade
 * component that splits a skinned humanoid into two ragdoll parts, an explosion trap that blows a
 * player into flying pieces, and a respawn that clears those pieces. Triangles turns every
 * triangle into a string key of its world-space corners plus its centroid, so a test can compare
 * the triangle set before and after a cut however it is shared out between results, and check
 * which side of the plane each piece lies on. Player and Trap build the explosion scenario, and
 * each test begins with Engine.Reset.
 */
using System.Linq;
using NobleMuffins.TurboSlicer;
using UnityEngine;
using UnityEngine.UI;
using VRMSlice;
using Xunit;

public class SlicingTests
{
    // 各三角形のワールド座標 (比較用の文字列) と中心
    static (string key, Vector3 centre)[] Triangles(GameObject go)
    {
        var filter = go.GetComponent<MeshFilter>();
        // TransformPoint maps every mesh-local vertex to world space through the filter's
        // transform, so parent and local offsets are included.
        var v = filter.sharedMesh.vertices.Select(filter.transform.TransformPoint).ToArray();
        var t = filter.sharedMesh.triangles;
        // t.Length / 3 triangles; the key joins the three corners in index order, so a triangle
        // only matches one with the same corners in the same order.
        return Enumerable.Range(0, t.Length / 3)
            .Select(i => ($"{v[t[3 * i]]}{v[t[3 * i + 1]]}{v[t[3 * i + 2]]}", (v[t[3 * i]] + v[t[3 * i + 1]] + v[t[3 * i + 2]]) / 3f))
            .ToArray();
    }

    [Fact]
    public void SliceByTriangleSplitsTheMeshAndTellsTheHandlers()
    {
        Engine.Reset();
        var parent = new GameObject("Parent");
        parent.transform.position = new Vector3(0f, 1f, 0f);
        var plank = new GameObject("Plank");
        plank.transform.SetParent(parent.transform, false);
        plank.transform.localPosition = new Vector3(1f, 0f, 0f);
        plank.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-1f, 0f, 0f), Vector3.zero, Vector3.right, new Vector3(-1f, 1f, 0f), Vector3.up, Vector3.one },
            triangles = new[] { 0, 3, 1, 1, 3, 4, 1, 4, 2, 2, 4, 5 },
        };
        plank.AddComponent<MeshRenderer>();
        plank.AddComponent<SplatterOnSlice>().particlePrefab = new GameObject("Splatter");
        // One frame lets the plank's components start before the cut.
        Engine.Step(1f / 60f);
        var before = Triangles(plank).Select(t => t.key).OrderBy(k => k);

        // x = 1 の面。法線は +x
        var cut = new[] { new Vector3(1f, 0f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 1f) };
        GameObject[] results = TurboSlicerSingleton.Instance.SliceByTriangle(plank, cut, true);
        Engine.Step(1f / 60f);

        // The cut object is destroyed, so after the step it compares equal to null.
        Assert.True(plank == null);
        Assert.Equal(before, results.SelectMany(Triangles).Select(t => t.key).OrderBy(k => k));
        // results[0] holds the +x side: its triangles have world centroid x of about 1.33 and
        // 1.67, the other side's about 0.33 and 0.67.
        Assert.All(Triangles(results[0]), t => Assert.True(t.centre.x > 1f));
        Assert.All(Triangles(results[1]), t => Assert.True(t.centre.x < 1f));
        // Both pieces stay under the plank's old parent.
        Assert.All(results, r => Assert.Same(parent.transform, r.transform.parent));
        var splatter = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Splatter(Clone)");
        Assert.Equal(results[0].transform.position, splatter.position);
        // Every triangle of results[0] lies at x ≥ 1, so cutting it on the same plane returns
        // null.
        Assert.Null(TurboSlicerSingleton.Instance.SliceByTriangle(results[0], cut, true));
    }

    [Fact]
    public void FastBladeCutsTheAvatarIntoTwoRagdolls()
    {
        Engine.Reset();
        GameObject avatar = Rig.Humanoid();
        int triangles = Rig.AddSkin(avatar).sharedMesh.triangles.Length;
        avatar.AddComponent<VRMAnimatedBoneColliders>();
        // 刃は +z 向き。腰の高さで左へ振る
        var blade = new GameObject("Blade").AddComponent<VRMSliceBlade>();
        // The blade starts at hip height, behind the avatar on the −z side.
        blade.transform.position = new Vector3(0.1f, 1.2f, -0.35f);
        Engine.Step(1f / 60f);

        // 遅い刃は斬らない
        for (int i = 0; i < 10; i++)
        {
            // 0.001 per 1/60 s frame is about 0.06 units/s, below the cutting speed; the single
            // 0.05 step after the loop is about 3 units/s and does cut.
            blade.transform.position += Vector3.left * 0.001f;
            Engine.Step(1f / 60f);
        }
        Assert.True(avatar != null);

        blade.transform.position += Vector3.left * 0.05f;
        Engine.Step(1f / 60f);
        Assert.True(avatar == null);
        // Each cut part is its own root hierarchy with one Animator, so two roots are expected.
        var parts = Object.FindObjectsOfType<Animator>().Select(a => a.transform.root.gameObject).ToArray();
        Assert.Equal(2, parts.Length);
        int total = 0;
        foreach (var part in parts)
        {
            var skin = part.GetComponentInChildren<SkinnedMeshRenderer>();
            total += skin.sharedMesh.triangles.Length;
            // Every bone a part's skin uses lies inside that part, and every bone that any
            // vertex's first weight points to carries a Rigidbody.
            Assert.All(skin.bones, b => Assert.True(b.IsChildOf(part.transform)));
            foreach (var w in skin.sharedMesh.boneWeights)
                Assert.NotNull(skin.bones[w.boneIndex0].GetComponent<Rigidbody>());
            Assert.NotEmpty(part.GetComponentsInChildren<CharacterJoint>());
        }
        // The triangle counts of the two parts add up to the original skin's.
        Assert.Equal(triangles, total);
        // 下半身 (法線の側) は脚、上半身は頭だけがラグドールになる
        Assert.NotNull(Rig.Bone(parts[0], HumanBodyBones.LeftLowerLeg).GetComponent<CapsuleCollider>());
        Assert.Null(Rig.Bone(parts[0], HumanBodyBones.Head).GetComponent<Rigidbody>());
        Assert.NotNull(Rig.Bone(parts[1], HumanBodyBones.Head).GetComponent<CapsuleCollider>());
        Assert.Null(Rig.Bone(parts[1], HumanBodyBones.LeftLowerLeg).GetComponent<Rigidbody>());

        // クールダウン中の刃は次のアバターを斬らない
        GameObject next = Rig.Humanoid("Next");
        Rig.AddSkin(next);
        next.AddComponent<VRMAnimatedBoneColliders>();
        Engine.Step(1f / 60f);
        blade.transform.position += Vector3.right * 0.05f;
        // The blade moves at the cutting speed again right after the first cut, yet the new avatar
        // survives; the three Animators are the two parts plus the new avatar.
        Engine.Step(1f / 60f);
        Assert.True(next != null);
        Assert.Equal(3, Object.FindObjectsOfType<Animator>().Length);

        // 一つのメッシュを別の位置の二つのフィルタが使っても、それぞれその位置に描かれる
        GameObject piece = Rig.Humanoid("Piece");
        var shared = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        foreach (var at in new[] { HumanBodyBones.Head, HumanBodyBones.LeftFoot })
        {
            var go = new GameObject("Shared");
            go.transform.SetParent(Rig.Bone(piece, at), false);
            go.AddComponent<MeshFilter>().sharedMesh = shared;
            go.AddComponent<MeshRenderer>();
        }
        // Both filters share one mesh but sit under different bones, so each built skin needs a
        // bind pose of its own.
        Assert.True(SlicedPartRagdoll.TryBuild(piece, piece.GetComponentInChildren<Animator>(), null, 1, RagdollBuilder.Settings.Default));
        foreach (var skin in piece.GetComponentsInChildren<SkinnedMeshRenderer>())
            Assert.Equal(skin.bones[0].worldToLocalMatrix * skin.transform.localToWorldMatrix, skin.sharedMesh.bindposes[0]);
    }

    static GameObject Player(bool skinned)
    {
        GameObject avatar = Rig.Humanoid("Player");
        // Without a skin the trap has nothing to cut and falls back to a ragdoll, as the second
        // half of the explosion test checks.
        if (skinned) Rig.AddSkin(avatar);
        avatar.AddComponent<CharacterController>();
        avatar.AddComponent<PlayerRagdoll>();
        avatar.AddComponent<PlayerRetryManager>();
        return avatar;
    }

    static ExplosionTrap Trap(Material crossSection)
    {
        var trap = new GameObject("Trap").AddComponent<ExplosionTrap>();
        // The trap's trigger overlaps the player at the origin, so the one step taken here already
        // fires it.
        trap.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        trap.crossSectionMaterial = crossSection;
        Engine.Step(1f / 60f);
        return trap;
    }

    [Fact]
    public void ExplosionTrapBlowsTheSkinnedPlayerApart()
    {
        Engine.Reset();
        GameObject player = Player(true);
        var ui = new GameObject("UI").AddComponent<Image>();
        ui.transform.SetParent(player.transform, false);
        var crossSection = new Material((Shader)null);
        Trap(crossSection);

        var pieces = Object.FindObjectsOfType<SlicedGravityScaler>().Select(s => s.GetComponent<Rigidbody>()).ToArray();
        Assert.NotEmpty(pieces);
        foreach (var body in pieces)
        {
            // Each piece flies outward: its velocity has a positive dot product with its offset
            // from the player's origin.
            Assert.True(Vector3.Dot(body.velocity, body.position - player.transform.position) > 0f);
            var mesh = body.GetComponent<MeshFilter>().sharedMesh;
            // The cross-section material is appended last, and the last submesh holds the cap
            // triangles, which must not be empty.
            Assert.Same(crossSection, body.GetComponent<MeshRenderer>().sharedMaterials.Last());
            Assert.NotEmpty(mesh.GetTriangles(mesh.subMeshCount - 1));
        }
        // The player's body, controller, ragdoll and animator are disabled, but the retry manager
        // and the UI under the player stay enabled, and the player is marked dead.
        Assert.False(player.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        Assert.False(player.GetComponent<CharacterController>().enabled);
        Assert.False(player.GetComponent<PlayerRagdoll>().enabled);
        Assert.False(player.GetComponentInChildren<Animator>().enabled);
        Assert.True(player.GetComponent<PlayerRetryManager>().enabled && ui.enabled);
        Assert.True(PlayerRetryManager.Instance.IsDead);

        // スキンのないプレイヤーはラグドールで崩れる
        Engine.Reset();
        player = Player(false);
        Trap(null);
        // A second frame is needed here before the hips carry a Rigidbody.
        Engine.Step(1f / 60f);
        Assert.NotNull(Rig.Bone(player, HumanBodyBones.Hips).GetComponent<Rigidbody>());
        Assert.True(player.GetComponentInChildren<Animator>().enabled == false && PlayerRetryManager.Instance.IsDead);
    }

    [Fact]
    public void RespawnClearsThePiecesOfTheBlownUpPlayer()
    {
        Engine.Reset();
        Player(true);
        var spawner = new GameObject("Spawner").AddComponent<PlayerSpawner>();
        // The spawner spawns at its own transform; the prefab is a bare object.
        spawner.spawnPoint = spawner.transform;
        spawner.playerPrefab = new GameObject("Prefab");
        Trap(null);
        var pieces = Object.FindObjectsOfType<SlicedGravityScaler>();
        Assert.NotEmpty(pieces);

        // F 長押しで演出を始め、離してもう一度 F 長押しで復活
        foreach (bool held in new[] { true, false, true, false })
        {
            Input.SetKey(KeyCode.F, held);
            // Each hold lasts 80 frames, about 1.33 s, and each release one frame, enough to
            // separate the two holds into distinct presses.
            for (int i = 0; i < (held ? 80 : 1); i++) Engine.Step(1f / 60f);
        }
        Assert.False(PlayerRetryManager.Instance.IsDead);
        // Respawning destroys every piece left by the explosion.
        Assert.All(pieces, p => Assert.True(p == null));
    }
}

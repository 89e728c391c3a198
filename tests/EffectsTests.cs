/*
 * Exercises the effect, sound, camera, blade and slicing components on small scenes built from
 * GameObjects. Time advances with Engine.Step, and each test checks positions, played clips,
 * renderer state and which objects still exist. Each test starts with Engine.Reset so objects from
 * earlier tests do not interfere. The helpers keep the timing arithmetic simple: Run splits a
 * duration into equal steps, Press holds keys for one 0.25 s step, and Box places a tagged unit
 * box collider.
 */
using System.Collections.Generic;
using System.Linq;
using BloodEffectsPack;
using UnityEngine;
using VRM;
using VRMSlice;
using Xunit;

public class EffectsTests
{
    /// <summary>
    /// Runs Mathf.RoundToInt(seconds / dt) steps, so Run(0.5f) is two 0.25 s steps and Run(3.25f)
    /// is thirteen; a duration that is not a multiple of dt is rounded to the nearest whole step
    /// count.
    /// </summary>
    static void Run(float seconds, float dt = 0.25f)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / dt); i++) Engine.Step(dt);
    }

    /// <summary>
    /// The keys are down for exactly one 0.25 s step and are released without a further step, so
    /// the next step already sees them up.
    /// </summary>
    static void Press(params KeyCode[] keys)
    {
        foreach (var k in keys) Input.SetKey(k, true);
        Engine.Step(0.25f);
        foreach (var k in keys) Input.SetKey(k, false);
    }

    /// <summary>
    /// The object's name and tag are the same string because the components under test tell
    /// colliders apart by tag; with Unity's default unit size, a box at x spans x ± 0.5.
    /// </summary>
    static BoxCollider Box(string tag, Vector3 at)
    {
        var g = new GameObject(tag) { tag = tag };
        g.transform.position = at;
        return g.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// Unity's Vector3 == tolerates a tiny floating-point difference, so positions computed through
    /// transforms still compare equal; the failure message shows both values.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"{expected} != {actual}");

    /// <summary>
    /// Checks the running count of played clips, that the latest clip is one of the allowed ones,
    /// and that the current pitch and volume lie in the given range widened by 1e-4.
    /// </summary>
    static void Heard(AudioSource a, int count, AudioClip[] clips, float pMin, float pMax, float vMin, float vMax)
    {
        Assert.Equal(count, a.played.Count);
        Assert.Contains(a.played[^1], clips);
        Assert.InRange(a.pitch, pMin - 1e-4f, pMax + 1e-4f);
        Assert.InRange(a.volume, vMin - 1e-4f, vMax + 1e-4f);
    }

    // Weapon の子 Hit に HitSEController、その子に音源
    static HitSEController Hitter(float x, AudioClip se, AudioClip se2)
    {
        // The hierarchy is Weapon → Hit (trigger box and HitSEController) → SE (AudioSource); the
        // source's pitch 1.5 and volume 0.5 are the base values that the tested ranges surround.
        var weapon = new GameObject("Weapon");
        weapon.transform.position = new Vector3(x, 0f, 0f);
        var hit = new GameObject("Hit");
        // Hit stays inactive so the caller can set the mode flags and the effect before activating
        // it.
        hit.SetActive(false);
        hit.transform.SetParent(weapon.transform, false);
        hit.AddComponent<BoxCollider>().isTrigger = true;
        var audio = new GameObject("SE").AddComponent<AudioSource>();
        audio.transform.SetParent(hit.transform, false);
        audio.pitch = 1.5f; audio.volume = 0.5f;
        var c = hit.AddComponent<HitSEController>();
        c.audioSource = audio;
        c.SE = se;
        c.SE2 = se2;
        c.TagName = "Wall"; c.TagName2 = "Glass"; c.EnemyTag = "Enemy";
        return c;
    }

    [Fact]
    public void HitSEControllerPlaysPerTagAroundItsOwnPitchAndRemovesTheParent()
    {
        Engine.Reset();
        AudioClip se = new AudioClip(), se2 = new AudioClip();
        var blood = new GameObject("Blood");
        blood.AddComponent<ParticleSystem>();
        // The blood template is inactive, so FindObjectsOfType later finds only the spawned copy.
        blood.SetActive(false);
        var three = Hitter(0f, se, null);
        three.ThreeObj = true;
        three.EnemyHitEF = blood;
        three.gameObject.SetActive(true);
        AudioSource audio = three.audioSource;
        GameObject weapon = three.transform.parent.gameObject;

        Box("Wall", Vector3.zero);
        // One 1/60 s step against the Wall box registers a hit; the ranges 1.3–1.75 and 0.4–0.62
        // bracket the source's own pitch 1.5 and volume 0.5.
        Engine.Step(1f / 60f);
        Heard(audio, 1, new[] { se }, 1.3f, 1.75f, 0.4f, 0.62f);
        // SE2 が無ければ SE
        Box("Glass", Vector3.zero);
        Run(0.5f);
        Heard(audio, 2, new[] { se }, 1.3f, 1.75f, 0.4f, 0.62f);
        // With ThreeObj set, the Weapon is expected to survive two hits.
        Assert.True(weapon);

        // The Enemy box spans x 0.3 to 1.3, so its face nearest the hitter at the origin is x 0.3,
        // which is where the blood copy is expected.
        Box("Enemy", new Vector3(0.8f, 0f, 0f));
        Engine.Step(1f / 60f);
        Heard(audio, 3, new[] { se }, 1.3f, 1.75f, 0.4f, 0.62f);
        ParticleSystem ef = Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
        Near(new Vector3(0.3f, 0f, 0f), ef.transform.position);
        // One 0.25 s step after the third hit, the Weapon parent is expected to be gone.
        Run(0.25f);
        Assert.False(weapon);

        // OneObj は 1 回で親が消える
        var one = Hitter(50f, se, se2);
        // At x 50 this hitter is far from the boxes left by the first one; because SE2 is set,
        // Glass plays SE2, and that one hit removes the parent.
        one.OneObj = true;
        one.gameObject.SetActive(true);
        weapon = one.transform.parent.gameObject;
        Box("Glass", new Vector3(50f, 0f, 0f));
        Run(0.5f);
        Assert.Equal(new[] { se2 }, one.audioSource.played);
        Assert.False(weapon);
    }

    [Fact]
    public void HitSESimpleAndFootSESimplePlayOnFloorOnly()
    {
        Engine.Reset();
        var clips = new[] { new AudioClip(), new AudioClip() };
        // Foot uses a solid collider and Hand uses a trigger, so both contact styles are covered;
        // at y 5 both overlap only the wide Wall box, which must stay silent.
        BoxCollider foot = Box("Foot", new Vector3(0f, 5f, 0f));
        foot.gameObject.AddComponent<AudioSource>();
        var footSE = foot.gameObject.AddComponent<FootSESimple>();
        footSE.floorClips = clips;
        BoxCollider hand = Box("Hand", new Vector3(3f, 5f, 0f));
        hand.isTrigger = true;
        hand.gameObject.AddComponent<AudioSource>();
        var hitSE = hand.gameObject.AddComponent<HitSESimple>();
        hitSE.clips = clips;
        hitSE.volume = 0.5f;
        hitSE.pitch = 2f;
        Box("Wall", new Vector3(1.5f, 5f, 0f)).size = new Vector3(10f, 1f, 1f);
        Box("Floor", Vector3.zero).size = new Vector3(10f, 1f, 10f);
        Engine.Step(1f / 60f);
        Assert.Empty(footSE.audioSource.played);
        Assert.Empty(hitSE.audioSource.played);

        // At y 0.3 both unit boxes overlap the Floor, which spans y −0.5 to 0.5.
        foot.transform.position = new Vector3(0f, 0.3f, 0f);
        hand.transform.position = new Vector3(3f, 0.3f, 0f);
        Engine.Step(1f / 60f);
        // Footsteps are expected within ±0.15 pitch and ±0.2 volume of 1; HitSESimple is expected
        // within ±0.15 and ±0.1 of its set pitch 2 and volume 0.5.
        Heard(footSE.audioSource, 1, clips, 0.85f, 1.15f, 0.8f, 1.2f);
        Heard(hitSE.audioSource, 1, clips, 1.85f, 2.15f, 0.4f, 0.6f);
    }

    [Fact]
    public void MeshToggleBlinksWithSoundAndSoundOnHidePlaysWhenDisabled()
    {
        Engine.Reset();
        var se = new AudioClip();
        var blink = new GameObject("Blink");
        blink.SetActive(false);
        var renderer = blink.AddComponent<MeshRenderer>();
        var audio = blink.AddComponent<AudioSource>();
        var toggle = blink.AddComponent<MeshToggle>();
        toggle.offSeconds = 0.5f;
        toggle.SE = se;
        blink.SetActive(true);
        var shown = new List<bool>();
        for (int i = 0; i < 6; i++)
        {
            Engine.Step(0.25f);
            shown.Add(renderer.enabled);
        }
        // Over six 0.25 s steps the renderer shows for three, hides for two (offSeconds 0.5) and
        // is back on the sixth; the clip is expected twice in that span.
        Assert.Equal(new[] { true, true, true, false, false, true }, shown);
        Assert.Equal(new[] { se, se }, audio.played);

        var clip = new AudioClip();
        var speaker = new GameObject("Speaker").AddComponent<AudioSource>();
        var hide = new GameObject("Hide").AddComponent<SoundOnHide>();
        hide.audioSource = speaker;
        hide.clip = clip;
        Engine.Step(0.25f);
        Assert.Empty(speaker.played);
        // No step follows SetActive(false), so the clip must be played during the deactivation
        // itself.
        hide.gameObject.SetActive(false);
        Assert.Equal(new[] { clip }, speaker.played);
    }

    [Fact]
    public void UVscrollOffsetsItsOwnMaterialByTime()
    {
        Engine.Reset();
        var shared = new Material((Shader)null);
        var a = new GameObject("A").AddComponent<MeshRenderer>();
        // Both slots share one material; only slot 1 of A scrolls, and B keeps a reference to
        // check that the shared material is left alone.
        a.sharedMaterials = new[] { shared, shared };
        var scroll = a.gameObject.AddComponent<UVscroll>();
        scroll.materialId = 1;
        scroll.scrollSpeedY = 0.25f;
        var b = new GameObject("B").AddComponent<MeshRenderer>();
        b.sharedMaterial = shared;
        Run(1f);
        // After one second, y equals scrollSpeedY × 1 = 0.25 and x reaches 0.5 from the
        // component's own x speed; only A's slot 1 changes, so slot 0, the shared material and B's
        // reference stay as they were.
        Assert.Equal(new Vector2(0.5f, 0.25f), a.sharedMaterials[1].GetTextureOffset("_MainTex"));
        Assert.Equal(Vector2.zero, a.sharedMaterials[0].GetTextureOffset("_MainTex"));
        Assert.Equal(Vector2.zero, shared.GetTextureOffset("_MainTex"));
        Assert.Same(shared, b.sharedMaterial);
    }

    [Fact]
    public void ParticleDestructorRemovesTheObjectWhenItsParticlesStop()
    {
        Engine.Reset();
        var splash = new GameObject("Splash");
        splash.AddComponent<ParticleSystem>().duration = 1f;
        splash.AddComponent<ParticleDestructor>();
        // With a 1 s duration the object survives three 0.25 s steps and is gone after the fourth.
        Run(0.75f);
        Assert.True(splash);
        Engine.Step(0.25f);
        Assert.False(splash);
    }

    [Fact]
    public void BloodEffectsOrbitExpireAndToggle()
    {
        Engine.Reset();
        var orbit = new GameObject("Orbit");
        orbit.transform.position = new Vector3(1f, 2f, 3f);
        orbit.AddComponent<CircularMovement>().radius = 2f;
        var kill = new GameObject("Kill").AddComponent<KillEffect>();
        kill.minLifetime = 1f; kill.maxLifetime = 2f;
        var bare = new GameObject("Bare").AddComponent<KillEffect_Trail_Projector>();
        var trail = new GameObject("Trail").AddComponent<KillEffect_Trail_Projector>();
        var drop = new GameObject("Drop");
        drop.transform.SetParent(trail.transform, false);
        GameObject on = new GameObject("On"), off = new GameObject("Off");
        off.SetActive(false);
        var toggle = new GameObject("Toggle").AddComponent<ToggleRepeat>();
        toggle.toggleDuration = 0.5f;
        toggle.targetGameObjects = new[] { on, off };

        // The toggle flips both targets on the first step, then again at 0.75 s, half a second
        // later.
        Engine.Step(0.25f);
        Assert.False(on.activeSelf);
        Assert.True(off.activeSelf);
        Engine.Step(0.25f);
        // At 0.5 s the orbit point is the centre plus 2·(cos 0.5, 0, sin 0.5): the angle in
        // radians equals the elapsed seconds, and y is unchanged.
        Near(new Vector3(1f + 2f * Mathf.Cos(0.5f), 2f, 3f + 2f * Mathf.Sin(0.5f)), orbit.transform.position);
        Assert.False(on.activeSelf);
        Engine.Step(0.25f);
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);

        // With a lifetime between 1 and 2 s, the KillEffect still exists at 1.0 s and is gone by
        // 2.5 s.
        Engine.Step(0.25f);
        Assert.True(kill);
        Run(1.5f);
        Assert.False(kill);
        // Bare, which has no children, lasts until 3.0 s and is gone at 3.25 s, while Trail, still
        // holding Drop, survives.
        Run(0.5f);
        Assert.True(bare);
        Engine.Step(0.25f);
        Assert.False(bare);
        Assert.True(trail);
        // Once Drop is destroyed, Trail is expected to be gone within the next 13 steps.
        Object.Destroy(drop);
        Run(3.25f);
        Assert.False(trail);
    }

    [Fact]
    public void RandomFaceMotionEasesThePresetTowardRandomWeights()
    {
        Engine.Reset();
        var face = new GameObject("Face");
        var proxy = face.AddComponent<VRMBlendShapeProxy>();
        var motion = face.AddComponent<RandomFaceMotion>();
        motion.minWeight = 0.3f;
        motion.maxWeight = 0.6f;
        var a = BlendShapeKey.CreateFromPreset(BlendShapePreset.A);
        Engine.Step(1f / 16f);
        // 0 から目標の半分まで
        Assert.InRange(proxy.GetValue(a), 0.15f, 0.3f);

        // With speed 16 and 1/16 s steps, the weight is expected to stay inside 0.3–0.6 at every
        // step and to take more than one value over 32 steps; preset O stays at 0.
        motion.speed = 16f;
        var seen = new HashSet<float>();
        for (int i = 0; i < 32; i++)
        {
            Engine.Step(1f / 16f);
            Assert.InRange(proxy.GetValue(a), 0.3f, 0.6f);
            seen.Add(proxy.GetValue(a));
        }
        Assert.True(seen.Count > 1);
        Assert.Equal(0f, proxy.GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.O)));
    }

    [Fact]
    public void SurveillanceCameraSwingsAndShootsOnlyAVisiblePlayer()
    {
        Engine.Reset();
        var swing = new GameObject("Swing");
        swing.SetActive(false);
        // At 120 °/s between ±60°, the yaw reaches −60 at 0.5 s, +60 at 1.5 s, −60 at 2.5 s and
        // +60 at 3.5 s; the three checks sample exactly these times.
        swing.AddComponent<SurveillanceCamera>().turnSpeed = 120f;
        swing.SetActive(true);
        Quaternion left = Quaternion.Euler(0f, -60f, 0f);
        Run(0.5f);
        Assert.True(swing.transform.localRotation == left);
        Run(2f);
        Assert.True(swing.transform.localRotation == left);
        Run(1f);
        Assert.True(swing.transform.localRotation == Quaternion.Euler(0f, 60f, 0f));

        var bullet = new GameObject("Bullet");
        bullet.SetActive(false);
        var cam = new GameObject("Cam");
        cam.SetActive(false);
        cam.transform.position = new Vector3(0f, 2f, 0f);
        var watch = cam.AddComponent<SurveillanceCamera>();
        watch.leftAngle = watch.rightAngle = 0f;
        watch.fireInterval = 1f;
        watch.bulletPrefab = bullet;
        cam.SetActive(true);
        // Activation is expected to add a child spot light with a 60° cone and range 15 that
        // carries a LightBeam.
        Light light = cam.GetComponentInChildren<Light>();
        Assert.Equal(LightType.Spot, light.type);
        Assert.Equal(60f, light.spotAngle);
        Assert.Equal(15f, light.range);
        Assert.NotNull(light.GetComponent<LightBeam>());

        Transform[] Shots() => Object.FindObjectsOfType<Transform>().Where(t => t.name == "Bullet(Clone)").ToArray();
        // None of these targets may draw fire: the Enemy box is in view but is not a Player, one
        // Player box is about 80° off the axis, and the line to (−2, 2, 10) crosses x −1.6 at z 8,
        // inside the Wall box.
        Box("Enemy", new Vector3(1f, 2f, 6f));
        Box("Player", new Vector3(6f, 2f, 1f));
        Box("Player", new Vector3(-2f, 2f, 10f));
        Box("Wall", new Vector3(-1.6f, 2f, 8f));
        Run(1.5f);
        Assert.Empty(Shots());

        // A rigged Player stands in view with nothing in between; one step fires a clone from the
        // camera, aimed at its Chest at (0, 1.3, 5).
        var player = Rig.Humanoid("Player");
        player.tag = "Player";
        player.transform.position = new Vector3(0f, 0f, 5f);
        player.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        Engine.Step(0.25f);
        Transform shot = Assert.Single(Shots());
        Near(cam.transform.position, shot.position);
        Near((Rig.Bone(player, HumanBodyBones.Chest).position - cam.transform.position).normalized, shot.forward);
        // With fireInterval 1, the second shot appears only a full second after the first.
        Run(0.75f);
        Assert.Single(Shots());
        Engine.Step(0.25f);
        Assert.Equal(2, Shots().Length);
    }

    [Fact]
    public void BladeControllerMovesTurnsSlashesAndResets()
    {
        Engine.Reset();
        Transform blade = new GameObject("Blade").AddComponent<VRMSliceBladeController>().transform;
        blade.position = new Vector3(0f, 1f, 0f);
        // One 0.25 s step with these three keys moves 0.75 along each axis, and the opposite keys
        // undo it.
        Press(KeyCode.W, KeyCode.D, KeyCode.E);
        Near(new Vector3(0.75f, 1.75f, 0.75f), blade.position);
        Press(KeyCode.S, KeyCode.A, KeyCode.Q);
        Near(new Vector3(0f, 1f, 0f), blade.position);
        // One step of scroll input 1 is expected to move the blade 3 along z.
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Step(0.25f);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Near(new Vector3(0f, 1f, 3f), blade.position);

        // The right button with Mouse X 1 and Mouse Y −10 for one step is expected to give yaw
        // 37.5 and pitch 80.
        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", 1f);
        Input.SetAxis("Mouse Y", -10f);
        Engine.Step(0.25f);
        Input.SetMouseButton(1, false);
        Assert.True(blade.rotation == Quaternion.Euler(80f, 37.5f, 0f));

        // The slash end is taken before Space is pressed: 3 units along the blade's left under the
        // rotation set above.
        Vector3 end = blade.position - blade.right * 3f;
        Press(KeyCode.Space);
        Run(0.5f);
        Near(end, blade.position);
        Press(KeyCode.R);
        Near(new Vector3(0f, 1f, 0f), blade.position);
        Assert.True(blade.rotation == Quaternion.identity);
    }

    [Fact]
    public void SlicedPartRagdollRebindsTheMeshAndRagdollsTheWeightedBones()
    {
        Engine.Reset();
        var animator = Rig.Humanoid().GetComponentInChildren<Animator>();
        var copy = Rig.Humanoid("Copy");
        // The upper-arm subtree of a second rig is moved under Part with its world positions kept,
        // so it acts as a cut-off piece.
        Transform upper = Rig.Bone(copy, HumanBodyBones.LeftUpperArm), lower = Rig.Bone(copy, HumanBodyBones.LeftLowerArm);
        var part = new GameObject("Part");
        upper.SetParent(part.transform, true);
        var sleeve = new GameObject("Sleeve");
        sleeve.transform.SetParent(part.transform, false);
        var verts = new[] { new Vector3(-0.3f, 1.45f, 0f), new Vector3(-0.5f, 1.45f, 0f), new Vector3(-0.52f, 1.45f, 0f), new Vector3(-0.3f, 1.8f, 0f) };
        sleeve.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = verts, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        sleeve.AddComponent<MeshRenderer>();
        // 2 は近くの頂点 1 の骨、3 は一番近い骨 (上腕)
        var captured = new Dictionary<string, Dictionary<Vector3, string>>
        {
            ["Sleeve"] = new Dictionary<Vector3, string> { [verts[0]] = "LeftUpperArm", [verts[1]] = "LeftLowerArm" },
        };

        // The captured data maps two vertices to two bones; with 3 as the fourth argument the
        // build is refused and nothing changes, while 2 succeeds.
        Assert.False(SlicedPartRagdoll.TryBuild(part, animator, captured, 3, RagdollBuilder.Settings.Default));
        Assert.IsType<MeshRenderer>(sleeve.GetComponent<Renderer>());
        Assert.Null(upper.GetComponent<Rigidbody>());

        Assert.True(SlicedPartRagdoll.TryBuild(part, animator, captured, 2, RagdollBuilder.Settings.Default));
        var skin = Assert.IsType<SkinnedMeshRenderer>(sleeve.GetComponent<Renderer>());
        Assert.NotNull(upper.GetComponent<CapsuleCollider>());
        Assert.NotNull(lower.GetComponent<CapsuleCollider>());
        Assert.Same(upper.GetComponent<Rigidbody>(), lower.GetComponent<CharacterJoint>().connectedBody);
        // No vertex is weighted to the hand, so it gets no Rigidbody.
        Assert.Null(lower.Find("LeftHand").GetComponent<Rigidbody>());

        // Raising the lower arm must carry vertices 1 and 2 and leave 0 and 3 in place: vertex 2
        // lies 0.02 from vertex 1, and vertex 3 lies about 0.364 from the upper arm against 0.381
        // from the lower arm.
        lower.position += Vector3.up;
        var baked = new Mesh();
        skin.BakeMesh(baked);
        for (int i = 0; i < 4; i++) Near(verts[i] + (i == 1 || i == 2 ? Vector3.up : Vector3.zero), baked.vertices[i]);
    }

    [Fact]
    public void SlicedGravityScalerAddsExtraGravityUnlessKinematic()
    {
        Engine.Reset();
        var piece = new GameObject("Piece").AddComponent<Rigidbody>();
        piece.mass = 2f;
        piece.gameObject.AddComponent<SlicedGravityScaler>();
        var held = new GameObject("Held").AddComponent<Rigidbody>();
        held.isKinematic = true;
        held.gameObject.AddComponent<SlicedGravityScaler>();
        // After one 1/60 s step the free body is expected to move at twice one fixed step of
        // gravity, while the kinematic body stays still.
        Engine.Step(1f / 60f);
        Near(Physics.gravity * 2f * Time.fixedDeltaTime, piece.velocity);
        Near(Vector3.zero, held.velocity);
    }
}

/*
 * Tests player movement, the third-person camera, ragdoll activation, the ragdoll camera, pose
 * hold, traps and the death/retry flow on small scenes built from the Rig humanoid. The scenes
 * mostly step at 1/60 s. Static state that would otherwise carry over between tests is cleared
 * first: PlayerController.MovementLocked directly, and PlayerRetryManager's private deathCount
 * through reflection. Player builds a ragdoll-ready humanoid, and Press makes a key count as
 * freshly pressed.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    static Camera MainCamera()
    {
        // The MainCamera tag is the one Unity's Camera.main looks for.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        return cam.AddComponent<Camera>();
    }

    /// <summary>
    /// The rig gets a root Rigidbody and a capsule centred one unit up; report sets reportDeath and
    /// attachRagdollCamera together.
    /// </summary>
    static PlayerRagdoll Player(Vector3 at, bool report = false)
    {
        var root = Rig.Humanoid("Player");
        root.transform.position = at;
        root.AddComponent<Rigidbody>();
        root.AddComponent<CapsuleCollider>().center = Vector3.up;
        var ragdoll = root.AddComponent<PlayerRagdoll>();
        ragdoll.reportDeath = ragdoll.attachRagdollCamera = report;
        return ragdoll;
    }

    static void Press(KeyCode key)
    {
        // The key is set up and then down so that a key already held still registers a new press;
        // it is left down after the step.
        Input.SetKey(key, false);
        Input.SetKey(key, true);
        Engine.Step(1f / 60f);
    }

    [Fact]
    public void PlayerControllerMovesCrouchesJumpsAndLocks()
    {
        Engine.Reset();
        PlayerController.MovementLocked = false;
        // A camera yaw of 90° makes its flattened forward +x and its right −z, which fixes the
        // world axes W and D move along below.
        MainCamera().transform.rotation = Quaternion.Euler(30f, 90f, 0f);
        var floor = new GameObject("Floor") { tag = "Floor" };
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(50f, 1f, 50f);
        var player = new GameObject("Player");
        var rb = player.AddComponent<Rigidbody>();
        var capsule = player.AddComponent<CapsuleCollider>();
        capsule.center = Vector3.up;
        var pc = player.AddComponent<PlayerController>();
        pc.speed = 60f;
        pc.anim = player.AddComponent<Animator>();
        pc.operationUI = new GameObject("OperationUI");
        pc.operationUI.SetActive(false);
        var t = player.transform;

        // At speed 60, one 1/60 s step moves exactly 1 unit.
        Input.SetKey(KeyCode.W, true);
        Engine.Step(1f / 60f);
        Assert.True((t.position - new Vector3(1f, 0f, 0f)).magnitude < 1e-4f);
        Assert.True(pc.operationUI.activeSelf && pc.anim.GetBool("walk"));
        Input.SetKey(KeyCode.W, false);
        // D for 1/30 s moves 2 units along −z; A for the same time brings the player back.
        Input.SetKey(KeyCode.D, true);
        Engine.Step(1f / 30f);
        Assert.True((t.position - new Vector3(1f, 0f, -2f)).magnitude < 1e-4f);
        Input.SetKey(KeyCode.D, false);
        Input.SetKey(KeyCode.A, true);
        Engine.Step(1f / 30f);
        Assert.True((t.position - new Vector3(1f, 0f, 0f)).magnitude < 1e-4f);

        // Crouching halves the capsule to height 1 with centre 0.5, and halves the speed: one 1/60
        // s step with A held moves 0.5 instead of 1.
        Input.SetKey(KeyCode.LeftShift, true);
        Engine.Step(1f / 60f);
        Assert.Equal(1f, capsule.height, 4);
        Assert.Equal(0.5f, capsule.center.y, 4);
        Vector3 before = t.position;
        Engine.Step(1f / 60f);
        Assert.Equal(0.5f, (t.position - before).magnitude, 4);
        Input.SetKey(KeyCode.LeftShift, false);
        Input.SetKey(KeyCode.A, false);
        Engine.Step(1f / 60f);
        Assert.Equal(2f, capsule.height, 4);

        Press(KeyCode.Space);
        Assert.Equal(pc.jumpForce, rb.velocity.y, 4);
        Assert.True(pc.anim.GetBool("jump"));
        // After lifting the player 3 units, another press is checked to leave the vertical
        // velocity at jumpForce.
        t.position += Vector3.up * 3f;
        Press(KeyCode.Space);
        Assert.Equal(pc.jumpForce, rb.velocity.y, 4);
        Input.SetKey(KeyCode.Space, false);

        // A PlayerMovementLock in the scene is expected to stop movement, hide the operation UI
        // and clear walk; Engine.Reset must then clear the static lock.
        new GameObject("Lock").AddComponent<PlayerMovementLock>();
        Input.SetKey(KeyCode.W, true);
        before = t.position;
        Engine.Step(1f / 60f);
        Assert.Equal(before, t.position);
        Assert.False(pc.operationUI.activeSelf || pc.anim.GetBool("walk"));
        Engine.Reset();
        Assert.False(PlayerController.MovementLocked);
    }

    [Fact]
    public void TPSCameraOrbitsZoomsStopsAtWallsAndTogglesCursor()
    {
        Engine.Reset();
        var target = new GameObject("Target").transform;
        var tps = MainCamera().gameObject.AddComponent<TPSCamera>();
        tps.target = target;
        var cam = tps.transform;
        // The target is at the origin, so the orbit centre is just targetOffset, and the default
        // view sits 4 units straight behind it.
        Vector3 center = tps.targetOffset;
        Engine.Step(1f / 60f);
        Assert.True((cam.position - (center + Vector3.back * 4f)).magnitude < 1e-4f);
        Assert.True(Vector3.Angle(cam.forward, center - cam.position) < 0.01f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        var wall = new GameObject("Wall");
        // The wall spans z −3 to −2, between the centre and the camera at z −4, so the camera is
        // pulled in to between −2 and −1; DestroyImmediate removes the wall before the next step.
        wall.transform.position = new Vector3(0f, 0f, -2.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
        Engine.Step(1f / 60f);
        Assert.InRange(cam.position.z, -2f, -1f);
        Object.DestroyImmediate(wall);

        // Large inputs push each value to its limit in one step: X 30 is expected to give yaw 90,
        // Y −100 the pitch maxY, and scroll 100 minDistance; the expected offsets use lengths 1
        // and 10 for the two distance limits.
        Input.SetAxis("Mouse X", 30f);
        Input.SetAxis("Mouse Y", -100f);
        Input.SetAxis("Mouse ScrollWheel", 100f);
        Engine.Step(1f / 60f);
        Assert.Equal(tps.minDistance, tps.distance);
        Assert.True((cam.position - (center + Quaternion.Euler(tps.maxY, 90f, 0f) * Vector3.back)).magnitude < 1e-4f);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 100f);
        Input.SetAxis("Mouse ScrollWheel", -100f);
        Engine.Step(1f / 60f);
        Assert.Equal(tps.maxDistance, tps.distance);
        Assert.True((cam.position - (center + Quaternion.Euler(tps.minY, 90f, 0f) * Vector3.back * 10f)).magnitude < 1e-3f);

        // Escape toggles between an unlocked, visible cursor and a locked, hidden one.
        Press(KeyCode.Escape);
        Assert.True(Cursor.lockState == CursorLockMode.None && Cursor.visible);
        Press(KeyCode.Escape);
        Assert.True(Cursor.lockState == CursorLockMode.Locked && !Cursor.visible);
    }

    [Fact]
    public void PlayerRagdollActivateBuildsTheRagdollOnce()
    {
        Engine.Reset();
        var cam = MainCamera();
        // The pinned player neither reports death nor attaches a camera, so activating it must not
        // mark the retry manager dead or add a RagdollCamera.
        var pinned = Player(new Vector3(5f, 0f, 0f));
        pinned.pinHips = true;
        var ragdoll = Player(Vector3.zero, true);
        var go = ragdoll.gameObject;
        var pc = go.AddComponent<PlayerController>();
        var retry = go.AddComponent<PlayerRetryManager>();
        var ui = new GameObject("UI");
        ui.transform.SetParent(go.transform);
        // These components, including an Image on a child, must stay enabled after activation.
        var kept = new MonoBehaviour[] { retry, go.AddComponent<HipsLink>(), go.AddComponent<RagdollPoseHold>(), ui.AddComponent<Image>() };
        Engine.Step(1f / 60f);

        pinned.Activate(true, Vector3.zero);
        Engine.Step(1f / 60f);
        Engine.Step(1f / 60f);
        Assert.Equal(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation,
            Rig.Bone(pinned.gameObject, HumanBodyBones.Hips).GetComponent<Rigidbody>().constraints);
        Assert.False(retry.IsDead);
        Assert.Null(cam.GetComponent<RagdollCamera>());

        // Activate sets IsDead immediately, before any step; the bones are checked after one step.
        ragdoll.Activate(true, new Vector3(2f, 0f, 0f));
        Assert.True(retry.IsDead);
        Engine.Step(1f / 60f);
        foreach (var (bone, parent, _) in RagdollBuilder.Bones)
        {
            var t = Rig.Bone(go, bone);
            Assert.NotNull(t.GetComponent<CapsuleCollider>());
            Assert.Equal(new Vector3(2f, 0f, 0f), t.GetComponent<Rigidbody>().velocity);
            if (parent != HumanBodyBones.LastBone)
                Assert.Same(Rig.Bone(go, parent).GetComponent<Rigidbody>(), t.GetComponent<CharacterJoint>().connectedBody);
        }
        Assert.False(pc.enabled || go.GetComponentInChildren<Animator>().enabled);
        Assert.All(kept, mb => Assert.True(mb.enabled));
        Assert.Same(Rig.Bone(go, HumanBodyBones.Hips), cam.GetComponent<RagdollCamera>().target);

        // A second Activate with a different velocity must change nothing: still one
        // RagdollCamera, and the hips keep velocity 2.
        ragdoll.Activate(true, Vector3.left * 5f);
        Engine.Step(1f / 60f);
        Engine.Step(1f / 60f);
        Assert.Single(cam.GetComponents<RagdollCamera>());
        Assert.Equal(2f, Rig.Bone(go, HumanBodyBones.Hips).GetComponent<Rigidbody>().velocity.x);
    }

    [Fact]
    public void RagdollCameraKeepsItsOffsetAndLooksAtTheBone()
    {
        Engine.Reset();
        var bone = new GameObject("Hips").transform;
        bone.position = Vector3.up;
        var cam = MainCamera();
        // The camera starts 1 up and 5 back from the bone; after the bone moves to (3, 1, 0) and
        // three seconds pass, it must sit at the same offset, (3, 2, −5), facing the bone.
        cam.transform.position = new Vector3(0f, 2f, -5f);
        cam.gameObject.AddComponent<RagdollCamera>().target = bone;
        Engine.Step(1f / 60f);
        bone.position = new Vector3(3f, 1f, 0f);
        for (int i = 0; i < 180; i++) Engine.Step(1f / 60f);
        Assert.True((cam.transform.position - new Vector3(3f, 2f, -5f)).magnitude < 1e-3f);
        Assert.True(Vector3.Angle(cam.transform.forward, bone.position - cam.transform.position) < 0.1f);
    }

    [Fact]
    public void RagdollPoseHoldTurnsABoneBackToItsPose()
    {
        Engine.Reset();
        var ragdoll = Player(Vector3.zero);
        ragdoll.gameObject.AddComponent<RagdollPoseHold>();
        Engine.Step(1f / 60f);
        ragdoll.Activate(true, Vector3.zero);
        Engine.Step(1f / 60f);
        Engine.Step(1f / 60f);
        var arm = Rig.Bone(ragdoll.gameObject, HumanBodyBones.LeftLowerArm);
        var body = arm.GetComponent<Rigidbody>();
        Assert.Equal(Vector3.zero, body.angularVelocity);
        // Turning the lower arm 30° about z must produce an angular velocity back the other way:
        // negative z only.
        arm.localRotation = Quaternion.Euler(0f, 0f, 30f) * arm.localRotation;
        Engine.Step(1f / 60f);
        Vector3 w = body.angularVelocity;
        Assert.True(w.z < 0f && Mathf.Abs(w.x) < 1e-3f && Mathf.Abs(w.y) < 1e-3f);
    }

    [Fact]
    public void TrapHitKnocksThePlayerAlongItsMoveOnce()
    {
        Engine.Reset();
        var audio = new GameObject("SE").AddComponent<AudioSource>();
        var spark = new GameObject("Spark");
        spark.SetActive(false);
        var side = Player(Vector3.zero);
        var below = Player(new Vector3(10f, 0f, 0f));
        TrapHit Trap(Vector3 at)
        {
            var go = new GameObject("Trap");
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            var trap = go.AddComponent<TrapHit>();
            trap.audioSource = audio;
            trap.HitSE = new AudioClip();
            trap.bodyEffectPrefab = spark;
            trap.effectBone = HumanBodyBones.Chest;
            trap.effectDuration = 0.5f;
            return trap;
        }
        // The pusher moves 0.5 per step toward the player at the origin, and the faller moves down
        // onto the player at x 10; by the third step both overlap their players.
        var pushing = Trap(new Vector3(-2f, 1f, 0f));
        var falling = Trap(new Vector3(10f, 3.5f, 0f));
        for (int i = 0; i < 3; i++)
        {
            pushing.transform.position += Vector3.right * 0.5f;
            falling.transform.position += Vector3.down * 0.5f;
            Engine.Step(1f / 60f);
        }
        // The hit is expected to set the side player's hips to (8, 0, 0) and the lower player's
        // hips to (0, 8, 0).
        Assert.Equal(new Vector3(8f, 0f, 0f), Rig.Bone(side.gameObject, HumanBodyBones.Hips).GetComponent<Rigidbody>().velocity);
        Assert.Equal(new Vector3(0f, 8f, 0f), Rig.Bone(below.gameObject, HumanBodyBones.Hips).GetComponent<Rigidbody>().velocity);
        var chest = Rig.Bone(side.gameObject, HumanBodyBones.Chest);
        var effect = chest.Find("Spark(Clone)");
        Assert.True(effect.gameObject.activeSelf && effect.position == chest.position);

        // The pusher keeps overlapping, but the clip count must stay at 2, one per trap.
        for (int i = 0; i < 3; i++)
        {
            pushing.transform.position += Vector3.right * 0.2f;
            Engine.Step(1f / 60f);
        }
        Assert.Equal(2, audio.played.Count);
        // These 30 steps take the spark past its 0.5 s duration, so it must be removed.
        for (int i = 0; i < 30; i++) Engine.Step(1f / 60f);
        Assert.Null(chest.Find("Spark(Clone)"));
    }

    [Fact]
    public void PlayerRetryManagerHoldsFForTheSequenceAndRespawns()
    {
        Engine.Reset();
        typeof(PlayerRetryManager).GetField("deathCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        GameObject Ui(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }
        var player = new GameObject("Player");
        var retry = player.AddComponent<PlayerRetryManager>();
        retry.deathPanel = Ui("DeathPanel");
        retry.fPrompt = Ui("F");
        retry.rPrompt = Ui("R");
        retry.fGauge = Ui("FGauge").AddComponent<Image>();
        retry.holdDuration = 0.5f;
        var spawner = new GameObject("Spawner").AddComponent<PlayerSpawner>();
        spawner.spawnPoint = new GameObject("SpawnPoint").transform;
        spawner.playerPrefab = new GameObject("Hero");
        spawner.tpsCamera = MainCamera().gameObject.AddComponent<TPSCamera>();
        var sequence = new GameObject("Sequence").AddComponent<DeathSequence>();
        sequence.sequenceImage = Ui("SequenceImage");
        Engine.Step(1f / 60f);

        // Holds the key for the given number of frames, then releases it and steps once so the
        // release is seen.
        void Hold(KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            for (int i = 0; i < frames; i++) Engine.Step(1f / 60f);
            Input.SetKey(key, false);
            Engine.Step(1f / 60f);
        }
        retry.SetDead();
        Assert.True(retry.deathPanel.activeSelf && retry.fPrompt.activeSelf && !retry.rPrompt.activeSelf);
        // 15 steps of 1/60 s are 0.25 s, half of holdDuration 0.5, so the gauge reads 0.5;
        // releasing the key resets it to 0.
        Input.SetKey(KeyCode.F, true);
        for (int i = 0; i < 15; i++) Engine.Step(1f / 60f);
        Assert.Equal(0.5f, retry.fGauge.fillAmount, 3);
        Input.SetKey(KeyCode.F, false);
        Engine.Step(1f / 60f);
        Assert.Equal(0f, retry.fGauge.fillAmount);
        // On the first death R does nothing; a 40-frame (about 0.67 s) hold of F shows the
        // sequence, and a second hold respawns a Hero copy that the TPS camera then follows.
        Hold(KeyCode.R, 40);
        Assert.Null(spawner.tpsCamera.target);
        Hold(KeyCode.F, 40);
        Assert.True(sequence.sequenceImage.activeSelf);
        Assert.Null(spawner.tpsCamera.target);
        Hold(KeyCode.F, 40);
        Assert.Equal("Hero(Clone)", spawner.tpsCamera.target.name);
        Assert.False(retry.IsDead || retry.deathPanel.activeSelf || sequence.sequenceImage.activeSelf);

        // On the next death the R prompt shows, and holding R respawns the player directly without
        // the sequence.
        spawner.tpsCamera.target = null;
        retry.SetDead();
        Assert.True(retry.rPrompt.activeSelf);
        Hold(KeyCode.R, 40);
        Assert.Equal("Hero(Clone)", spawner.tpsCamera.target.name);
        Assert.False(retry.IsDead || sequence.sequenceImage.activeSelf);
    }
}

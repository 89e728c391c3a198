/*
 * Scenario tests for the death, respawn and motion-viewer flow, driving a simulated engine frame
 * by frame with Engine.Step and scripted key input. Run advances a span in fixed 0.02 s frames,
 * Hold presses a key for a span, Scene builds an inactive root holding a camera rig, the main
 * camera and a spawner, and Attacker wires an AIController to an Animator and a
 * PlayerModeController. Each test starts with Engine.Reset so no state carries over between facts.
 * Several tests build everything under an inactive root and activate it last, so each component
 * wakes with its fields already assigned. Assertions then read object activity, camera settings,
 * fade alpha and animator states at chosen times.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SequenceTests
{
    /// <summary>
    /// One frame length; Run(1.5f) issues 75 steps of this size.
    /// </summary>
    const float Dt = 0.02f;

    static void Run(float seconds)
    {
        // The 1e-4 margin absorbs float drift in the summed t: after 50 additions of 0.02, t can
        // land a hair below 1.0, and without the margin Run(1f) would take a 51st step.
        for (float t = 0f; t < seconds - 1e-4f; t += Dt) Engine.Step(Dt);
    }

    /// <summary>
    /// With the default span the key is down for exactly one Engine.Step and released before the
    /// next, which is enough for a single press to register.
    /// </summary>
    static void Hold(KeyCode key, float seconds = Dt)
    {
        Input.SetKey(key, true);
        Run(seconds);
        Input.SetKey(key, false);
    }

    static GameObject Go(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child's local position at zero under its parent.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Positions come out of float arithmetic, so equality is checked within a distance of 0.001.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f);

    /// <summary>
    /// CurrentStage is static, hence the null target; this lets a test pick the stage without a
    /// StageSpawnTrigger in the scene.
    /// </summary>
    static void SetStage(int stage) => typeof(StageSpawnTrigger).GetProperty("CurrentStage").SetValue(null, stage);

    // Under an inactive root: the camera rig with a TPSCamera, the main camera its child, and the spawner.
    static PlayerSpawner Scene(out GameObject root)
    {
        // The root stays inactive so the spawner and TPSCamera do not wake before the test fills
        // their fields.
        root = new GameObject("Scene");
        root.SetActive(false);
        var rig = Go("CameraRig", root);
        var cam = Go("Main Camera", rig);
        // The tag is what makes Camera.main return this camera when the first test looks it up.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var spawner = Go("Spawner", root).AddComponent<PlayerSpawner>();
        // The TPSCamera sits on the rig, the parent of the main camera, not on the camera itself.
        spawner.tpsCamera = rig.AddComponent<TPSCamera>();
        return spawner;
    }

    static AIController Attacker(GameObject parent, Animator anim, params string[] states)
    {
        var ai = Go("Attacker", parent).AddComponent<AIController>();
        ai.AttackAnim = anim;
        // Motion i gets states[i] as its only set field, so a motion index maps directly to an
        // animator state name.
        ai.motions = System.Array.ConvertAll(states, s => new AIController.Motion { stateName = s });
        // Links the mode controller back to the AI, which tests reach through
        // PlayerModeController.
        ai.gameObject.AddComponent<PlayerModeController>().aIController = ai;
        return ai;
    }

    [Fact]
    public void SpawnPutsANewPlayerAtTheSpawnPointAndEndsTheDeath()
    {
        Engine.Reset();
        var spawner = Scene(out var root);
        var tps = spawner.tpsCamera;
        // Disabled here so the test can check that Spawn turns it back on.
        tps.enabled = false;
        spawner.playerPrefab = Go("Player", root);
        // The prefab is inactive; the spawned player must be a separate, active object.
        spawner.playerPrefab.SetActive(false);
        spawner.spawnPoint = Go("Spawn", root).transform;
        spawner.spawnPoint.SetPositionAndRotation(new Vector3(3f, 0f, 4f), Quaternion.Euler(0f, 90f, 0f));
        var retry = Go("Retry", root).AddComponent<PlayerRetryManager>();
        retry.deathPanel = Go("DeathPanel", root);
        var timer = Go("Timer", root).AddComponent<CountdownTimer>();
        timer.duration = 1f;
        var ds = Go("Death", root).AddComponent<DeathSequence>();
        ds.motionPlayer = Go("MotionPlayer", root);
        ds.useFade = false;
        root.SetActive(true);
        // Puts the player in the dead state before the sequence starts, as after a real death;
        // with useFade off the motion player can show without a fade.
        retry.SetDead();
        ds.Begin();
        Run(1.5f);
        // After 1.5 s the motion player is up, the player is still dead and the countdown has not
        // started.
        Assert.True(ds.motionPlayer.activeSelf && retry.IsDead && !timer.IsRunning);

        var cam = Camera.main.transform;
        // A RagdollCamera and a moved local position stand for a camera left in ragdoll view;
        // Spawn is expected to undo both.
        cam.gameObject.AddComponent<RagdollCamera>();
        cam.localPosition = Vector3.one;
        spawner.Spawn();
        var player = tps.target.gameObject;
        // Spawn must hand the TPS camera a new clone, re-enable it, clear the dead flag and hide
        // the death panel.
        Assert.True(player != spawner.playerPrefab && player.activeSelf && tps.enabled && !retry.IsDead && !retry.deathPanel.activeSelf);
        Near(spawner.spawnPoint.position, player.transform.position);
        Assert.True(player.transform.rotation == spawner.spawnPoint.rotation);
        // The timer restarts from its full duration of 1 s.
        Assert.True(timer.IsRunning && timer.Remaining == 1f);
        // Half a second after the spawn the ragdoll camera is gone, the motion player hidden and
        // the camera back at its rig's origin.
        Run(0.5f);
        Assert.True(cam.GetComponent<RagdollCamera>() == null && !ds.motionPlayer.activeSelf);
        Near(Vector3.zero, cam.localPosition);
    }

    [Fact]
    public void DeathSequenceShowsTheMotionAndRagdollsThenEndRestoresTheCamera()
    {
        Engine.Reset();
        // With stage 2 set, the sequence is later expected to play motion index 1 (state A1) and
        // leave the selecter on that index.
        SetStage(2);
        var tps = Scene(out var root).tpsCamera;
        var ds = Go("Death", root).AddComponent<DeathSequence>();
        ds.motionPlayer = Rig.Humanoid("MotionPlayer");
        var ragdoll = ds.motionPlayer.AddComponent<PlayerRagdoll>();
        // Turned off so the ragdoll neither reports a death nor adds a camera while the test
        // watches the hips.
        ragdoll.reportDeath = ragdoll.attachRagdollCamera = false;
        ds.attacker = Go("AttackerBody", root);
        var anim = ds.attacker.AddComponent<Animator>();
        ds.modeController = Attacker(root, anim, "A0", "A1", "A2").GetComponent<PlayerModeController>();
        ds.motionSelecter = Go("Selecter", root).AddComponent<PlayMotionSelecter>();
        ds.motionSelecter.P_Con = ds.modeController;
        ds.sequenceImage = Go("CG", root);
        // Timeline traced below: at 0.75 s the fade is black and the motion player still hidden;
        // at 1.25 s the player is shown and the attacker hidden; the attacker reappears by 2.25 s,
        // A1 plays by 3.25 s, the fade clears by 3.75 s and the hips gain a Rigidbody by 4.25 s.
        ds.ragdollDelay = 1f;
        root.SetActive(true);
        ds.Begin();
        Run(0.75f);
        // The fade Image is found under the DeathSequence object; the test never adds one itself.
        Image fade = ds.GetComponentInChildren<Image>();
        Assert.True(fade.color.a == 1f && !ds.motionPlayer.activeSelf);
        Run(0.5f);
        Assert.True(ds.motionPlayer.activeSelf && !ds.attacker.activeSelf && tps.target == ds.motionPlayer.transform);
        // Close-view camera settings used while the motion plays; End is expected to put back 4
        // and 70.
        Assert.True(tps.distance == 2.5f && tps.maxY == 85f);
        Near(new Vector3(0f, 1f + 1.3f, 0f), tps.targetOffset);
        Run(1f);
        // The attacker is visible again but its animator still sits in the empty-named state, so
        // the motion has not started yet.
        Assert.True(ds.attacker.activeSelf && anim.GetCurrentAnimatorStateInfo(0).IsName(""));
        Run(1f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("A1") && ds.sequenceImage.activeSelf);
        // While the motion first plays the selecter is disabled, so the player cannot switch
        // motions until the fade ends.
        Assert.True(ds.motionSelecter.MotionNum == 1 && !ds.motionSelecter.enabled);
        Run(0.5f);
        Assert.True(fade.color.a == 0f && ds.motionSelecter.enabled);
        // No Rigidbody on the hips yet; the ragdoll appears only after ragdollDelay.
        var hips = Rig.Bone(ds.motionPlayer, HumanBodyBones.Hips);
        Assert.Null(hips.GetComponent<Rigidbody>());
        Run(0.5f);
        Assert.NotNull(hips.GetComponent<Rigidbody>());

        // V toggles the illustration: the first press hides it, the second shows it again.
        Hold(KeyCode.V);
        bool hidden = !ds.sequenceImage.activeSelf;
        Hold(KeyCode.V);
        Assert.True(hidden && ds.sequenceImage.activeSelf);

        // End restores the default TPS settings and hides the motion player, attacker and
        // illustration and disables the selecter.
        ds.End();
        Assert.True(tps.distance == 4f && tps.maxY == 70f);
        Near(new Vector3(0f, 1.4f, 0f), tps.targetOffset);
        Assert.False(ds.motionPlayer.activeSelf || ds.attacker.activeSelf || ds.sequenceImage.activeSelf || ds.motionSelecter.enabled);
    }

    [Fact]
    public void MotionSelecterStepsSpeedsPlaysAndMelts()
    {
        Engine.Reset();
        // Stage 3 leaves three of the four motions selectable, as the comment on the A press below
        // relies on.
        SetStage(3);
        // This root is active, so each component wakes as soon as it is added; the DeathSequence
        // is there to own the fade Image read later.
        var root = new GameObject("Scene");
        var ds = Go("Death", root).AddComponent<DeathSequence>();
        var anim = Go("AttackerBody", root).AddComponent<Animator>();
        var ai = Attacker(root, anim, "M0", "M1", "M2", "M3");
        var sel = Go("Selecter", root).AddComponent<PlayMotionSelecter>();
        sel.P_Con = ai.GetComponent<PlayerModeController>();
        sel.MotionText = Go("Label", root).AddComponent<Text>();
        sel.MeltUI = Go("MeltUI", root);
        sel.MeltUI.SetActive(false);
        var body = Go("Body", root).AddComponent<MeshRenderer>();
        // The body's colour is white so the melted colour's alpha can be read back from the
        // property block.
        body.sharedMaterial = new Material((Shader)null) { color = Color.white };
        sel.meltMaterial = body.gameObject.AddComponent<MeltMaterial>();
        sel.meltMaterial.meltAlpha = 0.3f;
        sel.meltMaterial.targets = new[] { new MeltMaterial.Target { renderer = body } };

        // One frame lets the selecter write the first motion's name to the label.
        Engine.Step(Dt);
        Assert.Equal("M0", sel.MotionText.text);
        Hold(KeyCode.A); // 3 unlocked: A at 0 wraps to 2, D at 2 to 0
        Assert.Equal((2, "M2"), (sel.MotionNum, sel.MotionText.text));
        Hold(KeyCode.D);
        Assert.Equal(0, sel.MotionNum);

        // Holding W for 4 s leaves the speed between 2.5 and 2.51; holding S for 5 s then brings
        // it to between 0.59 and 0.6.
        Hold(KeyCode.W, 4f);
        Assert.InRange(anim.speed, 2.5f, 2.51f);
        Hold(KeyCode.S, 5f);
        Assert.InRange(anim.speed, 0.59f, 0.6f);

        // M toggles melt: on shows MeltUI and writes alpha 0.3 into slot 0's property block; a
        // second press hides the UI.
        Hold(KeyCode.M);
        var block = new MaterialPropertyBlock();
        body.GetPropertyBlock(block, 0);
        Assert.True(sel.MeltUI.activeSelf && block.GetColor("_Color").a == 0.3f);
        Hold(KeyCode.M);
        Assert.False(sel.MeltUI.activeSelf);

        // Space starts playback: 0.2 s later a second Space press still leaves the fade partway
        // and the animator in the empty state, and after another 0.4 s the fade is black and M0 is
        // playing.
        Hold(KeyCode.Space);
        Run(0.2f);
        Hold(KeyCode.Space);
        Image fade = ds.GetComponentInChildren<Image>();
        Assert.InRange(fade.color.a, 0.1f, 0.9f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName(""));
        Run(0.4f);
        Assert.Equal(1f, fade.color.a);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("M0"));
        // The test switches the animator to Idle itself; 0.6 s later Idle is still playing and the
        // fade is still black, so the sequence did not replay M0 over it.
        anim.Play("Idle");
        Run(0.6f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Idle") && fade.color.a == 1f);
        // After a further 0.8 s the fade has cleared to zero.
        Run(0.8f);
        Assert.Equal(0f, fade.color.a);
    }

    [Fact]
    public void AttackSetPlaysTheClampedMotionWithItsSubCharacterAndIllustration()
    {
        Engine.Reset();
        var root = new GameObject("Scene");
        var ds = Go("Death", root).AddComponent<DeathSequence>();
        ds.sequenceImage = Go("CG", root);
        var picture = Go("Picture", ds.sequenceImage).AddComponent<Image>();
        // Hidden first so showing it through AttackSet can be observed.
        ds.sequenceImage.SetActive(false);
        var anim = Go("AttackerBody", root).AddComponent<Animator>();
        var ai = Attacker(root, anim, "Stand", "Hit");
        var sprite = new Sprite();
        ai.motions[1].showSubCharacter = true;
        ai.motions[1].illustration = sprite;
        ai.subCharacter = Go("Sub", root);
        ai.attackEffects = new[] { Go("Blood", root), Go("Spark", root) };
        var mode = ai.GetComponent<PlayerModeController>();
        mode.waterObjects = new[] { Go("Water", root) };

        // Starts Hit at 70% so the test can see AttackSet restart the state from time zero.
        anim.Play("Hit", 0, 0.7f);
        // Index 9 with two motions is clamped to 1 (Hit): it plays from 0, shows the sub character
        // because that motion asks for it, and shows the illustration with its sprite.
        ai.AttackSet(mode, 9);
        var state = anim.GetCurrentAnimatorStateInfo(0);
        Assert.True(state.IsName("Hit") && state.normalizedTime == 0f);
        Assert.True(ai.subCharacter.activeSelf && ds.sequenceImage.activeSelf && picture.sprite == sprite);
        // Index -1 is clamped to 0 (Stand), which hides the sub character; the picture keeps the
        // previous sprite since Stand has no illustration.
        ai.AttackSet(mode, -1);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Stand") && !ai.subCharacter.activeSelf && picture.sprite == sprite);

        // Both reset calls deactivate their lists: every attack effect and every water object ends
        // inactive.
        ai.AttackEFReSet();
        mode.WaterReSet();
        Assert.False(ai.attackEffects[0].activeSelf || ai.attackEffects[1].activeSelf || mode.waterObjects[0].activeSelf);
    }

    [Fact]
    public void SetMeltChangesTheSlotAlphaThroughAPropertyBlockOnly()
    {
        Engine.Reset();
        var body = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        var skin = new Material((Shader)null) { color = Color.red };
        body.sharedMaterials = new[] { new Material((Shader)null), skin };
        var melt = body.gameObject.AddComponent<MeltMaterial>();
        melt.meltAlpha = 0.25f;
        melt.normalAlpha = 0.9f;
        // Slot 1 is the red skin; slot 5 is past the end of the two-material array.
        melt.targets = new[] { new MeltMaterial.Target { renderer = body, materialIndex = 1 }, new MeltMaterial.Target { renderer = body, materialIndex = 5 } };
        var block = new MaterialPropertyBlock();

        // Melting copies the material's colour into slot 1's property block with alpha 0.25, and
        // unmelting with normalAlpha 0.9; red stays red in both.
        melt.SetMelt(true);
        body.GetPropertyBlock(block, 1);
        Assert.Equal(new Color(1f, 0f, 0f, 0.25f), block.GetColor("_Color"));
        melt.SetMelt(false);
        body.GetPropertyBlock(block, 1);
        Assert.Equal(new Color(1f, 0f, 0f, 0.9f), block.GetColor("_Color"));
        // The shared material is neither swapped nor edited; only the property block changes.
        Assert.True(body.sharedMaterials[1] == skin && skin.color == Color.red);
        // The out-of-range slot gets nothing written and SetMelt does not throw for it.
        body.GetPropertyBlock(block, 5);
        Assert.Equal(default(Color), block.GetColor("_Color"));
    }

    [Fact]
    public void HipsLinkFixesStokerAndSpeedSetterMoveTheirTargets()
    {
        Engine.Reset();
        var avatar = Rig.Humanoid();
        var target = new GameObject("Target").transform;
        target.position = new Vector3(2f, 1f, 0f);
        var link = avatar.AddComponent<HipsLink>();
        link.target = target;
        // With follow 0.5 a single step moves the hips halfway toward the target in x, giving (1,
        // 1, 0) for a target at (2, 1, 0).
        link.follow = 0.5f;
        var anim = avatar.GetComponentInChildren<Animator>();
        anim.gameObject.AddComponent<AnimatorSpeedSetter>().speed = 1.7f;
        var held = new GameObject("Held");
        held.transform.SetParent(target, false);
        // FixPosition and FixRotation pin the child's local pose even though its parent has no
        // other driver.
        held.AddComponent<FixPosition>().position = new Vector3(1f, 2f, 3f);
        held.AddComponent<FixRotation>().rotation = new Vector3(0f, 0f, 30f);
        var stoker = new GameObject("Stoker").AddComponent<PositionStoker>();
        stoker.Target = target;

        // One frame is enough for all four components: hips pulled, animator speed set, held child
        // pinned and the stoker moved onto the target.
        Engine.Step(Dt);
        Near(new Vector3(1f, 1f, 0f), Rig.Bone(avatar, HumanBodyBones.Hips).position);
        Assert.Equal(1.7f, anim.speed);
        Near(new Vector3(1f, 2f, 3f), held.transform.localPosition);
        Assert.True(held.transform.localRotation == Quaternion.Euler(0f, 0f, 30f));
        Near(target.position, stoker.transform.position);
    }

    [Fact]
    public void FootSetManagerPutsAFootColliderOnEachFoot()
    {
        Engine.Reset();
        var avatar = Rig.Humanoid();
        var foot = new GameObject("FootCollider");
        foot.AddComponent<BoxCollider>();
        // The template stays inactive; each foot gets its own activated copy at the bone's origin.
        foot.SetActive(false);
        var manager = avatar.AddComponent<FootSetManager>();
        manager.FootCollider = foot;
        manager.Anim = avatar.GetComponentInChildren<Animator>();
        Engine.Step(Dt);
        foreach (var bone in new[] { HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot })
        {
            var copy = Rig.Bone(avatar, bone).GetComponentInChildren<BoxCollider>();
            // Each copy is a new object parented directly to the foot bone, not the template
            // itself.
            Assert.True(copy.gameObject.activeSelf && copy.gameObject != foot && copy.transform.parent == Rig.Bone(avatar, bone));
            Near(Vector3.zero, copy.transform.localPosition);
        }
    }

    [Fact]
    public void WalkingIntoTheGoalShowsTheClearPanelStopsThePlayerAndSavesProgress()
    {
        Engine.Reset();
        // Cleared so the saved progress reads 0 before the goal is reached.
        PlayerPrefs.DeleteAll();
        var root = new GameObject("Scene");
        root.SetActive(false);
        var panel = Go("ClearPanel", root);
        panel.AddComponent<PlayerMovementLock>();
        var save = panel.AddComponent<ActiveKeySave>();
        save.saveKey = "StageProgress";
        save.saveNum = 2;
        Go("ClearManager", root).AddComponent<ClearManager>().clearPanel = panel;
        var goal = Go("Goal", root);
        // Goal at z = 3 with a default-size trigger box; the player starts at the origin and walks
        // forward at 3 units/s.
        goal.transform.position = new Vector3(0f, 1f, 3f);
        goal.AddComponent<BoxCollider>().isTrigger = true;
        goal.AddComponent<GoalTrigger>();
        var player = Go("Player", root);
        player.tag = "Player";
        // Centring the capsule one unit up lifts it to the goal's height.
        player.AddComponent<CapsuleCollider>().center = Vector3.up;
        player.AddComponent<Rigidbody>();
        var pc = player.AddComponent<PlayerController>();
        pc.speed = 3f;
        pc.anim = player.AddComponent<Animator>();
        pc.operationUI = Go("OperationUI", root);
        root.SetActive(true);

        // W stays held for the rest of the test, so stopping the player has to come from the clear
        // panel, not from the key.
        Input.SetKey(KeyCode.W, true);
        Engine.Step(Dt);
        // After one frame the player has moved forward but not reached the goal, and no progress
        // is saved.
        Assert.True(!panel.activeSelf && player.transform.position.z > 0f && PlayerPrefs.GetInt("StageProgress") == 0);
        // In the next 1.2 s the player covers about 3.6 units, enough to touch the goal; the clear
        // panel shows and its ActiveKeySave writes 2.
        Run(1.2f);
        Assert.True(panel.activeSelf && PlayerPrefs.GetInt("StageProgress") == 2);
        float z = player.transform.position.z;
        Run(0.5f);
        // With W still held, the player's z does not change over 0.5 s while the panel is up.
        Assert.Equal(z, player.transform.position.z);
    }

    [Fact]
    public void FrozenMotionPlayerSwaysAroundThePoseItStoppedIn()
    {
        Engine.Reset();
        var root = new GameObject("Scene");
        root.SetActive(false);
        var ds = Go("Death", root).AddComponent<DeathSequence>();
        ds.motionPlayer = Rig.Humanoid("MotionPlayer");
        var anim = ds.motionPlayer.GetComponentInChildren<Animator>();
        var chest = Rig.Bone(ds.motionPlayer, HumanBodyBones.Chest);
        var sway = ds.motionPlayer.AddComponent<BoneSway>();
        sway.bones = new[] { chest };
        ds.modeController = Attacker(root, anim, "Hit").GetComponent<PlayerModeController>();
        ds.useFade = false;
        // With 0.02 s frames the pose freezes after about 25 steps, by which time the chest has
        // been written past 60°.
        ds.poseFreezeDelay = 0.5f;
        ds.ragdollDelay = -1f;
        root.SetActive(true);

        ds.Begin();
        Quaternion frozen = Quaternion.identity;
        // The loop ends when the animator is disabled, with 200 steps as an upper bound.
        for (int i = 0; anim.enabled && i < 200; i++)
        {
            // Stands in for the playing Animator: it bends the chest every frame.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Hit")) chest.localRotation = frozen = Quaternion.Euler(40f + i, 0f, 0f);
            Engine.Step(Dt);
            // While the animator still runs, BoneSway overrides the written rotation and keeps the
            // chest within 5° (plus 0.01 tolerance) of identity.
            if (anim.enabled) Assert.True(Quaternion.Angle(chest.localRotation, Quaternion.identity) <= 5.01f);
        }
        Assert.False(anim.enabled);
        // The frozen pose is the last rotation written while Hit played, well above 60°, so sway
        // after the freeze is checked around that pose, not around identity.
        Assert.True(Quaternion.Angle(frozen, Quaternion.identity) > 60f);
        for (int i = 0; i < 10; i++)
        {
            Engine.Step(Dt);
            // After the freeze the chest sways about the frozen pose by a Z rotation of
            // sin(Time.time) × 5 degrees.
            Quaternion expected = frozen * Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time) * 5f);
            Assert.True(Quaternion.Angle(expected, chest.localRotation) < 0.05f);
        }
    }
}

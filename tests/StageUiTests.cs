/*
 * UI and stage-flow tests: stage unlocking from saved progress, stage spawn triggers, delayed
 * activation chains, progress saving, a countdown timer, hold-to-reload, scene reload, screen
 * modes, typed dialogue, a two-field number check, list switching, player-only triggers and cursor
 * and frame-rate setup. Off creates inactive objects so a test can fill fields before the
 * component wakes, and Set writes private serialized fields by reflection. Each test starts with
 * Engine.Reset, and those that read saved values clear PlayerPrefs first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renrotia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StageUiTests
{
    /// <summary>
    /// One frame at 60 frames per second.
    /// </summary>
    const float F = 1f / 60f;

    static GameObject Off(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // インスペクターで入れる private [SerializeField] の値
    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

    [Fact]
    public void StageManagerOpensSavedStagesAndCapsTheDemo()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        // Progress 1 opens the first two stages and hides the rest.
        PlayerPrefs.SetInt("StageProgress", 1);
        var stages = new List<GameObject> { new GameObject("S1"), new GameObject("S2"), new GameObject("S3"), new GameObject("S4") };
        var demoUi = new GameObject("Demo");
        var full = new GameObject("Full").AddComponent<StageManager>();
        full.stageObjects = stages;
        full.demoUI.Add(demoUi);
        Engine.Step(F);
        Assert.Equal(new[] { true, true, false, false }, stages.Select(s => s.activeSelf));
        // The demo UI is hidden when the manager is not in demo mode.
        Assert.False(demoUi.activeSelf);

        // Progress 3 would open more stages, but demoStageLimit 2 caps the result at two and the
        // demo UI is shown.
        PlayerPrefs.SetInt("StageProgress", 3);
        var demo = new GameObject("DemoManager").AddComponent<StageManager>();
        demo.stageObjects = stages;
        demo.demoUI.Add(demoUi);
        demo.isDemo = true;
        demo.demoStageLimit = 2;
        Engine.Step(F);
        Assert.Equal(new[] { true, true, false, false }, stages.Select(s => s.activeSelf));
        Assert.True(demoUi.activeSelf);
    }

    [Fact]
    public void StageSpawnTriggerSetsTheStageAndSpawnsThere()
    {
        Engine.Reset();
        // スポナーより先に有効になったステージは Start で適用する
        new GameObject("Stage05").AddComponent<StageSpawnTrigger>();
        var spawner = new GameObject("Spawner").AddComponent<PlayerSpawner>();
        spawner.playerPrefab = Off("P");
        spawner.spawnPoint = new GameObject("Default").transform;
        int Spawned() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "P(Clone)");
        Engine.Step(F);
        // With no stageNumber set, this trigger's stage reads 5, and one player is spawned at the
        // default point.
        Assert.Equal(5, StageSpawnTrigger.CurrentStage);
        Assert.Equal(1, Spawned());

        var stage = Off("Stage02");
        var trigger = stage.AddComponent<StageSpawnTrigger>();
        trigger.stageNumber = 7;
        trigger.spawnPoint = new GameObject("Point").transform;
        trigger.spawnPoint.position = new Vector3(5f, 0f, 0f);
        trigger.spawnDelay = 1f;
        // Enabling the second trigger sets the stage to its stageNumber 7 at once and points the
        // spawner at its spawn point.
        stage.SetActive(true);
        Assert.Equal(7, StageSpawnTrigger.CurrentStage);
        Assert.Same(trigger.spawnPoint, spawner.spawnPoint);
        // The new spawn waits spawnDelay: none at 0.9 s, one more by 1.1 s, placed at (5, 0, 0).
        Engine.Step(0.9f);
        Assert.Equal(1, Spawned());
        Engine.Step(0.2f);
        Assert.Equal(2, Spawned());
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "P(Clone)" && t.position == new Vector3(5f, 0f, 0f));
    }

    [Fact]
    public void StageSelecterOpensTheStageWhoseManagersEnableLater()
    {
        Engine.Reset();
        var door = new GameObject("Door").AddComponent<Animator>();
        var list = new GameObject("List");
        var stage = Off("Stage");
        var inner = Off("Inner");
        var hint = Off("Hint");
        stage.AddComponent<StageActiveManager>().enableList.Add(inner);
        stage.GetComponent<StageActiveManager>().waitCount = 2f;
        var wait = stage.AddComponent<WaitActive>();
        wait.Target = hint;
        wait.WaitCount = 1f;
        var selecter = new GameObject("Button").AddComponent<StageSelecter>();
        selecter.anim = door;
        selecter.enableObj = stage;
        selecter.disableList.Add(list);

        // StageStart plays DoorOpen and activates the stage; the stage's own managers then start
        // their timers from that activation.
        selecter.StageStart();
        Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("DoorOpen"));
        Assert.True(stage.activeSelf);
        Engine.Step(0.9f);
        // WaitActive shows the hint between 0.9 s and 1.1 s, and StageActiveManager enables the
        // inner object between 1.1 s and 2.1 s.
        Assert.False(hint.activeSelf);
        Engine.Step(0.2f);
        Assert.True(hint.activeSelf);
        Assert.False(inner.activeSelf);
        Engine.Step(1f);
        Assert.True(inner.activeSelf);
        Assert.True(list.activeSelf);
        Engine.Step(1f);
        // The list stays active until between 2.1 s and 3.1 s after the start.
        Assert.False(list.activeSelf);
    }

    [Fact]
    public void ActiveKeySaveOnlyRaisesTheSavedValue()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        // The second component tries to save 1 over the stored 2, and the stored value stays 2.
        foreach (int n in new[] { 2, 1 })
        {
            var save = new GameObject("Save").AddComponent<ActiveKeySave>();
            save.saveKey = "StageProgress";
            save.saveNum = n;
            Engine.Step(F);
            Assert.Equal(2, PlayerPrefs.GetInt("StageProgress"));
        }
    }

    [Fact]
    public void CountdownTimerCountsDownStopsAndRestarts()
    {
        Engine.Reset();
        var label = new GameObject("Label").AddComponent<Text>();
        var hud = new GameObject("Hud");
        var retry = Off("Retry");
        var go = Off("Timer");
        var timer = go.AddComponent<CountdownTimer>();
        timer.duration = 75f;
        timer.label = label;
        timer.deactivateOnFinish.Add(hud);
        timer.activateOnRestart.Add(retry);
        go.SetActive(true);
        // 75 seconds shows as 01:15 as soon as the timer is enabled.
        Assert.Equal("01:15", label.text);
        Engine.Step(0.5f);
        // With 74.5 s left the label shows 01:14, so partial seconds are dropped.
        Assert.Equal("01:14", label.text);
        Engine.Step(74f);
        // 0.5 s remain here and the HUD is still shown.
        Assert.True(hud.activeSelf);
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.Equal("00:00", label.text);
        Assert.False(hud.activeSelf);
        // At zero the label reads 00:00, the HUD is hidden and the timer stops.
        Assert.False(timer.IsRunning);

        // Restart shows the retry object and starts again from 75 s, so 0.5 s later the label
        // reads 01:14.
        timer.Restart();
        Assert.True(retry.activeSelf);
        Engine.Step(0.5f);
        Assert.Equal("01:14", label.text);
    }

    [Fact]
    public void HoldToReloadFillsTheGaugeThenReloadsTheScene()
    {
        Engine.Reset();
        int builds = 0;
        Image gauge = null;
        Animator anim = null;
        AudioSource audio = null;
        var se = new AudioClip();
        // Build assigns gauge, anim and audio, so after a reload they point at the new scene's
        // objects.
        void Build()
        {
            builds++;
            var go = new GameObject("Reload");
            var reload = go.AddComponent<HoldToReload>();
            reload.gaugeImage = gauge = new GameObject("Gauge").AddComponent<Image>();
            reload.transitionAnimator = anim = go.AddComponent<Animator>();
            reload.audioSource = audio = go.AddComponent<AudioSource>();
            reload.OpenSE = se;
        }
        // Registers a scene whose load runs Build; the direct call builds the scene that is
        // already active.
        SceneManager.AddScene(Build);
        Build();
        Engine.Step(F);
        Input.SetKey(KeyCode.F, true);
        Engine.Step(0.5f);
        // The gauge fills at one unit per second of holding, and releasing F empties it.
        Assert.Equal(0.5f, gauge.fillAmount, 3);
        Input.SetKey(KeyCode.F, false);
        Engine.Step(F);
        Assert.Equal(0f, gauge.fillAmount);

        Input.SetKey(KeyCode.F, true);
        Engine.Step(0.5f);
        Engine.Step(0.5f);
        Input.SetKey(KeyCode.F, false);
        // A full second of holding fills the gauge, plays the transition state and plays the clip
        // once.
        Assert.Equal(1f, gauge.fillAmount);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Play"));
        Assert.Equal(new[] { se }, audio.played);
        Engine.Step(0.9f);
        // The reload happens between 0.9 s and 1.1 s after the gauge fills; afterwards only the
        // new scene's HoldToReload remains.
        Assert.Equal(1, builds);
        Engine.Step(0.2f);
        Assert.Equal(2, builds);
        Assert.Single(Object.FindObjectsOfType<HoldToReload>());
    }

    [Fact]
    public void SceneReloaderLoadsTheActiveSceneAgain()
    {
        Engine.Reset();
        int menu = 0, stage = 0;
        SceneReloader reloader = null;
        SceneManager.AddScene(() => menu++);
        SceneManager.AddScene(() => { stage++; reloader = new GameObject("Reloader").AddComponent<SceneReloader>(); });
        // Scene 0 is the menu, scene 1 the stage; only the stage is loaded here.
        SceneManager.LoadScene(1);
        Engine.Step(F);
        reloader.ReloadScene();
        Engine.Step(F);
        // Reloading loads the stage again and never the menu, and only the new scene's reloader
        // remains.
        Assert.Equal((0, 2), (menu, stage));
        Assert.Single(Object.FindObjectsOfType<SceneReloader>());
    }

    [Fact]
    public void ScreenSizeManagerSetsSavesAndRestoresTheMode()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Screen.SetResolution(800, 600, FullScreenMode.Windowed);
        var manager = new GameObject("Screen").AddComponent<ScreenSizeManager>();
        // With nothing saved the manager starts at 1920×1080 full-screen window regardless of the
        // current 800×600 window.
        Engine.Step(F);
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        manager.SetFHD();
        Assert.Equal((1920, 1080, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        // SetFullScreen changes only the mode and keeps the size.
        manager.SetFullScreen();
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        manager.SetHD();
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));

        Screen.SetResolution(800, 600, FullScreenMode.FullScreenWindow);
        // The last choice, 1280×720 windowed, is saved and applied by a new manager over whatever
        // the screen was set to.
        new GameObject("NextScreen").AddComponent<ScreenSizeManager>();
        Engine.Step(F);
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
    }

    [Fact]
    public void DialogueDisplayTypesLinesAndAdvancesOnClicks()
    {
        Engine.Reset();
        var text = new GameObject("Text").AddComponent<Text>();
        var panel = new GameObject("Panel");
        var next = Off("Next");
        var go = Off("Dialogue");
        var dialogue = go.AddComponent<DialogueDisplay>();
        dialogue.displayText = text;
        dialogue.charInterval = 0.1f;
        dialogue.lines.Add(new DialogueDisplay.DialogueLine { text = "Hi!" });
        dialogue.lines.Add(new DialogueDisplay.DialogueLine { text = "Bye" });
        dialogue.hideOnFinish.Add(panel);
        dialogue.showOnFinish.Add(next);
        // The button is released and pressed again before each step, so every call is a fresh
        // press.
        void Click()
        {
            Input.SetMouseButton(0, false);
            Input.SetMouseButton(0, true);
            Engine.Step(0.01f);
        }

        go.SetActive(true);
        // The first character appears on enable and one more each 0.1 s.
        Assert.Equal("H", text.text);
        Engine.Step(0.1f);
        Assert.Equal("Hi", text.text);
        // A click while a line is typing completes it; the 0.01 s step alone would not add a
        // character.
        Click();
        Assert.Equal("Hi!", text.text);
        // A click on a finished line moves to the next one and starts typing it.
        Click();
        Assert.Equal("B", text.text);
        Engine.Step(0.1f);
        Assert.Equal("By", text.text);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // The last line is finished, but the panel stays shown until another click.
        Assert.True(panel.activeSelf);
        Click();
        // Clicking past the last line hides the panel and shows the next object.
        Assert.False(panel.activeSelf);
        Assert.True(next.activeSelf);
    }

    [Fact]
    public void NumberInputCheckerHidesTheTargetOnlyForTheRightNumbers()
    {
        Engine.Reset();
        var field1 = new GameObject("Field1").AddComponent<InputField>();
        var field2 = new GameObject("Field2").AddComponent<InputField>();
        var door = new GameObject("Door");
        var checker = new GameObject("Checker").AddComponent<NumberInputChecker>();
        Set(checker, "inputField1", field1);
        Set(checker, "inputField2", field2);
        Set(checker, "targetObject", door);
        // Empty fields, a wrong pair and a swapped order all leave the target shown.
        foreach (var (a, b) in new[] { ("", ""), ("48", "28"), ("27", "48") })
        {
            (field1.text, field2.text) = (a, b);
            checker.CheckAnswer();
            Assert.True(door.activeSelf);
        }
        (field1.text, field2.text) = ("48", "27");
        checker.CheckAnswer();
        Assert.False(door.activeSelf);
    }

    [Fact]
    public void ObjectsSwitcherStepsWrapsAndNamesTheShownOne()
    {
        Engine.Reset();
        var list = new List<GameObject> { new GameObject("A"), new GameObject("B"), new GameObject("C") };
        var go = Off("Switcher");
        var switcher = go.AddComponent<ObjectsSwitcher>();
        switcher.list = list;
        string shown = null;
        switcher.outputName.AddListener(n => shown = n);
        // On enable the first item is shown and its name sent through outputName.
        go.SetActive(true);
        // Switching by 1 from C wraps to A, and by −1 from A wraps to C; exactly one item is
        // active each time.
        foreach (var (delta, expect) in new[] { (0, "A"), (1, "B"), (1, "C"), (1, "A"), (-1, "C") })
        {
            if (delta != 0) switcher.Switch(delta);
            Assert.Equal(expect, shown);
            Assert.Equal(new[] { expect }, list.Where(o => o.activeSelf).Select(o => o.name));
        }
    }

    [Fact]
    public void TriggersReactToThePlayerOnly()
    {
        Engine.Reset();
        var door = Off("Door");
        var on = Off("On");
        var off = new GameObject("OffObj");
        var sign = Off("Sign");
        var se = new AudioClip();
        var zone = new GameObject("Zone");
        var box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // A 2-unit box at the origin spans −1 to 1 on each axis; the player starts outside at x =
        // 10.
        box.size = new Vector3(2f, 2f, 2f);
        var audio = zone.AddComponent<AudioSource>();
        var sw = zone.AddComponent<ObjSwitcher>();
        (sw.TargetObj, sw.isActive, sw.SE) = (door, true, se);
        var hit = zone.AddComponent<HitActiveTrigger>();
        hit.activate.Add(on);
        hit.deactivate.Add(off);
        Set(zone.AddComponent<ShowWhenLooking>(), "targetObject", sign);
        // The Enemy sits inside the zone from the start, but its tag is not Player, so nothing
        // reacts to it.
        var enemy = new GameObject("Enemy") { tag = "Enemy" };
        enemy.AddComponent<BoxCollider>();
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<BoxCollider>();
        player.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Step(F);
        Assert.Equal(new[] { false, false, true, false }, new[] { door, on, off, sign }.Select(o => o.activeSelf));
        Assert.Empty(audio.played);

        // Inside the zone the door and the On object turn on, OffObj turns off, the sign shows and
        // the clip plays once.
        player.transform.position = new Vector3(0f, 0f, -0.5f);
        Engine.Step(F);
        Assert.Equal(new[] { true, true, false, true }, new[] { door, on, off, sign }.Select(o => o.activeSelf));
        Assert.Equal(new[] { se }, audio.played);
        // The player faces away from the zone, so the sign hides; facing +z toward the zone shows
        // it again.
        player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Engine.Step(F);
        Assert.False(sign.activeSelf);
        player.transform.rotation = Quaternion.identity;
        Engine.Step(F);
        Assert.True(sign.activeSelf);
        // Leaving the zone hides the sign, while the door stays open.
        player.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Step(F);
        Assert.False(sign.activeSelf);
        Assert.True(door.activeSelf);
    }

    [Fact]
    public void CursorIsFreedAndFrameRateSet()
    {
        Engine.Reset();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Application.targetFrameRate = -1;
        var go = new GameObject("System");
        go.AddComponent<ActiveCursorONSwitcher>();
        go.AddComponent<GameSystemManager>();
        Engine.Step(F);
        // The cursor is unlocked and visible and the frame rate is set to 60.
        Assert.Equal((CursorLockMode.None, true, 60), (Cursor.lockState, Cursor.visible, Application.targetFrameRate));
    }
}

// The start: does the Unity player's part for the main stage. Each line of standard input names the keys
// to hold (joined by +, as KeyCode names, "-" for none) and a number of 1/60 s frames, e.g. "W 60",
// "W+LeftShift 30", "F 80", "- 10"; after running them it prints the frame, the player's position,
// alive or dead, the timer's label and whether the clear panel shows.
using System.Collections.Generic;
using BloodEffectsPack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

SceneManager.AddScene(() =>
{
    // Built inactive and activated at the end, so every field is set before Awake, as when Unity loads a scene.
    GameObject root = new GameObject("MainStage");
    root.SetActive(false);

    Box("Floor", root, new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f), false).tag = "Floor";

    // UI: the operation UI, the timer, the death panel with its prompts and gauges, the clear panel.
    GameObject canvas = Child("Canvas", root, Vector3.zero);
    canvas.AddComponent<Canvas>();
    GameObject operationUI = Child("OperationUI", canvas, Vector3.zero);
    operationUI.SetActive(false);

    CountdownTimer timer = Child("CountdownTimer", canvas, Vector3.zero).AddComponent<CountdownTimer>();
    timer.label = Child("TimerLabel", canvas, Vector3.zero).AddComponent<Text>();

    GameObject deathPanel = Child("DeathPanel", canvas, Vector3.zero);

    // The clear panel stops the player and raises the saved progress while it shows.
    GameObject clearPanel = Child("ClearPanel", canvas, Vector3.zero);
    clearPanel.AddComponent<PlayerMovementLock>();
    ActiveKeySave save = clearPanel.AddComponent<ActiveKeySave>();
    save.saveKey = "StageProgress";
    save.saveNum = 1;
    Child("ClearManager", root, Vector3.zero).AddComponent<ClearManager>().clearPanel = clearPanel;

    // The player template, spawned by PlayerSpawner.
    GameObject player = Child("Player", root, Vector3.zero);
    player.SetActive(false);
    player.tag = "Player";
    CapsuleCollider capsule = player.AddComponent<CapsuleCollider>();
    capsule.center = new Vector3(0f, 0.9f, 0f);
    capsule.height = 1.8f;
    capsule.radius = 0.3f;
    player.AddComponent<Rigidbody>();
    PlayerController controller = player.AddComponent<PlayerController>();
    controller.speed = 3f;
    controller.anim = Rig(player);
    controller.operationUI = operationUI;
    player.AddComponent<PlayerRagdoll>();
    PlayerRetryManager retry = player.AddComponent<PlayerRetryManager>();
    retry.deathPanel = deathPanel;
    retry.fPrompt = Child("FPrompt", deathPanel, Vector3.zero);
    retry.rPrompt = Child("RPrompt", deathPanel, Vector3.zero);
    retry.fGauge = Child("FGauge", deathPanel, Vector3.zero).AddComponent<Image>();
    retry.rGauge = Child("RGauge", deathPanel, Vector3.zero).AddComponent<Image>();

    // TPSCamera moves the rig; the Main Camera sits at its local zero, where the spawner and the death sequence put it back.
    GameObject cameraRig = Child("CameraRig", root, Vector3.zero);
    GameObject cam = Child("Main Camera", cameraRig, Vector3.zero);
    cam.tag = "MainCamera";
    cam.AddComponent<Camera>();
    PlayerSpawner spawner = Child("PlayerSpawner", root, Vector3.zero).AddComponent<PlayerSpawner>();
    spawner.playerPrefab = player;
    spawner.tpsCamera = cameraRig.AddComponent<TPSCamera>();

    // The stage: its spawn point, a trap circling on the way forward, and the goal to the right of it.
    GameObject stage = Child("Stage01", root, Vector3.zero);
    stage.SetActive(false);
    stage.AddComponent<StageSpawnTrigger>().spawnPoint = Child("SpawnPoint", stage, Vector3.zero).transform;
    GameObject trap = Box("Trap", stage, new Vector3(0f, 1f, 6f), new Vector3(2.5f, 2f, 2.5f), true);
    trap.AddComponent<TrapHit>();
    CircularMovement circle = trap.AddComponent<CircularMovement>();
    circle.radius = 1f;
    Box("Goal", stage, new Vector3(6f, 1f, 10f), new Vector3(4f, 2f, 2f), true).AddComponent<GoalTrigger>();
    Child("StageManager", root, Vector3.zero).AddComponent<StageManager>().stageObjects = new List<GameObject> { stage };

    // The death sequence: the motion player, the attacker and the motion selecter.
    GameObject sequence = Child("DeathSequence", root, new Vector3(-6f, 0f, 0f));
    DeathSequence death = sequence.AddComponent<DeathSequence>();
    death.motionPlayer = Child("MotionPlayer", sequence, Vector3.zero);
    Rig(death.motionPlayer);
    PlayerRagdoll motionRagdoll = death.motionPlayer.AddComponent<PlayerRagdoll>();
    motionRagdoll.reportDeath = false;
    motionRagdoll.attachRagdollCamera = false;
    death.attacker = Child("Attacker", sequence, new Vector3(0f, 0f, 1f));
    AIController ai = death.attacker.AddComponent<AIController>();
    ai.AttackAnim = death.attacker.AddComponent<Animator>();
    ai.motions = new[] { new AIController.Motion { stateName = "Attack" } };
    death.modeController = sequence.AddComponent<PlayerModeController>();
    death.modeController.aIController = ai;
    death.motionSelecter = sequence.AddComponent<PlayMotionSelecter>();
    death.motionSelecter.P_Con = death.modeController;
    death.motionSelecter.MeltUI = Child("MeltUI", canvas, Vector3.zero);

    root.SetActive(true);
});
SceneManager.LoadScene(0);
// The load takes place at the end of a frame: one frame of no time loads the scene before the input starts.
Engine.Step(0f);

int frame = 0;
string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] parts = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length != 2) continue;
    List<KeyCode> keys = new List<KeyCode>();
    if (parts[0] != "-")
    {
        foreach (string name in parts[0].Split('+')) keys.Add(System.Enum.Parse<KeyCode>(name));
    }

    foreach (KeyCode key in keys) Input.SetKey(key, true);
    for (int n = int.Parse(parts[1]); n > 0; n--, frame++) Engine.Step(1f / 60f);
    foreach (KeyCode key in keys) Input.SetKey(key, false);

    PlayerRetryManager current = PlayerRetryManager.Instance;
    Vector3 p = current != null ? current.transform.position : Vector3.zero;
    string state = current != null && current.IsDead ? "dead" : "alive";
    string clear = ClearManager.Instance.clearPanel.activeSelf ? "shown" : "hidden";
    System.Console.WriteLine(System.FormattableString.Invariant(
        $"frame {frame} player ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}) {state} timer {CountdownTimer.Instance.label.text} clear {clear}"));
}

static GameObject Child(string name, GameObject parent, Vector3 position)
{
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = position;
    return go;
}

static GameObject Box(string name, GameObject parent, Vector3 position, Vector3 size, bool trigger)
{
    GameObject go = Child(name, parent, position);
    BoxCollider box = go.AddComponent<BoxCollider>();
    box.size = size;
    box.isTrigger = trigger;
    return go;
}

// A humanoid rig: transforms named after the bones RagdollBuilder uses, under an Animator.
static Animator Rig(GameObject body)
{
    GameObject model = Child("Model", body, Vector3.zero);
    Vector3[] offsets =
    {
        new Vector3(0f, 1f, 0f), new Vector3(0f, 0.1f, 0f), new Vector3(0f, 0.2f, 0f), new Vector3(0f, 0.25f, 0f),
        new Vector3(0f, 0.1f, 0f), new Vector3(-0.2f, 0.2f, 0f), new Vector3(-0.3f, 0f, 0f), new Vector3(0.2f, 0.2f, 0f),
        new Vector3(0.3f, 0f, 0f), new Vector3(-0.1f, -0.05f, 0f), new Vector3(0f, -0.45f, 0f), new Vector3(0.1f, -0.05f, 0f),
        new Vector3(0f, -0.45f, 0f),
    };
    Dictionary<HumanBodyBones, GameObject> bones = new Dictionary<HumanBodyBones, GameObject> { [HumanBodyBones.LastBone] = model };
    for (int i = 0; i < RagdollBuilder.Bones.Length; i++)
    {
        var (bone, parent, _) = RagdollBuilder.Bones[i];
        bones[bone] = Child(bone.ToString(), bones[parent], offsets[i]);
    }
    return model.AddComponent<Animator>();
}

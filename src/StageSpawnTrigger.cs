/*
 * When a stage activates, it stores its number in the static CurrentStage, optionally replaces the
 * PlayerSpawner spawn point, and asks the spawner to spawn the player, either at once or after
 * spawnDelay. If PlayerSpawner.Instance does not exist yet during OnEnable, pending defers the
 * same work to Start. Start runs only once in the object's life, so later re-enables depend on
 * OnEnable finding the spawner.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

// ステージに付け、有効になった (OnEnable / active が切り替わる) ときにそのステージの値を PlayerSpawner に渡してから
// プレイヤーを生成させる。PlayerSpawner より前に有効になったときは、Start で適用し直す。
public class StageSpawnTrigger : MonoBehaviour
{
    [Tooltip("ステージ番号 (1 始まり)。0 ならオブジェクト名の数字を使う (Stage03 なら 3)")]
    public int stageNumber;

    [Tooltip("このステージのスポーン地点")]
    public Transform spawnPoint;

    [Tooltip("ステージ有効化から Player を生成するまでの待ち時間 (秒)")]
    public float spawnDelay;

    // いま有効なステージの番号 (リスポーン地点の復元に使う)
    public static int CurrentStage { get; private set; }

    /// <summary>
    /// Set only when OnEnable could not apply, so Start does not spawn a second time.
    /// </summary>
    bool pending;

    void OnEnable()
    {
        if (!Apply()) pending = true;
    }

    void Start()
    {
        if (!pending) return;
        pending = false;
        Apply();
    }

    // 適用できたら true (PlayerSpawner がまだないときは Start まで待つ)
    bool Apply()
    {
        if (PlayerSpawner.Instance == null) return false;

        // An explicit stageNumber wins over the name.
        CurrentStage = StageNumber();
        // 空なら PlayerSpawner に割り当てたスポーン地点を使う
        if (spawnPoint != null) PlayerSpawner.Instance.spawnPoint = spawnPoint;
        if (spawnDelay > 0f)
            StartCoroutine(SpawnAfterDelay());
        else
            PlayerSpawner.Instance.Spawn();
        return true;
    }

    // ステージ番号。未入力ならオブジェクト名の数字から
    int StageNumber()
    {
        if (stageNumber > 0) return stageNumber;
        Match match = Regex.Match(name, @"\d+");
        // A name like Stage03 matches "03" and parses to 3. A name with no digits gives 0.
        return match.Success ? int.Parse(match.Value) : 0;
    }

    IEnumerator SpawnAfterDelay()
    {
        yield return new WaitForSeconds(spawnDelay);
        // The spawner is checked again because it may have been destroyed during the wait.
        if (PlayerSpawner.Instance != null) PlayerSpawner.Instance.Spawn();
    }
}

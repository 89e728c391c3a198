/*
 * At Start, it shows the demo UI only when isDemo is set. It then activates the first N stage
 * objects and deactivates the rest, where N comes from the saved progress in PlayerPrefs, limited
 * by the list size and, in demo mode, by demoStageLimit.
 */
using System.Collections.Generic;
using UnityEngine;

// 動かすステージを、候補 (stageObjects) から選んでまとめて有効にする。
// 進行度は PlayerPrefs から読み込む。
public class StageManager : MonoBehaviour
{
    public List<GameObject> stageObjects;

    public string prefsKey = "StageProgress";

    [Header("体験版")]
    [Tooltip("体験版として動かす。進めてもここで決めたステージまでしか解放しない")]
    public bool isDemo;

    [Tooltip("体験版で解放する最後のステージ (1 始まり)")]
    public int demoStageLimit = 1;

    [Tooltip("体験版のときだけ表示する UI。体験版でなければ非表示にする")]
    public List<GameObject> demoUI = new List<GameObject>();

    void Start()
    {
        // 体験版表示の UI は、体験版のときだけ見えるようにする
        foreach (GameObject ui in demoUI)
        {
            if (ui != null) ui.SetActive(isDemo);
        }

        // 進行度を読み込む
        int count = Mathf.Clamp(PlayerPrefs.GetInt(prefsKey, 0) + 1, 0, stageObjects.Count);
        // 体験版では、解放するステージをここで決めたところまでに抑える
        if (isDemo) count = Mathf.Min(count, Mathf.Max(demoStageLimit, 0));

        for (int i = 0; i < stageObjects.Count; i++)
        {
            if (stageObjects[i] != null) stageObjects[i].SetActive(i < count);
        }
    }
}

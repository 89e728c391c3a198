/*
 * Each time this object is enabled, it waits waitCount seconds through Invoke and then activates
 * every object in enableList.
 */
using System.Collections.Generic;
using UnityEngine;

// ステージが生まれ変わった (有効になった) 少し後に、指定したオブジェクトを動かす。
public class StageActiveManager : MonoBehaviour
{
    // 動かすオブジェクトのリスト (有効にする / 再生を始める オブジェクト)
    public List<GameObject> enableList = new List<GameObject>();

    /// <summary>
    /// Delay in seconds before StageActive runs.
    /// </summary>
    public float waitCount;

    void OnEnable()
    {
        Invoke(nameof(StageActive), waitCount);
    }

    // 待ち時間が経ったら、リストのオブジェクトを動かす
    void StageActive()
    {
        foreach (GameObject obj in enableList) obj.SetActive(true);
    }
}

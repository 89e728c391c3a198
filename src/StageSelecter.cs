/*
 * StageStart is meant for a button. It plays the DoorOpen animator state, activates enableObj at
 * once, and after a fixed three-second delay deactivates each object in disableList.
 */
using System.Collections.Generic;
using UnityEngine;

// ボタンを押したときの演出をまとめて行う。
// 流れ: 扉を開けるアニメを再生し、指定したオブジェクトを有効にし、
// 3 秒後にリストのオブジェクトを無効にする。
public class StageSelecter : MonoBehaviour
{
    public Animator anim;

    public GameObject enableObj;

    public List<GameObject> disableList = new List<GameObject>();

    // ボタンから呼ばれる
    public void StageStart()
    {
        AnimPlay();
        enableObj.SetActive(true);
        // The delay is hard-coded here, not taken from a field.
        Invoke(nameof(ActiveChange), 3f);
    }

    // 扉を開けるアニメ
    void AnimPlay()
    {
        anim.Play("DoorOpen");
    }

    // 3 秒後にリストのオブジェクトを無効にする
    void ActiveChange()
    {
        foreach (GameObject obj in disableList) obj.SetActive(false);
    }
}

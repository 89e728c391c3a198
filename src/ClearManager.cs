/*
 * Holds the last awakened instance in Instance, hides the clear panel in Awake and shows it in
 * ShowClear; both skip a null panel.
 */
using UnityEngine;

/// <summary>
/// ゴールに着いたときにクリア画面を出す。
/// クリアで何をするか (移動を止める、進行度を保存する) はクリア画面に付けたスクリプトに任せる。
/// </summary>
public class ClearManager : MonoBehaviour
{
    public static ClearManager Instance { get; private set; }

    [Tooltip("クリア時に表示するパネル")]
    public GameObject clearPanel;

    void Awake()
    {
        Instance = this;
        if (clearPanel != null) clearPanel.SetActive(false);
    }

    /// <summary>クリア画面を出す</summary>
    public void ShowClear()
    {
        if (clearPanel != null) clearPanel.SetActive(true);
    }
}

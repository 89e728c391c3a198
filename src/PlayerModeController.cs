/*
 * Holds the fade Animator and the AIController that other scripts reach through it. WaterReSet
 * deactivates every assigned water object.
 */
using UnityEngine;

public class PlayerModeController : MonoBehaviour
{
    [Tooltip("画面フェード用の Animator (FadeImage_Out / FadeImage_IN を再生する)")]
    public Animator CameraFadeAnim;
    [Tooltip("攻撃側キャラの AIController")]
    public AIController aIController;
    [Tooltip("WaterReSet() で消す演出用オブジェクト")]
    public GameObject[] waterObjects;

    /// <summary>水まわりの演出をすべて消す</summary>
    public void WaterReSet()
    {
        if (waterObjects == null) return;
        foreach (var obj in waterObjects)
        {
            if (obj != null) obj.SetActive(false);
        }
    }
}

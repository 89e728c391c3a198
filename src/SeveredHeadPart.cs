/*
 * Finds every active SeveredHeadPart and destroys the object it sits on.
 */
using UnityEngine;

/// <summary>
/// ちぎれた体パーツに付ける目印。DestroyAll で目印の付いたものをまとめて消す。
/// </summary>
public class SeveredHeadPart : MonoBehaviour
{
    public static void DestroyAll()
    {
        foreach (var p in FindObjectsOfType<SeveredHeadPart>())
            if (p != null) Destroy(p.gameObject);
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Unlocks and shows the mouse cursor once, when this object starts.
/// </summary>
public class ActiveCursorONSwitcher : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        //カーソルを表示し、ロックを解除する
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}

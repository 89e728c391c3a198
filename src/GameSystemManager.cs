/*
 * Requests 60 frames per second at start; vSync settings can override it.
 */
using UnityEngine;

public class GameSystemManager : MonoBehaviour
{
    void Start()
    {
        Application.targetFrameRate = 60;
    }
}

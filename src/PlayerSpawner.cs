/*
 * Respawns the player. Spawn removes any RagdollCamera from the main camera and zeroes the
 * camera's local pose, re-enables the TPSCamera, and destroys all severed parts. It then
 * instantiates the prefab at spawnPoint and makes it the camera target. Finally it ends the death
 * sequence, clears the dead state, restarts the countdown and activates the new player.
 */
using UnityEngine;

public class PlayerSpawner : MonoBehaviour
{
    public static PlayerSpawner Instance { get; private set; }

    [Header("Spawn")]
    [Tooltip("スポーン地点。StageSpawnTrigger がステージごとに上書きする")]
    public Transform spawnPoint;
    public GameObject playerPrefab;

    [Header("Camera")]
    public TPSCamera tpsCamera;

    void Awake()
    {
        Instance = this;
    }

    public void Spawn()
    {
        // ラグドール中のカメラを外し、カメラの位置と向きを元に戻す。
        if (Camera.main != null)
        {
            var ragdollCam = Camera.main.GetComponent<RagdollCamera>();
            if (ragdollCam != null)
            {
                ragdollCam.enabled = false;
                // Disabled first so its LateUpdate stops right away, since Destroy only takes
                // effect at the end of the frame.
                Destroy(ragdollCam);
            }
            Camera.main.transform.localPosition = Vector3.zero;
            Camera.main.transform.localRotation = Quaternion.identity;
        }

        // TPSCamera が enabled = false のままのことがあるので有効に戻す。
        if (tpsCamera != null)
            tpsCamera.enabled = true;

        SeveredHeadPart.DestroyAll();
        var spawned = Instantiate(playerPrefab, spawnPoint.position, spawnPoint.rotation);

        if (tpsCamera != null)
            tpsCamera.target = spawned.transform;

        // 演出を終わらせてから死亡状態を解除する。
        DeathSequence.Instance?.End();
        PlayerRetryManager.Instance?.ResetDead();
        // 復活したらタイマーを最初から
        CountdownTimer.Instance?.Restart();
        spawned.SetActive(true);
    }
}

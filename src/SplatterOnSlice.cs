using UnityEngine;

/// <summary>
/// Spawns the particle prefab where the first slice result sits.
/// </summary>
public class SplatterOnSlice : AbstractSliceHandler
{
    public Object particlePrefab;

    void Start()
    {
        // Only a warning; handleSlice then spawns nothing.
        if (particlePrefab == null)
        {
            Debug.LogWarning("SplatterOnSlice script needs to be connected with a "
                + "particle effect prefab! Try the included 'splatter prefab' or a "
                + "custom variant of your own.");
        }
    }

    public override void handleSlice(GameObject[] results)
    {
        if (particlePrefab != null)
        { // spawn blood particles
          // on the object that was sliced
          // (this is always the first one)

            Vector3 position = results[0].transform.position;
            Instantiate(particlePrefab, position, Quaternion.identity);
        }
    }
}

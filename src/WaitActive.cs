/*
 * WaitCount seconds after each enable, sets Target active or inactive according to isActive; a
 * missing Target is ignored.
 */
using UnityEngine;

public class WaitActive : MonoBehaviour
{
    public bool isActive = true;
    public GameObject Target;
    public float WaitCount;

    private void OnEnable()
    {
        Invoke("Set", WaitCount);
    }

    public void Set()
    {
        if (Target)
        {
            Target.SetActive(isActive);
        }
    }
}

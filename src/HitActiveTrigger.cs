/*
 * When a collider tagged Player enters this trigger, switches on every non-null object in
 * activate, then switches off every non-null object in deactivate.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitActiveTrigger : MonoBehaviour
{
    public List<GameObject> activate;
    public List<GameObject> deactivate;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        foreach (GameObject target in activate)
        {
            if (target != null)
            {
                target.SetActive(true);
            }
        }

        // Runs second, so an object listed in both lists ends up inactive.
        foreach (GameObject target in deactivate)
        {
            if (target != null)
            {
                target.SetActive(false);
            }
        }
    }
}

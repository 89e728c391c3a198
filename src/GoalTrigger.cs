/*
 * Shows the clear screen through ClearManager when a collider tagged Player enters this trigger.
 */
using UnityEngine;

public class GoalTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ClearManager.Instance?.ShowClear();
        }
    }
}

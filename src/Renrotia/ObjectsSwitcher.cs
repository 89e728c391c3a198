/*
 * Shows one entry of a list at a time, stepping through it with wraparound, and passes the shown
 * object's name to a string event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Renrotia
{
    /// <summary>
    /// Serializable so the event shows in the Inspector and listeners can be wired there.
    /// </summary>
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }

    public class ObjectsSwitcher : MonoBehaviour
    {
        public UnityEventString outputName;
        public List<GameObject> list;
        private int index;

        public void Switch(int delta)
        {
            index += delta;
            // Wrapping jumps to the opposite end rather than using modulo. With 4 items, index 3
            // plus delta 2 gives 0, not 1.
            if (index > list.Count - 1) index = 0;
            if (index < 0) index = list.Count - 1;
            SwitchTo(index);
        }

        private void SwitchTo(int _index)
        {
            for (int i = 0; i < list.Count; i++)
                list[i].SetActive(i == _index);
            outputName?.Invoke(list[_index].name);
        }

        public void Awake()
        {
            // Starts with only the first entry active.
            SwitchTo(0);
        }
    }
}

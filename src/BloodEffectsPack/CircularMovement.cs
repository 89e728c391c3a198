/*
 * Each frame, moves the object around a horizontal circle of the given radius centred on its start
 * position, keeping its current height.
 */
using UnityEngine;

namespace BloodEffectsPack
{
    public class CircularMovement : MonoBehaviour
    {
        public float radius = 5f;
        public float speed = 1f;

        private Vector3 center;
        private float angle;

        private void Start()
        {
            center = transform.position;
        }

        private void Update()
        {
            // The angle is in radians. On the first frame it is near 0, so the object jumps about
            // radius units along x from where it started.
            angle += speed * Time.deltaTime;
            float x = center.x + Mathf.Cos(angle) * radius;
            float z = center.z + Mathf.Sin(angle) * radius;
            transform.position = new Vector3(x, transform.position.y, z);
        }
    }
}

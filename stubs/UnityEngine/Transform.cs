// Stand-in for the Unity engine: Transform and RectTransform (local pose, parenting, world space).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;
        Transform parentField;
        internal List<Transform> children = new List<Transform>();

        internal Transform() { }

        internal void TakeOver(Transform old)
        {
            lp = old.lp; lr = old.lr; ls = old.ls;
            parentField = old.parentField;
            children = old.children;
            foreach (var c in children) c.parentField = this;
            if (parentField != null) parentField.children[parentField.children.IndexOf(old)] = this;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentField != null ? parentField.localToWorldMatrix.MultiplyPoint3x4(lp) : lp;
            set => lp = parentField != null ? parentField.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
        }

        public Quaternion rotation
        {
            get => parentField != null ? (parentField.rotation * lr).normalized : lr;
            set => lr = (parentField != null ? Quaternion.Inverse(parentField.rotation) * value : value).normalized;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentField != null ? Vector3.Scale(parentField.lossyScale, ls) : ls;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix =>
            parentField != null ? parentField.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls) : Matrix4x4.TRS(lp, lr, ls);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField != null ? parentField.root : this;
        public int childCount => children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.RefreshActive(gameObject);
        }

        static float Div(float a, float b) => Mathf.Abs(b) < 1e-12f ? a : a / b;

        /// <summary>Parent without keeping the world pose and without activation messages (used while cloning).</summary>
        internal void AttachRaw(Transform p)
        {
            parentField = p;
            p?.children.Add(this);
        }

        internal void DetachRaw()
        {
            parentField?.children.Remove(this);
            parentField = null;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentField) if (t == p) return true;
            return false;
        }

        /// <summary>
        /// Matches only direct children by exact name and does not follow slash-separated paths,
        /// unlike Unity's Find, which descends through them.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        internal RectTransform() { }
    }
}

// Stand-in for Unity's Transform (the host engine is not rebuilt): local position/rotation/scale kept,
// world values worked out through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [System.NonSerialized] Transform parentRaw;
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Transform parent => parentRaw;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Matrix4x4 localToWorldMatrix => parentRaw == null ? Matrix4x4.TRS(lp, lr, ls) : parentRaw.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parentRaw == null ? lp : parentRaw.localToWorldMatrix.MultiplyPoint3x4(lp);
            set => lp = parentRaw == null ? value : parentRaw.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentRaw == null ? lr : parentRaw.rotation * lr;
            set => lr = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>
        /// Plain per-axis product of the scales, ignoring rotation, unlike Unity: with a parent
        /// scaled (2,1,1) and a child turned 90° about z, Unity gives about (1,2,1) and this gives
        /// (2,1,1).
        /// </summary>
        public Vector3 lossyScale => parentRaw == null ? ls : Vector3.Scale(parentRaw.lossyScale, ls);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        // With worldPositionStays the world position and rotation are kept and the scale follows lossyScale.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentRaw?.children.Remove(this);
            parentRaw = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            if (p != null) { var s = p.lossyScale; ls = new Vector3(Div(scale.x, s.x), Div(scale.y, s.y), Div(scale.z, s.z)); }
            else ls = scale;
        }

        static float Div(float a, float b) => b == 0 ? a : a / b;

        // A name, or a path of names separated by '/', below this transform.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) == null) return null;
            return t;
        }
    }
}

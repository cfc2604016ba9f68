// Stand-in for the Unity engine: Transform, the position, rotation and scale along the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 _localPosition;
        private Quaternion _localRotation = new Quaternion(0f, 0f, 0f, 1f);
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : Mul(_parent.rotation, _localRotation); }
            set { _localRotation = _parent == null ? value : Mul(Inv(_parent.rotation), value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (_parent == null)
                    return _localScale;
                Vector3 p = _parent.lossyScale;
                return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
            }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = Rotate(_localRotation, new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z)) + _localPosition;
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 v = Rotate(Inv(_localRotation), inParent - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return TransformPoint(v) - TransformPoint(new Vector3(0f, 0f, 0f));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = Mul(_localRotation, Quaternion.Euler(xAngle, yAngle, zAngle));
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // No check for a parent that is this transform's own descendant; Unity refuses such a
            // parent and keeps the hierarchy acyclic.
            if (parent == _parent)
                return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            if (_parent != null)
                _parent._children.Remove(this);
            _parent = parent;
            if (parent != null)
                parent._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 p = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, p.x), Div(scale.y, p.y), Div(scale.z, p.z));
            }
            EngineHost.HierarchyActiveChanged(gameObject, was);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                t = t._children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException, where Unity
            // throws its own out-of-bounds exception.
            return _children[index];
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent)
                    return true;
            return false;
        }

        public void SetAsLastSibling()
        {
            // A root transform stays where it is here; Unity moves it to the end of the scene's
            // root objects.
            if (_parent == null)
                return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToArray().GetEnumerator();
        }

        /// <summary>Hands the place of this transform over to t (AddComponent of a RectTransform).</summary>
        internal void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t._localPosition = _localPosition;
            t._localRotation = _localRotation;
            t._localScale = _localScale;
            t._parent = _parent;
            t._children = _children;
            if (_parent != null)
                _parent._children[_parent._children.IndexOf(this)] = t;
            foreach (Transform c in _children)
                c._parent = t;
            go._components[go._components.IndexOf(this)] = t;
            t._gameObject = go;
            go._transform = t;
            _destroyed = true;
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        private static Quaternion Inv(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        private static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        private static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f)
                return v;
            Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inv(q));
            return new Vector3(r.x, r.y, r.z);
        }
    }
}

// Stands in for the Unity engine's Transform: the parent/child tree of GameObjects and their local
// and world position, rotation and scale (vector math only, nothing is drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
                return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, this))
                    return;
            GameObject go = gameObject;
            bool wasLive = go.IsLive;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (!ReferenceEquals(parentTransform, null))
                Refs.Remove(parentTransform.children, this);
            parentTransform = p;
            if (!ReferenceEquals(p, null))
            {
                p.children.Add(this);
                if (p.gameObject.inScene && !go.inScene)
                    Engine.EnterScene(go);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool live = go.IsLive;
            if (!wasLive && live)
                Engine.Activate(go);
            else if (wasLive && !live)
                Engine.Deactivate(go);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentTransform, null))
                    t = t.parentTransform;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>A child by name, or a path "a/b" of names down the tree.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (ReferenceEquals(next, null))
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, p))
                    return true;
            return false;
        }

        public int GetSiblingIndex()
        {
            return ReferenceEquals(parentTransform, null) ? 0 : Refs.IndexOf(parentTransform.children, this);
        }

        public void SetSiblingIndex(int index)
        {
            if (ReferenceEquals(parentTransform, null))
                return;
            List<Transform> list = parentTransform.children;
            Refs.Remove(list, this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray())
                c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return ReferenceEquals(parentTransform, null) ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!ReferenceEquals(parentTransform, null))
                p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = localRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z), Space.Self);
        }

        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
                localRotation = localRotation * q;
            else
                rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }
    }
}
